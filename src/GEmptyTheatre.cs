using static Logger;
using UnityEngine;

/// <summary>
/// A zone-bound goal that sets NPC_emptyTheatre. It always scores the GEmptyTheatre base priority,
/// shows the bored speech icon, and leaves its begin and end hooks empty.
/// </summary>
public class GEmptyTheatre : AIGoal
{
	public GEmptyTheatre(Zone zone) : base(zone, null)
	{
		goalName = "GEmptyTheatre";
		AddGoalState("NPC_emptyTheatre", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEmptyTheatre"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
