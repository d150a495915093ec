/*
 * Two goal bonus usage modes; Always is 0 and therefore the default.
 */
using UnityEngine;

public enum CurrentGoalBonusUsage
{
    Always = 0,

    TimeBased = 1
}
