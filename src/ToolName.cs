/// <summary>
/// Enum containing list of tool names (used when the player uses the world interaction tools)
/// </summary>
public enum ToolName 
{
    /// <summary>
    /// Undefined is 0, so a default value means no tool is active. Terraform entries go at the end.
    /// </summary>
    Undefined,
    RemovalTool,
    EraseZonesTool,
    TerraformClay,
    TerraformSand,
    TerraformWater,
    TerraformGrass,
    TerraformForest
}
