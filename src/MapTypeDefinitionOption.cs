/// <summary>
/// Options that define a map type: terrain levels, overlay terrain settings, river and sea types,
/// mountain and climate presets, scale and shifts.
/// </summary>
public enum MapTypeDefinitionOption
{
    IslandsLevel,
    WaterLevel,
    SandLevel,
    GrassLevel,
    ForestLevel,
    OverlayTerrainType,
    OverlayTerrainIntensity,
    OverlayTerrainInverted,
    OverlayTerrainOverMountains,
    OverlayTerrainOverWater,
    RiverType,
    SeaType,
    MountainsPreset,
    ClimatePreset,
    MapScale,
    VerticalShift,
    HorizontalShift
}
