/*
 * Builds and drives the context menu shown for one zone. Init takes the zone, fills every widget
 * from the zone's state, and wires buttons to handlers that either write the change straight back
 * to the zone or open another dialogue and close this menu. The build list is produced in two
 * steps: RefreshRequiredItems rebuilds the rows for the chosen furniture and storage tiers, and
 * Refresh shows or hides those rows and their tables by goal unlock. Update calls Refresh and
 * RefreshHost every frame, so the unlock state, tutorial glows and villa visit countdown stay
 * current while the menu is open. Close restores tutorial state, removes the Init listeners and
 * destroys the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZoneBehaviors;
using TMPro;
using UnityEngine.EventSystems;
using System.Linq;

public class UIZoneContextMenu : MonoBehaviour, IUIDialogue {

    public UIContextMenu UIContextMenuScript;
    public Button contextMenuCloseButton;
    public Button zoneDetailButton;
    public Button ownerDetailButton;
    public Button marketPresenceButton;
    public Button warehouseDetailButton;
    public Button inventoryDetailButton;
    public GameObject requiresNothingLabel;
    public GameObject tableListItemStructure;
    public UIButtonSwitch allowBuilding;
    public UIButtonSwitch prioritizeStorage;
    public string zoneName;
    public TMP_InputField zoneTitleInput;
    public Button startTitleEdit;
    public Button confirmTitleEdit;
    public GameObject toggleParent;
    public Toggle storeZoneTiles;
    public Toggle storeTrees;
    public GameObject innTogglesParent;
    public UIButtonSwitch sellMealsToLocals;
    public UIButtonSwitch sellBedsToLocals;

    [Header("Accounting Buttons")]
    public Button zonePrioritiesButton;
    public Button zoneProductionButton;
    public Button zoneStoragesButton;
    public Button zoneFarmingButton;
    public Button zoneAnimalsButton;
    public Button zoneTreesButton;

    [Header("Diplomatic visit")]
    public GameObject hostVisitParent;
    public TMP_Dropdown nobleFamiliesDropdown;
    public Button inviteButton;
    public GameObject visitingParent;
    public TMP_Text visitingFamilyLabel;
    public TMP_Text diplomaticVisitWillEndLabel;
    public Button uninviteButton;
    /// <summary>
    /// Family picked in the villa dropdown. OnInviteClick acts on it, and it must be non-null
    /// whenever the invite button is interactable.
    /// </summary>
    WorldOrganization selectedNobleFamily;
    /// <summary>
    /// Families offered in the dropdown, in the same order as its options, so a dropdown index is
    /// also an index into this list. It is built once in Init and only for villa zones.
    /// </summary>
    List<WorldOrganization> nobleFamiliesInList;

    [Header("Templates")]
    public Button createTemplate;
    public GameObject templateInfoRow;
    public TMP_InputField templateNameInput;
    public Button confirmTemplate;
    public GameObject templateCreatedLabel;
    /// <summary>
    /// Zone this menu was opened for. It is set first in Init, and every handler reads or writes
    /// it.
    /// </summary>
    Zone contentZone;
    /// <summary>
    /// Every row's asset, in creation order. Index i here always matches buildMenuObjects[i], which
    /// Refresh depends on.
    /// </summary>
    private List<StructureAsset> allStructureList;
    private List<StructureAsset> storageItemsList;
    private List<StructureAsset> furnitureItemsList;
    private List<GameObject> buildMenuObjects;
    /// <summary>
    /// Zero-based tiers chosen with the tier buttons. The furniture tier is kept in 0..3 and the
    /// storage tier in 0..1 by disabling the buttons at the ends. Each value is copied back to the
    /// zone so the next menu for that zone reopens on the same tier.
    /// </summary>
    private int furnitureTier;
    private int storageTier;
    public Button furnitureTierUp;
    public Button furnitureTierDown;
    public Button storageTierUp;
    public Button storageTierDown;
    public TMP_Text furnitureTierLabel;
    public TMP_Text storageTierLabel;
    public RectTransform structuresTable;
    public RectTransform furnituresTable;
    public RectTransform storagesTable;

    public GameObject GetParentGameObject() {
        return gameObject;
    }

    public bool IsCached() {
        return false;
    }

    public void InitForCache() {
    }

    public UIDialogueName GetName() {
        return UIDialogueName.ZoneContextMenu;
    }

    /// <summary>
    /// Call once, right after the menu is instantiated. Refresh and Update read the lists that
    /// RefreshRequiredItems creates at the end of this method, and the handlers read contentZone.
    /// </summary>
    public void Init(Zone contentZone, Vector3 worldPosition) {
        if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithZone(contentZone.GetZoneAsset().zoneName)) {
            TutorialSequenceManager.instance.OnGlowElementActivated(GlowElementID.ZoneHighlight);
        }
        this.contentZone = contentZone;
        startTitleEdit.onClick.AddListener(new UnityAction(OnStartTitleEditClick));
        confirmTitleEdit.onClick.AddListener(new UnityAction(OnConfirmTitleEditClick));
        nobleFamiliesDropdown.onValueChanged.AddListener(new UnityAction<int>(OnNobleFamilySelected));
        inviteButton.onClick.AddListener(new UnityAction(OnInviteClick));
        uninviteButton.onClick.AddListener(new UnityAction(OnUninviteClick));

        // The title stays read-only until the edit button is pressed. It is set without notify, so
        // setting it raises no change event.
        zoneTitleInput.interactable = false;
        zoneName = contentZone.GetZoneName();
        zoneTitleInput.SetTextWithoutNotify(zoneName);

        sellMealsToLocals.onValueChanged.AddListener(new UnityAction<bool>(OnServeMealsValueChanged));
        sellBedsToLocals.onValueChanged.AddListener(new UnityAction<bool>(OnServeBedsValueChanged));
        innTogglesParent.gameObject.SetActive(false);
        // The inn toggles show only for inn zones. They are seeded without notify so that opening
        // the menu does not write the current values back through the handlers just added.
        if (contentZone.GetZoneBehaviour() is InnBehavior innBehavior) {
            innTogglesParent.gameObject.SetActive(true);
            sellBedsToLocals.SetIsOnWithoutNotify(innBehavior.canServeBedsToLocals, false);
            sellMealsToLocals.SetIsOnWithoutNotify(innBehavior.canServeMealsToLocals, false);
        }

        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
        UIContextMenuScript.Initialize(worldPosition);

        // The switch shows the inverse of ignoreBuilding, and AllowBuildingToggled inverts it
        // back. The state is seeded before the listener is added so the seed is not saved as a
        // user change.
        allowBuilding.SetIsOnWithoutNotify(!contentZone.ignoreBuilding, true);
        allowBuilding.onValueChanged.AddListener(new UnityAction<bool>(AllowBuildingToggled));
        prioritizeStorage.SetIsOnWithoutNotify(contentZone.prioritizeStorage, true);
        prioritizeStorage.onValueChanged.AddListener(new UnityAction<bool>(PrioritizeStorageToggled));

        inventoryDetailButton.onClick.AddListener(new UnityAction(InstantiateInventoryDialogue));
        inventoryDetailButton.onClick.AddListener(delegate {
        });

        zoneDetailButton.onClick.AddListener(new UnityAction(InstantiateZoneTenureDialogue));

        zonePrioritiesButton.onClick.AddListener(new UnityAction(InstantiateZonePrioritiesDialogue));
        zoneProductionButton.onClick.AddListener(new UnityAction(InstantiateZoneProductionDialogue));
        zoneStoragesButton.onClick.AddListener(new UnityAction(InstantiateZoneStoragesDialogue));
        zoneFarmingButton.onClick.AddListener(new UnityAction(InstantiateZoneSoilDialogue));
        zoneAnimalsButton.onClick.AddListener(new UnityAction(InstantiateZoneAnimalsDialogue));
        zoneTreesButton.onClick.AddListener(new UnityAction(InstantiateZoneTreesDialogue));

        // Each accounting button shows only when the zone behaviour has the matching interface.
        // Priorities also needs a manageable production priority. Animals is hidden for the
        // Butchery zone even when its behaviour is an animal zone.
        zonePrioritiesButton.gameObject.SetActive(contentZone.GetZoneBehaviour() is IResourceProductionZone && contentZone.GetZoneBehaviour().HasManagableProductionPriority());
        zoneProductionButton.gameObject.SetActive(contentZone.GetZoneBehaviour() is IResourceProductionZone);
        zoneFarmingButton.gameObject.SetActive(contentZone.GetZoneBehaviour() is ISoilPlantingZone);
        zoneAnimalsButton.gameObject.SetActive(contentZone.GetZoneBehaviour() is IAnimalZone && !(contentZone.GetZoneAsset().zoneName == ZoneName.Butchery));
        zoneTreesButton.gameObject.SetActive(contentZone.GetZoneBehaviour() is ITreePlantingZone);

        warehouseDetailButton.gameObject.SetActive(contentZone.GetZoneOwner() != null);

        contextMenuCloseButton.onClick.AddListener(delegate {
            UIManager.instance.CloseUIContextMenu(true);
        });

        // The owner and market-presence buttons exist only for zones with a tenure. Both of their
        // handlers dereference GetZoneTenure().GetOwner().
        if (contentZone.GetZoneTenure() != null) {

            ownerDetailButton.gameObject.SetActive(true);
            ownerDetailButton.onClick.AddListener(new UnityAction(InstantiateBookDialogueFamilyDialogue));

            marketPresenceButton.gameObject.SetActive(true);
            marketPresenceButton.onClick.AddListener(new UnityAction(InstantiateFamilyMarketPresenceDialogue));
        } else {
            ownerDetailButton.gameObject.SetActive(false);
            marketPresenceButton.gameObject.SetActive(false);
        }

        if (contentZone.GetZoneBehaviour() is VillaBehavior villaBehavior) {
            nobleFamiliesInList = new List<WorldOrganization>();
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            int counter = 0;
            int selectedFamilyIndex = 0;
            // Lists this player's noble houses that are not hosted in any villa. counter counts
            // only the listed families, so selectedFamilyIndex is an index into the dropdown.
            // Example: with houses A (hosted elsewhere), B and C, where C is the villa's invited
            // family, B gets index 0, C gets index 1, and the dropdown opens on 1.
            foreach (WorldOrganization org in NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse)) {
                if (org.hostedInVilla == null) {
                    options.Add(new TMP_Dropdown.OptionData(org.GetOrganizationName(), NPCManager.instance.GetProfessionDefinition(org.GetFamilyProfession()).professionIcon));
                    nobleFamiliesInList.Add(org);
                    if (org == villaBehavior.invitedOrganization) {
                        selectedFamilyIndex = counter;
                    }
                    counter++;
                }
            }
            nobleFamiliesDropdown.AddOptions(options);
            nobleFamiliesDropdown.SetValueWithoutNotify(selectedFamilyIndex);
            // With no eligible family the selection is null. RefreshHost then keeps the invite
            // button disabled.
            selectedNobleFamily = nobleFamiliesInList.Count > 0 ? nobleFamiliesInList[selectedFamilyIndex] : null;
            RefreshHost();
        }

        warehouseDetailButton.onClick.AddListener(new UnityAction(InstantiateBookDialogueFinancesDialogue));
        warehouseDetailButton.onClick.AddListener(delegate {
            UIManager.instance.CloseUIContextMenu(true);
        });

        templateInfoRow.gameObject.SetActive(false);
        // Template creation is offered only for zone sizes the templates manager accepts. The name
        // row stays hidden until the button is pressed.
        createTemplate.interactable = BuildingTemplatesManager.instance.IsAllowedZoneSizeForTemplateCreation(contentZone);
        createTemplate.onClick.AddListener(new UnityAction(OnCreateTemplateClicked));
        templateNameInput.onValueChanged.AddListener(new UnityAction<string>(OnTemplateNameInputchanged));
        confirmTemplate.onClick.AddListener(new UnityAction(OnConfirmTemplateClicked));

        furnitureTierUp.onClick.AddListener(new UnityAction(OnFurnitureTierUp));
        furnitureTierDown.onClick.AddListener(new UnityAction(OnFurnitureTierDown));
        storageTierUp.onClick.AddListener(new UnityAction(OnStorageTierUp));
        storageTierDown.onClick.AddListener(new UnityAction(OnStorageTierDown));

        // Restores the tiers last used for this zone before the first build list is made.
        furnitureTier = contentZone.lastFurnitureTier;
        storageTier = contentZone.lastStorageTier;
        
        buildMenuObjects = new List<GameObject>();
        RefreshRequiredItems();
        Refresh();
    }

    /// <summary>
    /// Each tier button shifts the tier by one and rebuilds the rows. The interactable limits set
    /// in RefreshRequiredItems keep the value inside its range.
    /// </summary>
    public void OnFurnitureTierUp() {
        furnitureTier++;
        RefreshRequiredItems();
        Refresh();
    }

    public void OnFurnitureTierDown() {
        furnitureTier--;
        RefreshRequiredItems();
        Refresh();
    }

    public void OnStorageTierUp() {
        storageTier++;
        RefreshRequiredItems();
        Refresh();
    }

    public void OnStorageTierDown() {
        storageTier--;
        RefreshRequiredItems();
        Refresh();
    }

    /// <summary>
    /// Destroys the current rows, updates the tier buttons and labels, then recreates one row per
    /// UI-visible buildable object of the zone asset. Refresh must run afterwards to show or hide
    /// the new rows by unlock state.
    /// </summary>
    private void RefreshRequiredItems() {
        foreach (GameObject g in buildMenuObjects) {
            Destroy(g);
        }

        // The arrows disable at the range ends, so the tier values never leave 0..3 for furniture
        // or 0..1 for storage.
        furnitureTierDown.interactable = furnitureTier > 0;
        furnitureTierUp.interactable = furnitureTier < 3;
        storageTierDown.interactable = storageTier > 0;
        storageTierUp.interactable = storageTier < 1;

        // Labels show the tier one-based, so tier 0 displays as 1.
        furnitureTierLabel.text = (furnitureTier + 1).ToString();
        storageTierLabel.text = (storageTier + 1).ToString();

        contentZone.lastFurnitureTier = furnitureTier;
        contentZone.lastStorageTier = storageTier;

        allStructureList = new List<StructureAsset>();
        storageItemsList = new List<StructureAsset>();
        furnitureItemsList = new List<StructureAsset>();
        buildMenuObjects = new List<GameObject>();

        foreach (ZoneAsset.BuildableObjectInZone buildableObjectInZone in contentZone.GetZoneAsset().GetBuildableObjectsInZone()) {
            if (buildableObjectInZone.visibleInUI) {
                if (buildableObjectInZone.structureAsset != null) {
                    CreateStructureAssetInList(buildableObjectInZone.structureAsset);
                } else if (buildableObjectInZone.tierCollection != null) {

                    // Finds the highest tier reached by consecutive unlocked tiers from index 0.
                    // The scan stops at the first locked one, so a locked tier 1 hides an unlocked
                    // tier 2. The result stays -1 when tier 0 is locked, and then no row is made.
                    int unlockedTierIndex = -1;
                    for (int i = 0; i < buildableObjectInZone.tierCollection.assetForTier.Count; i++) {
                        if (!buildableObjectInZone.tierCollection.assetForTier[i].IsUnlockedByGoals()) {
                            break;
                        }
                        unlockedTierIndex = i;
                    }
                    if (unlockedTierIndex >= 0) {
                        // Clamps the chosen tier to the highest unlocked one. Example: tiers 0 and
                        // 1 unlocked (unlockedTierIndex 1) with furnitureTier 3 gives
                        // assetForTier[1], and furnitureTier 0 gives assetForTier[0]. Storage
                        // collections use storageTier and all others use furnitureTier.
                        if (buildableObjectInZone.tierCollection.categoryName == StructureSubCategoryName.Storage) {
                            if (storageTier > unlockedTierIndex) {
                                CreateStructureAssetInList(buildableObjectInZone.tierCollection.assetForTier[unlockedTierIndex]);
                            } else {
                                CreateStructureAssetInList(buildableObjectInZone.tierCollection.assetForTier[storageTier]);
                            }
                        } else {
                            if (furnitureTier > unlockedTierIndex) {
                                CreateStructureAssetInList(buildableObjectInZone.tierCollection.assetForTier[unlockedTierIndex]);
                            } else {
                                CreateStructureAssetInList(buildableObjectInZone.tierCollection.assetForTier[furnitureTier]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sorts the asset into one of three tables by sub-category. Storage goes to the storage table,
    /// any other defined sub-category to the furniture table, and Undefined to the structures
    /// table. The new row is appended to buildMenuObjects at the same time as allStructureList,
    /// which keeps the two lists index-aligned.
    /// </summary>
    private void CreateStructureAssetInList(StructureAsset asset) {
        RectTransform parentTable = null;
        allStructureList.Add(asset);
        if (asset.subCategoryName == StructureSubCategoryName.Storage) {
            parentTable = storagesTable;
            storageItemsList.Add(asset);
        } else if (asset.subCategoryName != StructureSubCategoryName.Undefined) {
            parentTable = furnituresTable;
            furnitureItemsList.Add(asset);
        } else {
            parentTable = structuresTable;
        }
        GameObject createdStructurePlacement = Instantiate(tableListItemStructure, parentTable);
        createdStructurePlacement.SetActive(true);
        buildMenuObjects.Add(createdStructurePlacement);
        BuildItemHoverTableStructure hoverStructurePlacement = createdStructurePlacement.GetComponent<BuildItemHoverTableStructure>();
        hoverStructurePlacement.SetListItem(asset);
    }

    /// <summary>
    /// Only acts for villa zones. It shows either the invite controls or the current visit and its
    /// countdown, depending on whether the villa has an invited organization.
    /// </summary>
    private void RefreshHost() {
        if (contentZone.GetZoneBehaviour() is VillaBehavior villaBehavior) {
            bool isBeingVisited = villaBehavior.invitedOrganization != null;
            hostVisitParent.gameObject.SetActive(!isBeingVisited);
            visitingParent.gameObject.SetActive(isBeingVisited);
            if (!isBeingVisited) {
                // An invite needs a selected family whose ruler relationship standard is above
                // zero.
                inviteButton.interactable = selectedNobleFamily != null && selectedNobleFamily.GetFamilyRulerRelationshipStandard() > 0f;
            } else {
                if (villaBehavior.invitedOrganization.HasActiveOrganization()) {
                    // The world time is in seconds. The end of the visit is the invite timestamp
                    // plus the arrival days and the hosting years converted to days, times 86400.
                    // Subtracting the current time and dividing by 86400 gives the days left.
                    // Example: 2 arrival days, 10 hosting days, invited 5 days ago: (2 + 10 - 5) =
                    // 7.0 days. The result is clamped so an overdue visit shows 0.0.
                    float totalDaysOfVisit = villaBehavior.invitedOrganization.hostedInVillaTimestamp + (NPCManager.instance.npcData.daysToArriveForHosting + NPCManager.instance.npcData.nobleHostingLengthInYears * WorldTime.daysInYear) * 24 * 60 * 60 - GameManager.instance.GetWorldTime();
                    totalDaysOfVisit /= (60f * 60f * 24f);
                    totalDaysOfVisit = Mathf.Max(totalDaysOfVisit, 0f);
                    diplomaticVisitWillEndLabel.text = LocalizationManager.GetUIText("UI_diplomaticVisitWillEndIn") + " " + totalDaysOfVisit.ToString("F1") + " " + LocalizationManager.GetUIText("UI_Days");
                    visitingFamilyLabel.text = LocalizationManager.GetUIText("UI_currentlyHosting") + " " + villaBehavior.invitedOrganization.GetOrganizationName();
                } else {
                    // Before the family has an active organization, the countdown runs only to the
                    // end of the arrival period.
                    float totalDaysOfVisit = villaBehavior.invitedOrganization.hostedInVillaTimestamp + (NPCManager.instance.npcData.daysToArriveForHosting) * 24 * 60 * 60 - GameManager.instance.GetWorldTime();
                    totalDaysOfVisit /= (60f * 60f * 24f);
                    totalDaysOfVisit = Mathf.Max(totalDaysOfVisit, 0f);
                    diplomaticVisitWillEndLabel.text = LocalizationManager.GetUIText("UI_diplomaticVisitWillArriveIn") + " " + totalDaysOfVisit.ToString("F1") + " " + LocalizationManager.GetUIText("UI_Days");
                    visitingFamilyLabel.text = LocalizationManager.GetUIText("UI_currentlyHosting") + " " + villaBehavior.invitedOrganization.GetOrganizationName();
                }
            }
        }
    }

    /// <summary>
    /// Shows an empty name field with the confirm button disabled. OnTemplateNameInputchanged
    /// enables the button once a usable name is typed.
    /// </summary>
    private void OnCreateTemplateClicked() {
        templateInfoRow.gameObject.SetActive(true);
        templateNameInput.gameObject.SetActive(true);
        toggleParent.gameObject.SetActive(true);
        templateNameInput.SetTextWithoutNotify("");
        confirmTemplate.gameObject.SetActive(true);
        templateCreatedLabel.gameObject.SetActive(false);
        confirmTemplate.interactable = false;
    }

    /// <summary>
    /// Hides the input and toggles and shows the created label, then saves the template with the
    /// chosen tile and tree options.
    /// </summary>
    private void OnConfirmTemplateClicked() {
        templateNameInput.gameObject.SetActive(false);
        confirmTemplate.gameObject.SetActive(false);
        templateCreatedLabel.gameObject.SetActive(true);
        toggleParent.gameObject.SetActive(false);
        BuildingTemplatesManager.instance.SaveBuildingTemplate(contentZone, templateNameInput.text, storeZoneTiles.isOn, storeTrees.isOn);
    }

    /// <summary>
    /// Confirm stays disabled for an empty name or for a name already used by a template of this
    /// zone type.
    /// </summary>
    public void OnTemplateNameInputchanged(string val) {
        confirmTemplate.interactable = val != "" && !BuildingTemplatesManager.instance.BuildingTemplateNameWithZoneExist(contentZone.GetZoneAsset().zoneName, val); ;
    }

    public void AllowBuildingToggled(bool val) {
        contentZone.ignoreBuilding = !val;
    }

    public void PrioritizeStorageToggled(bool val) {
        contentZone.prioritizeStorage = val;
    }

    public void Open() {

    }

    /// <summary>
    /// Every accounting button follows the same pattern: create the report dialogue, open it on its
    /// tab for the zone owner and this zone, then close this context menu.
    /// </summary>
    public void InstantiateZonePrioritiesDialogue() {
        UIAccountingReport zoneStorages = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        zoneStorages.Init(AccountingReportTabName.Priorities, contentZone.GetZoneOwner(), contentZone);
        zoneStorages.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateZoneProductionDialogue() {
        UIAccountingReport zoneStorages = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        zoneStorages.Init(AccountingReportTabName.Products, contentZone.GetZoneOwner(), contentZone);
        zoneStorages.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateZoneStoragesDialogue() {
        UIAccountingReport zoneStorages = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        zoneStorages.Init(AccountingReportTabName.Storage, contentZone.GetZoneOwner(), contentZone);
        zoneStorages.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateZoneSoilDialogue() {
        UIAccountingReport zoneSoil = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        zoneSoil.Init(AccountingReportTabName.Soil, contentZone.GetZoneOwner(), contentZone);
        zoneSoil.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateZoneAnimalsDialogue() {
        UIAccountingReport zoneAnimals = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        zoneAnimals.Init(AccountingReportTabName.Animals, contentZone.GetZoneOwner(), contentZone);
        zoneAnimals.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateZoneTreesDialogue() {
        UIAccountingReport zoneAnimals = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        zoneAnimals.Init(AccountingReportTabName.Trees, contentZone.GetZoneOwner(), contentZone);
        zoneAnimals.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateInventoryDialogue() {
        UIInventoryDetail inventoryDetail = UIManager.instance.InstantiateUIDialogue(UIDialogueName.InventoryDetail, false) as UIInventoryDetail;
        inventoryDetail.Init(contentZone);
        inventoryDetail.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    public void InstantiateZoneTenureDialogue() {
        UIZoneTenure zonetenure = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ZoneTenure, false) as UIZoneTenure;
        zonetenure.Init(contentZone);
        zonetenure.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    /// <summary>
    /// Opens the population book on the tenure owner's organization and its head. It is only
    /// reachable when the zone has a tenure.
    /// </summary>
    public void InstantiateBookDialogueFamilyDialogue() {
        UIPopulationBook familyDetail = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FamilyDetail, false) as UIPopulationBook;
        var owner = contentZone.GetZoneTenure().GetOwner();
        familyDetail.Init(owner.worldOrganization, owner.GetHeadOfOrganization(), AgentFilterType.Undefined, UIPopulationBookSubTypeType.Personality, null);
        familyDetail.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    /// <summary>
    /// The trading report is scoped to the tenure owner with no zone, so it covers the family's
    /// whole market presence rather than this zone.
    /// </summary>
    public void InstantiateFamilyMarketPresenceDialogue() {
        UIAccountingReport reportDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport, false) as UIAccountingReport;
        var owner = contentZone.GetZoneTenure().GetOwner();
        reportDialogue.Init(AccountingReportTabName.Trading, owner, null);
        reportDialogue.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    /// <summary>
    /// Warehouse zones open the trade tab with no organization. Other zones open the donate tab for
    /// the owner's organization, or for null when the zone has no owner.
    /// </summary>
    public void InstantiateBookDialogueFinancesDialogue() {
        UIFinancesBook financesBook = UIManager.instance.InstantiateUIDialogue(UIDialogueName.FinancesBook, false) as UIFinancesBook;
        if (contentZone.GetZoneBehaviour() is WarehouseBehavior warehouseBehavior) {
            financesBook.Init(FinancesTabName.Trade, null);
        } else {
            if (contentZone.GetZoneOwner() != null) {
                financesBook.Init(FinancesTabName.Donate, contentZone.GetZoneOwner().worldOrganization);
            } else {
                financesBook.Init(FinancesTabName.Donate, null);
            }
        }
        financesBook.Open();
        UIManager.instance.CloseUIContextMenu(true);
    }

    /// <summary>
    /// If one of the listed tutorial glows is active, the zone highlight glow is reset in the
    /// active sequence. The listeners added in Init are then removed before the object is
    /// destroyed. The menu always reports that it closed.
    /// </summary>
    public bool Close(bool forceClose) {
        if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.FeafButton) || TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZonePriorityManagementButton) || 
            TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneAnimalManagementButton) || TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneSoilManagementButton) || 
            TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ZoneTreeManagementButton) || TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.QuickBuildItem)) {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.ZoneHighlight, TutorialSequenceManager.instance.GetActiveGlowSequence(), false);
        }
        startTitleEdit.onClick.RemoveListener(new UnityAction(OnStartTitleEditClick));
        confirmTitleEdit.onClick.RemoveListener(new UnityAction(OnConfirmTitleEditClick));
        nobleFamiliesDropdown.onValueChanged.RemoveListener(new UnityAction<int>(OnNobleFamilySelected));
        inviteButton.onClick.RemoveListener(new UnityAction(OnInviteClick));
        uninviteButton.onClick.RemoveListener(new UnityAction(OnUninviteClick));

        Destroy(gameObject);
        return true;
    }

    public Zone GetContentZone() {
        return contentZone;
    }

    /// <summary>
    /// The option index maps directly into nobleFamiliesInList, because both were filled in the
    /// same loop.
    /// </summary>
    public void OnNobleFamilySelected(int option) {
        selectedNobleFamily = nobleFamiliesInList[option];
        inviteButton.interactable = selectedNobleFamily.GetFamilyRulerRelationshipStandard() > 0f;
    }

    /// <summary>
    /// Links both ways, recording the family's host villa and the villa's invited family, and
    /// stamps the current world time that RefreshHost counts down from. The zone icon owner is set
    /// from the zone owner's organization, so the zone is expected to have an owner here.
    /// </summary>
    public void OnInviteClick() {
        selectedNobleFamily.hostedInVillaTimestamp = GameManager.instance.GetWorldTime();
        selectedNobleFamily.hostedInVilla = contentZone.GetZoneBehaviour() as VillaBehavior;
        selectedNobleFamily.hostedInVilla.invitedOrganization = selectedNobleFamily;
        contentZone.SetZoneIconOwner(contentZone.GetZoneOwner().worldOrganization);
        RefreshHost();
    }

    /// <summary>
    /// Marks the visit as ended early before ending it, then moves the selection back to the first
    /// listed family. The list itself is not rebuilt after an uninvite.
    /// </summary>
    public void OnUninviteClick() {
        VillaBehavior villa = contentZone.GetZoneBehaviour() as VillaBehavior;
        villa.invitedOrganization.hostingImpact.endedEarly = true;
        villa.invitedOrganization.EndNobleFamilyVisit();
        selectedNobleFamily = nobleFamiliesInList.Count > 0 ? nobleFamiliesInList[0] : null;
        nobleFamiliesDropdown.SetValueWithoutNotify(0);
        contentZone.SetZoneIconOwner(contentZone.GetZoneOwner().worldOrganization);
        RefreshHost();
    }

    /// <summary>
    /// Inn toggle handlers write only when the zone behaviour is still an inn and otherwise do
    /// nothing.
    /// </summary>
    public void OnServeMealsValueChanged(bool val) {
        if (contentZone.GetZoneBehaviour() is InnBehavior innBehavior) {
            innBehavior.canServeMealsToLocals = val;
        }
    }

    public void OnServeBedsValueChanged(bool val) {
        if (contentZone.GetZoneBehaviour() is InnBehavior innBehavior) {
            innBehavior.canServeBedsToLocals = val;
        }
    }

    /// <summary>
    /// Runs every frame from Update. While the tutorial is linked to this zone, it keeps the zone
    /// highlight active and lights the rows whose structure the quick-build step points to. It then
    /// shows only goal-unlocked rows and records which tables have at least one row.
    /// </summary>
    public void Refresh() {
        if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithZone(contentZone.GetZoneAsset().zoneName)) {
            TutorialSequenceManager.instance.OnGlowElementActivated(GlowElementID.ZoneHighlight);
            if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.QuickBuildItem)) {
                foreach (GameObject menuItem in buildMenuObjects) {
                    StructureName assetName = menuItem.GetComponent<BuildItemHoverTableStructure>().asset.structureName;
                    if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithStructure(assetName)) {
                        menuItem.GetComponent<UITutorialElementGlow>().ToggleActivated(true);
                    }
                }
            }
        }

        bool furnituresAvailable = false;
        bool storagesAvailable = false;
        bool structuresAvailable = false;
        bool itemsAvailable = false;
        // Relies on allStructureList and buildMenuObjects being index-aligned, as
        // CreateStructureAssetInList keeps them.
        for (int i = 0; i < allStructureList.Count; i++) {
            if (allStructureList[i].IsUnlockedByGoals()) {
                buildMenuObjects[i].SetActive(true);
                if (storageItemsList.Contains(allStructureList[i])) {
                    storagesAvailable = true;
                } else if (furnitureItemsList.Contains(allStructureList[i])) {
                    furnituresAvailable = true;
                } else {
                    structuresAvailable = true;
                }
                itemsAvailable = true;
            } else {
                buildMenuObjects[i].SetActive(false);
            }
        }

        // With nothing available, the label is shown and the structures table is still kept
        // visible. The furniture and storage tables show only when they hold a visible row.
        requiresNothingLabel.gameObject.SetActive(!itemsAvailable);
        structuresTable.gameObject.SetActive(structuresAvailable || !itemsAvailable);
        furnituresTable.gameObject.SetActive(furnituresAvailable);
        storagesTable.gameObject.SetActive(storagesAvailable);
    }

    public void OnStartTitleEditClick() {
        zoneTitleInput.interactable = true;
        zoneTitleInput.Select();
        startTitleEdit.gameObject.SetActive(false);
        confirmTitleEdit.gameObject.SetActive(true);
    }

    /// <summary>
    /// The typed name is written to the zone only on confirm. The field then becomes read-only
    /// again, and the edit and confirm buttons swap back.
    /// </summary>
    public void OnConfirmTitleEditClick() {
        zoneName = zoneTitleInput.text;
        zoneTitleInput.interactable = false;
        startTitleEdit.gameObject.SetActive(true);
        confirmTitleEdit.gameObject.SetActive(false);
        contentZone.SetName(zoneName);
    }

    /// <summary>
    /// Polling every frame picks up goal unlocks, tutorial steps and the visit timer without any
    /// events from those systems.
    /// </summary>
    public void Update() {
        Refresh();
        RefreshHost();
    }
}
