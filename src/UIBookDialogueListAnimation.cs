/// <summary>
/// Dialogue list transitions between closed and open; None is zero.
/// </summary>
public enum UIBookDialogueListAnimation
{
    None, ClosedToOpen, OpenToClosed
}
