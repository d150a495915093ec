using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops, as a pile where the agent stands, the goods it carries but can neither carry on (more
/// than its capacity) nor store (its organization owns no zone to store them in). Goods it keeps
/// blocked or has reserved for a plan stay with it.
/// </summary>
public class ACDropResources : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }

    public ACDropResources(AIAgent aiAgent) : base(aiAgent, null, null, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_dropResources", true, true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        Inventory inventory = AIAgent.inventory;
        List<ResourceCostTuple> freeResources = inventory.GetFreeExistingResourceContentAsList();
        if (freeResources.Count == 0)
        {
            return null;
        }

        ActiveOrganization organization = npc.GetActiveOrganization();
        bool nowhereToStore = organization == null || organization.GetOwnedZones(true).Count == 0;
        int overloadWeight = inventory.GetTotalWeight() - inventory.GetCapacity();
        if (!nowhereToStore && overloadWeight <= 0)
        {
            return null;
        }

        List<ResourceCostTuple> consumption = new List<ResourceCostTuple>();
        List<ResourceCostTuple> dropped = new List<ResourceCostTuple>();
        foreach (ResourceCostTuple free in freeResources)
        {
            int amount = free.second;
            int resourceWeight = EconomyManager.instance.GetResourceWeight(free.first);
            if (!nowhereToStore)
            {
                // Only as much as takes the load back under capacity, e.g. 7 weight over with a
                // weight of 4 drops 2.
                if (overloadWeight <= 0 || resourceWeight == 0)
                {
                    continue;
                }
                amount = Mathf.Min(amount, Mathf.CeilToInt((float)overloadWeight / resourceWeight));
                overloadWeight -= amount * resourceWeight;
            }
            dropped.Add(new ResourceCostTuple(free.first, amount));
            // The agent must still hold what it keeps blocked besides what it drops.
            consumption.Add(new ResourceCostTuple(free.first, amount + inventory.GetBlockedResourceAmount(free.first)));
        }

        if (dropped.Count == 0)
        {
            return null;
        }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, consumption, dropped, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        return new List<IAITargetable>() { WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable };
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> remainder = AIAgent.GetRemainingProduction();
        return remainder.Count > 0 ? remainder : null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        Dictionary<ResourceName, int> toDrop = new Dictionary<ResourceName, int>(AIAgent.GetReservedResources());
        if (toDrop.Count == 0)
        {
            executedSuccessfuly = true;
            yield break;
        }

        yield return ExecuteForTime(CalculateTargetTime(baseExecutionTime), false);
        if (IsExecutionInterrupted())
        {
            executedSuccessfuly = false;
            yield break;
        }

        List<ResourceCostTuple> pile = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> resource in toDrop)
        {
            pile.Add(new ResourceCostTuple(resource.Key, resource.Value));
        }
        // Marked as transacted before the pile is made, so the goods are not counted twice; the
        // reserved goods leave the agent once the step succeeds.
        AIAgent.MarkAsTransacted(toDrop);
        EconomyManager.instance.DropTrashpile(pile, null, npc.GetPosInGrid(), npc.GetActiveOrganization());
        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
