/*
 * Ambient sound identifiers numbered 1 to 6, with Undefined at 0 as the default.
 */
using UnityEngine;

public enum AmbientName
{
    Undefined = 0,
    Crickets = 1,
    Forest = 2,
    LightRain = 3,
    HeavyRain = 4,
    Wind = 5,
    StrongWind = 6
}
