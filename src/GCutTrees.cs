using static Logger;
using UnityEngine;

/// <summary>
/// A zone-bound goal for cutting trees that sets NPC_cutDownTrees. Its priority is delegated to the
/// shared resource-production calculation for wood, using this goal's base and dynamic-range table
/// entries.
/// </summary>
public class GCutTrees : AIGoal
{
	public GCutTrees(Zone zone) : base(zone, null)
	{
		goalName = "G_CutTrees";
		AddGoalState("NPC_cutDownTrees", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Wood);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		// The last argument is passed as 0, and the wood-specific logic lives entirely in
		// CalculateResourceProductionPriority.
		return CalculateResourceProductionPriority(ResourceName.Wood,
			AIGoalPriorities.basePriorities["GCutTrees"],
			AIGoalPriorities.dynamicRanges["GCutTrees"],
			0);
	}
}
