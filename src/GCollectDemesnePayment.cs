/*
 * A goal for collecting the demesne payment. It scores its base priority only on the payment day
 * of the season, and only while the NPC still has a positive private payment to collect.
 */
using static Logger;
using UnityEngine;

public class GCollectDemesnePayment : AIGoal
{
	public GCollectDemesnePayment() : base(null, null)
	{
		goalName = "GCollectDemesnePayment";
		AddGoalState("NPC_collectPayment", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		// This compares the current day-of-season index with demesnePaymentDayIndex; on every
		// other day the goal returns -1.
		if(WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) != DemesneManager.instance.demesneData.demesnePaymentDayIndex)
		{
			return -1;
		}

		// A zero or negative amount also gives -1, so the goal lapses once the payment is
		// collected, even on payment day.
		if (((ActiveNPC)aiAgent.AIAgentType).GetDemesnePrivatePaymentToCollect() <= 0)
		{
			return -1;
		}

		return AIGoalPriorities.basePriorities["GCollectDemesnePayment"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
