using UnityEngine.Events;

/**
 * Used by objects that need to act upon the game's speed changing
 * Invoked whenever the game speed is set & a new speed differs from the current speed.
 * P0 = previous speed multiplier
 * Note: game speed changes can be cancelled in some instances (TrySetGameSpeed) by popups.
 */
public class GameSpeedChangedEvent : UnityEvent<float>
{

}
