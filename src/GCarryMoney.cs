/*
 * A money-carrying counterpart of GCarryMeals in the emergency layer. It uses the same preparation
 * window and the same hold-while-current rule, but reads its own base priority key.
 */
using static Logger;
using UnityEngine;

public class GCarryMoney : AIGoal
{
	public GCarryMoney() : base(null, null)
	{
		goalName = "GCarryMoney";
		AddGoalState("NPC_carryMoney", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (aiAgent.currentGoal == this || GCarryMeals.IsWithinPrepareForDayHours(aiAgent))
		{
			return AIGoalPriorities.basePriorities["GCarryMoney"];
		}

		return -1;
	}
}
