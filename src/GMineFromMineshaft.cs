/// <summary>
/// Zone-bound, Standard-layer goal toward NPC_mineFromMineshaft that always returns its base
/// priority. The timeBasedBonus flag sets currentGoalBonusUsage to TimeBased. That getter-only
/// property can only be set in the constructor, so without the flag it keeps the enum default.
/// </summary>
public class GMineFromMineshaft : AIGoal {
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }

    public GMineFromMineshaft(Zone zone, bool timeBasedBonus) : base(zone, null) {
        goalName = "GMineFromMineshaft";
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
