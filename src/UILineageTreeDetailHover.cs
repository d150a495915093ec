/*
 * Fills a hover panel for a lineage tree node, read from the tree item on the parent object. A
 * placeholder mark gets a localized missing-partner or missing-unknown name, with the death and
 * gender rows hidden. A real NPC gets a titled name, a death year if dead, and a gender line.
 * Content is set once in Spawn and Refresh does nothing, so the panel does not change while shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILineageTreeDetailHover : MonoBehaviour, IUIHoverItem
{
	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		UINPCLineageTreeItem treeItem = base.transform.parent.GetComponent<UINPCLineageTreeItem>();
		// If both flags are set, the missing-partner text wins.
		if (treeItem.isMissingPartnerMark || treeItem.isMissingUnknownMark)
		{
			if (treeItem.isMissingPartnerMark)
			{
				this.npcName.text = LocalizationManager.GetUIText("LineageTreeMissingPartner");
			}
			else
			{
				this.npcName.text = LocalizationManager.GetUIText("LineageTreeMissingUnknown");
			}
			this.deadIndicator.SetActive(false);
			this.genderType.SetActive(false);
		}
		else
		{
			BaseNPC npc = treeItem.npc;
			this.npcName.text = npc.GetFullNameWithTitle();
			if (!npc.IsAlive())
			{
				this.deadIndicator.SetActive(true);
				// The displayed year is converted from the stored death timestamp through
				// WorldTime.
				this.yearOfDeath.text = WorldTime.GetWorldYearNumber(npc.deathTimestamp).ToString();
			}
			this.genderType.SetActive(true);
			if (npc.gender == Gender.Female)
			{
				this.genderTypeLabel.text = LocalizationManager.GetUIText("NPCGenderLabel") + " " + LocalizationManager.GetUIText("UI_Gender_Female");
			}
			else if (npc.gender == Gender.Male)
			{
				this.genderTypeLabel.text = LocalizationManager.GetUIText("NPCGenderLabel") + " " + LocalizationManager.GetUIText("UI_Gender_Male");
			}
		}
		this.hoverWrapper.localPosition = offset;
		base.gameObject.SetActive(true);
	}

	public void Refresh()
	{
	}

	public RectTransform hoverWrapper;

	public TMP_Text npcName;

	public GameObject deadIndicator;

	public GameObject genderType;

	public TMP_Text genderTypeLabel;

	public TMP_Text yearOfDeath;
}
