/*
 * Twenty-two difficulty settings numbered 0 to 21 without gaps, covering task timing, taxes,
 * degradation, sensitivities, rates, penalties, supplies, markets, caravans, visitors and terrain.
 * The explicit numbers keep each option's value fixed however the list is rearranged.
 */
using UnityEngine;

public enum DifficultyOption
{
    TimeToExecuteTasks = 0,
    ProfessionLevelImpact = 1,
    TaxationStrength = 2,
    StructureDegradation = 3,
    SoilDegradation = 4,
    SoilImpact = 5,
    LikelihoodToSettle = 6,
    TemperatureSensitivity = 7,
    VillagerSensitivity = 8,
    CriminalityRate = 9,
    PregnancyRate = 10,
    ExpellingPenalty = 11,
    SeizingPenalty = 12,
    StartingSupplies = 13,
    ArrivingFamilySupplies = 14,
    MarketVolatility = 15,
    CaravanRate = 16,
    CaravanGoodsAmount = 17,
    VisitorRate = 18,
    VegetationSpread = 19,
    TerrainGrowth = 20,
    PathGeneration = 21
}
