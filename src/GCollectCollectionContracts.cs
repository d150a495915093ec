/*
 * A goal for collecting collection-contracted resources. Non-labourers of the demesne are excluded
 * with -1, and every other agent gets a flat base priority. There is no reservation tracking.
 */
using static Logger;
using UnityEngine;

public class GCollectCollectionContracts : AIGoal
{
	public GCollectCollectionContracts() : base(null, null)
	{
		goalName = "GCollectCollectionContracts";
		AddGoalState("NPC_collectCollectionContractedResources", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.AutoStorage);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		return AIGoalPriorities.basePriorities["GCollectCollectionContracts"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
