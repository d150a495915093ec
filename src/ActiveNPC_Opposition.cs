/*
 * Manages an NPC's leaning toward opposition groups and its part in them. An hourly roll lets an
 * eligible NPC outside any opposition become inclined to join. While inclined, the NPC is checked
 * again once each join window has passed, and the inclination is either renewed or dropped. During
 * an active resistance uprising or coup, a minute tick makes a taking-part NPC fight the first
 * visible, fight-worthy NPC in range. The inclination flag and both timestamps are saved and
 * restored.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	private NPCOppositionSaveData OnSerializeOpposition()
	{
		return new NPCOppositionSaveData
		{
			isInclinedForOpposition = isInclinedForOpposition,
			lastInclnedForOppositionTimestamp = lastInclnedForOppositionTimestamp,
			oppositionJoinTimestamp = oppositionJoinTimestamp
		};
	}

	private void OnLoadSaveDataOpposition(NPCOppositionSaveData saveData)
	{
		// A missing record leaves all three fields at their current values.
		if (saveData == null)
		{
			return;
		}
		isInclinedForOpposition = saveData.isInclinedForOpposition;
		lastInclnedForOppositionTimestamp = saveData.lastInclnedForOppositionTimestamp;
		oppositionJoinTimestamp = saveData.oppositionJoinTimestamp;
	}

	private void OnBindSaveDataOpposition(NPCOppositionSaveData saveData)
	{
	}

	private void OnAfterLoadingFinishedOpposition()
	{
	}

	/// MinuteTick
	private void OppositionEventInteractionOnMinuteTick(uint minutes, uint minutesPassed)
	{
		// Only NPCs that are not in combat and not fainted look for targets.
		if (AIAgent.combatState == AIAgent.CombatState.None && !AIAgent.isFainted)
		{
			// In a resistance, the NPC takes part when attacking, or when defending if it is not a
			// ruling member. In a coup, it takes part on either side.
			if (OppositionManager.instance.IsOppositionEventActive(OppositionGroupTypes.Resistance) && ((OppositionManager.instance.ShouldParticipateInUprisingInOffence(this)) || (OppositionManager.instance.ShouldParticipateInUprisingInDefence(this) && !IsRulingMember())) || 
				OppositionManager.instance.IsOppositionEventActive(OppositionGroupTypes.Coup) && (OppositionManager.instance.ShouldParticipateInCoupInDefence(this) || OppositionManager.instance.ShouldParticipateInCoupInOffence(this)))
			{
				int radius = AIManager.instance.fightingData.oppositionEventDetectDistance;

				List<ActiveNPC> oppositionNPCsInArea = NPCManager.instance.GetNPCsInAreaFromInteractionGrid(interactionCellID, radius);
				// The list order decides the target, because the loop stops at the first match.
				Utils.RandomizeList(oppositionNPCsInArea);

				Vector3Int posGrid = GetPosInGrid();
				foreach (var oppositionNPC in oppositionNPCsInArea)
				{
					Vector3Int oppositionNPCPosGrid = oppositionNPC.GetPosInGrid();
					if ((posGrid - oppositionNPCPosGrid).magnitude < radius && IsFightWorthyToAgent(oppositionNPC.AIAgent) && WorldManager.CanSeeOtherPoint(posGrid, oppositionNPCPosGrid))
					{
						// At most one fighting target is set per tick.
						AIAgent.SetFightingTarget(oppositionNPC.AIAgent, true);
						return;
					}
				}
			}
		}
	}

	/// HoursTick
	private void RollForOpposition(uint hours, uint hoursPassed)
	{
		// This does nothing while the oppositions module is inactive.
		if (!GameManager.instance.IsGameModuleActive(GameModuleName.Oppositions))
			return;

		OppositionManager manager = OppositionManager.instance;
		if (manager.IsEligibleNPCStatusForOpposition(this) && !manager.IsInOpposition(this))
		{
			if (isInclinedForOpposition)
			{
				// See if NPC is still pondering about joining an oppositition,
				// or if it missed the timeframe and no longer is able to join in
				uint currentTime = GameManager.instance.GetWorldTime();
				uint cooldownSeconds = manager.oppositionData.reevaluateOppositionInclinedCooldown.durationMinutes * WorldTime.ticksPerMinute;

				// Until the cooldown since the last inclination has elapsed, the inclination is
				// kept without any further check.
				if (WorldTime.TimestampIsDeltaTimeAgo(currentTime, lastInclnedForOppositionTimestamp, cooldownSeconds)) // NPC was already inlined, but join window has passed:
				{
					if (manager.MeetsConditionsToJoinOpposition(this))
					{
						// Inclination continues another join window
						this.lastInclnedForOppositionTimestamp = currentTime;
					}
					else
					{
						// NPC no longer meets the requirements to join an opposition, so drop the inclination
						isInclinedForOpposition = false;
					}
				}
			}
			else // roll
			{
				// Otherwise try to roll a new chance to be inclined into joining the opposition next join window
				if (manager.MeetsConditionsToJoinOpposition(this))
				{
					if (manager.RollToBeInclinedForOpposition(this))
					{
						isInclinedForOpposition = true;
						this.lastInclnedForOppositionTimestamp = GameManager.instance.GetWorldTime();

						// The leader and family-joining attempts run only when the inclination is
						// first rolled, not when it is renewed.
						manager.TryAddAsLeaderForOpposition(this);
						manager.TryTriggerJoinOppositionByFamilyDebuffs(this);
					}
				}
			}
		}
	}

	public bool IsInclinedForOpposition()
    {
		return this.isInclinedForOpposition;
    }

	public void SetOppositionJoinTimestamp()
	{
		oppositionJoinTimestamp = GameManager.instance.GetWorldTime();
	}

	public uint GetOppositionJoinTimestamp()
	{
		return oppositionJoinTimestamp;
	}

	public void RemoveIsInclinedForOpposition()
    {
		// This clears the flag but leaves lastInclnedForOppositionTimestamp as it is.
		this.isInclinedForOpposition = false;
    }
}
