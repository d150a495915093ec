/*
 * Goal priority tiers, each a thousand times the next lower one; long is needed because Extreme's
 * 10^12 exceeds the int range.
 */
using UnityEngine;

public enum AIGoalPriorityLayer : long
{
    Extreme = 1000000000000,

    Emergency = 1000000000,
    Important = 1000000,
    Standard = 1000,
    NiceToHave = 1
}
