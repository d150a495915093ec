using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public partial class UIPopulationBook : MonoBehaviour, IUIDialogue
{
    #region Intelligence Report Sub Type
    /// <summary>
    /// Shows the report panel for selectedNPCWorldOrganization. If its active organization has a
    /// report, the latest report fills every section; otherwise only the generated label is set. An
    /// organization without an active organization counts as having no report, because the null
    /// check short-circuits. The gather or interrupt controls are chosen at the end, apart from the
    /// report. They switch to interrupt only when DemesneManager is collecting and its target is
    /// this same active organization.
    /// </summary>
    public void LoadIntelligenceReportSubType()
    {
        intelligenceReportSubTypeContent.gameObject.SetActive(true);

        //There may already be some report generated. Find it out immediately
        bool hasReport = selectedNPCWorldOrganization.activeOrganization != null && selectedNPCWorldOrganization.activeOrganization.HasAnOrganizationIntelligenceReport();

        //Immediately toggle the content view
        reportContent.gameObject.SetActive(hasReport);

        //Don't simplify this - There may be no report
        if(hasReport == true)
        {
            // Only the most recent report is shown; earlier reports are not read here.
            OrganizationIntelligenceReport organizationIntelligenceReport = selectedNPCWorldOrganization.activeOrganization.GetLastOrganizationIntelligenceReport();           

            // The report's generateTimestmap is printed as a day of season with its year, so the
            // label shows when the data was gathered, not the current state.
            reportGeneratedLabel.text = LocalizationManager.GetUIText("ReportHasBeenGenerated") + ": " + WorldTime.PrintDayOfSeasonWithYear(organizationIntelligenceReport.generateTimestmap);

            // Maps averageHappiness onto five bands 0.2 wide with strict "<" bounds. For example
            // 0.55 gives Positive, exactly 0.2 gives Unhappy and exactly 0.8 gives Joyful.
            // Anything below 0 lands in DeeplyFrustrated and anything at or above 0.8 in Joyful.
            string averageHappiness = "";
            //Average happiness string
            if (organizationIntelligenceReport.averageHappiness < 0.2f)
            {
                averageHappiness = LocalizationManager.GetUIText("AVGHappiness_DeeplyFrustrated");
            }
            else if (organizationIntelligenceReport.averageHappiness < 0.4f)
            {
                averageHappiness = LocalizationManager.GetUIText("AVGHappiness_Unhappy");
            }
            else if (organizationIntelligenceReport.averageHappiness < 0.6f)
            {
                averageHappiness = LocalizationManager.GetUIText("AVGHappiness_Positive");
            }
            else if (organizationIntelligenceReport.averageHappiness < 0.8f)
            {
                averageHappiness = LocalizationManager.GetUIText("AVGHappiness_Happy");
            }
            else
            {
                averageHappiness = LocalizationManager.GetUIText("AVGHappiness_Joyful");
            }
            averageHappinessLabel.text = LocalizationManager.GetUIText("AverageHappiness") + ": " + averageHappiness;

            //Deprived needs
            noDeprivedNeedsLabel.gameObject.SetActive(organizationIntelligenceReport.deprivedNeedsSet.Count == 0);
            // Exactly one of the empty label and the list container is visible, decided by the
            // set's count. CreateNeedItem takes each row from the pool and records it in
            // needItems.
            deprivedNeedsContent.gameObject.SetActive(organizationIntelligenceReport.deprivedNeedsSet.Count > 0);
            foreach(Needs.AgentNeedName needName in organizationIntelligenceReport.deprivedNeedsSet)
            {
                CreateNeedItem(needName, deprivedNeedsContent);
            }
            
            //Conflicting relationships
            noConflictingRelationshipsLabel.gameObject.SetActive(organizationIntelligenceReport.badRelationshipOrganizations.Count == 0);
            conflictFamiliesContent.gameObject.SetActive(organizationIntelligenceReport.badRelationshipOrganizations.Count > 0);
            // Each conflicting organization is shown through its head. Organizations with no
            // active organization, or whose head is null, are skipped. The empty label above was
            // decided from the raw count, not from how many rows are created.
            foreach (BaseOrganization baseConflictFamily in organizationIntelligenceReport.badRelationshipOrganizations)
            {
                if (baseConflictFamily.HasActiveOrganization() == true)
                {
                    WorldNPC conflictingFamilyHead = baseConflictFamily.activeOrganization.GetHeadOfOrganization();
                    if(conflictingFamilyHead != null)
                    {
                        CreateNPCTreeItem(conflictingFamilyHead, conflictFamiliesContent, conflictingFamiliesItems, false);
                    }
                }
            }

            //Romantic relationships
            noRomanticRelationshipsFoundLabel.gameObject.SetActive(organizationIntelligenceReport.romanticRelationships.Count == 0);
            romanticRelationshipsContent.gameObject.SetActive(organizationIntelligenceReport.romanticRelationships.Count > 0);
            // A pair is shown only when both participants have a WorldNPC. As with conflicts, the
            // empty label depends on the raw list count.
            foreach(PersonalRelationship relationship in organizationIntelligenceReport.romanticRelationships)
            {
                if(relationship.participantA.HasWorldNPC() && relationship.participantB.HasWorldNPC())
                {
                    CreateRelationshipPairItem(relationship.participantA.worldNPC, relationship.participantB.worldNPC, romanticRelationshipsContent);
                }
            }

            //Opposition
            bool isOppositionGameModuleActive = GameManager.instance.IsGameModuleActive(GameModuleName.Oppositions);
            // A null list and an empty list are both treated as no involvement.
            bool oppositionInvolvementFound = organizationIntelligenceReport.oppositionInvolvedNPCs != null && organizationIntelligenceReport.oppositionInvolvedNPCs.Count > 0;

            // The section header follows only the Oppositions module. The empty label needs the
            // module active and no involvement. The level label and NPC list follow involvement
            // alone, and the implicated name additionally needs a non-null hint.
            oppositionSectionHeader.gameObject.SetActive(isOppositionGameModuleActive);
            noOppositionInvolvementFoundLabel.gameObject.SetActive(!oppositionInvolvementFound && isOppositionGameModuleActive);
            highestDiscoveredOppositionLevelLabel.gameObject.SetActive(oppositionInvolvementFound);
            oppositionInvolvementContent.gameObject.SetActive(oppositionInvolvementFound);
            implicatedOrganizationNameLabel.gameObject.SetActive(oppositionInvolvementFound && organizationIntelligenceReport.oppositionOrganizationHint != null);

            //If we can see the oppositions
            if(oppositionInvolvementFound == true)
            {
                // highestOppositionInvolvementLevel is cast to OppositionLevelName so it can be
                // passed to GetDisplayName.
                highestDiscoveredOppositionLevelLabel.text = LocalizationManager.GetUIText("UI_HighestOppositionInvolvementDiscovered") + ": " + 
                    LocalizationManager.GetDisplayName((OppositionLevelName)organizationIntelligenceReport.highestOppositionInvolvementLevel);

                //Create npc items into the opposition list
                foreach (BaseNPC oppositionNPC in organizationIntelligenceReport.oppositionInvolvedNPCs)
                {
                    if(oppositionNPC.HasWorldNPC())
                    {
                        CreateNPCTreeItem(oppositionNPC.worldNPC, oppositionInvolvementContent, oppositionInvolvedMembers, false);
                    }
                }

                if(organizationIntelligenceReport.oppositionOrganizationHint != null)
                {
                    implicatedOrganizationNameLabel.text = LocalizationManager.GetUIText("UI_ImplicatedFamily") + ": " + organizationIntelligenceReport.oppositionOrganizationHint.GetOrganizationName();
                }
            }

            //Wealth Status
            WealthClass wealthClass = selectedNPCWorldOrganization.GetWealthClassStatusByWealth(organizationIntelligenceReport.organizationWealth);
            // The class is derived from organizationWealth stored in the report, using the
            // selected organization's GetWealthClassStatusByWealth. It therefore reflects wealth
            // at report time, not current wealth.
            wealthStatusLabel.text = LocalizationManager.GetUIText("WealthStatus") + ": " + LocalizationManager.GetDisplayName(wealthClass);

            //Crimes Avoided - Secret Missions
            crimesAvoidedLabel.text = LocalizationManager.GetUIText("CrimesAvoided") + ": " + organizationIntelligenceReport.totalAvoidedCrimes.ToString();

            //Sunday Service
            sundayServiceLabel.text = LocalizationManager.GetUIText("SundayServiceAttendance") + ": " + Mathf.RoundToInt(organizationIntelligenceReport.averageSundayServiceAttendence * 100f).ToString() + "%";
        }
        else
        {
            // Only the generated label is rewritten here; the section labels keep whatever text
            // they last had, hidden with reportContent.
            reportGeneratedLabel.text = LocalizationManager.GetUIText("NoReportsHaveBeenGeneratedYet");
        }

        //Last toggle intelligence report action
        ToggleIntelligenceReportAction(DemesneManager.instance.IsCollectingIntelligence() && DemesneManager.instance.GetTargetIntelligenceOrganization() == selectedNPCWorldOrganization.activeOrganization);
    }
    /// <summary>
    /// True shows the in-progress label with a fresh countdown and swaps the gather button's
    /// container for the interrupt button's container. False does the reverse. In that case gather
    /// is enabled only when DemesneManager allows a new collection and allows this organization as
    /// a target.
    /// </summary>
    private void ToggleIntelligenceReportAction(bool val)
    {
        if (val == true)
        {
            reportInProgressLabel.gameObject.SetActive(true);
            UpdateReportCollectingTimer();
            // The button parents are toggled rather than the buttons, so each button's whole
            // container appears or disappears with it.
            gatherIntelligenceButton.transform.parent.gameObject.SetActive(false);
            interruptGatheringIntelligenceButton.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            gatherIntelligenceButton.transform.parent.gameObject.SetActive(true);
            interruptGatheringIntelligenceButton.transform.parent.gameObject.SetActive(false);
            gatherIntelligenceButton.interactable = DemesneManager.instance.CanCollectNewIntelligence() && DemesneManager.instance.CanCollectIntelligenceFromOrganization(selectedNPCWorldOrganization.activeOrganization);
            reportInProgressLabel.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Rebuilds the in-progress text from DemesneManager's seconds left, formatted as days by
    /// WorldTime.PrintTimeAsDays. It only writes the label, so it can be called repeatedly to
    /// refresh the countdown while collection runs.
    /// </summary>
    public void UpdateReportCollectingTimer()
    {
        reportInProgressLabel.text = LocalizationManager.GetUIText("IntelligenceReportInProgress") + " " +
            WorldTime.PrintTimeAsDays(DemesneManager.instance.GetSecondsLeftToFinishCollectingIntelligence()) + " " +
            LocalizationManager.GetUIText("IntelligenceReportInProgressDays");
    }
    public void OnIntelligenceGatheringClicked()
    {
        // Re-checks the same conditions that enable the gather button before starting, so a click
        // on a stale button does nothing.
        if (selectedNPCWorldOrganization != null && DemesneManager.instance.CanCollectNewIntelligence() 
            && DemesneManager.instance.CanCollectIntelligenceFromOrganization(selectedNPCWorldOrganization.activeOrganization))
        {
            DemesneManager.instance.CollectNewIntelligence(selectedNPCWorldOrganization.activeOrganization);
            ToggleIntelligenceReportAction(true);
        }
    }
    /// <summary>
    /// Stopping collection needs confirmation. Only the confirm callback acts, and nothing changes
    /// if the dialogue is dismissed another way.
    /// </summary>
    public void OnIntelligenceGatheringCancelClicked()
    {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;

        dialogue.InitWithID("UIFamilyDetail_CancelIntelligenceGatheringLabel1", "UIFamilyDetail_CancelIntelligenceGatheringLabel2",
            null, () => { OnIntelligenceGatherinCancelConfirmed(); });
        dialogue.Open();
    }
    /// <summary>
    /// Stops the manager's collection first, then restores the gather controls, whose interactable
    /// state is recomputed from the manager.
    /// </summary>
    public void OnIntelligenceGatherinCancelConfirmed()
    {
        DemesneManager.instance.StopCollectIntelligence();
        ToggleIntelligenceReportAction(false);
    }
    /// <summary>
    /// Takes a row from relationshipPairItemsPool and parents it with worldPositionStays false so
    /// it takes the layout of the content container. It records the row in relationshipPairItems
    /// and only then sets the two NPCs.
    /// </summary>
    private UIRelationshipPairItem CreateRelationshipPairItem(WorldNPC mainNPC, WorldNPC partnerNPC, Transform parent)
    {
        UIRelationshipPairItem pairItem = relationshipPairItemsPool.GetPooledObject();

        pairItem.gameObject.transform.SetParent(parent, false);
        relationshipPairItems.Add(pairItem);
        pairItem.SetPair(mainNPC, partnerNPC);

        return pairItem;
    }
    /// <summary>
    /// Same pooled pattern for a need row: take from needItemsPool, parent to the container, track
    /// in needItems, then assign the need.
    /// </summary>
    private UINeedItem CreateNeedItem(Needs.AgentNeedName need, Transform parent)
    {
        UINeedItem needItem = needItemsPool.GetPooledObject();

        needItem.gameObject.transform.SetParent(parent, false);
        needItems.Add(needItem);

        needItem.SetNeed(need);

        return needItem;
    }
    #endregion

    #region Prisoner Sentencing Sub Type
    /// <summary>
    /// Shows the prison state of selectedNPC.activeNPC in one of two modes. If CriminalityManager
    /// has the NPC scheduled for execution, it shows the execution countdown and only the
    /// remove-schedule control. Otherwise it shows days left in the sentence with the sentence and
    /// scheduling controls.
    /// </summary>
    public void LoadSentencingSubType()
    {
        sentencingSubTypeContent.gameObject.SetActive(true);

        //Crime Act Label
        if (selectedNPC.activeNPC.GetLastPrisonedCriminalAct() == CriminalActName.Undefined)
        {
            // An Undefined last criminal act means there is no recorded crime, so the label says
            // the NPC was thrown in by force instead of naming a crime.
            imprisonedForLabel.text = LocalizationManager.GetUIText("UI_ThrownToPrisonByForce");
        }
        else
        {
            imprisonedForLabel.text = LocalizationManager.GetUIText("UI_ImprisonedFor") + ": " +
                LocalizationManager.GetDisplayName(selectedNPC.activeNPC.GetLastPrisonedCriminalAct());
        }

        if(CriminalityManager.instance.IsScheduledForExecution(selectedNPC.activeNPC))
        {
            //Will be executed or not
            int daysUntilExecution = CriminalityManager.instance.GetDaysUntilNextExecution(selectedNPC.activeNPC.IsScheduledForExecution());
            // Having no important people for execution takes precedence over the day count.
            // Otherwise 0 days reads as today and any other value as a count, e.g. 3 gives "in: 3
            // days".
            if (CriminalityManager.instance.HasImportantPeopleForExecution() == false)
            {
                willRemainInPrisonLabel.text = LocalizationManager.GetUIText("UI_CanNotExecute");
            }
            else if (daysUntilExecution == 0)
            {
                willRemainInPrisonLabel.text = LocalizationManager.GetUIText("UI_WillBeExecutedToday");
            }
            else
            {
                willRemainInPrisonLabel.text = LocalizationManager.GetUIText("UI_WillBeExecutedIn") + ": " + daysUntilExecution.ToString() + " " +
                    LocalizationManager.GetUIText("UI_Days");
            }
            // In execution mode, the sentence-setting controls and the schedule button are hidden,
            // and only the remove-schedule button is shown.
            setSentenceParent.gameObject.SetActive(false);
            scheduleForExecutionButton.gameObject.SetActive(false);
            removeExecutionScheduleButton.gameObject.SetActive(true);
        }
        else
        {
            //Until what day will the sentence last
            int daysLeftInSentence = selectedNPC.activeNPC.GetDaysLeftInJail();

            // Zero days left means the sentence is over. The release-now button is hidden and the
            // label says the NPC will be released when possible.
            releaseFromPrisonNowButton.gameObject.SetActive(daysLeftInSentence != 0);

            if(daysLeftInSentence == 0)
            {
                willRemainInPrisonLabel.text = LocalizationManager.GetUIText("UI_WillBeReleasedWhenPossible");
            }
            else
            {
                willRemainInPrisonLabel.text = LocalizationManager.GetUIText("UI_WillStayInJailFor") + ": " + daysLeftInSentence.ToString() + " " +
                    LocalizationManager.GetUIText("UI_Days");
            }

            setSentenceParent.gameObject.SetActive(true);
            scheduleForExecutionButton.gameObject.SetActive(true);
            removeExecutionScheduleButton.gameObject.SetActive(false);
            // The schedule button stays visible but is disabled while CriminalityManager reports
            // no important people for execution, the same condition that blocks the countdown
            // above.
            scheduleForExecutionButton.interactable = CriminalityManager.instance.HasImportantPeopleForExecution();
        }
    }
    #endregion

    #region Propaganda SubType
    /// <summary>
    /// Refreshes the propaganda panel from ClergyManager and PlayerManager: the order button's
    /// availability, the clergy relationship and ruler reputation bars, the last outcome, the
    /// failure risk, and either the cost or the running countdown.
    /// </summary>
    public void LoadPropagandaSubType()
    {
        propagandaSubTypeContent.gameObject.SetActive(true);

        //The actual values
        orderNewPropagandaButton.interactable = ClergyManager.instance.CanTriggerPropaganda();

        //Is propaganda running
        bool propagandaActive = ClergyManager.instance.PropagandaIsActive();

        //Set target clergy value - direct relationship value
        float targetClergyRelationshipValue = PlayerManager.instance.GetWorldRulingOrganization().organizationRelationships[ ClergyManager.instance.GetWorldClergyFamily()].GetRelationshipValue();
        // The ruler reputation is requested with the flag set to true. It and the clergy
        // relationship value go to two bars through different setters, SetBarValue11 and
        // SetBarValue01.
        float rulerReputation = PlayerManager.instance.GetRulerReputation(true);
        clergyRelationshipBar.SetBarValue11(targetClergyRelationshipValue);
        playerReputationBar.SetBarValue01(rulerReputation);

        //Set last propaganda outcome
        lastPropagandaOutcomeLabel.transform.parent.gameObject.SetActive(ClergyManager.instance.LastPropagandaRelationshipChange() != 0f);
        // The outcome container is visible only when the last relationship change is non-zero, so
        // an exact 0 change shows no outcome at all.
        if (ClergyManager.instance.LastPropagandaRelationshipChange() != 0f)
        {
            string lastPropagandaString = LocalizationManager.GetUIText("UI_LastPropagandaOutcome") + ": ";
            if (ClergyManager.instance.LastPropagandaWasSuccess() == true)
            {
                lastPropagandaString += LocalizationManager.GetUIText("UI_LastPropagandaSuccess");
            }
            else
            {
                lastPropagandaString += LocalizationManager.GetUIText("UI_LastPropagandaFailure");
            }

            float propagandaChangeVal = ClergyManager.instance.LastPropagandaRelationshipChange();
            // The sign selects the improved or reduced wording, and the magnitude is printed
            // without sign, e.g. -0.15 gives "Reduced: 0.15".
            if (propagandaChangeVal >= 0f)
            {
                lastPropagandaString += "\r\n" + LocalizationManager.GetUIText("UI_LastPropagandaRelationshipChangeImproved") + ": " + Mathf.Abs(propagandaChangeVal).ToString();
            }
            else
            {
                lastPropagandaString += "\r\n" + LocalizationManager.GetUIText("UI_LastPropagandaRelationshipChangeReduced") + ": " + Mathf.Abs(propagandaChangeVal).ToString();
            }

            lastPropagandaOutcomeLabel.text = lastPropagandaString;
        }

        //Set Risk Guaranteed/Significant/High/Manageable/Low
        float valueSettingRisk = 0f;
        // While propaganda runs, risk is judged from the relationship value recorded when it
        // started, so the shown risk stays fixed during the run. Otherwise the current
        // relationship value is used.
        if(propagandaActive == true)
        {
            valueSettingRisk = ClergyManager.instance.GetRulerClergyRelationshipValueOnPropagandaStart();
        }
        else
        {
            valueSettingRisk = targetClergyRelationshipValue;
        }

        string riskString = "";
        // Inclusive upper bounds, unlike the happiness bands: at or below 0 gives Guaranteed, then
        // at or below 0.25 Significant, 0.5 High and 0.75 Manageable, and above that Low. For
        // example exactly 0.5 gives High and 0.6 gives Manageable.
        if(valueSettingRisk <= 0f)
        {
            riskString = LocalizationManager.GetUIText("UI_RiskGuaranteed");
        }
        else if(valueSettingRisk <= 0.25)
        {
            riskString = LocalizationManager.GetUIText("UI_RiskSignificant");
        }
        else if(valueSettingRisk <= 0.5f)
        {
            riskString = LocalizationManager.GetUIText("UI_RiskHigh");
        }
        else if(valueSettingRisk <= 0.75f)
        {
            riskString = LocalizationManager.GetUIText("UI_RiskManageable");
        }
        else
        {
            riskString = LocalizationManager.GetUIText("UI_RiskLow");
        }
        riskOfPropagandaFailureLabel.text = LocalizationManager.GetUIText("UI_RiskOfFailure") + ": " + riskString;

        //Cost
        float propagandaCost = ClergyManager.instance.clergyData.propagandaRelationshipCost;
        // The ongoing label and the cost container are mutually exclusive, both driven by
        // propagandaActive.
        ongoingPropagandaLabel.gameObject.SetActive(propagandaActive);
        propagandaCostLabel.transform.parent.gameObject.SetActive(!propagandaActive);

        if(propagandaActive)
        {
            // While active, the countdown replaces the cost text; the cost label is hidden and not
            // updated.
            UpdatePropagandaOngoingTimer();
        }
        else
        {
            propagandaCostLabel.text = LocalizationManager.GetUIText("UI_PropagandaWillCost") + ": " + propagandaCost.ToString();
        }
    }
    /// <summary>
    /// Ordering propaganda needs confirmation; only the confirm callback triggers it.
    /// </summary>
    private void OnOrderPropagandaButtonClicked()
    {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;

        dialogue.InitWithID("UIFamilyDetail_OrderPropagandaLabel1", "UIFamilyDetail_OrderPropagandaLabel2",
            null, () => { OnPropagandaOrderConfirmed(); });
        dialogue.Open();
    }
    private void OnPropagandaOrderConfirmed()
    {
        // Availability is checked again at confirm time. After triggering, the whole panel is
        // reloaded so the button state, risk base, and cost or ongoing label reflect the running
        // propaganda.
        if (ClergyManager.instance.CanTriggerPropaganda())
        {
            ClergyManager.instance.TriggerPropaganda();
            LoadPropagandaSubType();
        }
    }
    /// <summary>
    /// Rebuilds the ongoing text from ClergyManager's seconds left, formatted as days. It can be
    /// called repeatedly to refresh the countdown.
    /// </summary>
    public void UpdatePropagandaOngoingTimer()
    {
        ongoingPropagandaLabel.text = LocalizationManager.GetUIText("PropagandaInProgress") + " " +
            WorldTime.PrintTimeAsDays(ClergyManager.instance.GetSecondsLeftToConcludePropaganda()) + " " +
            LocalizationManager.GetUIText("PropagandaInProgressDays");
    }
    #endregion

    #region Public Celebration SubType
    /// <summary>
    /// Rebuilds the celebration panel from scratch on every call: both dropdowns, the day toggles
    /// and the scheduled or unscheduled controls. Earlier choices are restored from
    /// celebratoryZone, selectedCateringFamily and celebrationScheduledDaysFromNow when they are
    /// still valid.
    /// </summary>
    public void LoadPublicCelebrationSubType()
    {
        publicCelebrationsSubTypeContent.gameObject.SetActive(true);

        bool celebrationsScheduled = PublicCelebrationManager.instance.IsPublicCelebrationDaySet();
        bool canCancelCelebration = PublicCelebrationManager.instance.CanCancelScheduledCelebration();

        //Set the celebratory area and catering family dropdown values
        celebrationArea.ClearOptions();
        // celebratoryZones stays aligned with the dropdown options offset by one, because option 0
        // is the "no zone" entry. With valid zones A and B the options are [none, A, B], so option
        // 2 maps to celebratoryZones[1], B.
        celebratoryZones = new List<Zone>();
        List<TMP_Dropdown.OptionData> celebrationAreaOptions = new List<TMP_Dropdown.OptionData>();
        celebrationAreaOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UI_NoPublicCelebrationZone")));
        int currentCelebratoryZoneIndex = 0;
        int zoneIndex = 1;

        // Only zones owned by the ruling organization that are PublicArea zones and pass
        // IsValidCelebrationZone become options. zoneIndex advances only for added zones, so it
        // always equals the new option's position.
        foreach(Zone zone in PlayerManager.instance.rulingActiveOrganization.GetOwnedZones())
        {
            if(zone.GetZoneAsset().zoneName == ZoneName.PublicArea && PublicCelebrationManager.instance.IsValidCelebrationZone(zone) == true)
            {
                celebratoryZones.Add(zone);
                celebrationAreaOptions.Add(new TMP_Dropdown.OptionData(zone.GetZoneName()));

                if(zone == celebratoryZone)
                {
                    currentCelebratoryZoneIndex = zoneIndex;
                }

                ++zoneIndex;
            }
        }

        celebrationArea.AddOptions(celebrationAreaOptions);

        //Disable it if there are no available celebrations yet
        celebrationArea.interactable = celebratoryZones.Count != 0 && celebrationsScheduled == false;
        // SetValueWithoutNotify restores the choice without calling OnCelebrationZoneSelected. If
        // the previously chosen zone is no longer a candidate, the index stays 0 and the field is
        // cleared just below.
        celebrationArea.SetValueWithoutNotify(currentCelebratoryZoneIndex);
        if (currentCelebratoryZoneIndex == 0)
        {
            celebratoryZone = null;
        }

        //Catering family
        cateringFamily.ClearOptions();
        List<TMP_Dropdown.OptionData> cateringFamilyOptions = new List<TMP_Dropdown.OptionData>();
        //Empty target family by default
        cateringFamilyOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("UI_NoPublicCelebrationFamily")));
        // Caterers are settlement-owned family businesses that own at least one zone with an
        // InnBehavior; cateringFamilies uses the same one-below-option indexing as the zones.
        cateringFamilies = new List<ActiveOrganization>();

        int currentCatererIndex = 0;
        int catererIndex = 1;
        //Settlmwent - Family business - Has owned zone of zone behaviour as innkeeper
        foreach(ActiveOrganization familyBusiness in NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness))
        {
            //Check if family business has inn owned zone
            bool hasInnzone = false;
            foreach(Zone zone in familyBusiness.GetOwnedZones())
            {
                // One inn zone is enough, so the search stops at the first match.
                if(zone.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
                {
                    hasInnzone = true;
                    break;
                }
            }

            if(hasInnzone == true)
            {
                cateringFamilies.Add(familyBusiness);
                cateringFamilyOptions.Add(new TMP_Dropdown.OptionData(familyBusiness.GetOrganizationName()));

                if(familyBusiness == selectedCateringFamily)
                {
                    currentCatererIndex = catererIndex;
                }

                ++catererIndex;
            }
        }

        cateringFamily.AddOptions(cateringFamilyOptions);
        // Like the zone dropdown, this is interactable only when there are candidates and no
        // celebration is already scheduled.
        cateringFamily.interactable = cateringFamilies.Count != 0 && celebrationsScheduled == false;
        cateringFamily.SetValueWithoutNotify(currentCatererIndex);
        if (currentCatererIndex == 0)
        {
            selectedCateringFamily = null;
        }

        //Create the little toggles
        foreach(Toggle toggle in schedulingToggles)
        {
            // The previous toggles are destroyed and replaced by fresh instances, so listeners
            // never pile up across reloads.
            Destroy(toggle.gameObject);
        }
        schedulingToggles = new List<Toggle>();

        // i runs from 1 to maxScheduledDays inclusive, and each toggle stands for i days from now;
        // toggle i sits at list index i-1.
        for (int i = 1; i < maxScheduledDays + 1; ++i)
        {
            GameObject toggleObject = Instantiate(celebrationSchedulingToggle, celebrationTogglesContent);
            Toggle toggle = toggleObject.GetComponent<Toggle>();
            TMP_Text dayLabel = toggleObject.GetComponentInChildren<TMP_Text>();
            UIOnHoverTooltip tooltip = toggleObject.GetComponent<UIOnHoverTooltip>();

            //Set the label
            dayLabel.text = i.ToString();
            tooltip.SetAmountValue(i);

            //Activeness - set non-interactable if it's too early
            if (PublicCelebrationManager.instance.CanScheduleAgainstCooldown((uint)i) == false)
            {
                // The cooldown check comes first. A toggle blocked by it is disabled, and its
                // tooltip's first variant key is swapped to the too-early text.
                toggle.interactable = false;
                tooltip.variants[0].key = "UI_PublicCelebrationsScheduleTimeTooEarly";
            }
            else if(ClergyManager.instance.IsSundayServiceDay(WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime() + (uint)(i * 24 * 60 * 60))))
            {
                // The candidate day is found by adding i whole days in seconds to the world time,
                // e.g. i = 2 adds 172800. That day of season is then checked against the clergy's
                // Sunday service days.
                toggle.interactable = false;
                tooltip.variants[0].key = "UI_PublicCelebrationsScheduleTimeSundayService";
            }
            else
            {
                // Enabled toggles keep the tooltip key they were instantiated with from the
                // prefab.
                toggle.interactable = true;
            }

            //Set the listener
            int currentIndex = i;
            // currentIndex is a fresh copy per iteration, so each lambda captures its own day
            // number. The listener fires on both on and off changes, and the handler ignores the
            // off case.
            toggle.onValueChanged.AddListener((bool isOn) => { OnCelebrationDayToggled(currentIndex); });

            //Set toggle state by value
            if(i == celebrationScheduledDaysFromNow)
            {
                // Only the toggle matching celebrationScheduledDaysFromNow is switched on, without
                // notify so no handler runs. A stored value of 0 or above the maximum leaves every
                // toggle off.
                toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                toggle.SetIsOnWithoutNotify(false);
            }

            //Activate
            toggleObject.gameObject.SetActive(true);

            //And add to the list
            schedulingToggles.Add(toggle);
        }

        //Validation
        ValidateCelebrationSchedulingError();
        //Maybe label
        celebrationIsScheduledDaysFromNow.text = LocalizationManager.GetUIText("UI_PublicCelebrationScheduled") + " " +
            celebrationScheduledDaysFromNow.ToString() + " " + LocalizationManager.GetUIText("UI_PublicCelebrationScheduledDaysFromNow");

        //Set AESTHETICS! - Either schedule or cancel controls for side button panels
        celebrationTogglesContent.gameObject.SetActive(celebrationsScheduled == false);
        // A scheduled celebration shows the "scheduled N days from now" label in place of the day
        // toggles.
        celebrationIsScheduledDaysFromNow.gameObject.SetActive(celebrationsScheduled);

        scheduleCelebrationButton.gameObject.SetActive(celebrationsScheduled == false);
        // The cancel button needs both a scheduled celebration and PublicCelebrationManager's
        // permission to cancel.
        cancelCelebrationButton.gameObject.SetActive(celebrationsScheduled && canCancelCelebration);
    }
    /// <summary>
    /// Sets whether the schedule button can be clicked. While no celebration day is set, both a
    /// zone and a caterer must be chosen. Once a day is set, the button is left enabled; in that
    /// state the load and schedule handlers hide it. The chosen day is not part of this check.
    /// </summary>
    public void ValidateCelebrationSchedulingError()
    {
        //At any point of the ui content validation, ensure that the Schedule button is interactable
        bool scheduleButtonShouldBeDisabled = false;

        if(PublicCelebrationManager.instance.IsPublicCelebrationDaySet() == false)
        {
            //Either invalid zone or family
            if(celebratoryZone == null || selectedCateringFamily == null)
            {
                scheduleButtonShouldBeDisabled = true;
            }
        }

        //Ok, everything is valid, Go through
        scheduleCelebrationButton.interactable = !scheduleButtonShouldBeDisabled;
    }
    public void OnCelebrationDayToggled(int daysFromNow)
    {
        // Toggles are stored from day 1 at index 0, hence the -1. Only switching a toggle on
        // updates the chosen day; switching one off leaves the previous value in place.
        if (schedulingToggles[daysFromNow-1].isOn == true)
        {
            celebrationScheduledDaysFromNow = daysFromNow;
        }
    }
    /// <summary>
    /// Schedules with the current zone, caterer and day, then switches the controls to the
    /// scheduled state that LoadPublicCelebrationSubType would show, without rebuilding the panel.
    /// No checks are made here.
    /// </summary>
    public void OnScheduleCelebrationClicked()
    {
        //Actual scheduling...
        PublicCelebrationManager.instance.ScheduleNextCelebration(celebratoryZone, selectedCateringFamily, (uint)celebrationScheduledDaysFromNow);

        //Aesthetics
        celebrationIsScheduledDaysFromNow.text = LocalizationManager.GetUIText("UI_PublicCelebrationScheduled") + " " +
            celebrationScheduledDaysFromNow.ToString() + " " + LocalizationManager.GetUIText("UI_PublicCelebrationScheduledDaysFromNow");

        // The schedule button gives way to cancel. canCancelCelebration is not consulted here,
        // unlike in LoadPublicCelebrationSubType.
        scheduleCelebrationButton.gameObject.SetActive(false);
        cancelCelebrationButton.gameObject.SetActive(true);
        celebrationTogglesContent.gameObject.SetActive(false);
        celebrationIsScheduledDaysFromNow.gameObject.SetActive(true);
        cateringFamily.interactable = false;
        celebrationArea.interactable = false;
    }
    /// <summary>
    /// Cancels in the manager, then restores the unscheduled controls. Dropdown interactivity is
    /// taken from the candidate lists built at the last load. Validation runs last because
    /// IsPublicCelebrationDaySet has changed.
    /// </summary>
    public void OnCancelCelebrationClicked()
    {
        //Cancel actually
        PublicCelebrationManager.instance.CancelScheduledCelebration();

        //Aesthetics
        scheduleCelebrationButton.gameObject.SetActive(true);
        cancelCelebrationButton.gameObject.SetActive(false);
        celebrationTogglesContent.gameObject.SetActive(true);
        celebrationIsScheduledDaysFromNow.gameObject.SetActive(false);
        cateringFamily.interactable = cateringFamilies.Count != 0;
        celebrationArea.interactable = celebratoryZones.Count != 0;

        ValidateCelebrationSchedulingError();
    }
    /// <summary>
    /// Option 0 is "no zone" and clears the choice. Any other option maps one below into
    /// celebratoryZones, e.g. option 1 gives the first zone. The schedule button is then
    /// revalidated.
    /// </summary>
    public void OnCelebrationZoneSelected(int i)
    {
        if(i == 0)
        {
            celebratoryZone = null;
        }
        else
        {
            celebratoryZone = celebratoryZones[(i - 1)];
        }

        ValidateCelebrationSchedulingError();
    }
    /// <summary>
    /// Same mapping for caterers: option 0 clears the caterer, and option i selects
    /// cateringFamilies[i - 1].
    /// </summary>
    public void OnCateringSelected(int i)
    {
        //-1 as there's a default index add thad added no data
        if (i == 0)
        {
            selectedCateringFamily = null;
        }
        else
        {
            selectedCateringFamily = cateringFamilies[(i - 1)];
        }
        ValidateCelebrationSchedulingError();
    }
    #endregion

    #region Quests
    /// <summary>
    /// Rebuilds the list of the organization's available quests. It returns every earlier row to
    /// questDeliveryItemsPool, calling each row's OnDestroy first, then creates a row for each
    /// quest whose type is QuestTypeDelivery and skips other types. The empty label counts all
    /// available quests, not only delivery ones.
    /// </summary>
    public void LoadQuestsSubType()
    {
        questsSubTypeContent.gameObject.SetActive(true);

        List<Quest> availableQuests = selectedWorldOrganization.availableQuests;

        noQuestsAvailable.gameObject.SetActive(availableQuests.Count == 0);

        foreach (QuestDeliveryItem scheduleItem in questDeliveryItems)
        {
            scheduleItem.OnDestroy();
            questDeliveryItemsPool.StorePooledObject(scheduleItem, scheduleItem.gameObject);
        }
        // A new list replaces the old one after every row has been handed back to the pool.
        questDeliveryItems = new List<QuestDeliveryItem>();

        foreach (Quest availableQuest in availableQuests)
        {
            QuestTypeDelivery deliveryQuest = availableQuest.questType as QuestTypeDelivery;
            if (deliveryQuest != null)
            {
                //Create new schedule item
                QuestDeliveryItem questDeliveryItem = questDeliveryItemsPool.GetPooledObject();
                // The row receives RemoveQuest as its callback and the pool it draws resource rows
                // from, so it can remove itself later.
                questDeliveryItem.Init(deliveryQuest, RemoveQuest, questDeliveryResourceItemsPool);

                //And append it
                questDeliveryItem.transform.SetParent(availableQuestsViewContent, false);
                questDeliveryItems.Add(questDeliveryItem);
            }
        }
    }
    /// <summary>
    /// Called back by a row: the row goes back to the pool and leaves questDeliveryItems, so the
    /// next LoadQuestsSubType does not store it a second time.
    /// </summary>
    public void RemoveQuest(QuestDeliveryItem deliveryItem)
    {
        questDeliveryItemsPool.StorePooledObject(deliveryItem, deliveryItem.gameObject);
        questDeliveryItems.Remove(deliveryItem);
    }
    #endregion

    #region NPC Details - Lineage Tree
    /// <summary>
    /// Opens the lineage tree dialogue rooted at the selected NPC's baseNPC; does nothing when no
    /// NPC is selected.
    /// </summary>
    private void OpenLineageTreeUI()
    {
        if (selectedNPC != null)
        {
            UINPCLineageTree familyUI = UIManager.instance.InstantiateUIDialogue(UIDialogueName.LineageTree) as UINPCLineageTree;

            //Set aspects
            familyUI.Init(selectedNPC.baseNPC);
            familyUI.Open();
        }
    }
    #endregion

    #region NPC Details - Change Name
    /// <summary>
    /// Enters edit mode: makes the name field editable, fills it with the current first name
    /// without raising change events, focuses it, and swaps the change button for the confirm
    /// button.
    /// </summary>
    public void ChangePersonName()
    {
        villagerName.interactable = true;
        villagerName.SetTextWithoutNotify(selectedNPC.baseNPC.firstName);
        villagerName.Select();
        changePersonNameButton.gameObject.SetActive(false);
        changePersonNameConfirm.gameObject.SetActive(true);
    }
    /// <summary>
    /// Writes the field's text as typed to baseNPC.firstName and returns the field to read-only.
    /// With no selected NPC nothing changes, and the field stays editable.
    /// </summary>
    public void ConfirmPersonNameChange()
    {
        if (selectedNPC != null)
        {
            selectedNPC.baseNPC.firstName = villagerName.text;
            villagerName.interactable = false;
            changePersonNameButton.gameObject.SetActive(true);
            changePersonNameConfirm.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Inventory
    /// <summary>
    /// Opens the inventory dialogue initialized with the selected NPC; does nothing when none is
    /// selected.
    /// </summary>
    private void OpenNPCInventoryUI()
    {
        if (selectedNPC != null)
        {
            UIInventoryDetail inventoryDetail = UIManager.instance.InstantiateUIDialogue(UIDialogueName.InventoryDetail) as UIInventoryDetail;
            inventoryDetail.Init(selectedNPC);
            inventoryDetail.Open();
        }
    }
    #endregion

    #region Marriage
    /// <summary>
    /// Opens the marriage proposal dialogue for the selected NPC; does nothing when none is
    /// selected.
    /// </summary>
    public void OnProposeMarriageClickAction()
    {
        if (selectedNPC != null)
        {
            UIMarriageProposal marriageUI = UIManager.instance.InstantiateUIDialogue(UIDialogueName.MarriageProposal) as UIMarriageProposal;
            marriageUI.Init(selectedNPC);
            marriageUI.Open();
        }
    }
    #endregion

    #region Forcing rulling family members
    /// <summary>
    /// Forcing into the clergy needs confirmation. The confirm lambda reads selectedNPC when it
    /// runs, not when the dialogue opens. The cancel callback undoes the tutorial highlight.
    /// </summary>
    private void OnForceToClergyPressed()
    {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;

        dialogue.InitWithID("UIFamilyDetail_OrderForceToClergyLabel1", "UIFamilyDetail_OrderForceToClergyLabel2", 
            null, () => { OnConfirmForceToClergy(selectedNPC); }, () => { OnCancelForceToClergy(); });
        dialogue.Open();
    }
    /// <summary>
    /// Acts only if the NPC still has an active NPC and its organization is controlled or owned by
    /// the player. The NPC joins the clergy first, then leaves the family list and the book through
    /// OnNPCDiedOrLeftFamily.
    /// </summary>
    private void OnConfirmForceToClergy(WorldNPC npc)
    {
        if (npc.HasActiveNPC() && npc.GetActiveOrganization().IsControlledOrOwnedByPlayer())
        {
            ClergyManager.instance.JoinClergy(npc.activeNPC);

            //And remove him from the list without deloading. despawn if loaded
            familyList.OnNPCRemoved(npc);
            OnNPCDiedOrLeftFamily(npc);
        }
    }
    private void OnCancelForceToClergy()
    {
        // Applies only while the EnlistClergy tutorial is running with the confirm OK button
        // highlighted; the clergy ruling-action glow is then switched off.
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.EnlistClergy) && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
        {
            //Reset back
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RulingActionEnlistClergy, GlowSequenceID.EnlistClergy, false);
        }
    }

    /// <summary>
    /// Forcing into service needs confirmation. The confirm lambda reads selectedNPC when invoked,
    /// and cancel undoes the servant tutorial glow.
    /// </summary>
    private void OnForceToServantPressed()
    {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;

        dialogue.InitWithID("UIFamilyDetail_OrderForceToServantLabel1", "UIFamilyDetail_OrderForceToServantLabel2", 
            null, () => { OnConfirmForceToServant(selectedNPC); }, () => { OnCancelForceToServant(); });
        dialogue.Open();
    }
    /// <summary>
    /// Same guard and order as the clergy case, but the NPC joins the servants through
    /// DemesneManager before leaving the family list.
    /// </summary>
    private void OnConfirmForceToServant(WorldNPC npc)
    {
        if (npc.HasActiveNPC() && npc.GetActiveOrganization().IsControlledOrOwnedByPlayer())
        {
            DemesneManager.instance.JoinServant(npc.activeNPC);

            //And remove him from the list without deloading. despawn if loaded
            familyList.OnNPCRemoved(npc);
            OnNPCDiedOrLeftFamily(npc);
        }
    }
    private void OnCancelForceToServant()
    {
        // Applies only during the EnlistServant tutorial with the OK button highlighted; the
        // servant ruling-action glow is then switched off.
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.EnlistServant) && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
        {
            //Reset back
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RulingActionEnlistServant, GlowSequenceID.EnlistServant, false);
        }
    }

    /// <summary>
    /// Enlisting needs confirmation, and the confirm lambda reads selectedNPC when invoked. The
    /// cancel callback only runs the tutorial glow check in OnCancelForceToMilitary.
    /// </summary>
    private void OnEnlistToMilitary()
    {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;

        dialogue.InitWithID("UIFamilyDetail_OrderEnlistMilitaryLabel1", "UIFamilyDetail_OrderEnlistMilitaryLabel2",
            null, () => { OnConfirmForceToMilitary(selectedNPC); }, () => { OnCancelForceToMilitary(); });
        dialogue.Open();
    }
    private void OnConfirmForceToMilitary(WorldNPC npc)
    {
        // Besides the ownership guard, an NPC who is pregnant or adopting is not enlisted;
        // otherwise they join MilitaryManager and then leave the family list.
        if (npc.HasActiveNPC() && npc.GetActiveOrganization().IsControlledOrOwnedByPlayer() && npc.HasActiveNPC() && npc.IsPregnantOrAdopting() == false)
        {
            MilitaryManager.instance.JoinMilitary(npc.activeNPC);

            //And remove him from the list without deloading. despawn if loaded
            familyList.OnNPCRemoved(npc);
            OnNPCDiedOrLeftFamily(npc);
        }
    }
    #endregion
}
