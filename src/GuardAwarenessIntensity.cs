/*
 * Guard awareness intensities ascending from None at 0 to High at 3.
 */
using UnityEngine;

public enum GuardAwarenessIntensity
{
    None = 0,
    Low = 1,
    Medium = 2,
    High = 3
}
