/*
 * Shows one build-menu entry. Setup fills the icon, tint and label from an IBuildMenuAsset, and a
 * click makes that asset the player's build selection. While the entry is enabled it listens to
 * TutorialSequenceManager and turns its glow on when the current tutorial sequence is linked to
 * its zone, structure, wall or roof. RefreshIsActive hides the whole entry until its goals unlock
 * it, and ToggleDeleteMode swaps the icon for the delete button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

public class BuildMenuItemButton : MonoBehaviour
{
    public GameObject text;

    public IBuildMenuAsset menuAsset;
    
    public Image image;

    public UITutorialElementGlow glow;
    
    /// <summary>
    /// Only Setup assigns this, so OnClick depends on Setup having run first.
    /// </summary>
    PlayerManager playerManager;

    public Button deleteButton;

    public UIOnHoverTooltip buildItemHover;
    
    public void OnDisable()
    {
        TutorialSequenceManager.instance.OnGlowingChange.RemoveListener(OnZoneGlowingChange);
    }

    /// <summary>
    /// Subscribes and then evaluates once, so the glow matches the tutorial state when the entry
    /// appears instead of waiting for the next change; OnDisable removes the same listener.
    /// </summary>
    public void OnEnable()
    {
        TutorialSequenceManager.instance.OnGlowingChange.AddListener(OnZoneGlowingChange);
        OnZoneGlowingChange();
    }
    
    public void ToggleDeleteMode(bool val)
    {
        deleteButton.gameObject.SetActive(val);
        image.gameObject.SetActive(!val);
    }

    public void OnZoneGlowingChange()
    {
        // A zone asset is first checked against the zone glow element. When that element is off,
        // control falls to the next branch, where no type test matches a zone, so the zone's glow
        // is left as it was.
        if (menuAsset is ZoneAsset && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAssetZone))
        {
            if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithZone((menuAsset as ZoneAsset).zoneName))
            {
                glow.ToggleActivated(true);
            }
            else
            {
                glow.ToggleActivated(false);
            }
        }
        else if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.BuildMenuAsset))
        {
            if(menuAsset is StructureAsset)
            {
                if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithStructure((menuAsset as StructureAsset).structureName))
                {
                    glow.ToggleActivated(true);
                }
                else
                {
                    glow.ToggleActivated(false);
                }
            }
            else if (menuAsset is WallAsset)
            {
                if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithWall((menuAsset as WallAsset).wallName))
                {
                    glow.ToggleActivated(true);
                }
                else
                {
                    glow.ToggleActivated(false);
                }
            }
            else if (menuAsset is RoofAsset)
            {
                if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithRoof((menuAsset as RoofAsset).roofName))
                {
                    glow.ToggleActivated(true);
                }
                else
                {
                    glow.ToggleActivated(false);
                }
            }
        }
        
        else
        {
            glow.ToggleActivated(false);
        }
    }

    public void Setup(IBuildMenuAsset menuAsset, int ID, PlayerManager playerManager)
    {
        this.playerManager = playerManager;
        
        image.sprite = menuAsset.GetMenuGraphics();

        image.color = menuAsset.GetTileSpriteColor();

        string structureName = menuAsset.GetName();
        // Long single-word names are split over two lines at the midpoint: a ten-letter name
        // breaks after its fifth letter, and a nine-letter name after its fourth.
        if(structureName.Length > 8 && !structureName.Contains(" "))
        {
            structureName = structureName.Insert(structureName.Length / 2, System.Environment.NewLine);
        }
        text.GetComponent<TMP_Text>().text = structureName;


        // The delete button is optional on the prefab; without one, no delete listener is added.
        if(deleteButton != null)
        {
            deleteButton.onClick.AddListener(OnDeleteClicked);
        }
        this.menuAsset = menuAsset;
        buildItemHover.buildMenuAsset = menuAsset;
        GetComponent<Button>().onClick.AddListener(OnClick);
        
        // Runs after menuAsset is assigned, because RefreshIsActive reads it; an entry whose goals
        // are not met starts hidden.
        RefreshIsActive();
    }

    public void OnDeleteClicked()
    {
        BuildingTemplatesManager.instance.DeleteBuildingTemplate(menuAsset as BuildableTemplateAsset);
    }
    
    /// <summary>
    /// Deactivating the entry's own GameObject also fires OnDisable. The returned flag lets the
    /// scrollview learn whether any entry is visible.
    /// </summary>
    public bool RefreshIsActive()
    {
        bool isUnlocked = menuAsset.IsUnlockedByGoals();
        
        gameObject.SetActive(isUnlocked);

        return isUnlocked;
    }

    public void OnClick()
    {
        playerManager.SetZoneSelection(null);
        playerManager.SetBuildSelection(menuAsset);
    }
}
