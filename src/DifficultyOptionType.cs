/*
 * Describes one difficulty setting as an asset and maps a normalized value onto a multiplier
 * range. OnValidate adjusts the range and derives baseValue, the normalized value that
 * GetMultiplier turns back into baseMultiplierValue.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "DifficultyOptionType", menuName = "Definitions/Difficulty Option Type")]
public class DifficultyOptionType : ScriptableObject
{
    public DifficultyOption difficultyOption;
    public bool tiedToModulesAny;
    public float multiplierMin;
    public float multiplierMax;
    public List<GameModuleName> dependentModulesAsList;
    public bool highValueMeansEasier;


    [MReadOnly] public float baseValue = 0.5f;
    public float baseMultiplierValue;

    /// <summary>
    /// Linear interpolation: with min 0.5 and max 2, val 0.5 gives 0.5 + 0.5 * 1.5 = 1.25.
    /// </summary>
    public float GetMultiplier(float val)
    {
        return multiplierMin + (val * (multiplierMax - multiplierMin));
    }


    public void OnValidate()
    {
        DifficultyOption parsedOption;

        // The enum value follows the asset's name only when the name parses as a member; otherwise
        // the field is left as it was.
        if (Enum.TryParse(this.name, out parsedOption))
        {
            this.difficultyOption = parsedOption;
        }

        if (multiplierMax == 0f)
        {
            multiplierMax = 1f;
        }

        if (multiplierMax < multiplierMin)
        {
            multiplierMax = multiplierMin + 0.1f;
        }

        // Inverse of GetMultiplier: base 1.25 with range 0.5 to 2 gives (1.25 - 0.5) / 1.5 = 0.5.
        baseValue = (baseMultiplierValue - multiplierMin) / (multiplierMax - multiplierMin);
    }
}
