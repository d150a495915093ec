/*
 * Toggle for one equipment slot in the population book: it shows the slot's assigned equipment
 * icon or an empty-slot icon, and reports to the book when the slot is switched on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestrictEquipmentSlotToggle : MonoBehaviour
{
	public Toggle toggle;
	public Image toggleBackground;
	public Image equipmentIcon;
	public Sprite normalBackground;
	public Sprite disabledBackground;
	public Sprite noEquipmentIcon;
	public EquipmentSlot usedForSlot;
	public UIPopulationBook populationBook;
	public UITutorialElementGlow elementGlow;
	public EquipmentDefinition assignedEquipment;
	public bool isFromTemplate = false;
	public bool isTwoHandedLink = false;

	public void Awake()
	{
		toggle.onValueChanged.AddListener(OnToggle);
	}

	public void SetEquipment(EquipmentDefinition equipment, bool isFromTemplate, bool isTwoHandedLink)
	{
		this.assignedEquipment = equipment;
		this.isFromTemplate = isFromTemplate;
		this.isTwoHandedLink = isTwoHandedLink;

		// Slots filled from a template or linked to a two-handed item are locked, so the toggle
		// cannot be used and shows the disabled background.
		if (isFromTemplate || isTwoHandedLink)
		{
			toggle.interactable = false;
			toggleBackground.sprite = disabledBackground;
		}
		else
		{
			toggle.interactable = true;
			toggleBackground.sprite = normalBackground;
		}

		if (equipment != null)
		{
			equipmentIcon.sprite = equipment.icon;
		}
		else
		{
			equipmentIcon.sprite = noEquipmentIcon;
		}
	}

	public void OnToggle(bool val)
	{
		// Switching on passes the slot to the book, while switching off is reported without one.
		if (val)
		{
			populationBook.OnChangeEquipmentSlotOn(usedForSlot);
		}
		else
		{
			populationBook.OnChangeEquipmentSlotOff();
		}
	}
}
