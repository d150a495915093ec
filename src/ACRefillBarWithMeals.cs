/*
 * Restocks a bar with cooked meals and plans how many of each grade to deliver. Candidate bars are
 * chosen as for alcohol: the currently occupied bar first, otherwise the nearest bar without a
 * planned refiller. Meal availability comes from GetMealsForRefill, and the first bar that needs
 * meals and passes the subclass check gets an edge. That edge's consumption covers the bar's
 * shortfall, starting from the best grades.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ACRefillBarWithMeals : ACRefillBar
{
	public ACRefillBarWithMeals(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
	{
		// The base time is the game's shared resource transaction time.
		this.baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		List<IAITargetable> refillBarSpecificValidTargets = this.GetRefillBarSpecificValidTargets();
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
		node.GetGoal().GetZone();
		List<ResourceCostTuple> meals = null;
		meals = ACRefillBar.GetMealsForRefill(node.GetGoal(), this.AIAgent);
		// No edge is offered when the NPC and the organization have no surplus meals.
		if (meals.Count == 0)
		{
			return null;
		}
		foreach (IAITargetable target in refillBarSpecificValidTargets)
		{
			Structure structure = (Structure)target;
			BarStorageStructureBehavior barStorageStructureBehavior = structure.GetStructureBehavior() as BarStorageStructureBehavior;
			IInventoryView inventory = structure.GetInventory();
			int requiredMeals = barStorageStructureBehavior.RequiredMealsForRefill();
			if (requiredMeals > 0 && this.ValidBarForZone(structure))
			{
				List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
				foreach (ResourceCostTuple meal in meals)
				{
					// For example, a bar needing 5 with 2 Excellent and 4 Good available takes 2
					// Excellent (3 still needed), then 3 Good, and stops at 0. Each amount also
					// adds what the bar already holds of that grade, so 1 Excellent already in the
					// bar makes the Excellent entry 3.
					int mealAmount = Mathf.Min(meal.second, requiredMeals);
					int amount = mealAmount + inventory.GetFreeResourceAmount(meal.first);
					consumption.Add(new ResourceCostTuple(meal.first, amount));
					requiredMeals -= mealAmount;
					if (requiredMeals == 0)
					{
						break;
					}
				}
				return new GOAPPlanner.GOAPEdge(this, target, consumption, null, this.stateEffects, this.statePreconditions, node, this.weight, null, null, null, null, null);
			}
		}
		return null;
	}
}
