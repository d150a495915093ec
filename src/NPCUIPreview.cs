/*
 * Shows an NPC's preview sprite at full opacity, or hides it by making the image fully
 * transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class NPCUIPreview : MonoBehaviour
{
    public Image npcImage;
    public void SetNPC(BaseNPC npc)
    {
        npcImage.sprite = npc.GetPreviewSprite();
        npcImage.color = new Color(1f, 1f, 1f, 1f);
    }

    public void SetNone() {
        npcImage.color = new Color(0f, 0f, 0f, 0f);
    }
}
