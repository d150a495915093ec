/*
 * Sends an NPC to reload a trap structure. Planning walks the trap targets nearest first and
 * offers an edge for the first one that can be reloaded and has no other NPC among its current or
 * planned reservers. Target lookup reuses the plan step's trap while it is present and can still
 * be reloaded. Execution checks again, waits the scaled time, and reloads only if it was not
 * interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using StructureBehavior;

public class ACReloadTrap : AIActivity
{
	public ACReloadTrap(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, string.Empty, ActivityLaborCategory.None)
	{
		base.AddStateEffect("NPC_trapReloaded", true, true);
		this.weight = 4;
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		Structure structure = targetable as Structure;
		// Only structures whose behavior is a TrapBehavior qualify. Casting to object compares the
		// reference itself and bypasses any == overload on Structure.
		return (object)structure != null && structure.GetStructureBehavior() is TrapBehavior;
	}

	/// <summary>
	/// Reservers that are not NPCs, and this agent itself, do not count.
	/// </summary>
	private bool IsReservedByNPC(IAITargetable target)
	{
		foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers())
		{
			ActiveNPC activeNPC = reserver.AIAgentType as ActiveNPC;
			if (activeNPC != null && activeNPC != (ActiveNPC)this.AIAgent.AIAgentType)
			{
				return true;
			}
		}
		return false;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		List<IAITargetable> list = AIActivity.SortTargetsByDistance(this.activityTargets, this.AIAgent.GetPosInGrid(), 0f);
		using (List<IAITargetable>.Enumerator enumerator = list.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				IAITargetable target = enumerator.Current;
				if ((((Structure)target).GetStructureBehavior() as TrapBehavior).CanReload() && !this.IsReservedByNPC(target))
				{
					return new GOAPPlanner.GOAPEdge(this, target, null, null, this.stateEffects, this.statePreconditions, node, this.weight, null, null, null, null, null);
				}
			}
		}
		return null;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		// A null reference and a target whose Equals(null) returns true are both treated as
		// missing.
		if (this.AIAgent.CAPlanStep.executionTarget == null || this.AIAgent.CAPlanStep.executionTarget.Equals(null))
		{
			return null;
		}
		TrapBehavior trapBehavior = (TrapBehavior)((Structure)this.AIAgent.CAPlanStep.executionTarget).GetStructureBehavior();
		if (!trapBehavior.CanReload())
		{
			return null;
		}
		return new List<IAITargetable>
		{
			this.AIAgent.CAPlanStep.executionTarget
		};
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		TrapBehavior trap = (TrapBehavior)((Structure)this.AIAgent.CAPlanStep.executionTarget).GetStructureBehavior();
		if (!trap.CanReload())
		{
			this.executedSuccessfuly = false;
		}
		else
		{
			float executionTime = base.CalculateTargetTime(this.baseExecutionTime);
			yield return this.ExecuteForTime(executionTime, false, null, true);
			// When interrupted, the trap is not reloaded and success is not set here.
			if (!this.executionInterrupted)
			{
				trap.Reload();
				this.executedSuccessfuly = true;
			}
		}
		yield break;
	}

	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return false;
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return null;
	}
}
