public partial class UIPopulationBook : UnityEngine.MonoBehaviour, IUIDialogue
{
    /// <summary>
    /// Switches between two mutually exclusive sets of controls. When val is true, the read-only
    /// gold, silver and copper labels and the change button are shown, and the three input fields
    /// and the confirm button are hidden. When val is false, the reverse happens.
    /// </summary>
    public void OnSeasonalPayChangeToggled(bool val)
    {
        seasonalPayGoldInput.gameObject.SetActive(!val);
        seasonalPaySilverInput.gameObject.SetActive(!val);
        seasonalPayCopperInput.gameObject.SetActive(!val);
        confirmSeasonalPayAmount.gameObject.SetActive(!val);
        seasonalPayGoldAmount.gameObject.SetActive(val);
        seasonalPaySilverAmount.gameObject.SetActive(val);
        seasonalPayCopperAmount.gameObject.SetActive(val);
        changeSeasonalPayAmount.gameObject.SetActive(val);
    }

    /// <summary>
    /// Moves keyboard focus through the pay fields in a loop: gold to silver, silver to copper,
    /// copper back to gold. If none of the three has focus, nothing happens. The callback context
    /// is not read.
    /// </summary>
    public void OnNextActionPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (seasonalPayGoldInput.isFocused)
        {
            seasonalPaySilverInput.Select();
        }
        else if (seasonalPaySilverInput.isFocused)
        {
            seasonalPayCopperInput.Select();
        }
        else if (seasonalPayCopperInput.isFocused)
        {
            seasonalPayGoldInput.Select();
        }
    }

    /// <summary>
    /// Every edit to any of the three pay fields runs a full validation. The pass or fail result is
    /// discarded here, because validation already moves focus and rewrites the fields itself.
    /// </summary>
    public void OnSeasonalPayInputValueChanged(string value)
    {
        ValidateSeasonalPayInput();
    }

    /// <summary>
    /// Parses gold, then silver, then copper, and stops at the first field that is not an integer
    /// (empty text included) or is negative. That field gets focus and false is returned. Only a
    /// failing copper field also rewrites every field from a pay of 0. On success the three amounts
    /// are merged into one copper total, clamped, and written back split into gold, silver and
    /// copper again.
    /// </summary>
    private bool ValidateSeasonalPayInput()
    {
        int gold;
        if (!int.TryParse(seasonalPayGoldInput.text, out gold) || gold < 0)
        {
            seasonalPayGoldInput.Select();
            return false;
        }

        int silver;
        if (!int.TryParse(seasonalPaySilverInput.text, out silver) || silver < 0)
        {
            seasonalPaySilverInput.Select();
            return false;
        }

        int copper;
        if (!int.TryParse(seasonalPayCopperInput.text, out copper) || copper < 0)
        {
            seasonalPayCopperInput.Select();
            SetSeasonalPayElements(0);
            return false;
        }

        // copper has already been checked to be non-negative, so the uint cast keeps its value.
        // Gold and silver go through the Utils converters so that all three parts are in the same
        // copper unit before they are added.
        uint totalCopper = Utils.GetGoldAsCopperUnsigned(gold) + Utils.GetSilverAsCopperUnsigned(silver) + (uint)copper;
        // The cap is the copper value of 99 gold, 99 silver and 99 copper, the largest amount the
        // three fields are treated as holding. Any larger total is lowered to exactly this value.
        uint maxCopper = Utils.GetGoldAsCopperUnsigned(99) + Utils.GetSilverAsCopperUnsigned(99) + 99u;
        if (totalCopper > maxCopper)
        {
            totalCopper = maxCopper;
        }

        // Writing the clamped total back normalizes the fields. An entry above the cap becomes the
        // cap's own split, and the gold, silver and copper parts come from
        // Utils.GetMoneyDistribution rather than from the raw text.
        SetSeasonalPayElements((int)totalCopper);
        return true;
    }

    /// <summary>
    /// Keeps the edit fields and the display labels in step from one copper total.
    /// SetTextWithoutNotify changes the input text without firing the value-changed callback, so
    /// this method does not re-enter ValidateSeasonalPayInput.
    /// </summary>
    private void SetSeasonalPayElements(int pay)
    {
        MoneyDistribution distribution = Utils.GetMoneyDistribution(pay);
        seasonalPayGoldInput.SetTextWithoutNotify(distribution.gold.ToString());
        seasonalPaySilverInput.SetTextWithoutNotify(distribution.silver.ToString());
        seasonalPayCopperInput.SetTextWithoutNotify(distribution.copper.ToString());
        seasonalPayGoldAmount.text = distribution.gold.ToString();
        seasonalPaySilverAmount.text = distribution.silver.ToString();
        seasonalPayCopperAmount.text = distribution.copper.ToString();
    }

    /// <summary>
    /// Turns the left page into the regiment-type picker for a new group. If equipment edits are
    /// pending, it hands TriggerEquipmentErrorModified a callback that calls this method again, and
    /// changes nothing for now.
    /// </summary>
    public void InitiateCreateNewRegiment()
    {
        if (prioritizedEquipmentWasModified)
        {
            TriggerEquipmentErrorModified(new UnityEngine.Events.UnityAction(() => InitiateCreateNewRegiment()));
            return;
        }

        leftPageErrorText.gameObject.SetActive(false);
        leftPageStandardContent.SetActive(false);
        selectRegimentTypeParent.SetActive(true);
        // The first toggle is switched on without firing its callback, and the line after applies
        // that type by hand. This sets newSocialGroupType and the cavalry toggle even if the
        // toggle was already on. regimentToggles must not be empty.
        regimentToggles[0].toggle.SetIsOnWithoutNotify(true);
        OnRegimentTypeToggleValueChanged(regimentToggles[0].definition);
        regimentNameInputField.text = "";
        ValidateInitiateRegimentCreationButtonVisibility();
        // Set after the picker is shown. LoadLeftPageData clears this flag again, so it only lasts
        // while the picker is open.
        newSocialGroupMode = true;
        // The right page opens on the equipment sub-page with no NPC, because the new group has no
        // members yet.
        LoadRightPageData(UIPopulationBookSubTypeType.Equipment, null);
    }

    /// <summary>
    /// Stores the chosen type and enables the cavalry toggle only when the type supports horses.
    /// The name placeholder shows the type's display name, which becomes the group's name if no
    /// custom name is typed. The rest only drives tutorial glows.
    /// </summary>
    public void OnRegimentTypeToggleValueChanged(WorkGroupDefinition workGroup)
    {
        newSocialGroupType = workGroup.workGroupName;
        isCavalryToggle.interactable = workGroup.supportsHorseUse;
        regimentNamePlaceholderText.text = LocalizationManager.GetDisplayName(newSocialGroupType);

        WorkGroupName linkedWorkGroup = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedWorkGroup;
        // A linked work group equal to the enum default means no tutorial group is linked, so
        // there is nothing to highlight.
        if (linkedWorkGroup == default(WorkGroupName))
        {
            return;
        }

        bool linkedGroupExists = false;
        // If any entry in the active family list already has the linked work group, that group
        // exists and no creation hint is needed.
        foreach (UIPopulationBookNPCListItem listItem in familyList.GetActiveFamilyList())
        {
            if (listItem.activeWorkGroup != null && listItem.activeWorkGroup.GetWorkGroupName() == linkedWorkGroup)
            {
                linkedGroupExists = true;
                break;
            }
        }

        if (linkedGroupExists)
        {
            return;
        }

        foreach (RegimentItemToggle regimentToggle in regimentToggles)
        {
            // Only the toggle whose definition matches the linked group glows; every other toggle
            // has its glow switched off.
            regimentToggle.elementGlow.ToggleActivated(regimentToggle.definition.workGroupName == linkedWorkGroup);
        }

        // When the linked type is already picked, the confirm button glows next; otherwise the
        // type-selection button glows to steer the player toward it.
        GlowElementID glowElement = workGroup.workGroupName == linkedWorkGroup
            ? GlowElementID.ConfirmNewRegimentButton
            : GlowElementID.SelectNewRegimentTypeButton;
        TutorialSequenceManager.instance.SetGlowElement(glowElement, TutorialSequenceManager.instance.GetActiveGlowSequence(), false);
    }

    /// <summary>
    /// Builds the new group from newSocialGroupType for selectedWorldOrganization. It then adds the
    /// group to the player's ruling organization, refreshes the Demesne list, stores the equipment
    /// settings for the group and reloads the left page on it. That reload also clears
    /// newSocialGroupMode.
    /// </summary>
    public void ConfirmCreationOfRegiment()
    {
        WorkGroupDefinition definition = NPCManager.instance.workGroupFactory.GetWorkGroupDefinition(newSocialGroupType);
        WorkGroup newWorkGroup = NPCManager.instance.workGroupFactory.CreateWorkGroup(definition, selectedWorldOrganization);
        // MoveNext is called only once, so the returned enumerator runs only up to its first
        // yield. Any later steps are not continued here.
        newWorkGroup.AfterLoadingFinished().MoveNext();
        // An empty name field leaves the group with its default name instead of setting an empty
        // custom name.
        if (regimentNameInputField.text != "")
        {
            newWorkGroup.SetCustomName(regimentNameInputField.text);
        }

        PlayerManager.instance.GetWorldRulingOrganization().AddWorkGroup(newWorkGroup);
        familyList.RefreshList(FamilyBookPageType.Demesne, selectedWorldOrganization, newWorkGroup, null);
        ValidateInitiateRegimentCreationButtonVisibility();
        StoreEquipmentSettingForSocialGroup(newWorkGroup);
        LoadLeftPageData(selectedWorldOrganization, null, newWorkGroup, null, UIPopulationBookSubTypeType.Undefined);
    }

    /// <summary>
    /// The create button is shown only when an organization is selected, it is the ruling one, and
    /// either gameMode is non-zero or the Military chapter is active or completed. The button's
    /// grandparent object is toggled, so its whole container hides with it.
    /// </summary>
    public void ValidateInitiateRegimentCreationButtonVisibility()
    {
        bool visible = selectedWorldOrganization != null
            && selectedWorldOrganization.IsRulingOrganization()
            && (GameManager.instance.gameMode != 0 || GameManager.instance.IsChapterActiveOrCompleted(GoalGroupChapterName.Military, false));
        initiateRegimentCreationButton.transform.parent.parent.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Hides the standard content and the regiment picker, then shows the error label with the UI
    /// text looked up by the given key.
    /// </summary>
    private void LoadLeftPageError(string error)
    {
        leftPageErrorText.gameObject.SetActive(true);
        leftPageStandardContent.SetActive(false);
        selectRegimentTypeParent.SetActive(false);
        leftPageErrorText.text = LocalizationManager.GetUIText(error);
    }

    /// <summary>
    /// Each page type has its own empty-list message. A type not listed in the switch changes no
    /// text, but still clears the selection below.
    /// </summary>
    public void LoadFamilyErrorMessage(FamilyBookPageType type)
    {
        switch (type)
        {
            case FamilyBookPageType.Peasant:
                LoadLeftPageError("NoPeasantFamiliesLabel");
                break;
            case FamilyBookPageType.Artisan:
                LoadLeftPageError("NoArtisanFamiliesLabel");
                break;
            case FamilyBookPageType.Noble:
                LoadLeftPageError("NoNobleFamiliesLabel");
                break;
            case FamilyBookPageType.Demesne:
                LoadLeftPageError("NoArmyLabel");
                break;
            case FamilyBookPageType.Clergy:
                LoadLeftPageError("NoClergyLabel");
                break;
        }

        SetSelectedNPC(null);
        // With the organization cleared, the next visibility check hides the create-regiment
        // button.
        selectedWorldOrganization = null;
        SetSelectedWorkGroup(null);
        selectAgentFilter = null;
        ValidateInitiateRegimentCreationButtonVisibility();
        rightPageStandardContent.SetActive(false);
    }

    /// <summary>
    /// This is the main load for the left page. worldOrganization must not be null, since it is
    /// used without checks. Only a change of organization or work group, with pending equipment
    /// edits, defers the load. In that case a callback replays the same five arguments. A change of
    /// NPC or filter alone loads at once.
    /// </summary>
    public void LoadLeftPageData(WorldOrganization worldOrganization, WorldNPC npcToSelect, WorkGroup workGroup = null, AgentFilterDefinition filterDefinition = null, UIPopulationBookSubTypeType selectedSubType = UIPopulationBookSubTypeType.Undefined)
    {
        bool selectionChanged = worldOrganization != selectedWorldOrganization || workGroup != selectedWorkGroup;
        if (selectionChanged && prioritizedEquipmentWasModified)
        {
            TriggerEquipmentErrorModified(new UnityEngine.Events.UnityAction(() => LoadLeftPageData(worldOrganization, npcToSelect, workGroup, filterDefinition, selectedSubType)));
            return;
        }

        selectedWorldOrganization = worldOrganization;
        selectAgentFilter = filterDefinition;
        // The tab choice reads selectedWorldOrganization, so it must come after the assignment
        // above.
        SelectFamilyTypeTab();

        var tutorial = TutorialSequenceManager.instance;
        if (tutorial.IsCurrentSequenceOfType(GlowSequenceType.PopulationBook))
        {
            HighlightTutorialTab();
        }

        newSocialGroupMode = false;
        if (ownedZoneItems != null)
        {
            // The loop runs backwards so that RemoveAt never shifts an item that has not yet been
            // destroyed.
            for (int index = ownedZoneItems.Count - 1; index >= 0; index--)
            {
                UnityEngine.Object.Destroy(ownedZoneItems[index]);
                ownedZoneItems.RemoveAt(index);
            }
        }
        // The fresh list collects the zone items created further down, so the next load can
        // destroy them.
        ownedZoneItems = new System.Collections.Generic.List<UnityEngine.GameObject>();

        ValidateInitiateRegimentCreationButtonVisibility();
        selectRegimentTypeParent.SetActive(false);
        leftPageErrorText.gameObject.SetActive(false);
        leftPageStandardContent.SetActive(true);
        changeFamilyNameConfirm.gameObject.SetActive(false);
        familyAccountingReportButton.gameObject.SetActive(true);
        ClearNPCFamilyData();
        SetSelectedNPC(npcToSelect);

        // Takes the first filter in display order, so the organization must have at least one
        // filter. It is evaluated even when an NPC is selected and the value goes unused.
        IAgentFilter firstFilter = worldOrganization.CreateAgentFilterListWithDisplayOrder()[0];
        // The selected NPC's own group wins. Without an NPC and without a passed group, a leading
        // work-group filter is used. Otherwise the passed group, which may be null, is kept. For
        // example, opening an organization whose first filter is a work group, with no NPC and no
        // group, selects that filter's group.
        if (selectedNPC != null)
        {
            SetSelectedWorkGroup(selectedNPC.GetAssignedWorkGroup());
        }
        else if (workGroup == null && firstFilter.GetAgentFilterType() == AgentFilterType.WorkGroup)
        {
            SetSelectedWorkGroup(firstFilter as WorkGroup);
        }
        else
        {
            SetSelectedWorkGroup(workGroup);
        }

        selectedNPCWorldOrganization = selectedNPC?.GetWorldOrganization();
        selectedNPCAssignedWorkGroup = selectedNPC?.GetAssignedWorkGroup();
        // The conditions panel starts hidden; SetOrganizationConditions shows it again only if
        // there are debuffs to list.
        organizationConditionWrapper.SetActive(false);

        // An agent filter overrides every organization view and turns all seven actions off. Only
        // the Prisoners filter uses the agent-filter layout; any other filter is shown as a
        // work-group list.
        if (selectAgentFilter != null)
        {
            familyName.SetTextWithoutNotify(LocalizationManager.GetDisplayName(selectAgentFilter.filterType));
            FamilyActionsMask actions = new FamilyActionsMask(false, false, false, false, false, false, false);
            LeftPageContentType contentType = selectAgentFilter.filterType == AgentFilterType.Prisoners
                ? LeftPageContentType.AgentFilter
                : LeftPageContentType.WorkGroupAsList;
            SetLeftPageStandardContent(actions, false, PopulationContentType.GroupOrFilterSize, false, contentType, null, null);
        }
        else if (worldOrganization.GetWorkGroups().Count > 1)
        {
            LoadWorkGroupContent(worldOrganization);
        }
        else if (selectedWorldOrganization.IsNobleFamily())
        {
            familyName.SetTextWithoutNotify(worldOrganization.GetOrganizationName());
            FamilyActionsMask actions = new FamilyActionsMask(false, false, false, false, false, false, false);
            // Noble families always get an empty conditions list, so the panel stays hidden for
            // them.
            SetOrganizationConditions(null);
            SetLeftPageStandardContent(actions, true, PopulationContentType.FamilySize, false, LeftPageContentType.OrganizationAsFamilyTree, null, null);
        }
        else
        {
            familyName.SetTextWithoutNotify(worldOrganization.GetOrganizationName());
            FamilyActionsMask actions = new FamilyActionsMask(true, true, true, true, true, false, false);
            // Without an active organization, the error is logged and the family tree is still
            // shown, just without conditions.
            Debuffs.DebuffModule<Debuffs.FamilyDebuffType> debuffModule = selectedWorldOrganization.activeOrganization?.GetDebuffModule();
            if (debuffModule == null)
            {
                Logger.LogAllError("Selected World Organization does not have active organization when needed " + worldOrganization.GetOrganizationName());
            }
            else
            {
                SetOrganizationConditions(debuffModule);
            }
            SetLeftPageStandardContent(actions, true, PopulationContentType.FamilySize, false, LeftPageContentType.OrganizationAsFamilyTree, null, null);
        }

        LoadRightPageData(selectedSubType, selectedNPC);
        if (selectedTreeItem != null)
        {
            selectedTreeItem.SetSelectionSprite(true);
        }

        // A null list means no active organization, so both ownership labels hide. An empty list
        // shows the owns-nothing label. Otherwise one prefab item is created per zone under the
        // scroll content, shown with that zone's icon.
        System.Collections.Generic.List<Zone> ownedZones = selectedWorldOrganization.activeOrganization?.GetOwnedZones(false);
        if (ownedZones == null)
        {
            ownsLabel.SetActive(false);
            ownsNothingLabel.SetActive(false);
        }
        else if (ownedZones.Count == 0)
        {
            ownsLabel.SetActive(false);
            ownsNothingLabel.SetActive(true);
        }
        else
        {
            ownsLabel.SetActive(true);
            ownsNothingLabel.SetActive(false);
            foreach (Zone zone in ownedZones)
            {
                UnityEngine.GameObject zoneItem = UnityEngine.Object.Instantiate(ownershpiItemPrefab, ownershipScrollviewContent);
                zoneItem.GetComponent<UIZoneNameDisplayItem>().SetZoneIcon(zone);
                zoneItem.SetActive(true);
                ownedZoneItems.Add(zoneItem);
            }
        }

        UpdateReputation();
        familyList.ToggleFamilyActive(selectedWorldOrganization, selectedWorkGroup, selectAgentFilter);

        // The work-group hint runs last so that it sees the family list after ToggleFamilyActive.
        if (tutorial.IsCurrentSequenceOfType(GlowSequenceType.PopulationBook) && tutorial.GetTutorialSequenceData().LinkedWorkGroup != default(WorkGroupName))
        {
            HighlightTutorialWorkGroup();
        }
    }

    /// <summary>
    /// Checks run in a fixed order: ruling, clergy, artisan business, noble. An organization that
    /// matches several checks gets the first matching tab. A null organization, or one that matches
    /// none, selects the Peasant tab.
    /// </summary>
    private void SelectFamilyTypeTab()
    {
        FamilyBookPageType pageType;
        if (selectedWorldOrganization == null)
        {
            pageType = FamilyBookPageType.Peasant;
        }
        else if (selectedWorldOrganization.IsRulingOrganization())
        {
            pageType = FamilyBookPageType.Demesne;
        }
        else if (selectedWorldOrganization.IsClergyOrganization())
        {
            pageType = FamilyBookPageType.Clergy;
        }
        else if (selectedWorldOrganization.IsArtisanFamilyBusiness())
        {
            pageType = FamilyBookPageType.Artisan;
        }
        else if (selectedWorldOrganization.IsNobleFamily())
        {
            pageType = FamilyBookPageType.Noble;
        }
        else
        {
            pageType = FamilyBookPageType.Peasant;
        }
        familyTypeToggleGroup.SelectItem(pageType);
    }

    /// <summary>
    /// A linked social class takes priority over a linked organization type. Each branch lights a
    /// tab only when that tab is not already the highlighted one, so the glow points the player to
    /// a different tab.
    /// </summary>
    private void HighlightTutorialTab()
    {
        var tutorial = TutorialSequenceManager.instance;
        TutorialSequenceLinkedData linkedData = tutorial.GetTutorialSequenceData();
        FamilyBookPageType highlightedType = familyTypeToggleGroup.GetHighlightedItemType();

        if (linkedData.LinkedSocialClassType != default(SocialClassType))
        {
            if (highlightedType != FamilyBookPageType.Peasant && tutorial.IsCurrentSequenceLinkedWithSocialClass(SocialClassType.Peasant))
            {
                tutorial.SetGlowElement(GlowElementID.PopulationBookPeasantsTab, tutorial.GetActiveGlowSequence(), false);
            }
            else if (highlightedType != FamilyBookPageType.Artisan && tutorial.IsCurrentSequenceLinkedWithSocialClass(SocialClassType.Artisan))
            {
                tutorial.SetGlowElement(GlowElementID.PopulationBookArtisansTab, tutorial.GetActiveGlowSequence(), false);
            }
        }
        else if (linkedData.LinkedOrganizationType != default(OrganizationType))
        {
            if (highlightedType != FamilyBookPageType.Clergy && tutorial.IsCurrentSequenceLinkedWithOrganizationType(OrganizationType.Clergy))
            {
                tutorial.SetGlowElement(GlowElementID.PopulationBookClergyTab, tutorial.GetActiveGlowSequence(), false);
            }
            else if (highlightedType != default(FamilyBookPageType) && tutorial.IsCurrentSequenceLinkedWithOrganizationType(OrganizationType.Demesne))
            {
                // In the important-person sequence, a high-council role that no Ruler-group member
                // can take sends the glow to the Artisans tab instead of Demesne.
                bool rulingFamilyCannotFillRole = linkedData.mainSequence == GlowSequenceID.MakeImportantPerson
                    && ImportantPersonManager.instance.IsRulingFamilyHighCouncilRole(linkedData.LinkedImportantPersonType)
                    && !CanFamilyAssignRole(PlayerManager.instance.GetActiveRulingOrganization(), linkedData.LinkedImportantPersonType);
                GlowElementID tab = rulingFamilyCannotFillRole ? GlowElementID.PopulationBookArtisansTab : GlowElementID.PopulationBookDemesneTab;
                tutorial.SetGlowElement(tab, tutorial.GetActiveGlowSequence(), false);
            }
        }
    }

    /// <summary>
    /// Builds the left page for selectedWorkGroup. The action mask keeps its first three flags on,
    /// fixes the fifth off, and takes the fourth, sixth and seventh from the group's own
    /// permissions.
    /// </summary>
    private void LoadWorkGroupContent(WorldOrganization worldOrganization)
    {
        WorkGroupName workGroupName = selectedWorkGroup.GetWorkGroupName();
        WorkGroupCategory workGroupCategory = selectedWorkGroup.GetWorkGroupCategory();

        familyName.SetTextWithoutNotify(selectedWorkGroup.GetDisplayName());
        FamilyActionsMask actions = new FamilyActionsMask(true, true, true, selectedWorkGroup.CanBeCreatedByPlayer(), false, selectedWorkGroup.CanBeSentToWar(), selectedWorkGroup.CanBeRemoved());

        // Ruler, Ministry and HighCouncil always show happiness; any other group shows it only if
        // it reports that it displays average happiness.
        bool showHappiness = workGroupName == WorkGroupName.Ruler
            || workGroupName == WorkGroupName.Ministry
            || workGroupName == WorkGroupName.HighCouncil
            || selectedWorkGroup.DisplayAverageHappiness();
        bool showEquipment = workGroupCategory == WorkGroupCategory.Military
            || workGroupCategory == WorkGroupCategory.Servant
            || workGroupName == WorkGroupName.HighCouncil;

        // Ruler shows a family tree with settlement size. HighCouncil has its own layout with no
        // population figure. Ministry uses clergy feedback with organization size. Every other
        // group is a plain list with group size.
        LeftPageContentType contentType;
        PopulationContentType populationType;
        if (workGroupName == WorkGroupName.Ruler)
        {
            contentType = LeftPageContentType.WorkGroupAsFamilyTree;
            populationType = PopulationContentType.SettlementSize;
        }
        else if (workGroupName == WorkGroupName.HighCouncil)
        {
            contentType = LeftPageContentType.HighCouncil;
            populationType = PopulationContentType.None;
        }
        else if (workGroupName == WorkGroupName.Ministry)
        {
            contentType = LeftPageContentType.ClergyFeedback;
            populationType = PopulationContentType.OrganizationSize;
        }
        else
        {
            contentType = LeftPageContentType.WorkGroupAsList;
            populationType = PopulationContentType.GroupOrFilterSize;
        }

        ImportantPersonItem firstImportantPerson = null;
        ImportantPersonItem secondImportantPerson = null;
        // A military group gets a General slot only if it can hold one. Ministry always gets two
        // slots, bishop and minister. Any other group gets none.
        if (workGroupCategory == WorkGroupCategory.Military)
        {
            if (selectedWorkGroup.CanHaveImportantPerson(ImportantPersonType.General))
            {
                WorldNPC general = selectedWorkGroup.GetWorldImportantPerson(ImportantPersonType.General);
                firstImportantPerson = new ImportantPersonItem(LocalizationManager.GetDisplayName(ImportantPersonType.General), general);
            }
        }
        else if (workGroupName == WorkGroupName.Ministry)
        {
            WorldNPC bishop = selectedWorldOrganization.GetBishop();
            WorldNPC minister = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister);
            firstImportantPerson = new ImportantPersonItem(LocalizationManager.GetDisplayName(ImportantPersonType.Bishop), bishop);
            secondImportantPerson = new ImportantPersonItem(LocalizationManager.GetDisplayName(ImportantPersonType.Minister), minister);
        }

        // Debuff conditions are loaded only when the chosen content type equals the enum's default
        // value. A missing active organization is logged instead.
        if (contentType == default(LeftPageContentType))
        {
            Debuffs.DebuffModule<Debuffs.FamilyDebuffType> debuffModule = selectedWorldOrganization.activeOrganization?.GetDebuffModule();
            if (debuffModule == null)
            {
                Logger.LogAllError("Selected World Organization does not have active organization " + worldOrganization.GetOrganizationName());
            }
            else
            {
                SetOrganizationConditions(debuffModule);
            }
        }

        SetLeftPageStandardContent(actions, showHappiness, populationType, showEquipment, contentType, firstImportantPerson, secondImportantPerson);
    }

    /// <summary>
    /// Picks the tutorial's target group. In the important-person sequence, viewing an artisan
    /// business whose ruling family cannot fill the role retargets the hint to BusinessOwner.
    /// </summary>
    private void HighlightTutorialWorkGroup()
    {
        var tutorial = TutorialSequenceManager.instance;
        TutorialSequenceLinkedData linkedData = tutorial.GetTutorialSequenceData();
        WorkGroupName targetWorkGroup = linkedData.LinkedWorkGroup;
        if (linkedData.mainSequence == GlowSequenceID.MakeImportantPerson
            && selectedWorldOrganization.IsArtisanFamilyBusiness()
            && !CanFamilyAssignRole(PlayerManager.instance.GetActiveRulingOrganization(), linkedData.LinkedImportantPersonType))
        {
            targetWorkGroup = WorkGroupName.BusinessOwner;
        }

        // While the target group is not selected, every list item matching the target glows and
        // all others go dark. If none matches, the create-regiment button glows, but only for a
        // Demesne organization and a military group the player may create.
        if (selectedWorkGroup == null || selectedWorkGroup.GetWorkGroupName() != targetWorkGroup)
        {
            bool targetInList = false;
            foreach (UIPopulationBookNPCListItem listItem in familyList.GetActiveFamilyList())
            {
                bool isTarget = listItem.activeWorkGroup != null && listItem.activeWorkGroup.GetWorkGroupName() == targetWorkGroup;
                if (isTarget)
                {
                    targetInList = true;
                }
                listItem.elementGlow.ToggleActivated(isTarget);
            }

            if (targetInList)
            {
                tutorial.SetGlowElement(GlowElementID.PopulationBookCategoryItem, tutorial.GetActiveGlowSequence(), false);
            }
            else if (selectedWorldOrganization.organizationType == OrganizationType.Demesne
                && NPCManager.instance.GetWorkGroupCategory(targetWorkGroup) == WorkGroupCategory.Military
                && NPCManager.instance.CanBeCreatedByPlayer(targetWorkGroup))
            {
                tutorial.SetGlowElement(GlowElementID.CreateNewRegimentButton, tutorial.GetActiveGlowSequence(), false);
            }
        }
        else if (selectedWorkGroup.GetWorkGroupName() == tutorial.GetTutorialSequenceData().LinkedWorkGroup)
        {
            // An equipment sequence points to the edit button. Otherwise, an empty member list on
            // a group whose limit can change points to the increase-limit button.
            if (tutorial.GetActiveGlowSequence() == GlowSequenceID.ChangeEquipment)
            {
                tutorial.SetGlowElement(GlowElementID.OpenEditEquipment, tutorial.GetActiveGlowSequence(), false);
            }
            else if (activeNPCItems != null && activeNPCItems.Count == 0 && selectedWorkGroup.MemberMaxCountCanBeAdjusted())
            {
                tutorial.SetGlowElement(GlowElementID.IncreaseGroupLimitationButton, tutorial.GetActiveGlowSequence(), false);
            }
        }
    }

    /// <summary>
    /// The ruling organization is checked through the members of its first Ruler work group, which
    /// must exist. Any other organization is checked through all its active members. Returns true
    /// at the first eligible member, and false for an empty list.
    /// </summary>
    private bool CanFamilyAssignRole(ActiveOrganization organization, ImportantPersonType type)
    {
        System.Collections.Generic.List<ActiveNPC> members = organization.IsRulingOrganization()
            ? organization.worldOrganization.GetWorkGroups()[WorkGroupName.Ruler][0].GetActiveMembers()
            : organization.GetActiveMembers();

        foreach (ActiveNPC member in members)
        {
            if (ImportantPersonManager.instance.CanBeAssignedImportantPerson(member.worldNPC, type, member.GetAssignedWorkGroup()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds one pooled ConditionItem per debuff type, showing how many debuffs of that type are
    /// active. SetParent with false lets the item take the content's layout. A null module, or one
    /// with no entries, leaves the panel hidden.
    /// </summary>
    private void SetOrganizationConditions(Debuffs.DebuffModule<Debuffs.FamilyDebuffType> debuffModule)
    {
        bool hasConditions = false;
        if (debuffModule != null)
        {
            foreach (System.Collections.Generic.KeyValuePair<Debuffs.FamilyDebuffType, System.Collections.Generic.List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>> entry in debuffModule.GetDebuffDict())
            {
                hasConditions = true;
                ConditionItem conditionItem = conditionItemsPool.GetPooledObject();
                conditionItem.gameObject.transform.SetParent(organizationConditionContent, false);
                organizationConditionItems.Add(conditionItem);
                conditionItem.SetDebuffCondition(Debuffs.DebuffManager.instance.debuffFactory.GetOrganizationDebuffDefinition(entry.Key), entry.Value.Count, false);
            }
        }
        organizationConditionWrapper.SetActive(hasConditions);
    }

    private void SetReputation(float r)
    {
        reputationBar.SetBarValue01(r, false);
    }

    /// <summary>
    /// Does nothing without a selected organization, so the labels keep their last state. The
    /// branches are checked in order: ruling organization on its Ruler group, then average
    /// happiness, then clergy, then business or noble. Each branch sets a label, a tooltip key and
    /// a bar value. If none applies, the label and the bar hide.
    /// </summary>
    private void UpdateReputation()
    {
        if (selectedWorldOrganization == null)
        {
            return;
        }

        reputationLabel.gameObject.SetActive(true);
        reputationBar.gameObject.SetActive(true);

        // selectedWorkGroup is read without a null check, so a ruling organization, or any case
        // reaching the second test, needs a selected group.
        if (selectedWorldOrganization.IsRulingOrganization() && selectedWorkGroup.GetWorkGroupName() == WorkGroupName.Ruler)
        {
            reputationLabel.text = LocalizationManager.GetUIText("UI_FamilyBook_OverallReputation");
            reputationTooltip.variants[0].key = "UI_overallReputationTooltip";
            SetReputation(PlayerManager.instance.GetRulerReputation(true));
        }
        else if (selectedWorkGroup.DisplayAverageHappiness())
        {
            reputationLabel.text = LocalizationManager.GetUIText("UI_FamilyBook_AverageHappiness");
            reputationTooltip.variants[0].key = "UI_averageHappinessTooltip";
            SetReputation(selectedWorkGroup.GetAverageHappinessOfNonLeaders());
        }
        else if (selectedWorldOrganization.IsClergyOrganization())
        {
            reputationLabel.text = LocalizationManager.GetUIText("UI_FamilyBook_ClergyReputation");
            reputationTooltip.variants[0].key = "UI_clergyReputationTooltip";
            SetReputation(selectedWorldOrganization.GetFamilyRulerRelationshipNormalized());
        }
        else if (selectedWorldOrganization.IsFamilyBusiness() || selectedWorldOrganization.IsNobleFamily())
        {
            reputationLabel.text = LocalizationManager.GetUIText("UI_FamilyBook_Reputation");
            reputationTooltip.variants[0].key = "UI_reputationTooltip";
            SetReputation(selectedWorldOrganization.GetFamilyRulerRelationshipNormalized());
        }
        else
        {
            reputationLabel.gameObject.SetActive(false);
            reputationBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Runs every frame. The ruling actions are revalidated on each one, while the timers update
    /// only while their labels show or their process runs.
    /// </summary>
    public void Update()
    {
        ValidateRulingActions();

        if (reportInProgressLabel.gameObject.activeInHierarchy)
        {
            UpdateReportCollectingTimer();
            // Once the intelligence countdown reaches zero while the progress label is visible,
            // the right page is reloaded with the current sub-type and NPC.
            if (DemesneManager.instance.GetSecondsLeftToFinishCollectingIntelligence() == 0u)
            {
                LoadRightPageData(selectedSubType, selectedNPC);
            }
        }

        if (selectedNPC != null && selectedNPC.IsAwayForDelivery())
        {
            UpdateDaysUntilReturnFromDelivery();
        }

        // While propaganda runs, its timer updates. Once it stops but the ongoing label is still
        // visible, the propaganda sub-page is reloaded to replace the stale state.
        if (ClergyManager.instance.PropagandaIsActive())
        {
            UpdatePropagandaOngoingTimer();
        }
        else if (ongoingPropagandaLabel.gameObject.activeInHierarchy)
        {
            LoadPropagandaSubType();
        }
    }
}
