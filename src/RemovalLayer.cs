/*
 * Flag layers that a removal can target; values start at 1 << 1, so Structures = 2, and Walls |
 * Roofs = 8 | 16 = 24.
 */
using System;
using UnityEngine;

[Flags]
public enum RemovalLayer
{
    Undefined                       = 0,

    Structures =        1 << 1,
    Floors =            1 << 2,
    Walls =             1 << 3,
    Roofs =             1 << 4,
    Decorations =       1 << 5,
    Trees =             1 << 6,
    Clay =              1 << 7,
    Rock =              1 << 8,
    Herbs =             1 << 9
}
