/*
 * Holds two enums: the tutorial chapters, with Undefined at zero, and the triggers that raise
 * tutorial tips, with HungerDrop at zero. Both take their values from declaration order.
 */
using System;

public enum TutorialChapters
{
    Undefined,
    Controls,
    Families,
    Zones,
    Fealty,
    Building,
    Resources,
    Cooking,
    Market,
    Taxes,
    People,
    Animals,
    Demesne,
    Planting,
    Clergy,
    Ruling
}




/// <summary>
/// Enum containing all possible tutorial tip triggers (those used today, and those that are obsolete)
/// </summary>
public enum TutorialTipTrigger
{
    HungerDrop, ZonePlaced, ZoneRemoved, FarmingSpot, SellingResources,
    /// <summary>
    /// OBSOLETE to OBSOLETE4 keep their slots, so removing any of them would renumber every later
    /// trigger.
    /// </summary>
    ChickenBed, Feeder, OBSOLETE, BuyingResources, Farmland,
    OBSOLETE2, OBSOLETE3, DeleteMode, OBSOLETE4, StructureBlocked,
    Household, FrankalmoigneType, FeeFarmType, ArtisanStudy, AnimalPregnant,
    TaxPaymentDay, VillagerSleepsOnGround, StructureBP, StorageBP, RoofBP,
    Warehouse, GrantingResources, Storefronts, AnimalRestrictions, KingdomTax,
    SocageType, CaravanMarketplace, InnZone, TemperatureDrop, SeizingResources,
    StewardryType
}
