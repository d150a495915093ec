/*
 * Crops as single bits from 1<<1 to 1<<19, so a set of crops fits in one int. For example,
 * Wheat|Barley is 64+128 = 192, and Undefined (0) is the empty set.
 */
using UnityEngine;
using System;

[Flags]
public enum CropName
{
    Undefined = 0,

    Cabbage = 1 << 1,
    Parsnip = 1 << 2,
    Melon = 1 << 3,
    Carrot = 1 << 4,
    Potato = 1 << 5,
    Wheat = 1 << 6,
    Barley = 1 << 7,
    Oat = 1 << 8,
    Rye = 1 << 9,
    Rice = 1 << 10,
    Corn = 1 << 11,
    Echinacea = 1 << 12,
    Dandellion = 1 << 13,
    Lavender = 1 << 14,
    Mushroom = 1 << 15,
    Grape = 1 << 16,
    Hop = 1 << 17,
    Foliage = 1 << 18,
    Pumpkin = 1 << 19
}
