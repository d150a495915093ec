/*
 * An emergency goal that sets NPC_carryMeals. It scores its base priority while it is the agent's
 * current goal or the clock is in a preparation window; otherwise it scores -1. GCarryMoney reuses
 * the static window test.
 */
using static Logger;
using UnityEngine;

public class GCarryMeals : AIGoal
{
	public GCarryMeals() : base(null, null)
	{
		goalName = "GCarryMeals";
		AddGoalState("NPC_carryMeals", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	public static uint GetCarryStartHourForNightSleepers()
	{
		return WorldTime.GetHourOfDay(21600);
	}

	public static bool IsWithinPrepareForDayHours(AIAgent aiAgent)
	{
		bool npcSleepsAtNight = ((ActiveNPC)aiAgent.AIAgentType).SleepsAtNight();
		int oneHourInSeconds = 60 * 60;
		uint secondsOfDay = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
		// Night sleepers qualify from second 21600 up to, but not including, 28800 + 3600 = 32400.
		// Others qualify from 64800 up to 75600. Second 30000, for example, passes only for a
		// night sleeper.
		return (npcSleepsAtNight && secondsOfDay >= 21600
				&& secondsOfDay < (28800 + oneHourInSeconds))
			|| (!npcSleepsAtNight && secondsOfDay >= 64800
				&& secondsOfDay < (72000 + oneHourInSeconds));
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		if (aiAgent.currentGoal == this || IsWithinPrepareForDayHours(aiAgent))
		{
			return AIGoalPriorities.basePriorities["GCarryMeals"];
		}

		return -1;
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}

	public override void Reserve(AIAgent aiAgent)
	{
	}

	public override void FreeReservation(AIAgent aiAgent)
	{
	}
}
