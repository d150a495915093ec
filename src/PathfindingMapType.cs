/// <summary>
/// Pathfinding map variants for NPCs, criminals, family members, visitors and animals.
/// </summary>
public enum PathfindingMapType
{
    NPCPassAllDoors,
    Criminal,
    FamilyCriminal,
    FamilyNormal,
    Visitor,
    AnimalDefault,
    AnimalAllowFences,
    AnimalAllowFencesAndDoors,
}
