using static Logger;
using UnityEngine;

/// <summary>
/// An organization-bound goal for emptying a store. It always scores its flat base priority, with
/// no agent checks, and its execution hooks do nothing.
/// </summary>
public class GEmptyStore : AIGoal
{
	public GEmptyStore(ActiveOrganization activeOrganization) : base(null, activeOrganization)
	{
		goalName = "GEmptyStore";
		AddGoalState("NPC_emptyStore", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEmptyStore"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
