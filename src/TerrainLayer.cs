/*
 * Serializable settings for world generation. A terrain layer combines filters of terrain type and
 * value with terrain types to intersect with. A mountain filter gives a mountain type, its share
 * from 0 to 1, and the width and height ranges of its ellipses.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

#region TerrainLayerFilters
[Serializable]
public class TerrainLayer
{
    public List<TerrainTypeFilter> filters;
    public List<TerrainTypeName> intersectWith;
}

[Serializable]
public class TerrainTypeFilter
{
    public TerrainTypeName terrainType;
    public float terrainValue;

    public TerrainTypeFilter(TerrainTypeName terrainType, float value)
    {
        this.terrainType = terrainType;
        this.terrainValue = value;

    }
}

#endregion

#region MountainTypeFilter
[Serializable]
public class MountainTypeFilter
{
    public MountainType mountainType;
    [Range(0f, 1f)]
    public float percentage;
    public Vector2Int minMaxEllipseWidth;
    public Vector2Int minMaxEllipseHeight;

    /// <summary>
    /// Copies each field. Vector2Int is a struct, so the copy shares no state with origin.
    /// </summary>
    public MountainTypeFilter(MountainTypeFilter origin)
    {
        this.mountainType = origin.mountainType;
        this.percentage = origin.percentage;
        this.minMaxEllipseHeight = origin.minMaxEllipseHeight;
        this.minMaxEllipseWidth = origin.minMaxEllipseWidth;
    }
}
#endregion
