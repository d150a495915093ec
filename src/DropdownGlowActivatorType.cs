/*
 * Glow activator kinds numbered 0 to 3, with GlowingProfession as the default.
 */
using UnityEngine;

public enum DropdownGlowActivatorType
{
    GlowingProfession = 0,
    UndefinedProfession = 1,
    ItemText = 2,
    Auto = 3
}
