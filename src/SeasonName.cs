/*
 * Season flags Spring=2 to Winter=16 combine; Spring|Summer gives 6.
 */
using System;

[Flags]
public enum SeasonName
{
    Undefined,
    Spring = 2,
    Summer = 4,
    Autumn = 8,
    Winter = 16
}
