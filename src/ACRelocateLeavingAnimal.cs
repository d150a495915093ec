/*
 * Leads the organization's animals to the village leaving positions and then removes them from the
 * map. An animal needs the leash when it belongs to an organization and is not near any leaving
 * position. Planning takes the first such family animal whose cooperative priority test passes
 * with this agent, and the leaving positions serve as targets. After execution the animal is
 * marked as leaving and its agent is shut down.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACRelocateLeavingAnimal : ACRelocateAnimal
{
	public ACRelocateLeavingAnimal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
	{
		base.AddStateEffect("Agent_relocatedLeavingAnimal", true, true);
		base.AddStatePrecondition("Agent_leavingAnimalLeashed", true);
		this.weight = 4;
		this.requiresProfession = false;
		this.baseExecutionTime = 0f;
	}

	public static bool ShouldBeLeashed(ActiveAnimal activeAnimal)
	{
		ActiveOrganization activeOrganization = activeAnimal.GetActiveOrganization();
		// Animals without an organization never need the leash.
		if (activeOrganization == null)
		{
			return false;
		}
		Vector3Int posInGrid = activeAnimal.GetPosInGrid();
		List<IAITargetable> leavingPositionTargets = ACLeaveVillage.GetLeavingPositionTargets(activeOrganization);
		bool isNearLeavingPosition = false;
		foreach (IAITargetable target in leavingPositionTargets)
		{
			// Near means a squared grid distance below 15. An offset of (3,2,0) gives 13 and
			// counts as near, while (4,0,0) gives 16 and does not.
			if ((target.GetPosInGrid() - posInGrid).sqrMagnitude < 15)
			{
				isNearLeavingPosition = true;
				break;
			}
		}
		return !isNearLeavingPosition;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		foreach (ActiveAnimal activeAnimal in (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().GetActiveFamilyAnimals(AnimalName.Undefined))
		{
			float priority;
			if (ACRelocateLeavingAnimal.ShouldBeLeashed(activeAnimal) && activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
			{
				return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, null, activeAnimal.AIAgent, null, null, null);
			}
		}
		return null;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		if (this.AIAgent.reservedPartner == null)
		{
			return null;
		}
		ActiveOrganization activeOrganization = (this.AIAgent.reservedPartner.AIAgentType as ActiveAnimal).GetActiveOrganization();
		if (activeOrganization == null)
		{
			return null;
		}
		return ACLeaveVillage.GetLeavingPositionTargets(activeOrganization);
	}

	/// <summary>
	/// The animal is marked as leaving before its agent is shut down.
	/// </summary>
	protected override void OnRelocationExecutionFinished(ActiveAnimal activeAnimal)
	{
		activeAnimal.MarkIsLeavingMap();
		activeAnimal.AIAgent.Shutdown();
	}
}
