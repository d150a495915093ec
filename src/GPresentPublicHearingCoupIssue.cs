/// <summary>
/// Emergency goal that sends the opposition leader to present the coup issue at a public hearing.
/// It gets its base priority only when a coup is being prepared, a hearing should be active, this
/// NPC leads its opposition and the game is not over; otherwise it returns -1.
/// </summary>
public class GPresentPublicHearingCoupIssue : AIGoal
{
    public GPresentPublicHearingCoupIssue() : base(null, null)
    {
        goalName = "GPresentPublicHearingCoupIssue";

        AddGoalState("NPC_presentPublicHearingCoupIssue", true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The as cast yields null for agents that are not ActiveNPC, and that null is passed to
        // the managers.
        var aiAgentType = aiAgent.AIAgentType as ActiveNPC;
        if (OppositionManager.instance.ShouldPrepareForCoup(aiAgentType)
            && PublicHearingManager.instance.PublicHearingShouldBeActive()
            && OppositionManager.instance.GetOppositionLeaderForNPC(aiAgentType) == aiAgentType
            && !GameManager.instance.IsGameOver())
        {
            return AIGoalPriorities.basePriorities[goalName];
        }

        return -1;
    }
}
