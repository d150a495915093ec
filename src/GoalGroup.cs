/*
 * Declares two explicitly numbered enums: goal group chapters 1 to 15 and goal groups 1 to 56,
 * each with Undefined at 0. Members named OBSOLETE keep their numbers.
 */
using UnityEngine;


/// <summary>
/// Chapter values run 1 to 15; blank lines group them without affecting their numbers.
/// </summary>
public enum GoalGroupChapterName
{
    Undefined = 0,

    Intro = 1,
    Housing = 2,
    ResourceProduction = 3,
    TemperatureManagement = 4,
    Market = 5,
    FoodProduction = 6,
    AttractingMorePeasants = 7,
    Clergy = 8,

    /// <summary>
    /// Because every member has an explicit value, this stays 9 and Military stays 10 whether or
    /// not the entry remains.
    /// </summary>
    OBSOLETE = 9,

    Military = 10,
    Criminality = 11,

    War = 12,
    Manor = 13,
    ResourceTrading = 14,
    Council = 15
}


/// <summary>
/// Goal group values run 1 to 56 without gaps, counting the two OBSOLETE slots.
/// </summary>
public enum GoalGroupName
{
    Undefined = 0,

    MoveCamera = 1,
    ZoomCamera = 2,
    PauseGame = 3,
    SpeedupTime = 4,
    OpenZones = 5,
    CloseZones = 6,
    OpenKnowledgeBook = 7,
    AssignHouseholds = 8,
    AssignWorkingZones = 9,
    SetupWarehouse = 10,
    DonateResources = 11,
    BuildHouseholds = 12,
    BuildCottage = 13,
    BuildCarpenters = 14,
    BuildManor = 15,
    SetupFarm = 16,
    SetupFishingPool = 17,
    SetupRoyalForest = 18,
    BuildStorage = 19,
    MakeFirewood = 20,
    BuildRoofsAndCampfires = 21,
    BuildMarketplace = 22,
    BuildCaravanMarketplace = 23,
    AnimalCare = 24,
    HarvestingPlants = 25,
    SeizeResources = 26,
    BuildingKitchen = 27,
    SetupPublicSpace = 28,
    FacilitiesForCooking = 29,
    CookingFood = 30,
    BuildInn = 31,
    ClergyInitiation = 32,
    BuildQuarters = 33,
    BuildLibrary = 34,
    BuildBuildersGuild = 35,
    BuildChurch = 36,
    BuildChapel = 37,
    BuildGraveyard = 38,

    /// <summary>
    /// These occupy 39 and 40, so WelcomeArtisans keeps 41 through its own explicit value.
    /// </summary>
    OBSOLETE1 = 39,
    OBSOLETE2 = 40,

    WelcomeArtisans = 41,

    BuildBarracks = 42,
    UpdateEquipmentSoldier = 43,
    SetupSafety = 44,
    BuildJail = 45,
    SetupSafetyNight = 46,
    BuildHospital = 47,
    BuildStables = 48,
    BuildExecutionSite = 49,
    PromoteGeneral = 50,
    SendSoldierToWar = 51,
    EnlistFirstServant = 52,
    EnlistBishop = 53,
    BuildTownHall = 54,
    GrowCouncil = 55,
    MilitaryHighCouncil = 56
}
