/// <summary>
/// Roof visibility levels, from None at zero up to All.
/// </summary>
public enum RoofVisibilityState
{
    None, WallsOnly, All
}
