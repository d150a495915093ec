/*
 * Five difficulty steps ascending from Min at 0 to Max at 4.
 */
using UnityEngine;

public enum DifficultyClass
{
    Min = 0,
    Easy = 1,
    Normal = 2,
    High = 3,
    Max = 4
}
