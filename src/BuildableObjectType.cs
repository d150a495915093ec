/// <summary>
/// Buildable object kinds as distinct bits, which can be combined bitwise even though the enum has
/// no Flags attribute.
/// </summary>
public enum BuildableObjectType
{
    Floor = 1 << 0,
    Structure = 1 << 1,
    Wall = 1 << 2,
    Roof = 1 << 3,
    Decoration = 1 << 4
}
