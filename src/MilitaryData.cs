/*
 * Shared tuning values for war, guarding, training, combat power and assassination, kept in an
 * asset created from the editor menu. War survival is split into an all-die chance and a personal
 * death chance, each with its own marshal stat and veteran bonuses. The Inspector limits all of
 * these to 0 to 1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MilitaryData", menuName = "Data/Military Data")]
public class MilitaryData : ScriptableObject {
    [Header("War - All die")]
    [Range(0, 1f)] public float warAllDieChance = 0.1f;
    [Range(0, 1f)] public float marshalMaxStatsAllDieSurvivalBonus = 0.05f;
    [Range(0, 1f)] public float marshalWarVeteranAllDieSurvivalBonus = 0.05f;
    public Vector2Int warTimeRandomMinMaxHours;

    [Header("War - Personal die")]
    [Range(0, 1f)] public float warBaseDeathChance = 0.9f;
    [Range(0, 1f)] public float warSkilledWithWeaponsSurvivalBonus = 0.15f;
    [Range(0, 1f)] public float warCavalrySurvivalBonus = 0.1f;
    [Range(0, 1f)] public float warBlessedSurvivalBonus = 0.1f;
    [Range(0, 1f)] public float warGearSurvivalBonus = 0.2f;
    [Range(0, 1f)] public float warHorseDeathChance = 0.5f;
    [Range(0, 1f)] public float marshalMaxStatsPersonalSurvivalBonus = 0.05f;
    [Range(0, 1f)] public float marshalWarVeteranPersonalSurvivalBonus = 0.05f;

    [Header("War - Effects")]
    public Vector2Int warMinMaxRandomInjuries = new Vector2Int(1, 3);
    public Vector2 warMinMaxRandomOfMaxHealthHealth = new Vector2(0.05f, 0.2f);

    [Header("Guarding")]
    public uint dayGuardStart;
    public uint nightGuardStart;

    [Header("Training")]
    public ulong trainFightingSkillStartHour;
    public ulong trainFightingSkillEndHour;
    public ulong trainFightingSkillEndHourIfKnown;

    [Header("Combat Power")]
    public int weaponSkilledCombatPowerBonus = 200;
    public int adultAgeCombatPowerBonus = 100;
    public int warVeteranCombatPowerBonus = 250;
    public int mountedWithExperienceCombatPowerBonus = 250;
    public int mountedCombatPowerBonus = 150;
    public int blessedCombatPowerBonus = 150;

    [Header("Assassination")]
    public Vector2 minMaxSuspiciousnessPerAssassination;
    public float assainationThreatDepletionPerHour;
    /// <summary>
    /// Both uncover penalties are limited to -1 to 0 in the Inspector, so they can only be zero or
    /// negative; the matching bonus below is limited to 0 to 1.
    /// </summary>
    [Range(-1f, 0f)] public float peasantAssassinationUncoverPenalty;
    [Range(-1f, 0f)] public float rulerAssassinationUncoverPersonalRelationshipPenalty;
    [Range(0f, 1f)] public float rulerAssassinationUncoverPersonalRelationshipBonus;

    private void OnValidate() {
        uint start = dayGuardStart;
        uint end = nightGuardStart;
    }
}
