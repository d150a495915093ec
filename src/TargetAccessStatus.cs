/// <summary>
/// Outcomes of a target access check; Default is zero, and the rest name specific results such as
/// blocked, reserved, non-walkable or no path.
/// </summary>
public enum TargetAccessStatus
{
    Default, Valid, BlockedByObject, ReservedWhenRequiredFree,
    OverlapingWithReservedStructure, OverlapingWithReservedStructureBlueprint, OverlapingWithReservedWallBlueprint,
   OverlapingWithReservedFloorBlueprint, OverlapingWithReservedDecorationBlueprint, NonWalkable, 
   BlockedByCorpseWhenRequiredFree, CantReachForImmobilized, PathNotFound, FinishedExecution, 
   NoAccessPointsAvailable

}
