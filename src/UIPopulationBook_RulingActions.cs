/*
 * Carries out the population book's ruling actions on the selected NPC, work group or
 * organization. Most actions open a confirmation dialogue, and its confirm callback applies the
 * change through a game manager and then refreshes the family list or the left or right page.
 * Several confirm delegates read the selection fields of the partial class only when they are
 * invoked, so the selection at confirm time is what gets acted on. The cancel callbacks here
 * change only tutorial glow state: they switch off the glow on the action that opened the dialogue
 * when the tutorial had already moved on to a later step. The file also builds the family tree
 * rows generation by generation and then links each tree item to its relatives in the tree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using System;
using System.Linq;
using TMPro;

public partial class UIPopulationBook : MonoBehaviour, IUIDialogue
{
    #region Missing Persons Actions
    /// <summary>
    /// Cancel callback for the enlist confirmation. The glow on the enlist ruling action is
    /// switched off only while the enlist tutorial is running and has already reached the
    /// dialogue's OK button.
    /// </summary>
    private void OnCancelForceToMilitary()
    {
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.EnlistMilitary))
        {
            if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RulingActionEnlistMilitary, GlowSequenceID.EnlistMilitary, false);
            }
        }
    }

    #endregion

    #region Military Actions
    private void OnPromoteToGeneral()
    {
        // The confirm callback receives the work group chosen in the dialogue, and that group
        // becomes the new general's group.
        UIPromoteImportantPersonDialogue promoteGeneralDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.PromoteGeneral) as UIPromoteImportantPersonDialogue;
        promoteGeneralDialogue.Init(OnConfirmPromoteToGeneral, OnCancelPromoteToGeneral, selectedNPC, ImportantPersonType.General);
        promoteGeneralDialogue.Open();
    }

    private void OnConfirmPromoteToGeneral(WorkGroup workGroup)
    {
        if (selectedNPC != null)
        {
            // The local keeps the promoted NPC for the removal and reload below, whatever those
            // calls do to the selection fields.
            WorldNPC npc = selectedNPC;
            MilitaryManager.instance.PromoteToGeneral(npc, workGroup);

            // The promoted NPC is taken out of the shown family. The left page is then reloaded
            // with the organization and work group the NPC reports after the promotion.
            familyList.OnNPCRemoved(npc);
            OnNPCDiedOrLeftFamily(npc);
            LoadLeftPageData(npc.GetWorldOrganization(), npc, npc.GetAssignedWorkGroup());
        }
    }

    private void OnCancelPromoteToGeneral()
    {
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.PromoteGeneral))
        {
            // Cancelling at any of the three later steps of the general tutorial (regiment
            // dropdown, dropdown item, confirm) turns off the glow on the promote-general action.
            if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.SelectGeneralRegimentDropdown) || TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.SelectGeneralRegimentDropdownItem) || TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmPromoteGeneral))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RulingActionPromoteGeneral, GlowSequenceID.PromoteGeneral, false);
            }
        }
    }
    #endregion

    #region Important Person Actions

    /// <summary>
    /// The description is a localization key. The title is the promote text followed by the
    /// localized name of the type, and the confirm delegate captures that type for the confirm
    /// callback.
    /// </summary>
    private void OnPromoteToPosition(string description, ImportantPersonType type)
    {
        UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
        dialog.InitWithText(LocalizationManager.GetUIText("UI_PromoteToPositionMain") + " " + LocalizationManager.GetDisplayName(type), LocalizationManager.GetUIText(description), LocalizationManager.GetUIText("UI_PromoteSmallNote"), delegate { OnConfirmPromotionToPosition(type); }, OnCancelPromotionToPosition);
        dialog.Open();
    }

    private void OnCancelPromotionToPosition()
    { 
        // The two tutorial sequences are checked in order and only the first match has its glow
        // switched off. Both need the OK button glow to be active.
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.MakeImportantPerson) && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RulingActionMakeImportantPerson, GlowSequenceID.MakeImportantPerson, false);
        }
        else if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.MakeImportantPersonClergy) && TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
        {
            TutorialSequenceManager.instance.SetGlowElement(GlowElementID.RulingActionMakeImportantPerson, GlowSequenceID.MakeImportantPersonClergy, false);
        }
    }

    /// <summary>
    /// Works out the target work group for the new role, checks eligibility, assigns the role, and
    /// then refreshes the view depending on whether the NPC's group changed.
    /// </summary>
    private void OnConfirmPromotionToPosition(ImportantPersonType type)
    {
        if(selectedNPC != null)
        {
            // A General who is made Marshal first has the General role cleared by assigning
            // Undefined. This happens before the eligibility check below.
            if(type == ImportantPersonType.Marshal && selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.General)
            {
                ImportantPersonManager.instance.AssignImportantPerson(selectedNPC, ImportantPersonType.Undefined);
            }

            WorkGroup currentWorkGroup = selectedNPC.GetAssignedWorkGroup();
            bool assignedWorkGroupWasChanged = false;

            // Bishop and Minister go to the first Ministry group of the clergy family. Marshal,
            // IntelligenceOfficer and Executioner go to the first HighCouncil group of the
            // player's ruling organization. Every other type keeps the NPC's current group.
            if(type == ImportantPersonType.Bishop || type == ImportantPersonType.Minister)
            {
                currentWorkGroup = ClergyManager.instance.GetWorldClergyFamily().GetWorkGroups()[WorkGroupName.Ministry][0];
            }

            if (type == ImportantPersonType.Marshal || type == ImportantPersonType.IntelligenceOfficer || type == ImportantPersonType.Executioner)
            {
                currentWorkGroup = PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.HighCouncil][0];
            }

            // Reference comparison. For example, a Minister already in that Ministry group leaves
            // the flag false.
            if (currentWorkGroup != selectedNPC.GetAssignedWorkGroup())
            {
                assignedWorkGroupWasChanged = true;
            }

            // When the check fails, nothing else runs and the view is not refreshed.
            if (ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, type, currentWorkGroup))
            {
                ImportantPersonManager.instance.AssignImportantPerson(selectedNPC, type, currentWorkGroup, true);
                // An NPC moved to another group no longer belongs in the shown list, so it is
                // removed. Otherwise the left page is redrawn with the same selection and filter.
                if (assignedWorkGroupWasChanged)
                {
                    familyList.OnNPCRemoved(selectedNPC);
                    OnNPCDiedOrLeftFamily(selectedNPC);
                }
                else
                {
                    LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter);
                }

                // In the make-important-person tutorial, only the Executioner promotion reports
                // the OK button as activated, which lets the tutorial move on.
                if(type == ImportantPersonType.Executioner && TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.MakeImportantPerson))
                {
                    if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
                    {
                        TutorialSequenceManager.instance.OnGlowElementActivated(GlowElementID.ConfirmMessageOKButton);
                    }
                }
            }
        }
    }

    #endregion

    #region Occupational Actions
    private void OnSendBackToFamilyPressed()
    {
        UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
        // No cancel callback is given. The delegate reads selectedNPC when the player confirms,
        // not when the dialogue opens.
        dialog.InitWithID("UIFamilyDetail_OrderSendBackToFamilyLabel1", "UIFamilyDetail_OrderSendBackToFamilyLabel2", null, delegate { OnConfirmSendBackToFamily(selectedNPC); });
        dialog.Open();
    }

    private void OnConfirmSendBackToFamily(WorldNPC npc)
    {
        // The action requires an active NPC, in a player-controlled or player-owned organization,
        // who is military or a servant. Anything else returns silently.
        if (npc.HasActiveNPC() && npc.GetActiveOrganization().IsControlledOrOwnedByPlayer())
        {
            if(npc.baseNPC.IsMilitary() || npc.baseNPC.IsServant())
            {
                // The destination is the army donation organization of selectedNPC's active NPC,
                // and it must exist and be under player control.
                if (selectedNPC.activeNPC.GetArmyDonationOrganization() != null && selectedNPC.activeNPC.GetArmyDonationOrganization().IsControlledOrOwnedByPlayer())
                {
                    // The NPC joins that organization as an initiated worker and is then removed
                    // from the shown family.
                    NPCManager.instance.JoinOrganizationAndLeaveBelongings(npc.activeNPC, selectedNPC.activeNPC.GetArmyDonationOrganization(), WorkGroupCategory.Worker, WorkGroupHierarchyType.Initiated, false);
                    familyList.OnNPCRemoved(npc);
                    OnNPCDiedOrLeftFamily(npc);
                }
            }
        }
    }

    #endregion

    #region Criminal & Prisoner

    private void OnRemoveImportantRole()
    {
        UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
        // The dialogue is opened only when the instantiated object is a UIConfirmMessageDialogue,
        // which is the only case where the as-cast returns non-null.
        if (dialog != null)
        {
            dialog.InitWithID("UIFamilyDetail_RemoveImportantPosition", "UIFamilyDetail_RemoveImportantPositionMessage", null, OnRemoveImportantPositionConfirmed);
            dialog.Open();
        }
    }

    private void OnRemoveImportantPositionConfirmed()
    {
        if (selectedNPC != null)
        {
            // The group is recorded before the role is cleared so that a move to another group can
            // be detected afterwards.
            WorkGroup currentGroup = selectedNPC.GetAssignedWorkGroup();
            // NPCs without an important role are left untouched.
            if (selectedNPC.baseNPC.GetImportantPersonType() != ImportantPersonType.Undefined)
            {
                // Clearing the role passes no target group.
                ImportantPersonManager.instance.AssignImportantPerson(selectedNPC, ImportantPersonType.Undefined, null, true);

                // The selection is checked again after the assignment. If it is now null, the else
                // branch reloads the left page with that null selection.
                if (selectedNPC != null)
                {
                    WorkGroup newGroup = selectedNPC.GetAssignedWorkGroup();
                    // A changed group means the NPC has left the shown list, so it is removed the
                    // same way as a death or departure.
                    if (currentGroup != newGroup)
                    {
                        familyList.OnNPCRemoved(selectedNPC);
                        OnNPCDiedOrLeftFamily(selectedNPC);
                    }
                    else
                    {
                        // The NPC stays selected only if its group is the one the page shows. For
                        // example, viewing group G with the NPC still in G keeps it selected,
                        // while any other group passes null.
                        LoadLeftPageData(selectedWorldOrganization, newGroup != selectedWorkGroup ? null : selectedNPC, selectedWorkGroup, selectAgentFilter);
                    }
                }
                else
                {
                    LoadLeftPageData(selectedWorldOrganization, selectedNPC, selectedWorkGroup, selectAgentFilter);
                }
            }
        }
    }
    #endregion

    #region Assassination

    private void Assassinate()
    {
        UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
        // The note shows the assassination threat level as a whole percentage. For example, 0.237
        // × 100 = 23.7, which rounds to 24 and is shown as "24%". There is no cancel callback.
        dialog.InitWithText(LocalizationManager.GetUIText("UI_FamilyBook_AssassinateMessageTitle"), LocalizationManager.GetUIText("UI_FamilyBook_AssassinateDescription"), LocalizationManager.GetUIText("UI_FamilyBook_AssassinateNote") + " " + Mathf.RoundToInt(MilitaryManager.instance.GetAssasinationThreatLevel() * 100f).ToString() + "%", delegate{ OnConfirmAssassination(selectedNPC); }, null);
        dialog.Open();
    }

    private void OnConfirmAssassination(WorldNPC npc)
    {
        if (npc != null)
        {
            // After marking, the assassinate button is hidden and the cancel button shown until
            // RemoveAssassination runs.
            MilitaryManager.instance.MarkForAssassination(npc.activeNPC);
            assassinateButton.gameObject.SetActive(false);
            cancelAssassinationButton.gameObject.SetActive(true);
        }
    }

    private void RemoveAssassination()
    {
        if (selectedNPC != null)
        {
            // No NPC is passed in. Afterwards the assassinate button comes back only if the
            // selected NPC can be marked again.
            MilitaryManager.instance.RemoveMarkedForAssassination();

            assassinateButton.gameObject.SetActive(MilitaryManager.instance.CanBeMarkedForAssassination(selectedNPC.activeNPC));
            cancelAssassinationButton.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Criminal
    private void SendToPrison()
    {
        UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
        // The delegate reads selectedNPC at confirm time.
        dialog.InitWithID("UIFamilyDetail_OrderPrisonSentence1", "UIFamilyDetail_OrderPrisonSentence2", null, delegate { OnConfirmSendToPrison(selectedNPC); });
        dialog.Open();
    }

    private void OnConfirmSendToPrison(WorldNPC npc)
    {
        if (npc != null)
        {
            // The NPC is marked for arrest with a null second argument, and the right page is
            // reloaded to show the new state.
            CriminalityManager.instance.MarkNPCForArresting(npc.activeNPC, null);
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }
    #endregion

    #region Family & Group
    private void OnSendToWar()
    {
        UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
        // The confirm delegate reads selectedWorkGroup at confirm time, and the cancel handler
        // only adjusts the tutorial glow.
        dialog.InitWithID("UIFamilyDetail_OrderSendToWar1", "UIFamilyDetail_OrderSendToWar2", null, delegate { OnConfirmSendToWar(selectedWorkGroup); }, OnCancelSendToWar);
        dialog.Open();
    }

    private void OnConfirmSendToWar(WorkGroup workGroup)
    {
       
        // A group that is not ready is left alone and no buttons change.
        if (workGroup.IsReadyToSendToWar())
        {
            // The group moves to PreparingToLeave. Its interact positions come from the zones
            // owned by the selected NPC's organization.
            workGroup.SetStateWithInteractPosition(selectedNPCWorldOrganization.activeOrganization.GetOwnedZones(false), WorkGroup.WorkGroupState.PreparingToLeave, true);
            sendToWarButton.gameObject.SetActive(false);
            isInWarIndicator.gameObject.SetActive(true);

            // Only the first list item bound to this group has its war highlight refreshed.
            foreach (UIPopulationBookNPCListItem workGroupItem in familyList.GetActiveFamilyList())
            {
                if (workGroupItem.activeWorkGroup == workGroup)
                {
                    workGroupItem.UpdateWarHighlight();
                    break;
                }
            }
        }
    }

    private void OnCancelSendToWar()
    {
        // The send-to-war button glow is switched off only if the tutorial had reached the confirm
        // OK button.
        if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.SendRegimentToWar))
        {
            if (TutorialSequenceManager.instance.IsGlowElementActive(GlowElementID.ConfirmMessageOKButton))
            {
                TutorialSequenceManager.instance.SetGlowElement(GlowElementID.SendRegimentToWarButton, GlowSequenceID.SendRegimentToWar, false);
            }
        }
    }

    private NPCTreeItem GetTopTreeItem()
    {
        // Returns the first tree item in creation order, or null if the tree is empty.
        if(NPCTreeItems.Count > 0)
        {
            return NPCTreeItems[0];
        }
        return null;
    }

    /// <summary>
    /// Finds the tree item whose npc is this exact reference by a linear scan. Null input or no
    /// match gives null.
    /// </summary>
    private NPCTreeItem GetMatchingTreeItem(WorldNPC npcToMatch)
    {
        if(npcToMatch == null)
        {
            return null;
        }

        foreach (NPCTreeItem treeItem in NPCTreeItems)
        {
            if(treeItem.npc == npcToMatch)
            {
                return treeItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Lays the family out row by row. Roots go in the first row, each row's children go in the
    /// next row, and partners are placed next to each other. Afterwards every tree item is linked
    /// to its relatives that are also in the tree.
    /// </summary>
    private void RGenerateFamilyTree(List<WorldNPC> familyMembers)
    {
        // topList gathers the next row. handledNPCs keeps each NPC to a single tree item.
        // allBaseNPCs limits parents, partners and children to members of this family.
        List<WorldNPC> topList = new List<WorldNPC>();
        List<WorldNPC> currentList = new List<WorldNPC>();
        HashSet<WorldNPC> handledNPCs = new HashSet<WorldNPC>();
        HashSet<BaseNPC> allBaseNPCs = new HashSet<BaseNPC>();

        foreach (WorldNPC npc in familyMembers)
        {
            allBaseNPCs.Add(npc.baseNPC);
        }

        #region Find Roots
        // A member is a root when none of its parents are in the family and, if its partner is in
        // the family, none of the partner's parents are either. For example, with A and B married,
        // C their child, and D married to C from outside, only A and B are roots, and D ends up
        // beside C in the second row.
        foreach (WorldNPC npc in familyMembers)
        {
            BaseNPC parentDad = npc.baseNPC.dad;
            BaseNPC parentMom = npc.baseNPC.mom;
            if (parentDad != null && allBaseNPCs.Contains(parentDad))
                continue;

            if (parentMom != null && allBaseNPCs.Contains(parentMom))
                continue;

            WorldNPC spouse = npc.GetPartner();
            BaseNPC spouseDad = spouse != null ? spouse.baseNPC.dad : null;
            BaseNPC spouseMom = spouse != null ? spouse.baseNPC.mom : null;
            if (spouse != null && allBaseNPCs.Contains(spouse.baseNPC))
            {
                if ((spouseDad != null && allBaseNPCs.Contains(spouseDad)) || (spouseMom != null && allBaseNPCs.Contains(spouseMom)))
                    continue;
            }

            topList.Add(npc);
            handledNPCs.Add(npc);
        }
        #endregion

        Dictionary<WorldNPC, NPCTreeItem> npcToTreeItem = new Dictionary<WorldNPC, NPCTreeItem>();

        // index is the row being filled. NPCTreeRows[index] is the row just added only when
        // NPCTreeRows was empty on entry.
        int index = -1;
        while (topList.Count > 0)
        {
            // The collected row becomes current and a fresh list starts gathering the next
            // generation.
            index++;
            currentList = topList;
            topList = new List<WorldNPC>();

            // Each generation gets one pooled row object, placed under the tree content.
            GameObject parent = familyTreeRowsPool.GetPooledObject();
            parent.transform.SetParent(familytreeContent, false);
            NPCTreeRows.Add(parent);
            parent.SetActive(true);

            while (currentList.Count != 0)
            {
                WorldNPC currentNPC = currentList[0];
                currentList.RemoveAt(0);
                NPCTreeItem currentTreeItem = CreateNPCTreeItem(currentNPC, NPCTreeRows[index].transform, NPCTreeItems, false);
                npcToTreeItem.Add(currentNPC, currentTreeItem);

                //add couples so they appear together
                WorldNPC spouse = currentNPC.GetPartner();
                // An unplaced partner who belongs to the family is put at the front, so it is
                // created right after this NPC in the same row.
                if (spouse != null && allBaseNPCs.Contains(spouse.baseNPC) && !handledNPCs.Contains(spouse))
                {
                    currentList.Insert(0, spouse);
                    handledNPCs.Add(spouse);
                }

                // Children in the family who are not placed yet go to the next row. A child is
                // marked handled through the first parent processed, so the second parent does not
                // add it again.
                foreach (BaseNPC childBase in currentNPC.baseNPC.children)
                {
                    WorldNPC childWorldNPC = childBase?.worldNPC;
                    if (childWorldNPC == null || !allBaseNPCs.Contains(childWorldNPC.baseNPC) || handledNPCs.Contains(childWorldNPC))
                        continue;

                    topList.Add(childWorldNPC);
                    handledNPCs.Add(childWorldNPC);
                }
            }
        }


        // The second pass links items only after all of them exist. Parents, children and siblings
        // that are in the tree become relatives, and a partner in the tree becomes the partner
        // link. NPCs outside the tree are skipped.
        foreach (var pair in npcToTreeItem)
        {
            BaseNPC motherBase = pair.Key.baseNPC.mom;
            BaseNPC fatherBase = pair.Key.baseNPC.dad;

            WorldNPC mother = motherBase?.worldNPC;
            WorldNPC father = fatherBase?.worldNPC;

            if (mother != null && npcToTreeItem.TryGetValue(mother, out var motherTreeItem))
                pair.Value.relatives.Add(motherTreeItem);
            if (father != null && npcToTreeItem.TryGetValue(father, out var fatherTreeItem))
                pair.Value.relatives.Add(fatherTreeItem);

            WorldNPC spouse = pair.Key.GetPartner();
            if (spouse != null && npcToTreeItem.TryGetValue(spouse, out var spouseTreeItem))
                pair.Value.partner = spouseTreeItem;

            foreach (BaseNPC childBase in pair.Key.baseNPC.children)
            {
                WorldNPC child = childBase?.worldNPC;
                if (child != null && npcToTreeItem.TryGetValue(child, out var childItem))
                    pair.Value.relatives.Add(childItem);
            }

            foreach (BaseNPC siblingBase in pair.Key.baseNPC.siblings)
            {
                WorldNPC sibling = siblingBase?.worldNPC;
                if (sibling != null && npcToTreeItem.TryGetValue(sibling, out var siblingItem))
                    pair.Value.relatives.Add(siblingItem);
            }
        }
    }

    /// <summary>
    /// Makes the name field editable and focused, and swaps the edit button for the confirm button.
    /// </summary>
    public void ChangeFamilyName()
    {
        familyName.interactable = true;
        familyName.Select();
        changeFamilyNameButton.gameObject.SetActive(false);
        changeFamilyNameConfirm.gameObject.SetActive(true);
    }

    public void ConfirmFamilyNameChange()
    {
        familyName.interactable = false;
        // With more than one work group, the typed name becomes the custom name of the selected
        // work group. Otherwise it renames the organization itself.
        if (selectedWorldOrganization.GetWorkGroups().Count > 1)
        {
            selectedWorkGroup.SetCustomName(familyName.text);
        }
        else
        {
            selectedWorldOrganization.baseOrganization.SetOrganizationName(familyName.text);
        }

        changeFamilyNameButton.gameObject.SetActive(true);
        changeFamilyNameConfirm.gameObject.SetActive(false);
        // The highlighted list item is refreshed so it shows the new name.
        familyList.UpdateHighlightedItem();
    }

    private void OpenMarketPresenceUI()
    {
        if (selectedWorldOrganization != null)
        {
            UIAccountingReport accountingReportDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport) as UIAccountingReport;
            // Opens the accounting report on the Trading tab for the selected organization.
            accountingReportDialogue.Init(AccountingReportTabName.Trading, selectedWorldOrganization.activeOrganization, null);
            accountingReportDialogue.Open();
        }
    }

    public void ScheduleExecution()
    {
        if (selectedNPC != null)
        {
            // After scheduling, the available ruling actions are validated again, the tree item is
            // recolored, and the right page is reloaded so it reflects the new state.
            CriminalityManager.instance.ScheduleForExecution(selectedNPC.activeNPC);
            ValidateRulingActions();
            selectedTreeItem.UpdateColoring();
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }

    public void UnscheduleExecution()
    {
        if (selectedNPC != null)
        {
            // Same refresh order as ScheduleExecution, after the schedule has been removed.
            CriminalityManager.instance.RemoveScheduleForExecution(selectedNPC.activeNPC);
            ValidateRulingActions();
            selectedTreeItem.UpdateColoring();
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }

    public void UpdateSentenceLength()
    {
        if (selectedNPC != null)
        {
            int days;
            // For example, "12" sets the remaining jail time to 12 days. Text that does not parse,
            // such as "abc" or an empty field, puts focus back on the field and changes nothing.
            bool success = int.TryParse(remianingDays.text, out days);
            if (!success)
            {
                remianingDays.Select();
                return;
            }

            selectedNPC.activeNPC.UpdateJailTime(days);
            ValidateRulingActions();
            selectedTreeItem.UpdateColoring();
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }

    public void ReleasePrisonerNow()
    {
        if(selectedNPC != null)
        {
            // Setting the remaining jail time to zero is how this action releases the prisoner.
            // The refresh steps are the same as for a changed sentence.
            selectedNPC.activeNPC.UpdateJailTime(0);
            ValidateRulingActions();
            selectedTreeItem.UpdateColoring();
            LoadRightPageData(selectedSubType, selectedNPC);
        }
    }
    #endregion

    #region Miscellaneous
    private void OpenFamilyInventoryUI()
    {
        if (selectedWorldOrganization != null)
        {
            UIInventoryDetail inventoryDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.InventoryDetail) as UIInventoryDetail;
            // Opens the inventory of the selected organization's active organization.
            inventoryDialogue.Init(selectedWorldOrganization.activeOrganization);
            inventoryDialogue.Open();
        }
    }

    private void OpenRelationshipsDialogue()
    {
        if (selectedNPC != null)
        {
            UIRelationshipDetail relationshipDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.RelationshipDetail) as UIRelationshipDetail;
            // The relationship view is built from the selected NPC's base NPC.
            relationshipDialogue.Init(selectedNPC.baseNPC);
            relationshipDialogue.Open();
        }
    }

    private void OpenAccountingReportUI()
    {
        if (selectedWorldOrganization != null)
        {
            UIAccountingReport accountingReportDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AccountingReport) as UIAccountingReport;
            // Opens the same report as the market presence action, but on the Finances tab.
            accountingReportDialogue.Init(AccountingReportTabName.Finances, selectedWorldOrganization.activeOrganization, null);
            accountingReportDialogue.Open();
        }
    }

    private void OnExpelFamilyPressed()
    {
        // Organizations with no members never get the dialogue. The delegate reads
        // selectedWorldOrganization at confirm time.
        if (selectedWorldOrganization != null && selectedWorldOrganization.GetMembers().Count != 0)
        {
            UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
            dialog.InitWithID("UIFamilyDetail_OrderExpelFamilyLabel1", "UIFamilyDetail_OrderExpelFamilyLabel2", null, delegate { OnConfirmExpelFamily(selectedWorldOrganization.activeOrganization); });
            dialog.Open();
        }
    }

    private void OnConfirmExpelFamily(ActiveOrganization expelledActiveOrganization)
    {
        // The member count is checked again because membership may have changed while the dialogue
        // was open.
        if (expelledActiveOrganization != null && expelledActiveOrganization.worldOrganization.GetMembers().Count != 0)
        {
            NPCManager.instance.ExpelFamily(expelledActiveOrganization, true);
        }
    }

    private void OnDisbandGroupPressed()
    {
        // While prioritized equipment is marked as modified, a warning is shown first. Confirming
        // it clears the flag and runs this method again, which then takes the removal branch.
        if (prioritizedEquipmentWasModified)
        {
            UIConfirmMessageDialogue dialog = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue) as UIConfirmMessageDialogue;
            dialog.InitWithID("UIFamilyDetail_EquipmentIsModifiedError1", "UIFamilyDetail_EquipmentIsModifiedError2", null, delegate { EquipmentModifiedErrorConfirmedDisbandGroup(); });
            dialog.Open();
        }
        else
        {
            if (selectedWorkGroup != null)
            {
                // The group is removed from whichever organization is selected at that moment.
                // Nothing happens if no work group is selected.
                selectedWorldOrganization.RemoveWorkGroup(selectedWorkGroup);
            }
        }
    }

    public void EquipmentModifiedErrorConfirmedDisbandGroup()
    {
        // The flag must be cleared before the call below. Otherwise OnDisbandGroupPressed would
        // open the warning again instead of removing the group.
        SetPrioritizedEquipmentModifiedFlag(false);
        OnDisbandGroupPressed();
    }
    #endregion
}
