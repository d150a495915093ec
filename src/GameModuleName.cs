/*
 * Game modules as single bits from 1<<1 to 1<<14, so enabled modules combine in one int. For
 * example, Sickness|Plagues is 32+512 = 544, and Undefined (0) means none.
 */
using System;
using UnityEngine;

[Flags]
public enum GameModuleName
{
    Undefined = 0,

    RoyaltyResources = 1 << 1,
    RoyaltySoldiers = 1 << 2,
    ClergyDonations = 1 << 3,
    CriminalActs = 1 << 4,
    Sickness = 1 << 5,
    Oppositions = 1 << 6,
    ConstructionTiers = 1 << 7,
    CreativeMode = 1 << 8,
    Plagues = 1 << 9,
    AggressiveAnimals = 1 << 10,
    NobleInfluence = 1 << 11,
    DynamicTerrain = 1 << 12,
    PermanentPaths = 1 << 13,
    MarketVolatility = 1 << 14
}
