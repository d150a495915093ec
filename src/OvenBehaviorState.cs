/// <summary>
/// Oven progress states, with Empty = 0 as the default.
/// </summary>
public enum OvenBehaviorState
{
    Empty, Baking, Done
}
