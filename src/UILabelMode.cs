/// <summary>
/// Modes for a UI label, numbered in declaration order with LabelKey at zero.
/// </summary>
public enum UILabelMode 
{ 
    LabelKey, UseTipTriggerValue, TutorialBook, ZoneFlavor,
    ZoneTitle, NeedName, ResourceName, CookingIngredient,
    StructureFlavor, TerrainType, DifficultyClass, BuildableTierName,
    RoyaltyType, WarehouseResourceMode, FinancesTabName,
    AccountingTabHelp
}
