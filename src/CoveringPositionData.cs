using UnityEngine;

/// <summary>
/// Build rule for one covered position: which terrains and floor types it may be placed on.
/// </summary>
[System.Serializable]
public class CoveringPositionData
{
    public Vector3Int position;
    /// <summary>
    /// Both fields default to every value, so a position with no settings allows every terrain and floor
    /// type.
    /// </summary>
    public TerrainTypeName canBuildOnTerrainNames = TerrainTypeName.Bedrock | TerrainTypeName.Water | TerrainTypeName.Clay | TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest | TerrainTypeName.Mountain;
    public FloorType canBuildOnFloorTypes = FloorType.Indoor | FloorType.Outdoor | FloorType.Bridge;

    public CoveringPositionData(Vector3Int newPos, FloorType canBuildOnFloorTypes, TerrainTypeName canBuildOnTerrainNames)
    {
        this.position = newPos;
        this.canBuildOnTerrainNames = canBuildOnTerrainNames;
        this.canBuildOnFloorTypes = canBuildOnFloorTypes;
    }

}
