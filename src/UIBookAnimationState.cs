/// <summary>
/// Resting states of the book UI, with Closed at zero.
/// </summary>
public enum UIBookAnimationState 
{ 
    Closed, Open
}
