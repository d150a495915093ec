/*
 * Builds the left page of the population book and keeps it in step with game events.
 * SetLeftPageStandardContent first hides every optional section, then shows and fills the ones the
 * caller asks for. It adds up their heights to size the main body section and fills that body as a
 * family tree, a member list, clergy feedback or the high council. Finally it chooses which item
 * becomes selected and passes that NPC on through SetSelectedNPC. The event handlers below re-run
 * LoadLeftPageData with the current selection, with a reduced one, or with the first family that
 * still has members. They all share the same selection fields: organization, NPC, work group,
 * agent filter and sub type.
 */
using OdinSerializer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.InputSystem;

public partial class UIPopulationBook : MonoBehaviour, IUIDialogue
{
    public uint maxScheduledDays = 22;
    /// <summary>
    /// Chooses the label and count shown in the population row. None hides the row and keeps its
    /// height out of the layout sum.
    /// </summary>
    private enum PopulationContentType 
    {
        None,
        OrganizationSize,
        GroupOrFilterSize,
        FamilySize,
        SettlementSize
    }

    /// <summary>
    /// Chooses the single body section shown under the fixed rows. Each value is handled by one
    /// branch of the if chain in SetLeftPageStandardContent.
    /// </summary>
    private enum LeftPageContentType
    {
        OrganizationAsFamilyTree,
        WorkGroupAsFamilyTree,
        WorkGroupAsList,
        ClergyFeedback,
        AgentFilter,
        HighCouncil
    }

    /// <summary>
    /// Pairs a display title with an NPC for the leader and specialist slots. linkedNPC may be
    /// null, and the clergy check treats a null NPC the same as a missing slot.
    /// </summary>
    private class ImportantPersonItem
    {
        public string titleLabel;
        public WorldNPC linkedNPC;

        public ImportantPersonItem(string titleLabel, WorldNPC linkedNPC)
        {
            this.titleLabel = titleLabel;
            this.linkedNPC = linkedNPC;
        }
    }

    /// <summary>
    /// Holds one flag per family action button. sendToWar is further gated by the selected work
    /// group's war status.
    /// </summary>
    private class FamilyActionsMask
    {
        public FamilyActionsMask(bool inventory, bool accountingReport, bool marketPresence, bool changeName, bool expel, bool sendToWar, bool disband) 
        {
            this.inventory = inventory;
            this.accountingReport = accountingReport;
            this.marketPresence = marketPresence; 
            this.changeName = changeName;
            this.expel = expel; 
            this.sendToWar = sendToWar;
            this.disband = disband;
        }

        public bool inventory;
        public bool accountingReport;
        public bool marketPresence; 
        public bool changeName;
        public bool expel; 
        public bool sendToWar;
        public bool disband; 
    }

    private bool noEquipmentSlotBeingModified = true;

    /// <summary>
    /// leader and specialist may be null to hide their slots. hasPayment reads the pay amount from
    /// selectedWorkGroup, so it needs a work group to be selected.
    /// </summary>
    private void SetLeftPageStandardContent(FamilyActionsMask familyAction, bool hasReputation, PopulationContentType populationContent, bool hasPayment, LeftPageContentType contentType, ImportantPersonItem leader, ImportantPersonItem specialist)
	{

        //set all content as inactive and set the boolean values to be according to what the specific function wants instead

        reputationGO.gameObject.SetActive(false);
        paymentGO.gameObject.SetActive(false);
        familyTreeGO.gameObject.SetActive(false);
        regularWorkGroupGO.gameObject.SetActive(false);
        clergyFeedbackGO.gameObject.SetActive(false);
        highCouncilContent.gameObject.SetActive(false);

        // Sums the height plus spacing of every fixed row shown, and the body section gets
        // maxStandardContentSize minus this sum. For example, with spacing 10, reputation 60,
        // payment 80 and population 40, the sum is 70 + 90 + 50 = 210, so a maximum of 600 leaves
        // 390 for the body.
        float additiveSize = 0f;

        //family action buttons
        disbandGroupButton.gameObject.SetActive(familyAction.disband);
        expelFamilyButton.gameObject.SetActive(familyAction.expel);
        familyInventoryButton.gameObject.SetActive(familyAction.inventory);
        familyAccountingReportButton.gameObject.SetActive(familyAction.accountingReport);
        changeFamilyNameButton.gameObject.SetActive(familyAction.changeName);
        marketPresenceButton.gameObject.SetActive(familyAction.marketPresence);
        // The send-to-war button and the in-war indicator are never shown together. Both stay
        // hidden when no work group is selected.
        sendToWarButton.gameObject.SetActive(familyAction.sendToWar && selectedWorkGroup != null && !selectedWorkGroup.IsInWar());
        isInWarIndicator.gameObject.SetActive(selectedWorkGroup != null && selectedWorkGroup.IsInWar());

        if(selectedWorkGroup != null)
        {
            // Send to war is enabled only when the group is ready and a Marshal exists. With no
            // work group selected, neither interactable flag is touched.
            disbandGroupButton.interactable = selectedWorkGroup.CanBeUIModified();
            sendToWarButton.interactable = selectedWorkGroup.IsReadyToSendToWar() && ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.Marshal);
        }

        if (hasReputation == true)
        {
            reputationGO.gameObject.SetActive(true);
            UpdateReputation();
            additiveSize += reputationGO.sizeDelta.y + standardContentSpacing;
        }
        if (hasPayment == true)
        {
            // The High Council gets its own pay help text. Every other group shares the standard
            // one.
            if(selectedWorkGroup != null && selectedWorkGroup.GetWorkGroupName() == WorkGroupName.HighCouncil)
            {
                paymentTooltip.variants[0].key = "UI_Help_SeasonalPayHighCouncil";
            }
            else
            {
                paymentTooltip.variants[0].key = "UI_Help_SeasonalPay";
            }
            SetSeasonalPayElements(selectedWorkGroup.GetIndividualPayAmount());
            OnSeasonalPayChangeToggled(true);
            paymentGO.gameObject.SetActive(true);
            additiveSize += paymentGO.sizeDelta.y + standardContentSpacing;
        }

        // Both slots are cleared before they are refilled, so an NPC from the previous load cannot
        // remain. That matters because the selection fallback below reads leaderItem.npc and
        // specialistItem.npc.
        leaderandspecialistGO.gameObject.SetActive(false);
        leaderItem.gameObject.SetActive(false);
        leaderItem.SetNPC(null);
        specialistItem.gameObject.SetActive(false);
        specialistItem.SetNPC(null);

        // The shared slot row counts toward the height once, whether one slot or both are filled.
        if (leader != null || specialist != null)
        {
            leaderandspecialistGO.gameObject.SetActive(true);
            additiveSize += leaderandspecialistGO.sizeDelta.y + standardContentSpacing;

            if (leader != null)
            {
                leaderItem.gameObject.SetActive(true);
                leaderItem.SetNPC(leader.linkedNPC);
                leaderItem.SetTitle(leader.titleLabel);
            }
            if (specialist != null)
            {
                specialistItem.gameObject.SetActive(true);
                specialistItem.SetNPC(specialist.linkedNPC);
                specialistItem.SetTitle(specialist.titleLabel);
            }
        }

        // The leader match is the default selection. The selection match takes priority when the
        // currently selected NPC is found among the shown items.
        NPCTreeItem matchingLeaderFamilyItem = null;
        NPCTreeItem matchingSelectionFamilyItem = null;

        int populationCount = 0;

        // The population row's height is reserved here, before the body is sized, even though the
        // row itself is filled further down.
        if(populationContent != PopulationContentType.None)
		{
            additiveSize += populationGO.sizeDelta.y + standardContentSpacing;
        }

        ownershipGO.gameObject.SetActive(contentType == LeftPageContentType.OrganizationAsFamilyTree || contentType == LeftPageContentType.WorkGroupAsFamilyTree);

        if (contentType == LeftPageContentType.OrganizationAsFamilyTree || contentType == LeftPageContentType.WorkGroupAsFamilyTree)
        {
            familyTreeGO.gameObject.SetActive(true);

            // The members are copied into a new list before the tree is built from them.
            List<WorldNPC> memberList = new List<WorldNPC>();
            if (contentType == LeftPageContentType.OrganizationAsFamilyTree)
            {
                memberList = new List<WorldNPC>(selectedWorldOrganization.GetMembers());
            } else if (contentType == LeftPageContentType.WorkGroupAsFamilyTree)
            {
                memberList = new List<WorldNPC>(selectedWorkGroup.GetMembers());
            }

            populationCount = memberList.Count;

            // An empty organization or group shows the no-members text in place of the tree.
            if (memberList.Count == 0)
            {
                noFamilyMembersError.text = LocalizationManager.GetUIText("NoMembersOfOrganization");
                noFamilyMembersError.gameObject.SetActive(true);
                familytreeContent.gameObject.SetActive(false);
            }
            else
            {
                familytreeContent.gameObject.SetActive(true);
                noFamilyMembersError.gameObject.SetActive(false);
                RGenerateFamilyTree(memberList);
            }

            //Cache difference between selectedFamily.leader and selectedNPC.
            matchingLeaderFamilyItem = GetMatchingTreeItem(selectedWorldOrganization.GetHeadOfOrganization());
            matchingSelectionFamilyItem = GetMatchingTreeItem(selectedNPC);
            // activeNPCItems records the item set that is currently shown. The clergy and high
            // council views set it to null.
            activeNPCItems = NPCTreeItems;
            familyTreeGO.sizeDelta = new Vector2(familyTreeGO.sizeDelta.x, maxStandardContentSize - additiveSize);
            
        }
        else if (contentType == LeftPageContentType.WorkGroupAsList)
        {
            regularWorkGroupGO.gameObject.SetActive(true);
            // The shared item pool is passed in so the list can take its rows from it.
            regularWorkGroupMembers.SetWorkGroup(selectedWorkGroup, familyTreeItemsPool);
            regularWorkGroupGO.sizeDelta = new Vector2(familyTreeGO.sizeDelta.x, maxStandardContentSize - additiveSize);
            // In list views, the first item stands in for the leader when nothing else matches.
            matchingLeaderFamilyItem = regularWorkGroupMembers.GetFirstItem();
            matchingSelectionFamilyItem = regularWorkGroupMembers.GetMatchingItem(selectedNPC);
            activeNPCItems = regularWorkGroupMembers.NPCTreeItems;
            populationCount = selectedWorkGroup.GetMemberCount();
            
        } 
        else if (contentType == LeftPageContentType.AgentFilter)
        {
            regularWorkGroupGO.gameObject.SetActive(true);

            // Only the Prisoners filter supplies members. Any other filter type passes null, which
            // gives a count of 0.
            List<ActiveNPC> memberFilter = null;

            if (selectAgentFilter.filterType == AgentFilterType.Prisoners)
            {
                memberFilter = CriminalityManager.instance.GetPrisoners();
            }
            
            regularWorkGroupMembers.SetFilteredGroup(memberFilter, selectAgentFilter.noMembersErrorKey, familyTreeItemsPool, WorkGroupMembersContentColoringMode.Prisoner);
            regularWorkGroupGO.sizeDelta = new Vector2(familyTreeGO.sizeDelta.x, maxStandardContentSize - additiveSize);
            matchingLeaderFamilyItem = regularWorkGroupMembers.GetFirstItem();
            matchingSelectionFamilyItem = regularWorkGroupMembers.GetMatchingItem(selectedNPC);
            activeNPCItems = regularWorkGroupMembers.NPCTreeItems;
            populationCount = memberFilter == null ? 0 : memberFilter.Count;
        } 
        else if (contentType == LeftPageContentType.ClergyFeedback)
        {
            // The clergy view shows no member count.
            populationCount = 0;

            clergyFeedbackGO.gameObject.SetActive(true);

            // The novices message appears when either slot, or the NPC in it, is missing.
            if (leader == null || leader.linkedNPC == null || specialist == null || specialist.linkedNPC == null)
            {
                CreateFeedbackItem("UI_clergyAppointment_GetNovices", feedbackItemsContent);
            }

            List<Zone> churchZones = ClergyManager.instance.GetChurchZones();
			List<Zone> chapelZones = ClergyManager.instance.GetChapelZones();

			bool churchHasPulpits = false;
			bool chapelHasPulpits = false;

			// Each zone list is scanned only until the first zone with at least one speaker table.
			foreach (var zone in churchZones)
			{
				if (ClergyManager.instance.GetServiceSpeakerTables(zone).Count > 0)
				{
					churchHasPulpits = true;
					break;
				}
			}
			foreach (var zone in chapelZones)
			{
				if (ClergyManager.instance.GetServiceSpeakerTables(zone).Count > 0)
				{
					chapelHasPulpits = true;
					break;
				}
			}

			// A bishop with no chapel pulpit, or a minister with no church pulpit, each add a
			// message asking for that building.
			if (selectedWorldOrganization.GetBishop() != null && !chapelHasPulpits)
			{
				CreateFeedbackItem("UI_clergyAppointment_Chapel", feedbackItemsContent);
			}
			if (ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister) != null && !churchHasPulpits)
			{
				CreateFeedbackItem("UI_clergyAppointment_Church", feedbackItemsContent);
			}

			if (selectedWorldOrganization.GetBishop() != null)
			{
				float rating = ClergyManager.instance.GetPlayerDonationRating();

				// A rating of 0.1 gives belowThreshold, 0.6 gives othersBetter, and 1.0 or more
				// gives aboveThreshold.
				if (rating < 0.25f)
				{
					CreateFeedbackItem("UI_clergyDonationFeedback_belowThreshold", feedbackItemsContent);
				}
				else if (rating < 1f)
				{
					CreateFeedbackItem("UI_clergyDonationFeedback_othersBetter", feedbackItemsContent);
				}
				else
				{
					CreateFeedbackItem("UI_clergyDonationFeedback_aboveThreshold", feedbackItemsContent);
				}
			}

			clergyFeedbackGO.sizeDelta = new Vector2(familyTreeGO.sizeDelta.x, maxStandardContentSize - additiveSize);
            activeNPCItems = null;
        } 
        else if (contentType == LeftPageContentType.HighCouncil)
        {
            highCouncilContent.gameObject.SetActive(true);

            WorldNPC rulingHouseHead = PlayerManager.instance.GetActiveRulingOrganization().GetHeadOfOrganization();
			// The consort is looked up only when a ruling head exists.
			WorldNPC rulerConsort = rulingHouseHead?.GetPartner();

			highCouncilRuler.gameObject.SetActive(rulingHouseHead != null);
			highCouncilRulerPartner.gameObject.SetActive(rulerConsort != null);

			if (rulingHouseHead != null)
			{
				highCouncilRuler.SetTitle(rulingHouseHead.baseNPC.GetFirstNameWithTitle());
			}
			if (rulerConsort != null)
			{
				highCouncilRulerPartner.SetTitle(rulerConsort.baseNPC.GetFirstNameWithTitle());
			}		

			masterOfCoin.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.MasterOfCoin));
			masterOfLaw.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.MasterOfLaw));
			marshal.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.Marshal));
			masterOfAffairs.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.MasterOfAffairs));
			highCouncilBishop.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.Bishop));
			highCouncilMinister.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.Minister));
			highCouncilExecutioner.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.Executioner));
			highCouncilIntelligenceOfficer.SetTitle(LocalizationManager.GetDisplayName(ImportantPersonType.IntelligenceOfficer));

			highCouncilRuler.SetNPC(rulingHouseHead);
			highCouncilRulerPartner.SetNPC(rulerConsort);
			masterOfCoin.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.MasterOfCoin));
			masterOfLaw.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.MasterOfLaw));
			marshal.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Marshal));
			masterOfAffairs.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.MasterOfAffairs));
			highCouncilBishop.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Bishop));
			highCouncilMinister.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister));
			highCouncilExecutioner.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Executioner));
			highCouncilIntelligenceOfficer.SetNPC(ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.IntelligenceOfficer));

			activeNPCItems = null;

            // A seat is marked unassignable when it is already filled or its supervising post is
            // empty: the Executioner needs a Master of Law, and the Intelligence Officer needs a
            // Master of Affairs.
            highCouncilExecutioner.ToggleUnassignable(ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.Executioner) || (!ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfLaw)));
            highCouncilIntelligenceOfficer.ToggleUnassignable(ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.IntelligenceOfficer) || (!ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfAffairs)));

            // The ruler is the default selection. The selected NPC is matched by reference in seat
            // order, and the first seat that holds it wins.
            matchingLeaderFamilyItem = highCouncilRuler;
			if (selectedNPC != null)
			{
				if (highCouncilRuler.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = highCouncilRuler;
				}
				else if (highCouncilRulerPartner.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = highCouncilRulerPartner;
				}
				else if (masterOfCoin.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = masterOfCoin;
				}
				else if (masterOfLaw.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = masterOfLaw;
				}
				else if (marshal.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = marshal;
				}
				else if (masterOfAffairs.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = masterOfAffairs;
				}
				else if (highCouncilBishop.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = highCouncilBishop;
				}
				else if (highCouncilMinister.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = highCouncilMinister;
				}
				else if (highCouncilExecutioner.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = highCouncilExecutioner;
				}
				else if (highCouncilIntelligenceOfficer.GetNPC() == selectedNPC)
				{
					matchingSelectionFamilyItem = highCouncilIntelligenceOfficer;
				}
			}
		}
		// Only military groups show combat power, and it is computed over all members.
		bool hasCombatStat = selectedWorkGroup != null && selectedWorkGroup.GetWorkGroupCategory() == WorkGroupCategory.Military;
		combatPowerGO.gameObject.SetActive(hasCombatStat);
		if(hasCombatStat)
		{
			regimentCombatPower.text = selectedWorkGroup.GetCombatPowerOfMembers(null).ToString();
		}

		populationGO.gameObject.SetActive(false);
        if (populationContent == PopulationContentType.OrganizationSize)
        {
            populationGO.gameObject.SetActive(true);
            // Organization size counts the organization's members directly rather than using
            // populationCount.
            populationLabel.text = LocalizationManager.GetUIText("OrganizationSizeLabel") + ":";
            populationCounter.text = selectedWorldOrganization.GetMembers().Count.ToString();
        } 
        else if (populationContent == PopulationContentType.FamilySize)
        {
            populationGO.gameObject.SetActive(true);
            populationLabel.text = LocalizationManager.GetUIText("FamilySizeLabel") + ":";
            populationCounter.text = populationCount.ToString();
        }
        else if (populationContent == PopulationContentType.GroupOrFilterSize)
        {
            populationGO.gameObject.SetActive(true);
            populationLabel.text = LocalizationManager.GetUIText("WorkGroupSizeLabel") + ":";
            populationCounter.text = populationCount.ToString();
        } else if (populationContent == PopulationContentType.SettlementSize)
        {
            populationGO.gameObject.SetActive(true);
            int totalPopulation = NPCManager.instance.GetTotalSettlementPopulation();
			populationLabel.text = LocalizationManager.GetUIText("UI_TotalPopulation");
            populationCounter.text = totalPopulation.ToString();
        }

        //Check difference between selectedFamily.leader and selectedNPC.
        if (matchingSelectionFamilyItem != null)
        {

            //Select this item instead.
            selectedTreeItem = matchingSelectionFamilyItem;
        } 
        //else if the family leader isn't the currently selected NPC
        else if((selectedNPC != null && leaderItem.npc == selectedNPC) || (selectedNPC == null && leaderItem.npc != null))
        {
            // The leader slot wins when it holds the selected NPC, or when nothing is selected and
            // a leader exists. With no selection and both slots filled, the leader is chosen over
            // the specialist.
            selectedTreeItem = leaderItem;
        }
        else if ((selectedNPC != null && specialistItem.npc == selectedNPC) || (selectedNPC == null && specialistItem.npc != null))
        {
            selectedTreeItem = specialistItem;
        }
        else if (matchingLeaderFamilyItem != null)
        {
            selectedTreeItem = matchingLeaderFamilyItem;
        }

        if (selectedTreeItem != null)
        {
            // Moving the selection to a different NPC resets the right page's sub type to
            // Personality. Reloading the same NPC keeps the current sub type.
            if (selectedNPC != selectedTreeItem.npc)
            {
                if (selectedSubTypeItem != null)
                {
                    selectedSubTypeItem.HighlightItemOff();
                }
                selectedSubType = UIPopulationBookSubTypeType.Personality;
                selectedSubTypeItem = personalitySubType;
                selectedSubTypeItem.HighlightItemOn();
            } 

            SetSelectedNPC(selectedTreeItem.npc);
        }
        else
        {

            // With nothing to select, the right page is cleared and the sub type becomes
            // Undefined.
            SetSelectedNPC(null);

            if (selectedSubTypeItem != null)
            {
                selectedSubTypeItem.HighlightItemOff();
            }
            selectedSubType = UIPopulationBookSubTypeType.Undefined;
        }
    }

    private FeedbackItem CreateFeedbackItem(string key, Transform parent)
    {
        // Items come from a pool and are parented without keeping their world position, so the
        // parent's layout places them. feedbackItems keeps track of every item created this way.
        FeedbackItem newItem = feedbackItemsPool.GetPooledObject();
        newItem.gameObject.transform.SetParent(parent, false);
        feedbackItems.Add(newItem);
        newItem.SetText(key);
        return newItem;
    }

    private void OnNPCChangedAction(BaseNPC npc)
    {
        // Only changes to the selected NPC refresh the page. Mood and happiness need an active
        // NPC, while reputation is updated either way.
        if(selectedNPC != null && selectedNPC.baseNPC == npc)
        {
            if (selectedNPC.HasActiveNPC())
            {
                SetMoodAndHappiness(npc.activeNPC.GetMood(), npc.activeNPC.GetHappiness());
            }            
            UpdateReputation();
        }        
    }

    private void OnWorkGroupChange(WorkGroup workGroup)
    {
        // High Council changes are ignored here.
        if(workGroup.GetWorkGroupName() == WorkGroupName.HighCouncil)
        {
            return;
        }
        if (workGroup == selectedWorkGroup)
        {
            // The selected NPC is kept only if it is still in the work group recorded for it.
            // Otherwise the group is reloaded with no NPC selected.
            if(selectedNPC != null && selectedNPC.GetAssignedWorkGroup() == selectedNPCAssignedWorkGroup)
            {
                LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter, selectedSubType);
            }
            else
            {
                LoadLeftPageData(selectedWorldOrganization, null, selectedWorkGroup, selectAgentFilter, selectedSubType);
            }
        }
    }

    private void OnWorkGroupRemoved(WorkGroup workGroup)
    {
        if (selectedWorkGroup == workGroup)
        {
            // The organization and NPC stay selected, while the removed group and the filter are
            // cleared.
            LoadLeftPageData(selectedWorldOrganization, selectedNPC, null, null, UIPopulationBookSubTypeType.Undefined);
        }
    }

    private void OnNPCBorn(WorldOrganization worldOrganization)
    {
        if (worldOrganization == selectedWorldOrganization)
        {
            LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter, UIPopulationBookSubTypeType.Undefined);
        }
    }

    private void OnNPCLeftOrReturnedMap(WorldNPC npc)
    {
        if(selectedNPC == npc)
        {
            // Only the right page depends on whether the NPC is on the map.
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }

    private void OnWorldNPCDeathWithoutFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType)
    {
        // The damage type is not needed, so a death without family is handled like any other death
        // or departure.
        OnNPCDiedOrLeftFamily(npc);
    }

    private void OnNPCDiedOrLeftFamily(WorldNPC npc)
    {
        if (selectedNPC == npc)
        {
            // When the selected NPC is gone, the fallbacks run in order: keep the work group if
            // the organization has more than one group, else show the organization if it still has
            // members, else move to another family.
            if (selectedWorldOrganization != null && selectedWorldOrganization != null && selectedWorldOrganization.GetWorkGroups().Count > 1)
            {
                LoadLeftPageData(selectedWorldOrganization, null, selectedWorkGroup, null, UIPopulationBookSubTypeType.Undefined);
            } else if (selectedWorldOrganization != null && selectedWorldOrganization != null && selectedWorldOrganization.GetMembers().Count > 0)
            {
                LoadLeftPageData(selectedWorldOrganization, null, null, null, UIPopulationBookSubTypeType.Undefined);
            } else
            {
                ResetFamilySelection();
            }
        } else
        {
            // Another NPC left. The page is reloaded with its selection kept, unless the
            // organization now has no members.
            if (selectedWorldOrganization != null && selectedWorldOrganization.GetMembers().Count <= 0)
            {
                ResetFamilySelection();
            } else
            {
                LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter, UIPopulationBookSubTypeType.Undefined);
            }
        }
    }

    private void OnNPCMarriedInOrOut(WorldOrganization worldOrganization)
    {
        if (worldOrganization == selectedWorldOrganization)
        {
            // If no NPC is selected, or the selected NPC married out, the head of the family is
            // selected instead.
            if(selectedNPC == null || selectedNPC.GetWorldOrganization() != selectedWorldOrganization)
            {
                LoadLeftPageData(selectedWorldOrganization, selectedWorldOrganization.GetHeadOfOrganization(), null, null, UIPopulationBookSubTypeType.Undefined);
            } else
            {
                // Both branches clear the work group and the filter, because a marriage changes
                // the organization's membership.
                LoadLeftPageData(selectedWorldOrganization, selectedNPC, null, null, UIPopulationBookSubTypeType.Undefined);
            }
        }
    }

    private void OnNPCFamilyControllerChanged(WorldOrganization worldOrganization)
    {
        if (worldOrganization.HasActiveOrganization() && worldOrganization == selectedWorldOrganization)
        {
            // The family list is updated first so that ResetFamilySelection searches the new list.
            familyList.OnNPCFamilyControllerChanged(worldOrganization);
            ResetFamilySelection();
        }
    }

    private void ResetFamilySelection()
    {
        //find another family that has citizens
        //if no family is found, print no citizens found
        //should never normally happen

        bool otherFamilyFound = false;

        List<UIPopulationBookNPCListItem> activeFamilyList = familyList.GetActiveFamilyList();
        // Picks the first listed family with members and selects its head.
        for (int i = 0; i < activeFamilyList.Count; i++)
        {
            if (activeFamilyList[i].worldOrganization.GetMembers().Count > 0)
            {
                LoadLeftPageData(activeFamilyList[i].worldOrganization, activeFamilyList[i].worldOrganization.GetHeadOfOrganization(), null, null, UIPopulationBookSubTypeType.Undefined);
                otherFamilyFound = true;
                break;
            }
        }

        if (!otherFamilyFound)
        {
            //will revert if it's a ruling family error to peasants, etc
            LoadErrorMessageFromSelectedType();

            // The right page is emptied as well, since no NPC remains to show.
            LoadRightPageData(selectedSubType, null);
        }
    }

    private void LoadErrorMessageFromSelectedType()
    {
        if(selectedWorldOrganization.IsRulingOrganization())
        {
            LoadFamilyErrorMessage(FamilyBookPageType.Demesne);
        } else if (selectedWorldOrganization.IsClergyOrganization())
        {
            LoadFamilyErrorMessage(FamilyBookPageType.Clergy);
        } 
        else if (selectedWorldOrganization.IsArtisanFamilyBusiness())
        {
            // An artisan family business uses the Noble page's error message.
            LoadFamilyErrorMessage(FamilyBookPageType.Noble);
        }
        else
        {
            LoadFamilyErrorMessage(FamilyBookPageType.Peasant);
        }
    }

    private void OnFamilyRelationshipChanged(WorldOrganization worldOrganization)
    {
        if (worldOrganization.HasActiveOrganization() && worldOrganization == selectedWorldOrganization)
        {
            UpdateReputation();
        }
    }

    private void OnWorldOrganizationRemoved(WorldOrganization worldOrganization)
    {
        if (worldOrganization == selectedWorldOrganization)
        {
            //find another family that has citizens
            //if no family is found, print no citizens found
            //should never normally happen
            bool otherFamilyFound = false;

            // Uses the same search as ResetFamilySelection: the first listed family with members,
            // with its head selected.
            List<UIPopulationBookNPCListItem> activeFamilyList = familyList.GetActiveFamilyList();
            for (int i = 0; i < activeFamilyList.Count; i++)
            {
                if(activeFamilyList[i].worldOrganization.GetMembers().Count > 0)
                {
                    LoadLeftPageData(activeFamilyList[i].worldOrganization, activeFamilyList[i].worldOrganization.GetHeadOfOrganization(), null, null, UIPopulationBookSubTypeType.Undefined);
                    otherFamilyFound = true;
                    break;
                }
            }

            if(!otherFamilyFound)
            {
                //will revert if it's a ruling family error to peasants, etc
                LoadErrorMessageFromSelectedType();                
                
                LoadRightPageData(selectedSubType, null);
            }
        }
    }

    private void OnWorldOrganizationAdded(WorldOrganization worldOrganization)
    {
        // Only player-controlled or noble organizations trigger a reload, which keeps the current
        // selection.
        if(worldOrganization.IsControlledByPlayer() || worldOrganization.IsNobleFamily())
        {
            LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter, selectedSubType);
        }
    }

    private void OnLateMorningStartTick(uint day, uint days)
    {
        // Refreshes the whole left page once per late-morning tick. The day arguments are not
        // used.
        LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter, selectedSubType);
    }
    
    private void OnPlayerInventoryChanged()
    {
        // Only the quests page depends on the player's inventory.
        if(selectedSubType == UIPopulationBookSubTypeType.Quests)
        {
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes from the Next input action, and does nothing when PlayerManager.instance is
        // null.
        if (PlayerManager.instance != null)
        {
            PlayerManager.instance.GetMainInputActions().UI.Next.performed -= OnNextActionPerformed;
        }
    }
}
