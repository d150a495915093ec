/*
 * Plans and carries out dropping what an NPC carries beyond what its current goal needs. While
 * planning, it takes each carried amount above the larger of the goal's production and the blocked
 * amount, and offers an edge to drop those amounts. It offers no edge when the goal type forbids
 * storing away and the rest of the plan still fits in the inventory. Targets are the sorted
 * storage structures from StoreAwayActivity, followed by a free tile near the nearest non-public
 * owned zone and a free tile near the agent. Executing against a storage runs a transaction, while
 * executing against a tile drops the reserved resources as a trash pile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StructureBehavior;
using ZoneBehaviors;

public class ACStoreAwayUnusedInventory : StoreAwayActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.MultipleOthers;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override bool ActivityIsPenalisable => false;

    public ACStoreAwayUnusedInventory(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        // The weight is 0 and the base time comes from the resourceTransactionBaseTime game
        // setting.
        weight = 0;
        requiresProfession = false;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Accepts ground, standard and bar storage structures. Caravan storage counts only when
        // the NPC's base organization is a caravan family.
        Structure structure = targetable as Structure;

        if (structure != null)
        {
            IStructureBehavior structureBehavior = structure.GetStructureBehavior();

            if (structureBehavior is GroundStorageBehavior || structureBehavior is StandardStorageBehavior || structureBehavior is BarStorageStructureBehavior || (structure.GetStructureBehavior() is CaravanStorageBehavior && ((ActiveNPC)this.AIAgent.AIAgentType).GetBaseOrganization().IsCaravanFamily()))
            {
                return true;
            }
        }

        return false;
    }

    private bool CanPerformPlanWithoutDropping(GOAPPlanner.GOAPNode node, IInventoryView inventory, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem> resourceFlow)
    {
        // The running total starts from the carried weight the goal still keeps. For each allowed
        // resource with a positive amount that the goal produces or that is partly blocked, the
        // kept amount is the larger of min(goal production, amount) and the blocked amount. For
        // example, 4 carried, goal production 3 and 1 blocked gives max(min(3,4),1) = 3, which
        // adds 6 at weight 2.
        GOAPPlanner.GOAPEdge edge = node.parentEdge;
        int maxGlobalItems = 0;

        foreach(KeyValuePair<ResourceName, Resource> pair in inventory.GetAllowedResourceContent())
        {
            int amount = pair.Value.GetAmount();
            int blockedAmount = pair.Value.GetBlockedAmount();

            if (amount > 0)
            {
                if (resourceFlow.TryGetValue(pair.Key, out GOAPPlanner.ResourceFlowItem flowItem) || blockedAmount > 0)
                {
                    // flowItem is null when the resource is not in the flow, so only the blocked
                    // amount counts.
                    int flowProduction = flowItem != null ? flowItem.goalProduction : 0;

                    maxGlobalItems += Mathf.Max(Mathf.Min(flowProduction, amount), blockedAmount) * EconomyManager.instance.GetResourceWeight(pair.Key);
                }
            }
        }

        // Walks up the plan through each parent edge. Weight is added for production that flows to
        // this agent and removed for consumption taken from it. If the total ever exceeds
        // inventory capacity, the plan cannot run without dropping items first.
        while (edge != null)
        {
            if (AIAgent == edge.parentNode.GetResourceFlowTarget())
            {
                foreach (ResourceCostTuple production in edge.production)
                {
                    maxGlobalItems += production.second * EconomyManager.instance.GetResourceWeight(production.first);
                }
            }

            if (AIAgent == edge.consumptionTarget)
            {
                foreach (ResourceCostTuple production in edge.consumption)
                {
                    maxGlobalItems -= production.second * EconomyManager.instance.GetResourceWeight(production.first);
                }
            }

            if (maxGlobalItems > inventory.GetCapacity())
            {
                return false;
            }  
            edge = edge.parentNode.parentEdge;
        }

        return true;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem> resourceFlow = node.GetResourceFlow();

        Inventory inventory = AIAgent.inventory;

        // Store away may be forbidden in three cases: the goal forbids it before running, or the
        // last goal or the last successful goal asks to forbid it for goals of the same type or
        // goals sharing a GoalGroup bit.
        bool processingGoalMightBeForbidden = node.GetGoal().ForbidStoreAwayBeforeRunning
            || (AIAgent.lastGoal != null && AIAgent.lastGoal.TryForbidStoreAwayAfterCompletionOrFailureOnSameGoalType && (AIAgent.lastGoal.GetType() == node.GetGoal().GetType() || (AIAgent.lastGoal.GoalGroup & node.GetGoal().GoalGroup) != 0))
            || (AIAgent.lastGoalIfSuccessful != null && AIAgent.lastGoalIfSuccessful.TryForbidStoreAwayAfterCompletionOnSameGoalType && (AIAgent.lastGoalIfSuccessful.GetType() == node.GetGoal().GetType() || (AIAgent.lastGoalIfSuccessful.GoalGroup & node.GetGoal().GoalGroup) != 0));

        // When it is forbidden, no edge is offered unless the plan would overflow the inventory.
        if (processingGoalMightBeForbidden && CanPerformPlanWithoutDropping(node, inventory, resourceFlow))
        {
            return null;
        }

        // Everything carried above max(goal production, blocked amount) is dumped. For example, 10
        // carried, goal production 4 and 2 blocked gives 10 - 4 = 6 to dump.
        List<ResourceCostTuple> dumpedResources = new List<ResourceCostTuple>();

        foreach(KeyValuePair<ResourceName, Resource> pair in inventory.GetExistingResourceContent())
        {
            // The unblocked amount only decides whether the resource is checked. The dump amount
            // is then recomputed from the full amount.
            int unblockedAmount = pair.Value.GetUnblockedAmount();

            if (unblockedAmount > 0)
            {
                int flowProduction = 0;

                if (resourceFlow.TryGetValue(pair.Key, out GOAPPlanner.ResourceFlowItem flowItem))
                {
                    flowProduction = flowItem.goalProduction;
                }

                unblockedAmount = pair.Value.GetAmount() - Mathf.Max(flowProduction, pair.Value.GetBlockedAmount());

                if (unblockedAmount > 0)
                {
                    dumpedResources.Add(new ResourceCostTuple(pair.Key, unblockedAmount));
                }
            }
        }

        // There is no edge when nothing exceeds what the goal keeps.
        if (dumpedResources.Count > 0)
        {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, dumpedResources, stateEffects, statePreconditions, node, weight, null, null);
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // The base method returns storage structures sorted as dump targets. The tile targets are
        // appended after them.
        List<IAITargetable> validTargets = base.TryGetValidTargets(targetProduction);

        ActiveOrganization organization = ((ActiveNPC)this.AIAgent.AIAgentType).GetActiveOrganization();
        Vector3Int pos = AIAgent.GetPosInGrid();

        // This is false here, because StoreAwayActivity does not reserve access points. The tile
        // checks below use that flag.
        bool wantsToReserveAccessPoint = IsReservingAccessPoints(null);

        if (organization.GetOwnedZones(filterAssignedVilla: false).Count != 0)
        {
            Zone validLocation = null;
            int distSqr = int.MaxValue;

            // Picks the owned zone whose pivot is nearest by squared grid distance, skipping
            // public, marketplace and caravan marketplace zones.
            foreach (Zone zone in organization.GetOwnedZones(filterAssignedVilla: false))
            {
                ZoneBehavior zoneBehavior = zone.GetZoneBehaviour();
                int currDistSqr = (pos - zone.zonePivot).sqrMagnitude;

                if(zoneBehavior is not PublicBehavior && zoneBehavior is not MarketplaceBehavior && zoneBehavior is not CaravanMarketplaceBehavior && currDistSqr < distSqr)
                {
                    validLocation = zone;
                    distSqr = currDistSqr;
                }
            }

            if(validLocation != null)
            {
                Vector3Int zonePivot = validLocation.zonePivot;
                int counter = 0;

                // Searches walkable tiles around the chosen zone's pivot for one with a valid,
                // reservable access point and with no wall blueprint or non-walkable structure
                // blueprint. The callback returns false after adding one tile or after checking 20
                // tiles.
                GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(zonePivot.x, zonePivot.y), (Vector3Int tilePos) =>
                {
                    counter++;

                    Vector3Int posInGrid = tilePos;

                    AccessPoint accessPoint = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].accessPoint;
                    LocationTargetable locationTargetable = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable;

                    TargetAccessStatus status = TargetAccessStatus.Valid;

                    if (AIAgent.IsValidAccessPoint(accessPoint, posInGrid, locationTargetable, wantsToReserveAccessPoint, ref status) && locationTargetable.CanReserve())
                    {
                        Blueprint tilemapBlueprintStructure = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].structureBlueprint;
                        Blueprint wallBlueprintStructure = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].wallBlueprint;

                        if ((tilemapBlueprintStructure == null || (tilemapBlueprintStructure.GetBuildableObjectAsset() as StructureAsset).isWalkable) && wallBlueprintStructure == null)
                        {
                            validTargets.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);

                            return false;
                        }
                    }

                    if(counter == 20)
                    {
                        return false;
                    }

                    return true;
                }, false, 0, 1, false);
            }
        }

         // Also adds the first walkable tile around the agent where IsAgentAtGridPos reports no
         // agent, giving a drop spot close to the agent.
         GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(pos.x, pos.y), (Vector3Int tilePos) =>
        {
            Vector3Int posInGrid = tilePos;

            if (!WorldManager.instance.IsAgentAtGridPos(posInGrid, AIAgent, true, false, false))
            {
                validTargets.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);

                return false;
            }

            return true;
        }, false, 0, 1, false);

        return validTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;

        // Reserved resources are what the agent is to hand over. With none reserved, the activity
        // succeeds at once.
        Dictionary<ResourceName, int> production = this.AIAgent.GetReservedResources();

        if(production.Count == 0)
        {
            executedSuccessfuly = true;

            yield break;
        }

        float executionDuration = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(executionDuration, false);

        if (!IsExecutionInterrupted())
        {
            // A tile target has no inventory, so the reserved resources are marked as transacted
            // and dropped as a trash pile at the NPC's own position.
            if(activityExecutionTarget is LocationTargetable) 
            {
                List<ResourceCostTuple> trashItems = new List<ResourceCostTuple>();

                foreach (KeyValuePair<ResourceName, int> pair in production)
                {
                    trashItems.Add(new ResourceCostTuple(pair.Key, pair.Value));
                }

                this.AIAgent.MarkAsTransacted(production);

                EconomyManager.instance.DropTrashpile(trashItems, null, npc.GetPosInGrid(), npc.GetActiveOrganization(), false, false);

                executedSuccessfuly = true;
            }
            else if (!IsExecutionInterrupted())
            {
                // A storage target goes through the agent's transaction, and its result becomes
                // the success flag.
                executedSuccessfuly = AIAgent.ProcessTransaction(production);
            }
        }
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // For a tile, the cost is every remaining production item, or null when none remain. For a
        // structure, it is what CalculateStoredItemsFromTarget finds will fit.
        if(target is LocationTargetable)
        {
            List<ResourceCostTuple> production = AIAgent.GetRemainingProduction();

            if(production.Count != 0)
            {
                return production;
            }

            return null;
        }
        return CalculateStoredItemsFromTarget(target, AIAgent);
    }
}
