/// <summary>
/// Selects what a hover tooltip displays, from plain text by key or by value to specific game data
/// such as zones, skills, equipment and market actions. Values follow declaration order, with
/// TextByKey at zero.
/// </summary>
public enum UIOnHoverTooltipDisplayType
{
    TextByKey, TextByValue, ButtonTooltip, DropdownTooltip, ToggleTooltip,
    ZoneName, ZoneOwner, BarLabel, ResourceName, WantsToSellOrBuy,
    AnimalName, ToolName, Status, NPCStats, SkillName,
    EquipmentName, ScheduledExecution, ScheduledCelebration, ProfessionName,
    PaidForRestOfSeason, ProposeMarriage, MarketActionDataType, ImportantPersonType,
    FamilyHighestProfession, DebuffDefinition,FamilyBookPageType, EquipmentSlotToggle, EquipmentSlotDisplay,
    DelayedEncounter, DayOfSeason, AwaitingBaby, AssasinateThreatLevel, AnimalToSell,
    WildAnimalActionType, CavalryFlag, AvailableHorses, GameModuleDescription, DifficultyOptionDescription,
    MaximumAgeInfo, CustomPrefab, AccountingTabHelp, MaximumAgeInfoSimple, SpeedToggle,
    FreeInStock, HoldingDelivery, WarehouseResourceModeTip
}
