public enum PlayerManagerState
{
    Idle, //Player game state is idle (blueprints out of their idle list can appear) | no specific stage is selected
    /// <summary>
    /// Unlike RoomVisibleIdle, items on other floors can be seen and NPC behavior traced.
    /// </summary>
    GameIdle, //the player item state changes to Idle. You can see items from different floors when clicking on them. You can trace their npc's behavior.  | no UI on the screen for player modes. 
    BuildWall,
    BuildFloor,
    BuildZone,
    /// <summary>
    /// Items on other floors cannot be seen and NPC behavior cannot be traced.
    /// </summary>
    RoomVisibleIdle, //the player item state changes to Idle. You cannot see items from different floors when clicking on them. You cannot trace their npc's behavior. | UI visible, tutorial blueprint unavailable, multiple UI elements interact
    BuildStructure,
    BuildDecoration,
    BuildRoof,
    EraseTool,
    MainMenuIdle, //placeholder for future needs
    BuildTemplate
}
