/*
 * Two game modes; Tutorial is 0 and therefore the default value.
 */
using UnityEngine;

public enum GameMode
{
    Tutorial = 0,
    Standard = 1
}
