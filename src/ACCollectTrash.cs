/*
 * Plans and carries out an NPC taking resources from a trash pile, but only as much as the
 * organization's storages could take afterwards. During planning, TryCalculateContext checks the
 * organization's trash piles in batches, resuming from lastCheckCounter. For each pile it asks
 * CanStoreAnythingFromTrashpile for a simulated split of the pile's free resources over the
 * storages, and GetPossibleStoreAmount answers that question for each single storage. The first
 * pile that yields anything becomes the edge target, and the planned amounts are used as both its
 * consumption and its production. At execution the agent waits a scaled transaction time and then
 * processes its reserved resources in one transaction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCollectTrash : AIActivity
{
    /// <summary>
    /// Index into the organization's trash target list where the next planning pass resumes; it is
    /// kept between calls so successive passes cycle over every pile.
    /// </summary>
    public int lastCheckCounter;
    /// <summary>
    /// Upper bound on piles examined per TryCalculateContext call. With 25 piles and 10 checks,
    /// passes cover 0-9, 10-19 and 20-24, and the following pass wraps back to 0.
    /// </summary>
    public int checksPerContext = 10;

    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override PathfindingPattern PathfindingPattern => global::PathfindingPattern.PassAllDoorsNPC;

    public ACCollectTrash(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments): base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        // The planner state this activity produces; the same stateEffects list is handed to every
        // edge built in TryCalculateContext.
        AddStateEffect("NPC_removeTrash", true, true);
        weight = 1;
        requiresProfession = false;
        // Duration comes from the global transaction time and is scaled by CalculateTargetTime
        // when the activity executes.
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingThings);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return targetable is Trashpile;
    }

    /// <summary>
    /// Returns how many units of leftToStore.first one storage could still take, limited by its
    /// free capacity minus alreadyStoredWeight (weight already planned into it earlier in the same
    /// CanStoreAnythingFromTrashpile call). setAuto and resourceName carry a resource that this
    /// call already assigned to an empty auto ground storage. Callers treat zero or a negative
    /// result as no room.
    /// </summary>
    private static int GetPossibleStoreAmount(IAITargetable target, ResourceCostTuple leftToStore, bool setAuto, ResourceName resourceName, int alreadyStoredWeight)
    {
        int result = 0;
        IInventoryView targetInventory = target.GetInventory();
        // Can go negative once planned weight exceeds the real free capacity; the division then
        // yields a non-positive amount, which the caller skips.
        int freeInventoryWeight = targetInventory.GetFreeCapacity() - alreadyStoredWeight;
        Structure targetStructure = target as Structure;

        if (targetStructure != null)
        {
            StructureBehavior.GroundStorageBehavior groundStorageBehavior = targetStructure.GetStructureBehavior() as StructureBehavior.GroundStorageBehavior;

            if (groundStorageBehavior != null)
            {
                // An empty auto ground storage that has not been assigned a resource in this pass
                // accepts any resource its inventory allows.
                if(groundStorageBehavior.IsAuto() && !setAuto && groundStorageBehavior.GetContentResource() == null)
                {
                    if(targetInventory.GetAllowedResourceContent().ContainsKey(leftToStore.first))
                    {
                        int resourceWeight = EconomyManager.instance.GetResourceWeight(leftToStore.first);
                        int storeAmount = leftToStore.second;

                        // A weight of zero means no weight limit, so the whole remaining amount
                        // fits. Example: free weight 20, unit weight 3, 10 left gives min(6, 10) =
                        // 6 units.
                        if (resourceWeight != 0)
                        {
                            storeAmount = Mathf.Min(freeInventoryWeight / resourceWeight, storeAmount);
                        }

                        result = storeAmount;
                    }
                } else
                {
                    // A ground storage whose current content is not its restricted resource takes
                    // nothing.
                    if (groundStorageBehavior.GetContentResource() != null && groundStorageBehavior.GetRestrictedResource() != groundStorageBehavior.GetContentResource().GetResourceName())
                    {
                        return result;
                    }

                    ResourceName resourceNameToStore;
                    // Once this pass has assigned a resource to an empty auto storage, only that
                    // resource is accepted there, so one storage is not planned for two kinds.
                    // Other ground storages accept only their restricted resource.
                    if (setAuto)
                    {
                        resourceNameToStore = resourceName;
                    }
                    else
                    {
                        resourceNameToStore = groundStorageBehavior.GetRestrictedResource();
                    }
                    if (leftToStore.first != resourceNameToStore)
                    {
                        return result;
                    }

                    int resourceWeight = EconomyManager.instance.GetResourceWeight(leftToStore.first);
                    int storeAmount = leftToStore.second;

                    if (resourceWeight != 0)
                    {
                        storeAmount = Mathf.Min(freeInventoryWeight / resourceWeight, storeAmount);
                    }

                    result = storeAmount;
                }

                return result;
            }
        }

        // Targets without a ground storage behaviour fall back to the inventory's allowed-content
        // list.
        if (targetInventory.GetAllowedResourceContent().ContainsKey(leftToStore.first))
        {
            int resourceWeight = EconomyManager.instance.GetResourceWeight(leftToStore.first);
            int storeAmount = leftToStore.second;

            if (resourceWeight != 0)
            {
                storeAmount = Mathf.Min(freeInventoryWeight / resourceWeight, storeAmount);
            }

            result = storeAmount;
        }

        return result;
    }

    /// <summary>
    /// Simulates moving the pile's free resources into the storages, in list order, while also
    /// spending the agent's carrying weight. It fills storedResources with the total planned per
    /// resource and returns true if anything was planned. The three arrays are indexed like
    /// storages and hold planning state for this call only.
    /// </summary>
    private static bool CanStoreAnythingFromTrashpile(IAITargetable trashpile, List<IAITargetable> storages, out List<ResourceCostTuple> storedResources, int freeInventoryWeight)
    {
        Dictionary<ResourceName, Resource> trashResources = trashpile.GetInventory().GetExistingResourceContent();
        bool[] wasResourceSet = new bool[storages.Count];
        ResourceName[] storageResourceName = new ResourceName[storages.Count];
        int[] storageAlreadyStoredWeights = new int[storages.Count];
        storedResources = new List<ResourceCostTuple>();

        List<ResourceCostTuple> resourcesToStore = new List<ResourceCostTuple>();

        foreach (KeyValuePair<ResourceName, Resource> res in trashResources)
        {
            int amount = res.Value.GetFreeAmount();

            if (amount > 0)
            {
                resourcesToStore.Add(new ResourceCostTuple(res.Key, amount));
            }
        }

        // Sorts by unit weight in descending order (B minus A), so heavier resources claim
        // carrying weight and storage room first.
        resourcesToStore.Sort((resourceA, resourceB) => (EconomyManager.instance.GetResourceWeight(resourceB.first) - EconomyManager.instance.GetResourceWeight(resourceA.first)));

        foreach (ResourceCostTuple resourceToStore in resourcesToStore)
        {
            int resourceWeight = EconomyManager.instance.GetResourceWeight(resourceToStore.first);

            // Skips a resource if even one unit exceeds the remaining carrying weight; lighter
            // resources later in the list may still fit.
            if (freeInventoryWeight < resourceWeight)
            {
                continue;
            }

            int amountLeftToStore = resourceToStore.second;
            int storedAmount = 0;
            ResourceCostTuple tmpLeftToStore = new ResourceCostTuple(resourceToStore.first, amountLeftToStore);

            for (int i = 0; i < storages.Count; i++)
            {
                int storageCanGet = GetPossibleStoreAmount(storages[i], tmpLeftToStore, wasResourceSet[i], storageResourceName[i], storageAlreadyStoredWeights[i]);

                if (storageCanGet <= 0)
                {
                    continue;
                }

                if (resourceWeight != 0)
                {
                    // Also caps the amount by the agent's own remaining carrying weight. Example:
                    // 10 free, unit weight 4, storage can take 5 gives 2 units, leaving 2 free.
                    storageCanGet = Mathf.Min(freeInventoryWeight / resourceWeight, storageCanGet);
                }

                tmpLeftToStore.second -= storageCanGet;
                freeInventoryWeight -= storageCanGet * resourceWeight;
                storedAmount += storageCanGet;
                // This adds the planned weight, which GetPossibleStoreAmount subtracts from the
                // weight capacity.
                storageAlreadyStoredWeights[i] += storageCanGet * resourceWeight;

                // Once an empty auto ground storage receives a resource, it is marked for the rest
                // of this call so GetPossibleStoreAmount will accept only that resource there.
                StructureBehavior.GroundStorageBehavior groundStorageBehavior = ((Structure)storages[i]).GetStructureBehavior() as StructureBehavior.GroundStorageBehavior;
                if (groundStorageBehavior != null && groundStorageBehavior.IsAuto() && groundStorageBehavior.GetContentResource() == null)
                {
                    wasResourceSet[i] = true;
                    storageResourceName[i] = resourceToStore.first;
                }

                // Stops visiting storages once everything is placed or not even one more unit fits
                // in the agent's carrying weight.
                if (tmpLeftToStore.second == 0 || freeInventoryWeight < resourceWeight)
                {
                    break;
                }
            }

            if (storedAmount > 0)
            {
                storedResources.Add(new ResourceCostTuple(resourceToStore.first, storedAmount));
            }
        }

        return storedResources.Count > 0;
    }

    /// <summary>
    /// Plans nothing while the agent still carries unblocked resources. Otherwise it tests up to
    /// checksPerContext piles from lastCheckCounter onward. On success it returns without advancing
    /// the counter, so the next pass tests the same pile first.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization organization = ((ActiveNPC)AIAgent.AIAgentType).GetActiveOrganization();
        List<IAITargetable> trashes = organization.trashInventoryCollection.GetTargets();
        List<IAITargetable> food = organization.storageInventoryCollection.GetTargets();
        IInventoryView inventoryView = AIAgent.GetInventory();
        int unblockedCapacity = inventoryView.GetUnblockedCapacity();
        List<ResourceCostTuple> storedResources = null;

        foreach (KeyValuePair<ResourceName, Resource> resource in inventoryView.GetExistingResourceContent())
        {
            if (resource.Value.GetUnblockedAmount() > 0)
            {
                return null;
            }
        }

        // Wraps to the start when the end is reached, including when the list has shrunk. With no
        // piles the bound is 0, the loop does not run and null is returned.
        if(lastCheckCounter >= trashes.Count)
        {
            lastCheckCounter = 0;
        }

        int bound = Mathf.Min(lastCheckCounter + this.checksPerContext, trashes.Count);
        while (lastCheckCounter < bound)
        {
            if(CanStoreAnythingFromTrashpile(trashes[lastCheckCounter], food, out storedResources, unblockedCapacity))
            {
                // The planned list serves as both what leaves the pile and what enters the agent.
                return new GOAPPlanner.GOAPEdge(
                   this, trashes[lastCheckCounter], storedResources, storedResources, this.stateEffects, this.statePreconditions, node, weight);
            }

            lastCheckCounter++;
        }
        
        return null;
    }

    /// <summary>
    /// Ignores targetProduction and offers only the current plan step's consume target.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Rejects both a null reference and an object that reports equality with null.
        if (AIAgent.CAPlanStep.consumeTarget == null || AIAgent.CAPlanStep.consumeTarget.Equals(null))
        {
            return null;
        }

        List<IAITargetable> result = new List<IAITargetable>();
        result.Add((IAITargetable)AIAgent.CAPlanStep.consumeTarget);
        return result;
    }

    /// <summary>
    /// If execution is interrupted, the transaction is skipped and executedSuccessfuly is left
    /// unchanged.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, false, null, true);

        if (!IsExecutionInterrupted())
        {
            Dictionary<ResourceName, int> reservedResource = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(reservedResource);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// Rebuilds the cost from the current plan step's consumption entries, one tuple per resource.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> result = new List<ResourceCostTuple>();

        foreach (KeyValuePair<ResourceName, int> consumptionEntry in AIAgent.CAPlanStep.consumption)
        {
            result.Add(new ResourceCostTuple(consumptionEntry.Key, consumptionEntry.Value));
        }

        return result;
    }
}
