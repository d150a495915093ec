/*
 * Restocks an inn bar with drink defined by a production recipe. The recipe's first cost resource
 * is the container the NPC brings, and its first product is the split resource the bar needs.
 * Planning works only for goals whose zone has an InnBehavior: it prefers the bar the agent
 * already occupies, and otherwise takes the nearest bar without a planned refiller that needs this
 * alcohol and passes the subclass zone check. Execution rechecks these conditions, waits the
 * recipe time, checks again and then produces into the bar.
 */
using System.Collections;
using System.Collections.Generic;
using ZoneBehaviors;

public abstract class ACRefillBarWithAlcohol : ACRefillBar
{
	private ResourceName alcoholSplitResource;
	private ResourceName alcoholContainerResource;
	private ProductionRecipe recipe;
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
			return ResourceFlowTargetType.Other;
		}
	}

	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
	{
		get
		{
			return ResourceFlowTargetType.Agent;
		}
	}

	/// <summary>
	/// The container resource's name is passed as the name suffix, and the recipe's total time
	/// becomes the base execution time.
	/// </summary>
	public ACRefillBarWithAlcohol(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, recipe.cost[0].first.resourceName.ToString())
	{
		this.alcoholSplitResource = recipe.production[0].first.resourceName;
		this.alcoholContainerResource = recipe.cost[0].first.resourceName;
		this.recipe = recipe;
		this.baseExecutionTime = recipe.recipeTimeTotalInSeconds;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		if (!(node.GetGoal().GetZone().GetZoneBehaviour() is InnBehavior))
		{
			return null;
		}
		List<IAITargetable> refillBarSpecificValidTargets = this.GetRefillBarSpecificValidTargets();
		// If the agent already occupies a candidate bar, only that bar is considered. Otherwise
		// candidates without planned refillers are sorted by distance from the agent.
		if (this.AIAgent.occupiedTargetable != null && refillBarSpecificValidTargets.Contains(this.AIAgent.occupiedTargetable))
		{
			refillBarSpecificValidTargets = new List<IAITargetable>
			{
				this.AIAgent.occupiedTargetable
			};
		}
		else
		{
			refillBarSpecificValidTargets = AIActivity.SortTargetsByDistance(base.GetBarsWithoutPlannedRefillers(refillBarSpecificValidTargets), this.AIAgent.GetPosInGrid(), 0f);
		}
		if (refillBarSpecificValidTargets.Count == 0)
		{
			return null;
		}
		foreach (IAITargetable target in refillBarSpecificValidTargets)
		{
			Structure structure = (Structure)target;
			BarStorageStructureBehavior barStorageStructureBehavior = structure.GetStructureBehavior() as BarStorageStructureBehavior;
			if (barStorageStructureBehavior.RequiredAlcoholForRefill(this.alcoholSplitResource) && this.ValidBarForZone(structure))
			{
				// One container is consumed per refill, whatever amount the bar still lacks.
				List<ResourceCostTuple> consumption = new List<ResourceCostTuple>
				{
					new ResourceCostTuple(this.alcoholContainerResource, 1)
				};
				return new GOAPPlanner.GOAPEdge(this, target, consumption, null, this.stateEffects, this.statePreconditions, node, this.weight, target, null, null, null, null);
			}
		}
		return null;
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		this.AIAgent.OccupyTargetable(this.activityExecutionTarget, false);
		BarStorageStructureBehavior bar = (((Structure)this.activityExecutionTarget).GetStructureBehavior() as BarStorageStructureBehavior);
		// The zone and the bar's need are checked again on arrival, before any time is spent.
		if (!(this.AIAgent.currentGoal.GetZone().GetZoneBehaviour() is InnBehavior) || !bar.RequiredAlcoholForRefill(this.alcoholSplitResource))
		{
			this.executedSuccessfuly = false;
		}
		else
		{
			this.targetTime = base.CalculateTargetTime(this.baseExecutionTime);
			// ExecuteForTime runs as a nested coroutine and is awaited here.
			yield return this.ExecuteForTime(this.targetTime, false, null, true);
			// The need is checked once more after waiting, since it can change during the wait.
			if (!bar.RequiredAlcoholForRefill(this.alcoholSplitResource))
			{
				this.executedSuccessfuly = false;
			}
			else
			{
				// Production happens only when not interrupted. It delivers the recipe's first
				// product count of the split resource to the bar.
				if (!this.IsExecutionInterrupted())
				{
					this.executedSuccessfuly = this.AIAgent.ProcessProduction(new List<ResourceCostTuple>
					{
						new ResourceCostTuple(this.alcoholSplitResource, this.recipe.production[0].second)
					}, this.activityExecutionTarget);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Copies each resource and amount in the current plan step's consumption into a tuple.
	/// </summary>
	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		List<ResourceCostTuple> list = new List<ResourceCostTuple>();
		foreach (KeyValuePair<ResourceName, int> keyValuePair in this.AIAgent.CAPlanStep.consumption)
		{
			list.Add(new ResourceCostTuple(keyValuePair.Key, keyValuePair.Value));
		}
		return list;
	}
}
