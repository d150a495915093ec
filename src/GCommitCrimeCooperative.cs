using static Logger;
using UnityEngine;

/// <summary>
/// The cooperative version of committing a crime. Its personal check matches GCommitCrime but
/// returns 0 instead of -1 when the check fails. Agents already executing a crime receive no
/// partner bonus.
/// </summary>
public class GCommitCrimeCooperative : AICooperativeGoal
{
	public GCommitCrimeCooperative() : base(null, null)
	{
		goalName = "GCommitCrimeCooperative";
		AddGoalState("NPC_commitCooperativeCrime", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	protected override float CalculatePriorityPersonal(AIAgent aiAgent)
	{
		ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;
		// Both parts must hold. An executing NPC that is also the assassination target scores 0.
		if (activeNPC.GetCriminalActState() == ActiveNPC.CriminalActState.Executing
			&& MilitaryManager.instance.GetAssassinationTarget() != activeNPC)
		{
			return AIGoalPriorities.basePriorities["GCommitCrimeCooperative"];
		}

		return 0;
	}

	protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
	{
		ActiveNPC activeNPCPartner = (ActiveNPC)aiAgentUs.AIAgentType;
		// Like the personal check, this reads the state of aiAgentUs. So only agents not executing
		// a crime themselves add the partner bonus.
		if (activeNPCPartner.GetCriminalActState() == ActiveNPC.CriminalActState.Executing)
		{
			return 0;
		}

		return AIGoalPriorities.partnerBonuses["GCommitCrimeCooperative"];
	}
}
