/*
 * Holds designer-tuned settings as an editor-created asset: thresholds and timing for paying
 * private money, the time, radius, days and hour window for collecting intelligence, and the hour
 * window for horse-riding leisure. It has no logic of its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DemesneData", menuName = "Data/DemesneData")]
public class DemesneData : ScriptableObject
{
    [Header("Private money")]
    public int demesnePaymentDayIndex;
    public int demesneDonateToOriginFamilyMoneyThreshold;
    public int demesnePersonalMoneyKeepAmount;
    public int demesnePayHappinessThreshold;
    public int demesnePayMaxHappinessThreshold;
    public float highCouncilPayMultiplier;
    [Header("Intelligence collection")]
    public int collectIntelligenceTimePerPersonMinutes;
    public Vector2Int collectIntelligenceMinMaxRadius;
    public uint collectIntelligenceDays;
    public uint intellegenceCollectHourStart;
    public uint intellegenceCollectHourEnd;
    [Header("Leisure")]
    public ulong horseRidingLeisureStartHour;
    public ulong horseRidingLeisureEndHour;
}
