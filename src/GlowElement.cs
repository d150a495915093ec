using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Values are explicit and sparse in meaning, so tutorial data referring to them by number stays
/// valid only if existing values are never changed. Undefined is zero. New elements are appended at
/// the end, e.g. WarehouseBookRoyaltyTab at 95, rather than grouped with related ones, which keeps
/// earlier numbers stable.
/// </summary>
public enum GlowElementID
{
    Undefined = 0,

    TutorialBook = 1,
    ControlsChapter = 2,
    WarehouseBook = 3,
    FinanceGrantTab = 4,
    FinanceTradeTab = 5,
    WarehouseFamilyDropdown = 6,
    WarehouseFamilyDropdownItem = 7,
    WarehouseResourceItemAmountInput = 8,
    ZoneSoilManagementButton = 9,
    PopulationBookButton = 10,
    WarehouseTradeSpecificAmountConfirm = 11,
    WarehouseTradePricingTypeFree = 12,
    ZoneVisibility = 13,
    ZoneHighlight = 14,
    FeafButton = 15,
    FeafFamilyDropdown = 16,
    FeafFamilyDropdownContent = 17,
    FeafFealtyTypeDropdown = 18,
    FeafFealtySocage = 19,
    FeafSocageSlider = 20,
    FeafConfirm = 21,
    ZonePriorityManagementButton = 22,
    PriorityProductionTab = 23,
    PriorityUpButton = 24,
    PriorityApprove = 25,
    ZoneBuildMenu = 26,
    BuildMenuAssetZone = 27,
    BuildMenuAsset = 28,
    BuildZone = 29,
    ProductionBuildMenu = 30,
    BuildObject = 31,
    PlantingTab = 32,
    PlantingUpButton = 33,
    PlantingApprove = 34,
    AnimalsTab = 35,
    AnimalsUpButton = 36,
    AnimalsApprove = 37,
    StoragesBuildMenu = 38,
    FurnitureBuildMenu = 39,
    WallBuildMenu = 40,
    QuickBuildItem = 41,
    FinanceSeizeTab = 42,
    PopulationBookPeasantsTab = 43,
    PopulationBookArtisansTab = 44,
    PopulationBookDemesneTab = 45,
    WarehouseResourceItemActionButton = 46,
    RoofBuildMenu = 47,
    SoilPercentage = 48,
    PopulationBookClergyTab = 49,
    PopulationBookCategoryItem = 50,
    SellAllButton = 51,
    ZoneAnimalManagementButton = 52,
    ZoneTreeManagementButton = 53,
    ZoneCategoryTabEssentials = 54,
    ZoneCategoryTabPeasants = 55,
    ZoneCategoryTabNobles = 56,
    ZoneCategoryTabClergy = 57,
    RemoveStructureTool = 58,
    FinanceBuyTab = 59,
    PopulationBookNPCListItem = 60,
    RulingActionEnlistServant = 61,
    RulingActionEnlistClergy = 62,
    RulingActionEnlistMilitary = 63,
    RulingActionMakeImportantPerson = 64,
    RulingActionPromoteGeneral = 65,
    ConfirmMessageOKButton = 66,
    SelectGeneralRegimentDropdown = 67,
    SelectGeneralRegimentDropdownItem = 68,
    ConfirmPromoteGeneral = 69,
    OpenEditEquipment = 70,
    SelectEquipmentSlot = 71,
    SelectEquipmentItem = 72,
    ConfirmEquipmentChange = 73,
    CreateNewRegimentButton = 74,
    SelectNewRegimentTypeButton = 75,
    ConfirmNewRegimentButton = 76,
    IncreaseGroupLimitationButton = 77,
    ProductionCategoryTabEssentials = 78,
    ProductionCategoryTabPeasants = 79,
    ProductionCategoryTabNobles = 80,
    ProductionCategoryTabClergy = 81,
    RegimentCavalryFlag = 82,
    SendRegimentToWarButton = 83,
    DecorationBuildMenu = 84,
    WarehouseBookPeasantTab = 85,
    WarehouseBookClergyTab = 86,
    WarehouseBookArtisanTab = 87,
    WarehouseBookCaravanTab = 88,
    WarehouseTradeItem = 89,
    WarehouseTradeSpecificAmountInput = 90,
    WarehouseTradeSellAction = 91,
    WarehouseTradeSellSpecificMode = 92,
    WarehouseTradeLocalMarket = 93,
    WarehouseBookNoblesTab = 94,
    WarehouseBookRoyaltyTab = 95
}


/// <summary>
/// Only the first two values are explicit; from SellForFree on, each value is one more than the
/// previous, so SellForFree is 3 and BuildZone 4. Inserting an entry in the middle renumbers all
/// later sequences, so new sequences go at the end.
/// </summary>
public enum GlowSequenceID
{
    Undefined = 0,

    OpenKnowledgeBook = 1,
    DonateResources = 2,
    SellForFree,
    BuildZone,
    AssignFeaf,
    AdjustPriority,
    BuildProductionStructure,
    AdjustAnimalLimits,
    AdjustPlanting,
    BuildStorageStructure,
    BuildFurnitureStructure,
    BuildWallOrDoor,
    BuildDoor,
    BuildQuickbuildStructure,
    SeizeResources,
    HighlightZone,
    OpenZones,
    BuildRoof,
    AdjustSoilPercentage,
    BuyFromCaravan,
    MarkStructureForRemoval,
    BuyResources,
    EnlistServant,
    EnlistClergy,
    EnlistMilitary,
    MakeImportantPerson,
    PromoteGeneral,
    ChangeEquipment,
    UpdateMilitaryRegimentLimitations,
    UpdateSingularWorkGroupLimitations,
    MarkRegimentAsCavalry,
    SendRegimentToWar,
    SellOnMarket,
    BuildDecoration,
    MakeImportantPersonClergy
}

/// <summary>
/// BuildMenu is zero, so a default type points to the build menu.
/// </summary>
public enum GlowSequenceType
{
    BuildMenu = 0,
    WarehouseBook = 1,
    PopulationBook = 2,
    KnowledgeBook = 3,
    ZoneFeaf = 4,
    ZonePriority = 5,
    HUD = 6,
}
