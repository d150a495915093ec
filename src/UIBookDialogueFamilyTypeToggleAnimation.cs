/// <summary>
/// Family type toggle transitions between closed and open; None is zero.
/// </summary>
public enum UIBookDialogueFamilyTypeToggleAnimation
{
    None, ClosedToOpen, OpenToClosed
}
