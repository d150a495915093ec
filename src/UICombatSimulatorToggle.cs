/*
 * One selectable entry in the combat simulator: a human, an animal, a piece of equipment or an
 * empty "none" choice, for the left or right side. One of the Set methods fills the icon and the
 * fields that describe the entry. When the toggle is switched on, those stored fields are
 * forwarded to the matching UICombatSimulator callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICombatSimulatorToggle : MonoBehaviour
{
    public UICombatSimulator combatSimulatorScript;
    public Image icon;
    public Toggle toggle;
    public Sprite noneSprite;
    public Sprite humanSprite;
    public EquipmentName equipmentName;
    public EquipmentSlot slotName;
    public AnimalName animalType;
    public bool isNone;
    public bool isLeft;
    public CombatSimulatorToggleType type;
    public enum CombatSimulatorToggleType
    {
        Human,
        Animal,
        Equipment
    }

    public void Awake()
    {
        toggle.onValueChanged.AddListener(OnToggleClicked);
    }
    /// <summary>
    /// Only the icon, type, side and isNone change here. slotName keeps whatever value it already
    /// had, and that is the slot EquipmentNoneSelected receives.
    /// </summary>
    public void SetNone(CombatSimulatorToggleType type, bool isLeft)
    {
        this.icon.sprite = noneSprite;
        this.type = type;
        this.isNone = true;
        this.isLeft = isLeft;
    }
    public void SetAnimal(AnimalName animal, bool isLeft)
    {
        animalType = animal;
        this.icon.sprite = AnimalManager.instance.GetAnimalAsset(animal).animalIcon;
        this.type = CombatSimulatorToggleType.Animal;
        this.isNone = false;
        this.isLeft = isLeft;
    }
    public void SetHuman(bool isLeft)
    {
        this.icon.sprite = this.humanSprite;
        this.type = CombatSimulatorToggleType.Human;
        this.isNone = false;
        this.isLeft=isLeft;
    }
    public void SetEquipment(EquipmentName equipment, EquipmentSlot slot, bool isLeft)
    {
        equipmentName = equipment;
        this.icon.sprite = EconomyManager.instance.GetEquipmentDefinition(equipment).icon;
        this.type = CombatSimulatorToggleType.Equipment;
        this.slotName = slot;
        this.isNone = false;
        this.isLeft = isLeft;
    }
    public void OnToggleClicked(bool val)
    {
        // Only the switch-on event is forwarded, and a false value is ignored. Human entries are
        // checked before isNone. Animal entries report the stored animalType whether or not isNone
        // is set.
        if (val)
        {
            if (type == CombatSimulatorToggleType.Human)
                combatSimulatorScript.HumanTypeSelected(isLeft);
            else if (type == CombatSimulatorToggleType.Equipment && isNone)
                combatSimulatorScript.EquipmentNoneSelected(slotName,isLeft);
            else if (type == CombatSimulatorToggleType.Equipment)
                combatSimulatorScript.EquipmentTypeSelected(equipmentName, slotName, isLeft);
            else if (type == CombatSimulatorToggleType.Animal)
                combatSimulatorScript.AnimalTypeSelected(animalType, isLeft);
        }
    }
}
