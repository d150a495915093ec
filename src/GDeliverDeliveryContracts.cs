using static Logger;
using UnityEngine;

/// <summary>
/// A goal for delivering resources under delivery contracts. It returns -1 for non-labourers of the
/// demesne and a flat base priority for every other agent.
/// </summary>
public class GDeliverDeliveryContracts : AIGoal
{
	public GDeliverDeliveryContracts() : base(null, null)
	{
		goalName = "GDeliverDeliveryContracts";
		AddGoalState("NPC_deliveredResources", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.AutoStorage);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		return AIGoalPriorities.basePriorities["GDeliverDeliveryContracts"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
