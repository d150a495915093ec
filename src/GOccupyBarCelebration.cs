/// <summary>
/// Important-layer bar goal that gets its base priority only on public celebration days, and -1
/// otherwise. ValidateTargetabeForOccupyAndRefill accepts a target only if it is a Structure whose
/// behavior is a BarStorageStructureBehavior marked as a celebration bar and owned by the agent's
/// NPC organization. Any other target, including a non-bar structure, gives false.
/// </summary>
public class GOccupyBarCelebration : GOccupyBar {
    public GOccupyBarCelebration(Zone parent) : base(parent) {
        goalName = "GOccupyBarCelebration";
        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        if (PublicCelebrationManager.instance.IsPublicCelebrationDay()) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

    public static bool ValidateTargetabeForOccupyAndRefill(IAITargetable targetable, AIAgent AIAgent) {
        ActiveOrganization activeOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        Structure structure = targetable as Structure;
        if (!ReferenceEquals(structure, null)) {
            BarStorageStructureBehavior barStorageStructureBehavior = structure.GetStructureBehavior() as BarStorageStructureBehavior;
            if (barStorageStructureBehavior != null && barStorageStructureBehavior.IsCelebrationBar()) {
                return barStorageStructureBehavior.GetOwner() == activeOrganization;
            }
        }
        return false;
    }
}
