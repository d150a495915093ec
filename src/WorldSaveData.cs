/*
 * Holds a world's saved state, mostly as flat per-tile arrays, along with lists, pathfinder data,
 * spawn points and a seed. The constructor sets most per-tile arrays to worldColumns * worldRows
 * entries and the two decoration arrays to five times that. Their elements start at default values
 * and are left for the saving code to fill. The class is marked Serializable, so Unity's
 * serializer can read and write its public fields.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class WorldSaveData : ISerializableItem
{
    /// <summary>
    /// These give the grid width and height, and their product sets the length of the per-tile
    /// arrays.
    /// </summary>
    public int worldColumns;
    public int worldRows;

    /// <summary>
    /// Each per-tile ID array has one entry per cell, and every entry is 0 until it is filled.
    /// </summary>
    public int[] mapDataStructureID;
    public int[] mapDataFloorID;
    public int[] mapDataWallID;
    public int[] mapDataZoneID;
    public int[] mapDataRoofID;
    /// <summary>
    /// This uses five slots per cell, so a 10 by 8 world gets 400 entries instead of 80.
    /// </summary>
    public int[] mapDataDecorationID;
    public int[] mapDataTrashpileID;
    public int[] mapDataWallSupportIndex;
    public int[] mapDataTerrainType;
    public bool[] mapDataFogOfWar;
    public float[] randomizedFloorVal;
    public float[] startPercTileTypes;

    /// <summary>
    /// These blueprint arrays have the same lengths as the matching placed-object arrays, including
    /// five slots per cell for decorations.
    /// </summary>
    public int[] mapDataWallBlueprintID;
    public int[] mapDataStructureBlueprintID;
    public int[] mapDataFloorBlueprintID;
    public int[] mapDataRoofBlueprintID;
    public int[] mapDataDecorationBlueprintID;

    /// <summary>
    /// Both arrays get one element per cell in the constructor, and each element starts at its
    /// default value.
    /// </summary>
    public LocationTargetableSaveData[] locationTargetableSaveData;
    public GroundTargetableSaveData[] groundTargetableSaveData;

    public List<int> publicStructuresID;
    public List<int> publicDecorationID;

    public int[] pathfinderSaveDataMapKeyFirst;
    public int[] pathfinderSaveDataMapKeySecond;
    public PathfinderMapSaveData[] pathfinderSaveDataMapData;
    public List<Vector3Int> spawnPoints;
    public Vector3Int campFirePoint;
    public float[] mapDataTerrainGrowth;
    public float[] mapDataTerrainWalkedOverPercentage;
    public float[] mapDataTerrainForestThresholdAlpha;
    /// <summary>
    /// FormerlySerializedAs lets Unity load data saved under the old field name into this renamed
    /// field.
    /// </summary>
    [FormerlySerializedAs("mapDataTerrainWalkOverChangeAlpha")]
    public float[] terrainChangeAlpha;
    public TerrainAutogeneratorSaveData terrainAutogeneratorSaveData;
    public int seed;

    /// <summary>
    /// The lengths are products of the two dimensions, so a zero for either one gives empty arrays.
    /// </summary>
    public WorldSaveData(int worldColumns, int worldRows)
    {
        this.worldColumns = worldColumns;
        this.worldRows = worldRows;
        mapDataStructureID = new int[worldColumns * worldRows];
        mapDataFloorID = new int[worldColumns * worldRows];
        mapDataWallID = new int[worldColumns * worldRows];
        mapDataZoneID = new int[worldColumns * worldRows];
        // With five slots per cell, a 4 by 3 grid gets 60 decoration entries.
        mapDataDecorationID = new int[worldColumns * worldRows * 5];
        mapDataTrashpileID = new int[worldColumns * worldRows];
        mapDataRoofID = new int[worldColumns * worldRows];
        mapDataWallSupportIndex = new int[worldColumns * worldRows];
        mapDataTerrainType = new int[worldColumns * worldRows];
        mapDataTerrainType = new int[worldColumns * worldRows];
        mapDataFogOfWar = new bool[worldColumns * worldRows];
        randomizedFloorVal = new float[worldColumns * worldRows];
        mapDataWallBlueprintID = new int[worldColumns * worldRows];
        mapDataStructureBlueprintID = new int[worldColumns * worldRows];
        mapDataFloorBlueprintID = new int[worldColumns * worldRows];
        mapDataRoofBlueprintID = new int[worldColumns * worldRows];
        // This is sized like mapDataDecorationID, so each decoration slot has a matching blueprint
        // slot.
        mapDataDecorationBlueprintID = new int[worldColumns * worldRows * 5];
        locationTargetableSaveData = new LocationTargetableSaveData[worldColumns * worldRows];
        groundTargetableSaveData = new GroundTargetableSaveData[worldColumns * worldRows];
        // Terrain float values start at 0 for each cell.
        mapDataTerrainGrowth = new float[worldColumns * worldRows];
        mapDataTerrainWalkedOverPercentage = new float[worldColumns * worldRows];
        mapDataTerrainForestThresholdAlpha = new float[worldColumns * worldRows];
        terrainChangeAlpha = new float[worldColumns * worldRows];
    }
}
