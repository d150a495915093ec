using UnityEngine;

/// <summary>
/// A goal for collecting wrongly stored resources, with Other as its first resource-flow target.
/// Its priority falls by one for each execution in progress. Non-labourers of the demesne are
/// excluded.
/// </summary>
public class GCollectWrongStoredResources : AIGoal
{
	/// <summary>
	/// This goes up in BeginExecution and down in EndExecution. The calls must stay paired, or the
	/// priority stays shifted.
	/// </summary>
	private int executionCounter = 0;

	public override ResourceFlowTargetType firstResourceFlowTarget => ResourceFlowTargetType.Other;

	public GCollectWrongStoredResources(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GCollectWrongStoredResources";
		AddGoalState("NPC_wrongResourcesCollected", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.ClearTrash);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		// With base 30 and two executions under way, every eligible agent sees 28.
		return AIGoalPriorities.basePriorities["GCollectWrongStoredResources"] - executionCounter;
	}

	public override void BeginExecution()
	{
		executionCounter++;
	}

	public override void EndExecution()
	{
		executionCounter--;
	}
}
