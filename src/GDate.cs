using static Logger;
using UnityEngine;

/// <summary>
/// A cooperative, important-layer goal for going on a date. The personal priority depends on a
/// cooldown since the NPC's last date, and that cooldown is longer for married NPCs. Every partner
/// adds the flat partner bonus.
/// </summary>
public class GDate : AICooperativeGoal
{
	public GDate() : base(null, null)
	{
		goalName = "GDate";
		AddGoalState("NPC_goOnDate", true);

		speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HaveSex);
		priorityLayer = AIGoalPriorityLayer.Important;
	}

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;
		uint currentTime = GameManager.instance.GetWorldTime();
		bool isMarried = activeNPC.GetPartner() != null;
		// The cooldown is converted to ticks. For example, 60 minutes at 10 ticks per minute gives
		// 600 ticks, and a married multiplier of 2 raises it to 1200.
		uint deltaLastDateTime = NPCManager.instance.relationshipData.directPersonalDateCooldownMinutes * WorldTime.ticksPerMinute;
		if (isMarried)
		{ 
			deltaLastDateTime *= NPCManager.instance.relationshipData.directPersonalDateMarriedCooldownMultiplier;
		}

		// A pending marriage request blocks dating outright. Otherwise the timestamp check
		// compares lastDateTimestamp with the current time using the computed delta.
		if (!activeNPC.marrigeRequestActive && WorldTime.TimestampIsDeltaTimeAgo(currentTime
			, activeNPC.worldNPC.lastDateTimestamp, deltaLastDateTime))
		{
			return AIGoalPriorities.basePriorities["GDate"];
		}

		return -1;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		return AIGoalPriorities.partnerBonuses["GDate"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
