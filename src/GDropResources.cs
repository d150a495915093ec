using static Logger;
using UnityEngine;

/// <summary>
/// A goal for dropping carried resources that sets NPC_dropResources. It always scores its base
/// priority from the table, and its execution hooks are empty.
/// </summary>
public class GDropResources : AIGoal
{
	public GDropResources() : base(null, null)
	{
		goalName = "GDropResources";
		AddGoalState("NPC_dropResources", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.ClearTrash);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GDropResources"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
