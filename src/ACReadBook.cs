/*
 * Lets an NPC sit on a chair and read for a set time, listing one Manuscript as its consumption
 * and easing discomfort. Planning offers an edge when some target chair passes the reserver check,
 * and an NPC in jail gets neither an edge nor targets. Target lookup then supplies primary chairs
 * ahead of secondary ones. Execution seats the agent and runs a per-frame loop that lowers the
 * Comfort need until the scaled time passes or execution is interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using Needs;

public class ACReadBook : AIActivity
{
	public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption
	{
		get
		{
			return AIActivity.ResourceConsumeOption.Condition;
		}
	}

	public override ResourceFlowTargetType ProductionResourceFlowTargetType
	{
		get
		{
			return ResourceFlowTargetType.Agent;
		}
	}

	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
	{
		get
		{
			return ResourceFlowTargetType.Agent;
		}
	}

	public override bool ActivityIsNotDifficultyScalable
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The caller's base time is stored so CalculateTargetTime can scale it at execution; the
	/// transaction's consumption, one Manuscript, is what TryCalculateContext hands to the planner
	/// edge.
	/// </summary>
	public ACReadBook(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, float baseExecutionTime) : base(aiAgent, sfxData, bonusEquipments, string.Empty, ActivityLaborCategory.None)
	{
		base.AddStateEffect("NPC_reduceDiscomfort", false, true);
		this.weight = 1;
		this.baseExecutionTime = baseExecutionTime;
		this.transaction = new ActivityTransaction(new List<ResourceCostTuple>
		{
			new ResourceCostTuple(ResourceName.Manuscript, 1)
		}, null);
	}

	/// <summary>
	/// Delegates the chair rules to SitOnFurnitureActivity, so reading accepts the same furniture
	/// for this agent as sitting does.
	/// </summary>
	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		return SitOnFurnitureActivity.ValidateChair(targetable, this.AIAgent);
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;
		if (activeNPC.IsInJail())
		{
			return null;
		}
		// Stops at the first target for which IsOrHasPlannedReservers is false for this agent. The
		// edge targets the agent itself rather than a chair, because the chair is picked later in
		// TryGetValidTargets.
		using (List<IAITargetable>.Enumerator enumerator = this.activityTargets.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (!enumerator.Current.IsOrHasPlannedReservers(this.AIAgent))
				{
					return new GOAPPlanner.GOAPEdge(this, this.AIAgent, this.transaction.consumption, null, this.stateEffects, this.statePreconditions, node, this.weight, null, null, null, null, null);
				}
			}
		}
		return null;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		ActiveNPC activeNPC = this.AIAgent.AIAgentType as ActiveNPC;
		if (activeNPC.IsInJail())
		{
			return null;
		}
		List<IAITargetable> primaryChairs;
		List<IAITargetable> secondaryChairs;
		// A copy of activityTargets is passed, so anything the helper does to its list argument
		// leaves the activity's own list untouched.
		SitOnFurnitureActivity.GetPrimaryAndSecondaryChairsToSitOn(activeNPC, new List<IAITargetable>(this.activityTargets), out primaryChairs, out secondaryChairs);
		List<IAITargetable> chairs = new List<IAITargetable>();
		// Primary chairs are placed before secondary ones in the combined list.
		chairs.AddRange(primaryChairs);
		chairs.AddRange(secondaryChairs);
		// An empty result is returned as null rather than as an empty list.
		if (chairs.Count == 0)
		{
			return null;
		}
		return chairs;
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		// Any seat the agent already holds is left first, and only a Structure target is then
		// occupied.
		if (this.AIAgent.IsOccupyingTargetable())
		{
			this.AIAgent.LeaveTargetable();
		}
		if (this.activityExecutionTarget is Structure)
		{
			this.AIAgent.OccupyTargetable(this.activityExecutionTarget, true);
		}
		this.executedSuccessfuly = true;
		float targetTime = base.CalculateTargetTime(this.baseExecutionTime);
		// Comfort is toggled off for the duration of reading and toggled on again after the loop.
		this.AIAgent.ToggleNeed(AgentNeedName.Comfort, false);
		((ActiveNPC)this.AIAgent.AIAgentType).ToggleReadingBook(true);
		while (!this.executionInterrupted && this.timePassed < targetTime)
		{
			this.timePassed += GameManager.instance.GetGameTimeSecondsDelta();
			// The decrease per frame is delta divided by the buffer regen minutes and by 60. With
			// 30 minutes, each game second removes 1/1800, so 1800 seconds remove a total of 1.
			this.AIAgent.DecreaseNeed(AgentNeedName.Comfort, GameManager.instance.GetGameTimeSecondsDelta() * (1f / (this.AIAgent.needs[AgentNeedName.Comfort].GetNeedDefinition() as AgentNeedWithRegenDefinition).moodBufferRegenTime.durationMinutes) / 60f);
			// Yielding hands control back, so the loop resumes on the next frame.
			yield return 0;
		}
		((ActiveNPC)this.AIAgent.AIAgentType).ToggleReadingBook(false);
		this.executedSuccessfuly = true;
		this.AIAgent.ToggleNeed(AgentNeedName.Comfort, true);
		// The elapsed time is reset so a later run of this activity starts counting from zero.
		base.ResetTimePassed();
	}

	/// <summary>
	/// Reading does not reserve the chair's access points.
	/// </summary>
	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return false;
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return null;
	}
}
