/*
 * Base for activities in which an NPC restocks a bar structure. It sets the shared refill state
 * effect, the flow directions and a default execution, while subclasses supply the candidate bars
 * and a per-zone check. Helpers here let subclasses skip bars that another agent already plans to
 * refill, and work out how many of each meal grade the NPC and organization can still bring. The
 * default execution just occupies the chosen bar and reports success.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;

public abstract class ACRefillBar : AIActivity
{
	/// <summary>
	/// Subclasses return the bars to consider, either the activity's own targets or all targets.
	/// </summary>
	protected abstract List<IAITargetable> GetRefillBarSpecificValidTargets();

	/// <summary>
	/// An extra per-bar filter that subclasses apply after a bar is found to need refilling.
	/// </summary>
	protected abstract bool ValidBarForZone(Structure barStructure);

	public override bool ActivityIsNotDifficultyScalable
	{
		get
		{
			return true;
		}
	}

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
			return ResourceFlowTargetType.Other;
		}
	}

	public ACRefillBar(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, string nameSuffix) : base(aiAgent, sfxData, bonusEquipments, nameSuffix, ActivityLaborCategory.None)
	{
		base.AddStateEffect("NPC_refillBar", true, true);
	}

	public override string GetActivityGerund()
	{
		return LocalizationManager.GetActivityGerund("ACRefillBar");
	}

	/// <summary>
	/// Keeps a bar only if none of its current or planned reservers is pursuing a GRefillBar goal.
	/// Reservers with another goal or no goal do not exclude it, and an empty input gives an empty
	/// list.
	/// </summary>
	protected List<IAITargetable> GetBarsWithoutPlannedRefillers(List<IAITargetable> targets)
	{
		List<IAITargetable> list = new List<IAITargetable>();
		foreach (IAITargetable item in targets)
		{
			List<AIAgent> currentAndPlannedReservers = item.GetCurrentAndPlannedReservers();
			bool hasPlannedRefiller = false;
			foreach (AIAgent reserver in currentAndPlannedReservers)
			{
				if (reserver.currentGoal != null && reserver.currentGoal is GRefillBar)
				{
					hasPlannedRefiller = true;
					break;
				}
			}
			if (!hasPlannedRefiller)
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// Refilling reserves the bar's access points.
	/// </summary>
	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return true;
	}

	/// <summary>
	/// Meal grades are checked from best to worst. For each grade, the amount is the NPC's free
	/// stock plus the organization's minus what the bar already holds; for example 2 + 5 − 3 gives
	/// 4 GoodMeal. Grades at zero or below are left out, so the list may be empty.
	/// </summary>
	protected static List<ResourceCostTuple> GetMealsForRefill(AIGoal goal, AIAgent AIAgent)
	{
		ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
		ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();
		IInventoryView npcInventory = activeNPC.GetInventory();
		IInventoryView organizationInventory = activeOrganization.GetOrganizationInanimateCollection(true).GetInventory();
		IInventoryView barInventory = activeOrganization.barInventoryCollection.GetInventory();
		List<ResourceName> mealTypes = new List<ResourceName>
		{
			ResourceName.ExcellentMeal,
			ResourceName.GoodMeal,
			ResourceName.NormalMeal,
			ResourceName.SimpleMeal
		};
		List<ResourceCostTuple> meals = new List<ResourceCostTuple>();
		foreach (ResourceName resourceName in mealTypes)
		{
			int amount = npcInventory.GetFreeResourceAmount(resourceName) + organizationInventory.GetFreeResourceAmount(resourceName) - barInventory.GetFreeResourceAmount(resourceName);
			if (amount > 0)
			{
				meals.Add(new ResourceCostTuple(resourceName, amount));
			}
		}
		return meals;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		// Reuses the target the plan step already chose instead of searching again.
		return base.GetValidTargetByPlannedTarget();
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		// Occupation and success are immediate, and no time passes in this default execution.
		this.AIAgent.OccupyTargetable(this.activityExecutionTarget, false);
		this.executedSuccessfuly = true;
		yield break;
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return null;
	}
}
