/*
 * Declares a UnityEvent type whose listeners receive a single float value.
 */
using UnityEngine.Events;

public class SoilPercentageAdjustedEvent : UnityEvent<float>
{
}
