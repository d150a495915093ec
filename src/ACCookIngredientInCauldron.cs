/*
 * Lets an NPC cook the meal ingredients already stored in a cauldron. Planning
 * (TryCalculateContext) and target listing (TryGetValidTargets) keep only cauldrons whose behavior
 * reports meal ingredients. Execution then waits for a time scaled by the stored amount, finishes
 * the meal for the NPC and clears the cauldron. The structureBehavior field is set at the start of
 * ExecuteActivitySteps and is shared with the two checkpoint callbacks, FillCauldron and
 * CookCauldron, so they act on that same cauldron.
 */
using System.Collections;
using System.Collections.Generic;
public class ACCookIngredientInCauldron : AIActivity
{
	private StructureBehavior.CauldronBehavior structureBehavior;
	/// <summary>
	/// Resource that FillCauldron hands to the cauldron's Fill call. The constructor fixes it to
	/// WaterCasket.
	/// </summary>
	private ResourceName content;

	public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

	public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

	public ACCookIngredientInCauldron(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, int weight)
		: base(aiAgent, sfxData, bonusEquipments, "")
	{
		ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CookIngredients"]);
		base.weight = weight;
		requiresProfession = false;
		content = ResourceName.WaterCasket;
		// The checkpoints pair 0.2 with FillCauldron and 0.4 with CookCauldron, which keeps
		// filling ahead of cooking. Both callbacks dereference structureBehavior, which
		// ExecuteActivitySteps assigns before it starts waiting.
		checkpoints = new List<Tuple<float, CheckpointAction>>
		{
			new Tuple<float, CheckpointAction>(0.2f, FillCauldron),
			new Tuple<float, CheckpointAction>(0.4f, CookCauldron)
		};
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		Structure structure = targetable as Structure;
		if (structure == null)
		{
			return false;
		}
		if (!(structure.GetStructureBehavior() is StructureBehavior.CauldronBehavior))
		{
			return false;
		}
		return true;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		List<IAITargetable> list = allTargets;
		if (list.Count == 0)
		{
			return null;
		}
		List<IAITargetable> cauldronsWithIngredients = new List<IAITargetable>();
		for (int i = 0; i < list.Count; i++)
		{
			// A cauldron qualifies only if it holds meal ingredients and
			// IsOrHasPlannedReservers(AIAgent) is false for it.
			if ((list[i] as Structure).GetStructureBehavior() is StructureBehavior.CauldronBehavior cauldronBehavior && cauldronBehavior.HasMealIngredients() && !list[i].IsOrHasPlannedReservers(AIAgent))
			{
				cauldronsWithIngredients.Add(list[i]);
			}
		}
		if (cauldronsWithIngredients.Count == 0)
		{
			return null;
		}
		// The copy is passed by ref. The edge carries whatever consumption
		// TryGetBestTargetByInventory leaves in it, not the transaction's own list.
		List<ResourceCostTuple> consumption = DeepCopyConsumption();
		IAITargetable bestTarget = TryGetBestTargetByInventory(cauldronsWithIngredients, ref consumption, node);
		if (bestTarget == null) return null;
		return new GOAPPlanner.GOAPEdge(this, bestTarget, consumption, transaction.production, stateEffects, statePreconditions, node, weight);
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		List<IAITargetable> list = allTargets;
		if (list.Count == 0)
		{
			return null;
		}
		List<IAITargetable> cauldronsWithIngredients = new List<IAITargetable>();
		for (int i = 0; i < list.Count; i++)
		{
			// Unlike TryCalculateContext, reservation is not checked here. The result is ordered
			// by distance from the agent.
			if ((list[i] as Structure).GetStructureBehavior() is StructureBehavior.CauldronBehavior cauldronBehavior && cauldronBehavior.HasMealIngredients())
			{
				cauldronsWithIngredients.Add(list[i]);
			}
		}
		if (cauldronsWithIngredients.Count == 0)
		{
			return null;
		}
		return SortTargetsByDistance(cauldronsWithIngredients, AIAgent.posInGrid);
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		structureBehavior = ((activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.CauldronBehavior);
		if (structureBehavior.HasMealIngredients())
		{
			ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
			// Duration grows with the stored amount: a base time of 10 with 3 stored ingredient
			// units gives CalculateTargetTime(30).
			float time = CalculateTargetTime(baseExecutionTime * structureBehavior.GetStoredIngredientMealResourceAmount());
			yield return ExecuteForTime(time, true);
			if (!executionInterrupted)
			{
				structureBehavior.FinishCookingMealIngredients(npc);
				executedSuccessfuly = true;
			}
			// Runs whether or not execution was interrupted, so Clear is called even after an
			// interruption.
			structureBehavior.Clear();
		}
		else
		{
			executedSuccessfuly = false;
		}
	}

	public void FillCauldron()
	{
		structureBehavior.Fill(content);
	}

	public void CookCauldron()
	{
		structureBehavior.Cook();
	}

	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return true;
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		return transaction.consumption;
	}
}
