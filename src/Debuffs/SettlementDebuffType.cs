/*
 * Gives each settlement-wide debuff its own bit in a flags enum, so several can be held together.
 */
using System;

namespace Debuffs
{
    [Flags]
    public enum SettlementDebuffType
    {
        UnsafeMarketplace = 1 << 0,
        UnsafeTourism = 1 << 1,

        ExecutedCriminal = 1 << 2,
        CriminalOutrage = 1 << 3,
        AssassinationUncovered = 1 << 4,
        FamilyLeftOrGotExpelled = 1 << 5,
        MarketsAreClosed = 1 << 6,
    }
}
