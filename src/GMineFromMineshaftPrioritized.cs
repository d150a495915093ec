/// <summary>
/// Reaches the same NPC_mineFromMineshaft state, with the same zone and timeBasedBonus handling, as
/// GMineFromMineshaft. Only goalName differs, so its fixed priority is read from the
/// "GMineFromMineshaftPrioritized" entry instead.
/// </summary>
public class GMineFromMineshaftPrioritized : AIGoal {
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }
    public GMineFromMineshaftPrioritized(Zone zone, bool timeBasedBonus) : base(zone, null) {
        goalName = "GMineFromMineshaftPrioritized";
        AddGoalState("NPC_mineFromMineshaft", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.MineMountain);
        priorityLayer = AIGoalPriorityLayer.Standard;
        if (timeBasedBonus) {
            currentGoalBonusUsage = CurrentGoalBonusUsage.TimeBased;
        }
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        return AIGoalPriorities.basePriorities[goalName];
    }
}
