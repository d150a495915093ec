/*
 * Runs a recipe at a structure with one configured StructureName and gives the products to the
 * agent. Three flags shape every phase. useAllTargets switches the candidate list from
 * activityTargets to allTargets. storeTimeInTarget makes the structure hold a produce context for
 * the crafted resource. requireNonReserved drops targets with reservers. Planning picks a target
 * by inventory or by context, depending on whether the recipe consumes anything. Execution
 * switches the structure active, waits, then processes the products plus any side production that
 * was rolled.
 */
using System.Collections;
using System.Collections.Generic;
public class ACCraft : AIActivity
{
	/// <summary>
	/// Only structures with this StructureName pass ValidateTargetable.
	/// </summary>
	private StructureName structureName;

	private ResourceName craftedResource;

	private bool storeTimeInTarget;

	private bool useAllTargets;

	private bool requireNonReserved;

	public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

	public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

	public ACCraft(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, NPCProfessionName professionName, StructureName structureName, int weight, bool useAllTargets = false, bool storeTimeInTarget = false, bool requireNonReserved = false, string extraSuffix = "")
		: base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString() + extraSuffix)
	{
		craftedResource = recipe.production[0].first.resourceName;
		this.useAllTargets = useAllTargets;
		ProcessRecipe(recipe);
		base.weight = weight;
		requiredProfession = professionName;
		this.structureName = structureName;
		// A profession is required only when one other than Undefined is given.
		requiresProfession = requiredProfession != NPCProfessionName.Undefined;
		this.storeTimeInTarget = storeTimeInTarget;
		this.requireNonReserved = requireNonReserved;
	}

	public override string GetActivityGerund()
	{
		return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(craftedResource);
	}

	protected override bool ValidateTargetable(IAITargetable targetable)
	{
		Structure structure = targetable as Structure;
		if (structure != null && structure.GetStructureAsset().structureName == structureName)
		{
			return true;
		}
		return false;
	}

	protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
	{
		List<IAITargetable> list = activityTargets;
		if (useAllTargets)
		{
			list = allTargets;
		}
		if (list.Count == 0)
		{
			return null;
		}
		// Without a transaction, the edge simply uses the first candidate, with no consumption or
		// production.
		if (transaction == null)
		{
			return new GOAPPlanner.GOAPEdge(this, list[0], null, null, stateEffects, statePreconditions, node, weight);
		}
		// A recipe that consumes nothing needs no inventory check, so the target is chosen by
		// context support or by TryGetBestTarget alone.
		if (transaction.consumption == null || transaction.consumption.Count == 0)
		{
			if (storeTimeInTarget)
			{
				IAITargetable targetByContext = TryGetBestTargetByContext(craftedResource, list, node, requireNonReserved);
				if (targetByContext == null)
				{
					return null;
				}
				return new GOAPPlanner.GOAPEdge(this, targetByContext, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
			}
			IAITargetable bestTarget = TryGetBestTarget(list, node, requireNonReserved);
			if (bestTarget == null)
			{
				return null;
			}
			return new GOAPPlanner.GOAPEdge(this, bestTarget, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
		}
		// Consumption is copied and passed by ref. The edge carries the copy as the target search
		// leaves it.
		List<ResourceCostTuple> consumption = DeepCopyConsumption();
		if (storeTimeInTarget)
		{
			IAITargetable targetByContextAndInventory = TryGetBestTargetByContextAndInventory(craftedResource, list, ref consumption, node, requireNonReserved);
			if (targetByContextAndInventory == null)
			{
				return null;
			}
			return new GOAPPlanner.GOAPEdge(this, targetByContextAndInventory, consumption, transaction.production, stateEffects, statePreconditions, node, weight);
		}
		IAITargetable targetByInventory = TryGetBestTargetByInventory(list, ref consumption, node, requireNonReserved);
		if (targetByInventory == null)
		{
			return null;
		}
		return new GOAPPlanner.GOAPEdge(this, targetByInventory, consumption, transaction.production, stateEffects, statePreconditions, node, weight);
	}

	public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
	{
		if (transaction == null)
		{
			return null;
		}
		return transaction.consumption;
	}

	protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
	{
		List<IAITargetable> list = activityTargets;
		if (useAllTargets)
		{
			list = allTargets;
		}
		if (list.Count == 0)
		{
			return null;
		}
		List<IAITargetable> validTargets = new List<IAITargetable>();
		if (storeTimeInTarget)
		{
			// With storeTimeInTarget, structures whose behavior cannot take the crafted resource
			// as a context are dropped. The cast assumes every target has an
			// InteractiveStructureBehavior.
			foreach (IAITargetable item in list)
			{
				if (!((item as Structure).GetStructureBehavior() as StructureBehavior.InteractiveStructureBehavior).CanProduceContext(craftedResource))
				{
					continue;
				}
				// With requireNonReserved, a target is kept only when
				// IsOrHasPlannedReservers(AIAgent) is false. Otherwise every target is kept.
				if (requireNonReserved)
				{
					if (!item.IsOrHasPlannedReservers(AIAgent))
					{
						validTargets.Add(item);
					}
				}
				else
				{
					validTargets.Add(item);
				}
			}
		}
		else
		{
			foreach (IAITargetable target in list)
			{
				if (requireNonReserved)
				{
					if (!target.IsOrHasPlannedReservers(AIAgent))
					{
						validTargets.Add(target);
					}
				}
				else
				{
					validTargets.Add(target);
				}
			}
		}
		if (validTargets.Count == 0)
		{
			return null;
		}
		return SortTargetsByDistance(validTargets, AIAgent.posInGrid);
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		StructureBehavior.InteractiveStructureBehavior structureBehavior = (((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.InteractiveStructureBehavior);
		// The structure stays active for the whole wait and is switched off at the end, after both
		// success and interruption.
		structureBehavior.ToggleActiveState(val: true);
		float time = CalculateTargetTime(baseExecutionTime);
		if (storeTimeInTarget)
		{
			// The context is set before the wait, and storeTimeInTarget is also passed as
			// ExecuteForTime's second argument.
			structureBehavior.SetProduceContext(craftedResource);
		}
		yield return ExecuteForTime(time, storeTimeInTarget);
		if (!IsExecutionInterrupted())
		{
			List<ResourceCostTuple> products = DeepCopyProduction();
			// Side products are added only when the list is non-empty and the roll against
			// sideProductionProbability succeeds. Each one is copied into a new tuple and appended
			// to the product copy.
			if (sideProduction != null && sideProduction.Count != 0 && MathUtils.RollChance(sideProductionProbability))
			{
				foreach (ResourceCostTuple item in sideProduction)
				{
					products.Add(new ResourceCostTuple(item.first, item.second));
				}
			}
			if (transaction != null)
			{
				executedSuccessfuly = AIAgent.ProcessProduction(products, activityExecutionTarget);
			}
			else
			{
				executedSuccessfuly = true;
			}
			// The context is removed only on success. After an interruption it stays on the
			// structure.
			if (storeTimeInTarget)
			{
				structureBehavior.RemoveProduceContext();
			}
		}
		else
		{
			executedSuccessfuly = false;
		}
		structureBehavior.ToggleActiveState(val: false);
	}

	public override bool IsReservingAccessPoints(IAITargetable target)
	{
		return true;
	}
}
