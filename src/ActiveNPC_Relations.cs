/*
 * Tracks bossing-around and drinking state for an NPC. This covers the current bossing target, the
 * time spent on it measured against a configured duration, and the cooldown timestamps. A fresh
 * random value is stored with each drink.
 */
using UnityEngine;

public partial class ActiveNPC : IAIAgentType, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IResourceReserver, IAIDraggable
{
	public UnityEngine.Vector3Int GetInteractionCellID()
	{
		return interactionCellID;
	}

	public uint GetLastBossedAroundTargetTimestmap()
	{
		return lastBossingAroundTargetTimestamp;
	}

	public void MarkWasBossedAroundWith()
	{
		lastBossingAroundTargetTimestamp = GameManager.instance.GetWorldTime();
	}

	public void MarkPerformedBossingAround()
	{
		lastBossingAroundPerformedTimestamp = GameManager.instance.GetWorldTime();
		// Finishing clears the target, which also resets the time spent on it.
		SetBossAroundTargetNPC(null);
	}

	public bool CanBossAround()
	{
		// Cooldown hours are converted with 60 * 60, so 2 hours give 7200 time units.
		return WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastBossingAroundPerformedTimestamp, NPCManager.instance.relationshipData.bossingAroundPerformCooldownHours * 60 * 60);
	}

	public void IncreaseBossAroundTimer(float delta)
	{
		timeSpentOnBossingAroundNPCSeconds += delta;
	}

	public bool IsFinishedBossingAround()
	{
		return timeSpentOnBossingAroundNPCSeconds >= NPCManager.instance.relationshipData.bossAroundExecutionTimeMinutes * WorldTime.ticksPerMinute;
	}

	public ActiveNPC GetBossAroundTargetNPC()
	{
		return bossAroundTargetNPC;
	}

	private void OnActiveOrganizationMemberRemoved(ActiveOrganization organization, ActiveNPC member)
	{
		if(member == bossAroundTargetNPC)
		{
			// The target is dropped when it is removed from an organization.
			SetBossAroundTargetNPC(null);
		}
	}

	public void SetBossAroundTargetNPC(ActiveNPC newTarget)
	{
		// Time spent resets only when the target really changes, so setting the same target again
		// keeps the progress made.
		if(this.bossAroundTargetNPC != newTarget)
		{
			this.bossAroundTargetNPC = newTarget;
			timeSpentOnBossingAroundNPCSeconds = 0;
		}
	}

    public uint GetLastDrinkAlcoholTimestamp()
    {
		return lastDrinkAlcoholTimestamp;
    }

    public float GetDrinkCooldownAlpha()
    {
		return drinkCooldownAlpha;
    }

	public void MarkDrankAlcohol()
    {
		lastDrinkAlcoholTimestamp = GameManager.instance.GetWorldTime();
		// Each drink draws a new random value between 0 and 1, inclusive.
		drinkCooldownAlpha = UnityEngine.Random.Range(0f, 1f);
    }
}
