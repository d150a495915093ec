/*
 * A work-group variant of clearing brewing barrels. It sets the same NPC_clearBrewing state as
 * GClearBrewingBarrel, and its work-group hook reads that goal's base priority key.
 */
using static Logger;

public class GClearBrewingBarrelWithWorkGroup : GWorkGroupGoal
{
	public GClearBrewingBarrelWithWorkGroup(Zone zone, WorkGroupName order) : base(zone, order)
	{
		goalName = "GClearBrewingBarrelWithWorkGroup";
		AddGoalState("NPC_clearBrewing", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.BeerBarrel);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
	{
		// This reuses the GClearBrewingBarrel key, so changing that table entry changes both goals
		// at once.
		return AIGoalPriorities.basePriorities["GClearBrewingBarrel"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
