/*
 * Agent filter kinds; Undefined is 0, so an unset value reads as Undefined.
 */
using UnityEngine;
using UnityEngine.UI;

public enum AgentFilterType
{
    Undefined = 0,

    WorkGroup = 1,
    Prisoners = 2,
    HighCouncil = 3
}
