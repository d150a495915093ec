/*
 * Stores weather tuning as an asset: temperature weights, thresholds and a debug override, wind
 * curves by season, the possible weather effects with their fade times, simulation spacing and a
 * fireplace distance. It also derives the slowest NPC speed that any listed effect imposes.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "WeatherData", menuName = "Data/WeatherData")]
public class WeatherData : ScriptableObject {
    [Header("Temperature - General")]
    [Range(0, 1)] public float waterTemperatureProtectionPercentage;
    public Vector2 heatSourceTurnOnOffThreshold;
    
    [Header("Temperature - Overwrite")]
    public bool debugOverwriteTemperatuer;
    public float debugOverwriteTemperatureValue;

    /// <summary>
    /// Per the header these four weights are meant to add up to 1.
    /// </summary>
    [Header("Temperature Simulation (Sum to 1)")]
    public float globalAffectPercentage;
    public float neighbourAffectPercentage;
    public float structureHeatSourceAffectPercentage;
    public float totalDecorationHeatSourceAffectPercentage;


    [Header("Temperature Simulation - Per frame changes")]
    public float percentageDifferenceChange;
    

    [Header("Wind")]
    public AnimationCurve dayWindBySeason;
    public AnimationCurve nightWindBySeason;


    [Header("Weather Effects")]
    public List<WeatherEffect> weatherEffects;
    /// <summary>
    /// Unsigned, so fade times cannot be negative.
    /// </summary>
    public uint weatherEffectsFadeInOutMinutes;
    public uint weatherEffectsBurstFadeInOutMinutes;

    /// <summary>
    /// Starts at 1 and keeps the lowest NPC multiplier, so multipliers above 1 never raise the
    /// result. For example, effects with 0.8, 0.6 and 1.2 give 0.6. An empty list gives 1.
    /// </summary>
    public float GetWorstSpeedByWeatherEffect() {
        float combinedSpeedMultiplier = 1f;
        for (int i = 0; i < weatherEffects.Count; ++i) {
            combinedSpeedMultiplier = Mathf.Min(weatherEffects[i].weatherEffectNPCSpeedMultiplier, combinedSpeedMultiplier);
        }
        return combinedSpeedMultiplier;
    }

    private void OnValidate() {
    }

    [Header("Simulation")]
    public int minutesBetweenSimulations = 1;

    [Header("Heat Structures")]
    public int warmupFireplaceFirstDistance = 10;
}
