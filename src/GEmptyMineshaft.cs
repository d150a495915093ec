using static Logger;
using UnityEngine;

/// <summary>
/// A zone-bound goal for emptying a mineshaft. It always returns the GEmptyMineshaft base priority
/// and sets the NPC_emptyMineshaft state.
/// </summary>
public class GEmptyMineshaft : AIGoal
{
	public GEmptyMineshaft(Zone zone) : base(zone, null)
	{
		goalName = "GMineFromMineshaft";
		AddGoalState("NPC_emptyMineshaft", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.MineMountain);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEmptyMineshaft"];
	}
}
