/// <summary>
/// Selection highlight transitions between closed and open, with None at zero.
/// </summary>
public enum SelectionHighlightAnimation
{
    None, ClosedToOpen, OpenToClosed
}
