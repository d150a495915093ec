/*
 * A UnityEvent whose listeners receive an IHeatSource argument.
 */
using UnityEngine.Events;

public class HeatSourceChangedEvent : UnityEvent<IHeatSource>
{
}
