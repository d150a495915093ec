/*
 * Holds combat tuning as an asset: engagement range, attack cooldowns, hit chances and damage,
 * critical hits, defense, fainting, fleeing, chasing and equipment wear. OnValidate derives the
 * read-only combatDistance and stopChaseChancePerHour, and keeps stopChaseDistance between the
 * shooting range and the combat distance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FightingData", menuName = "Data/FightingData")]
public class FightingData : ScriptableObject
{
    [Header("Engage")]
    [MReadOnly] public float combatDistance;
    /// <summary>
    /// The time of the curve's last key becomes combatDistance, the farthest distance at which a
    /// triggered combat can be resolved.
    /// </summary>
    public AnimationCurve probabilityToResolveTriggeredCombatByDistance;
    public uint timeSinceLastFightEndToOverruleFleeingMinutes;


    [Header("Attack Speed")]
    public float attackCooldownFlatSeconds = 50f;
    public float attackCooldownStatsSeconds = 200f;
    public float attackCooldownHitPenalty = 20f;


    [Header("Skills")]
    public float fightingSkillAttackBonus;
    [Range(0f, 1f)] public float fistFightingOnHitSkillProgressPercentage;


    [Header("Critical Hits")]
    public float criticalHitChance = 0.05f;
    public float criticalHitMinDamage = 0.01f;
    public float criticalHitMultiplier = 5f;


    [Header("Melee Attack")]
    public float flatMeleeDamage = 0.1f;
    public float meleeStatsDamage = 0.1f;
    public float meleeHitFlatChance = 0.25f;
    public float meleeHitStatsChance = 0.25f;


    [Header("Ranged Attack")]
    public float rangedFlatDamage = 0.1f;
    public float rangedStatsDamage = 0.1f;
    public float rangedHitFlatChance = 0.25f;
    public float rangedHitStatsChance = 0.25f;
    public float rangedHitProfessionsChance = 0.2f;
    public float rangedHitHideoutChance = 0.2f;
    public Vector2 minMaxAttemptShootingRange = new Vector2(2f, 13f);
    public float hideoutExtraShootingRange = 6f;
    public float arrowMissOnTargetMoveDistance = 2f;
    public float arrowFlySpeed = 0.5f;


    [Header("Defense")]
    public float flatDefense;
    public float statDefense = 0.1f;

    [Header("Fainting")]
    public float faintPercentageThreshold = 0.1f;
    public float faintRecoverPercentageThreshold = 0.5f;


    [Header("Fleeing")]
    public float tryFleeStepDistance;
    public float validFleeStepDistance;
    public float minFleeStepDistance;
    public uint stopFleeingHardCapHours;
    public uint fleeCoolDownTimeInMinutes;

    [Header("Chasing")]
    public uint minimumChaseTimeMinutes;
    [Range(0f, 1f)] public float stopChaseChancePerMinute;
    [MReadOnly] public float stopChaseChancePerHour;
    public int stopChaseDistance;

    [Header("Helping")]
    public int maxFightersPerTarget = 4;

    [Header("Health conditions")]
    public float fractureDamageThreshold;



    [Header("Opposition Event")]
    public int oppositionEventDetectDistance;


    [Header("Equipment")]
    public float durabilityLossPercentageByTraining = 0.1f;

    private void OnValidate()
    {
        int keysCount = probabilityToResolveTriggeredCombatByDistance.keys.Length;
        // With an empty curve, combatDistance keeps its previous value.
        if (keysCount > 0)
        {
            combatDistance = probabilityToResolveTriggeredCombatByDistance.keys[keysCount - 1].time;
        }

        // Chance that at least one of 60 per-minute rolls succeeds. For example, 0.01 per minute
        // gives 1 - 0.99^60, about 0.45 per hour.
        stopChaseChancePerHour = 1f - Mathf.Pow((1f - stopChaseChancePerMinute), 60);

        // First raised to at least the maximum shooting range, then capped by combatDistance. The
        // cap is applied last, so it wins. For example, a range of 13 and a combat distance of 10
        // give 13 and then 10.
        if (stopChaseDistance < minMaxAttemptShootingRange.y)
        {
            stopChaseDistance = Mathf.CeilToInt(minMaxAttemptShootingRange.y);
        }

        if (stopChaseDistance > combatDistance)
        {
            stopChaseDistance = Mathf.FloorToInt(combatDistance);
        }
    }
}
