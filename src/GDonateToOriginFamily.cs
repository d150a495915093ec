using static Logger;
using UnityEngine;

/// <summary>
/// A goal for donating to the NPC's origin family. It always returns its flat base priority, so any
/// gating must come from elsewhere, and its execution hooks do nothing.
/// </summary>
public class GDonateToOriginFamily : AIGoal
{
	public GDonateToOriginFamily() : base(null, null)
	{
		goalName = "GDonateToOriginFamily";
		AddGoalState("NPC_donateToOriginFamily", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GDonateToOriginFamily"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
