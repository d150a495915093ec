/*
 * Cooperative arrest goal with two sides. Military NPCs who are not fainted take it at the GArrest
 * priority, and NPCs marked for arresting take it at the separate GArrestTarget priority.
 */
using UnityEngine;

public class GArrest : AICooperativeGoal
{
	public GArrest() : base(null, null)
	{
		goalName = "GArrest";
		AddGoalState("NPC_arrestCriminal");

		this.speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.SteelShield);

		this.priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	//PRIORITY-------------------------------------------------

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		ActiveNPC npc = (aiAgent.AIAgentType as ActiveNPC);

		if (npc.baseNPC.IsMilitary() && aiAgent.isFainted == false)
			return AIGoalPriorities.basePriorities["GArrest"];

        // A fainted military NPC falls through to this check and can still match it if it is
        // itself marked.
        if (CriminalityManager.instance.GetNPCsMarkedForArresting().Contains(npc))
            return AIGoalPriorities.basePriorities["GArrestTarget"];

        return -1f;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		// Military agents get no partner bonus; every other agent gets the fixed GArrest bonus.
		if ((aiAgentUs.AIAgentType as ActiveNPC).baseNPC.IsMilitary())
			return 0;
		return AIGoalPriorities.partnerBonuses["GArrest"];
	}
}
