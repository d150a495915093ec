/*
 * Moves an NPC whose bodyTemperature is above 0 to a cooler cell and lowers its body temperature
 * there. Planning offers the activity only when the agent's own cell is not already below the
 * tolerance's y value and some cell around the area fireplace is below it. TryGetValidTargets
 * scans a circle of offsets around the agent for suitable cells and returns them in random order.
 * Execution turns off the NPC's use of outside temperature, steps body temperature toward 0 each
 * frame and then turns it back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class ACCoolDown : AIActivity
{
	public override bool ActivityIsNotDifficultyScalable => true;

	public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassFamilyDoorsNPC;

	public ACCoolDown(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
		: base(aiAgent, sfxData, bonusEquipments, "")
	{
		// Declares a decoy state effect that sets NPC_hasBadTemperature to false.
		AddStateEffect("NPC_hasBadTemperature", value: false, isDecoy: true);
		weight = 4;
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		// No targetable passes this check. Targets come instead from the map-cell scan in
		// TryGetValidTargets.
		return false;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
		if (npc.AIAgent.bodyTemperature <= 0f)
		{
			return null;
		}
		Vector3Int posInGrid = AIAgent.GetPosInGrid();
		// The tolerance is the NPC default plus the change from equipment and occupation. Only its
		// y component is used, as the cut-off a cell's temperature must fall below.
		Vector2 temperatureTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + npc.GetTemperatureToleranceChangeByEquipmentAndOccupation();
		// If the agent's own cell is already below the cut-off, no edge is offered.
		if (WeatherManager.instance.GetTemperatureAtPosition(posInGrid) < temperatureTolerance.y)
		{
			return null;
		}
		List<IAITargetable> validTargetsAroundAreaFireplace = TargetableUtils.GetValidTargetsAroundAreaFireplace(AIAgent.GetPosInGrid(), AIAgent);
		for (int i = 0; i < validTargetsAroundAreaFireplace.Count; i++)
		{
			if (WeatherManager.instance.GetTemperatureAtPosition(validTargetsAroundAreaFireplace[i].GetPosInGrid()) < temperatureTolerance.y)
			{
				// The edge targets the agent and carries no consumption or production. It is
				// returned as soon as one nearby cell is cool enough.
				return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
			}
		}
		return null;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		List<IAITargetable> list = new List<IAITargetable>();
		ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
		Vector2 temperatureTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + npc.GetTemperatureToleranceChangeByEquipmentAndOccupation();
		List<IAITargetable> coolTargets = new List<IAITargetable>();
		Vector3Int posInGrid = AIAgent.GetPosInGrid();
		List<Vector3Int> randomFireplaceListOfCircle = WorldManager.instance.randomFireplaceListOfCircle;
		for (int i = 0; i < randomFireplaceListOfCircle.Count; i++)
		{
			Vector3Int cell = posInGrid + randomFireplaceListOfCircle[i];
			// A cell qualifies when it lies inside the map, has non-zero NPC friction, has a
			// location targetable that can be reserved, and has a temperature below the cut-off.
			if (WorldManager.IsWithinMapBoundaries(cell) && WorldManager.instance.mapData[cell.x, cell.y].GetNPCFriction() != 0f && WorldManager.instance.mapData[cell.x, cell.y].locationTargetable.CanReserve() && WeatherManager.instance.GetTemperatureAtPosition(cell) < temperatureTolerance.y)
			{
				coolTargets.Add(WorldManager.instance.mapData[cell.x, cell.y].locationTargetable);
			}
		}
		// Shuffled so the cells are not tried in the fixed order of the offset list.
		Utils.RandomizeList(coolTargets);
		list.AddRange(coolTargets);
		if (list.Count == 0)
		{
			return null;
		}
		return list;
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
		npc.ToggleUseOutsideTemperature(val: false);
		Needs.StableTemperatureAgentNeedDefinition temperatureDefinition = AIAgent.needs[Needs.AgentNeedName.StableTemperature].GetNeedDefinition() as Needs.StableTemperatureAgentNeedDefinition;
		// Estimated duration for the progress bar. With bodyTemperature 3, a threshold of 1 and
		// durationMinutes 2, it is 60 × 2 × 2 = 240, which matches the loop's rate of one unit per
		// durationMinutes.
		float totalTime = 60f * (npc.AIAgent.bodyTemperature - temperatureDefinition.stopRegulateBodyTempAbsThreshold) * temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes;
		if (AIAgent.progressBar != null)
		{
			AIAgent.progressBar.Begin(totalTime, timePassed);
		}
		Vector3Int pos = npc.GetPosInGrid();
		Vector2 temperatureTolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance + npc.GetTemperatureToleranceChangeByEquipmentAndOccupation();
		// The loop stops on interruption, when the cell is no longer below the cut-off, or when
		// bodyTemperature reaches the stop threshold.
		while (!executionInterrupted && WeatherManager.instance.GetTemperatureAtPosition(pos) < temperatureTolerance.y && npc.AIAgent.bodyTemperature > temperatureDefinition.stopRegulateBodyTempAbsThreshold)
		{
			yield return null;
			float deltaMinutes = GameManager.instance.GetGameTimeSecondsDelta() / 60f;
			// Clamp limits each step to deltaMinutes / durationMinutes and never takes the
			// temperature past 0. With durationMinutes 2 and a 30-second delta, the step is -0.25.
			// If bodyTemperature is below 0.25, the step is -bodyTemperature instead, which lands
			// exactly on 0.
			float value = Mathf.Clamp(-npc.AIAgent.bodyTemperature, (0f - deltaMinutes) / temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes, deltaMinutes / temperatureDefinition.recoverTimeForBodyTempChange.durationMinutes);
			npc.AIAgent.bodyTemperature += value;
		}
		if (AIAgent.progressBar != null)
		{
			AIAgent.progressBar.End();
		}
		ResetTimePassed();
		// Outside temperature is turned back on only after the loop, so it stays off for the whole
		// cooling period.
		npc.ToggleUseOutsideTemperature(val: true);
		executedSuccessfuly = true;
	}

	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return true;
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return null;
	}
}
