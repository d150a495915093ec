/*
 * Build menu asset kinds as single bits, so one value can hold several kinds; for example,
 * Floor|Wall is 3.
 */
using System;
using UnityEngine;

[Flags]
public enum BuildMenuAssetType
{
    Floor = 1 << 0,
    Wall = 1 << 1,
    Structure = 1 << 2,
    Decoration = 1 << 3,
    Roof = 1 << 4,
    Zone = 1 << 5,
    Tool = 1 << 6,
    Template = 1 << 7
}
