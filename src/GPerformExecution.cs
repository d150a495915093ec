/// <summary>
/// Emergency-layer goal toward NPC_executeCriminal, available only while CriminalityManager says an
/// execution should happen. An agent whose current goal is GPresentExecution gets 100 added to the
/// base value, so a base of 500 becomes 600.
/// </summary>
public class GPerformExecution : AIGoal {
    public GPerformExecution() : base(null, null) {
        goalName = "GPerformExecution";
        AddGoalState("NPC_executeCriminal", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        if (!CriminalityManager.instance.ShouldPerformExecution()) {
            return -1f;
        }
        
        if (aiAgent.currentGoal is GPresentExecution) {
            return AIGoalPriorities.basePriorities[goalName] + 100L;
        }
        return AIGoalPriorities.basePriorities[goalName];
    }

}
