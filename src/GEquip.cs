using static Logger;
using UnityEngine;

/// <summary>
/// A goal for equipping the NPC that sets NPC_equip. It always scores a flat base priority from the
/// table and has empty execution hooks.
/// </summary>
public class GEquip : AIGoal
{
	public GEquip() : base(null, null)
	{
		goalName = "GEquip";
		AddGoalState("NPC_equip", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Clothes);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEquip"];
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}
}
