using UnityEngine;

/// <summary>
/// A cooperative emergency goal for carrying out an assassination. The personal priority is
/// non-zero only for the designated performer. The partner bonus is zero for the performer and the
/// table value for anyone else.
/// </summary>
public class GCommitAssassination : AICooperativeGoal
{
	public GCommitAssassination() : base(null, null)
	{
		goalName = "GCommitAssassination";
		AddGoalState("NPC_commitAssassination", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;
		if (MilitaryManager.instance.IsAssassinationPerformer(activeNPC))
		{
			// Staying on this goal keeps it scored even after ShouldPerformAssassination turns
			// false, so a started attempt is not dropped midway.
			if (activeNPC.AIAgent.currentGoal is GCommitAssassination
				|| MilitaryManager.instance.ShouldPerformAssassination())
			{
				return AIGoalPriorities.basePriorities["GCommitAssassination"];
			}
		}

		// Non-performers and idle performers get 0 here, not the -1 used by the non-cooperative
		// goals.
		return 0;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		// The cast is taken from aiAgentUs, so the check concerns the agent being scored, not
		// aiAgentThem.
		ActiveNPC activeNPCPartner = (ActiveNPC)aiAgentUs.AIAgentType;
		if(MilitaryManager.instance.IsAssassinationPerformer(activeNPCPartner))
		{
			return 0;
		}

		return AIGoalPriorities.partnerBonuses["GCommitAssassination"];
	}
}
