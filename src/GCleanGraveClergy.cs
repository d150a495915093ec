/*
 * A work-group goal for cleaning graves by a clergy order. The constructor hands the zone and
 * order to GWorkGroupGoal, and the work-group hook returns a flat base priority.
 */
using static Logger;

public class GCleanGraveClergy : GWorkGroupGoal
{
	public GCleanGraveClergy(Zone zone, WorkGroupName clergyOrder) : base(zone, clergyOrder)
	{
		goalName = "GMashRags";
		AddGoalState("NPC_cleanGraveClergy", true);

		speechBubbleIcon = NPCManager.instance.GetProfessionIcon(NPCProfessionName.Graveyardkeeping);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
	{
		// This value comes from the table with no checks, so any gating by work group must come
		// from GWorkGroupGoal.
		return AIGoalPriorities.basePriorities["GCleanGraveClergy"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
