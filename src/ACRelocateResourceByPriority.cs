/*
 * Hauls an organisation's loose stock of one resource into zones that prioritise storing it. Each
 * planning call picks the next stored resource in round-robin order. It gives up if another member
 * already plans or runs a haul of that resource. It then sums the free amount in the trash and in
 * non-prioritising zones, and offers an edge for the first shuffled prioritising zone whose
 * storage can take enough; the edge carries the amount and the zone. Target search turns that
 * zone's storage into ordered dump targets through StoreAwayActivity. Execution opens the storage
 * where it has an open state, waits, and processes the reserved resources as a transaction.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACRelocateResourceByPriority : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get => true; }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType 
    {
        get => ResourceFlowTargetType.Other;
    }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType 
    {
        get => ResourceFlowTargetType.Agent;
    }

    /// <summary>
    /// Round-robin cursor into the organisation's resource list, kept on this instance across
    /// planning calls so that successive calls look at different resources.
    /// </summary>
    private int lastResourceListIndex;
    
    public ACRelocateResourceByPriority(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : 
        base(aiAgent, sfxData, bonusEquipments) 
    {
        weight = 5;
        AddStateEffect("NPC_relocatePrioritizedResources", true, true);
    }

    /// <summary>
    /// Every targetable is rejected here; targets come from the zone chosen during planning.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.StoringThings);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization org = npc.GetActiveOrganization();

        List<Zone> zones = org.GetOwnedZones();
        IInventoryView orgInventory = org.GetOrganizationInanimateCollection().GetInventory();
        IInventoryView orgTrashInventory = org.trashInventoryCollection.GetInventory();


        // Check thresholds for storing loose items away
        int minWeight = GameManager.instance.gameSettings.logisticsTriggerWeight;
        int minAmount = GameManager.instance.gameSettings.logisticsTriggerAmount;

        // For the first resource (no prioritization), we just pick by list index, letting NPCs go over all resources
        List<ResourceCostTuple> allOrgResources = orgInventory.GetExistingResourceContentAsList();

        // With nothing stored there is nothing to relocate, and the cursor is left unchanged.
        if (allOrgResources.Count == 0)
        {
            return null;
        }
        // Wraps the cursor, which also covers a list that has shrunk. For example, with 3
        // resources and the cursor at 3, resource 0 is chosen and the cursor becomes 1.
        if (lastResourceListIndex >= allOrgResources.Count)
        {
            lastResourceListIndex = 0;
        }
        ResourceName firstResource = allOrgResources[lastResourceListIndex].first;
        lastResourceListIndex += 1;



        // Return if any npc of the org has planned or executes a relocation of this resource in their AI
        foreach (ActiveNPC member in org.GetActiveMembers())
        {
            // For a member already pursuing GRelocatePrioritizedResources, its current step is
            // checked first and then its whole current plan; for a member still planning that
            // goal, its planned steps are searched. Only the first matching step per member is
            // looked at.
            ActivityPlanStep logisticStep = null;
            if (member.AIAgent.currentGoal is GRelocatePrioritizedResources)
            {
                if (member.AIAgent.CAPlanStep?.activity is ACRelocateResourceByPriority)
                {
                    logisticStep = member.AIAgent.CAPlanStep;
                }
                if (logisticStep == null && member.AIAgent.CAPlan != null)
                {
                    foreach (ActivityPlanStep step in member.AIAgent.CAPlan)
                    {
                        if (step.activity is ACRelocateResourceByPriority)
                        {
                            logisticStep = step;
                            break;
                        }
                    }
                }
            }
            else if (member.AIAgent.planningGoal?.goal is GRelocatePrioritizedResources &&
                member.AIAgent.planningPlan != null)
            {
                foreach (ActivityPlanStep step in member.AIAgent.planningPlan)
                {
                    if (step.activity is ACRelocateResourceByPriority)
                    {
                        logisticStep = step;
                        break;
                    }
                }
            }

            // Any matching step whose production contains this resource blocks planning for it.
            // The cursor has already moved on, so the next call tries the next resource.
            if (logisticStep != null && logisticStep.production.ContainsKey(firstResource))
            {
                return null;
            }
        }

        // Zones prioritizing the resource are possible targets, the amount is gathered from the trash and all other zones
        List<Zone> prioritizedZones = new List<Zone>();
        // The trash counts toward the loose amount. Prioritising zones are only possible
        // destinations, and their own stock is not counted.
        int relocatableAmount = orgTrashInventory.GetFreeResourceAmount(firstResource);
        int resourceWeight = EconomyManager.instance.GetResourceWeight(firstResource);
        foreach (Zone zone in zones)
        {
            if (zone.storagePrioritizedResources[firstResource])
            {
                prioritizedZones.Add(zone);
            }
            else
            {
                int zoneAmount = zone.GetInventory().GetFreeResourceAmount(firstResource);
                // Only positive zone amounts are added.
                if (zoneAmount > 0)
                {
                    relocatableAmount += zoneAmount;
                }
            }
        }

        // Either threshold is enough. For example, with a weight of 2, 30 loose units and
        // thresholds of 50 weight or 100 units, 30 times 2 is 60, which passes even though 30 is
        // below 100.
        if (relocatableAmount * resourceWeight >= minWeight || relocatableAmount >= minAmount)
        {
            if (prioritizedZones.Count > 0)
            {
                // Shuffling makes the chosen zone vary between calls when several zones pass; the
                // first zone that passes wins.
                Utils.RandomizeList(prioritizedZones);
                foreach (Zone zone in prioritizedZones)
                {
                    int dumpAmount = 0;
                    foreach (IAITargetable target in zone.storageCollection.GetTargets())
                    {
                        int possibleAmount = GetPossibleDumpAmount(target, firstResource);
                        // This is a saturating sum: once adding would go past int.MaxValue the
                        // total stays at int.MaxValue. That case can arise because
                        // GetPossibleDumpAmount returns int.MaxValue for a weightless resource.
                        dumpAmount = possibleAmount > int.MaxValue - dumpAmount ? int.MaxValue : dumpAmount + possibleAmount;
                    }
                    // The same thresholds are applied to the free space in this zone, so a zone
                    // with too little room is skipped and the next shuffled zone is tried.
                    if (dumpAmount * resourceWeight >= minWeight || dumpAmount >= minAmount)
                    {
                        List<ResourceCostTuple> productionResources = new List<ResourceCostTuple>();
                        // The haul is the smaller of the zone's space and the loose stock; for
                        // example, space for 40 and 25 loose units gives 25. The same list fills
                        // both resource arguments of the edge.
                        productionResources.Add(new ResourceCostTuple(firstResource, Mathf.Min(dumpAmount, relocatableAmount)));
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, productionResources, productionResources,
                            stateEffects, statePreconditions, node, weight, zoneTarget: zone);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Works out how many units of the resource fit into one storage target as free capacity
    /// divided by the resource weight, using integer division. A weight of 0 gives int.MaxValue.
    /// For example, a capacity of 25 and a weight of 4 gives 6.
    /// </summary>
    private static int GetPossibleDumpAmount(IAITargetable target, ResourceName resourceName)
    {
        IInventoryView invView = target.GetInventory();
        int burden = invView.GetFreeCapacity();
        int weight = EconomyManager.instance.GetResourceWeight(resourceName);

        Structure structure = target as Structure;
        if (structure != null)
        {
            // Only the GroundStorage will return a non null
            StructureBehavior.GroundStorageBehavior groundStorage = structure.GetStructureBehavior() as StructureBehavior.GroundStorageBehavior;
            if (groundStorage != null)
            {
                // An empty auto ground storage takes anything its inventory allows. One holding
                // content that differs from its restricted resource takes nothing. Any other
                // ground storage takes only its restricted resource.
                if (groundStorage.IsAuto() && groundStorage.GetContentResource() == null)
                {
                    if (invView.GetAllowedResourceContent().ContainsKey(resourceName))
                    {
                        int amount = int.MaxValue;
                        if (weight != 0)
                        {
                            amount = Mathf.Min(burden / weight, amount);
                        }
                        return amount;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else if (groundStorage.GetContentResource() != null && groundStorage.GetRestrictedResource() !=
                    groundStorage.GetContentResource().GetResourceName())
                {
                    return 0;
                }
                ResourceName restrictedResource = groundStorage.GetRestrictedResource();
                if (resourceName == restrictedResource)
                {
                    int amount = int.MaxValue;
                    if (weight != 0)
                    {
                        amount = Mathf.Min(burden / weight, amount);
                    }
                    return amount;
                }
                else
                {
                    return 0;
                }
            }
        }
        // Targets without ground-storage behaviour take the resource only if their inventory
        // allows it.
        if (invView.GetAllowedResourceContent().ContainsKey(resourceName))
        {
            int amount = int.MaxValue;
            if (weight != 0)
            {
                amount = Mathf.Min(burden / weight, amount);
            }
            return amount;
        }
        else
        {
            return 0;
        }
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // This is the zone attached to the edge as zoneTarget during planning.
        Zone zone = AIAgent.CAPlanStep.zoneTarget;

        ActiveOrganization org = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        // The zone might be changed due to zone upgrades since this activity was created
        if (zone == null || zone.GetZoneOwner() != org)
        {
            return null;
        }

        // Each storage target is rated by StoreAwayActivity against the agent's remaining
        // production, and only targets it reports as able to take something are kept.
        List<ResourceCostTuple> remaining = AIAgent.GetRemainingProduction();
        Vector3Int position = AIAgent.GetPosInGrid();

        // We dump every resource we haul before heading to the next target
        // In general, multiple hauls to the same zone are no good idea, if the zone has capacity left and
        // there are no hindering burden restrictions
        List<StoreAwayActivity.DumpTarget> possibleDumpTargets = new List<StoreAwayActivity.DumpTarget>();
        foreach (IAITargetable target in zone.storageCollection.GetTargets())
        {
            if (StoreAwayActivity.GetPossibleDumpAmount(target, remaining, out int weight, out int storagePriority, out int remainingWeightAfterDump))
            {
                possibleDumpTargets.Add(new StoreAwayActivity.DumpTarget { target = target, weight = weight, storagePriority = storagePriority, remainingAfterDumpWeight = remainingWeightAfterDump });
            }
        }

        // The most possible dump amount is calculated. We then sort decide the order of the to-visit targets mainly by taking the most cost-efficent
        // ones (lowest remaining weight after dump) and be dependent on whether we use burden-ridden ways (aka break the burden by the most remaining weight to break)
        // or aim for the shortest way
        StoreAwayActivity.SortDumpTargets(possibleDumpTargets, position);

        // Targets are returned in the order that SortDumpTargets produced.
        List<IAITargetable> validTargets = new List<IAITargetable>();
        foreach (StoreAwayActivity.DumpTarget possible in possibleDumpTargets)
        {
            validTargets.Add(possible.target);
        }
        return validTargets;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        // Storage with an open state is opened for the wait and closed afterwards, whether or not
        // the wait was interrupted.
        Structure structureTarget = activityExecutionTarget as Structure;
        StructureBehavior.StandardStorageBehavior stBehavior = null;
        if (structureTarget != null)
        {
            stBehavior = structureTarget.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Open();
            }
        }
        float activityExecutionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(activityExecutionTime, false);
        // Only an uninterrupted wait moves resources, and success then depends on
        // ProcessTransaction with the reserved resources; an interrupted run leaves
        // executedSuccessfuly unchanged.
        if (!IsExecutionInterrupted())
        {
            Dictionary<ResourceName, int> remaining = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(remaining);
        }
        if (stBehavior != null && stBehavior.HasOpenState())
        {
            stBehavior.Close();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // The cost is what StoreAwayActivity reports as stored into this target by this agent.
        return StoreAwayActivity.CalculateStoredItemsFromTarget(target, AIAgent);
    }
}
