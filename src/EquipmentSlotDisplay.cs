/*
 * Draws one equipment slot and tints its background to compare the equipped item against an
 * optional prioritized definition.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentSlotDisplay : MonoBehaviour
{
	public EquipmentSlot equipmentSlotName;
	public EquipmentListItem equipmentListItem;
	public Image slotBackground;
	public Equipment equippedEquipment;
	public EquipmentDefinition prioritizedEquipment;

	public void SetEquipment(Equipment equipment, EquipmentDefinition prioritizedEquipment = null)
	{
		equippedEquipment = equipment;
		this.prioritizedEquipment = prioritizedEquipment;

		equipmentListItem.SetItem(equipment);

		// Red when a priority is set but the slot is empty or holds a different definition, green
		// when it holds the prioritized one, and white when no priority is given.
		if (prioritizedEquipment != null)
		{
			if (equippedEquipment == null || equippedEquipment.equipmentDefinition != prioritizedEquipment)
			{
				slotBackground.color = Color.red;
				return;
			}
		}

		if(prioritizedEquipment != null && equippedEquipment != null && equippedEquipment.equipmentDefinition == prioritizedEquipment)
		{
			slotBackground.color = Color.green;
		}
		else
		{
			slotBackground.color = Color.white;
		}
	}
}
