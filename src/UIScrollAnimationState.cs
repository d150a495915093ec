/// <summary>
/// Resting states of a scroll: hidden at zero, then closed and open.
/// </summary>
public enum UIScrollAnimationState 
{ 
    hidden, closed, open
}
