using static Logger;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A goal for collecting contracted resources, spread across agents through a reservation list.
/// Reserve and FreeReservation add and remove agents. The priority then drops by one per
/// reservation, which steers extra agents toward other work.
/// </summary>
public class GCollectContractedResources : AIGoal
{
	/// <summary>
	/// The list holds one entry per Reserve call not yet matched by FreeReservation. Duplicates are
	/// possible, and Remove drops only one of them.
	/// </summary>
	private List<AIAgent> reservedAgents;

	public GCollectContractedResources(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GCollectContractedResources";
		AddGoalState("NPC_collectContractedResources", true);
		reservedAgents = new List<AIAgent>();

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.AutoStorage);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		// This starts from the base, subtracts one per reservation, and adds one back if this
		// agent holds one. With base 50 and three reservations, an agent inside the list scores 48
		// and an outsider scores 47.
		return AIGoalPriorities.basePriorities["GCollectContractedResources"] - reservedAgents.Count
			+ (reservedAgents.Contains(aiAgent) ? 1 : 0);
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
