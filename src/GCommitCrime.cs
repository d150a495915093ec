using static Logger;
using UnityEngine;

/// <summary>
/// An emergency goal for committing a crime. It scores its base priority only while the NPC's
/// criminal act state is Executing and the NPC is not the current assassination target; otherwise
/// it scores -1.
/// </summary>
public class GCommitCrime : AIGoal
{
	public GCommitCrime() : base(null, null)
	{
		goalName = "GCommitCrime";
		AddGoalState("NPC_commitCrime", true);

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
		priorityLayer = AIGoalPriorityLayer.Emergency;
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		ActiveNPC activeNPC = (ActiveNPC)aiAgent.AIAgentType;
		if (activeNPC.GetCriminalActState() == ActiveNPC.CriminalActState.Executing
			&& MilitaryManager.instance.GetAssassinationTarget() != activeNPC)
		{
			return AIGoalPriorities.basePriorities["GCommitCrime"];
		}

		return -1;
	}
}
