/*
 * Four quality tiers as single bits, so Tier1|Tier3 is 5; Undefined means no tier is set.
 */
using UnityEngine;

[System.Flags]
public enum EquipmentQuality
{
    Undefined = 0,

    Tier1 = 1 << 0,
    Tier2 = 1 << 1,
    Tier3 = 1 << 2,
    Tier4 = 1 << 3,
}
