/*
 * Relocates the organization's own animals that need moving, once the animal-leashed precondition
 * holds. When the goal has a zone, the planner looks at that zone's animals and gives up if the
 * zone has no animal zone behavior; otherwise it uses all family animals. Prioritized goals take
 * only animals whose leash priority agent is this agent, and other goals only animals with no such
 * agent. Targets come from the partner animal's zone position.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACRelocateAnimalInVillage : ACRelocateAnimal
{
	public ACRelocateAnimalInVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
	{
		base.AddStateEffect("Agent_relocatedAnimal", true, true);
		base.AddStatePrecondition("Agent_animalLeashed", true);
		this.weight = 4;
		this.requiresProfession = false;
		this.baseExecutionTime = 0f;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		ActiveOrganization activeOrganization = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
		List<ActiveAnimal> animals;
		if (node.GetGoal().GetZone() != null)
		{
			ZoneBehaviors.IAnimalZone animalZone = node.GetGoal().GetZone().GetZoneBehaviour() as ZoneBehaviors.IAnimalZone;
			if (animalZone == null)
			{
				return null;
			}
			animals = animalZone.GetAnimalZone().GetAnimalsInZone();
		}
		else
		{
			animals = activeOrganization.GetActiveFamilyAnimals(AnimalName.Undefined);
		}
		if (node.GetGoal() is GRelocateAnimalPrioritized)
		{
			foreach (ActiveAnimal activeAnimal in animals)
			{
				float priority;
				if (activeAnimal.RequireRelocation() && activeAnimal.leashPriorityAgent == this.AIAgent && activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
				{
					// The edge targets the agent itself and carries the animal's agent along with
					// it.
					return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, null, activeAnimal.AIAgent, null, null, null);
				}
			}
		}
		else
		{
			foreach (ActiveAnimal activeAnimal in animals)
			{
				float priority;
				if (activeAnimal.RequireRelocation() && activeAnimal.leashPriorityAgent == null && activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
				{
					return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, null, activeAnimal.AIAgent, null, null, null);
				}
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
		// Targets are the location targetables returned by GetLocationTargetablesAsEmpltyPlus
		// around the animal's zone position, plus that tile's own location targetable.
		Vector3Int posInGrid = (this.AIAgent.reservedPartner.AIAgentType as ActiveAnimal).zonePosition;
		List<IAITargetable> locationTargetablesAsEmpltyPlus = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(posInGrid);
		locationTargetablesAsEmpltyPlus.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);
		return locationTargetablesAsEmpltyPlus;
	}
}
