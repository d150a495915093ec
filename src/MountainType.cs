/*
 * Mountain kinds: stone, limestone, iron, copper, silver and gold.
 */
using UnityEngine;

public enum MountainType
{
    StoneMountain,
    LimestoneMountain,
    IronMountain,
    CopperMountain,
    SilverMountain,
    GoldMountain,
}
