/// <summary>
/// NiceToHave goal for an NPC to sit down when its comfort need exceeds the sit-down threshold in
/// its need definition.
/// </summary>
public class GReduceDiscomfort : AIGoal
{
    public GReduceDiscomfort() : base(null, null)
    {
        goalName = "GReduceDiscomfort";

        AddGoalState("NPC_reduceDiscomfort", false);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

        priorityLayer = AIGoalPriorityLayer.NiceToHave;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        long priority = -1;
        // An agent already pursuing this goal keeps the base priority whatever its comfort value,
        // so the goal is not dropped as soon as the need falls back below the threshold.
        if (aiAgent.currentGoal is GReduceDiscomfort)
        {
            priority = AIGoalPriorities.basePriorities["GReduceDiscomfort"];
            return priority;
        }

        if (aiAgent.needs[Needs.AgentNeedName.Comfort].GetValue() > ((Needs.ComfortNeedNPCDefinition)aiAgent.needs[Needs.AgentNeedName.Comfort].GetNeedDefinition()).sitDownThreshold.percentage)
        {
            priority = AIGoalPriorities.basePriorities["GReduceDiscomfort"];
        }
        else
        {
            priority = -1;
        }

        return priority;
    }

}
