using static Logger;
using UnityEngine;

/// <summary>
/// A goal for emptying a loading site. It always scores its base priority and overrides
/// currentGoalBonusUsage with a getter-only auto property that is never assigned here.
/// </summary>
public class GEmptyLoadingSite : AIGoal
{
	public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }

	public GEmptyLoadingSite() : base(null, null)
	{
		goalName = "GEmptyLoadingSite";
		AddGoalState("NPC_emptyLoadingSite", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.ClearTrash);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEmptyLoadingSite"];
	}
}
