/*
 * Gives each animal debuff its own bit in an int flags enum, so several debuffs can be combined in
 * one value.
 */
using System;


namespace Debuffs
{
    [Flags]
    public enum AnimalDebuffType : int
    {
        TacticalHunting = 1 << 0,


        AnimalStarving = 1 << 1,

        AnimalHypothermia = 1 << 2,
        AnimalHyperthermia = 1 << 3,

        Groomed = 1 << 4,

        AnimalFreezing = 1 << 5,

        AnimalOverheating = 1 << 6,
    }
}
