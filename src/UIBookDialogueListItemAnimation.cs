/// <summary>
/// Dialogue list item transitions between closed and open; None is zero.
/// </summary>
public enum UIBookDialogueListItemAnimation
{
    None, ClosedToOpen, OpenToClosed
}
