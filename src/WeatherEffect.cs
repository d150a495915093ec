/*
 * Describes one weather effect as an asset: per-season trigger chances, a duration range in hours,
 * gameplay modifiers for temperature, deterioration, soil and movement speed, and ambient audio
 * and visual settings. Editor validation keeps the season chance list aligned with the SeasonName
 * enum and derives the set of seasons in which the effect can occur.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "WeatherEffect", menuName = "Definitions/WeatherEffect")]
public class WeatherEffect : ScriptableObject
{
    /// <summary>
    /// Runs on Inspector edits. It pads seasonChances with new entries or trims it from the end
    /// until there is one entry per SeasonName member, Undefined included.
    /// </summary>
    private void OnValidate() {
        int seasonCount = System.Enum.GetNames(typeof(SeasonName)).Length;
        if (seasonChances.Count < seasonCount) {
            for (int i = seasonChances.Count; i < seasonCount; ++i) {
                seasonChances.Add(new SeasonChance());
            }
        }
        else if (seasonChances.Count > seasonCount) {
            seasonChances.RemoveRange(seasonCount, seasonChances.Count - seasonCount);
        }

        // Entries are relabelled in enum order on every validation, so entry c always names the
        // c-th season value, whatever was stored there before.
        int c = 0;
        foreach (SeasonName s in System.Enum.GetValues(typeof(SeasonName))) {
            seasonChances[c].seasonName = s;
            c++;
        }

        // Rebuilt from scratch as a flag union. For example, chances of 0.3 for Summer and 0.1 for
        // Autumn, with all others at 0, give Summer | Autumn.
        activeDuringSeasons = SeasonName.Undefined;
        foreach (SeasonChance sc in seasonChances) {
            if (sc.chance > 0) {
                activeDuringSeasons |= sc.seasonName;
            }
        }
    }

    [System.Serializable]
    public class SeasonChance {
        public SeasonName seasonName;
        [Range(0f, 1f)]
        public float chance;
    }

    [Header("Trigger")]
    public List<SeasonChance> seasonChances;

    /// <summary>
    /// Derived in OnValidate and shown read-only, so manual edits are overwritten.
    /// </summary>
    [MReadOnly]
    public SeasonName activeDuringSeasons;
    public Vector2Int minMaxWeatherEffectLengthInHours;

    [Header("Gameplay Effects")]
    public float globalTemperatureChange;
    [Range(1, 5)] public float deteriorationMultiplier;
    /// <summary>
    /// The former field name lets values saved under it load into this field.
    /// </summary>
    [Range(0f, 10f)] [FormerlySerializedAs("soilQualityGainSpeedIncreasePercentage")] public float soilQualityGainPercentage;
    /// <summary>
    /// WeatherData.GetWorstSpeedByWeatherEffect takes the lowest of these NPC multipliers across
    /// its effects.
    /// </summary>
    public float weatherEffectNPCSpeedMultiplier = 1f;
    public float weatherEffectAnimalSpeedMultiplier = 1f;

    public bool availableInTropicalClimate = true;


    [Header("Audio")]
    public AmbientName ambient;

    [Header("Visual")]
    public Material weatherEffectMaterial;
    public Vector2 minMaxRotation;
    public float primaryVisualSpeed;
    public float secondaryVisualSpeed;
    public bool causeBurstWinds;
    public bool animalsHideWhenActive;
    
    [Range(0f, 1f)]
    public float cloudinessMultiplier = 0f;
}
