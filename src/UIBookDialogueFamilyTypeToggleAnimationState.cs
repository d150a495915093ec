/// <summary>
/// Resting states of the family type toggle, with closed at zero.
/// </summary>
public enum UIBookDialogueFamilyTypeToggleAnimationState
{
    closed, open
}
