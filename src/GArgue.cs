/*
 * Cooperative goal that makes an NPC seek an argument. Its personal priority depends on two
 * world-time timestamps kept on the NPC, and partners get a fixed bonus.
 */
using UnityEngine;

public class GArgue : AICooperativeGoal
{
	public GArgue() : base(null, null)
	{
		goalName = "GArgue";
		AddGoalState("NPC_goToArgue");

		this.speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.InteractionNegative);

		this.priorityLayer = AIGoalPriorityLayer.Important;
	}

	//PRIORITY-------------------------------------------------

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		ActiveNPC npc = (ActiveNPC)aiAgent.AIAgentType;

		uint worldTime = GameManager.instance.GetWorldTime();
		// An NPC that is already arguing keeps base priority, and the cooldown checks below are
		// skipped.
		if(aiAgent.currentGoal is GArgue)
			return AIGoalPriorities.basePriorities["GArgue"];

		// The cooldown is configured in minutes and multiplied by 60 before the comparison, for
		// example 30 becomes 1800. Inside the cooldown the goal is ruled out with -1.
		if (!WorldTime.TimestampIsDeltaTimeAgo(worldTime, npc.worldNPC.lastArgumentTimestamp, NPCManager.instance.relationshipData.anyPersonArgumentCooldownMinutes * 60u))
			return -1f;
		// Once arguing is allowed, base priority needs a last try at least 3600 units ago;
		// otherwise 0 is returned instead of -1.
		if (WorldTime.TimestampIsDeltaTimeAgo(worldTime, npc.worldNPC.lastArgumentGoalTryTimestamp, 3600u))
			return AIGoalPriorities.basePriorities["GArgue"];

		return 0;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		return AIGoalPriorities.partnerBonuses["GArgue"];
	}
}
