/*
 * One selectable choice in the list of equipment for a slot: SetEquipment fills its icon,
 * backgrounds and tooltip, and switching the toggle on passes the assigned equipment to the
 * population book.
 */
using UnityEngine;
using UnityEngine.UI;
public class EquipmentForSlotToggle : MonoBehaviour
{
	public Toggle toggle;
	public EquipmentDefinition assignedEquipment;
	public Image icon;
	public Image backgroundOff;
	public Image backgroundOn;
	public Sprite normalBackgroundOff;
	public Sprite normalBackgroundOn;
	public Sprite noEquipmentBackgroundOff;
	public Sprite noEquipmentBackgroundOn;
	public UITutorialElementGlow elementGlow;
	public UIPopulationBook populationBook;
	public UIOnHoverTooltip onHoverTooltip;

	public void Awake()
	{
		toggle.onValueChanged.AddListener(OnToggle);
	}

	public void SetEquipment(EquipmentDefinition equipment)
	{
		assignedEquipment = equipment;

		icon.gameObject.SetActive(equipment != null);

		// A null equipment is a valid "no equipment" choice: the icon is hidden, the empty-slot
		// backgrounds are used and the tooltip falls back to text by key.
		if (equipment == null)
		{
			backgroundOff.sprite = noEquipmentBackgroundOff;
			backgroundOn.sprite = noEquipmentBackgroundOn;
			onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.TextByKey;
		}
		else
		{
			onHoverTooltip.displayType = UIOnHoverTooltipDisplayType.EquipmentName;
			onHoverTooltip.SetEquipmentName(equipment.equipmentName);
			backgroundOff.sprite = normalBackgroundOff;
			backgroundOn.sprite = normalBackgroundOn;
			icon.sprite = equipment.icon;
		}
	}

	public void OnToggle(bool val)
	{
		// Switching off does nothing, so the population book only hears of selections, including a
		// null assignment.
		if (val)
		{
			populationBook.OnEquipmentForSlotSelected(assignedEquipment);
		}
	}
}
