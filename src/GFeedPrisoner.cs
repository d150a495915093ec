using static Logger;
using UnityEngine;

/// <summary>
/// A cooperative goal for feeding prisoners. An agent already on this goal keeps its base priority.
/// A jailor gets it within the configured feeding hours. A jailed NPC gets 0, and anyone else gets
/// -1.
/// </summary>
public class GFeedPrisoner : AICooperativeGoal
{
	public GFeedPrisoner() : base(null, null)
	{
		goalName = "GFeedPrisoner";
		AddGoalState("NPC_feedPrisoner", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		// This check runs before the hour window, so a jailor who starts feeding continues past
		// the end hour.
		if (aiAgent.currentGoal is GFeedPrisoner)
		{
			return AIGoalPriorities.basePriorities["GFeedPrisoner"];
		}

		Vector2Int jailFeedStartEndHour = CriminalityManager.instance.criminalityData.jailFeedStartEndHour;
		ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;
		uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
		// The window includes the start hour and excludes the end hour. With x = 7 and y = 9,
		// hours 7 and 8 qualify and hour 9 does not.
		if (activeNPC.worldNPC.IsJailorOfDemesne()
			&& hourOfDay >= jailFeedStartEndHour.x && hourOfDay < jailFeedStartEndHour.y)
		{
			return AIGoalPriorities.basePriorities["GFeedPrisoner"];
		}

		if (activeNPC.IsInJail())
		{
			// A prisoner scores 0 rather than -1, which keeps it apart from NPCs with no part in
			// feeding.
			return 0;
		}

		return -1;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		return AIGoalPriorities.partnerBonuses["GFeedPrisoner"];
	}
}
