using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Takes goods out of storage structures or rubbish piles for the agent. Stock held by other
/// reservers and amounts kept back for tax are left alone.
/// </summary>
public class ACTakeFromTarget : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// The agent is the one that gains the resources; the storage or pile it takes from is what
    /// loses them.
    /// </summary>
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent; // Because Agents can create Resources at the target
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other; // Because we consume IInventory holder

    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    public struct TakeFromTarget
    {
        public IAITargetable target;
        public int isTrashPile;
        public int weight;
    }

    public ACTakeFromTarget(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // Every resource type is listed as producible, so this activity can stand in for a demand
        // of any kind.
        foreach (var resName in (ResourceName[])Enum.GetValues(typeof(ResourceName)))
            resourcesProduced.Add(resName);
        weight = 1;
        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingThings);
    }

    /// <summary>
    /// When one take step is penalised, the later steps that draw any of the same resources from
    /// the same target are penalised too, because they counted on the same stock.
    /// </summary>
    protected override void OnPenalize(ActivityPlanStep activityPlanStep)
    {
        // Invalidate all steps that want to pick from same target for same resource from this activity after given plan step

        // Get activity plan index
        int activityPlanIndex = 0;
        // If the penalised step is the current one, the scan starts at index 0 and covers the
        // whole plan. Otherwise it starts just after that step's last position in the plan.
        if (activityPlanStep != this.AIAgent.CAPlanStep)
        {
            for (int i = 0; i < this.AIAgent.CAPlan.Count; i++)
            {
                if (this.AIAgent.CAPlan[i] == activityPlanStep)
                    activityPlanIndex = i + 1; // Start from the next step after this one
            }
        }

        var takeTargetID = activityPlanStep.produceTargetID;
        // Copied so the loop does not read the step's own dictionary while later steps are
        // penalised.
        var takenResource = new Dictionary<ResourceName, int>(activityPlanStep.production);
        for (int i = activityPlanIndex; i < this.AIAgent.CAPlan.Count; i++)
        {
            var laterPlanStep = this.AIAgent.CAPlan[i];
            if (laterPlanStep.consumeTargetID.Equals(takeTargetID))
            {
                bool containsResource = false;
                foreach (var resPair in takenResource)
                {
                    // One shared resource is enough to penalise the later step, even if it also
                    // takes others.
                    if (laterPlanStep.consumption.ContainsKey(resPair.Key))
                    {
                        containsResource = true;
                        break;
                    }
                }
                if (containsResource)
                    laterPlanStep.activity.Penalise(laterPlanStep);
            }
        }
    }

    /// <summary>
    /// Only storage-type structures and rubbish piles can be taken from. Caravan storage counts
    /// only when the agent's base organization is a caravan family.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structureTarget)
        {
            // Go to storage to combine resources from multiple targets into one
            var behavior = structureTarget.GetStructureBehavior();
            if (behavior is StructureBehavior.GroundStorageBehavior ||
                behavior is StructureBehavior.StandardStorageBehavior ||
                behavior is BarStorageStructureBehavior ||
                (structureTarget.GetStructureBehavior() is StructureBehavior.CaravanStorageBehavior && ((ActiveNPC)this.AIAgent.AIAgentType).GetBaseOrganization().IsCaravanFamily()))
                return true;
        }
        else if (targetable is Trashpile)
        {
            // Move the resource to make it easier for others to pick up
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds up the free stock of one resource over the inventories this agent may use. That means
    /// ones it already reserves or plans to reserve, or ones below their reserver limit. Stock
    /// behind full reservation is left out.
    /// </summary>
    private int GetFreeResourceAmountWithNonReservedTarget(FamilyInventoryCollection collection, ResourceName resourceName)
    {
        var inventories = collection.GetTargets();
        int freeResourceAmount = 0;
        foreach (var inventory in inventories)
        {
            var currentAndPlanned = inventory.GetCurrentAndPlannedReservers();
            if (currentAndPlanned.Contains(this.AIAgent) || currentAndPlanned.Count < inventory.GetMaxReservers())
            {
                // Only if we are free to use it
                freeResourceAmount += inventory.GetInventory().GetFreeResourceAmount(resourceName);
            }
        }
        return freeResourceAmount;
    }

    /// <summary>
    /// For blueprint-building and repair goals, collecting is refused while any state requirement
    /// of the node is unmet.
    /// </summary>
    public static bool ShouldFailByBuildingBlueprintGoal(GOAPPlanner.GOAPNode node)
    {
        // Extra rule for Building Blueprint goal: don't collect resources if construction items or requirements are pending
        if (node.GetGoal() is GBuildBlueprint || node.GetGoal() is GRepairStructure)
        {
            foreach (var require in node.GetStateDefinition())
            {
                if (!require.Value.IsSatisfied())
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Works out how much of each demanded resource can be taken. It caps each amount at the node's
    /// maximum demand and subtracts what other plan steps already expect to gather. Resources that
    /// end at zero or less are dropped.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (ShouldFailByBuildingBlueprintGoal(node))
            return null;

        var collection = ((ActiveNPC) this.AIAgent.AIAgentType).GetActiveOrganization().GetOrganizationInanimateCollection(true);

        // Only take resources that are needed
        var resourceFlow = node.GetResourceFlow();
        var cost = new List<ResourceCostTuple>();
        
        // Include resources consumed by AllowAboveTaxBounds activities in the plan, but make sure this agent keeps our taxed amount for its own activity needs
        if (AIActivity.AllowedToUseAllTaxedResources(node.GetGoal(), this.AIAgent, out var alwaysKeepAvailableResources))
        {
            if (node.GetAllResourceFlows().TryGetValue(collection, out var globalResourceFlow))
            {
                // Only consider resources that no other agent is going to gather anywhere
                foreach (var demand in resourceFlow)
                {
                    if (demand.Value.GetMaximumDemand() > 0)
                    {
                        int totalGoalProduction = 0;
                        if (globalResourceFlow.TryGetValue(demand.Key, out var totalResourceFlow))
                        {
                            totalGoalProduction = totalResourceFlow.goalProduction;
                        }
                        
                        // Example: 10 free, 4 already planned as goal production by others, demand
                        // 8. That gives min(10 - 4, 8) = 6 to take.
                        var possibleTake = Mathf.Min(GetFreeResourceAmountWithNonReservedTarget(collection, demand.Key) - totalGoalProduction, demand.Value.GetMaximumDemand());
                        if (possibleTake > 0)
                            cost.Add(new ResourceCostTuple(demand.Key, possibleTake));
                    }
                }
            }
            else
            {
                // Only consider resources that no other agent is going to gather anywhere
                foreach (var demand in resourceFlow)
                {
                    if (demand.Value.GetMaximumDemand() > 0)
                    {
                        var possibleTake = Mathf.Min(GetFreeResourceAmountWithNonReservedTarget(collection, demand.Key), demand.Value.GetMaximumDemand());
                        if (possibleTake > 0)
                            cost.Add(new ResourceCostTuple(demand.Key, possibleTake));
                    }
                }
            }
        }
        // Non-priority tasks are ok to bring more than needed (they will probably use it for upkeep or jobs) as long as no one needs it more urgently, but make sure they keep our taxed amount if AI has goal of getting tax funds
        else
        {
            if (node.GetAllResourceFlows().TryGetValue(collection, out var globalResourceFlow))
            {
                // Only consider resources that no other higher priority goal is going to consume
                foreach (var demand in resourceFlow)
                {
                    if (demand.Value.GetMaximumDemand() > 0)
                    {
                        int totalGoalProduction = 0;
                        if (globalResourceFlow.TryGetValue(demand.Key, out var totalResourceFlow))
                        {
                            totalGoalProduction = totalResourceFlow.goalProduction;
                        }
                        
                        alwaysKeepAvailableResources.TryGetValue(demand.Key, out var keepAvailable);
                        // Also keeps back the taxed reserve. Example: 10 free, 4 planned, keep 3,
                        // demand 8. That gives min(3, 8) = 3.
                        var possibleTake = Mathf.Min(GetFreeResourceAmountWithNonReservedTarget(collection, demand.Key) - totalGoalProduction - keepAvailable, demand.Value.GetMaximumDemand());
                        if (possibleTake > 0)
                            cost.Add(new ResourceCostTuple(demand.Key, possibleTake));
                    }
                }
            }
            else
            {
                // Only consider resources that no other higher priority goal is going to consume
                foreach (var demand in resourceFlow)
                {
                    if (demand.Value.GetMaximumDemand() > 0)
                    {
                        alwaysKeepAvailableResources.TryGetValue(demand.Key, out var keepAvailable);
                        var possibleTake = Mathf.Min(GetFreeResourceAmountWithNonReservedTarget(collection, demand.Key) - keepAvailable, demand.Value.GetMaximumDemand());
                        if (possibleTake > 0)
                            cost.Add(new ResourceCostTuple(demand.Key, possibleTake));
                    }
                }
            }
        }
        if (cost.Count != 0)
        {
            var result = new GOAPPlanner.GOAPEdge(this, collection, cost, cost,
            stateEffects, statePreconditions, node, node.GetGoal() is GBuildBlueprint || node.GetGoal() is GRepairStructure ? 999 : this.weight);
            return result;
        }

        return null;
    }

    /// <summary>
    /// Used to find targets with resources
    /// </summary>
    /// <param name="target"></param>
    /// <param name="leftToTake"></param>
    /// <param name="amountWeight"></param>
    /// <returns></returns>
    private static bool GetPossibleTakeAmount(IAITargetable target, List<ResourceCostTuple> leftToTake, out int amountWeight)
    {
        bool result = false;
        amountWeight = 0;
        var inventoryView = target.GetInventory();
        foreach (var resourceCost in leftToTake)
        {
            // Never counts more than is still wanted, so a large stock of one item does not
            // inflate the weight.
            var possibleTake = Mathf.Min(inventoryView.GetFreeResourceAmount(resourceCost.first), resourceCost.second);
            amountWeight += possibleTake * EconomyManager.instance.GetResourceWeight(resourceCost.first);
            result |= possibleTake > 0;
        }
        return result;
    }

    /// <summary>
    /// Rubbish piles always qualify. Structures qualify only inside a zone that does not prioritise
    /// this resource, so prioritised storage is never drained back out.
    /// </summary>
    private bool IsValidTargetForRelocatePrioritizedResources(IAITargetable target, ResourceName resourceName)
    {
        if (target is Trashpile)
        {
            return true;
        }

        if (target is Structure structure)
        {
            var zone = structure.GetOwningZone();
            // Passive zones count as valid targets
            if (zone != null && zone.storagePrioritizedResources[resourceName] == false)
            {
                return true;
            }
        }
        return false;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Returns targets that hold any still-wanted resource, ranked by weighted amount and then
        // by distance. Returns null when none fit or the organization cannot spare the amounts.
        var leftToTake = this.AIAgent.GetRemainingProduction();
        var targetList = new List<TakeFromTarget>();
        var agentPos = this.AIAgent.GetPosInGrid();

        // Don't take from non-family collections if the NPC families without assets cannot afford that much resources
        {
            if (!AIActivity.AllowedToUseAllTaxedResources(this.AIAgent.currentGoal, this.AIAgent, out var alwaysKeepAvailableResources))
            {
                var organization = ((ActiveNPC)this.AIAgent.AIAgentType).GetActiveOrganization().GetOrganizationInanimateCollection(true);
                var organizationInventory = organization.GetInventory();

                // Check if we can afford the amount we want to take
                foreach (var resourceCost in leftToTake)
                {   
                    alwaysKeepAvailableResources.TryGetValue(resourceCost.first, out var keepAvailable);
                    var possibleTake = organizationInventory.GetFreeResourceAmount(resourceCost.first);
                    // Fails on the first resource whose free organization stock minus the
                    // kept-back amount cannot cover the full remaining amount. Example: free 5,
                    // keep 2, want 4 gives -1, so no targets.
                    if (possibleTake - keepAvailable - resourceCost.second < 0)
                    {
                        // We cannot afford to move resources this time
                        return null;
                    }
                }
            }
        }

        if (this.AIAgent.currentGoal is GRefillBar || this.AIAgent.currentGoal is GCarryMeals)
        {
            foreach (var target in allTargets)
            {
                if (target is Structure structure)
                {
                    // Don't take meals out of bar storages.
                    if (structure.GetStructureBehavior() is BarStorageStructureBehavior)
                    {
                        bool takesMeals = false;
                    
                        foreach (var resourceCost in leftToTake)
                        {
                            if (resourceCost.first == ResourceName.SimpleMeal
                                || resourceCost.first == ResourceName.NormalMeal
                                || resourceCost.first == ResourceName.GoodMeal
                                || resourceCost.first == ResourceName.ExcellentMeal)
                            {
                                takesMeals = true;
                            
                                break;
                            }
                        }
                    
                        if (takesMeals)
                        {
                            continue;	
                        }
                    }
                }

                if (GetPossibleTakeAmount(target, leftToTake, out var compensatedWeight))
                {
                    targetList.Add(new TakeFromTarget
                        {target = target, weight = compensatedWeight, isTrashPile = target is Trashpile ? 1 : 0});
                }
            }
        }
        else if (this.AIAgent.currentGoal is GRelocatePrioritizedResources)
        {
            // Return null (meaning no valid targets) if CAP was empty (AI decided to do another activity) or has more than one resource to pick up
            if (this.AIAgent.CAPlan.Count == 0 || leftToTake.Count > 1)
            {
                return null;
            }

            // This wants to find valid targets only if it wants to take something out of a storage containing non-zero amount of prioritized resources
            var resourceName = leftToTake[0].first;
            foreach (var target in allTargets)
            {
                if (IsValidTargetForRelocatePrioritizedResources(target, resourceName))
                {
                    if (GetPossibleTakeAmount(target, leftToTake, out var compensatedWeight))
                    {
                        targetList.Add(new TakeFromTarget { target = target, weight = compensatedWeight, isTrashPile = target is Trashpile ? 1 : 0 });
                    }
                }
            }
        }
        else
        {
            foreach (var target in allTargets)
            {
                if (GetPossibleTakeAmount(target, leftToTake, out var compensatedWeight))
                {
                    targetList.Add(new TakeFromTarget
                        { target = target, weight = compensatedWeight, isTrashPile = target is Trashpile ? 1 : 0 });
                }
            }
        }
        // Then all this work to order the targets by the most amount of resources first, then by closest to worst
        targetList.Sort((targetA, targetB) =>
        {
            // This trash-pile value is overwritten on the next line, so rubbish piles get no sort
            // priority.
            int sortByOrder = targetB.isTrashPile - targetA.isTrashPile;
            // Sort by weight of the amounts
            sortByOrder = targetB.weight - targetA.weight;

            if (sortByOrder != 0)
                return sortByOrder;

            // Equal weights are settled by squared grid distance, nearest first.
            return (targetA.target.GetPosInGrid() - agentPos).sqrMagnitude -
                   (targetB.target.GetPosInGrid() - agentPos).sqrMagnitude;
        });

        // Convert to base list
        var actualTargetList = new List<IAITargetable>();
        foreach (var target in targetList)
            actualTargetList.Add(target.target);

        if (actualTargetList.Count == 0)
            return null;

        return actualTargetList;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Nothing reserved means nothing to transfer; it fails at once without opening any
        // storage.
        if (this.AIAgent.GetReservedResources().Count == 0)
        {
            this.executedSuccessfuly = false;
            yield break;
        }

        // Handle Open/Close state one time for all activity durations
        var targetStructure = activityExecutionTarget as Structure;
        StructureBehavior.StandardStorageBehavior openCloseInterface = null;
        if (targetStructure != null)
        {
            openCloseInterface = targetStructure.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            // Open storage
            if (openCloseInterface != null && openCloseInterface.HasOpenState())
            {
                // Opened once before the timed wait and closed after it, whether or not the wait
                // was interrupted.
                openCloseInterface.Open();
            }
        }

        var execTime = this.CalculateTargetTime(this.baseExecutionTime);
        yield return ExecuteForTime(execTime);

        if (!IsExecutionInterrupted())
        {
            var reserved = this.AIAgent.GetReservedResources();
            // The transfer happens only after the full wait without interruption. An interrupted
            // take moves no goods and leaves executedSuccessfuly unchanged.
            executedSuccessfuly = this.AIAgent.ProcessTransaction(reserved);
        }

        // Close storage
        if (openCloseInterface != null && openCloseInterface.HasOpenState())
        {
            openCloseInterface.Close();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    /// <summary>
    /// Predicts the amounts taken from this target: each remaining need capped by the target's free
    /// stock. Returns an empty list when the organization cannot spare the whole amount.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        var remainingProduction = this.AIAgent.GetRemainingProduction();

        IInventoryView inventory = target.GetInventory();

        // Don't take from non-family collections if the NPC families without assets cannot afford that much resources
        {
            if (!AIActivity.AllowedToUseAllTaxedResources(this.AIAgent.currentGoal, this.AIAgent, out var alwaysKeepAvailableResources))
            {
                var organization = ((ActiveNPC)this.AIAgent.AIAgentType).GetActiveOrganization().GetOrganizationInanimateCollection(true);
                var organizationInventory = organization.GetInventory();

                // Check if we can afford the amount we want to take
                foreach (var resourceCost in remainingProduction)
                {
                    alwaysKeepAvailableResources.TryGetValue(resourceCost.first, out var keepAvailable);
                    var possibleTake = organizationInventory.GetFreeResourceAmount(resourceCost.first);
                    if (possibleTake - keepAvailable - resourceCost.second < 0)
                    {
                        Logger.LogAllError("Possibly weird behaviour as agent moves to storage without anything to pick up");
                        // No resources to complete the cost, impossible to calculate execution cost
                        return new List<ResourceCostTuple>();
                    }
                }
            }
        }

        // Predict what the agent would pick up
        var cost = new List<ResourceCostTuple>();

        foreach (var resourceCost in remainingProduction)
        {
            var give = Mathf.Min(inventory.GetFreeResourceAmount(resourceCost.first), resourceCost.second);
            if (give > 0)
                cost.Add(new ResourceCostTuple(resourceCost.first, give));
        }

        return cost;
    }
}
