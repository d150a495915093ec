/// <summary>
/// Names each wall and fence type; Undefined sits at 16, so zero is HayWall rather than Undefined.
/// </summary>
public enum WallName
{
    HayWall,
    WattleWall,
    CobWall,
    WoodenWall,
    LimeWall,
    StoneWall,
    BrickWall,
    WattleFence,
    WoodenFence,
    SteelFence,
    MountainWallStone,
    MountainWallLimestone,
    MountainWallIron,
    MountainWallCopper,
    MountainWallSilver,
    MountainWallGold,
    Undefined,
    StoneFence,
    LimestoneFence,
    BushFence
}
