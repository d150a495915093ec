/*
 * Lets an NPC haul leftover stock out of stores owned by its own organization into its own
 * inventory. The planner calls TryCalculateContext, which picks the nearest qualifying store that
 * has free resources and builds an edge whose consumption and production are the same list, capped
 * by the agent's free carrying capacity. TryGetValidTargets later recovers that store from the
 * agent's current or upcoming plan step. ExecuteActivitySteps waits out the transaction time and
 * then processes the agent's reserved resources, and GetExecutionCost reports whatever production
 * the agent still has outstanding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debuffs;
using StructureBehavior;

public class ACEmptyStore : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    /// <summary>
    /// Sets the NPC_emptyStore state effect that the planner can aim for, a weight of 4, no
    /// profession requirement and the shared resource transaction time from game settings.
    /// </summary>
    public ACEmptyStore(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_emptyStore", true);

        weight = 4;

        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.EmptyingStore);
    }
    /// <summary>
    /// Rejects every targetable, so the store is chosen by this class itself in TryCalculateContext
    /// and read back in TryGetValidTargets.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<IAITargetable> targets = new List<IAITargetable>();

        // The direct cast assumes the agent is an ActiveNPC and throws InvalidCastException for
        // any other agent type.
        var organization = ((ActiveNPC)AIAgent.AIAgentType).GetActiveOrganization();
        foreach (StoreBehavior store in MarketManager.instance.allStores)
        {
            // A store qualifies only if the agent's own organization owns it and it still holds
            // inventory from the previous day.
            if (store.GetOwningOrganization() == organization
                && store.HasRemainingInventoryFromYesterday())
            {
                targets.Add(store.GetStructure());
            }
        }

        // With no qualifying store there is no edge, so the planner cannot use this activity from
        // this node.
        if (targets.Count == 0)
        {
            return null;
        }

        // Use 0 as distance weight so we effectivelly gather in order. Doesn't make much sense that we carry
        // something back if we pass a closer store. This should "optimize" things a bit.
        targets = SortTargetsByDistance(targets, AIAgent.GetPosInGrid(), 0);

        // Free capacity is read again for each store, and the first store that yields a non-empty
        // list ends the search, so later stores are never considered.
        foreach (IAITargetable storeTargetable in targets)
        {
            int freeCapacity = AIAgent.GetInventory().GetUnblockedCapacity();
            var storeInventory = storeTargetable.GetInventory();
            var storeResourceContent = storeInventory.GetExistingResourceContent();

            var resourceCostTuples = new List<ResourceCostTuple>();

            // Partial pick: resources are taken greedily in enumeration order. Example: with free
            // capacity 10, a weight-3 resource with 5 free gives min(5, 10/3 = 3) = 3 and leaves
            // 1, then a weight-2 resource with 4 free gives min(4, 0) = 0 and is skipped.
            if (freeCapacity < storeInventory.GetTotalWeight())
            {
                // Take as many resources as fit into the free capacity
                foreach (var resource in storeResourceContent)
                {
                    int resourceWeight = EconomyManager.instance.GetResourceWeight(resource.Key);                    
                    int resourceAmount = resource.Value.GetFreeAmount();
                    // A weight of zero skips the division, so such a resource is taken in full and
                    // uses no capacity.
                    if (resourceWeight != 0)
                    {
                        resourceAmount = Mathf.Min(resourceAmount, freeCapacity / resourceWeight);
                    }
                    if (resourceAmount > 0)
                    {
                        resourceCostTuples.Add(new ResourceCostTuple(resource.Key, resourceAmount));
                        freeCapacity -= resourceAmount * resourceWeight;
                    }
                }
            }
            else
            {
                // Take everything
                foreach (var resource in storeResourceContent)
                {
                    // Only free amounts are taken, so any part already reserved by others stays in
                    // the store.
                    int resourceAmount = resource.Value.GetFreeAmount();
                    if (resourceAmount > 0)
                    {
                        resourceCostTuples.Add(new ResourceCostTuple(resource.Key, resourceAmount));
                    }
                }                
            }

            // A store whose contents are all reserved yields an empty list and the loop moves on
            // to the next store.
            if (resourceCostTuples.Count != 0)
            {
                // The same list serves as consumption and production: the resources leave the
                // store and arrive at the agent unchanged.
                return new GOAPPlanner.GOAPEdge(
                activity: this,
                consumptionTarget: storeTargetable,
                consumption: resourceCostTuples,
                production: resourceCostTuples,
                effects: stateEffects,
                preconditions: statePreconditions,
                parentNode: node,
                weight: weight);
            }
        }
        return null;
    }
    /// <summary>
    /// Checks the current plan step first, then the agent's plan list for the first step run by
    /// this activity, and returns that step's consumeTarget as the only target.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            step = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep dayStep in AIAgent.CAPlan)
            {
                if (dayStep.activity == this)
                {
                    step = dayStep;
                    break;
                }
            }
        }

        if (step != null)
        {
            var consumeTarget = step.consumeTarget;
            // The second check also catches a target whose Equals reports null, such as a
            // destroyed Unity object.
            if (consumeTarget != null && !consumeTarget.Equals(null))
            {
                var targets = new List<IAITargetable>();
                targets.Add((IAITargetable)consumeTarget);
                return targets;
            }
            else
            {
                return null;
            }
        }
        return null;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // The wait time is derived from the base transaction time; resources move only if the wait
        // was not interrupted.
        float executionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTime);


        if (!executionInterrupted)
        {
            var missingResources = AIAgent.GetReservedResources();
            // Success depends entirely on whether the agent's reserved resources can be processed.
            executedSuccessfuly = AIAgent.ProcessTransaction(missingResources);
        }
    }
    /// <summary>
    /// Returns true for every target, so the store's access points are reserved while the agent
    /// works.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // An empty remaining production becomes null rather than an empty list.
        var cost = AIAgent.GetRemainingProduction();
        if (cost.Count == 0)
        {
            return null;
        }
        return cost;
    }
}
