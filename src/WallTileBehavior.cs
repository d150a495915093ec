/// <summary>
/// Enum representing all possible ways a wall structure can behave (depending on which assets it uses)
/// </summary>
public enum WallTileBehavior 
{ 
    /// <summary>
    /// Complex is 0 and so is the default behavior.
    /// </summary>
    Complex, Simple, Single
}
