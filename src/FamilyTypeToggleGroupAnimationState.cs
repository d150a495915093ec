/*
 * Toggle group state with lowercase members; closed is 0 and therefore the default.
 */
using UnityEngine;

public enum FamilyTypeToggleGroupAnimationState
{
    closed = 0,
    open = 1
}
