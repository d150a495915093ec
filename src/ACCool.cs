/*
 * Runs a cooling step at a cooling casket for NPCs with the Blacksmithing profession. Planning
 * checks whether any target casket has a fill level above zero. If none does, the edge adds an
 * "NPC_fillCasketWithWater" precondition, so the plan must include a filling step first. Execution
 * waits the scaled base time, processes the recipe's production and lowers the casket's level; if
 * interrupted, it discards the elapsed time instead.
 */
using System.Collections;
using System.Collections.Generic;
public class ACCool : AIActivity
{
	/// <summary>
	/// First production resource of the recipe, used only to build the display gerund.
	/// </summary>
	private ResourceName cooledResource;

	public ACCool(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, int weight, ActivityTransaction transaction = null)
		: base(aiAgent, sfxData, bonusEquipments, recipe.cost[0].first.resourceName.ToString())
	{
		cooledResource = recipe.production[0].first.resourceName;
		ProcessRecipe(recipe);
		base.weight = weight;
		requiredProfession = NPCProfessionName.Blacksmithing;
		requiresProfession = true;
	}

	public override string GetActivityGerund()
	{
		return LocalizationManager.GetDisplayName(GenericActivityGerund.Cooling) + " " + LocalizationManager.GetDisplayName(cooledResource);
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		Structure structure = targetable as Structure;
		if (structure != null && structure.GetStructureAsset().structureName == StructureName.CoolingCasket)
		{
			return true;
		}
		return false;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		if (activityTargets.Count == 0)
		{
			return null;
		}
		bool isFilled = false;
		for (int i = 0; i < activityTargets.Count; i++)
		{
			// A single casket with a fill level above 0 is enough to skip the fill precondition.
			if ((activityTargets[i] as Structure).GetStructureBehavior() is StructureBehavior.CoolingCasketBehavior coolingCasketBehavior && coolingCasketBehavior.GetFillLevel() > 0)
			{
				isFilled = true;
				break;
			}
		}
		if (!isFilled)
		{
			List<Tuple<string, bool>> preconditions = new List<Tuple<string, bool>>
			{
				new Tuple<string, bool>("NPC_fillCasketWithWater", true)
			};
			// The fill precondition goes ahead of the activity's own preconditions in a new list,
			// which leaves statePreconditions unchanged.
			preconditions.AddRange(statePreconditions);
			// Both returned edges use the agent as their target rather than a casket.
			return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, preconditions, node, weight);
		}
		return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return null;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		if (activityTargets.Count == 0)
		{
			return null;
		}
		List<IAITargetable> list = new List<IAITargetable>();
		for (int i = 0; i < activityTargets.Count; i++)
		{
			// The direct cast assumes every target's behavior is a CoolingCasketBehavior. Empty
			// caskets, with a fill level of 0, are left out.
			int fillLevel = ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.CoolingCasketBehavior).GetFillLevel();
			if (fillLevel > 0)
			{
				list.Add(activityTargets[i]);
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		return SortTargetsByDistance(list, AIAgent.posInGrid);
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		StructureBehavior.CoolingCasketBehavior structureBehavior = ((activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.CoolingCasketBehavior);
		_ = (ActiveNPC)AIAgent.AIAgentType;
		float time = CalculateTargetTime(baseExecutionTime);
		yield return ExecuteForTime(time);
		if (!IsExecutionInterrupted())
		{
			executedSuccessfuly = true;
			if (transaction != null)
			{
				// When a transaction exists, success depends on ProcessProduction. RemoveLevel
				// below runs in either case, as long as execution was not interrupted.
				executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
			}
			structureBehavior.RemoveLevel();
		}
		else
		{
			// Discards the time accumulated before the interruption.
			ResetTimePassed();
		}
	}

	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return true;
	}
}
