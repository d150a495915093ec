/*
 * Fills the right page of the population book for one NPC, or shows an error when no NPC is given.
 * LoadRightPageData stops early while preferred-equipment edits are unsaved, then sets the page's
 * selected NPC and its organization and work group. It decides which subsection tabs are visible,
 * falls back to Personality when the requested tab is unavailable, moves the highlight, and runs
 * the loader for that tab. LoadPersonalityData builds the personality view from pooled items,
 * equipment slots and tutorial glow state. ValidateRulingAction returns an (interactable,
 * available) pair for one NPC and one action; the glow logic calls it for the selected NPC and for
 * each NPC list item. The methods share the page fields selectedNPC, selectedSubType,
 * selectedSubTypeItem, selectedWorkGroup, selectedWorldOrganization and
 * prioritizedEquipmentWasModified.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public partial class UIPopulationBook : MonoBehaviour, IUIDialogue
{
	#region Right Side
	/// <summary>
	/// Passing a null npcToDisplay is allowed: the NPC-only sections are skipped, most tabs are
	/// hidden, and the personality loader shows the "no person" error.
	/// </summary>
	public void LoadRightPageData(UIPopulationBookSubTypeType subTypeToSelect, WorldNPC npcToDisplay = null)
	{
		/// If equipment preferences have been modified, open the "Team change" dialogue notifying this is the case
		if (prioritizedEquipmentWasModified)
		{
			// The callback repeats this same call with the same arguments, so the requested tab
			// and NPC can load once the dialogue has dealt with the modified equipment; returning
			// here leaves the page unchanged in the meantime.
			TriggerEquipmentErrorModified(() => LoadRightPageData(subTypeToSelect, npcToDisplay));
			return;
		}
		ClearNPCData();
		// This is computed before SetSelectedNPC replaces selectedNPC, so it compares the old
		// selection with the new request. It is true when either the tab or the NPC changes, and
		// the Equipment reload check further down depends on it.
		bool differentSub = selectedSubType != subTypeToSelect || selectedNPC != npcToDisplay;

		/// Assign the shortcut variable of the selected npc, its assigned organization and workgroup
		SetSelectedNPC(npcToDisplay);
		// The null-conditional operators leave both shortcut fields null when no NPC is selected;
		// later checks such as isFamilyBusinessOwner rely on that null.
		selectedNPCWorldOrganization = selectedNPC?.GetWorldOrganization();
		selectedNPCAssignedWorkGroup = selectedNPC?.GetAssignedWorkGroup();


		rightPageStandardContent.SetActive(true);

		/// Assign the values that aren't subsection based
		if (selectedNPC != null)
		{
			// OnNPCChangedAction is added as a listener on each load that has an NPC, so changes
			// to the displayed NPC reach this page.
			selectedNPC.baseNPC.NPCChangedEvent.AddListener(OnNPCChangedAction);
			npcPreview.SetNPC(selectedNPC.baseNPC);

			// SetTextWithoutNotify writes the name into the field without raising its change
			// callbacks, so loading the page does not act like a rename.
			villagerName.SetTextWithoutNotify(npcToDisplay.baseNPC.firstName);
			// Only Female and Male set the text; any other gender value leaves genderText showing
			// whatever it held before.
			if (selectedNPC.baseNPC.gender == Gender.Female)
			{
				genderText.text = LocalizationManager.GetUIText("UI_Gender_Female");
			}
			else if (selectedNPC.baseNPC.gender == Gender.Male)
			{
				genderText.text = LocalizationManager.GetUIText("UI_Gender_Male");
			}

			// The delivery icon and its tooltip both follow holdingDelivery; when the NPC holds no
			// delivery, the icon is hidden and the tooltip gets null.
			villagerHoldsDelivery.gameObject.SetActive(selectedNPC.holdingDelivery != null);
			villagerHoldsDeliveryTooltip.delivery = selectedNPC.holdingDelivery;

			// The prisoner icon needs an active NPC, because IsInJail is called on activeNPC.
			villagerIsPrisoner.gameObject.SetActive(selectedNPC.HasActiveNPC() && selectedNPC.activeNPC.IsInJail());
			// Since && binds tighter than ||, the icon shows when the NPC has an active NPC and
			// either the NPC is pregnant or adopting, or its partner exists, has an active NPC,
			// and that partner is adopting.
			villagerAwaitsBaby.gameObject.SetActive(selectedNPC.HasActiveNPC() && (selectedNPC.IsPregnantOrAdopting() || selectedNPC.activeNPC.worldNPC.GetPartner() != null && selectedNPC.activeNPC.worldNPC.GetPartner().activeNPC != null && selectedNPC.activeNPC.worldNPC.GetPartner().activeNPC.isAdopting));
		}

		/// Validate if the subtypes are visible/valid
		bool subTypesAllowed = selectedNPC != null;
		bool isFamilyBusinessOwner = selectedNPCWorldOrganization != null && selectedNPCWorldOrganization.IsFamilyBusiness();
		// There are two routes to the Equipment tab. The NPC may be able to override its preferred
		// equipment. Or the page's selected work group is a Military group other than Recruits,
		// which does not depend on the NPC.
		bool canModifyNPCPreferences = (selectedNPC != null && selectedNPC.CanOverridePreferredEquipments()) || (selectedWorkGroup != null && selectedWorkGroup.GetWorkGroupCategory() == WorkGroupCategory.Military && selectedWorkGroup.GetWorkGroupName() != WorkGroupName.Recruits);
		// The prisoner, bishop and master-of-affairs flags all need an active NPC, even though the
		// last two only read baseNPC.
		bool isPrisoner = selectedNPC != null && selectedNPC.activeNPC != null && selectedNPC.activeNPC.IsInJail();
		bool isBishop = selectedNPC != null && selectedNPC.activeNPC != null && selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Bishop;
		bool isMasterOfAffairs = selectedNPC != null && selectedNPC.activeNPC != null && selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.MasterOfAffairs;
		// The noble check reads the page's selectedWorldOrganization, not the NPC's own
		// organization held in selectedNPCWorldOrganization.
		bool isNobleFamily = selectedNPC != null && selectedWorldOrganization.IsNobleFamily();

		if (isNobleFamily)
		{
			// The quest counter only changes for noble families; otherwise it keeps its previous
			// text, and the Quests tab is hidden.
			questCounter.text = selectedWorldOrganization.availableQuests.Count.ToString();
		}

		/// Assign the subsection sets active 
		personalitySubType.gameObject.SetActive(!newSocialGroupMode);
		// Each tab's visibility comes from the flags above, so a tab hidden here is also rejected
		// by the fallback below.
		familyTreeSubType.gameObject.SetActive(subTypesAllowed);
		intelligenceReportSubType.gameObject.SetActive(isFamilyBusinessOwner);
		equipmentPreferenceSubType.gameObject.SetActive(canModifyNPCPreferences);
		sentencingSubType.gameObject.SetActive(isPrisoner);
		propagandaSubType.gameObject.SetActive(isBishop);
		publicCelebrationsSubType.gameObject.SetActive(isMasterOfAffairs);
		questsSubType.gameObject.SetActive(isNobleFamily);

		/// Check possibility to create intelligence report
		if (isFamilyBusinessOwner)
		{
			// The tab icon shows the ongoing state only when the demesne is collecting
			// intelligence and its target is this NPC's organization.
			if (DemesneManager.instance.IsCollectingIntelligence() && DemesneManager.instance.GetTargetIntelligenceOrganization() == selectedNPCWorldOrganization.activeOrganization)
			{
				intelligenceReportSubTypeTabIcon.sprite = intelligenceReportOngoing;
			}
			else
			{
				intelligenceReportSubTypeTabIcon.sprite = intelligenceReportNormal;
			}
        }

		/// Override the desired subtype to select in case the subtype is invalid/unavailable
		if (subTypeToSelect == UIPopulationBookSubTypeType.Undefined ||
			(subTypeToSelect == UIPopulationBookSubTypeType.FamilyTree && !(subTypesAllowed)) ||
			(subTypeToSelect == UIPopulationBookSubTypeType.IntelligenceReports && !(isFamilyBusinessOwner)) ||
			(subTypeToSelect == UIPopulationBookSubTypeType.Equipment && !(canModifyNPCPreferences)) ||
			(subTypeToSelect == UIPopulationBookSubTypeType.Sentencing && !(isPrisoner)) ||
			(subTypeToSelect == UIPopulationBookSubTypeType.PublicCelebration && !(isMasterOfAffairs)) ||
			(subTypeToSelect == UIPopulationBookSubTypeType.Propaganda && !(isBishop)) ||
			subTypeToSelect == UIPopulationBookSubTypeType.Quests && !(isNobleFamily)
			)
		{
			// Any unavailable or Undefined request falls back to Personality. For example, asking
			// for Sentencing on an NPC who is not in jail lands here. Personality itself is never
			// rejected by this check.
			subTypeToSelect = UIPopulationBookSubTypeType.Personality;
		}

		/// Only hide the name if we're looking at the personality, family tree or sentencing tab
		bool selectedSubTypeAllowsToHideName = subTypeToSelect != UIPopulationBookSubTypeType.Equipment && subTypeToSelect != UIPopulationBookSubTypeType.IntelligenceReports && subTypeToSelect != UIPopulationBookSubTypeType.PublicCelebration && subTypeToSelect != UIPopulationBookSubTypeType.Quests;
		// The name-and-actions row is active only with an NPC and when the final tab is
		// Personality, FamilyTree, Sentencing or Propaganda; the other four tabs hide it.
		NPCNameAndActions.gameObject.SetActive(selectedNPC != null && selectedSubTypeAllowsToHideName);

		/// Only do some actions if the subtype will be different
		if (selectedSubType != subTypeToSelect)
		{
			/// Unhighlight the selected subtype tab
			if (selectedSubTypeItem != null)
			{
				// The previous tab is unhighlighted before selectedSubTypeItem is replaced,
				// because afterwards the old item can no longer be reached.
				selectedSubTypeItem.HighlightItemOff();
			}

			/// Assign the shortcut variable of the selected subpage tab
			if (subTypeToSelect == UIPopulationBookSubTypeType.Personality)
			{
				// Each tab type maps to exactly one tab item. The fallback above guarantees
				// subTypeToSelect is never Undefined here, so one branch always matches.
				selectedSubTypeItem = personalitySubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.FamilyTree)
			{
				selectedSubTypeItem = familyTreeSubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.IntelligenceReports)
			{
				selectedSubTypeItem = intelligenceReportSubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.Equipment)
			{
				selectedSubTypeItem = equipmentPreferenceSubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.Sentencing)
			{
				selectedSubTypeItem = sentencingSubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.Propaganda)
			{
				selectedSubTypeItem = propagandaSubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.PublicCelebration)
			{
				selectedSubTypeItem = publicCelebrationsSubType;
			}
			else if (subTypeToSelect == UIPopulationBookSubTypeType.Quests)
			{
				selectedSubTypeItem = questsSubType;
			}

			/// Highlight the selected subtype tab
			if (selectedSubTypeItem != null)
			{
				// selectedSubType is updated only inside this block, so a repeated request for the
				// current tab leaves both the highlight and the field untouched.
				selectedSubTypeItem.HighlightItemOn();
			}

			/// Assign the selected subtype
			selectedSubType = subTypeToSelect;
		}

		// This runs after the selection changes so the tab buttons reflect the current
		// prioritizedEquipmentWasModified and selectedWorkGroup values.
		ValidateRightPageSubTypeTabs();

		/// If the selected subtype is not full of references (needs modifications) or if its any other subtype, manage LoadRightPageData
		if (selectedSubType != UIPopulationBookSubTypeType.Equipment || differentSub)
		{
			/// Disable all subtype sets
			personalitySubTypeContent.gameObject.SetActive(false);
			// This block is reached unless the tab is Equipment and neither the tab nor the NPC
			// changed. In that case every content set is left as it is and the Equipment loader
			// does not run again. Otherwise all eight sets are hidden first, so only the loader
			// chosen below turns its own set back on.
			familyTreeSubTypeContent.gameObject.SetActive(false);
			intelligenceReportSubTypeContent.gameObject.SetActive(false);
			equipmentPreferenceSubTypeContent.gameObject.SetActive(false);
			sentencingSubTypeContent.gameObject.SetActive(false);
			propagandaSubTypeContent.gameObject.SetActive(false);
			publicCelebrationsSubTypeContent.gameObject.SetActive(false);
			questsSubTypeContent.gameObject.SetActive(false);

			/// Load the data that needs to be reloaded
			if (selectedSubType == UIPopulationBookSubTypeType.Personality)
			{
				LoadPersonalityData();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.Sentencing)
			{
				LoadSentencingSubType();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.FamilyTree)
			{
				LoadFamilyTreeSubType();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.Equipment)
			{
				LoadChangeEquipmentSubType();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.Propaganda)
			{
				LoadPropagandaSubType();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.IntelligenceReports)
			{
				LoadIntelligenceReportSubType();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.PublicCelebration)
			{
				LoadPublicCelebrationSubType();
			}
			else if (selectedSubType == UIPopulationBookSubTypeType.Quests)
			{
				LoadQuestsSubType();
			}
		}
	}

	/// <summary>
	/// Four tabs are locked while equipment preferences have unsaved changes. The Equipment tab
	/// depends only on selectedWorkGroup being UI-modifiable, so without a selected work group it
	/// stays non-interactable even when it is visible.
	/// </summary>
	private void ValidateRightPageSubTypeTabs()
	{
		personalitySubType.button.interactable = !prioritizedEquipmentWasModified;
		familyTreeSubType.button.interactable = !prioritizedEquipmentWasModified;
        intelligenceReportSubType.button.interactable = !prioritizedEquipmentWasModified;
        sentencingSubType.button.interactable = !prioritizedEquipmentWasModified;
		equipmentPreferenceSubType.button.interactable =(selectedWorkGroup != null && selectedWorkGroup.CanBeUIModified());
	}

	/// <summary>
	/// Expects LoadRightPageData to have set selectedNPC and selectedNPCWorldOrganization already;
	/// it reads both fields and does not take them as arguments.
	/// </summary>
	private void LoadPersonalityData()
	{
		personalitySubTypeContent.gameObject.SetActive(true);

		// With no NPC, the error is shown, the person content is hidden, and the method returns
		// before touching any NPC data.
		noPersonToDisplayError.gameObject.SetActive(selectedNPC == null);
		selectedPersonContent.gameObject.SetActive(selectedNPC != null);

		if (selectedNPC == null)
		{
			return;
		}

		// Mood and happiness come from the active NPC, so an NPC without one has both bars and
		// labels hidden.
		if (selectedNPC.HasActiveNPC())
		{
			SetMoodAndHappiness(selectedNPC.activeNPC.GetMood(), selectedNPC.activeNPC.GetHappiness());
		}
		else
		{
			DisableMood();
		}

		statsBars.SetStatValues(selectedNPC);

		// The "indirect" label is hidden for clergy organizations and for direct lineage members
		// of the NPC's base organization, and shown otherwise. It dereferences
		// selectedNPCWorldOrganization, so that field must be set whenever an NPC is selected.
		if (selectedNPCWorldOrganization.IsClergyOrganization() || selectedNPC.baseNPC.IsDirectLineageMember(selectedNPC.GetBaseOrganization()))
		{
			indirectLabel.SetActive(false);
		}
		else
		{
			indirectLabel.SetActive(true);
		}

		// Builds text such as the localized age group followed by the years in brackets, for
		// example "Adult (34)".
		ageGroupText.text = LocalizationManager.GetDisplayName(selectedNPC.ageGroup) + " (" + selectedNPC.baseNPC.GetAgeInYears() + ")";
		// The tooltip gets the maximum NPC age cast to int, which drops any fractional part.
		ageGroupTooltip.amountValue = (int)NPCManager.instance.NPCMaxAge;

		/// Rebuild the layout needed after changing the row elements
		LayoutRebuilder.ForceRebuildLayoutImmediate(NPCNameAndActions);

		/// Spawn the profession buttons or the "No professions to display" label
		if (selectedNPC.professions.Keys.Count > 0)
		{
			// Each profession gets its own pooled item, which is also added to professionItems so
			// the page keeps a list of the items it has in use.
			noProfessionsLabel.SetActive(false);

			foreach (KeyValuePair<NPCProfessionName, NPCProfession> professionPerson in selectedNPC.professions)
			{
				ProfessionItem item = professionItemsPool.GetPooledObject();
				professionItems.Add(item);
				item.SetProfession(professionPerson.Value);
			}
		}
		else
		{
			noProfessionsLabel.SetActive(true);
		}

		/// Spawn the skill buttons or the "No skills to display" label
		if (selectedNPC.aquiredSkills.Count > 0)
		{
			noSkillsLabel.SetActive(false);

			foreach (Skills.SkillName skillPerson in selectedNPC.aquiredSkills)
			{
				// Skills follow the same pattern: one pooled item per acquired skill, tracked in
				// skillItems.
				SkillItem item = skillItemsPool.GetPooledObject();
				skillItems.Add(item);
				item.SetSkill(skillPerson);
			}
		}
		else
		{
			noSkillsLabel.SetActive(true);
		}

		/// Spawn the icons under Health Conditions
		bool atLeastOneIncubatedConditionFound = false;
		// These three flags drive the "no health conditions" label after both debuff loops have
		// run.
		bool atLeastOneIncubatedConditionFoundAnywhere = false;
		bool atLeastOneIncubatedConditionCategoryFound = false;
		foreach (System.Collections.Generic.KeyValuePair<Debuffs.AgentHealthConditionDebuffType, System.Collections.Generic.List<Debuffs.Debuff<Debuffs.AgentHealthConditionDebuffType>>> debuffTypeList in selectedNPC.healthConditionDebuffModule.GetDebuffDict())
		{
			bool atLeastOneCompletedIncubation = false;
			// The current world time is read for each condition type and passed to HasIncubated
			// for that type's debuffs.
			uint worldTime = GameManager.instance.GetWorldTime();
			foreach (Debuffs.Debuff<Debuffs.AgentHealthConditionDebuffType> currentDebuff in debuffTypeList.Value)
			{
				// Each debuff in this dictionary must be a DebuffWithHealthCondition, because the
				// result of the as-cast is dereferenced directly. The loop stops at the first
				// debuff that has incubated.
				if ((currentDebuff as Debuffs.DebuffWithHealthCondition<Debuffs.AgentHealthConditionDebuffType>).HasIncubated(worldTime))
				{
					atLeastOneCompletedIncubation = true;
					atLeastOneIncubatedConditionFoundAnywhere = true;
					break;
				}
			}

			// This flag is set for every condition type iterated, so it is true whenever the
			// health-condition dictionary has at least one entry.
			atLeastOneIncubatedConditionCategoryFound = true;
			if (atLeastOneIncubatedConditionFound || atLeastOneCompletedIncubation)
			{
				// One item is spawned per condition type. It shows the type's definition and the
				// count of all debuffs of that type, including those that have not yet incubated.
				ConditionItem conditionItem = conditionItemsPool.GetPooledObject();
				agentConditionItems.Add(conditionItem);
				// Passing false to SetParent keeps the item's local layout values, so the pooled
				// item fits into the conditions container.
				conditionItem.gameObject.transform.SetParent(agentConditionsContent, false);
				conditionItem.SetDebuffCondition(Debuffs.DebuffManager.instance.debuffFactory.GetHealthConditionDebuffDefinition(debuffTypeList.Key), debuffTypeList.Value.Count, !atLeastOneCompletedIncubation && atLeastOneIncubatedConditionFound);
			}
		}

		// Every agent debuff type gets an item with no incubation check. Each one also sets the
		// "anywhere" flag, so any agent debuff hides the empty label.
		foreach (System.Collections.Generic.KeyValuePair<Debuffs.AgentDebuffType, System.Collections.Generic.List<Debuffs.Debuff<Debuffs.AgentDebuffType>>> debuffTypeList in selectedNPC.debuffModule.GetDebuffDict())
		{
			atLeastOneIncubatedConditionFoundAnywhere = true;
			ConditionItem conditionItem = conditionItemsPool.GetPooledObject();
			agentConditionItems.Add(conditionItem);
			conditionItem.gameObject.transform.SetParent(agentConditionsContent, false);
			conditionItem.SetDebuffCondition(Debuffs.DebuffManager.instance.debuffFactory.GetAgentDebuffDefinition(debuffTypeList.Key), debuffTypeList.Value.Count, false);
		}

		// Example: one health-condition type whose debuffs have not incubated and no agent debuffs
		// leaves atLeastOneIncubatedConditionFoundAnywhere false. No item is spawned, and the
		// label is shown.
		noHealthConditionsLabel.gameObject.SetActive(!atLeastOneIncubatedConditionFoundAnywhere && !(atLeastOneIncubatedConditionCategoryFound && atLeastOneIncubatedConditionFound));

		/// Show the preferred equipments only if unit can have preferred equipments in the right page
		Dictionary<EquipmentSlot, EquipmentDefinition> prefEquip = null;
		// An NPC using important-person equipment takes its preferences from that role; otherwise
		// they come from the assigned work group.
		if (selectedNPC.IsUsingImportantPersonPreferredEquipments())
		{
			prefEquip = selectedNPC.GetImportantPersonPreferredEquipments();
		}
		else
		{
			/// Note: Should never be null since GetAssignedWorkGroup checks for prioritizedWorkGroup but the validity is checked before showing the equipments
			prefEquip = selectedNPC.GetAssignedWorkGroup().GetPreferredEquipments();
		}

		/// Check if theres is a twohanded weapon already equipped
		Equipment leftHandEquipment;
		// TryGetValue leaves the out variable null when the slot has no entry, so both hand
		// variables are safe to null-check below.
		selectedNPC.baseNPC.equipments.TryGetValue(EquipmentSlot.LeftHand, out leftHandEquipment);
		Equipment rightHandEquipment;
		selectedNPC.baseNPC.equipments.TryGetValue(EquipmentSlot.RightHand, out rightHandEquipment);
		Equipment twoHandWeaponEquipment = null;
		// The left hand is checked first, so if both hands hold two-handed weapons, the left-hand
		// one is the one displayed.
		if (leftHandEquipment != null && leftHandEquipment.equipmentDefinition.isTwoHanded)
		{
			twoHandWeaponEquipment = leftHandEquipment;
		}
		else if (rightHandEquipment != null && rightHandEquipment.equipmentDefinition.isTwoHanded)
		{
			twoHandWeaponEquipment = rightHandEquipment;
		}

		// A two-handed weapon is drawn in both hand slots. Each slot compares it with that slot's
		// own preferred definition and is activated.
		if (twoHandWeaponEquipment != null)
		{
			EquipmentDefinition leftHandPreferredEquip;
			prefEquip.TryGetValue(EquipmentSlot.LeftHand, out leftHandPreferredEquip);
			EquipmentDefinition rightHandPreferredEquip;
			prefEquip.TryGetValue(EquipmentSlot.RightHand, out rightHandPreferredEquip);
			foreach (EquipmentSlotDisplay item in equipmentSlotDisplays)
			{
				if (item.equipmentSlotName == EquipmentSlot.LeftHand)
				{
					item.SetEquipment(twoHandWeaponEquipment, leftHandPreferredEquip);
					item.gameObject.SetActive(true);
				}
				else if (item.equipmentSlotName == EquipmentSlot.RightHand)
				{
					item.SetEquipment(twoHandWeaponEquipment, rightHandPreferredEquip);
					item.gameObject.SetActive(true);
				}
			}
		}

		// Hand slots are skipped here when a two-handed weapon has already filled them; every
		// other slot is shown with its current equipment and preference.
		foreach (EquipmentSlotDisplay equipSlot in equipmentSlotDisplays)
		{
			if ((twoHandWeaponEquipment == null || (equipSlot.equipmentSlotName != EquipmentSlot.LeftHand && equipSlot.equipmentSlotName != EquipmentSlot.RightHand)))
			{
				EquipmentDefinition preferredEquip;
				prefEquip.TryGetValue(equipSlot.equipmentSlotName, out preferredEquip);

				Equipment equipmentOfSlot;
				// A slot entry holding a null value is treated as empty, the same as a missing
				// entry.
				if (selectedNPC.baseNPC.equipments.TryGetValue(equipSlot.equipmentSlotName, out equipmentOfSlot) && equipmentOfSlot != null)
				{
					equipSlot.SetEquipment(equipmentOfSlot, preferredEquip);
					equipSlot.gameObject.SetActive(true);
				}
				else
				{
					// An empty slot still receives its preferred definition, but its active state
					// is not changed in this branch.
					equipSlot.SetEquipment(null, preferredEquip);
				}
			}
		}

		/// If the selected subtype uses horses, set the horse equipment and the available horses
		if (selectedNPC.GetAssignedWorkGroup().linkedEquipmentTemplate != null && selectedNPC.GetAssignedWorkGroup().linkedEquipmentTemplate.isCavalry)
		{
			// The horse slot appears only when the assigned work group's linked equipment template
			// is cavalry. The count is the number of mountable horses that
			// GetAvailableMountableHorses(true) returns for the NPC's active organization.
			horseSlot.SetActive(true);
			availableHorses.text = selectedNPC.GetActiveOrganization().GetAvailableMountableHorses(true).Count.ToString();
		}
		else
		{
			horseSlot.SetActive(false);
		}

		/// Enable the Personal combat power for the NPC
		bool isMilitaryOfDemesne = selectedNPC.IsMilitaryOfDemesne();
		// Combat power is shown only for military members of the demesne; for anyone else the
		// object is hidden and its text is not updated.
		personalCombatPowerGO.gameObject.SetActive(isMilitaryOfDemesne);
		if (isMilitaryOfDemesne)
		{
			personalCombatPower.text = selectedNPC.GetCombatPower().ToString();
		}

		/// Validate if the buttons should be enabled in the ruling panel
		ValidateRulingActions();
		/// Also update the countdown timer below the picture
		UpdateDaysUntilReturnFromDelivery();

		// The tutorial's target work group starts as the linked one. During the
		// MakeImportantPerson sequence in an artisan family business, it switches to BusinessOwner
		// when the active ruling organization cannot assign the linked role.
		TutorialSequenceLinkedData linkedData = TutorialSequenceManager.instance.GetTutorialSequenceData();
		WorkGroupName rulingWGName = linkedData.LinkedWorkGroup;
		if (linkedData.mainSequence == GlowSequenceID.MakeImportantPerson && selectedWorldOrganization.IsArtisanFamilyBusiness())
		{
			if (!CanFamilyAssignRole(PlayerManager.instance.GetActiveRulingOrganization(), linkedData.LinkedImportantPersonType))
			{
				rulingWGName = WorkGroupName.BusinessOwner;
			}
		}

		/// Glow element check
		if (TutorialSequenceManager.instance.IsCurrentSequenceOfType(GlowSequenceType.PopulationBook) && (linkedData.mainSequence != GlowSequenceID.MarkRegimentAsCavalry))
		{
			// Glow runs only when the tutorial names no target group, or when the group being
			// viewed is that target.
			if (rulingWGName == WorkGroupName.Undefined || (selectedWorkGroup != null && selectedWorkGroup.GetWorkGroupName() == rulingWGName))
			{
				if (activeNPCItems != null && activeNPCItems.Count > 0)
				{
					GlowSequenceID activeGlowSequence = TutorialSequenceManager.instance.GetActiveGlowSequence();
					// Assasinate is the default action when the active glow sequence is none of
					// the sequences listed below.
					PopulationBookPersonAction action = PopulationBookPersonAction.Assasinate;
					/// Determine action to use for seeing if the glow sequence would sent the person to that rulingArrow
					if (activeGlowSequence == GlowSequenceID.EnlistMilitary)
					{
						action = PopulationBookPersonAction.EnlistToMilitary;
					}
					else if (activeGlowSequence == GlowSequenceID.EnlistClergy)
					{
						action = PopulationBookPersonAction.SendToClergy;
					}
					else if (activeGlowSequence == GlowSequenceID.EnlistServant)
					{
						action = PopulationBookPersonAction.ForceToServant;
					}
					else if (activeGlowSequence == GlowSequenceID.PromoteGeneral)
					{
						action = PopulationBookPersonAction.PromoteToGeneral;
					}
					else if(activeGlowSequence == GlowSequenceID.MakeImportantPerson || activeGlowSequence == GlowSequenceID.MakeImportantPersonClergy)
					{
						// Maps the tutorial's linked important-person type to its promote action;
						// any other type leaves the action as Assasinate.
						ImportantPersonType personType = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedImportantPersonType;

						if (personType == ImportantPersonType.Marshal)
						{
							action = PopulationBookPersonAction.PromoteToMarshal;
						}
						else if (personType == ImportantPersonType.IntelligenceOfficer)
						{
							action = PopulationBookPersonAction.PromoteToIntelligenceOfficer;
						}
						else if (personType == ImportantPersonType.MasterOfAffairs)
						{
							action = PopulationBookPersonAction.PromoteToMasterOfAffairs;
						}
						else if (personType == ImportantPersonType.MasterOfCoin)
						{
							action = PopulationBookPersonAction.PromoteToMasterOfCoin;
						}
						else if (personType == ImportantPersonType.MasterOfLaw)
						{
							action = PopulationBookPersonAction.PromoteToMasterOfLaw;
						}
						else if (personType == ImportantPersonType.Minister)
						{
							action = PopulationBookPersonAction.PromoteToMinister;
						}
						else if (personType == ImportantPersonType.Bishop)
						{
							action = PopulationBookPersonAction.PromoteToBishop;
						}
						else if (personType == ImportantPersonType.General)
						{
							action = PopulationBookPersonAction.PromoteToGeneral;
						}
					}

                    /// Glow on active btns
                    Tuple<bool, bool> selectedNPCEligibleBtns = ValidateRulingAction(selectedNPC, action, selectedWorldOrganization, selectedWorkGroup);
					// Only when the selected NPC cannot take the action (not both interactable and
					// available) does the page look for other NPCs that can. Each list item's glow
					// is switched on or off, so glows left over from an earlier pass are cleared.
					if(!selectedNPCEligibleBtns.first || !selectedNPCEligibleBtns.second)
					{
						/// Glow on rulingBtns of "active npcs" only
						bool anyNPCGlowing = false;
						bool leaderGlowing = false;
						bool specialistGlowing = false;
						foreach (NPCTreeItem item in activeNPCItems)
						{
							Tuple<bool, bool> activeEligibleBtns = ValidateRulingAction(item.npc, action, selectedWorldOrganization, selectedWorkGroup);
							item.elementGlow.ToggleActivated(activeEligibleBtns.first && activeEligibleBtns.second);
							if (activeEligibleBtns.first && activeEligibleBtns.second)
							{
								anyNPCGlowing = true;
							}
						}
						// The leader and specialist items are checked separately from
						// activeNPCItems, with the same test that requires both values to be true.
						if (leaderItem != null)
						{
							Tuple<bool, bool> activeEligibleBtns = ValidateRulingAction(leaderItem.npc, action, selectedWorldOrganization, selectedWorkGroup);
							leaderGlowing = activeEligibleBtns.first && activeEligibleBtns.second;
							leaderItem.elementGlow.ToggleActivated(leaderGlowing);
						}

						if(specialistItem != null)
						{
							Tuple<bool, bool> activeEligibleBtns = ValidateRulingAction(specialistItem.npc, action, selectedWorldOrganization, selectedWorkGroup);
							specialistGlowing = activeEligibleBtns.first && activeEligibleBtns.second;
							specialistItem.elementGlow.ToggleActivated(specialistGlowing);
						}

						if(anyNPCGlowing || leaderGlowing || specialistGlowing)
						{
							// If any NPC qualifies, the list-item element glows; otherwise the
							// group-limit button glows when the work group's member cap can be
							// adjusted.
							TutorialSequenceManager.instance.SetGlowElement(GlowElementID.PopulationBookNPCListItem, TutorialSequenceManager.instance.GetActiveGlowSequence());
						}
						else
						{
                            /// Glow on the limit change btn
                            if (selectedWorkGroup.MemberMaxCountCanBeAdjusted())
							{
								TutorialSequenceManager.instance.SetGlowElement(GlowElementID.IncreaseGroupLimitationButton, TutorialSequenceManager.instance.GetActiveGlowSequence());
							}
						}
                    }
                }
			}
		}
	}

	/// <summary>
	/// Set the mood and happiness values in the right bar
	/// </summary>
	/// <param name="mood">New mood value</param>
	/// <param name="happiness">New happiness value</param>
	private void SetMoodAndHappiness(float mood, float happiness)
	{
		// Bars and labels are turned back on here, because DisableMood may have hidden them for an
		// NPC shown earlier.
		moodBar.gameObject.SetActive(true);
		moodLabel.gameObject.SetActive(true);
		moodBar.SetBarValue01(mood);

		happinessBar.gameObject.SetActive(true);
		happinesLabel.gameObject.SetActive(true);
		happinessBar.SetBarValue01(happiness);
	}

	/// <summary>
	/// Disable the mood and happiness fields
	/// </summary>
	private void DisableMood()
	{
		// Used when the NPC has no active NPC, so no mood or happiness values exist to show.
		moodLabel.gameObject.SetActive(false);
		moodBar.gameObject.SetActive(false);
		happinessBar.gameObject.SetActive(false);
		happinesLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Updates the label that counts down the returning time from a delivery
	/// </summary>
	public void UpdateDaysUntilReturnFromDelivery()
	{
		// This public method reads selectedNPC without a null check, so it must only be called
		// while an NPC is selected.
		awayForDelivery.gameObject.SetActive(selectedNPC.holdingDelivery != null);
		if (selectedNPC.holdingDelivery != null)
		{
			string awayStr = LocalizationManager.GetUIText("AwayForDelivery");
			float days = selectedNPC.GetDaysUntilReturnFromDelivery();

			// The return time is appended only when it is positive. For example, 2.46 days is
			// written as "2.5" using the F1 format; at zero or less, only the base text is shown.
			if (days > 0.0f)
			{
				awayStr += " " + LocalizationManager.GetUIText("AwayAndWillReturnIn") + " " + days.ToString("F1") + " " + LocalizationManager.GetUIText("UI_Days");
			}
			awayForDelivery.text = awayStr;
		}
	}

	/// <summary>
	/// The first value tells whether the action applies to this NPC, the second whether it can be
	/// done now; the glow logic requires both. The parameters shadow the page fields of the same
	/// names. The organization is dereferenced without a check, so it must be passed even though it
	/// defaults to null.
	/// </summary>
	public Tuple<bool, bool> ValidateRulingAction(WorldNPC selectedNPC, PopulationBookPersonAction action, WorldOrganization selectedWorldOrganization = null, WorkGroup selectedGroup = null)
	{
		// An NPC that is missing or away on a delivery gets (false, false) for every action.
		if (selectedNPC == null || selectedNPC.holdingDelivery != null)
		{
			return new Tuple<bool, bool>(false, false);
		}
		bool interactableBtn = false;
		bool availableBtn = false;

		/// If selectedNPC doesn't have a Work Group, that means it can have the workGroup of the selected group
		WorkGroup NPCWorkGroup = selectedNPC.GetAssignedWorkGroup() ?? selectedGroup;
		// The NPC's own work group is used when it has one, otherwise selectedGroup; one of the
		// two must be non-null, since CanBeUIModified is called on the result.
		bool isGroupUIModifiable = NPCWorkGroup.CanBeUIModified();

		bool isArtisanFamilyBusiness = selectedWorldOrganization.IsArtisanFamilyBusiness();
		bool isNoble = selectedWorldOrganization.IsNobleFamily();
		bool isClergyFamily = selectedWorldOrganization.IsClergyOrganization();

		bool isWorkGroupRuler = selectedNPC.IsRulingMember();
		bool isRulingOrganization = selectedWorldOrganization.IsRulingOrganization();

		bool isImportantPerson = selectedNPC.baseNPC.IsImportantPerson();
		bool isMilitaryMember = selectedNPC.IsMilitaryOfDemesne();
		bool canConductPublicHearing = PublicHearingManager.instance.HasStructuresForPublicHearing();

		// This reads the selectedNPC parameter, not the page's selected NPC, to decide whether
		// that NPC has an active NPC. Loops that validate other NPCs therefore do not depend on
		// the page's current selection here.
		bool isCurrentNPCPrisoner = selectedNPC.HasActiveNPC() && selectedNPC.activeNPC.IsInJail();
		// ProposeMarriage is evaluated outside the active-NPC block, so it can apply to NPCs
		// without an active NPC. Every other action returns (false, false) for such NPCs.
		if (action == PopulationBookPersonAction.ProposeMarriage)
		{
			interactableBtn = isNoble;
			availableBtn = isGroupUIModifiable &&
				!isCurrentNPCPrisoner &&
				selectedNPC.CanBeProposedMarriage() &&
				selectedWorldOrganization.CanBeProposedWithMarriage();
		}

		if (selectedNPC.HasActiveNPC())
		{
			switch (action)
			{
				case PopulationBookPersonAction.SendToClergy:
					interactableBtn = !isArtisanFamilyBusiness
						&& !isClergyFamily
						&& !isNoble
						&& GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.ClergyInitiation, true);

					// A ruler who is the only active member of their work group cannot be sent to
					// the clergy. For example, a ruler in a group of 1 active member makes this
					// false.
					availableBtn = isGroupUIModifiable
						&& !isCurrentNPCPrisoner
						&& !(isWorkGroupRuler && NPCWorkGroup.GetActiveMembers().Count == 1)
						&& selectedNPC.baseNPC.IsAdult()
						&& !selectedNPC.activeNPC.IsPregnantOrAdopting();
					break;
				case PopulationBookPersonAction.ForceToServant:
					bool isNPCServant = NPCWorkGroup.GetWorkGroupCategory() == WorkGroupCategory.Servant;

					// Because && binds tighter than ||, outside the ruling organization this part
					// always passes. Inside it, the NPC must be neither the group's ruler nor
					// already a servant.
					interactableBtn = (!isRulingOrganization || !isWorkGroupRuler && !isNPCServant) && !isArtisanFamilyBusiness && !isClergyFamily && !isNoble && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.EnlistFirstServant, true);

					availableBtn = isGroupUIModifiable &&
						selectedNPC.activeNPC.NPCStateAllowsToJoinServantOrMilitary();
					break;
				case PopulationBookPersonAction.EnlistToMilitary:
					bool isWorkGroupMilitary = NPCWorkGroup.GetWorkGroupCategory() == WorkGroupCategory.Military;
					// This mirrors the servant rule: inside the ruling organization, rulers and
					// members of military work groups are excluded.
					interactableBtn = (!isRulingOrganization || (!isWorkGroupRuler && !isWorkGroupMilitary))
						&& !isArtisanFamilyBusiness && !isClergyFamily && !isNoble && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.BuildBarracks, true);

					availableBtn =
						isGroupUIModifiable &&
						selectedNPC.activeNPC.NPCStateAllowsToJoinServantOrMilitary();
					break;
				case PopulationBookPersonAction.SendToPrison:
					// Imprisonment is unavailable for NPCs already in jail and for NPCs
					// CriminalityManager already lists as marked for arrest.
					interactableBtn = !isRulingOrganization && !isClergyFamily && !isNoble && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.BuildJail, false);
					availableBtn = isGroupUIModifiable &&
						!isCurrentNPCPrisoner &&
						!CriminalityManager.instance.GetNPCsMarkedForArresting().Contains(selectedNPC.activeNPC);
					break;
				case PopulationBookPersonAction.Assasinate:
					// Only one assassination target is allowed at a time, and an intelligence
					// officer must exist before a new target can be marked.
					interactableBtn = MilitaryManager.instance.CanBeMarkedForAssassination(selectedNPC.activeNPC) && !isRulingOrganization && !isClergyFamily && !isNoble && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Criminality, GoalGroupName.Undefined, false);
					availableBtn = isGroupUIModifiable &&
						!MilitaryManager.instance.HasAssassinationTarget() &&
						ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.IntelligenceOfficer);
					break;
				case PopulationBookPersonAction.CancelAssasination:
					interactableBtn = MilitaryManager.instance.IsMarkedForAssassination(selectedNPC.activeNPC);
					availableBtn = isGroupUIModifiable;
					break;
				case PopulationBookPersonAction.SendBackToFamily:
					// Sending back to the family applies to military members and servants of the
					// ruling organization. The army donation organization must exist and be
					// controlled or owned by the player.
					bool isNPCOrServant = isMilitaryMember || selectedNPC.baseNPC.IsServant();
					interactableBtn = isRulingOrganization && isNPCOrServant;
					availableBtn = isGroupUIModifiable &&
						!isCurrentNPCPrisoner &&
						selectedNPC.activeNPC.GetArmyDonationOrganization() != null &&
						selectedNPC.activeNPC.GetArmyDonationOrganization().IsControlledOrOwnedByPlayer();
					break;
				case PopulationBookPersonAction.RemoveImportantRole:
					// Both the ruler and the ruler's partner are excluded, so their important role
					// can never be removed here.
					bool isRuler = selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Ruler || selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.RulerPartner;
					interactableBtn = isImportantPerson && !isRuler;
					availableBtn = isGroupUIModifiable;
					break;
				case PopulationBookPersonAction.PromoteToGeneral:
					bool isExecutioner = selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner;
					interactableBtn = isMilitaryMember && !isImportantPerson && !isExecutioner && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.PromoteGeneral, true);
					availableBtn = selectedNPC.baseNPC.IsAdult() && isGroupUIModifiable;
					break;
				case PopulationBookPersonAction.PromoteToExecutioner:
					interactableBtn = !isImportantPerson && isMilitaryMember
						&& GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.BuildExecutionSite, true);

					// The executioner, intelligence-officer and marshal checks use the first
					// HighCouncil work group of the ruling organization. Indexing requires that
					// key to exist with at least one group.
					availableBtn = ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.Executioner, PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.HighCouncil][0]);
					break;
				case PopulationBookPersonAction.PromoteToIntelligenceOfficer:
					interactableBtn = !isImportantPerson && isMilitaryMember && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.MilitaryHighCouncil, true);

					availableBtn = ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.IntelligenceOfficer, PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.HighCouncil][0]);
					break;
				case PopulationBookPersonAction.PromoteToMasterOfCoin:
					// The three council posts accept the owner of an artisan family business or a
					// work-group ruler who is not already an important person, and they also need
					// public-hearing structures.
					interactableBtn = !isImportantPerson && (isArtisanFamilyBusiness || isWorkGroupRuler) && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.GrowCouncil, true);
					availableBtn =
						canConductPublicHearing
						&& ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.MasterOfCoin, NPCWorkGroup);
					break;
				case PopulationBookPersonAction.PromoteToMasterOfAffairs:
					interactableBtn = !isImportantPerson && (isArtisanFamilyBusiness || isWorkGroupRuler) && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.GrowCouncil, true);
					availableBtn =
						canConductPublicHearing
						&& ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.MasterOfAffairs, NPCWorkGroup);
					break;
				case PopulationBookPersonAction.PromoteToMasterOfLaw:
					interactableBtn = !isImportantPerson && (isArtisanFamilyBusiness || isWorkGroupRuler) && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.GrowCouncil, true);
					availableBtn =
						canConductPublicHearing
						&& ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.MasterOfLaw, NPCWorkGroup);
					break;
				case PopulationBookPersonAction.PromoteToMarshal:
					// Unlike the other promotions, a current General may still become Marshal.
					interactableBtn = (!isImportantPerson || selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.General)
						&& isMilitaryMember && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.MilitaryHighCouncil, true);

					availableBtn = canConductPublicHearing
						&& ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.Marshal, PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.HighCouncil][0]);
					break;
				case PopulationBookPersonAction.PromoteToMinister:
					interactableBtn = !isImportantPerson && selectedNPC.IsMonkOfClergy() && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.EnlistBishop, true);
					// Minister and Bishop are checked against the first Ministry work group of the
					// clergy family.
					availableBtn = ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.Minister, ClergyManager.instance.GetWorldClergyFamily().GetWorkGroups()[WorkGroupName.Ministry][0]);
					break;
				case PopulationBookPersonAction.PromoteToBishop:
					interactableBtn = !isImportantPerson && selectedNPC.IsMonkOfClergy() && GameManager.instance.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.EnlistBishop, true);
					availableBtn = ImportantPersonManager.instance.CanBeAssignedImportantPerson(selectedNPC, ImportantPersonType.Bishop, ClergyManager.instance.GetWorldClergyFamily().GetWorkGroups()[WorkGroupName.Ministry][0]);
					break;
			}
		}

		// When no case matches the action, both values stay false.
		return new Tuple<bool, bool>(interactableBtn, availableBtn);
	}
    #endregion
}
