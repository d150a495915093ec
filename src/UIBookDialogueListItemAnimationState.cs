/// <summary>
/// Resting states of a dialogue list item, with closed at zero.
/// </summary>
public enum UIBookDialogueListItemAnimationState
{
    closed, open
}
