/*
 * Provides the settings used to rate how beautiful a position is: fixed beauty values per terrain
 * type, a trash pile penalty, and the radii used for detection. Each time the asset is edited,
 * OnValidate rebuilds the terrain table from TerrainTypeName. If calculateAverageBeauty is set, it
 * also averages the beauty radius of buildable assets loaded from several Resources folders. It
 * then estimates the rating value for each BeautyRating by counting the cells in circular masks
 * and scaling by a per-cell beauty. These estimates, together with their position between the
 * minimum and maximum, fill the read-only table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BeautyData", menuName = "Data/BeautyData")]
public class BeautyData: ScriptableObject
{

    /// <summary>
    /// Estimated rating values for per-cell beauties of -5 and 8, recomputed by OnValidate.
    /// </summary>
    [Header("General")]
    [MReadOnly]
    public Vector2Int minMaxBeautyValue;
    
    [MReadOnly]
    public List<BeautyAtPosValue> beautyAtPosValues;

    /// <summary>
    /// Used as the fraction of cells in the object radius assumed to hold an object when rating
    /// values are estimated.
    /// </summary>
    [Range(0,1)]
    public float spaceFilledWithObjects;


    /// <summary>
    /// When set, every inspector edit reloads the listed Resources folders to recompute the
    /// averages below.
    /// </summary>
    public bool calculateAverageBeauty;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusAll;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusWalls;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusStructures;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusStorages;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusFurniture;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusDecoration;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusFloor;
    [MReadOnly]
    public float calculatedAverageBeautyRadiusRoofs;


    /// <summary>
    /// Passed as the object detection radius when rating values are estimated.
    /// </summary>
    public int consideredRadius = 4;
    public List<TerrainBeauty> terrainBeautyData;
    public int terrainBeautyRadius;
    public int trashpileBeautyRadius;
    public int trashpileBeauty;


    /// <summary>
    /// Keeps the terrain list at one entry per terrain type, adding blank entries or trimming from
    /// the end.
    /// </summary>
    private void OnValidate()
    {
        int terrainTypeCount = Enum.GetNames(typeof(TerrainTypeName)).Length;
        if (terrainBeautyData.Count < terrainTypeCount)
        {
            for (int i = terrainBeautyData.Count; i < terrainTypeCount; i++)
            {
                terrainBeautyData.Add(new TerrainBeauty());
            }
        }
        else if (terrainBeautyData.Count > terrainTypeCount)
        {
            terrainBeautyData.RemoveRange(terrainTypeCount, terrainBeautyData.Count - terrainTypeCount);
        }

        int counter = 0;
        // Entries follow enum value order. The beauty of the seven listed terrain types is
        // overwritten on every validation. Any other type keeps its inspector value.
        foreach (TerrainTypeName terrainType in Enum.GetValues(typeof(TerrainTypeName)))
        {
            terrainBeautyData[counter].terrainTypeName = terrainType;
            if (terrainType == TerrainTypeName.Grass)
            {
                terrainBeautyData[counter].beauty = 1;
            }else if (terrainType == TerrainTypeName.Forest)
            {
                terrainBeautyData[counter].beauty = 2;
            }else if (terrainType == TerrainTypeName.Water)
            {
                terrainBeautyData[counter].beauty = 4;
            }
            else if (terrainType == TerrainTypeName.Bedrock)
            {
                terrainBeautyData[counter].beauty = -5;
            }
            else if (terrainType == TerrainTypeName.Sand)
            {
                terrainBeautyData[counter].beauty = 1;
            }
            else if (terrainType == TerrainTypeName.Clay)
            {
                terrainBeautyData[counter].beauty = 0;
            }
            else if (terrainType == TerrainTypeName.Mountain)
            {
                terrainBeautyData[counter].beauty = -2;
            }
            counter++;
        }
        
        // Fixed on each validation, so inspector edits to the trash pile beauty do not persist.
        trashpileBeauty = -5;
        
        // Each group reports its object count and summed radius, and both are accumulated for the
        // overall average.
        if (calculateAverageBeauty)
        {
            float calculatedAll = 0, groupTotalObjects = 0, groupTotalRadius = 0, all = 0;
            
            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Walls/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusWalls);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;
            
            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Floors/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusFloor);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;
            
            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Roofs/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusRoofs);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;
            
            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Structures/Production/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusStructures);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;

            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Structures/Storage/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusStorages);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;
            
            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Structures/Furniture/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusFurniture);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;
            
            CalculateAverageRadius(Resources.LoadAll("ScriptableObjects/Decorations/"), 
                out groupTotalObjects, out groupTotalRadius, out calculatedAverageBeautyRadiusDecoration);
            calculatedAll += groupTotalObjects;
            all += groupTotalRadius;
            
            // The overall figure is total radius divided by total object count. A group with more
            // assets therefore weighs more than it would in a mean of the group averages. If no
            // assets are found, the previous value stays.
            if (calculatedAll != 0)
            {
                calculatedAverageBeautyRadiusAll = all/ calculatedAll;
            }

        }
        
        // A per-cell beauty of -5 and one of 8 bound the scale. Every table entry is placed
        // relative to these two values.
        int min = SimulateRatingValue( -5, consideredRadius, terrainBeautyRadius, spaceFilledWithObjects);
        int max = SimulateRatingValue(8, consideredRadius, terrainBeautyRadius, spaceFilledWithObjects);
        
        minMaxBeautyValue = new Vector2Int(min, max);
        // Ugly is recomputed with the same inputs as min, so its rateToMax is 0. Astonishing
        // reuses max, so its rateToMax is 1.
        beautyAtPosValues = new List<BeautyAtPosValue>
        {
            new BeautyAtPosValue(BeautyRating.Ugly, 
                SimulateRatingValue( -5,
                    consideredRadius, terrainBeautyRadius, spaceFilledWithObjects), min, max),
            new BeautyAtPosValue(BeautyRating.Poor, 
                SimulateRatingValue( -2,
                    consideredRadius, terrainBeautyRadius, spaceFilledWithObjects), min, max),
            new BeautyAtPosValue(BeautyRating.Neutral, 
                SimulateRatingValue(0,
                    consideredRadius, terrainBeautyRadius, spaceFilledWithObjects), min, max),
            new BeautyAtPosValue(BeautyRating.Average,
                SimulateRatingValue(1,
                    consideredRadius, terrainBeautyRadius, spaceFilledWithObjects), min, max),
            new BeautyAtPosValue(BeautyRating.Pretty,
                SimulateRatingValue(2,
                    consideredRadius, terrainBeautyRadius, spaceFilledWithObjects), min, max),
            new BeautyAtPosValue(BeautyRating.Beautiful,
                SimulateRatingValue(4,
                    consideredRadius, terrainBeautyRadius, spaceFilledWithObjects), min, max),
            new BeautyAtPosValue(BeautyRating.Astonishing,
                max, min, max),
        };
        
    }

    /// <summary>
    /// Loaded objects that are not IBuildableObjectAsset are skipped. For an empty or non-matching
    /// array, all three outputs are 0.
    /// </summary>
    private void CalculateAverageRadius(UnityEngine.Object[] data, 
        out float totalObjects, out float totalRadius, out float average)
    {
        totalObjects = 0;
        totalRadius = 0;
        average = 0;
        foreach (UnityEngine.Object buildableAsset in data)
        {
            if (buildableAsset is IBuildableObjectAsset asset)
            {
                totalObjects++;
                totalRadius += asset.GetBeautyRadius();
            }
        }
        
        if (totalObjects != 0)
        {
            average = totalRadius/totalObjects;
        }
    }

    /// <summary>
    /// Counts the true cells in the object mask and the terrain mask. The per-cell rating then
    /// applies to the filled fraction of the object cells and to every terrain cell. If the masks
    /// held 49 and 9 cells, a fill of 0.5 with a rating of 2 would give 49 * 2 * 0.5 + 9 * 2 = 67.
    /// </summary>
    private int SimulateRatingValue(int rating, int objectDetectionRadius, int terrainDetectionRadius, float objectFilledSpace)
    {
        bool[,] objectMask = Utils.CreateCircleMask(objectDetectionRadius, false);
        int objectsTested = 0;
        int width = objectMask.GetLength(0);
        int height = objectMask.GetLength(1);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (objectMask[x, y])
                {
                    objectsTested++;
                }
            }
        }
        
        bool[,] terrainMask = Utils.CreateCircleMask(terrainDetectionRadius, false);
        int terrainTested = 0;
        width = terrainMask.GetLength(0);
        height = terrainMask.GetLength(1);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (terrainMask[x, y])
                {
                    terrainTested++;
                }
            }
        }
        
        // The cast truncates toward zero, so -24.5 becomes -24.
        return (int) (objectsTested * rating * objectFilledSpace + terrainTested * rating);
    }
    
    [Serializable]
    public class TerrainBeauty
    {
        [MReadOnly]
        public TerrainTypeName terrainTypeName;
        public int beauty;
    }
    
    [Serializable]
    public class BeautyAtPosValue
    {
        [MReadOnly]
        public BeautyRating rating;
        [MReadOnly]
        public int value;
        [MReadOnly]
        public float rateToMax;

        /// <summary>
        /// rateToMax places the value linearly between min and max. With min -100, max 160 and
        /// value 0, the result is 100 / 260, about 0.38.
        /// </summary>
        public BeautyAtPosValue(BeautyRating rating, int value, int minValue, int maxValue)
        {
            this.rating = rating;
            this.value = value;
            this.rateToMax = (float)(value - minValue) / (maxValue - minValue);
        }
    }
}
