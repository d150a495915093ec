/*
 * Runs a two-column combat calculator. Init builds mirrored lists of toggles for each side: human
 * or each animal, and a None plus every non-animal equipment item per gear slot. It also wires the
 * stat sliders, trained toggles and hit buttons, then starts both sides as humans with no gear.
 * The type, equipment, slider and trained callbacks store each side's stat ranges, stats and gear
 * in fields. OnLeftPow and OnRightPow read one side as attacker and the other as defender, price
 * one attack through AIAgent.CalculateHitDamage, and turn it into attacks and seconds to kill.
 * Once both sides have a time above zero, each press also names the side with the shorter time as
 * winner.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The left and right fields mirror each other one for one; every method picks its side with an
/// isLeft flag or by being the Left or Right variant.
/// </summary>
public class UICombatSimulator : MonoBehaviour, IUIDialogue
{
	/// <summary>
	/// Desk screen script that Open, IsCached and Close all forward to.
	/// </summary>
	public UIDeskScreen UIDeskScreenScript;
    /// <summary>
    /// Template cloned for every choice toggle; Init activates each clone itself, so the template
    /// can stay inactive.
    /// </summary>
    public GameObject togglePrefab;
    /// <summary>
    /// Written only by the two Pow handlers, and only once the opposite side already has a kill
    /// time above zero.
    /// </summary>
    public TMP_Text winnerText;

    /// <summary>
    /// These Transforms are parents for the toggles Init creates, and each must carry a
    /// ToggleGroup, which Init assigns so one choice per column stays on; Head items and the helmet
    /// None toggle go under leftCape.
    /// </summary>
    [Header("Left")]
    public Transform leftType;
    public Transform leftWeapon;
    public Transform leftShield;
    public Transform leftArmor;
    public Transform leftCape;
    public Transform leftShoes;
    /// <summary>
    /// Slider positions are mapped onto the side's current min–max range by the slider handlers;
    /// they are not the stat values themselves.
    /// </summary>
    public Slider leftSTR, leftDEX, leftINT;
    public TMP_Text leftSTRVal, leftDEXVal, leftINTVal;
    public Toggle leftTrained;
    public TMP_Text leftOutcomeOfHit;
    public Button leftHit;
    /// <summary>
    /// Only while this is true does the side store equipment picks, get weapon attack bonuses and
    /// add gear defense when it is the defender.
    /// </summary>
    [MReadOnly] public bool leftIsHuman;
    /// <summary>
    /// Asset of the chosen animal, or null while the side is human; OnLeftPow returns at once when
    /// the side is neither human nor has an asset.
    /// </summary>
    [MReadOnly] public AnimalAsset leftIsSelectedAnimal;
    /// <summary>
    /// Stat values after mapping; DEX and STR feed the combat math, INT is only shown in its label.
    /// </summary>
    [MReadOnly] public int leftSTRValue, leftDEXValue, leftINTValue;
    [MReadOnly] public bool leftIsTrained;
    /// <summary>
    /// Null means None in that slot; the weapon is filed under LeftHand and the shield under
    /// RightHand.
    /// </summary>
    [MReadOnly] public EquipmentDefinition leftSelectedHelmet, leftSelectedArmor, leftSelectedShoes, leftSelectedWeapon, leftSelectedShield;
    /// <summary>
    /// x is the minimum and y the maximum; humanMinMaxStat for a human, the asset's ranges for an
    /// animal.
    /// </summary>
    [MReadOnly] public Vector2Int leftMinMaxSTR, leftMinMaxDEX, leftMinMaxINT;
    /// <summary>
    /// Zero until OnLeftPow first computes it; OnRightPow compares against it to pick a winner.
    /// </summary>
    [MReadOnly] float leftSecondsToKill = 0f;
    private UICombatSimulatorToggle leftHumanToggle;
    /// <summary>
    /// Kept so the code can force a slot back to None, as AnimalTypeSelected and
    /// EquipmentTypeSelected do.
    /// </summary>
    private UICombatSimulatorToggle leftHelmetNoneToggle, leftArmorNoneToggle, leftShoesNoneToggle, leftWeaponNoneToggle, leftShieldNoneToggle;

    /// <summary>
    /// Right-side fields, identical in role to the Left ones above.
    /// </summary>
    [Header("Right")]
    public Transform rightType;
    public Transform rightWeapon;
    public Transform rightShield;
    public Transform rightArmor;
    public Transform rightCape;
    public Transform rightShoes;
    public Slider rightSTR, rightDEX, rightINT;
    public TMP_Text rightSTRVal, rightDEXVal, rightINTVal;
    public Toggle rightTrained;
    public TMP_Text rightOutcomeOfHit;
    public Button rightHit;
    [MReadOnly] public bool rightIsHuman;
    [MReadOnly] public AnimalAsset rightIsSelectedAnimal;
    [MReadOnly] public int rightSTRValue, rightDEXValue, rightINTValue;
    [MReadOnly] public bool rightIsTrained;
    [MReadOnly] public EquipmentDefinition rightSelectedHelmet, rightSelectedArmor, rightSelectedShoes, rightSelectedWeapon, rightSelectedShield;
    [MReadOnly] public Vector2Int rightMinMaxSTR, rightMinMaxDEX, rightMinMaxINT;
    [MReadOnly] float rightSecondsToKill = 0f;
    private UICombatSimulatorToggle rightHumanToggle;
    private UICombatSimulatorToggle rightHelmetNoneToggle, rightArmorNoneToggle, rightShoesNoneToggle, rightWeaponNoneToggle, rightShieldNoneToggle;
    /// <summary>
    /// (1, maxStatPoints), built in Init and shared by both sides whenever they are human.
    /// </summary>
    private Vector2Int humanMinMaxStat;
    // interface methods
    public void Open()
    {
        // Opening only renders the desk screen; the column contents built by Init stay as they
        // were.
        UIDeskScreenScript.Render();
	}
	public UnityEngine.GameObject GetParentGameObject()
    {
        return this.gameObject;
    }
    public bool IsCached()
    {
        // Caching state belongs to the desk screen script, not to this component.
        return UIDeskScreenScript.isCached;
    }
    public void InitForCache()
    {
    }
    /// <summary>
    /// Must run once before any other callback, since it creates the human and None toggles the
    /// other methods dereference; calling it again would add a second set of toggles and a second
    /// copy of every listener.
    /// </summary>
    public void Init()
    {
        int maxStat = GameManager.instance.gameSettings.maxStatPoints;
        // Humans range from 1 up to the game's maxStatPoints on every stat.
        humanMinMaxStat = new Vector2Int(1, maxStat);
        GameObject o;
        // types
        o = Instantiate(togglePrefab.gameObject, leftType);
        o.gameObject.SetActive(true);
        leftHumanToggle = o.GetComponent<UICombatSimulatorToggle>();
        // The bool matches the side: every toggle under a left Transform gets true and every right
        // one false.
        leftHumanToggle.SetHuman(true);
        leftHumanToggle.toggle.group = leftType.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, rightType);
        o.gameObject.SetActive(true);
        rightHumanToggle = o.GetComponent<UICombatSimulatorToggle>();
        rightHumanToggle.SetHuman(false);
        rightHumanToggle.toggle.group = rightType.GetComponent<ToggleGroup>();
        // left none
        o = Instantiate(togglePrefab.gameObject, leftArmor);
        o.gameObject.SetActive(true);
        leftArmorNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        leftArmorNoneToggle.slotName = EquipmentSlot.Body;
        leftArmorNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, true);
        leftArmorNoneToggle.toggle.group = leftArmor.GetComponent<ToggleGroup>();
        // The Head slot's None toggle sits in the cape column, the same column Head items are put
        // in below.
        o = Instantiate(togglePrefab.gameObject, leftCape);
        o.gameObject.SetActive(true);
        leftHelmetNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        leftHelmetNoneToggle.slotName = EquipmentSlot.Head;
        leftHelmetNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, true);
        leftHelmetNoneToggle.toggle.group = leftCape.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, leftShoes);
        o.gameObject.SetActive(true);
        leftShoesNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        leftShoesNoneToggle.slotName = EquipmentSlot.Feet;
        leftShoesNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, true);
        leftShoesNoneToggle.toggle.group = leftShoes.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, leftWeapon);
        o.gameObject.SetActive(true);
        leftWeaponNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        // The weapon None is tagged LeftHand and the shield None RightHand, the same slot values
        // the item toggles receive below.
        leftWeaponNoneToggle.slotName = EquipmentSlot.LeftHand;
        leftWeaponNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, true);
        leftWeaponNoneToggle.toggle.group = leftWeapon.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, leftShield);
        o.gameObject.SetActive(true);
        leftShieldNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        leftShieldNoneToggle.slotName = EquipmentSlot.RightHand;
        leftShieldNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, true);
        leftShieldNoneToggle.toggle.group = leftShield.GetComponent<ToggleGroup>();
        // right none
        o = Instantiate(togglePrefab.gameObject, rightArmor);
        o.gameObject.SetActive(true);
        rightArmorNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        rightArmorNoneToggle.slotName = EquipmentSlot.Body;
        // Right-side None toggles repeat the left set with the side flag false.
        rightArmorNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, false);
        rightArmorNoneToggle.toggle.group = rightArmor.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, rightCape);
        o.gameObject.SetActive(true);
        rightHelmetNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        rightHelmetNoneToggle.slotName = EquipmentSlot.Head;
        rightHelmetNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, false);
        rightHelmetNoneToggle.toggle.group = rightCape.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, rightShoes);
        o.gameObject.SetActive(true);
        rightShoesNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        rightShoesNoneToggle.slotName = EquipmentSlot.Feet;
        rightShoesNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, false);
        rightShoesNoneToggle.toggle.group = rightShoes.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, rightWeapon);
        o.gameObject.SetActive(true);
        rightWeaponNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        rightWeaponNoneToggle.slotName = EquipmentSlot.LeftHand;
        rightWeaponNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, false);
        rightWeaponNoneToggle.toggle.group = rightWeapon.GetComponent<ToggleGroup>();
        o = Instantiate(togglePrefab.gameObject, rightShield);
        o.gameObject.SetActive(true);
        rightShieldNoneToggle = o.GetComponent<UICombatSimulatorToggle>();
        rightShieldNoneToggle.slotName = EquipmentSlot.RightHand;
        rightShieldNoneToggle.SetNone(UICombatSimulatorToggle.CombatSimulatorToggleType.Equipment, false);
        rightShieldNoneToggle.toggle.group = rightShield.GetComponent<ToggleGroup>();

        // equipment
        foreach (EquipmentName e in Enum.GetValues(typeof(EquipmentName)))
        {
            if (e != EquipmentName.None)
            {
                EquipmentDefinition eq = EconomyManager.instance.GetEquipmentDefinition(e);
                if (eq != null && !eq.isAnimalEquipment)
                {
                    Transform parent = null;
                    EquipmentSlot slot = eq.equipmentSlot;
                    // Column chosen by slot; Body, Feet and Head keep their own slot tag.
                    if (eq.equipmentSlot == EquipmentSlot.Body)
                    {
                        parent = leftArmor;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.Feet)
                    {
                        parent = leftShoes;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.Head)
                    {
                        parent = leftCape;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.LeftHand || (eq.equipmentSlot == EquipmentSlot.RightHand && eq.defenseBonus > 0))
                    {
                        parent = leftShield;
                        slot = EquipmentSlot.RightHand;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.LeftHand || eq.equipmentSlot == EquipmentSlot.RightHand)
                    {
                        parent = leftWeapon;
                        slot = EquipmentSlot.LeftHand;
                    }
                    // Items in any slot other than the five handled get no toggle.
                    if (parent != null)
                    {
                        o = Instantiate(togglePrefab.gameObject, parent);
                        o.gameObject.SetActive(true);
                        UICombatSimulatorToggle toggle = o.GetComponent<UICombatSimulatorToggle>();
                        toggle.SetEquipment(eq.equipmentName, slot, true);
                        toggle.toggle.group = parent.GetComponent<ToggleGroup>();
                    }
                }
            }
        }
        // Same pass for the right column, with the side flag false.
        foreach (EquipmentName e in Enum.GetValues(typeof(EquipmentName)))
        {
            if (e != EquipmentName.None)
            {
                EquipmentDefinition eq = EconomyManager.instance.GetEquipmentDefinition(e);
                if (eq != null && !eq.isAnimalEquipment)
                {
                    Transform parent = null;
                    EquipmentSlot slot = eq.equipmentSlot;
                    if (eq.equipmentSlot == EquipmentSlot.Body)
                    {
                        parent = rightArmor;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.Feet)
                    {
                        parent = rightShoes;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.Head)
                    {
                        parent = rightCape;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.LeftHand || (eq.equipmentSlot == EquipmentSlot.RightHand && eq.defenseBonus > 0))
                    {
                        parent = rightShield;
                        slot = EquipmentSlot.RightHand;
                    }
                    else if (eq.equipmentSlot == EquipmentSlot.LeftHand || eq.equipmentSlot == EquipmentSlot.RightHand)
                    {
                        parent = rightWeapon;
                        slot = EquipmentSlot.LeftHand;
                    }
                    if (parent != null)
                    {
                        o = Instantiate(togglePrefab.gameObject, parent);
                        o.gameObject.SetActive(true);
                        UICombatSimulatorToggle toggle = o.GetComponent<UICombatSimulatorToggle>();
                        toggle.SetEquipment(eq.equipmentName, slot, false);
                        toggle.toggle.group = parent.GetComponent<ToggleGroup>();
                    }
                }
            }
        }

        // animals
        foreach (AnimalName a in Enum.GetValues(typeof(AnimalName)))
        {
            if (a != AnimalName.Undefined)
            {
                AnimalAsset am = AnimalManager.instance.GetAnimalAsset(a);
                if (am != null)
                {
                    Transform parent = leftType;
                    o = Instantiate(togglePrefab.gameObject, parent);
                    o.gameObject.SetActive(true);
                    UICombatSimulatorToggle toggle = o.GetComponent<UICombatSimulatorToggle>();
                    toggle.SetAnimal(am.animalName, true);
                    toggle.toggle.group = parent.GetComponent<ToggleGroup>();
                }
            }
        }
        // Same animal list for the right type column.
        foreach (AnimalName a in Enum.GetValues(typeof(AnimalName)))
        {
            if (a != AnimalName.Undefined)
            {
                AnimalAsset am = AnimalManager.instance.GetAnimalAsset(a);
                if (am != null)
                {
                    Transform parent = rightType;
                    o = Instantiate(togglePrefab.gameObject, parent);
                    o.gameObject.SetActive(true);
                    UICombatSimulatorToggle toggle = o.GetComponent<UICombatSimulatorToggle>();
                    toggle.SetAnimal(am.animalName, false);
                    toggle.toggle.group = parent.GetComponent<ToggleGroup>();
                }
            }
        }

        // sliders
        leftSTR.onValueChanged.AddListener(OnLeftSTRSliderChanged);
        leftDEX.onValueChanged.AddListener(OnLeftDEXSliderChanged);
        leftINT.onValueChanged.AddListener(OnLeftINTSliderChanged);
        rightSTR.onValueChanged.AddListener(OnRightSTRSliderChanged);
        rightDEX.onValueChanged.AddListener(OnRightDEXSliderChanged);
        rightINT.onValueChanged.AddListener(OnRightINTSliderChanged);
        // IsTrained
        leftTrained.onValueChanged.AddListener(LeftIsTrainedToggle);
        rightTrained.onValueChanged.AddListener(RightIsTrainedToggle);
        // Pow
        leftHit.onClick.AddListener(OnLeftPow);
        rightHit.onClick.AddListener(OnRightPow);

        // set to human for both sides
        leftHumanToggle.toggle.isOn = true;
        leftArmorNoneToggle.toggle.isOn = true;
        leftHelmetNoneToggle.toggle.isOn = true;
        leftShieldNoneToggle.toggle.isOn = true;
        leftShoesNoneToggle.toggle.isOn = true;
        leftWeaponNoneToggle.toggle.isOn = true;
        rightHumanToggle.toggle.isOn = true;
        rightArmorNoneToggle.toggle.isOn = true;
        rightHelmetNoneToggle.toggle.isOn = true;
        rightShieldNoneToggle.toggle.isOn = true;
        rightShoesNoneToggle.toggle.isOn = true;
        rightWeaponNoneToggle.toggle.isOn = true;
        // trained to false
        leftTrained.isOn = false;
        leftIsTrained = false;
        rightTrained.isOn = false;
        rightIsTrained = false;
    }
    /// <summary>
    /// Treats val as a 0–1 fraction of the current range: with range (1,10) and val 0.25, 1 +
    /// 9×0.25 = 3.25 rounds to 3; val 0 gives 1 and val 1 gives 10.
    /// </summary>
    public void OnLeftSTRSliderChanged(float val)
    {
        leftSTRValue = Mathf.RoundToInt(leftMinMaxSTR.x + (leftMinMaxSTR.y - leftMinMaxSTR.x) * val);
        leftSTRVal.text = leftSTRValue.ToString();
    }
    /// <summary>
    /// Same mapping for DEX, which drives hit chance, attack cooldown, defence against the other
    /// side and, with a ranged weapon, damage in place of STR.
    /// </summary>
    public void OnLeftDEXSliderChanged(float val)
    {
        leftDEXValue = Mathf.RoundToInt(leftMinMaxDEX.x + (leftMinMaxDEX.y - leftMinMaxDEX.x) * val);
        leftDEXVal.text = leftDEXValue.ToString();
    }
    /// <summary>
    /// Same mapping for INT; neither Pow handler reads the value.
    /// </summary>
    public void OnLeftINTSliderChanged(float val)
    {
        leftINTValue = Mathf.RoundToInt(leftMinMaxINT.x + (leftMinMaxINT.y - leftMinMaxINT.x) * val);
        leftINTVal.text = leftINTValue.ToString();
    }
    /// <summary>
    /// Right-side copies of the three mappings above.
    /// </summary>
    public void OnRightSTRSliderChanged(float val)
    {
        rightSTRValue = Mathf.RoundToInt(rightMinMaxSTR.x + (rightMinMaxSTR.y - rightMinMaxSTR.x) * val);
        rightSTRVal.text = rightSTRValue.ToString();
    }
    public void OnRightDEXSliderChanged(float val)
    {
        rightDEXValue = Mathf.RoundToInt(rightMinMaxDEX.x + (rightMinMaxDEX.y - rightMinMaxDEX.x) * val);
        rightDEXVal.text = rightDEXValue.ToString();
    }
    public void OnRightINTSliderChanged(float val)
    {
        rightINTValue = Mathf.RoundToInt(rightMinMaxINT.x + (rightMinMaxINT.y - rightMinMaxINT.x) * val);
        rightINTVal.text = rightINTValue.ToString();
    }
    /// <summary>
    /// Read by OnLeftPow, where a human side adds fightingSkillAttackBonus once more when trained.
    /// </summary>
    public void LeftIsTrainedToggle(bool val)
    {
        leftIsTrained = val;
    }
    /// <summary>
    /// Read by OnRightPow in the same way.
    /// </summary>
    public void RightIsTrainedToggle(bool val)
    {
        rightIsTrained = val;
    }
    /// <summary>
    /// Switches a side to human: clears the animal, resets all three ranges to humanMinMaxStat and
    /// recomputes the stats from the current slider positions so the labels follow the new range.
    /// Equipment picks are kept.
    /// </summary>
    public void HumanTypeSelected(bool isLeft)
    {
        if (isLeft)
        {
            leftIsHuman = true;
            leftIsSelectedAnimal = null;
            leftMinMaxSTR = humanMinMaxStat;
            leftMinMaxDEX = humanMinMaxStat;
            leftMinMaxINT = humanMinMaxStat;
            OnLeftSTRSliderChanged(leftSTR.value);
            OnLeftDEXSliderChanged(leftDEX.value);
            OnLeftINTSliderChanged(leftINT.value);
        }
        else
        {
            rightIsHuman = true;
            rightIsSelectedAnimal = null;
            rightMinMaxSTR = humanMinMaxStat;
            rightMinMaxDEX = humanMinMaxStat;
            rightMinMaxINT = humanMinMaxStat;
            OnRightSTRSliderChanged(rightSTR.value);
            OnRightDEXSliderChanged(rightDEX.value);
            OnRightINTSliderChanged(rightINT.value);
        }
    }
    /// <summary>
    /// Switches a side to an animal: first turns on every slot's None toggle, then loads the asset
    /// and its three ranges and recomputes each stat from the slider's normalized position; a STR
    /// slider at 0.5 with range (4,8) gives 4 + 4×0.5 = 6.
    /// </summary>
    public void AnimalTypeSelected(AnimalName animal, bool isLeft)
    {
        if (isLeft)
        {
            // Forcing None here means an animal side shows no gear.
            leftArmorNoneToggle.toggle.isOn = true;
            leftHelmetNoneToggle.toggle.isOn = true;
            leftShieldNoneToggle.toggle.isOn = true;
            leftWeaponNoneToggle.toggle.isOn = true;
            leftShoesNoneToggle.toggle.isOn = true;
            leftIsHuman = false;
            // Asset for the chosen name; the three ranges below are read straight from it.
            leftIsSelectedAnimal = AnimalManager.instance.GetAnimalAsset(animal);
            leftMinMaxSTR = leftIsSelectedAnimal.minMaxSTR;
            leftMinMaxDEX = leftIsSelectedAnimal.minMaxDEX;
            leftMinMaxINT = leftIsSelectedAnimal.minMaxINT;
            OnLeftSTRSliderChanged(leftSTR.normalizedValue);
            OnLeftDEXSliderChanged(leftDEX.normalizedValue);
            OnLeftINTSliderChanged(leftINT.normalizedValue);
        }
        else
        {
            rightArmorNoneToggle.toggle.isOn = true;
            rightHelmetNoneToggle.toggle.isOn = true;
            rightShieldNoneToggle.toggle.isOn = true;
            rightWeaponNoneToggle.toggle.isOn = true;
            rightShoesNoneToggle.toggle.isOn = true;
            rightIsHuman = false;
            rightIsSelectedAnimal = AnimalManager.instance.GetAnimalAsset(animal);
            rightMinMaxSTR = rightIsSelectedAnimal.minMaxSTR;
            rightMinMaxDEX = rightIsSelectedAnimal.minMaxDEX;
            rightMinMaxINT = rightIsSelectedAnimal.minMaxINT;
            OnRightSTRSliderChanged(rightSTR.normalizedValue);
            OnRightDEXSliderChanged(rightDEX.normalizedValue);
            OnRightINTSliderChanged(rightINT.normalizedValue);
        }
    }
    /// <summary>
    /// Clears the stored item for one slot: Body armor, Feet shoes, Head helmet, LeftHand weapon,
    /// RightHand shield; any other slot leaves every field as it is.
    /// </summary>
    public void EquipmentNoneSelected(EquipmentSlot slot, bool isLeft)
    {
        if (isLeft)
        {
            if (slot == EquipmentSlot.Body)
                leftSelectedArmor = null;
            else if (slot == EquipmentSlot.Feet)
                leftSelectedShoes = null;
            else if (slot == EquipmentSlot.Head)
                leftSelectedHelmet = null;
            else if (slot == EquipmentSlot.LeftHand)
                leftSelectedWeapon = null;
            else if (slot == EquipmentSlot.RightHand)
                leftSelectedShield = null;
        }
        else
        {
            if (slot == EquipmentSlot.Body)
                rightSelectedArmor = null;
            else if (slot == EquipmentSlot.Feet)
                rightSelectedShoes = null;
            else if (slot == EquipmentSlot.Head)
                rightSelectedHelmet = null;
            else if (slot == EquipmentSlot.LeftHand)
                rightSelectedWeapon = null;
            else if (slot == EquipmentSlot.RightHand)
                rightSelectedShield = null;
        }
    }
    /// <summary>
    /// On a non-human side, a pick is undone by turning that slot's None toggle back on, so animals
    /// carry no gear; on a human side the definition is looked up and stored by slot.
    /// </summary>
    public void EquipmentTypeSelected(EquipmentName equipment, EquipmentSlot slot, bool isLeft)
    {
        if (isLeft)
        {
            if (!leftIsHuman)
            {
                if (slot == EquipmentSlot.Body)
                    leftArmorNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.Head)
                    leftHelmetNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.Feet)
                    leftShoesNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.LeftHand)
                    leftWeaponNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.RightHand)
                    leftShieldNoneToggle.toggle.isOn = true;
            }
            else
            {
                // Only a human side stores the chosen definition, by slot: the simulator's weapon
                // toggles carry LeftHand and its shield toggles RightHand, as for a non-human above.
                EquipmentDefinition def = EconomyManager.instance.GetEquipmentDefinition(equipment);
                if (slot == EquipmentSlot.Body)
                    leftSelectedArmor = def;
                else if (slot == EquipmentSlot.Feet)
                    leftSelectedShoes = def;
                else if (slot == EquipmentSlot.Head)
                    leftSelectedHelmet = def;
                else if (slot == EquipmentSlot.LeftHand)
                    leftSelectedWeapon = def;
                else if (slot == EquipmentSlot.RightHand)
                    leftSelectedShield = def;
            }
        }
        else
        {
            // Same rule for the right side.
            if (!rightIsHuman)
            {
                if (slot == EquipmentSlot.Body)
                    rightArmorNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.Head)
                    rightHelmetNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.Feet)
                    rightShoesNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.LeftHand)
                    rightWeaponNoneToggle.toggle.isOn = true;
                else if (slot == EquipmentSlot.RightHand)
                    rightShieldNoneToggle.toggle.isOn = true;
            }
            else
            {
                // Same slot-to-field mapping as the left branch.
                EquipmentDefinition def = EconomyManager.instance.GetEquipmentDefinition(equipment);
                if (slot == EquipmentSlot.Body)
                    rightSelectedArmor = def;
                else if (slot == EquipmentSlot.Feet)
                    rightSelectedShoes = def;
                else if (slot == EquipmentSlot.Head)
                    rightSelectedHelmet = def;
                else if (slot == EquipmentSlot.LeftHand)
                    rightSelectedWeapon = def;
                else if (slot == EquipmentSlot.RightHand)
                    rightSelectedShield = def;
            }
        }
    }
    /// <summary>
    /// Prices one attack by the left side on the right side. It picks the attack stat and bonuses,
    /// takes the defender's DEX and gear, and gets damage from AIAgent.CalculateHitDamage. Hit
    /// chance, cooldown and crit settings then turn that damage into attacks and seconds to kill.
    /// </summary>
    public void OnLeftPow()
    {
        // With no human and no animal chosen, nothing is computed and the old text and time stay.
        if (!leftIsHuman && leftIsSelectedAnimal == null)
            return;

        // Humans use the shared flatMeleeDamage; an animal uses its own asset's value.
        float attackFlatDamage = 0;
        if (leftIsHuman)
            attackFlatDamage = AIManager.instance.fightingData.flatMeleeDamage;
        else
            attackFlatDamage = leftIsSelectedAnimal.flatMeleeDamage;
        // A weapon with rangedDamageBonus above zero makes DEX the damage stat instead of STR.
        int strValue;
        if (leftSelectedWeapon != null && leftSelectedWeapon.rangedDamageBonus > 0f)
            strValue = leftDEXValue;
        else
            strValue = leftSTRValue;
        // Only humans get an attack bonus: a ranged weapon gives rangedDamageBonus, a melee weapon
        // meleeDamageBonus, and no weapon fightingSkillAttackBonus; training adds
        // fightingSkillAttackBonus again, so a trained unarmed human gets it twice. An animal
        // stays at 0.
        float bonusAttack = 0f;
        if (leftIsHuman)
        {           
            if (leftSelectedWeapon != null && leftSelectedWeapon.rangedDamageBonus > 0f)
                bonusAttack += leftSelectedWeapon.rangedDamageBonus;
            else if (leftSelectedWeapon != null)
                bonusAttack += leftSelectedWeapon.meleeDamageBonus;
            else
                bonusAttack += AIManager.instance.fightingData.fightingSkillAttackBonus;
            if (leftIsTrained)
                bonusAttack += AIManager.instance.fightingData.fightingSkillAttackBonus;
        }
        // The right side defends with its DEX whatever it is; flat defense and the summed
        // defenseBonus of its five gear pieces apply only when it is human, so an animal defends
        // with zeros.
        float defenseFlatDamage = 0;
        int dexValue = rightDEXValue;
        float bonusDefense = 0;
        if (rightIsHuman)
        {
            defenseFlatDamage = AIManager.instance.fightingData.flatDefense;
            if (rightSelectedArmor != null)
                bonusDefense += rightSelectedArmor.defenseBonus;
            if (rightSelectedHelmet != null)
                bonusDefense += rightSelectedHelmet.defenseBonus;
            if (rightSelectedShield != null)
                bonusDefense += rightSelectedShield.defenseBonus;
            if (rightSelectedWeapon != null)
                bonusDefense += rightSelectedWeapon.defenseBonus;
            if (rightSelectedShoes != null)
                bonusDefense += rightSelectedShoes.defenseBonus;
        }       
        // The simulator models no potions, so this bonus is always 0.
        float potionDefenseBonus = 0;
        // hit outcome
        float hitOutcome = AIAgent.CalculateHitDamage(attackFlatDamage, strValue, bonusAttack, defenseFlatDamage, dexValue, bonusDefense, potionDefenseBonus, 
            (leftSelectedWeapon == null || leftSelectedWeapon.rangedDamageBonus == 0f), out float minDmg, out float maxDmg);
        // hit chance
        float hitChance = AIManager.instance.fightingData.meleeHitFlatChance 
            + AIManager.instance.fightingData.meleeHitStatsChance * ((float)leftDEXValue / GameManager.instance.gameSettings.maxStatPoints);
        // hit speed
        float minAttackCD = AIManager.instance.fightingData.attackCooldownFlatSeconds;
        float deltaCD = AIManager.instance.fightingData.attackCooldownStatsSeconds;
        // Cooldown falls linearly with DEX: flat 1, stats 1 and DEX 5 of 10 give 1 + 1×(1 − 0.5) =
        // 1.5 seconds; DEX 10 gives the flat 1 second.
        float attackCooldown = minAttackCD + deltaCD * (1f - (float)leftDEXValue / GameManager.instance.gameSettings.maxStatPoints);
        // ctr rate
        float critRate = AIManager.instance.fightingData.criticalHitChance;
        // Crit chance and multiplier are flat, unlike the hit chance above, which climbs with
        // attacker DEX: flat 0.5 and stats 0.4 at DEX 5 of 10 give 0.5 + 0.4×0.5 = 0.7.
        float critMultiplier = AIManager.instance.fightingData.criticalHitMultiplier;
        // how many hits to kill - those that give damage - statistically
        float averageHitsToKill = 0f;
        // expected number of hits to kill with any combination - statically expected
        int expectedNumberOfHitsToKill = 0;
        // Zero damage means only crits count, priced at criticalHitMinDamage times the multiplier:
        // min 0.05 and multiplier 2 give 0.1 per crit, 10 crits, and with hit chance 0.5 and crit
        // rate 0.1, 10×2×10 = 200 attacks.
        if (hitOutcome == 0)
        {
            // this is cheating as crits dont have a minimum damage :/
            float damagePerCrit = AIManager.instance.fightingData.criticalHitMinDamage * critMultiplier;
            // Stored in a float but always holds a whole number from CeilToInt.
            averageHitsToKill = Mathf.CeilToInt(1f / damagePerCrit);
            expectedNumberOfHitsToKill = Mathf.CeilToInt(averageHitsToKill * (1f / hitChance) * (1f / critRate));
        }
        else
        {
            // hitOutcome is read as a fraction of max HP: 0.3 gives ceil(3.33) = 4 hits, and hit
            // chance 0.8 raises that to ceil(4×1.25) = 5 attacks.
            averageHitsToKill = Mathf.CeilToInt(1f / hitOutcome);
            expectedNumberOfHitsToKill = Mathf.CeilToInt(averageHitsToKill * (1f / hitChance));
            // Expected crits shorten the count, never below one: with 5 attacks, crit rate 0.1 and
            // multiplier 2, 5×0.2 = 1, so 5 − 1 = 4 attacks; at cooldown 1.5 that is 6 seconds.
            expectedNumberOfHitsToKill = Mathf.Max(1, expectedNumberOfHitsToKill - Mathf.RoundToInt(expectedNumberOfHitsToKill * critRate * critMultiplier));
            // we need to make sure the exact amount hits all hits with standard damage - that is average hits
        }
        // average time to kill without any modifiers
        leftSecondsToKill = expectedNumberOfHitsToKill * attackCooldown;
        // Percentages are rounded from fractions, and the word critical marks the zero-damage case
        // where the hit count is in crits.
        leftOutcomeOfHit.text 
            = minDmg.ToString("F2") + " - " + maxDmg.ToString("F2") + " = " + hitOutcome.ToString("F2")
            + "\n That is " + Mathf.RoundToInt(100f * hitOutcome).ToString() + "% of max HP"
            + "\n Hit chance " + Mathf.RoundToInt(100f * hitChance / 1f).ToString() + "%"
            + "\n Crit chance " + Mathf.RoundToInt(100f * critRate / 1f).ToString() + "%"
            + "\n " + averageHitsToKill.ToString() + (hitOutcome == 0 ? " critical" : "") + " hits to kill"
            + "\n " + expectedNumberOfHitsToKill.ToString() + " attacks to kill"
            + "\n With attack speed " + attackCooldown.ToString("F2")
            + "\n Dead in " + leftSecondsToKill.ToString() + " seconds";
        // A winner appears only once the right side has a time above zero; the smaller time wins
        // and equal times draw. Each time is the one from that side's last press, so settings
        // changed since then are not reflected until its button is pressed again.
        if (rightSecondsToKill > 0)
        {
            if (leftSecondsToKill < rightSecondsToKill)
                winnerText.text = "LEFT WINS!!!";
            else if (leftSecondsToKill > rightSecondsToKill)
                winnerText.text = "RIGHT WINS!!!";
            else
                winnerText.text = "IT'S A DRAW!!!";
        }
    }
    /// <summary>
    /// Mirror of OnLeftPow with the sides swapped: the right side attacks and the left side
    /// defends.
    /// </summary>
    public void OnRightPow()
    {
        if (!rightIsHuman && rightIsSelectedAnimal == null)
            return;

        float attackFlatDamage = 0;
        if (rightIsHuman)
            attackFlatDamage = AIManager.instance.fightingData.flatMeleeDamage;
        else
            attackFlatDamage = rightIsSelectedAnimal.flatMeleeDamage;
        int strValue;
        // Ranged right-side weapons switch damage to DEX, as on the left.
        if (rightSelectedWeapon != null && rightSelectedWeapon.rangedDamageBonus > 0f)
            strValue = rightDEXValue;
        else
            strValue = rightSTRValue;
        float bonusAttack = 0f;
        if (rightIsHuman)
        {           
            if (rightSelectedWeapon != null && rightSelectedWeapon.rangedDamageBonus > 0f)
                bonusAttack += rightSelectedWeapon.rangedDamageBonus;
            else if (rightSelectedWeapon != null)
                bonusAttack += rightSelectedWeapon.meleeDamageBonus;
            else
                bonusAttack += AIManager.instance.fightingData.fightingSkillAttackBonus;
            if (rightIsTrained)
                bonusAttack += AIManager.instance.fightingData.fightingSkillAttackBonus;
        }
        // The left side is the defender here, and its gear counts only if it is human.
        float defenseFlatDamage = 0;
        int dexValue = leftDEXValue;
        float bonusDefense = 0;
        if (leftIsHuman)
        {
            defenseFlatDamage = AIManager.instance.fightingData.flatDefense;
            if (leftSelectedArmor != null)
                bonusDefense += leftSelectedArmor.defenseBonus;
            if (leftSelectedHelmet != null)
                bonusDefense += leftSelectedHelmet.defenseBonus;
            if (leftSelectedShield != null)
                bonusDefense += leftSelectedShield.defenseBonus;
            if (leftSelectedWeapon != null)
                bonusDefense += leftSelectedWeapon.defenseBonus;
            if (leftSelectedShoes != null)
                bonusDefense += leftSelectedShoes.defenseBonus;
        }       
        float potionDefenseBonus = 0;
        // hit outcome
        float hitOutcome = AIAgent.CalculateHitDamage(attackFlatDamage, strValue, bonusAttack, defenseFlatDamage, dexValue, bonusDefense, potionDefenseBonus, 
            (rightSelectedWeapon == null || rightSelectedWeapon.rangedDamageBonus == 0f), out float minDmg, out float maxDmg);
        // hit chance
        float hitChance = AIManager.instance.fightingData.meleeHitFlatChance 
            + AIManager.instance.fightingData.meleeHitStatsChance * ((float)rightDEXValue / GameManager.instance.gameSettings.maxStatPoints);
        // hit speed
        float minAttackCD = AIManager.instance.fightingData.attackCooldownFlatSeconds;
        float deltaCD = AIManager.instance.fightingData.attackCooldownStatsSeconds;
        // Same cooldown formula, driven by the right side's DEX.
        float attackCooldown = minAttackCD + deltaCD * (1f - (float)rightDEXValue / GameManager.instance.gameSettings.maxStatPoints);
        // ctr rate
        float critRate = AIManager.instance.fightingData.criticalHitChance;
        float critMultiplier = AIManager.instance.fightingData.criticalHitMultiplier;
        // how many hits to kill - those that give damage - statistically
        float averageHitsToKill = 0f;
        // expected number of hits to kill with any combination - statically expected
        int expectedNumberOfHitsToKill = 0;
        if (hitOutcome == 0)
        {
            // this is cheating as crits dont have a minimum damage :/
            float damagePerCrit = AIManager.instance.fightingData.criticalHitMinDamage * critMultiplier;
            averageHitsToKill = Mathf.CeilToInt(1f / damagePerCrit);
            expectedNumberOfHitsToKill = Mathf.CeilToInt(averageHitsToKill * (1f / hitChance) * (1f / critRate));
        }
        else
        {
            averageHitsToKill = Mathf.CeilToInt(1f / hitOutcome);
            expectedNumberOfHitsToKill = Mathf.CeilToInt(averageHitsToKill * (1f / hitChance));
            expectedNumberOfHitsToKill = Mathf.Max(1, expectedNumberOfHitsToKill - Mathf.RoundToInt(expectedNumberOfHitsToKill * critRate * critMultiplier));
            // we need to make sure the exact amount hits all hits with standard damage - that is average hits
        }
        // average time to kill without any modifiers
        rightSecondsToKill = expectedNumberOfHitsToKill * attackCooldown;
        rightOutcomeOfHit.text 
            = minDmg.ToString("F2") + " - " + maxDmg.ToString("F2") + " = " + hitOutcome.ToString("F2")
            + "\n That is " + Mathf.RoundToInt(100f * hitOutcome).ToString() + "% of max HP"
            + "\n Hit chance " + Mathf.RoundToInt(100f * hitChance / 1f).ToString() + "%"
            + "\n Crit chance " + Mathf.RoundToInt(100f * critRate / 1f).ToString() + "%"
            + "\n " + averageHitsToKill.ToString() + (hitOutcome == 0 ? " critical" : "") + " hits to kill"
            + "\n " + expectedNumberOfHitsToKill.ToString() + " attacks to kill"
            + "\n With attack speed " + attackCooldown.ToString("F2")
            + "\n Dead in " + rightSecondsToKill.ToString() + " seconds";
        // Here the winner waits on the left side's time; the comparison itself is the same as in
        // OnLeftPow.
        if (leftSecondsToKill > 0)
        {
            if (leftSecondsToKill < rightSecondsToKill)
                winnerText.text = "LEFT WINS!!!";
            else if (leftSecondsToKill > rightSecondsToKill)
                winnerText.text = "RIGHT WINS!!!";
            else
                winnerText.text = "IT'S A DRAW!!!";
        }
    }
    public bool Close(bool forceClose)
    {
        // Closing only sets the desk screen's animation state and always returns true, whatever
        // forceClose is.
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
	}
    public UIDialogueName GetName()
    {
        // Identifies this dialogue to callers as the combat simulator.
        return UIDialogueName.CombatSimulator;
    }
}
