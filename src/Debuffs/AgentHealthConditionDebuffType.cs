/*
 * Gives each agent injury, fracture or sickness its own bit in a flags enum, from bit 0 up to bit
 * 18. An agent can therefore carry any combination of these conditions in one value.
 */
using System;


namespace Debuffs
{
    [Flags]
    public enum AgentHealthConditionDebuffType
    {
        Cut = 1 << 0,
        Swelling = 1 << 1,
        Bruise = 1 << 2,
        Wound = 1 << 3,
        Bite = 1 << 4,
        LegFracture = 1 << 5,
        FootFracture = 1 << 6,
        ArmFracture = 1 << 7,
        HandFracture = 1 << 8,
        SpinalFracture = 1 << 9,
        RibFracture = 1 << 10,
        ShoulderFracture = 1 << 11,
        Cold = 1 << 12,
        Flu = 1 << 13,
        Infection = 1 << 14,
        Pox = 1 << 15,
        Rabies = 1 << 16,
        Measles = 1 << 17,
        BlackDeath = 1 << 18,
    }
}
