/*
 * Plans collection of resources from the agent organization's available contracts, for any
 * resource type. For the resources a planner node still demands, it sums what every contract can
 * still supply after subtracting amounts the plan already takes from that contract's target. It
 * gives up unless the combined supply covers every demand. It then builds a single edge against
 * the contract that supplies the most in total. The edge takes that contract's whole remaining
 * supply of each demanded resource, not just the demanded amount.
 */
using System;
using System.Collections.Generic;

public class ACCollectContractedResourcesExistingAdHoc : ACCollectContractedResourcesWithoutPurchase
{
    public ACCollectContractedResourcesExistingAdHoc(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        // Registers every ResourceName as producible, so the planner may consider this activity
        // for any resource.
        foreach (ResourceName resource in Enum.GetValues(typeof(ResourceName)))
        {
            resourcesProduced.Add(resource);
        }
        weight = 1000;
        requiresProfession = false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (ACTakeFromTarget.ShouldFailByBuildingBlueprintGoal(node))
        {
            return null;
        }

        var activeOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        var targetProduction = node.GetResourceFlow();
        var allResourceFlows = node.GetAllResourceFlows();
        var remainingResourcesMap = new Dictionary<ResourceName, int>();

        var remainingResources = new List<ResourceCostTuple>();

        // Only resources with positive maximum demand are collected; each gets a zero entry in the
        // map so the += below cannot hit a missing key.
        foreach (var resource in targetProduction)
        {
            var maximumDemand = resource.Value.GetMaximumDemand();
            if (maximumDemand > 0)
            {
                remainingResources.Add(new ResourceCostTuple(resource.Key, maximumDemand));
                if (!remainingResourcesMap.ContainsKey(resource.Key))
                {
                    remainingResourcesMap.Add(resource.Key, 0);
                }
            }
        }

        var availableContracts = activeOrganization.availableContracts;
        GroundResourceContract bestContract = null;
        var bestContractSuplied = 0;
        foreach (var contract in availableContracts)
        {
            var maximumSupplies = contract.Value.ticket.reservedResources;
            var target = contract.Key;
            int contractSupplied = 0;
            // A contract's supply of a resource is its reserved amount minus what the plan already
            // produces from the same target. Targets absent from the plan's flows supply their
            // full reserved amount.
            if (allResourceFlows.TryGetValue(target, out var resourceFlow))
            {
                foreach (var resource in remainingResources)
                {
                    if (maximumSupplies.TryGetValue(resource.first, out var max))
                    {
                        var planned = 0;
                        if (resourceFlow.TryGetValue(resource.first, out var resourceFlowItem))
                        {
                            planned = resourceFlowItem.goalProduction;
                        }
                        var supply = max - planned;
                        remainingResourcesMap[resource.first] += supply;
                        contractSupplied += supply;
                    }
                }
            }
            else //Fallback for targets with no goals
            {
                foreach (var resource in remainingResources)
                {
                    if (maximumSupplies.TryGetValue(resource.first, out var max))
                    {
                        var supply = max;
                        remainingResourcesMap[resource.first] += supply;
                        contractSupplied += supply;
                    }
                }
            }
            // Strict comparison: on equal totals the contract enumerated first is kept, and a
            // contract whose total is zero or less is never chosen.
            if (contractSupplied > bestContractSuplied)
            {
                bestContract = contract.Value;
                bestContractSuplied = contractSupplied;
            }
        }

        // Demands are checked against the sum over all contracts, although the edge built below
        // draws on one contract only. Example: wood demand 10; contract A reserves 8 with 3
        // already planned, so it supplies 5. Contract B, with no flow, reserves 6 and supplies 6.
        // The sum 11 covers 10, so planning goes ahead, B is chosen, and the edge takes 6 wood
        // from B.
        foreach (var pair in remainingResources)
        {
            if (remainingResourcesMap[pair.first] < pair.second)
            {
                return null;
            }
        }

        // Reached, for instance, when no resource had positive demand: the coverage check then
        // passes trivially, but no contract supplied more than zero.
        if (bestContract == null)
        {
            Logger.LogAllError($"Contract is null, don't think this should be able to happen");
            return null;
        }

        var planResources = new List<ResourceCostTuple>();
        var supplies = bestContract.ticket.reservedResources;
        var planTarget = bestContract.target;

        if (allResourceFlows.TryGetValue(planTarget, out var flow))
        {
            foreach (var resource in remainingResources)
            {
                if (supplies.TryGetValue(resource.first, out var max))
                {
                    var planned = 0;
                    if (flow.TryGetValue(resource.first, out var resourceFlowItem))
                    {
                        planned = resourceFlowItem.goalProduction;
                    }
                    var supply = max - planned;
                    planResources.Add(new ResourceCostTuple(resource.first, supply));
                }
            }
        }
        else
        {
            foreach (var resource in remainingResources)
            {
                if (supplies.TryGetValue(resource.first, out var max))
                {
                    planResources.Add(new ResourceCostTuple(resource.first, max));
                }
            }
        }

        // Building-blueprint and repair-structure goals give the edge weight 1 instead of the
        // activity's weight of 1000.
        var finalWeight = (node.GetGoal() is GBuildBlueprint || node.GetGoal() is GRepairStructure) ? 1 : weight;

        return new GOAPPlanner.GOAPEdge(this, planTarget, planResources, planResources, stateEffects, statePreconditions, node, finalWeight);
    }
}
