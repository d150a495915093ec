/// <summary>
/// Removal tool targets: constructions, blueprints or commands.
/// </summary>
public enum RemovalToolMode
{
    Constructions, Blueprints, Commands
}
