/// <summary>
/// Sides Left, Right, Bottom and Top, with None at zero.
/// </summary>
public enum SideType 
{ 
    None, Left, Right, Bottom, Top
}
