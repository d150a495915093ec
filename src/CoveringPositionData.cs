using UnityEngine;

/// <summary>
/// Build rule for one covered position: which terrains and floor types it may be placed on.
/// </summary>
[System.Serializable]
public class CoveringPositionData
{
    public Vector3Int position;
    /// <summary>
    /// Both fields default to All, so a position with no settings allows every terrain and floor
    /// type.
    /// </summary>
    public TerrainTypeName canBuildOnTerrainNames = TerrainTypeName.All;
    public FloorType canBuildOnFloorTypes = FloorType.All;

    public CoveringPositionData(Vector3Int newPos, FloorType canBuildOnFloorTypes, TerrainTypeName canBuildOnTerrainNames)
    {
        this.position = newPos;
        this.canBuildOnTerrainNames = canBuildOnTerrainNames;
        this.canBuildOnFloorTypes = canBuildOnFloorTypes;
    }

}
