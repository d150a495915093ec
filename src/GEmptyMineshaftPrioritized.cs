using static Logger;
using UnityEngine;

/// <summary>
/// A zone-bound goal that shares the NPC_emptyMineshaft state with GEmptyMineshaft. It differs only
/// in its stone icon and its own base priority key.
/// </summary>
public class GEmptyMineshaftPrioritized : AIGoal
{
	public GEmptyMineshaftPrioritized(Zone zone) : base(zone, null)
	{
		goalName = "GEmptyMineshaftPrioritized";
		AddGoalState("NPC_emptyMineshaft", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Stone);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEmptyMineshaftPrioritized"];
	}
}
