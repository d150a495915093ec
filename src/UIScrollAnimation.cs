/// <summary>
/// Scroll transitions across hidden, closed and open states; None is zero.
/// </summary>
public enum UIScrollAnimation
{
    None, HiddenToClosed, ClosedToOpen, OpenToClosed, ClosedToHidden
}
