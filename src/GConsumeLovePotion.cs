using static Logger;

/// <summary>
/// A goal for drinking a love potion. Its goal-state key is Agent_consumedPotion followed by the
/// LovePotion enum name. It is allowed only from hour 18 of the day onward.
/// </summary>
public class GConsumeLovePotion : AIGoal
{
	public GConsumeLovePotion() : base(null, null)
	{
		goalName = "GConsumeLovePotion";
		AddGoalState("Agent_consumedPotion" + ResourceName.LovePotion, true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.LovePotion);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		// At hour 17 this returns -1, and from hour 18 onward it returns the base priority.
		if (WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < 18)
		{
			return -1;
		}

		return AIGoalPriorities.basePriorities["GConsumeLovePotion"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
