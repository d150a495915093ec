/// <summary>
/// Line shapes made up of four sides, four corners, four T entries, vertical, horizontal and All.
/// </summary>
public enum LineType
{
    None, Left, Right, Bottom, Top,
    RBCorner, RTCorner, LBCorner, LTCorner,
    TR, TB, TL, TT, Vertical, Horizontal, All,
}
