/*
 * A named recipe pairing resource cost arrays with production arrays, serializable by Unity.
 */
using UnityEngine;

[System.Serializable]
public struct StructureRecipe
{
    public string recipeName;
    public ResourceCostTuple[] cost;
    public ResourceCostTuple[] production;
}
