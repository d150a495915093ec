/*
 * Drives the panel that describes whatever the player has highlighted. Refresh gets the
 * highlighted ISelectable from PlayerManager and casts it to each concrete kind it handles. It
 * keeps those casts in fields, so the click and dropdown handlers later act on the object seen at
 * the last Refresh. From that object it fills the detail text and shows the full-info button only
 * for an NPC whose active organization the player controls or owns. It also picks a build-menu
 * asset for the help tooltip and syncs the wild-animal dropdown, whose options Awake builds once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectedItemText : MonoBehaviour {
    public TMP_Text textItem;

    public GameObject wrapper;
    public Button cancelBuildingButton;
    public Button showAllInfoButton;

    public UIOnHoverTooltip helpHover;

    public Sprite ignoreAnimalIcon;
    public Sprite leashAnimalIcon;
    public Sprite attackAnimalIcon;
    public GameObject wildAnimalDropdownGO;
    public TMP_Dropdown wildAnimalDropdown;

    public IBuildMenuAsset menuAsset;

    public VerticalLayoutGroup mainLayoutGroup;

    /// <summary>
    /// Set by Refresh; each of these fields holds the same object cast with 'as', so a field is
    /// null whenever the highlight is not of its type.
    /// </summary>
    ISelectable highlightedObject;
    VisualNPC highlightedNPC;
    VisualAnimal highlightedAnimal;
    Wall highlightedWall;
    Structure highlightedStructure;
    Decoration highlightedDecoration;
    Blueprint highlightedBP;
    BlueprintSelectableProxy highlightedBPProxy;

    private void Awake() {
        showAllInfoButton.onClick.AddListener(OnShowAllinfoClick);
        wildAnimalDropdown.onValueChanged.AddListener(OnWildAnimalOptionChanged);

        // The option order fixes the indices that Refresh writes and OnWildAnimalOptionChanged
        // reads: 0 ignore, 1 leash, 2 kill.
        List<TMP_Dropdown.OptionData> wildAnimalOptions = new List<TMP_Dropdown.OptionData>() {
            new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UI_wildAnimalOption_Ignore"), ignoreAnimalIcon),
            new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UI_wildAnimalOption_Leash"), leashAnimalIcon),
            new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UI_wildAnimalOption_Kill"), attackAnimalIcon)
        };

        wildAnimalDropdown.options = wildAnimalOptions;
    }
    public void Refresh() {
        // Cleared first so a stale asset from the previous selection never reaches the tooltip
        // when none of the branches below match.
        menuAsset = null;

        highlightedObject = PlayerManager.instance.GetHighlightedObject();

        highlightedNPC = highlightedObject as VisualNPC;
        highlightedAnimal = highlightedObject as VisualAnimal;
        highlightedWall = highlightedObject as Wall;
        highlightedStructure = highlightedObject as Structure;
        highlightedDecoration = highlightedObject as Decoration;
        highlightedBP = highlightedObject as Blueprint;
        highlightedBPProxy = highlightedObject as BlueprintSelectableProxy;

        // The && chain stops before calling IsControlledOrOwnedByPlayer when there is no NPC or no
        // active organization, so neither case can throw here.
        showAllInfoButton.transform.parent.gameObject.SetActive(highlightedNPC != null && highlightedNPC.activeNPC.GetActiveOrganization() != null && highlightedNPC.activeNPC.GetActiveOrganization().IsControlledOrOwnedByPlayer());

        // An empty detail string, including the no-highlight case, hides the whole wrapper.
        textItem.text = highlightedObject != null ? highlightedObject.GetUIDetailText() : "";
        if (textItem.text.Length == 0) {
            wrapper.SetActive(false);
        } else {
            wrapper.SetActive(true);
        }

        cancelBuildingButton.gameObject.SetActive(false);

        // The first match wins, in this order; a wall whose asset is a mountain gets no asset, and
        // a blueprint proxy takes its asset from the blueprint it wraps.
        if (highlightedStructure != null) {
            menuAsset = highlightedStructure.GetStructureAsset();
        } else if(highlightedWall != null && !highlightedWall.GetWallAsset().isMountain) {
            menuAsset = highlightedWall.GetWallAsset();
        }else if(highlightedBP != null) {
            menuAsset = highlightedBP.GetBuildableObjectAsset();
        }else if(highlightedBPProxy != null) {
            menuAsset = highlightedBPProxy.blueprint.GetBuildableObjectAsset();
        }else if(highlightedDecoration != null) {
            menuAsset = highlightedDecoration.GetBuildableObjectAsset();
        } 

        if (highlightedAnimal != null && highlightedAnimal.activeAnimal.IsWild()) {
            wildAnimalDropdownGO.gameObject.SetActive(true);
            if (highlightedAnimal.activeAnimal.IsMarkedWildAnimalToBeLeashed()) {
                // SetValueWithoutNotify keeps OnWildAnimalOptionChanged from firing, so showing
                // the current marks never rewrites them; leash is checked before kill.
                wildAnimalDropdown.SetValueWithoutNotify(1);
            } else if (highlightedAnimal.activeAnimal.IsMarkedWildAnimalToBeKilled()) {
                wildAnimalDropdown.SetValueWithoutNotify(2);
            } else {
                wildAnimalDropdown.SetValueWithoutNotify(0);
            }
        } else {
            wildAnimalDropdownGO.gameObject.SetActive(false);
        }

        // The tooltip appears only when there is an asset, and the layout's left padding grows
        // from 5 to 25 to leave room for it.
        helpHover.buildMenuAsset = menuAsset;
        helpHover.gameObject.SetActive(menuAsset != null);
        mainLayoutGroup.padding.left = menuAsset != null ? 25: 5;

    }
    /// <summary>
    /// Removes the cached blueprint, either directly or through the proxy's blueprint; any other
    /// kind of highlight does nothing.
    /// </summary>
    void OnCancelBuildingClick() {
        if(highlightedObject != null) {
            if(highlightedBP != null) {
                highlightedBP.TryRemove();
            }else if(highlightedBPProxy != null) {
                highlightedBPProxy.blueprint.TryRemove();
            }
        }
    }
    /// <summary>
    /// Opens the family detail dialogue on the personality tab, for the cached NPC's world
    /// organization and that NPC.
    /// </summary>
    void OnShowAllinfoClick(){
        if(highlightedNPC != null) {
            UIPopulationBook book = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail) as UIPopulationBook;
            book.Init(highlightedNPC.activeNPC.GetWorldOrganization(), highlightedNPC.activeNPC.worldNPC, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality);
            book.Open();
        }
    }

    /// <summary>
    /// Acts on the animal cached by the last Refresh, which shows the dropdown only for a wild
    /// animal; values outside 0 to 2 change nothing, and clearing one flag before setting the other
    /// means both never end up true.
    /// </summary>
    void OnWildAnimalOptionChanged(int value) {
        // Ignore clears both marks; leash and kill set their own flag and clear the other.
        if (value == 0) {
            highlightedAnimal.activeAnimal.MarkWildAnimalToBeLeashed(false);
            highlightedAnimal.activeAnimal.MarkWildAnimalToBeKilled(false);
        } else if (value == 1) {
            highlightedAnimal.activeAnimal.MarkWildAnimalToBeKilled(false);
            highlightedAnimal.activeAnimal.MarkWildAnimalToBeLeashed(true);
        }else if (value == 2) {
            highlightedAnimal.activeAnimal.MarkWildAnimalToBeLeashed(false);
            highlightedAnimal.activeAnimal.MarkWildAnimalToBeKilled(true);
        }
    }
}
