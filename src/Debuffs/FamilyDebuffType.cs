/*
 * Gives each family debuff, from seized or granted goods to crimes and low money, its own bit.
 * This lets several be stored and tested together in one value.
 */
using System;


namespace Debuffs
{
    [Flags]
    public enum FamilyDebuffType
    {
        GrantedResources = 1 << 0,
        SeizedResources = 1 << 1,

        GrantedNormalAnimal = 1 << 2,
        SeizedNormalAnimal = 1 << 3,

        GrantedButcherableOrCorpseAnimal = 1 << 4,
        SeizedButcherableOrCorpseAnimal = 1 << 5,

        FamilyMemberWasExecuted = 1 << 6,
        FamilyExperiencedSeriousCrime = 1 << 7,
        FamilyMemberAssassinated = 1 << 8,

        LowOnMoney = 1 << 9
    }
}
