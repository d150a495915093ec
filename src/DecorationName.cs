/*
 * Six decoration kinds numbered 0 to 5; Torch is the default value.
 */
using UnityEngine;

public enum DecorationName
{
    Torch = 0,
    Candle = 1,
    Painting = 2,
    WoodenWindow = 3,
    SteelWindow = 4,
    ExpensiveWindow = 5
}
