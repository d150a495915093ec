/*
 * Gives NPCs a chance each minute to spot criminals nearby and report them to the criminality
 * manager. Guards watch for anyone committing or fleeing a crime, with a larger radius at a guard
 * post. Non-guards notice only crimes aimed at their own organization, using their own radius and
 * rate. Both checks are skipped while the NPC is fighting or pursuing a goal of emergency priority
 * or higher. Each sighting must also pass a line-of-sight test.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	private void DetectCriminalByGuardOnMinuteTick(uint minute, uint deltaMinutes)
	{
		if (AIAgent.currentGoal != null && AIAgent.currentGoal.GetPriorityLayer() >= AIGoalPriorityLayer.Emergency)
		{
			return;
		}

		if (AIAgent.GetFightingTarget() != null)
		{
			return;
		}

		// The guard-post radius applies only when the NPC occupies an observing station marked as
		// a guard post; every other case uses the base radius.
		int radius = 0;
		if (AIAgent.occupiedTargetable is Structure occupiedStructure)
		{
			if (occupiedStructure.GetStructureBehavior() is StructureBehavior.ObservingStationBehavior observingStationBehavior && observingStationBehavior.IsGuardPost())
			{
				radius = WorldManager.instance.pathingData.criminalGuardPostRadius;
			}
			else
			{
				radius = CriminalityManager.instance.criminalityData.baseGuardDetectionRadius;
			}
		}
		else
		{
			radius = CriminalityManager.instance.criminalityData.baseGuardDetectionRadius;
		}

		Vector3Int posGrid = AIAgent.GetPosInGrid();

		// Candidates from the interaction grid are still filtered against the exact radius below.
		List<ActiveNPC> nPCsInArea = NPCManager.instance.GetNPCsInAreaFromInteractionGrid(interactionCellID, radius);
		float baseProbabilityChancePerMinute = CriminalityManager.instance.criminalityData.baseDetectionProbabilityPerMinute;
		AnimationCurve distanceToChanceCurve = CriminalityManager.instance.criminalityData.detectionFunctionCurveByDistance;

		foreach (ActiveNPC npcInRange in nPCsInArea)
		{
			if (!npcInRange.IsCurrentGoalCommitOrFleeCrime())
			{
				continue;
			}

			Vector3Int npcinRangePosition = npcInRange.GetPosInGrid();
			float distance = (GetPosInGrid() - npcinRangePosition).magnitude;
			if (distance < radius)
			{
				// This turns the per-minute chance into the chance of at least one success over
				// deltaMinutes. For example, 0.1 over 3 minutes gives 1 - 0.9^3 = 0.271.
				float minutesProbability = (1 - Mathf.Pow(1 - baseProbabilityChancePerMinute, deltaMinutes));
				// The curve value at distance / radius blends from certainty (curve 0) to the
				// time-scaled chance (curve 1). The line-of-sight test runs only after the roll
				// succeeds.
				if (MathUtils.RollChance(Mathf.Lerp(1, minutesProbability, distanceToChanceCurve.Evaluate(distance / radius))) && WorldManager.CanSeeOtherPoint(posGrid, npcinRangePosition))
				{
					CriminalityManager.instance.OnCriminalSpotted(this, npcInRange);
				}
			}
		}
	}

	private void DetectCriminalByNonGuardOnMinuteTick(uint minute, uint deltaMinutes)
	{
		if (AIAgent.currentGoal != null && AIAgent.currentGoal.GetPriorityLayer() >= AIGoalPriorityLayer.Emergency)
		{
			return;
		}

		if (AIAgent.GetFightingTarget() != null)
		{
			return;
		}

		// Non-guards use one fixed radius whatever structure they occupy.
		int radius = CriminalityManager.instance.criminalityData.nonGuardDetectionRadius;
			
		Vector3Int posGrid = AIAgent.GetPosInGrid();
		
		List<ActiveNPC> nPCsInArea = NPCManager.instance.GetNPCsInAreaFromInteractionGrid(interactionCellID, radius);
		float baseProbabilityChancePerMinute = CriminalityManager.instance.criminalityData.baseNonGuardDetectionProbabilityPerMinute;
		AnimationCurve distanceToChanceCurve = CriminalityManager.instance.criminalityData.detectionFunctionCurveByDistance;

		foreach (ActiveNPC npcInRange in nPCsInArea)
		{
			// Non-guards react only to crimes against this NPC's own organization.
			if (!npcInRange.IsCurrentGoalCommitOrFleeCrimeAgainstOrganization(activeOrganization))
			{
				continue;
			}

			Vector3Int npcinRangePosition = npcInRange.GetPosInGrid();
			float distance = (GetPosInGrid() - npcinRangePosition).magnitude;
			if (distance < radius)
			{
				// This uses the same conversion as for guards, but with the non-guard chance per
				// minute.
				float minutesProbability = (1 - Mathf.Pow(1 - baseProbabilityChancePerMinute, deltaMinutes));
				if (MathUtils.RollChance(Mathf.Lerp(1, minutesProbability, distanceToChanceCurve.Evaluate(distance / radius))) && WorldManager.CanSeeOtherPoint(posGrid, npcinRangePosition))
				{
					CriminalityManager.instance.OnCriminalSpotted(this, npcInRange);
				}
			}
		}
	}
}
