/*
 * Runs part of the population book dialogue: the ruling-action and promotion buttons for the
 * selected person, an editor for preferred equipment per slot, and a family tree panel. Equipment
 * editing starts in LoadChangeEquipmentSubType, which clears every slot and refills it from the
 * person's or the work group's stored preferences without marking anything changed. Turning a slot
 * toggle on lists only that slot's items, and picking one writes it through SetEquipmentForSlot,
 * which keeps both hands in step for two-handed items. Edits set prioritizedEquipmentWasModified
 * and enable the confirm button, and confirming copies every slot back to the person or the work
 * group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class UIPopulationBook : MonoBehaviour, IUIDialogue {
	/// <summary>
	/// Does nothing unless a person, an organization and a work group are all selected. Each action
	/// asks ValidateRulingAction for a pair: first decides whether the button is shown, second
	/// whether it can be clicked. The whole ruling-actions section is hidden for a clergy
	/// organization or while holdingDelivery is set, but every button below is still updated.
	/// </summary>
	private void ValidateRulingActions() {
		if (selectedNPC != null && selectedWorldOrganization != null && selectedWorkGroup != null) {
			bool isRulingActionsTransformActive = !selectedNPCWorldOrganization.IsClergyOrganization() && selectedNPC.holdingDelivery == null;
			rulingActionsTransform.gameObject.SetActive(isRulingActionsTransformActive);
			Tuple<bool, bool> actionValidation = new Tuple<bool, bool>(false, false);
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.ProposeMarriage, selectedWorldOrganization, selectedWorkGroup);
			proposeMarriageAction.gameObject.SetActive(actionValidation.first);
			proposeMarriageAction.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.SendToClergy, selectedWorldOrganization, selectedWorkGroup);
			sendToClergyButton.gameObject.SetActive(actionValidation.first);
			sendToClergyButton.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.ForceToServant, selectedWorldOrganization, selectedWorkGroup);
			forceToServantButton.gameObject.SetActive(actionValidation.first);
			forceToServantButton.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.EnlistToMilitary, selectedWorldOrganization, selectedWorkGroup);
			enlistToMilitaryButton.gameObject.SetActive(actionValidation.first);
			enlistToMilitaryButton.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.SendToPrison, selectedWorldOrganization, selectedWorkGroup);
			sendToPrisonButton.gameObject.SetActive(actionValidation.first);
			sendToPrisonButton.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.Assasinate, selectedWorldOrganization, selectedWorkGroup);
			assassinateButton.gameObject.SetActive(actionValidation.first);
			assassinateButton.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.CancelAssasination, selectedWorldOrganization, selectedWorkGroup);
			cancelAssassinationButton.gameObject.SetActive(actionValidation.first);
			cancelAssassinationButton.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.SendBackToFamily, selectedWorldOrganization, selectedWorkGroup);
			sendBackToFamilyButton.gameObject.SetActive(actionValidation.first);
			sendBackToFamilyButton.interactable = actionValidation.second;

			// Whether RemoveImportantRole is shown also tells whether the person holds a removable
			// role, so it seeds hasPromoteSectionActions and keeps the promote section visible to
			// show the role badge.
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.RemoveImportantRole, selectedWorldOrganization, selectedWorkGroup);
			bool hasPromoteSectionActions = actionValidation.first;
			removeImportantRole.gameObject.SetActive(actionValidation.first);
			removeImportantRole.interactable = actionValidation.second;
			if (actionValidation.first) {
				assignedRoleWrapper.SetActive(true);
				ImportantPersonType importantRoleType = selectedNPC.baseNPC.GetImportantPersonType();
				assignedRoleImage.sprite = ImportantPersonManager.instance.GetImportantPersonIcon(importantRoleType);
				assignedRoleTooltip.importantPersonType = importantRoleType;
			} else {
				// Rulers and their partners get no RemoveImportantRole button but still show the
				// badge. The icon is always the Ruler icon while the tooltip gets the exact type,
				// so a RulerPartner shows the Ruler icon with a RulerPartner tooltip.
				if (selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Ruler || selectedNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.RulerPartner) {
					hasPromoteSectionActions = true;
					assignedRoleWrapper.SetActive(true);
					assignedRoleImage.sprite = ImportantPersonManager.instance.GetImportantPersonIcon(ImportantPersonType.Ruler);
					assignedRoleTooltip.importantPersonType = selectedNPC.baseNPC.GetImportantPersonType();
				} else {
					assignedRoleWrapper.SetActive(false);
				}
			}

			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToGeneral, selectedWorldOrganization, selectedWorkGroup);

			// The flag is ORed over every promote action, so the section stays visible if the
			// badge is shown or any single promote button is visible.
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToGeneral.gameObject.SetActive(actionValidation.first);
			promoteToGeneral.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToExecutioner, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToExecutioner.gameObject.SetActive(actionValidation.first);
			promoteToExecutioner.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToIntelligenceOfficer, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToIntelligenceOfficer.gameObject.SetActive(actionValidation.first);
			promoteToIntelligenceOfficer.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToMasterOfCoin, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToMasterOfCoin.gameObject.SetActive(actionValidation.first);
			promoteToMasterOfCoin.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToMasterOfAffairs, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToMasterOfAffairs.gameObject.SetActive(actionValidation.first);
			promoteToMasterOfAffairs.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToMasterOfLaw, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToMasterOfLaw.gameObject.SetActive(actionValidation.first);
			promoteToMasterOfLaw.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToMarshal, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToMarshal.gameObject.SetActive(actionValidation.first);
			promoteToMarshal.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToMinister, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToMinister.gameObject.SetActive(actionValidation.first);
			promoteToMinister.interactable = actionValidation.second;
			actionValidation = ValidateRulingAction(selectedNPC, PopulationBookPersonAction.PromoteToBishop, selectedWorldOrganization, selectedWorkGroup);
			hasPromoteSectionActions = hasPromoteSectionActions || actionValidation.first;
			promoteToBishop.gameObject.SetActive(actionValidation.first);
			promoteToBishop.interactable = actionValidation.second;

			// Hidden when nothing inside it is visible, so no empty frame is left on the page.
			promoteActionsParent.gameObject.SetActive(hasPromoteSectionActions);
			// Stays Undefined outside the two MakeImportantPerson tutorial sequences, so no
			// promote button glows then. promoteToGeneral has no glow and never lights up.
			ImportantPersonType glowingImportantPersonType = ImportantPersonType.Undefined;
			if (TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.MakeImportantPerson) || TutorialSequenceManager.instance.IsTutorialSequenceActive(GlowSequenceID.MakeImportantPersonClergy)) {
				glowingImportantPersonType = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedImportantPersonType;
			}
			promoteToExecutionerGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.Executioner);
			promoteToIntelligenceOfficerGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.IntelligenceOfficer);
			promoteToMasterOfCoinGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.MasterOfCoin);
			promoteToMasterOfLawGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.MasterOfLaw);
			promoteToMarshalGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.Marshal);
			promoteToMasterOfAffairsGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.MasterOfAffairs);
			promoteToBishopGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.Bishop);
			promoteToMinisterGlow.ToggleActivated(glowingImportantPersonType == ImportantPersonType.Minister);
		}
	}
	/// <summary>
	/// Called when the equipment sub-tab opens. The modified flag is cleared and the confirm button
	/// disabled first, and the slots are then filled with withoutNotify set, so a plain load never
	/// counts as an edit. In newSocialGroupMode there is no stored group to write to, so the
	/// confirm button and the personal-preference toggle are hidden.
	/// </summary>
	public void LoadChangeEquipmentSubType() {
		equipmentPreferenceSubTypeContent.gameObject.SetActive(true);
		SetPrioritizedEquipmentModifiedFlag(false);
		confirmEquipmentChanges.interactable = false;
		confirmEquipmentChanges.gameObject.SetActive(!newSocialGroupMode);

		// Null resets the info panel to its "no equipment" text and destroys any recipe rows left
		// from the last view.
		RefreshSelectedEquipmentForSlotItemInfo(null);

		// Assigning isOn, unlike SetIsOnWithoutNotify, fires each toggle's onValueChanged, so any
		// slot still open is closed through its listeners.
		for (int i = 0; i < modifyEquipmentSlotToggles.Count; i++) {
			if (modifyEquipmentSlotToggles[i].toggle.isOn) {
				modifyEquipmentSlotToggles[i].toggle.isOn = false;
			}
		}
		// Every slot is emptied before the refill, so a slot missing from the preference
		// dictionary ends up empty and keeps nothing from the last person or group shown.
		foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
			keyValuePair.Value.SetEquipment(null, false, false);
		}
		if (TutorialSequenceManager.instance.IsCurrentSequenceOfType(GlowSequenceType.PopulationBook)) {
			EquipmentName glowingEquipmentName = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedEquipmentName;
			EquipmentSlot glowingEquipmentSlot = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedEquipmentSlot;
			foreach (KeyValuePair<EquipmentName, EquipmentForSlotToggle> keyValuePair in equipmentForSlotToggles) {
				// An item glows only when the tutorial names a real item (not None) and this is
				// that item. The slot loop below applies the same rule with Undefined.
				keyValuePair.Value.elementGlow.ToggleActivated(glowingEquipmentName != EquipmentName.None && keyValuePair.Key == glowingEquipmentName);
			}
			for (int i = 0; i < modifyEquipmentSlotToggles.Count; i++) {
				modifyEquipmentSlotToggles[i].elementGlow.ToggleActivated(glowingEquipmentSlot != EquipmentSlot.Undefined && modifyEquipmentSlotToggles[i].usedForSlot == glowingEquipmentSlot);
			}
		}
		if (!newSocialGroupMode) {
			isPersonalEquipmentPreference.gameObject.SetActive(true);
			Dictionary<EquipmentSlot, EquipmentDefinition> equipmentPreferenceDictionary = null;
			// Only people who can override preferences get a usable personal toggle. Its saved
			// state picks the source: the person's own preferences or the work group's. Everyone
			// else always reads the work group's.
			if (selectedNPC != null && selectedNPC.CanOverridePreferredEquipments()) {
				isPersonalEquipmentPreference.SetIsOnWithoutNotify(selectedNPC.IsUsingImportantPersonPreferredEquipments());
				isPersonalEquipmentPreference.interactable = true;
				if (selectedNPC.IsUsingImportantPersonPreferredEquipments()) {
					equipmentPreferenceDictionary = selectedNPC.GetImportantPersonPreferredEquipments();
				} else {
					equipmentPreferenceDictionary = selectedWorkGroup.GetPreferredEquipments();
				}
			} else {
				isPersonalEquipmentPreference.SetIsOnWithoutNotify(false);
				isPersonalEquipmentPreference.interactable = false;
				equipmentPreferenceDictionary = selectedWorkGroup.GetPreferredEquipments();
			}
			foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
				// withoutNotify is true, so the refill neither marks the tab modified nor enables
				// confirm.
				if (equipmentPreferenceDictionary.ContainsKey(keyValuePair.Key)) {
					SetEquipmentForSlot(keyValuePair.Key, equipmentPreferenceDictionary[keyValuePair.Key], false, true);
				}
			}			
		} else {
			isPersonalEquipmentPreference.gameObject.SetActive(false);
		}
		// The cavalry toggle is shown in new-group mode (selectedNPC is null) and for people who
		// cannot override preferences. It is hidden for those who can, since horse use is stored
		// only on the work group.
		isCavalryToggle.gameObject.SetActive(selectedNPC == null || !selectedNPC.CanOverridePreferredEquipments());
		ResetIsCavalryFlag();
		selectedEquipmentForSlotInfo.gameObject.SetActive(false);
		selectedEquipmentAvailableAmountInfo.gameObject.SetActive(false);
		selectedEqipmentReciepsLabel.gameObject.SetActive(false);
	}
	/// <summary>
	/// Bound to the personal-preference toggle, which is interactable only when selectedNPC can
	/// override preferences. The person's flag changes at once, not on confirm, and the slots are
	/// then cleared and reloaded from the new source. Like the initial load, this does not mark the
	/// tab modified.
	/// </summary>
	public void OnPersonalizedEquipmentToggled(bool val) {
		Dictionary<EquipmentSlot, EquipmentDefinition> equipmentPreferenceDictionary = null;
		selectedNPC.SetUseImportantPersonPreferredEquipments(val);
		if (val) {
			equipmentPreferenceDictionary = selectedNPC.GetImportantPersonPreferredEquipments();
		} else {
			equipmentPreferenceDictionary = selectedWorkGroup.GetPreferredEquipments();
		}

		foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
			keyValuePair.Value.SetEquipment(null, false, false);
		}
		foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
			if (equipmentPreferenceDictionary.ContainsKey(keyValuePair.Key)) {
				SetEquipmentForSlot(keyValuePair.Key, equipmentPreferenceDictionary[keyValuePair.Key], false, true);
			}
		}
	}
	/// <summary>
	/// For an existing group the toggle shows the group's stored horse flag and is usable only if
	/// the group supports horses. In new-group mode it starts off, and whether it is usable comes
	/// from the definition of newSocialGroupType.
	/// </summary>
	private void ResetIsCavalryFlag() {
		if (!newSocialGroupMode) {
			isCavalryToggle.SetIsOnWithoutNotify(selectedWorkGroup.GetIsMarkedToHaveHorses());
			isCavalryToggle.interactable = selectedWorkGroup.SupportsHorseUse();
		} else {
			isCavalryToggle.SetIsOnWithoutNotify(false);
			isCavalryToggle.interactable = NPCManager.instance.workGroupFactory.GetWorkGroupDefinition(newSocialGroupType).supportsHorseUse;
		}
	}
	/// <summary>
	/// First sets each slot again with its own current item and fromTemplate false, which drops any
	/// earlier template marking but keeps the items. A cavalry template then forces the horse
	/// toggle on and locks it. Template entries go through SetEquipmentForSlot without
	/// withoutNotify, so applying one counts as an edit and enables confirm. A null template only
	/// clears the marking.
	/// </summary>
	private void SetEquipmentTemplate(RegimentEquipmentTemplate template) {
		foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
			keyValuePair.Value.SetEquipment(keyValuePair.Value.assignedEquipment, false, keyValuePair.Value.isTwoHandedLink);
		}
		ResetIsCavalryFlag();
		selectedEquipmentTemplate = template;
		if (template != null) {
			if (selectedEquipmentTemplate.isCavalry) {
				isCavalryToggle.interactable = false;
				isCavalryToggle.SetIsOnWithoutNotify(true);
			}
			foreach (KeyValuePair<EquipmentSlot, EquipmentDefinition> keyValuePair in selectedEquipmentTemplate.equipment) {
				SetEquipmentForSlot(keyValuePair.Key, keyValuePair.Value, true);
			}
		}
	}
	/// <summary>
	/// Records which slot is being edited, then shows only the items whose slot matches. The item
	/// already in the slot, matched by equipmentName, is preselected without firing its event, and
	/// its details are shown.
	/// </summary>
	public void OnChangeEquipmentSlotOn(EquipmentSlot selectedSlot) {
		noEquipmentSlotBeingModified = false;
		currentlyModifiedSlot = selectedSlot;

		noEquipmentToggle.gameObject.SetActive(true);
		foreach (KeyValuePair<EquipmentName, EquipmentForSlotToggle> keyValuePair in equipmentForSlotToggles) {
			if (keyValuePair.Value.assignedEquipment.equipmentSlot == selectedSlot) {
				keyValuePair.Value.gameObject.SetActive(true);
				if (modifyEquipmentSlotsDictionary[currentlyModifiedSlot].assignedEquipment != null && keyValuePair.Value.assignedEquipment.equipmentName == modifyEquipmentSlotsDictionary[currentlyModifiedSlot].assignedEquipment.equipmentName) {
					keyValuePair.Value.toggle.SetIsOnWithoutNotify(true);
					RefreshSelectedEquipmentForSlotItemInfo(keyValuePair.Value.assignedEquipment);
				}
			} else {
				keyValuePair.Value.gameObject.SetActive(false);
			}
		}

		// An empty slot preselects the "no equipment" entry instead.
		if (modifyEquipmentSlotsDictionary[currentlyModifiedSlot].assignedEquipment == null) {
			noEquipmentToggle.toggle.SetIsOnWithoutNotify(true);
			RefreshSelectedEquipmentForSlotItemInfo(null);
		}

		if (TutorialSequenceManager.instance.IsCurrentSequenceOfType(GlowSequenceType.PopulationBook)) {
			EquipmentSlot glowingEquipmentSlot = TutorialSequenceManager.instance.GetTutorialSequenceData().LinkedEquipmentSlot;
			if (glowingEquipmentSlot != EquipmentSlot.Undefined && selectedSlot != glowingEquipmentSlot) {
				//If the slot being clicked does not match the glowing slot, remove the glow
				TutorialSequenceManager.instance.SetGlowElement(GlowElementID.SelectEquipmentSlot, TutorialSequenceManager.instance.GetActiveGlowSequence(), false);
			}
		}
	}
	/// <summary>
	/// Returns early while any slot toggle is still on, so turning one slot off while another is on
	/// leaves the item list in place. Only when no slot is open are the list, its recipe rows and
	/// the info labels torn down.
	/// </summary>
	public void OnChangeEquipmentSlotOff() {
		for (int i = 0; i < modifyEquipmentSlotToggles.Count; i++) {
			if (modifyEquipmentSlotToggles[i].toggle.isOn) {
				return;
			}
		}
		noEquipmentSlotBeingModified = true;
		noEquipmentToggle.gameObject.SetActive(false);
		foreach (KeyValuePair<EquipmentName, EquipmentForSlotToggle> keyValuePair in equipmentForSlotToggles) {
			keyValuePair.Value.gameObject.SetActive(false);
		}

		for (int i = 0; i < generatedRecipeItems.Count; i++) {
			Destroy(generatedRecipeItems[i].gameObject);
		}
		// The destroyed rows are dropped by replacing the list, so the next refresh never touches
		// destroyed objects.
		generatedRecipeItems = new List<ResourceListItem>();
		selectedEquipmentForSlotInfo.gameObject.SetActive(false);
		selectedEquipmentAvailableAmountInfo.gameObject.SetActive(false);
		selectedEqipmentReciepsLabel.gameObject.SetActive(false);
	}
	/// <summary>
	/// Null stands for "no equipment". The choice is written only while a slot is open, and only
	/// when the item belongs to that slot. The info panel is refreshed in every case, so an item
	/// can be looked at without assigning it.
	/// </summary>
	public void OnEquipmentForSlotSelected(EquipmentDefinition equipment) {
		if (!noEquipmentSlotBeingModified) {
			if (equipment == null || currentlyModifiedSlot == equipment.equipmentSlot) {
				SetEquipmentForSlot(currentlyModifiedSlot, equipment, false);
			}
		}

		RefreshSelectedEquipmentForSlotItemInfo(equipment);
	}
	/// <summary>
	/// Rebuilds the details panel from nothing each time: old recipe rows are destroyed, and the
	/// labels that only make sense for a real item are shown only when equipment is not null.
	/// </summary>
	private void RefreshSelectedEquipmentForSlotItemInfo(EquipmentDefinition equipment) {
		for (int i = 0; i < generatedRecipeItems.Count; i++) {
			Destroy(generatedRecipeItems[i].gameObject);
		}
		generatedRecipeItems = new List<ResourceListItem>();
		selectedEquipmentForSlotInfo.gameObject.SetActive(true);
		selectedEquipmentAvailableAmountInfo.gameObject.SetActive(equipment != null);
		selectedEqipmentReciepsLabel.gameObject.SetActive(equipment != null);
		weightInfo.gameObject.SetActive(equipment != null);
		primaryBonus.gameObject.SetActive(equipment != null);
		bonusType.gameObject.SetActive(equipment != null);
		isTwoHandedLabel.gameObject.SetActive(false);
		if (equipment == null) {
			selectedEquipmentForSlotInfo.text = LocalizationManager.GetUIText("UI_SelectedEquipmentForSlot") + " " + LocalizationManager.GetUIText("UI_SelectedEquipmentNoEquipment");
		} else {
			selectedEquipmentForSlotInfo.text = LocalizationManager.GetUIText("UI_SelectedEquipmentForSlot") + " " + LocalizationManager.GetDisplayName(equipment.equipmentName);
			// The available amount is the free stock of the item's resource in the active ruling
			// organization's inventory.
			selectedEquipmentAvailableAmountInfo.text = LocalizationManager.GetUIText("UI_SelectedEquipmentAmountAvailable") + " " + PlayerManager.instance.GetActiveRulingOrganization().GetInventory().GetFreeResourceAmount(equipment.resourceConnection.resourceName);
			// weightPerUnit is divided by 1000 and labelled in kilograms, printed with one decimal
			// in en-US format, so 2500 shows as "2.5" whatever the player's locale.
			weightInfo.text = LocalizationManager.GetUIText("UI_EquipmentWeight") + ": " + (equipment.resourceConnection.weightPerUnit / 1000f).ToString("F1", CultureInfo.CreateSpecificCulture("en-US")) + " " + LocalizationManager.GetUIText("KilogramLabel");
			if (equipment.equipmentType == EquipmentType.RangedWeapon) {
				// Bonuses are fractions shown as whole numbers: a rangedDamageBonus of 0.15
				// becomes 15 after multiplying by 100 and rounding.
				primaryBonus.text = LocalizationManager.GetUIText("UI_AttackBonus") + ": " + (Mathf.RoundToInt(equipment.rangedDamageBonus * 100f));
				bonusType.text = LocalizationManager.GetUIText("UI_RangedWeapon");
			} else if (equipment.equipmentType == EquipmentType.MeleeWeapon) {
				primaryBonus.text = LocalizationManager.GetUIText("UI_AttackBonus") + ": " + (Mathf.RoundToInt(equipment.meleeDamageBonus * 100f));
				bonusType.text = LocalizationManager.GetUIText("UI_MeleeWeapon");
				// The two-handed label can only appear for melee weapons. It was hidden above for
				// every other type.
				isTwoHandedLabel.gameObject.SetActive(equipment.isTwoHanded);
				isTwoHandedLabel.text = LocalizationManager.GetUIText("UI_TwoHanded");
			} else if (equipment.equipmentType == EquipmentType.Armor || equipment.equipmentType == EquipmentType.Clothing) {
				primaryBonus.text = LocalizationManager.GetUIText("UI_DefenseBonus") + ": " + (Mathf.RoundToInt(equipment.defenseBonus * 100f));
				bonusType.text = LocalizationManager.GetUIText("UI_Armor");
			}

			// One row is added per cost entry of the item's primary production recipe. Each is
			// cloned from the template item into the recipe content and kept in
			// generatedRecipeItems so the next refresh or slot close can destroy it.
			foreach (ResourceCostTupleSO resourceCostTuple in equipment.resourceConnection.primaryProductionRecipe.cost) {
				GameObject clone = GameObject.Instantiate(selectedEquipmentRecipeItem.gameObject, selectedEquipmentRecipeContent);
				ResourceListItem resourceItem = clone.GetComponent<ResourceListItem>();
				resourceItem.SetResourceType(resourceCostTuple.first.resourceName, resourceCostTuple.second, true, true);
				generatedRecipeItems.Add(resourceItem);
				clone.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Every change to the flag re-checks the right-page tabs, so their state follows unsaved
	/// edits.
	/// </summary>
	private void SetPrioritizedEquipmentModifiedFlag(bool val) {
		prioritizedEquipmentWasModified = val;
		ValidateRightPageSubTypeTabs();
	}
	/// <summary>
	/// Keeps both hands consistent for two-handed items. The hand paired with a slot is RightHand
	/// for LeftHand and LeftHand for any other slot. If the slot held a two-handed item, the paired
	/// hand is cleared first. A new two-handed item is then copied into the paired hand with
	/// isTwoHandedLink set. For example, a two-handed item in RightHand fills LeftHand as a link,
	/// and picking a one-handed item for RightHand later empties LeftHand.
	/// </summary>
	private void SetEquipmentForSlot(EquipmentSlot slot, EquipmentDefinition equipment, bool fromTemplate, bool withoutNotify = false) {
		if (!withoutNotify) {
			SetPrioritizedEquipmentModifiedFlag(true);
			confirmEquipmentChanges.interactable = true;
		}
		if (modifyEquipmentSlotsDictionary[slot].assignedEquipment != null && modifyEquipmentSlotsDictionary[slot].assignedEquipment.isTwoHanded) {
			EquipmentSlot otherSlot = EquipmentSlot.LeftHand;
			if (slot == EquipmentSlot.LeftHand) {
				otherSlot = EquipmentSlot.RightHand;
			}
			modifyEquipmentSlotsDictionary[otherSlot].SetEquipment(null, false, false);
		}
		modifyEquipmentSlotsDictionary[slot].SetEquipment(equipment, fromTemplate, false);
		if (equipment != null && equipment.isTwoHanded) {
			EquipmentSlot otherSlot = EquipmentSlot.LeftHand;
			if (slot == EquipmentSlot.LeftHand) {
				otherSlot = EquipmentSlot.RightHand;
			}
			modifyEquipmentSlotsDictionary[otherSlot].SetEquipment(equipment, fromTemplate, true);
		}
	}
	/// <summary>
	/// Only marks the tab modified. The toggle's value is read when a work group is saved in
	/// StoreEquipmentSettingForSocialGroup.
	/// </summary>
	public void OnIsCavalryValueChanged(bool val) {
		SetPrioritizedEquipmentModifiedFlag(true);
		confirmEquipmentChanges.interactable = true;
	}
	/// <summary>
	/// The target is chosen when confirm is pressed: the person if they use personal preferences,
	/// otherwise the selected work group.
	/// </summary>
	public void OnConfirmEquipmentTemplateChanges() {
		if (selectedNPC != null && selectedNPC.IsUsingImportantPersonPreferredEquipments()) {
			StoreEquipmentSettingToPerson(selectedNPC);
		} else {
			StoreEquipmentSettingForSocialGroup(selectedWorkGroup);
		}
		SetPrioritizedEquipmentModifiedFlag(false);
		confirmEquipmentChanges.interactable = false;
	}
	/// <summary>
	/// Every slot is written, empty ones as null, so a cleared slot replaces the stored preference
	/// for that slot.
	/// </summary>
	private void StoreEquipmentSettingToPerson(WorldNPC npcToSaveTo) {
		foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
			npcToSaveTo.SetImportantPersonPreferredEquipment(keyValuePair.Key, keyValuePair.Value.assignedEquipment);
		}
		SetPrioritizedEquipmentModifiedFlag(false);
		confirmEquipmentChanges.interactable = false;
	}
	private void StoreEquipmentSettingForSocialGroup(WorkGroup socialGroupToSaveTo) {
		// The group keeps the chosen template (which may be null), every slot (empty ones as null)
		// and the cavalry toggle's state.
		socialGroupToSaveTo.linkedEquipmentTemplate = selectedEquipmentTemplate;
		foreach (KeyValuePair<EquipmentSlot, RestrictEquipmentSlotToggle> keyValuePair in modifyEquipmentSlotsDictionary) {
			socialGroupToSaveTo.SetPreferredEquipment(keyValuePair.Key, keyValuePair.Value.assignedEquipment);
		}
		socialGroupToSaveTo.MarkToHaveHorses(isCavalryToggle.isOn);
		SetPrioritizedEquipmentModifiedFlag(false);
		confirmEquipmentChanges.interactable = false;
		// onWorkGroupChanged is raised last, after all of the group's data has been written, so
		// listeners read the saved values.
		NPCManager.instance.onWorkGroupChanged.Invoke(socialGroupToSaveTo);
	}

	#region Family Tree
	/// <summary>
	/// Does nothing without a selected person. The partner, parents and grandparents go into fixed
	/// slots. Siblings, children and grandchildren are added as pooled items under their content
	/// areas.
	/// </summary>
	public void LoadFamilyTreeSubType() {
		if (selectedNPC != null) {
			familyTreeSubTypeContent.gameObject.SetActive(true);

			BaseOrganization npcOriginOrg = selectedNPC.baseNPC.GetOriginOrganization();

			//Spouse
			familyTreePartner.SetNPC(selectedNPC.GetPartner(), true, WorkGroupMembersContentColoringMode.None);

			//Parents
			WorldNPC npcMom = selectedNPC.baseNPC.mom?.worldNPC;
			WorldNPC npcDad = selectedNPC.baseNPC.dad?.worldNPC;
			// Puts the parent who is a direct lineage member of the person's origin organization
			// into the D slot. If mom is outside the lineage and dad is inside, the two swap. If
			// both are inside, dad's membership alone triggers the swap. After this, npcMom holds
			// whoever is shown on the D side.
			if ((npcMom != null && !npcMom.baseNPC.IsDirectLineageMember(npcOriginOrg)) || 
				(npcDad != null && npcDad.baseNPC.IsDirectLineageMember(npcOriginOrg))) {
				WorldNPC temp = npcDad;
				npcDad = npcMom;
				npcMom = temp;
			}
			familyTreeParentD.SetNPC(npcMom, true, WorkGroupMembersContentColoringMode.None);
			familyTreeParentI.SetNPC(npcDad, true, WorkGroupMembersContentColoringMode.None);

			//Grandparents
			WorldNPC npcMomMom = npcMom != null ? npcMom.baseNPC.mom?.worldNPC : null;
			WorldNPC npcMomDad = npcMom != null ? npcMom.baseNPC.dad?.worldNPC : null;
			WorldNPC npcDadMom = npcDad != null ? npcDad.baseNPC.mom?.worldNPC : null;
			WorldNPC npcDadDad = npcDad != null ? npcDad.baseNPC.dad?.worldNPC : null;
			// Same rule within each grandparent pair: the lineage member goes first, into the D
			// position of that pair.
			if ((npcMomMom != null && !npcMomMom.baseNPC.IsDirectLineageMember(npcOriginOrg)) ||
				(npcMomDad != null && npcMomDad.baseNPC.IsDirectLineageMember(npcOriginOrg))) {
				WorldNPC temp = npcMomDad;
				npcMomDad = npcMomMom;
				npcMomMom = temp;
			}
			if ((npcDadMom != null && !npcDadMom.baseNPC.IsDirectLineageMember(npcOriginOrg)) ||
				(npcDadDad != null && npcDadDad.baseNPC.IsDirectLineageMember(npcOriginOrg))) {
				WorldNPC temp = npcDadDad;
				npcDadDad = npcDadMom;
				npcDadMom = temp;
			}
			familyTreeGrandparentDD.SetNPC(npcMomMom, true, WorkGroupMembersContentColoringMode.None);
			familyTreeGrandparentDI.SetNPC(npcMomDad, true, WorkGroupMembersContentColoringMode.None);
			familyTreeGrandparentID.SetNPC(npcDadMom, true, WorkGroupMembersContentColoringMode.None);
			familyTreeGrandparentII.SetNPC(npcDadDad, true, WorkGroupMembersContentColoringMode.None);

			//Siblings
			for (int i = 0; i < selectedNPC.baseNPC.siblings.Count; i++) {
				CreateNPCTreeItem(selectedNPC.baseNPC.siblings[i].worldNPC, familyTreeSiblingsContent, familyTreeSiblingsItems, true);
			}
			//Children
			for (int i = 0; i < selectedNPC.baseNPC.children.Count; i++) {
				CreateNPCTreeItem(selectedNPC.baseNPC.children[i].worldNPC, familyTreeChildrenContent, familyTreeChildrenItems, true);
			}
			//Grandchildren
			for (int i = 0; i < selectedNPC.baseNPC.children.Count; i++) {
				for (int j = 0; j < selectedNPC.baseNPC.children[i].children.Count; j++) {
					CreateNPCTreeItem(selectedNPC.baseNPC.children[i].children[j].worldNPC, familyTreeGrandchildrenContent, familyTreeGrandchildrenItems, true);
				}
			}
		}
	}
	/// <summary>
	/// Takes an item from the pool instead of instantiating one. Reparenting with
	/// worldPositionStays false lets the layout place it, and the item is recorded in the given
	/// collection.
	/// </summary>
	private NPCTreeItem CreateNPCTreeItem(WorldNPC npc, Transform parent, List<NPCTreeItem> collection, bool isLineageTree) {
		NPCTreeItem npcItem = familyTreeItemsPool.GetPooledObject();
		npcItem.gameObject.transform.SetParent(parent, false);
		collection.Add(npcItem);
		npcItem.SetNPC(npc, isLineageTree, WorkGroupMembersContentColoringMode.None);
		return npcItem;
	}
	/// <summary>
	/// Reloads the left page for the clicked relative, using that person's organization and
	/// assigned work group and passing the current selectedSubType.
	/// </summary>
	public void SelectLineageTreeItem(WorldNPC npc) {
		LoadLeftPageData(npc.GetWorldOrganization(), npc, npc.GetAssignedWorkGroup(), null, selectedSubType);
	}
	#endregion
}
