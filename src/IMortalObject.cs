/// <summary>
/// A living being that leaves a corpse when it dies (a base NPC or a base animal). The corpse keeps
/// it and saves it by its number ID.
/// </summary>
public interface IMortalObject
{
    int GetNumID();
}
