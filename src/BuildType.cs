/// <summary>
/// Six build categories numbered 0 to 5; Wall, at 0, is the default value.
/// </summary>
public enum BuildType
{
    Wall = 0,
    Floor = 1,
    Room = 2,
    ProductionObject = 3,
    Furniture = 4,
    Building = 5
}
