using static Logger;
using UnityEngine;

/// <summary>
/// A cooperative goal for equipping an animal. Both the personal priority and the partner bonus are
/// flat table values, so no agent or partner property changes the score.
/// </summary>
public class GEquipAnimal : AICooperativeGoal
{
	public GEquipAnimal() : base(null, null)
	{
		goalName = "GEquipAnimal";
		AddGoalState("Agent_equipAnimal", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.HorseSaddle);
		priorityLayer = AIGoalPriorityLayer.Standard;
	}

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GEquipAnimal"];
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		return AIGoalPriorities.partnerBonuses["GEquipAnimal"];
	}
}
