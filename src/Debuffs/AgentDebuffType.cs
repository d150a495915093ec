/*
 * Gives each agent debuff its own bit in an int-backed flags enum. A set of active debuffs can
 * then be held in one value, combined with bitwise OR and tested with AND. There is no zero
 * member, so the empty set is an unnamed 0.
 */
using System;


namespace Debuffs
{
    [Flags]
    public enum AgentDebuffType
    {
        HappyWithPartner = 1 << 0,
        AngryWithPartner = 1 << 1,
        HasLostFriendOrFamily = 1 << 2,
        UnhappyWithSalary = 1 << 3,

        Hypothermia = 1 << 4,
        Hyperthermia = 1 << 5,

        Starving = 1 << 6,

        EssenceOfLife = 1 << 7,
        FilledWithLifeForce = 1 << 8,

        ToughSkin = 1 << 9,
        SpirituallyLifted = 1 << 10,

        BadBed = 1 << 11,
        BadMeal = 1 << 12,

        SpentPrivateMoneyOfNecessity = 1 << 13,

        Promoted = 1 << 14,
        Demoted = 1 << 15,

        Blessed = 1 << 16,

        Overheating = 1 << 17,

        Imprisoned = 1 << 18,

        RecentCelebration = 1 << 19,

        AssassinatedServantMember = 1 << 20,
        AssassinatedMilitaryMember = 1 << 21,
        AssassinatedRulerMember = 1 << 22,

        Freezing = 1 << 23,

        OBSOLETE3 = 1 << 24,
        OBSOLETE4 = 1 << 25,

        Resentful = 1 << 26,
        Motivated = 1 << 27,

        RulerLacksComfort = 1 << 28,
        RulerIsLonely = 1 << 29,
        RulerIsDisgusted = 1 << 30,
        /// <summary>
        /// Shifting 1 by 31 sets the sign bit, so this member's value is int.MinValue, which is
        /// negative. Every bit of int is now used, so a further member needs a wider underlying
        /// type.
        /// </summary>
        RulerIsBored = 1 << 31
    }
}
