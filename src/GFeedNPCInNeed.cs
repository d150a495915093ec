using static Logger;
using UnityEngine;

/// <summary>
/// A cooperative emergency goal that pairs a feeder with an NPC in need. The personal priority uses
/// one table entry for the victim, when fainted or resting in the right bed and hungry enough, and
/// another entry for any conscious NPC able to feed. The partner bonus is flat.
/// </summary>
public class GFeedNPCInNeed : AICooperativeGoal
{
	public GFeedNPCInNeed() : base(null, null)
	{
		goalName = "GFeedNPCInNeed";
		AddGoalState("NPC_fedNPCInNeed", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;
		if(activeNPC.AIAgent.isFainted
			|| (activeNPC.ShouldRestToHeal() && activeNPC.IsInCorrectBedForRestingAndTending()))
		{
			// The victim value requires the eat need to be at or above eatingThreshold.percentage.
			// A fainted NPC below the threshold falls through to -1. A resting, conscious one
			// below it gets the feeder value.
			if(aiAgent.needs[Needs.AgentNeedName.Eat].GetValue() >= ((Needs.EatNeedNPCDefinition)aiAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition()).eatingThreshold.percentage)
			{
				return AIGoalPriorities.basePriorities["GFeedNPCInNeedVictim"];
			}
		}

		// This is reached by every conscious NPC that did not qualify as a victim, including
		// healthy ones.
		if (!activeNPC.AIAgent.isFainted)
		{
			return AIGoalPriorities.basePriorities["GFeedNPCInNeed"];
		}

		return -1;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		return AIGoalPriorities.partnerBonuses["GFeedNPCInNeed"];
	}
}
