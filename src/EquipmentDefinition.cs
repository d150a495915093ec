/*
 * Defines one piece of equipment as an asset: slot, tier, type, combat bonuses, durability, skill
 * training and salvage yield. Most numbers are not entered by hand. OnValidate derives them from
 * the tier, the type and daysToTrainASkill each time the asset is edited. The tier sets two
 * factors. One scales the bonuses. The other stretches durability. The type then rewrites the
 * melee, ranged and defense bonuses. combatPower is read from those bonuses before they are
 * rewritten.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Equipment", menuName = "Definitions/Equipment")]
public class EquipmentDefinition : ScriptableObject
{
    public EquipmentName equipmentName;
    public Sprite icon;

    public ResourceDefinition resourceConnection;

    public EquipmentSlot equipmentSlot;
    public bool isTwoHanded;
    public bool isAnimalEquipment;
    [MReadOnly] public int combatPower;

    [Range(0f, 1f)] public float selectAsBonusEquipmentChance;

    public bool equipOnlyInSeasons;
    public SeasonName equipSeasons;
    public EquipmentQuality equipmentQuality;
    public EquipmentType equipmentType;

    public SFXName onUseSound;
    [Range(0f, 1f)] public float chanceToTriggerSoundOnUse = 1f;

    [Header("Fighting")]
    public float meleeDamageBonus;
    public float rangedDamageBonus;
    public float defenseBonus;

    [Header("Effects")]
    [MReadOnly] public float durabilityLossPerMinute;
    [MReadOnly] public float durabilityLossPerUse;
    [MReadOnly] public float daysToBeDestryoed;
    [MReadOnly] public int amountOfUsesToDestroy;
    [Range(0f, 1f)] public float activityExecutionBonus;

    [Header("Skill")]
    public Skills.SkillDefinition relatedSkill;
    [MReadOnly] public float relatedSkillOnHitProgressPercentage;
    [MReadOnly] public int attacksToTrainASkill;
    public int daysToTrainASkill;


    [Header("Temperature")]
    public Vector2 minMaxTemperatureToleranceChange;

    [Header("Salvaging")]
    public List<ResourceLinkWithAmount> salvagingYield;

    [Header("Visuals")]
    public bool blocksEating;

    private void OnValidate()
    {
        // The skill training fields are only recalculated while daysToTrainASkill is non-zero; at
        // zero they keep their last values.
        if (daysToTrainASkill != 0)
        {
            float numberOfAttacksPerMinuteLvl5SpeedStat = 4.1f;
            float minutesFightDay = 60 * 9;
            // 540 fighting minutes a day at 4.1 attacks per minute is about 2214 attacks per
            // training day.
            float attacksPerTrainingDayLvl5SpeedStat = minutesFightDay * numberOfAttacksPerMinuteLvl5SpeedStat;
            // Example: 2 days gives round(4428) = 4428 attacks, so each hit adds 1/4428 of skill
            // progress.
            attacksToTrainASkill = Mathf.RoundToInt(daysToTrainASkill * attacksPerTrainingDayLvl5SpeedStat);
            relatedSkillOnHitProgressPercentage = attacksToTrainASkill == 0 ? 0 : (1f / attacksToTrainASkill);
        }

        // A quality outside Tier1 to Tier4 keeps both factors at 1.
        float statsMultiplier = 1f;
        float qualityModifier = 1f;
        if (equipmentQuality == EquipmentQuality.Tier1)
        {
            statsMultiplier = 0.25f;
            qualityModifier = 1f;
        }
        else if (equipmentQuality == EquipmentQuality.Tier2)
        {
            statsMultiplier = 0.5f;
            qualityModifier = 1.33f;
        }
        else if (equipmentQuality == EquipmentQuality.Tier3)
        {
            statsMultiplier = 0.75f;
            qualityModifier = 2f;
        }
        else if (equipmentQuality == EquipmentQuality.Tier4)
        {
            statsMultiplier = 1f;
            qualityModifier = 3f;
        }

        // This uses the bonus fields as they stand before the type block below rewrites them, so a
        // change of tier or type shows in combatPower only after the next validation. Example: a
        // two-handed Tier4 melee weapon with melee 0.15 gives 0.15 * 1.5 * (1 + 1) = 0.45, stored
        // as 45.
        float combatBonus = 0f;
        combatBonus += (
            (meleeDamageBonus * (isTwoHanded ? 1.5f : 1f))
            + rangedDamageBonus
            + 3f * defenseBonus) * (1f + statsMultiplier);
        combatPower = Mathf.RoundToInt(combatBonus * 100f);

        // A durability of 100 runs out after 1.5 * qualityModifier years of minutes, so Tier4
        // lasts 4.5 years.
        durabilityLossPerMinute = 100f / (WorldTime.GetYearLengthInMinutes() * 1.5f * qualityModifier);
        // Tier1 loses 100 / 1250 = 0.08 per use, which is 1250 uses. Tier4 loses about 0.027 per
        // use, which is about 3750 uses.
        durabilityLossPerUse = 100f / (5 * 250 * qualityModifier);

        // Converts minutes of wear into days: yearMinutes * 1.5 * qualityModifier / 1440.
        daysToBeDestryoed = 100f / durabilityLossPerMinute / 60f / 24f;
        amountOfUsesToDestroy = (int)(100f / durabilityLossPerUse);

        if (equipmentType == EquipmentType.MeleeWeapon)
        {
            meleeDamageBonus = 0.15f * statsMultiplier;
            rangedDamageBonus = 0f * statsMultiplier;
            defenseBonus = 0f;
        }
        else if (equipmentType == EquipmentType.RangedWeapon)
        {
            meleeDamageBonus = 0.1f * statsMultiplier;
            rangedDamageBonus = 0.15f * statsMultiplier;
            defenseBonus = 0f;
        }
        else if (equipmentType == EquipmentType.Armor)
        {
            meleeDamageBonus = 0f;
            rangedDamageBonus = 0f;
            // Armor in any slot not listed here keeps its previous defenseBonus.
            if (equipmentSlot == EquipmentSlot.Body)
            {
                defenseBonus = 0.1f * statsMultiplier;
            }
            else if (equipmentSlot == EquipmentSlot.Head)
            {
                defenseBonus = 0.025f * statsMultiplier;
            }
            else if (equipmentSlot == EquipmentSlot.Feet)
            {
                defenseBonus = 0.025f * statsMultiplier;
            }
            else if (equipmentSlot == EquipmentSlot.RightHand || equipmentSlot == EquipmentSlot.LeftHand)
            {
                defenseBonus = 0.05f * statsMultiplier;
            }
        }
        else
        {
            meleeDamageBonus = 0f;
            rangedDamageBonus = 0f;
            defenseBonus = 0f;
        }
    }
}
