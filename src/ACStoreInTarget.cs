/*
 * Plans storing one resource in a target during GOAP search. The constructor registers that
 * resource as produced and sets weight 3. TryCalculateContext turns the node's demand for the
 * resource into an edge, capped by what the agent's inventory can still hold. Nodes whose goal is
 * building a blueprint or repairing a structure get no edge from it, and the shared storing
 * behaviour, targets and execution come from StoreInTargetActivity.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACStoreInTarget : StoreInTargetActivity
{
    ResourceName resourceName;

    public ACStoreInTarget(AIAgent aiAgent, 
        ActivitySFXData sfxData, 
        List<EquipmentName> bonusEquipments, 
        ResourceName resourceName) : base(aiAgent, sfxData, bonusEquipments, resourceName.ToString())
    {
        this.resourceName = resourceName;

        // Registering the resource lets the planner match this activity to nodes that demand it;
        // the name suffix passed to the base is the resource's enum name.
        resourcesProduced.Add(resourceName);

        weight = 3;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (node.GetGoal() is GBuildBlueprint || node.GetGoal() is GRepairStructure)
        {
            return null;
        }

        if (node.GetResourceFlow().TryGetValue(resourceName, out GOAPPlanner.ResourceFlowItem flowItem))
        {
            int goalCost = Mathf.Max(0, flowItem.GetMaximumDemand());

            if (goalCost > 0)
            {
                if (!node.GetAllResourceFlows().TryGetValue(AIAgent, out var flows))
                {
                    flows = new Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>();
                }

                // Calculate how many resources we can store
                IInventoryView view = AIAgent.GetInventory();
                // This local shadows the weight field only inside this block, so the edge built
                // further down still uses the field's value of 3; it starts from equipment weight
                // and adds reserved loads below.
                int weight = AIAgent.GetInventory().GetEquipmentWeight();

                // Check the actual resource amounts
                foreach (var kvp in view.GetExistingResourceContent())
                {
                    int amount = kvp.Value.GetAmount();
                    int blocked = kvp.Value.GetBlockedAmount();
                    if (amount > 0)
                    {
                        // Check if we have a need to keep for this resource
                        if (flows.TryGetValue(kvp.Key, out var flow) || blocked > 0)
                        {
                            int reserved = flow != null ? flow.goalProduction : 0;
                            // Counts the larger of the units kept for the agent's own production
                            // and the blocked units, e.g. amount 10, goalProduction 4, blocked 6
                            // gives max(min(4,10),6) = 6 units times the resource's weight.
                            weight += Mathf.Max(Mathf.Min(reserved, amount), blocked) * EconomyManager.instance.GetResourceWeight(kvp.Key);
                        }
                    }
                }

                // Check unavailable space for resources we are currently producing
                foreach (var kvp in flows)
                {
                    // Adds room still needed for planned production not yet held: goalProduction 5
                    // with currentValue 2 reserves 3 units, and an overshoot counts as 0.
                    weight += Mathf.Max(kvp.Value.goalProduction - kvp.Value.currentValue, 0) * EconomyManager.instance.GetResourceWeight(kvp.Key);
                }


                // Calculate free space in the inventory
                int freeWeight = view.GetCapacity() - weight;
                
                // Check that we actually have space for the production.
                int resourceWeight = EconomyManager.instance.GetResourceWeight(resourceName);
                if (resourceWeight != 0)
                {
                    // Integer division keeps whole units: capacity 20, used 8 and resource weight
                    // 5 give 12 / 5 = 2, so a demand of 4 becomes 2; a negative free weight makes
                    // goalCost negative and the next check drops the edge, while a resource weight
                    // of 0 leaves the demand uncapped.
                    goalCost = Mathf.Min(freeWeight / resourceWeight, goalCost);
                }
            }
            
            if (goalCost > 0)
            {
                List<ResourceCostTuple> transactions = new List<ResourceCostTuple>()
                {
                    new ResourceCostTuple(resourceName, goalCost)
                };

                // The same list is passed for both transaction arguments, so both hold the same
                // capped amount.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, transactions, transactions, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }
}
