/// <summary>
/// Pages of the new-game setup, from standard settings through to starting families.
/// </summary>
public enum NewGamePageType
{
    StandardSettings,
    GameModuleSettings,
    DifficultySettings,
    CreateMap,
    StartingFamilies,
}
