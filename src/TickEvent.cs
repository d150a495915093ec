using UnityEngine.Events;

/**
 * Used by objects that perform an action every game tick in the scene Logic.
 * P0 = tick
 * P1 = amount of ticks passed
 */
public class TickEvent : UnityEvent<uint, uint>
{

}
