/// <summary>
/// The two resting states a selection highlight animates between.
/// </summary>
public enum SelectionHighlightAnimationState
{
    closed, open
}
