/*
 * A dropdown entry showing one NPC's preview, surname, family size and number of owned zones, with
 * an optional profession level and icon. Highlighting works as in the label entry: for a
 * selectable item, Setup caches the button colors once, and the highlight methods swap between the
 * normal and highlighted sets, tracked by a selected flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DropdownItemNPC : MonoBehaviour, IDropdownItem {

    public bool selectable;

    private bool selected;

    [FormerlySerializedAs("NPCBaseInfo")]
    public NPCUIPreview NPCUIPreview;
    public TMP_Text proffesionLevelNumber;
    public TMP_Text familySizeNumber;
    public TMP_Text zonesOwnedNumber;
    public Image professionIcon;
    public TMP_Text NPCname;

    public GameObject professionLvlTransform;

    private Button button;

    private ColorBlock normalButtonColors;
    private ColorBlock highlightedButtonColors;

    void Awake() {
        if (this.button == null && this.selectable) {
            this.Setup();
        }
    }

    /// <summary>
    /// Awake calls this only for selectable items with no cached button; being public, it can also
    /// be run directly.
    /// </summary>
    public void Setup() {
        this.button = this.GetComponent<Button>();
        this.normalButtonColors = this.button.colors;
        this.highlightedButtonColors = this.normalButtonColors;
        this.highlightedButtonColors.normalColor = highlightedButtonColors.highlightedColor;
    }

    /// <summary>
    /// The variant without a profession hides the profession level block. Family size counts the
    /// members of the NPC's world organization, while zones owned come from its active
    /// organization, with false passed to GetOwnedZones.
    /// </summary>
    public void SetNPC(ActiveNPC npc) {
        NPCUIPreview.SetNPC(npc.baseNPC);
        professionLvlTransform.gameObject.SetActive(false);
        familySizeNumber.text = npc.GetWorldOrganization().GetMembers().Count.ToString();
        zonesOwnedNumber.text = npc.GetActiveOrganization().GetOwnedZones(false).Count.ToString();
        NPCname.text = npc.baseNPC.GetLastName();
    }

    public void SetNPC(ActiveNPC npc, NPCProfessionName proffesionName) {
        NPCUIPreview.SetNPC(npc.baseNPC);
        // An NPC without this profession shows level 0 instead of a lookup failing on the missing
        // key.
        if (npc.professions.ContainsKey(proffesionName)) {
            proffesionLevelNumber.text = npc.professions[proffesionName].GetProfessionLvl().ToString();
        } else {
            proffesionLevelNumber.text = "0";
        }
        // The icon is taken from the profession name alone, so it appears even when the level is
        // 0.
        professionIcon.sprite = NPCManager.instance.GetProfessionIcon(proffesionName);
        familySizeNumber.text = npc.GetWorldOrganization().GetMembers().Count.ToString();
        zonesOwnedNumber.text = npc.GetActiveOrganization().GetOwnedZones(false).Count.ToString();
        NPCname.text = npc.baseNPC.GetLastName();
    }

    public void HighlightItemOn() {
        if (!this.selectable) {
            return;
        }
        if (!this.selected) {
            this.selected = true;
            this.button.colors = this.highlightedButtonColors;
        }
    }

    public void HighlightItemOff() {
        if (!this.selectable) {
            return;
        }
        if (this.selected) {
            this.selected = false;
            this.button.colors = this.normalButtonColors;
        }
    }
}
