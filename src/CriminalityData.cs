/*
 * Holds the tunable numbers for crime as a Unity asset: when acts trigger, door unlock time, theft
 * limits, jail timing, detection by guards and by others, sentencing and executions. OnValidate
 * keeps the two read-only per-minute detection probabilities in step with their
 * chance-after-X-minutes inputs.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "CriminalityData", menuName = "Data/Criminality Data")]
public class CriminalityData : ScriptableObject
{
    [Header("Crime trigger")]
    [Range(0, 1)]
    public float criminalActHappinessThreshold;
    public uint criminalActCooldownDays = 3;

    public float criminalActRecidivismCooldownLengthMinutes;
    public float demesneOrganizationCriminalActChance;

    public int buildingTargetMaxDistance;

    [Header("Pathing")]
    /// <summary>
    /// how long NPCs take to open doors when breaking / interacting
    /// </summary>
    public float criminalDoorUnlockTimeSeconds;

    [Header("Theft")]
    public int theftStorageWealthThreshold;

    //CONSEQUENCES
    public int maxStolenWealth;

    [Header("Jail")]
    public uint criminalActStickForJailingPurposeHours = 3;
    public Vector2Int jailFeedStartEndHour;

    [Header("Detection")]
    [Range(0,1)]
    public float onCaughtInCriminalActSurrenderChance;

    public float executionReputationPenalty = 0.5f;
    public AnimationCurve detectionFunctionCurveByDistance;
    [Range(0, 1)]
    public float detectionChanceAfterXMinutes;
    public int detectionXMinutes;
    /// <summary>
    /// Derived in OnValidate from detectionChanceAfterXMinutes and detectionXMinutes, so any edit
    /// made here is overwritten.
    /// </summary>
    [MReadOnly]
    public float baseDetectionProbabilityPerMinute;
    public int baseGuardDetectionRadius;

    [Range(0, 1)]
    public float nonGuardDetectionChanceAfterXMinutes;
    public int nonGuardDetectionXMinutes;
    /// <summary>
    /// Derived in the same way from the non-guard chance and minute count.
    /// </summary>
    [MReadOnly]
    public float baseNonGuardDetectionProbabilityPerMinute;
    public int nonGuardDetectionRadius;

    //SENTENCE
    [Header("Sentence")]
    public float reputationSentencingChange;
    public float reputationSentencingMaxRatio;

    public int defaultJailTimeDaysWithoutCrime;

    public float executionFearBase = 0.5f;
    public int referenceSettlementSize = 50;

    [Header("Execution")]
    public int executionDayIndexOne;
    public int executionDayIndexTwo;
    public int executionAttendersWalkHours;
    public int executionPrisonersLeashHours;
    public int maxExecutionAttenders;
    public int executionAttendanceRadius;
    public int execudionDisplayDistanceToStageRequirement;
    public Vector2Int minMaxExtraLeaveTimeMinutes;
    public uint corpseHangTimeDays;
    void OnValidate()
    {
        // Finds the per-minute chance p whose repeated tries reach the target chance over X
        // minutes, p = 1 - (1 - chance)^(1/X): a chance of 0.5 over 10 minutes gives about 0.067
        // per minute. The non-guard value uses the same formula.
        baseDetectionProbabilityPerMinute = 1 - Mathf.Pow(1 - detectionChanceAfterXMinutes, 1f / detectionXMinutes);
        baseNonGuardDetectionProbabilityPerMinute = 1 - Mathf.Pow(1 - nonGuardDetectionChanceAfterXMinutes, 1f / nonGuardDetectionXMinutes);
    }
}
