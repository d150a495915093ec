/*
 * Lists skill names, numbered implicitly from Undefined = 0, so Cooking is 1 and Building is 2.
 * Inserting a member shifts every later value wherever values are stored as numbers.
 */
using UnityEngine;


namespace Skills
{
    public enum SkillName
    {
        Undefined = 0,

        Cooking,

        Building,

        Reading,
        Writing,

        Woodcutting,

        Consecration,

        HorseRiding,

        SwordFighting,

        Archery,

        SpearFighting,

        AxeFighting,

        FistFighting,

        WarVeteran
    }
}
