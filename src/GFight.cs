/// <summary>
/// An emergency goal for fighting. It forbids storing away before running and scores only when the
/// agent has a fighting target, with a boost of 100 while the agent is in GMoveToFight. With base
/// 80, for example, that gives 180.
/// </summary>
public class GFight : AIGoal
{
	public override bool ForbidStoreAwayBeforeRunning => true;

	public GFight() : base(null, null)
	{
		goalName = "GFight";
		AddGoalState("Agent_fight", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegative);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (aiAgent.GetFightingTarget() != null)
		{
			return AIGoalPriorities.basePriorities["GFight"]
				+ (aiAgent.currentGoal is GMoveToFight ? 100 : 0);
		}

		return -1;
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
