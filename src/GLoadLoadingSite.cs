/// <summary>
/// Standard-layer goal toward NPC_loadLoadingSite with the delivery icon. Its priority is always
/// the base value for its name, with no check on the agent. currentGoalBonusUsage is never
/// assigned, so it keeps the enum's default value.
/// </summary>
public class GLoadLoadingSite : AIGoal {
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }

    public GLoadLoadingSite() : base(null, null) {
        goalName = "GLoadLoadingSite";
        AddGoalState("NPC_loadLoadingSite", true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.DeliveringDelivery);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        return AIGoalPriorities.basePriorities[goalName];
    }
}
