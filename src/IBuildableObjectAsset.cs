/*
 * Build menu asset that constructs and removes objects and supplies footprint, access points,
 * timings, beauty and tier data.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IBuildableObjectAsset : IBuildMenuAsset
{
    BuildableObjectType GetBuildableObjectType();
    int GetSpecificNameID();
    void RemoveObject(IBuildableObject buildableObject);
    float GetSalvageRatio();
    /// <summary>
    /// The covered cells depend on both the position and the rotation.
    /// </summary>
    List<Vector3Int> GetCoveredGridspots(Vector3Int posInGrid, int rotation);

    Vector3Int GetOffsetFromRotation(int rotation);
    int GetDeconstructTime();
    int GetConstructTime();
    /// <summary>
    /// The defaults are visual variation 0 and fromGeneration true, so a call that omits them
    /// counts as coming from generation.
    /// </summary>
    IBuildableObject ConstructObject(Vector3Int pos, int rotationint, int visualVariationID = 0, bool fromGeneration = true);
    List<AccessPoint> CalculateAccessPoints(Vector3Int posInGrid, int rotation);
    List<AccessPoint> CalculateSecondaryAccessPoints(Vector3Int posInGrid, int rotation);
    float GetBuildPriority();
    int GetBeautyValue();
    int GetBeautyRadius();
    BuildableTierName GetBuildableTier();
    bool CanBeBuiltByPlayer();
}
