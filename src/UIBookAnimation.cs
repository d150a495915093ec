/// <summary>
/// Book UI transitions between closed and open; None is zero.
/// </summary>
public enum UIBookAnimation
{
    None, ClosedToOpen, OpenToClosed
}
