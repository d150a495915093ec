/// <summary>
/// Emergency-layer goal toward Agent_leaveVillageForWar, with a sword icon, that may stay active
/// while the agent is mounted. Its priority is the base value whenever the NPC's assigned work
/// group reports IsLeavingMap, and -1 otherwise.
/// </summary>
public class GLeaveMapForWar : AIGoal {
    public override bool CanBeMountedWhileExecuting => true;
    public GLeaveMapForWar() : base(null, null) {
        goalName = "GLeaveMapForWar";
        AddGoalState("Agent_leaveVillageForWar", true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveNPC activeNpc = aiAgent.AIAgentType as ActiveNPC;
        if (activeNpc.GetAssignedWorkGroup().IsLeavingMap()) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }
}
