/*
 * Build priority levels with uneven gaps, from 10 for Unimportant up to 1000 for Prioritized.
 */
using UnityEngine;

public enum BuildPriorityLayer
{
    Unimportant = 10,
    Basic = 20,
    Normal = 30,
    High = 40,
    Urgent = 45,
    Immediate = 60,
    Prioritized = 1000
}
