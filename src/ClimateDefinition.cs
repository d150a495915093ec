/*
 * Describes one climate as a Unity asset: curves that give the day-night change by hour and the
 * day and night temperatures by season, plus the chance, magnitude range and minute-length range
 * of weather effect bursts.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ClimateDefinition", menuName = "Definitions/ClimateDefinition")]
public class ClimateDefinition : ScriptableObject
{
    public ClimateTemplateName templateName;

    public AnimationCurve dayNightChangeByHour;
    public AnimationCurve dayTemperatureBySeason;
    public AnimationCurve nightTemperatureBySeason;

    [Header("Weather Effects")]
    public uint weatherEffectBurstOneChanceInMinutes;
    public Vector2Int weatherEffectBurstMinMaxMagnitude;
    public Vector2Int weatherEffectBurstMinMaxLengthInMinutes; //in minutes
    public int weatherEffectStartingHourRange;
}
