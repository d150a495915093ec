/// <summary>
/// Mining goal for one resource. For a ResourceName value R, goalName becomes "G_MineMountain" plus
/// R, and the goal state is "NPC_mineMountain" plus R. executionCounter goes up in BeginExecution
/// and down in EndExecution, so it counts this instance's current executions only if the calls are
/// paired. The priority comes from CalculateResourceProductionPriority, given the resource, that
/// counter, and the "GMineSpecificMountain" base priority and dynamic range, which are shared by
/// all resources.
/// </summary>
public class GMineSpecificMountain : AIGoal {
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }
    private int executionCounter;

    private ResourceName resource;

    public GMineSpecificMountain(Zone zone, ResourceName resource, bool timeBasedBonus = false) : base(zone, null) {
        this.resource = resource;
        goalName = "G_MineMountain" + resource.ToString();

        AddGoalState("NPC_mineMountain" + resource.ToString(), true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.MineMountain);
        priorityLayer = AIGoalPriorityLayer.Standard;
        if (timeBasedBonus) {
            currentGoalBonusUsage = CurrentGoalBonusUsage.TimeBased;
        }
    }

    public override void BeginExecution() {
        executionCounter++;
    }

    public override void EndExecution() {
        executionCounter--;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        return CalculateResourceProductionPriority(resource, AIGoalPriorities.basePriorities["GMineSpecificMountain"], AIGoalPriorities.dynamicRanges["GMineSpecificMountain"], executionCounter);
    }
}
