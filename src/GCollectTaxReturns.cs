using static Logger;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An important-layer goal for collecting tax returns on behalf of the agent's organization.
/// Reserve and FreeReservation keep a list of agents. Those agents keep the base priority even
/// after the organization has nothing left to collect.
/// </summary>
public class GCollectTaxReturns : AIGoal
{
	private List<AIAgent> agents = new List<AIAgent>();

	public GCollectTaxReturns(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GCollectTaxReturns";
		AddGoalState("NPC_taxReturnsCollected", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Important;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
		// Ruling organizations never qualify. For any other organization, the agent qualifies if
		// it has reserved this goal or if taxes remain to collect. So a reserved agent finishes
		// its job even when the amount reaches zero.
		if (!activeOrganization.IsRulingOrganization()
			&& (agents.Contains(aiAgent) || activeOrganization.GetCurrentTaxeReturnsToCollect() > 0))
		{
			return AIGoalPriorities.basePriorities["GCollectTaxReturns"];
		}

		return -1;
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}

	public override bool CanReserve(AIAgent aiAgent)
	{
		return true;
	}

	public override void Reserve(AIAgent aiAgent)
	{
		agents.Add(aiAgent);
	}

	public override void FreeReservation(AIAgent aiAgent)
	{
		agents.Remove(aiAgent);
	}
}
