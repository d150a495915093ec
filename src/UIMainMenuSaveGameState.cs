/// <summary>
/// Save game menu states: the basic view or one of three prompts.
/// </summary>
public enum UIMainMenuSaveGameState
{
    Basic, SuccessPrompt, OverwritePrompt, ValidNamePrompt
}
