using System;

/// <summary>
/// Terrain types that can be applied to each tile of the ground
/// </summary>
[Flags]
public enum TerrainTypeName
{
    /// <summary>
    /// Each terrain is its own bit, so combinations such as Sand | Grass = 48 can be stored
    /// together. The value 1 is not used.
    /// </summary>
    Undefined,
    Bedrock = 2,

    Water = 4,

    Clay = 8,
    Sand = 16,
    Grass = 32,
    Forest = 64,
    Mountain = 128
}
