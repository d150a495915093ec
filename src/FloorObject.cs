/*
 * Declares two enums: floor names numbered 0 to 25 without gaps, and FloorType flags for indoor,
 * outdoor and bridge floors.
 */
using UnityEngine;
using System;
using UnityEngine.Tilemaps;

public enum FloorName
{
    OakWood = 0,
    BirchWood = 1,
    MapleWood = 2,
    PoplarWood = 3,
    SpruceWood = 4,
    StoneBlocks = 5,
    StoneTiles = 6,
    SquareStone = 7,
    LimestoneBlocks = 8,
    LimestoneTiles = 9,
    SquareLimestone = 10,
    StonePaving = 11,
    WoodenBridge = 12,
    DirtPath = 13,
    GrassField = 14,
    StoneBridge = 15,
    SteelBridge = 16,
    StoneRoad = 17,
    LimestoneRoad = 18,
    BrickFloor = 19,
    CrudeWood = 20,
    RedCarpet = 21,
    BlueCarpet = 22,
    BrownCarpet = 23,
    GreenCarpet = 24,
    PurpleCarpet = 25
}

/// <summary>
/// Each FloorType is one bit, so a value can carry several; for example, Indoor|Bridge is 5, and no
/// member has the value zero.
/// </summary>
[Flags]
public enum FloorType
{
    Indoor = 1 << 0,
    Outdoor = 1 << 1,
    Bridge = 1 << 2
}
