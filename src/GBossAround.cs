/*
 * Lets NPCs that may boss others around do so during the hour window set in relationship data, and
 * returns -1 for all others.
 */
using UnityEngine;

public class GBossAround : AIGoal
{
	public GBossAround() : base(null, null)
	{
		goalName = "GBossAround";
		AddGoalState("NPC_bossAround");

		this.speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Bored);

		this.priorityLayer = AIGoalPriorityLayer.Standard;
	}

	//PRIORITY-------------------------------------------------

	public override float CalculatePriority(AIAgent aiAgent)
	{
        var npc = aiAgent.AIAgentType as ActiveNPC;
        if (!npc.CanBossAround())
            return -1f;

        // Continuing the goal skips the hour check, so it can run past the end of the window.
        if (aiAgent.currentGoal == this)
			return AIGoalPriorities.basePriorities["GBossAround"];

		Vector2Int minMaxHours = NPCManager.instance.relationshipData.minMaxImportantPeopleBossAroundHours;
		// The Vector2Int holds the window's start and end hours as x and y, cast to uint for
		// IsWithinHours.
		if (WorldTime.IsWithinHours(WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()), (uint)minMaxHours.x, (uint)minMaxHours.y))
			return AIGoalPriorities.basePriorities["GBossAround"];
		return -1f;
	}
}
