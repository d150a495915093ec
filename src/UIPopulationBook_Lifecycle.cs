/*
 * Holds the setup and teardown part of the population book dialogue. InitForCache runs once: it
 * wires every button and input to its handler, builds the item pools, creates the equipment
 * toggles, and then hides the object. Init runs for each viewing. It resolves which organization,
 * NPC and work group to show, rebuilds the regiment toggles and loads the left page. Open
 * subscribes to manager events, and Close removes those subscriptions again unless unsaved
 * equipment changes make it refuse. The two Clear methods return displayed items to the pools
 * built here and reset their lists, so the next page load starts empty.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class UIPopulationBook : MonoBehaviour, IUIDialogue {
    /// <summary>
    /// One-time setup for the cached dialogue. Every AddListener here is permanent and is not
    /// undone in Close, so calling this twice would register each handler twice and make each click
    /// fire twice.
    /// </summary>
    public void InitForCache() {
        relationships.gameObject.SetActive(false);
        UIBookDialogueScript.onDialogueOpen.AddListener(OnDialogueOpen);

        closeButton.onClick.AddListener(() => {
            UIManager.instance.CloseUIDialogue(this, false);
        });
        // These pools are created once and shared by every page load. ClearNPCData and
        // ClearNPCFamilyData hand items back to them instead of destroying them.
        familyTreeItemsPool = new ObjectPoolTyped<NPCTreeItem>(15, 5, familyTreeItem, familyTreeItemsPoolTransform);
        familyTreeRowsPool = new ObjectPool(4, 1, familyTreeRow, familyTreeRowsPoolTransform);
        relationshipPairItemsPool = new ObjectPoolTyped<UIRelationshipPairItem>(5, 3, relationshipPairItem, relationshipPairItemPoolTransform);
        needItemsPool = new ObjectPoolTyped<UINeedItem>(5, 3, needItem, needItemsPoolTransform);
        feedbackItemsPool = new ObjectPoolTyped<FeedbackItem>(3, 1, feedbackItem, feedbackItemsPoolTransform);
        // Profession and skill items use the fixed pool type and are parented straight to their
        // content holders. ClearNPCData resets them with DeactivateAll rather than by storing each
        // item back.
        professionItemsPool = new ObjectPoolFixedTyped<ProfessionItem>(3, 1, professionItem, professionContent);
        skillItemsPool = new ObjectPoolFixedTyped<SkillItem>(3, 1, skillItem, skillsContent);
        conditionItemsPool = new ObjectPoolTyped<ConditionItem>(5, 1, conditionItemPrefab.gameObject, healthConditionPoolHolder);
        questDeliveryItemsPool = new ObjectPoolTyped<QuestDeliveryItem>(5, 1, questDeliveryItemPrefab.gameObject, questDeliveryItemPoolHolder);
        questDeliveryResourceItemsPool = new ObjectPoolTyped<QuestDeliveryResourceItem>(5, 1, questDeliveryResourceItemPrefab.gameObject, questDeliveryResourceItemPoolHolder);
        questDeliveryItems = new List<QuestDeliveryItem>();

        initiateRegimentCreationButton.onClick.AddListener(InitiateCreateNewRegiment);

        changeSeasonalPayAmount.onClick.AddListener(OnSeasonalPayChangeTriggered);
        confirmSeasonalPayAmount.onClick.AddListener(OnSeasonalPayConfirmTriggered);
        seasonalPayGoldInput.onValueChanged.AddListener(OnSeasonalPayInputValueChanged);
        seasonalPaySilverInput.onValueChanged.AddListener(OnSeasonalPayInputValueChanged);
        seasonalPayCopperInput.onValueChanged.AddListener(OnSeasonalPayInputValueChanged);

        // Height left for the left page's standard content after the two fixed header blocks are
        // taken out. For example, headers of 80 and 40 leave 558 - 80 - 40 = 438.
        maxStandardContentSize = (558f - nameAndActionsGO.sizeDelta.y - ownershipGO.sizeDelta.y);
        // The layout spacing is cached here so later size calculations need not look the component
        // up again.
        standardContentSpacing = leftPageStandardContent.GetComponent<VerticalLayoutGroup>().spacing;
        gatherIntelligenceButton.onClick.AddListener(OnIntelligenceGatheringClicked);
        interruptGatheringIntelligenceButton.onClick.AddListener(OnIntelligenceGatheringCancelClicked);
        orderNewPropagandaButton.onClick.AddListener(OnOrderPropagandaButtonClicked);

        // Maps each slot to its restriction toggle. Dictionary.Add throws ArgumentException on a
        // repeated key, so no two toggles may share the same usedForSlot.
        modifyEquipmentSlotsDictionary = new();
        foreach (RestrictEquipmentSlotToggle toggle in modifyEquipmentSlotToggles) {
            modifyEquipmentSlotsDictionary.Add(toggle.usedForSlot, toggle);
        }

        equipmentForSlotToggles = new();
        // The first toggle is created with a null definition and stands for "no equipment". It is
        // kept in noEquipmentToggle, not in the dictionary, and is instantiated first so it comes
        // first under equipmentForSlotContent.
        GameObject go = GameObject.Instantiate(equipmentForSlotTogglePrefab.gameObject, equipmentForSlotContent);
        EquipmentForSlotToggle toggleEquipment = go.GetComponent<EquipmentForSlotToggle>();
        toggleEquipment.SetEquipment(null);
        noEquipmentToggle = toggleEquipment;

        // Create all prioritized equipment definitions
        foreach (EquipmentName priorityEquipment in Enum.GetValues(typeof(EquipmentName))) {
            // None is an enum value with no definition, so it gets no toggle.
            if (priorityEquipment == EquipmentName.None) {
                continue;
            }
            EquipmentDefinition equipmentDefinition = EconomyManager.instance.GetEquipmentDefinition(priorityEquipment);
            // Only non-animal equipment that has a definition gets a toggle, keyed by its enum
            // value. Toggles are created in enum order.
            if (equipmentDefinition != null && equipmentDefinition.isAnimalEquipment == false) {
                go = GameObject.Instantiate(equipmentForSlotTogglePrefab.gameObject, equipmentForSlotContent);
                toggleEquipment = go.GetComponent<EquipmentForSlotToggle>();
                toggleEquipment.SetEquipment(equipmentDefinition);
                equipmentForSlotToggles.Add(priorityEquipment, toggleEquipment);
            } else if (equipmentDefinition == null) {
                Debug.Log("Unimplented: " + priorityEquipment.ToString());
            }
        }

        confirmEquipmentChanges.onClick.AddListener(OnConfirmEquipmentTemplateChanges);

        generatedRecipeItems = new List<ResourceListItem>();

        scheduleForExecutionButton.onClick.AddListener(ScheduleExecution);
        removeExecutionScheduleButton.onClick.AddListener(UnscheduleExecution);
        releaseFromPrisonNowButton.onClick.AddListener(ReleasePrisonerNow);
        updateSenteceLenghtButton.onClick.AddListener(UpdateSentenceLength);

        familyInventoryButton.onClick.AddListener(OpenFamilyInventoryUI);
        familyAccountingReportButton.onClick.AddListener(OpenAccountingReportUI);
        marketPresenceButton.onClick.AddListener(OpenMarketPresenceUI);
        inventoryButton.onClick.AddListener(OpenNPCInventoryUI);

        changePersonNameButton.onClick.AddListener(ChangePersonName);
        changePersonNameConfirm.onClick.AddListener(ConfirmPersonNameChange);

        changeFamilyNameButton.onClick.AddListener(ChangeFamilyName);
        changeFamilyNameConfirm.onClick.AddListener(ConfirmFamilyNameChange);

        proposeMarriageAction.onClick.AddListener(OnProposeMarriageClickAction);

        // The name fields start non-interactable.
        villagerName.interactable = false;
        familyName.interactable = false;

        sendToClergyButton.onClick.AddListener(OnForceToClergyPressed);
        forceToServantButton.onClick.AddListener(OnForceToServantPressed);
        expelFamilyButton.onClick.AddListener(OnExpelFamilyPressed);
        disbandGroupButton.onClick.AddListener(OnDisbandGroupPressed);
        enlistToMilitaryButton.onClick.AddListener(OnEnlistToMilitary);
        removeImportantRole.onClick.AddListener(OnRemoveImportantRole);
        sendBackToFamilyButton.onClick.AddListener(OnSendBackToFamilyPressed);

        promoteToGeneral.onClick.AddListener(OnPromoteToGeneral);
        // Each lambda passes its own tooltip key and position type to the shared
        // OnPromoteToPosition handler.
        promoteToExecutioner.onClick.AddListener(() => { OnPromoteToPosition("UI_ExecutionerTooltip", ImportantPersonType.Executioner); });
        promoteToIntelligenceOfficer.onClick.AddListener(() => { OnPromoteToPosition("UI_IntelligenceOfficerTooltip", ImportantPersonType.IntelligenceOfficer); });
        promoteToMarshal.onClick.AddListener(() => { OnPromoteToPosition("UI_MarshalTooltip", ImportantPersonType.Marshal); });
        promoteToBishop.onClick.AddListener(() => { OnPromoteToPosition("UI_BishopTooltip", ImportantPersonType.Bishop); });
        promoteToMinister.onClick.AddListener(() => { OnPromoteToPosition("UI_MinisterTooltip", ImportantPersonType.Minister); });
        promoteToMasterOfAffairs.onClick.AddListener(() => { OnPromoteToPosition("UI_MasterOfAffairsTooltip", ImportantPersonType.MasterOfAffairs); });
        promoteToMasterOfLaw.onClick.AddListener(() => { OnPromoteToPosition("UI_MasterOfLawTooltip", ImportantPersonType.MasterOfLaw); });
        promoteToMasterOfCoin.onClick.AddListener(() => { OnPromoteToPosition("UI_MasterOfCoinTooltip", ImportantPersonType.MasterOfCoin); });

        sendToPrisonButton.onClick.AddListener(SendToPrison);
        assassinateButton.onClick.AddListener(Assassinate);
        cancelAssassinationButton.onClick.AddListener(RemoveAssassination);

        familyTreeSiblingsItems = new List<NPCTreeItem>();
        familyTreeChildrenItems = new List<NPCTreeItem>();
        familyTreeGrandchildrenItems = new List<NPCTreeItem>();

        isPersonalEquipmentPreference.onValueChanged.AddListener(OnPersonalizedEquipmentToggled);

        schedulingToggles = new List<Toggle>();

        scheduleCelebrationButton.onClick.AddListener(OnScheduleCelebrationClicked);
        cancelCelebrationButton.onClick.AddListener(OnCancelCelebrationClicked);
        celebrationArea.onValueChanged.AddListener(OnCelebrationZoneSelected);
        cateringFamily.onValueChanged.AddListener(OnCateringSelected);

        sendToWarButton.onClick.AddListener(OnSendToWar);

        isCavalryToggle.onValueChanged.AddListener(OnIsCavalryValueChanged);

        regimentToggles = new List<RegimentItemToggle>();

        selectNPCButton.onClick.AddListener(OnNPCSelected);
        confirmCreation.onClick.AddListener(ConfirmCreationOfRegiment);

        // The family list gets its own one-time setup. The whole dialogue is then deactivated
        // until it is opened.
        familyList.InitForCache();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Setting the NPC through this method keeps the three tooltips pointing at the same NPC as the
    /// field. ClearNPCData calls it with null to detach them.
    /// </summary>
    void SetSelectedNPC(WorldNPC npc) {
        this.selectedNPC = npc;
        
        proposeMarriageTooltip.SetWorldNPC(npc);
        awaitsBabyHoverTooltip.SetWorldNPC(npc);
        availableHorsesTootlip.SetWorldNPC(npc);
    }

    /// <summary>
    /// Keeps the cavalry flag tooltip in step with the selected work group.
    /// </summary>
    void SetSelectedWorkGroup(WorkGroup workGroup)
    {
        this.selectedWorkGroup = workGroup;
        cavalryFlagTooltip.SetWorkGroup(workGroup);

    }

    /// <summary>
    /// Resolves the selection from whatever arguments were given. An organization with no NPC falls
    /// back to its head. An NPC with no organization takes the NPC's own organization. A given NPC
    /// always replaces workGroupToSelect with its assigned work group. Calling Init with only an
    /// NPC therefore fills in both the organization and the work group from that NPC.
    /// </summary>
    public void Init(WorldOrganization worldOrganization = null, WorldNPC npc = null, AgentFilterType agentFilter = AgentFilterType.Undefined
        , UIPopulationBookSubTypeType selectedSubType = UIPopulationBookSubTypeType.Personality, WorkGroup workGroupToSelect = null) {
        this.selectedWorldOrganization = worldOrganization;
        this.SetSelectedNPC(npc);
        // Undefined means no filter. Any other value is looked up by indexer, which throws
        // KeyNotFoundException if agentFilterDefinitions has no entry for it.
        this.selectAgentFilter = agentFilter == AgentFilterType.Undefined ? null : NPCManager.instance.agentFilterDefinitions[agentFilter];
        
        SetSelectedWorkGroup(workGroupToSelect);
        if(this.selectedWorldOrganization != null && this.selectedNPC == null) {
            this.SetSelectedNPC(this.selectedWorldOrganization.GetHeadOfOrganization());
        }
        if(this.selectedWorldOrganization == null && this.selectedNPC != null) {
            this.selectedWorldOrganization = this.selectedNPC.GetWorldOrganization();
        }
        if(this.selectedNPC != null) {
            // This runs after the first work group assignment, so an NPC's assigned work group
            // wins even when that is null.
            SetSelectedWorkGroup(this.selectedNPC.GetAssignedWorkGroup());
        }
        // The family list may return a different organization from the one passed in, and its
        // result replaces the selection.
        this.selectedWorldOrganization = familyList.Init(this.selectedWorldOrganization, this.selectedWorkGroup, this.selectAgentFilter);

        // Runs a second time because familyList.Init may have swapped the organization. The head
        // is then taken from the organization the list actually shows.
        if(this.selectedNPC == null && this.selectedWorldOrganization != null) {
            SetSelectedNPC(this.selectedWorldOrganization.GetHeadOfOrganization());
        }

        // These snapshots are read with ?. so they become null when no NPC could be resolved.
        this.selectedNPCWorldOrganization = this.selectedNPC?.GetWorldOrganization();
        this.selectedNPCAssignedWorkGroup = this.selectedNPC?.GetAssignedWorkGroup();
        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
        dropdownOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UI_NoEquipmentTemplate"
               )));
        

        familyTypeToggleGroup.Init();
        // Celebration state is read from the manager each time the dialogue is initialised. A
        // result of -1 is replaced by maxScheduledDays cast to int, so the day picker always holds
        // a usable value.
        celebrationScheduledDaysFromNow = PublicCelebrationManager.instance.GetDaysUntilNextCelebration();
        selectedCateringFamily = PublicCelebrationManager.instance.GetSelectedCateringOrganization();
        celebratoryZone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        if(celebrationScheduledDaysFromNow == -1) {
            celebrationScheduledDaysFromNow = (int)maxScheduledDays;
        }
        // Builds one toggle for each Demesne military work group the player can create. They are
        // added to regimentToggles so that Close can destroy them. Init rebuilds them every time.
        foreach (WorkGroupDefinition regimentDefinition in NPCManager.instance.workGroupFactory.GetAllWorkGroups(OrganizationType.Demesne)) {
            if(regimentDefinition.workGroupCategory == WorkGroupCategory.Military && regimentDefinition.canBeCreatedByPlayer) {
                GameObject go = GameObject.Instantiate(regimentItemToggle.gameObject, regimentTogglesParent);
                RegimentItemToggle itemToggle = go.GetComponent<RegimentItemToggle>();
                itemToggle.SetRegiment(regimentDefinition, OnRegimentTypeToggleValueChanged);
                regimentToggles.Add(itemToggle);
                go.gameObject.SetActive(true);
            }
        }
        
        // With no organization resolved, the left page shows the peasant error message instead of
        // data.
        if (this.selectedWorldOrganization != null) {
            LoadLeftPageData(this.selectedWorldOrganization, this.selectedNPC, null, null, selectedSubType);
        } else {
            LoadFamilyErrorMessage(FamilyBookPageType.Peasant);
        }
    }

    #region IUIDialogue

    /// <summary>
    /// Each subscription made here has a matching removal in Close, which runs once Close gets past
    /// the modified-equipment check.
    /// </summary>
    public void Open() {
        UIBookDialogueScript.Render();
        
        // This is a C# event, so += stacks duplicates. The -= in Close must run before the next
        // Open, or OnNextActionPerformed fires more than once.
        PlayerManager.instance.GetMainInputActions().UI.Next.performed += OnNextActionPerformed;

        NPCManager.instance.onWorkGroupChanged.AddListener(this.OnWorkGroupChange);
        NPCManager.instance.onWorkGroupRemoved.AddListener(this.OnWorkGroupRemoved);
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.AddListener(this.OnWorldNPCDeathWithoutFamily);
        NPCManager.instance.OnWorldNPCLeftMap.AddListener(this.OnNPCLeftOrReturnedMap);
        NPCManager.instance.OnWorldNPCSpawnedOnMap.AddListener(this.OnNPCLeftOrReturnedMap);
        NPCManager.instance.OnNPCBorn.AddListener(this.OnNPCBorn);
        NPCManager.instance.OnNPCMarriedIn.AddListener(this.OnNPCMarriedInOrOut);
        NPCManager.instance.OnNPCMarriedOut.AddListener(this.OnNPCMarriedInOrOut);
        NPCManager.instance.OnFamilyRelationshipChanged.AddListener(this.OnFamilyRelationshipChanged);
        NPCManager.instance.OnWorldOrganizationRemoved.AddListener(this.OnWorldOrganizationRemoved);
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(this.OnNPCFamilyControllerChanged);
        NPCManager.instance.OnWorldOrganizationAdded.AddListener(this.OnWorldOrganizationAdded);
        GameManager.instance.onLateMorningStartTick.AddListener(this.OnLateMorningStartTick);

        // Listens to the inventory of the ruling organization that is active at the time of
        // opening.
        PlayerManager.instance.GetActiveRulingOrganization().GetInventory().GetOnInventoryChangeEvent().AddListener(this.OnPlayerInventoryChanged);
    }

    public UIDialogueName GetName() {
        return UIDialogueName.FamilyDetail;
    }

    /// <summary>
    /// Highlights the selected NPC and pans the camera to it, but only when the NPC has an active
    /// presence on the map. Otherwise it does nothing.
    /// </summary>
    void OnNPCSelected() {
        if (selectedNPC != null) {
            if (selectedNPC.HasActiveNPC()) {
                PlayerManager.instance.SetHighlightedObject(selectedNPC.activeNPC.visualNPC);
                CameraManager.instance.PanToPosition(selectedNPC.activeNPC.GetPosInGrid());
            }
        }
    }

    /// <summary>
    /// Called through the onDialogueOpen listener registered in InitForCache, so the family list
    /// and the toggle group open together with the book.
    /// </summary>
    private void OnDialogueOpen() {
        familyList.Open();
        familyTypeToggleGroup.Open();
    }

    /// <summary>
    /// Detaches the current NPC and returns all of its displayed items to their pools. These lists
    /// are first created here rather than in InitForCache, so the null checks cover the very first
    /// call.
    /// </summary>
    private void ClearNPCData() {
        if(selectedNPC != null) {
            // This must come before SetSelectedNPC(null) below, which drops the only reference to
            // the NPC whose event still holds OnNPCChangedAction.
            selectedNPC.baseNPC.NPCChangedEvent.RemoveListener(OnNPCChangedAction);
        }
        if(agentConditionItems != null) {
            for (int i = 0; i < agentConditionItems.Count; i++) {
                conditionItemsPool.StorePooledObject(agentConditionItems[i], agentConditionItems[i].gameObject);
            }
        }
        if(relationshipPairItems != null) {
            for (int i = 0; i < relationshipPairItems.Count; i++) {
                relationshipPairItemsPool.StorePooledObject(relationshipPairItems[i], relationshipPairItems[i].gameObject);
            }
        }
        if(needItems != null) {
            for (int i = 0; i < needItems.Count; i++) {
                needItemsPool.StorePooledObject(needItems[i], needItems[i].gameObject);
            }
        }
        if(conflictingFamiliesItems != null) {
            for (int i = 0; i < conflictingFamiliesItems.Count; i++) {
                familyTreeItemsPool.StorePooledObject(conflictingFamiliesItems[i], conflictingFamiliesItems[i].gameObject);
            }
        }
        if(oppositionInvolvedMembers != null) {
            for (int i = 0; i < oppositionInvolvedMembers.Count; i++) {
                familyTreeItemsPool.StorePooledObject(oppositionInvolvedMembers[i], oppositionInvolvedMembers[i].gameObject);
            }
        }

        // Fixed pools are reset as a whole, and the lists that tracked their items are then
        // replaced with fresh ones.
        professionItemsPool.DeactivateAll();
        skillItemsPool.DeactivateAll();
        
        professionItems = new List<ProfessionItem>();
        skillItems = new List<SkillItem>();
        agentConditionItems = new List<ConditionItem>();
        relationshipPairItems = new List<UIRelationshipPairItem>();
        conflictingFamiliesItems = new List<NPCTreeItem>();
        oppositionInvolvedMembers = new List<NPCTreeItem>();
        needItems = new List<UINeedItem>();

        SetSelectedNPC(null);
        selectedNPCWorldOrganization = null;
        selectedNPCAssignedWorkGroup = null;

        // The family tree lists are created in InitForCache, so they need no null check. Each is
        // emptied into the pool and then replaced with a new list.
        foreach (NPCTreeItem item in familyTreeSiblingsItems) {
            familyTreeItemsPool.StorePooledObject(item, item.gameObject);
        }
        familyTreeSiblingsItems = new List<NPCTreeItem>();
        foreach (NPCTreeItem item in familyTreeChildrenItems) {
            familyTreeItemsPool.StorePooledObject(item, item.gameObject);
        }
        familyTreeChildrenItems = new List<NPCTreeItem>();
        foreach (NPCTreeItem item in familyTreeGrandchildrenItems) {
            familyTreeItemsPool.StorePooledObject(item, item.gameObject);
        }
        familyTreeGrandchildrenItems = new List<NPCTreeItem>();
    }

    /// <summary>
    /// Returns the organization-level items (tree items, tree rows, feedback and organization
    /// conditions) to their pools and starts fresh lists.
    /// </summary>
    private void ClearNPCFamilyData() {
        if(NPCTreeItems != null) {
            for (int i = 0; i < NPCTreeItems.Count; i++) {
                familyTreeItemsPool.StorePooledObject(NPCTreeItems[i], NPCTreeItems[i].gameObject);
            }
        }
        if(NPCTreeRows != null) {
            for (int i = 0; i < NPCTreeRows.Count; i++) {
                // The row pool is the untyped kind, so only the GameObject is handed back.
                familyTreeRowsPool.StorePooledObject(NPCTreeRows[i]);
            }
        }
        if(feedbackItems != null) {
            for (int i = 0; i < feedbackItems.Count; i++) {
                feedbackItemsPool.StorePooledObject(feedbackItems[i], feedbackItems[i].gameObject);
            }
        }
        if(organizationConditionItems != null) {
            for (int i = 0; i < organizationConditionItems.Count; i++) {
                conditionItemsPool.StorePooledObject(organizationConditionItems[i], organizationConditionItems[i].gameObject);
            }
        }
        
        // Cleared in place rather than replaced, unlike the lists below.
        regularWorkGroupMembers.Clear();
        
        NPCTreeItems = new List<NPCTreeItem>();
        NPCTreeRows = new List<GameObject>();
        feedbackItems = new List<FeedbackItem>();
        organizationConditionItems = new List<ConditionItem>();

        // Resets the tree selection together with the tree items it pointed into.
        selectedTreeItem = null;
    }

    /// <summary>
    /// Asks the player to confirm discarding unsaved equipment changes. On confirmation,
    /// OnEquipmentErrorModifiedConfirmed runs, and the given action only runs after that.
    /// </summary>
    public void TriggerEquipmentErrorModified(UnityAction confirmAction) {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, false) as UIConfirmMessageDialogue;
        dialogue.InitWithID("UIFamilyDetail_EquipmentIsModifiedError1", "UIFamilyDetail_EquipmentIsModifiedError2", null, () => {
            OnEquipmentErrorModifiedConfirmed(confirmAction);
        }, null, false);
        
        dialogue.Open();
    }
    public void OnEquipmentErrorModifiedConfirmed(UnityAction confirmAction) {
        // The flag is cleared before the action runs. If the action leads back into Close, the
        // check there then passes instead of opening this prompt again.
        SetPrioritizedEquipmentModifiedFlag(false);
        confirmAction();
    }
    /// <summary>
    /// Returns false to refuse closing while prioritized equipment changes are unsaved. It shows
    /// the confirm prompt, and that prompt closes the dialogue again once confirmed. In that case
    /// no listener is removed yet.
    /// </summary>
    public bool Close(bool forceClose) {
        if (prioritizedEquipmentWasModified) {
            TriggerEquipmentErrorModified(() => {
                UIManager.instance.CloseUIDialogue(this, false);
            });
            return false;
        }
        // The NPC's change listener is removed here as well as in ClearNPCData, so a closed book
        // no longer reacts to that NPC.
        if (selectedNPC != null) {
            selectedNPC.baseNPC.NPCChangedEvent.RemoveListener(OnNPCChangedAction);
        }

        familyList.Close();
        familyTypeToggleGroup.SetAnimationState(FamilyTypeToggleGroupAnimationState.closed);
        UIBookDialogueScript.SetAnimationState(UIBookAnimationState.Closed);

        PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;
        
        NPCManager.instance.OnNPCMarriedIn.RemoveListener(this.OnNPCMarriedInOrOut);
        NPCManager.instance.OnNPCMarriedOut.RemoveListener(this.OnNPCMarriedInOrOut);
        NPCManager.instance.onWorkGroupChanged.RemoveListener(this.OnWorkGroupChange);
        NPCManager.instance.onWorkGroupRemoved.RemoveListener(this.OnWorkGroupRemoved);
        NPCManager.instance.OnWorldNPCDeathWithoutFamily.RemoveListener(this.OnWorldNPCDeathWithoutFamily);
        NPCManager.instance.OnWorldNPCLeftMap.RemoveListener(this.OnNPCLeftOrReturnedMap);
        NPCManager.instance.OnWorldNPCSpawnedOnMap.RemoveListener(this.OnNPCLeftOrReturnedMap);
        NPCManager.instance.OnNPCBorn.RemoveListener(this.OnNPCBorn);
        NPCManager.instance.OnWorldOrganizationRemoved.RemoveListener(this.OnWorldOrganizationRemoved);
        NPCManager.instance.OnWorldOrganizationAdded.RemoveListener(this.OnWorldOrganizationAdded);
        NPCManager.instance.OnFamilyRelationshipChanged.RemoveListener(this.OnFamilyRelationshipChanged);
        GameManager.instance.onLateMorningStartTick.RemoveListener(this.OnLateMorningStartTick);

        PlayerManager.instance.GetActiveRulingOrganization().GetInventory().GetOnInventoryChangeEvent().RemoveListener(this.OnPlayerInventoryChanged);

        // Regiment toggles are destroyed rather than pooled because Init instantiates a fresh set
        // each time.
        foreach (RegimentItemToggle toggle in regimentToggles) {
            Destroy(toggle.gameObject);
        }
        regimentToggles = new List<RegimentItemToggle>();
        
        NPCManager.instance.OnWorldOrganizationOwnerChanged.RemoveListener(this.OnNPCFamilyControllerChanged);

        // Turns off the tutorial glow on the book's button when a population book sequence is
        // running.
        if(TutorialSequenceManager.instance.IsCurrentSequenceOfType(GlowSequenceType.PopulationBook)) {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.PopulationBookButton, TutorialSequenceManager.instance.GetActiveGlowSequence(), false);
        }

        return true;
    }

    #endregion
    /// <summary>
    /// Requires selectedTreeItem to be set: the old item's highlight is turned off before the new
    /// item is highlighted. The parameter hides the field of the same name, so this.selectedNPC is
    /// the current selection.
    /// </summary>
    public void SelectNPCTreeItem(NPCTreeItem newItem, WorldNPC selectedNPC) {
        selectedTreeItem.SetSelectionSprite(false);
        selectedTreeItem = newItem;
        selectedTreeItem.SetSelectionSprite(true);

        // Clicking the NPC that is already selected also focuses the camera on it.
        if(this.selectedNPC == selectedNPC) {
            OnNPCSelected();
        }
        // The right page is loaded with the sub type held in the field, not the one passed to
        // Init.
        LoadRightPageData(selectedSubType, selectedNPC);
    }

    /// <summary>
    /// Change passes false to the shared toggle method, and a successful confirm passes true.
    /// </summary>
    public void OnSeasonalPayChangeTriggered() {
        OnSeasonalPayChangeToggled(false);
    }

    public void OnSeasonalPayConfirmTriggered() {
        // Input must pass validation before anything is saved. TryParse results are ignored, so a
        // field that fails to parse counts as 0. For example, an empty copper field adds nothing,
        // and the total is just the gold and silver converted to copper.
        if (ValidateSeasonalPayInput()) {
            int.TryParse(seasonalPayGoldInput.text, out int goldAmount);
            int.TryParse(seasonalPaySilverInput.text, out int silverAmount);
            int.TryParse(seasonalPayCopperInput.text, out int copperAmount);
            int payInCopper = Utils.GetGoldAsCopper(goldAmount) + Utils.GetSilverAsCopper(silverAmount) + copperAmount;

            // The pay is stored in copper on the selected work group, and only then is the edit
            // mode switched back.
            selectedWorkGroup.SetIndividualPayAmount(payInCopper);
            OnSeasonalPayChangeToggled(true);
        }
    }
}
