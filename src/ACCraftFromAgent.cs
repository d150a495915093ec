/*
 * Crafts a resource whose consumption and production both flow through the agent, while the agent
 * works at a structure with one configured StructureName. The constructor builds state
 * preconditions and effects from three inputs: the optional transaction, an optional uncountable
 * resource cost, and whether the crafted resource is uncountable. Planning uses the structures
 * only to check that a suitable one exists, and its edges target the agent itself. Execution
 * switches the chosen structure active, waits for the scaled baseExecutionTime and processes the
 * transaction's production.
 */
using System.Collections;
using System.Collections.Generic;
public class ACCraftFromAgent : AIActivity
{
	private StructureName structureName;

	private ResourceName craftedResource;

	private bool storeTimeInTarget;

	private bool useAllTargets;

	private bool requireNonReserved;

	public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

	/// <summary>
	/// Consumption is drawn from the agent, unlike ACCraft, where consumption targets Other.
	/// </summary>
	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

	public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

	public ACCraftFromAgent(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName craftedResource, ActivityTransaction transaction, float baseExecutionTime, NPCProfessionName professionName, StructureName structureName, int weight, ResourceName uncountableResourceCost = ResourceName.Undefined, bool useAllTargets = false, bool storeTimeInTarget = false, bool chainedProduction = true, bool requireNonReserved = false)
		: base(aiAgent, sfxData, bonusEquipments, craftedResource.ToString())
	{
		this.craftedResource = craftedResource;
		this.useAllTargets = useAllTargets;
		// A null transaction leaves the transaction field unassigned here. With chainedProduction
		// false, the transaction is stored but ProcessTransaction is skipped.
		if (transaction != null)
		{
			this.transaction = transaction;
			if (chainedProduction)
			{
				ProcessTransaction(transaction);
			}
		}
		// An uncountable cost becomes a precondition that it is true and an effect that sets it to
		// false.
		if (uncountableResourceCost != ResourceName.Undefined)
		{
			AddStatePrecondition(uncountableResourceCost, value: true);
			AddUncountableResourceStateEffect(uncountableResourceCost, value: false);
		}
		// An uncountable crafted resource becomes a true state effect. A countable one gets a
		// produce state effect instead.
		if (EconomyManager.instance.GetUncountableResources().Contains(craftedResource))
		{
			AddUncountableResourceStateEffect(craftedResource, value: true);
		}
		else
		{
			AddProduceStateEffect(craftedResource);
		}
		base.weight = weight;
		requiredProfession = professionName;
		this.structureName = structureName;
		requiresProfession = requiredProfession != NPCProfessionName.Undefined;
		// The execution time comes from the caller rather than from a recipe.
		this.baseExecutionTime = baseExecutionTime;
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
		if (transaction == null)
		{
			return new GOAPPlanner.GOAPEdge(this, list[0], null, null, stateEffects, statePreconditions, node, weight);
		}
		// Unlike ACCraft, there is no separate path for an empty consumption list: any transaction
		// goes through an inventory-based search.
		List<ResourceCostTuple> consumption = DeepCopyConsumption();
		if (storeTimeInTarget)
		{
			if (TryGetBestTargetByContextAndInventory(craftedResource, list, ref consumption, node, requireNonReserved) == null)
			{
				return null;
			}
			// The structure found is used only as a check. The edge targets the agent and carries
			// the consumption copy as the search leaves it.
			return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, transaction.production, stateEffects, statePreconditions, node, weight);
		}
		if (TryGetBestTargetByInventory(list, ref consumption, node, requireNonReserved) == null)
		{
			return null;
		}
		return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, transaction.production, stateEffects, statePreconditions, node, weight);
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
		// With storeTimeInTarget, only structures whose InteractiveStructureBehavior can take the
		// crafted resource as a context are kept. requireNonReserved is not consulted in this
		// method.
		if (storeTimeInTarget)
		{
			List<IAITargetable> validTargets = new List<IAITargetable>();
			foreach (IAITargetable item in list)
			{
				if ((item as Structure).GetStructureBehavior() is StructureBehavior.InteractiveStructureBehavior interactiveStructureBehavior && interactiveStructureBehavior.CanProduceContext(craftedResource))
				{
					validTargets.Add(item);
				}
			}
			if (validTargets.Count == 0)
			{
				return null;
			}
			return SortTargetsByDistance(validTargets, AIAgent.posInGrid);
		}
		// Without storeTimeInTarget, every candidate is returned, sorted by distance from the
		// agent.
		return SortTargetsByDistance(list, AIAgent.posInGrid);
	}

	protected override IEnumerator ExecuteActivitySteps()
	{
		StructureBehavior.InteractiveStructureBehavior structureBehavior = (((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.InteractiveStructureBehavior);
		_ = (ActiveNPC)AIAgent.AIAgentType;
		structureBehavior.ToggleActiveState(val: true);
		float time = CalculateTargetTime(baseExecutionTime);
		if (storeTimeInTarget)
		{
			structureBehavior.SetProduceContext(craftedResource);
		}
		yield return ExecuteForTime(time, storeTimeInTarget);
		if (!IsExecutionInterrupted())
		{
			if (transaction != null)
			{
				// Success depends on ProcessProduction over the transaction's own production list.
				// No side production is rolled here.
				executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
			}
			else
			{
				executedSuccessfuly = true;
			}
			if (storeTimeInTarget)
			{
				// As in ACCraft, the context is removed only on success. The structure is switched
				// inactive below in every case.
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
