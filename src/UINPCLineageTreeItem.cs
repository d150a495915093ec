/*
 * One NPC cell in the lineage tree: it shows the NPC's preview and a dead marker and, when it has
 * a button, reloads the tree centred on that NPC when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINPCLineageTreeItem : MonoBehaviour
{
    public NPCUIPreview npcPreview;
    public GameObject deadIndicator;
    public UINPCLineageTree lineageTreeScript;
    public Button button;

    public bool isMissingPartnerMark;
    public bool isMissingUnknownMark;
    public BaseNPC npc;

    public void SetNPC(BaseNPC npc, RectTransform rowRect)
    {
        this.npc = npc;
        npcPreview.SetNPC(npc);
        this.npc = npc;
        if (!npc.IsAlive())
        {
            deadIndicator.SetActive(value: true);
        }
        else
        {
            deadIndicator.SetActive(value: false);
        }
        if (button != null)
        {
            // Items are reused across loads, so old listeners are cleared first. Otherwise one
            // click would fire the reload for every NPC this item showed before.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate
            {
                lineageTreeScript.LoadNPCData(npc);
            });
        }
    }
}
