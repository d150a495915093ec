/// <summary>
/// Standard-layer bar goal that always returns its base priority. Its validator accepts any
/// Structure with a BarStorageStructureBehavior that is not a celebration bar, with no ownership
/// check. Together with the celebration validator, this splits bars into two disjoint sets.
/// </summary>
public class GOccupyBarNormal : GOccupyBar {
    public GOccupyBarNormal(Zone parent) : base(parent) {
        goalName = "GOccupyBarNormal";
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        return AIGoalPriorities.basePriorities[goalName];
    }

    public static bool ValidateTargetabeForOccupyAndRefill(IAITargetable targetable, AIAgent AIAgent) {
        Structure structure = targetable as Structure;
        if (!ReferenceEquals(structure, null)) {
            BarStorageStructureBehavior barStorageStructureBehavior = structure.GetStructureBehavior() as BarStorageStructureBehavior;
            if (barStorageStructureBehavior != null) {
                return !barStorageStructureBehavior.IsCelebrationBar();
            }
        }
        return false;
    }
}
