/// <summary>
/// Desk screen transitions between closed and open; None is zero.
/// </summary>
public enum UIDeskScreenAnimation
{
    None, ClosedToOpen, OpenToClosed
}
