/// <summary>
/// Important-layer version of the sit-down goal that applies only while the celebration manager
/// says this NPC should attend a public celebration. Within that window it follows the same rules
/// as the ordinary discomfort goal.
/// </summary>
public class GReduceDiscomfortAtPublicCelebration : AIGoal
{
    public GReduceDiscomfortAtPublicCelebration() : base(null, null)
    {
        goalName = "GReduceDiscomfortAtPublicCelebration";

        AddGoalState("NPC_reduceDiscomfortPublicCelebration", false);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        long priority = -1;

        if (PublicCelebrationManager.instance.ShouldAttendPublicCelebration((ActiveNPC)aiAgent.AIAgentType))
        {
            // The current-goal check sits inside the attendance test, so once attendance ends, an
            // agent still on this goal drops to -1 even mid-goal.
            if (aiAgent.currentGoal is GReduceDiscomfortAtPublicCelebration)
            {
                priority = AIGoalPriorities.basePriorities["GReduceDiscomfortAtPublicCelebration"];
                return priority;
            }

            if (aiAgent.needs[Needs.AgentNeedName.Comfort].GetValue() > ((Needs.ComfortNeedNPCDefinition)aiAgent.needs[Needs.AgentNeedName.Comfort].GetNeedDefinition()).sitDownThreshold.percentage)
            {
                priority = AIGoalPriorities.basePriorities["GReduceDiscomfortAtPublicCelebration"];
            }
            else
            {
                priority = -1;
            }
        }

        return priority;
    }

}
