/*
 * Toggle group animation directions; None is 0 and therefore the default.
 */
using UnityEngine;

public enum FamilyTypeToggleGroupAnimation
{
    None = 0,

    ClosedToOpen = 1,
    OpenToClosed = 2
}
