/*
 * Relocates wild animals that were marked for leashing back to their herd. Military NPCs of the
 * demesne handle carnivore-marked animals standing in any owned zone. Other NPCs handle only
 * herbivore-marked animals inside their own organization's zone. In both cases the animal must be
 * leashable at the current world time and belong to no organization. Targets are the location
 * targetables around the herd position, and they are given only when that position lies outside
 * any zone.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACRelocateMarkedWildAnimalInVillage : ACRelocateAnimal
{
	public ACRelocateMarkedWildAnimalInVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
	{
		base.AddStateEffect("Agent_relocatedWildAnimal", true, true);
		base.AddStatePrecondition("Agent_wildAnimalLeashed", true);
		this.weight = 4;
		this.requiresProfession = false;
		this.baseExecutionTime = 0f;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;
		ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();
		// World time is read once, so every candidate is judged against the same moment.
		uint worldTime = GameManager.instance.GetWorldTime();
		if (activeNPC.worldNPC.IsMilitaryOfDemesne())
		{
			foreach (ActiveAnimal activeAnimal in WorldManager.instance.carnivoreLeashMarkedAnimals)
			{
				Vector3Int posInGrid = activeAnimal.GetPosInGrid();
				Zone zone = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].zone;
				float priority;
				// For military NPCs, a zone with any owner is enough; animals on unzoned tiles are
				// skipped.
				if (activeAnimal.CanWildAnimalBeLeashedForRelocation(worldTime) && activeAnimal.GetActiveOrganization() == null && zone != null && zone.GetZoneOwner() != null && activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
				{
					return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, null, activeAnimal.AIAgent, null, null, null);
				}
			}
		}
		else
		{
			foreach (ActiveAnimal activeAnimal in WorldManager.instance.herbivoreLeashMarkedAnimals)
			{
				Vector3Int posInGrid = activeAnimal.GetPosInGrid();
				Zone zone = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].zone;
				float priority;
				// Here the zone's owner must be this NPC's own organization.
				if (activeAnimal.CanWildAnimalBeLeashedForRelocation(worldTime) && activeAnimal.GetActiveOrganization() == null && zone != null && zone.GetZoneOwner() == activeOrganization && activeAnimal.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priority, this.AIAgent))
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
		// An animal without a herd gives no targets.
		Herd herd = (this.AIAgent.reservedPartner.AIAgentType as ActiveAnimal).GetHerd();
		if (herd == null)
		{
			return null;
		}
		Vector3Int herdPosition = herd.herdPosition;
		// A herd position inside a zone gives no targets, so animals are only returned to unzoned
		// ground.
		if (WorldManager.instance.mapData[herdPosition.x, herdPosition.y].zone != null)
		{
			return null;
		}
		List<IAITargetable> locationTargetablesAsEmpltyPlus = WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(herdPosition);
		locationTargetablesAsEmpltyPlus.Add(WorldManager.instance.mapData[herdPosition.x, herdPosition.y].locationTargetable);
		return locationTargetablesAsEmpltyPlus;
	}
}
