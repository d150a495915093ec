/*
 * Construction tier names: Undefined at 0, then Default, Woodworking and Architect.
 */
using UnityEngine;

public enum BuildableTierName
{
    Undefined = 0,
    Default = 1,
    Woodworking = 2,
    Architect = 3
}
