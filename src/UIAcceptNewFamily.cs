/*
 * Shows a family proposed to the settlement, with head and partner names, profession levels,
 * member count, owned animals and the zones that need its profession, and lets the player accept,
 * refuse or delay it. Init fills every field and wires the buttons. OK either spawns the family at
 * the map entry or pans to it if it is already active, cancel sends it away or marks it for
 * destruction, and delay just closes. Close uses buttonWasClicked to tell a decision from a plain
 * close: decided families are removed from the suggestions, undecided active ones become delayed
 * encounters, and otherwise the close is refused.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIAcceptNewFamily : MonoBehaviour, IUIDialogue
{
    // UI
    public UIDeskScreen UIDeskScreenScript;
    public Button okButton;
    public Button cancelButton;
   
    public Button delayButton;
    public TMP_Text familyName;
    public TMP_Text npcHeadName;
    public Image npcHeadProfessionIcon;
    public TMP_Text npcHeadProfessionLvl;
    public TMP_Text npcPartnerName;
    public Image npcPartnerProfessionIcon;
    public TMP_Text npcPartnerProfessionLvl;


    public TMP_Text familyProfessionLabel;
    public TMP_Text familySizeLabel;

    // Head preview
    public Image familyHeadPreview;
    public Image familyPartnerPreview;
    public Image familyProfessionIcon;

    public GameObject partnerDetailGO;
    public GameObject noPartnerGameObject;

    public Button openFamilyBookButton;

    public GameObject ownsAnimalsGO;
    public TMP_Text ownAnimalsNumber;

    public WorldOrganization worldOrganization;
    /// <summary>
    /// Set by every OK and cancel path before closing; Close reads it to choose between removing
    /// the suggestion and delaying.
    /// </summary>
    private bool buttonWasClicked = false;
    /// <summary>
    /// Optional callback, run only when OK actually spawns or locates the family.
    /// </summary>
    private UnityAction familyAccepted;

    public GameObject zoneIcon;
    public RectTransform usefulForParent; 

    #region IUIDialogue
    public GameObject GetParentGameObject()
    {
        return this.gameObject;
    }

    public bool IsCached()
    {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache()
    {

    }

    #endregion

    public void Init(WorldOrganization worldOrganization, bool scriptedFamily = false, UnityAction familyAccepted = null)
    {
        this.worldOrganization = worldOrganization;
        this.familyAccepted = familyAccepted;
         
        WorldNPC head = worldOrganization.GetHeadOfOrganization();
        NPCProfessionName professionName = head.GetBaseOrganization().GetAssociatedProfession();
        Sprite profSprite = NPCManager.instance.GetProfessionIcon(professionName);

        openFamilyBookButton.onClick.AddListener(OpenFamilyBookAction);
        familyName.text = LocalizationManager.GetUIText("NewFamilyArrivedLabel3") + " " + head.GetBaseOrganization().GetOrganizationName();
        // While the dialogue is open, an already active family is flagged as being investigated;
        // Close clears the flag.
        if(this.worldOrganization.activeOrganization != null)
        {
            worldOrganization.activeOrganization.requestToStayInvestigated = true;
        }
        npcHeadName.text = head.baseNPC.firstName;
        npcHeadProfessionIcon.sprite = profSprite;
        // The level text defaults to "0" when the head has no entry for the family profession.
        string promotion = "0";
        if (head.professions.ContainsKey(professionName))
        {
            promotion = head.professions[professionName].GetProfessionLvl().ToString();
        }
        // Delay is offered only for active families, the same case in which Close turns an
        // undecided close into a delayed encounter.
        delayButton.gameObject.SetActive(worldOrganization.activeOrganization != null);
        npcHeadProfessionLvl.text = promotion;
        

        
        familyHeadPreview.sprite = head.baseNPC.GetPreviewSprite();

        if(head.GetPartner() != null)
        {
            npcPartnerName.text = head.GetPartner().baseNPC.firstName;
            // The partner row reuses the family profession icon and shows the partner's level in
            // that same profession.
            npcPartnerProfessionIcon.sprite = profSprite;
            promotion = "0";
            if (head.GetPartner().professions.ContainsKey(professionName))
            {
                promotion = head.GetPartner().professions[professionName].GetProfessionLvl().ToString();
            }
            npcPartnerProfessionLvl.text = promotion;
            
            familyPartnerPreview.sprite = head.GetPartner().baseNPC.GetPreviewSprite();

            familyPartnerPreview.gameObject.SetActive(true);
            noPartnerGameObject.gameObject.SetActive(false);


        }
        else
        {
            familyPartnerPreview.gameObject.SetActive(false);
            noPartnerGameObject.gameObject.SetActive(true);


            partnerDetailGO.SetActive(false);
            npcPartnerName.gameObject.SetActive(false);
        }

        // fill up the family block

        familyProfessionIcon.sprite = profSprite;
        familyProfessionLabel.text = LocalizationManager.GetDisplayName(professionName);
        familySizeLabel.text = head.GetWorldOrganization().GetMembers().Count.ToString();


        okButton.onClick.AddListener(OnOKClick);
        delayButton.onClick.AddListener(OnDelayButtonClick);

        // Fill animals based on worldOrganization
        List<WorldAnimal> animalList = worldOrganization.GetFamilyAnimals();

        if (animalList != null && animalList.Count > 0)
        {
            ownsAnimalsGO.SetActive(true);
            ownAnimalsNumber.text = animalList.Count.ToString();
        }
        else
        {
            ownsAnimalsGO.SetActive(false);
        }

        // Scripted families cannot be refused because the cancel button is hidden, though its
        // listener is still added.
        cancelButton.gameObject.SetActive(!scriptedFamily);
        cancelButton.onClick.AddListener(OnCancelClick);

       
        // Show zone icon based on profession
        var profZones = BuildManager.instance.GetZonesRequiringProfessions(worldOrganization, true);

        // One icon per zone that BuildManager returns for this family, each a clone of zoneIcon
        // carrying the zone asset for its hover image.
        foreach(var zone in profZones)
        {
            var icon = Instantiate(zoneIcon, usefulForParent);
            icon.GetComponent<Image>().sprite = zone.GetMenuGraphics();
            var hoverCmp = icon.GetComponent<UITutorialZoneHoverImage>();
            hoverCmp.zoneAsset = zone;
            icon.SetActive(true);
        }
    }

    public void OpenFamilyBookAction()
    {
        UIPopulationBook dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
        dialog.Init(null, null, AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality);
        dialog.Open();
    }

    public void Open()
    {
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Returns false, keeping the dialogue open, when no button was pressed and the family has no
    /// active organization.
    /// </summary>
    public bool Close(bool forceClose)
    {
        if (worldOrganization.activeOrganization != null)
        {
            worldOrganization.activeOrganization.requestToStayInvestigated = false;
        }
        if (buttonWasClicked)
        {
            GameManager.instance.RemoveFamilySuggestion(worldOrganization);
            UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
            return true;
        }
        else if (worldOrganization.activeOrganization != null)
        {
            UIManager.instance.CreateDelayedEncounterItem(worldOrganization);
            UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
            return true;
        }
        return false;
    }

    public void OnDelayButtonClick()
    {
        UIManager.instance.CloseUIDialogue(this);
    }

    public void OnOKClick()
    {
        // A family with no members is dismissed without spawning, and the accept callback does not
        // run.
        if(worldOrganization.GetMembers().Count == 0)
        {
            buttonWasClicked = true;
            UIManager.instance.CloseUIDialogue(this);
            return;
        }

        worldOrganization.SetOrganizationOwner(OrganizationOwner.Settlement);
        Vector3Int initialPos = Vector3Int.zero;
        // Families not yet in the world are spawned at the map entry with a delay and given
        // first-time resources, and the camera pans to their entry position; with no entry point
        // the dialogue closes without spawning or running the callback.
        if (!worldOrganization.HasActiveOrganization())
        {
            if (WorldManager.instance.GetMapEntryPoint(out Vector3Int entry))
            {
                var activeOrg = NPCManager.instance.SpawnFamilyAtBorderWithDelay(worldOrganization, entry, true);
                NPCManager.instance.CreateFirstTimeSpawnResourcesForOrganization(worldOrganization);
                initialPos = activeOrg.entryPosition;
            }
            else
            {
                buttonWasClicked = true;
                UIManager.instance.CloseUIDialogue(this);
                return;
            }

        }
        else
        {
            // Already active families are not respawned; the camera pans to their head's grid
            // position.
            initialPos = worldOrganization.activeOrganization.GetActiveHeadOfOrganization().GetPosInGrid();
        }
        CameraManager.instance.PanToPosition(initialPos);
        buttonWasClicked = true;

        familyAccepted?.Invoke();

        UIManager.instance.CloseUIDialogue(this);
    }

    /// <summary>
    /// Active families are told to leave the village; families not yet spawned are marked for
    /// destruction in the organization database.
    /// </summary>
    public void OnCancelClick()
    {
        if (worldOrganization.HasActiveOrganization())
        {
            worldOrganization.activeOrganization.decidedToLeaveVillage = true;
        }
        else
        {
            NPCManager.instance.worldOrganizationDB.MarkItemToBeDestroyed(worldOrganization);
        }
        buttonWasClicked = true;
        UIManager.instance.CloseUIDialogue(this);
    }

    public UIDialogueName GetName()
    {
        return UIDialogueName.AcceptNewFamily;
    }
}
