#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GMoveToFight : AIGoal
{
    /// <summary>
    /// Takes no zone or organisation, so the goal applies to any agent that should keep fighting.
    /// </summary>
    public GMoveToFight() : base(null, null)
    {
        goalName = "GMoveToFight";
        //Don't add AddFailConditions so the NPC will continue to fight in case nothing else happens
        AddGoalState("Agent_moveToFight", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegative);

        // Emergency layer: while ShouldContinueFighting holds, this competes with the other
        // emergency goals and not with everyday work.
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Returns -1 once fighting should stop, so the goal drops out and the agent can move on.
        if (aiAgent.ShouldContinueFighting())
        {
            return AIGoalPriorities.basePriorities["GMoveToFight"];
        }

        return -1;
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <inheritdoc />
    public override bool ForbidStoreAwayBeforeRunning => true;
}
