using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIZoneTenureFamilyPreview : MonoBehaviour {
    
    public Image ownerPreview;
    public TMP_Text nameLabel;
    public TMP_Text sizeLabel;
    public Image professionIcon;
    public TMP_Text professionLevelLabel;
    public Button detailButton;
    public Button inventoryButton;

    public GameObject ownsLabel;
    public GameObject ownsNothingLabel;


    public GameObject ownershipList;
    public Transform ownershipScrollviewContent;
    public GameObject ownershpiItemPrefab;

    /// <summary>
    /// Organization currently shown; the early-exit check in SetFamily and both button handlers
    /// read it.
    /// </summary>
    private ActiveOrganization activeActiveOrganization;
    private WorldNPC activeFamilyHead;

    /// <summary>
    /// Rows spawned for the owned zones, kept so the next SetFamily can destroy them. Null until
    /// SetFamily first runs past its early exit.
    /// </summary>
    private List<GameObject> ownedZoneItems;


    private void Awake()
    {
        // Registered once in Awake, so the handlers act on whatever organization SetFamily stored
        // last.
        detailButton.onClick.AddListener(OnDetailButtonClick);
        inventoryButton.onClick.AddListener(OnInventoryButtonClick);
    }

	public void SetFamily (ActiveOrganization activeOrganization, Zone zone) {
        // Skips a rebuild when the same organization is passed and the row count still equals its
        // owned-zone count; only the count is compared. The field starts null, so a first call
        // with an organization falls through before ownedZoneItems is read.
        if (activeActiveOrganization == activeOrganization && ownedZoneItems.Count == activeActiveOrganization.GetOwnedZones().Count)
        {
            return;
        }

        if (ownedZoneItems != null)
        {
            // Iterates backwards so RemoveAt does not shift the indices still to be visited.
            for (int i = ownedZoneItems.Count - 1; i >= 0; i--)
            {
                Destroy(ownedZoneItems[i]);
                ownedZoneItems.RemoveAt(i);
            }
        }
        
        ownedZoneItems = new List<GameObject>();
        activeActiveOrganization = activeOrganization;
        activeFamilyHead = activeOrganization.GetHeadOfOrganization();
        // An organization without a head shows the clergy icon instead of a portrait.
        if (activeFamilyHead != null)
        {
            ownerPreview.sprite = activeFamilyHead.baseNPC.GetPreviewSprite();
        }
        else
        {
            
            ownerPreview.sprite = ClergyManager.instance.GetClergyIcon();
        }
        

        nameLabel.text = activeOrganization.worldOrganization.GetFamilyHeadFullName();
        
        sizeLabel.text = activeOrganization.worldOrganization.GetMembers().Count.ToString();

       
        // The profession block is shown only for non-clergy organizations whose zone asset
        // requires at least one profession; only the first required profession is used.
        if (activeOrganization.GetOrganizationType() != OrganizationType.Clergy &&
            zone.GetZoneAsset().GetRequiredProfessions().Count > 0 )
        {
            
            NPCProfessionName profession = zone.GetZoneAsset().requiredProfessions[0].professionName;
            professionIcon.sprite = NPCManager.instance.GetProfessionIcon(profession);
            // Tracks the best level among members who know the profession, e.g. levels 2, 5 and 3
            // give 5; if no member knows it, the label shows 0.
            int highestLvl = 0;
            foreach (WorldNPC worldStaffNpc in activeOrganization.worldOrganization.GetMembers())
            {
                if (worldStaffNpc.GetKnownProfessions().Contains(profession))
                {
                    int lvlStaffNpc =worldStaffNpc.professions[profession].GetProfessionLvl();
                    if (highestLvl < lvlStaffNpc)
                    {
                        highestLvl = lvlStaffNpc;
                    }
                }
            }
            
            professionLevelLabel.text = highestLvl.ToString();
            professionIcon.gameObject.SetActive(true);
            professionLevelLabel.gameObject.SetActive(true);
        }
        else
        {
            professionIcon.gameObject.SetActive(false);
            professionLevelLabel.gameObject.SetActive(false);
        }

        // With no owned zones the list is hidden and the method returns before spawning any rows,
        // so ownedZoneItems stays empty.
        if (activeActiveOrganization.GetOwnedZones().Count == 0)
        {
            ownsLabel.SetActive(false);
            ownershipList.SetActive(false);
            ownsNothingLabel.SetActive(true);
            return;
        }

        

        ownsLabel.SetActive(true);
        ownershipList.SetActive(true);
        ownsNothingLabel.SetActive(false);

        
        foreach (Zone ownedZone in  activeActiveOrganization.GetOwnedZones())
        {

            // One row per owned zone, parented to the scroll view content and tracked so it is
            // destroyed on the next rebuild.
            var ownedZoneItem = Instantiate(ownershpiItemPrefab, ownershipScrollviewContent);
            UIZoneNameDisplayItem zoneNameDisplay = ownedZoneItem.GetComponent<UIZoneNameDisplayItem>();
            zoneNameDisplay.SetZoneIcon(ownedZone);
            ownedZoneItem.SetActive(true);
            ownedZoneItems.Add(ownedZoneItem);
        }
    }


    public void OnDetailButtonClick() 
	{
		// Needs the family head as well, so for an organization without a head this button does
		// nothing.
		if (activeActiveOrganization != null && activeFamilyHead != null)
        {

	        UIPopulationBook populationBook =
		        UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail) as UIPopulationBook;


            populationBook.Init(activeActiveOrganization .worldOrganization, activeFamilyHead);
            populationBook.Open();
        }
    }


    public void OnInventoryButtonClick()
    {
        // Unlike the detail button, this only needs an organization to have been set.
        if (activeActiveOrganization != null)
        {

	        UIInventoryDetail inventory =
		        UIManager.instance.InstantiateUIDialogue(UIDialogueName.InventoryDetail) as UIInventoryDetail;


            inventory.Init(activeActiveOrganization);
            inventory.Open();
        }
    }
}
