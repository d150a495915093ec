/*
 * Moves resources from another inventory into the agent. CollectActivity is the shared base: it is
 * not scaled by difficulty, paths through all NPC doors, reserves access points, and caps costs by
 * what the target holds free. ACCollectCollectionContract plans from the organization's collection
 * contracts and chooses inventories that hold some of the agent's remaining production. After a
 * timed wait with storage opened, it processes the resources reserved for the agent as a
 * transaction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class CollectActivity : AIActivity
{
    /// <summary>
	/// Some activities should not be change by game difficulty.
	/// If so, set this to true.
	/// </summary>
	public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    protected CollectActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
    }

    /// <summary>
    /// This rejects every targetable. The subclass finds its targets through contracts and the plan
    /// step instead of this check.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Returns true when this agent is already among the current or planned reservers, or when
    /// there is still room. For example, with a maximum of 2 and one other reserver it returns
    /// true; with two others it returns false.
    /// </summary>
    protected bool CanBeReserved(IAITargetable target)
    {
        var currentReservers = target.GetCurrentAndPlannedReservers();
        if(currentReservers.Contains(this.AIAgent) || currentReservers.Count < target.GetMaxReservers())
        {
            return true;
        }
        return false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    /// <summary>
    /// Each remaining production amount is capped by the target's free amount. For example, 10
    /// wanted with 4 free gives a tuple of 4, and resources with nothing free are dropped. The
    /// method returns null rather than an empty list when nothing is left.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        var productions = this.AIAgent.GetRemainingProduction();
        var targetInv = target.GetInventory();

        var results = new List<ResourceCostTuple>();
        foreach (var pair in productions)
        {
            int amount = targetInv.GetFreeResourceAmount(pair.first);
            if (amount > 0)
            {
                results.Add(new ResourceCostTuple(pair.first, Mathf.Min(amount, pair.second)));
            }
        }
        if(results.Count == 0)
        {
            return null;
        }
        return results;
    }
}

public class ACCollectCollectionContract : CollectActivity
{
    /// <summary>
	/// ACCollectCollectionContract collects resources that are collected from inventories, but aren't bought.
	/// Some activities should not be change by game difficulty.
	/// If so, set this to true.
	/// </summary>
	public override bool ActivityIsNotDifficultyScalable => true;

    public ACCollectCollectionContract(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        weight = 5; // Weights are the costs of the activity. Lower the better. It acts kind of like a priority, but does not work 100% like priority. Consider difficulty and realism of it happening when setting weights.
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        AddStateEffect("NPC_collectCollectionContractedResources", true, true);
    }

    protected List<ResourceCostTuple> GetFreeResourcesForContract(CollectionContract contract)
    {
        // Free amounts are read from the collection obtained with argument true, while
        // TryCalculateContext targets the collection obtained with false.
        var targetInv = contract.collectFromActiveOrganization.GetOrganizationInanimateCollection(true).GetInventory();

        List<ResourceCostTuple> results = new List<ResourceCostTuple>();
        foreach (var collectResource in contract.collectionResources)
        {
            int amount = targetInv.GetFreeResourceAmount(collectResource.Key);
            if (amount > 0)
            {
                // Each contract amount is capped by what is free. For example, a contract for 6
                // with 2 free yields 2, and resources with nothing free are left out.
                results.Add(new ResourceCostTuple(collectResource.Key, Mathf.Min(amount, collectResource.Value)));
            }
        }
        return results;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingResources);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var sourceCollections = ((this.AIAgent.AIAgentType as ActiveNPC)).GetActiveOrganization().collectionContracts;

        // The loop walks a copy of the contract dictionary. The first contract in iteration order
        // with any free resource produces the edge, and its list serves as both the consumption
        // and the production of the edge.
        Dictionary<ActiveOrganization, CollectionContract> allAvailableContracts = new Dictionary<ActiveOrganization, CollectionContract>(sourceCollections);
        foreach (var source in allAvailableContracts)
        {
            List<ResourceCostTuple> resources = GetFreeResourcesForContract(source.Value);
            if(resources.Count > 0)
            {
                return new GOAPPlanner.GOAPEdge(this, source.Key.GetOrganizationInanimateCollection(false), resources, resources, stateEffects, statePreconditions, node, this.weight,
                activeOrganizationTarget: source.Key);
            }
        }
        return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Anything other than a FamilyInventoryCollection as the plan step's consume target yields
        // null.
        var sourceCollection = this.AIAgent.CAPlanStep.consumeTarget as FamilyInventoryCollection; // This should be safe, since TryCalculateContext produces only that product type
        if (sourceCollection == null)
        {
            return null;
        }
        List<IAITargetable> results = new List<IAITargetable>();
        var production = this.AIAgent.GetRemainingProduction();
        foreach (var target in sourceCollection.GetTargets())
        {
            foreach (var pair in production)
            {
                int amount = target.GetInventory().GetFreeResourceAmount(pair.first);
                if (amount > 0)
                {
                    // The break keeps a target from being added once per matching resource when it
                    // holds several of them.
                    results.Add(target);
                    // Since resource is reserved, this means the current target already contains atleast one of the resources in the contract. No need to search further
                    break;
                }
            }
        }
        if (results.Count == 0)
        {
            return null;
        }
        return SortTargetsByDistance(results, this.AIAgent.GetPosInGrid(), 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Storage is opened before the wait and closed after it, even when the wait was
        // interrupted.
        TryOpenStorage();
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false, null, true);
        if (!IsExecutionInterrupted())
        {
            var execution = AIAgent.GetReservedResources();
            // Success is the result of the transaction on whatever is reserved for the agent at
            // this point.
            this.executedSuccessfuly = this.AIAgent.ProcessTransaction(execution);
        }
        TryCloseStorage();
    }
}
