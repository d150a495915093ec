/*
 * Holds soil quality tuning and, in the editor, keeps derived values in step with the fields they
 * come from. OnValidate resizes baseSoilQualities to one entry per TerrainTypeName value and
 * labels each entry in enum order. It then computes the tree degradation token values shown
 * read-only. At runtime GetCropSoilPenalty scales the stored crop penalty by the current
 * difficulty multiplier, so GameManager.instance must exist when it is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "SoilQualityData", menuName = "Data/SoilQualityData")]
public class SoilQualityData : ScriptableObject
{
    [Header("General")]
    [Range(0f, 1f)]
    public float targetCropRotationPercentage;

    public int floatToIntPrecision = 10000;

    public float waterSoilBonus;
    [FormerlySerializedAs("waterSoilBonusRange")] 
    public int waterSoilBonusRadius;
    public float treeSoilPenalty;
    [FormerlySerializedAs("treeSoilPenaltyRange")] 
    public int treeSoilPenaltyRadius;
    public int treeFullDegradationMultiplier;
    [MReadOnly]
    public float treePerTokenDegradation;
    [MReadOnly]
    public float treeTotalTokensPerTree;

    public float cropSoilPenalty;
    public int seasonsForCropToDepleteSoil;

    public List<BaseSoilQuality> baseSoilQualities;

    [Header("Crop sick chance during winter")] 
    public int averageDaysToDieDuringWinterBestQuality = 7;
    public int averageDaysToDieDuringWinterWorstQuality = 3;
    [Header("Crop sick chance by normal conditions")] 
    public AnimationCurve percentageCropDeathByQuality;

    [Header("Planting crops logic")] 
    public float soilQualityDifferencePercentageAcceptableForPlanting = 0.2f;
    
    
    // Spread config.
    [Header("Spreading")]
    [Range(0f, 1f)]
    public float noSpreadSoilQualityThreshold;

    public float GetCropSoilPenalty()
    {
        return cropSoilPenalty * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.SoilDegradation);
    }
    
    
    #region Editor

    private void OnValidate()
    {
        int terrainTypeCount = Enum.GetNames(typeof(TerrainTypeName)).Length;

        // Padding with new entries, or trimming the tail, keeps list indices lined up with enum
        // positions; trimming discards the values held by the removed entries.
        if (baseSoilQualities.Count < terrainTypeCount)
        {
            for (int i = baseSoilQualities.Count; i < terrainTypeCount; i++)
            {
                baseSoilQualities.Add(new BaseSoilQuality());
            }
        }
        else if (baseSoilQualities.Count > terrainTypeCount)
        {
            baseSoilQualities.RemoveRange(terrainTypeCount, baseSoilQualities.Count - terrainTypeCount);
        }

        int index = 0;
        // Enum.GetValues returns values sorted by their underlying numbers, and each slot is
        // relabelled to match that order.
        foreach (TerrainTypeName terrainType in Enum.GetValues(typeof(TerrainTypeName)))
        {
            baseSoilQualities[index].terrainTypeName = terrainType;
            index++;
        }
        
        // Calculate total tokens per tree
        int totalTokensPerTree = 0;
        foreach (var cellVector in Utils.CreateCircleMaskList(this.treeSoilPenaltyRadius, false))
        {
            // Each mask cell adds r*r, scaled down by its distance from the centre relative to r+1
            // and then rounded. For example, with r=2 a cell at distance 1 adds round(4*(1-1/3)) =
            // round(2.67) = 3.
            totalTokensPerTree += Mathf.RoundToInt(this.treeSoilPenaltyRadius * this.treeSoilPenaltyRadius * (1f - (cellVector.magnitude / (this.treeSoilPenaltyRadius + 1))));
        }

        // One extra full r*r share is added on top of the mask cells.
        totalTokensPerTree += (this.treeSoilPenaltyRadius * this.treeSoilPenaltyRadius);
        this.treeTotalTokensPerTree = totalTokensPerTree;
        // This division is done in floats because the total is a float. When the total is 0, as
        // with a radius of 0, it yields infinity or NaN rather than throwing.
        this.treePerTokenDegradation = this.treeFullDegradationMultiplier / this.treeTotalTokensPerTree;
    }

    #endregion
    
    [Serializable]
    public class BaseSoilQuality
    {
        public TerrainTypeName terrainTypeName;
        public float baseValue;
        public bool ignore;
    }
}
