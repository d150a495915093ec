using static Logger;
using UnityEngine;

/// <summary>
/// An organization-bound goal for emptying a finished oven. Non-labourers of the demesne score -1,
/// and every other agent scores the flat base priority. Begin and end hooks are empty.
/// </summary>
public class GEmptyFinishedOven : AIGoal
{
	public GEmptyFinishedOven(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GEmptyFinishedOven";
		AddGoalState("NPC_emptyOven", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.EmptyOven);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (((ActiveNPC)aiAgent.AIAgentType).worldNPC.IsNonLabourerOfDemesne())
		{
			return -1;
		}

		return AIGoalPriorities.basePriorities["GEmptyFinishedOven"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
