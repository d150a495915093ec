/*
 * Four default equipment sets numbered 0 to 3; Peasant is the default value.
 */
using UnityEngine;

public enum DefaultEquipmentSet
{
    Peasant = 0,
    Noble = 1,
    Soldier = 2,
    Monk = 3
}
