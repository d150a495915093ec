/*
 * Plans and runs an NPC carrying goods to a loading site that still wants deliveries. During
 * planning, TryCalculateContext walks the sites nearest first. It skips sites held by another NPC
 * and, through TryGetResourcesForLoadingSite, works out how much of each wanted resource the
 * family and NPC inventories can supply within the NPC's free carrying space. That list becomes
 * both sides of the planning edge. At execution the NPC's reserved resources are checked against
 * what the site still wants, and only then handed over through ProcessTransaction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACLoadLoadingSite : AIActivity
{
    /// <summary>
    /// Consumption is drawn from the agent and production goes to another target (the site).
    /// Resources are consumed at the end of the activity.
    /// </summary>
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.End;

    public ACLoadLoadingSite(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_loadLoadingSite", true);
        this.weight = 2;
        this.requiresProfession = false;
        // The work time is the global resource transaction time from the game settings, not a
        // recipe time, since no recipe is processed here.
        this.baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }
    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund(nameof(ACLoadLoadingSite));
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Returns whatever the agent has left to produce, so the cost follows the resources fixed
        // into the plan rather than a static recipe.
        return AIAgent.GetRemainingProduction();
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.LoadingSite)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Builds the list of resources to carry to one site and returns false when the site wants
    /// nothing or nothing can be carried. For each wanted resource, the amount is capped by what is
    /// free across both inventories, then by remaining weight capacity. Example: freeSpace 10, site
    /// wants 8 Wood of weight 2, 20 Wood free: min(8,20)=8, then min(10/2=5,8)=5, leaving freeSpace
    /// 0. A later Stone of weight 3 then gets 0/3=0 and is left out. Earlier entries in the
    /// dictionary's enumeration claim space first.
    /// </summary>
    private bool TryGetResourcesForLoadingSite(StructureBehavior.LoadingSiteBehavior siteBehavior, int freeSpace, IInventoryView familyInventory, IInventoryView npcInventory, out List<ResourceCostTuple> outTuple)
    {
        var desiredResources = siteBehavior.GetRemainingDelivery();
        outTuple = new List<ResourceCostTuple>();
        if (desiredResources == null) return false;

        foreach (var resourcePair in desiredResources)
        {
            int availableResources = familyInventory.GetFreeResourceAmount(resourcePair.Key);
            availableResources += npcInventory.GetFreeResourceAmount(resourcePair.Key);

            int resWeight = EconomyManager.instance.GetResourceWeight(resourcePair.Key);
            int takeable = Mathf.Min(resourcePair.Value, availableResources);

            
            // A weight of zero would divide by zero, so weightless resources skip the space cap
            // and use no capacity.
            if (resWeight != 0)
            {
                takeable = Mathf.Min(freeSpace / resWeight, takeable);
                freeSpace -= (takeable * resWeight);
            }

            // Only resources with a non-zero carriable amount are added.
            if (takeable > 0)
            {
                outTuple.Add(new ResourceCostTuple(resourcePair.Key, takeable));
            }
        }

        return outTuple.Count != 0;
    }

    /// <summary>
    /// True when any current or planned reserver of the target is an ActiveNPC other than this
    /// agent's NPC. Reservers that are not ActiveNPCs, and this agent itself, never count.
    /// </summary>
    private bool IsReservedByNPC(IAITargetable target)
    {
        foreach (var n in target.GetCurrentAndPlannedReservers())
        {
            if(n.AIAgentType as ActiveNPC is ActiveNPC && (ActiveNPC)n.AIAgentType != (ActiveNPC)AIAgent.AIAgentType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks the nearest usable site and returns null if none qualifies. The agent type is cast to
    /// ActiveNPC so the NPC's organization inventory can be pooled with the NPC's own.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if(activityTargets.Count == 0)
        {
            return null;
        }
        var aiAgent = AIAgent.AIAgentType as ActiveNPC;
        IInventoryView familyInventory = aiAgent.GetActiveOrganization().GetOrganizationInanimateCollection(false).GetInventory();
        IInventoryView npcInventory = AIAgent.GetInventory();

        var sortedTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        // Capacity is read once but passed by value, so every site is judged against the full
        // unblocked capacity rather than what an earlier candidate used up.
        var inventorySpace = AIAgent.GetInventory().GetUnblockedCapacity();
        foreach (var target in sortedTargets)
        {
            var site = (StructureBehavior.LoadingSiteBehavior)((Structure)target).GetStructureBehavior();
            var remainingDelivery = site.GetRemainingDelivery();
            if(!IsReservedByNPC(target) && remainingDelivery != null && remainingDelivery.Count > 0 && TryGetResourcesForLoadingSite(site, inventorySpace, familyInventory, npcInventory, out var resources))
            {
                // The computed resources serve as both consumption and production, and the site
                // itself is passed as the edge's target.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, resources, resources, stateEffects, statePreconditions, node, weight, target, null, null, null);
            }
        }
        return null;
    }

    /// <summary>
    /// Does not search activityTargets beyond checking it is non-empty. It revalidates the target
    /// already fixed in the agent's current plan step and returns it alone if that site still wants
    /// deliveries.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        var target = AIAgent.CAPlanStep.executionTarget;
        // The second test also treats a target whose Equals reports equality with null as missing.
        if (target == null || target.Equals(null))
        {
            return null;
        }

        var site = (StructureBehavior.LoadingSiteBehavior)((Structure)target).GetStructureBehavior();
        var remainingDelivery = site.GetRemainingDelivery();

        if (remainingDelivery == null || remainingDelivery.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();
        validTargets.Add(target);
        return validTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var targetBehavior = (StructureBehavior.LoadingSiteBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();

        // The delivery wishes and the NPC's reservations are read before the wait and compared
        // after it.
        var remainingDelivery = targetBehavior.GetRemainingDelivery();
        var npcsReservedResources = AIAgent.GetReservedResources();

        var executionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(executionTime, false, null, true);
        if (!executionInterrupted)
        {
            // If the site no longer wants every reserved resource in at least the reserved amount,
            // the run fails and nothing is transferred.
            if (!SiteWantsResources(remainingDelivery, npcsReservedResources))
            {
                executedSuccessfuly = false;
                yield break;
            }
            
            AIAgent.ProcessTransaction(npcsReservedResources);
            executedSuccessfuly = true;
        }
        yield break;
    }

    /// <summary>
    /// Example: remaining {Wood:5} with reserved {Wood:3} passes. Reserved {Wood:6} or {Stone:1}
    /// fails. An empty reservation passes whenever the site still wants something, and an empty or
    /// null delivery list always fails.
    /// </summary>
    private bool SiteWantsResources(Dictionary<ResourceName, int> remainingDelivery, Dictionary<ResourceName, int> npcsReservedResources)
    {
        if(remainingDelivery == null || remainingDelivery.Count == 0)
        {
            return false;
        }

        foreach(var npcReservedResource in npcsReservedResources)
        {
            if (!remainingDelivery.ContainsKey(npcReservedResource.Key) || remainingDelivery[npcReservedResource.Key] < npcReservedResource.Value)
            {
                return false;
            }
        }

        return true;
    }
}
