/*
 * Lets a cold NPC raise its body temperature back up, either beside a lit fireplace or on a warm
 * enough map tile. TryCalculateContext decides during planning whether warming is possible and
 * with which preconditions. TryGetValidTargets later supplies the ordered candidate fireplaces and
 * tiles. ExecuteActivitySteps raises bodyTemperature each frame while the chosen spot stays warm,
 * with outside temperature switched off for the NPC until the end.
 */
using Needs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACWarmUp : AIActivity
{
	/// <summary>
	/// Preconditions used when warming depends on first lighting a fireplace.
	/// </summary>
	List<Tuple<string, bool>> lightFireStatePreconditions;
	
	public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassFamilyDoorsNPC;
	public override bool ActivityIsNotDifficultyScalable => true;

	public ACWarmUp(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(
		aiAgent, sfxData, bonusEquipments, string.Empty, Debuffs.ActivityLaborCategory.None)
	{
		AddStateEffect("NPC_hasBadTemperature", false, isDecoy: true);
		weight = 4;

		// Copies statePreconditions as they stand at this point and adds the lit-fire requirement,
		// so the ordinary list stays unchanged.
		lightFireStatePreconditions = new List<Tuple<string, bool>>(statePreconditions);
		lightFireStatePreconditions.Add(new Tuple<string, bool>("NPC_hasLitFire", true));
	}

	protected override bool ValidateTargetable(IAITargetable targetable) 
	{
		if (targetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.FireplaceBehavior)
			return true;

		return false;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) 
	{
		ActiveNPC npcType = (ActiveNPC)AIAgent.AIAgentType;

		// A body temperature of zero or above counts as not cold, so only negative values
		// continue.
		if (AIAgent.bodyTemperature >= 0f) // Not cold
			return null;

		Vector3Int posInGrid = AIAgent.GetPosInGrid();

		// The x component is the lower tolerance bound, shifted from the NPC default by equipment
		// and occupation.
		Vector2 temperatureTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + npcType.GetTemperatureToleranceChangeByEquipmentAndOccupation();

		if (WeatherManager.instance.GetTemperatureAtPosition(posInGrid) > temperatureTolerance.x) // Not cold
			return null;

		foreach (IAITargetable target in new List<IAITargetable>(activityTargets))
		{
			// Use a lit fireplace if there is one
			if (((IHeatSource)((Structure)target).GetStructureBehavior()).IsHeatSourceActive())
			{
				// The edge targets the agent itself; the concrete fireplace or tile comes later
				// from TryGetValidTargets.
				return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
			}
		}

		// Second option: a fireplace-area spot near the agent that is warmer than the tolerance
		// bound.
		foreach (IAITargetable target in TargetableUtils.GetValidTargetsAroundAreaFireplace(this.AIAgent.GetPosInGrid(), AIAgent)) 
		{
			if (WeatherManager.instance.GetTemperatureAtPosition(target.GetPosInGrid()) > temperatureTolerance.x)
			{
				return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
			}
		}

		// Otherwise any fireplace will do, once it has been lit
		if (activityTargets.Count > 0)
		{
			return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, lightFireStatePreconditions, node, weight); 
		}

		return null;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;	
		activeNPC.GetActiveOrganization();

		List<IAITargetable> validTargets = new List<IAITargetable>(activityTargets);
		validTargets = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());

		List<IAITargetable> lightTargetables = new List<IAITargetable>();

		Vector3Int originPos = AIAgent.GetPosInGrid();
		// The limit is squared so it compares directly with sqrMagnitude. With a first distance of
		// 5 the limit is 25, and a target at offset (3, 4) already stops the loop.
		int firstCheckLimit = WeatherManager.instance.weatherData.warmupFireplaceFirstDistance * WeatherManager.instance.weatherData.warmupFireplaceFirstDistance;

		// Get all near lit targetables
		int i = 0;
		// i is declared outside the loop so the last loop can resume where this one stopped.
		// Because validTargets is sorted by distance, the first target at or beyond the limit ends
		// the near scan.
		for (; i < validTargets.Count; i++)
		{
			IAITargetable target = validTargets[i];

			Vector3Int diff = originPos - target.GetPosInGrid();
			if (diff.sqrMagnitude >= firstCheckLimit)
				break;

			if (((IHeatSource)((Structure)target).GetStructureBehavior()).IsHeatSourceActive())
				lightTargetables.Add(target);
		}

		Vector2 temperatureTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + activeNPC.GetTemperatureToleranceChangeByEquipmentAndOccupation();

		List<IAITargetable> lightFires = new List<IAITargetable>();
		var coldTargets = new List<IAITargetable>();

		// Get lit fireplaces and warm enough spots around the agent
		Vector3Int originPosInGrid = AIAgent.GetPosInGrid();
		List<Vector3Int> circlePoints = WorldManager.instance.randomFireplaceListOfCircle;
		for (int j = 0; j < circlePoints.Count; j++)
		{
			Vector3Int point = originPosInGrid + circlePoints[j];

			if (!WorldManager.IsWithinMapBoundaries(point))
				continue;

			Structure heatSource = WorldManager.instance.mapData[point.x, point.y].structure;

			if (heatSource != null && heatSource.GetStructureBehavior() is StructureBehavior.FireplaceBehavior fireplace && fireplace.IsHeatSourceActive()) {
				lightFires.Add(heatSource);
				continue;
			}

			LocationTargetable target = WorldManager.instance.mapData[point.x, point.y].locationTargetable;
			// A tile counts as a warm spot when its NPC friction is non-zero, its location can be
			// reserved and its temperature is above the tolerance bound.
			if (WorldManager.instance.mapData[point.x, point.y].GetNPCFriction() != 0 && target.CanReserve() && WeatherManager.instance.GetTemperatureAtPosition(point) > temperatureTolerance.x)
				coldTargets.Add(target);
		}

		// Then add the sorted lit fires and the shuffled warm spots
		lightTargetables.AddRange(SortTargetsByDistance(lightFires, originPosInGrid));
		Utils.RandomizeList(coldTargets);
		lightTargetables.AddRange(coldTargets);

		// Continue adding all far lit fireplaces
		for (; i < validTargets.Count; i++)
		{
			IAITargetable target = validTargets[i];
			
			if (((IHeatSource)((Structure)target).GetStructureBehavior()).IsHeatSourceActive())
				lightTargetables.Add(target);
		}

		// Final order: near lit fireplaces, lit fires from the circle sorted by distance, the
		// shuffled warm spots, then far lit fireplaces. An empty result is returned as null.
		return lightTargetables.Count == 0 ? null : lightTargetables;
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;		
		npc.ToggleUseOutsideTemperature(false);

		// Start progress bar
		StableTemperatureAgentNeedDefinition temperatureDefinition = (StableTemperatureAgentNeedDefinition)AIAgent.needs[AgentNeedName.StableTemperature].GetNeedDefinition();
		// Seconds needed to reach -stopRegulateBodyTempAbsThreshold at one unit per
		// durationMinutes minutes. With a threshold of 1, body temperature -3 and 10 minutes, that
		// is 60 * 2 * 10 = 1200.
		float targetTime = 60f * (-temperatureDefinition.stopRegulateBodyTempAbsThreshold - npc.AIAgent.bodyTemperature) * temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes;
        	if (AIAgent.progressBar != null)
			AIAgent.progressBar.Begin(targetTime, timePassed);
		
		if (activityExecutionTarget is Structure structureObj)
		{
			IHeatSource heatSource = (IHeatSource)structureObj.GetStructureBehavior();

			// Stops when interrupted, when the fireplace goes out, or once body temperature
			// reaches -stopRegulateBodyTempAbsThreshold.
			while (!executionInterrupted && heatSource.IsHeatSourceActive() && npc.AIAgent.bodyTemperature < -temperatureDefinition.stopRegulateBodyTempAbsThreshold) // warm up rate * dt
			{
				yield return null;

				// dt is in game minutes, and the clamp caps each frame's gain at dt /
				// durationMinutes: 0.5 minutes over 10 gives 0.05. The -bodyTemperature bound
				// keeps the value from rising past zero.
				float dt = GameManager.instance.GetGameTimeSecondsDelta() / 60f;
				float targetChange = Mathf.Clamp(-npc.AIAgent.bodyTemperature, -dt / temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes, dt / temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes);

				npc.AIAgent.bodyTemperature += targetChange;
			}
		}
		else
		{
			// The position is read once, so the tile checked is the one the NPC stood on when
			// warming started.
			Vector3Int pos = npc.GetPosInGrid();
			Vector2 temperatureTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + npc.GetTemperatureToleranceChangeByEquipmentAndOccupation();

		// On a tile, the loop instead continues while that tile stays warmer than the tolerance
		// bound.
		while (!executionInterrupted && WeatherManager.instance.GetTemperatureAtPosition(pos) > temperatureTolerance.x && npc.AIAgent.bodyTemperature < -temperatureDefinition.stopRegulateBodyTempAbsThreshold) // warm up rate * dt
			{
				yield return null;
				
				float dt = GameManager.instance.GetGameTimeSecondsDelta() / 60f;
				float targetChange = Mathf.Clamp(-npc.AIAgent.bodyTemperature, -dt / temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes, dt / temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes);
			
				npc.AIAgent.bodyTemperature += targetChange;
			}
		}

		// End progress bar
		if (AIAgent.progressBar != null)
			AIAgent.progressBar.End();
		
		// Reached on every exit from either loop, including interruption, so outside temperature
		// is always re-enabled.
		ResetTimePassed();
		npc.ToggleUseOutsideTemperature(true);				
		executedSuccessfuly = true;
	}

	public override bool IsReservingAccessPoints(IAITargetable target) { return true; }

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) { return null; }

	public override bool CareForNoAccessPointFound(IAITargetable target)
	{
		// If the target is in this NPCs zone, they don't have to find an access point to use it 
		if (target is Structure structure)
		{
			Zone zone = structure.GetOwningZone();
			// Only structures in a zone whose tenure owner is the NPC's active organization are
			// exempt from finding an access point. Zones without tenure fall through to false.
			if (zone != null && zone.GetZoneTenure() != null && zone.GetZoneTenure().GetOwner() == AIAgent.AIAgentType.GetActiveOrganization())
				return true;
		}

		return false;
	}
}
