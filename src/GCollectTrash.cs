using static Logger;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trash-collection goal that spreads agents through a reservation list. It also overrides two
/// flags. TryForbidStoreAwayAfterCompletionOnSameGoalType is false, and the first resource-flow
/// target is Other. Non-labourers of the demesne are excluded.
/// </summary>
public class GCollectTrash : AIGoal
{
	/// <summary>
	/// Changed only by Reserve and FreeReservation. Its count lowers the priority for every agent
	/// except the one reserving.
	/// </summary>
	private List<AIAgent> reservedAgents;

	public override bool TryForbidStoreAwayAfterCompletionOnSameGoalType => false;

	public override ResourceFlowTargetType firstResourceFlowTarget => ResourceFlowTargetType.Other;

	public GCollectTrash(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GCollectTrash";
		AddGoalState("NPC_removeTrash", true);
		reservedAgents = new List<AIAgent>();

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.ClearTrash);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		// Example: base 40 with two reservations, neither belonging to this agent, gives 38. If
		// one belongs to this agent, it gives 39, so the agent's own reservation never counts
		// against it.
		return AIGoalPriorities.basePriorities["GCollectTrash"] - reservedAgents.Count + (reservedAgents.Contains(aiAgent) ? 1 : 0);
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
		reservedAgents.Add(aiAgent);
	}

	public override void FreeReservation(AIAgent aiAgent)
	{
		reservedAgents.Remove(aiAgent);
	}
}
