/*
 * Holds world-generation settings and turns one terrain layer's filters and intersections into
 * plain numeric forms.
 */
using System;
using System.Collections.Generic;

public class GenerateWorldData
{
    public MapTypeName mapTypeName;
    public List<TerrainLayer> terrainLayers;
    public List<MountainTypeFilter> mountains;

    public MountainType baseMountain;

    public int columns;
    public int rows;
    public float perlinZoom;
    public float perlinShiftV; //V as in vertical
    public float perlinShiftH; //H as in horizontal

    public SideType seaType;
    public LineType riverType;

    public List<Tuple<float, int>> GetLimitValues(int layer)
    {
        List<Tuple<float, int>> limits = new List<Tuple<float, int>>();
        foreach (TerrainTypeFilter ttF in terrainLayers[layer].filters)
        {
            // A filter whose terrainType is the enum's zero value is stored as -1. Every other
            // type keeps its own integer. Pairs follow the filter order, each with its
            // terrainValue.
            limits.Add(new Tuple<float, int>(ttF.terrainValue, (int)(ttF.terrainType == 0 ? (TerrainTypeName)(-1) : ttF.terrainType)));
        }
        return limits;
    }

    public int[] GetIntersections(int layer)
    {
        // Layer 0 yields null, not an empty array, so callers must check for null before reading
        // it.
        if (layer == 0)
        {
            return null;
        }

        int[] intersections = new int[terrainLayers[layer].intersectWith.Count];
        for (int i = 0; i < terrainLayers[layer].intersectWith.Count; i++)
        {
            intersections[i] = (int)terrainLayers[layer].intersectWith[i];
        }
        return intersections;
    }
}
