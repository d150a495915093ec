/// <summary>
/// How a game is entered: from the menu, as a standard or tutorial start, or from a save file.
/// </summary>
public enum LoadGameModes
{
    Menu,
    LoadStandard,
    LoadTutorial,
    LoadSaveFile
}
