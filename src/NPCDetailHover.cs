/*
 * Fills an NPC tooltip from the NPCTreeItem on the tooltip's parent info object. An empty slot
 * gets a message chosen by whether it is a lineage tree partner slot, another lineage slot or a
 * position slot. A filled slot shows the full name with title, and in the lineage tree also the
 * gender and, for the dead, the death year.
 */
using UnityEngine;
using TMPro;

public class NPCDetailHover : MonoBehaviour, IUIHoverItem
{
	public new TMP_Text label;
	public RectTransform rectTransform;

	public GameObject deadIndicator;
	public TMP_Text yearOfDeathLabel;
	public void Spawn(Vector2 offset, UIOnHoverTooltip onHoverTooltip)
	{
		rectTransform.anchoredPosition = offset;

		// Reset on every spawn because only a dead NPC in a lineage tree turns it on.
		deadIndicator.SetActive(false);

		UIOnHoverTooltip tooltip = onHoverTooltip;
		// Without a tooltip, parent object or NPCTreeItem the label keeps its prefab text.
		if (tooltip != null && tooltip.parentInfoGameObject != null)
		{
			NPCTreeItem interfaceItem = tooltip.parentInfoGameObject.GetComponent<NPCTreeItem>();
			if (interfaceItem != null)
			{
				if (interfaceItem.npc == null)
				{
					if (interfaceItem.isLineageTreeItem && interfaceItem.isLineageTreePartnerItem)
					{
						label.text = LocalizationManager.GetUIText("LineageTreeMissingPartner");
					}
					else if (interfaceItem.isLineageTreeItem)
					{
						label.text = LocalizationManager.GetUIText("LineageTreeMissingUnknown");
					}
					else
					{
						label.text = LocalizationManager.GetUIText("UI_NoPersonAssignedToPosition");
					}
				}
				else
				{
					string text = interfaceItem.npc.baseNPC.GetFullNameWithTitle();
					if (interfaceItem.isLineageTreeItem)
                    {
						if(interfaceItem.npc.baseNPC.gender == Gender.Female)
                        {
							// Gender goes on its own line under the name; a gender other than
							// female or male adds nothing.
							text += "\r\n" + LocalizationManager.GetUIText("UI_Gender_Female");
						}
						else if (interfaceItem.npc.baseNPC.gender == Gender.Male)
						{
							text += "\r\n" + LocalizationManager.GetUIText("UI_Gender_Male");
						}

						if (!interfaceItem.npc.baseNPC.IsAlive())
						{
							deadIndicator.SetActive(true);
							yearOfDeathLabel.text = WorldTime.GetWorldYearNumber(interfaceItem.npc.baseNPC.deathTimestamp).ToString();
						}
					}
					label.text = text;
				}
			}
		}

		GetComponent<Canvas>().sortingLayerName = "UI";
		rectTransform.localScale = Vector3.one;
	}

	public void Refresh()
	{
	}
}
