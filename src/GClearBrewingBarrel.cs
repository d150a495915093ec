/*
 * A zone-bound goal that sets NPC_clearBrewing and always scores its flat base priority. It has no
 * conditions and no reservations.
 */
using static Logger;

public class GClearBrewingBarrel : AIGoal
{
	public GClearBrewingBarrel(Zone zone) : base(zone, null)
	{
		goalName = "GClearBrewingBarrel";
		AddGoalState("NPC_clearBrewing", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.BeerBarrel);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GClearBrewingBarrel"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
