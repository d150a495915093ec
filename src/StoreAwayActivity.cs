/*
 * Provides the shared base for activities that move an agent's remaining production into storage.
 * GetPossibleDumpAmount scores each target in allTargets by how much carried weight it can take.
 * SortDumpTargets then orders those scores by prioritized zone, distance, storage priority and
 * fit. CalculateStoredItemsFromTarget turns the chosen target into the item list to hand over.
 * Both calculations treat ground storage specially: an empty auto pile takes a single resource
 * type, and other piles take only their restricted resource, and only while empty or already
 * holding it.
 */
using System;
using System.Collections.Generic;
using StructureBehavior;
using UnityEngine;

public abstract class StoreAwayActivity : AIActivity
{
    /// <summary>
    /// Holds the score of one candidate storage. weight is the total resource weight it can take,
    /// remainingAfterDumpWeight is the free capacity it would keep, and owningZone is set only for
    /// structures.
    /// </summary>
    public struct DumpTarget
    {
        public IAITargetable target;
        public Zone owningZone;
        public int weight;
        public int storagePriority;
        public int remainingAfterDumpWeight;
    }

    public override bool ActivityIsNotDifficultyScalable => true;
    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    protected StoreAwayActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.StoringThings);
    }

    /// <summary>
    /// Works out what to hand over at the target from the agent's remaining production, heaviest
    /// resources first. Amounts are capped by the target's free capacity, measured in weight units.
    /// </summary>
    public static List<ResourceCostTuple> CalculateStoredItemsFromTarget(IAITargetable target, AIAgent AIAgent)
    {
        IInventoryView inventoryView = target.GetInventory();
        int freeCapacity = inventoryView.GetFreeCapacity();

        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        int maxDump = 0;

        List<ResourceCostTuple> production = AIAgent.GetRemainingProduction();
        // Sorts by descending resource weight, so an item of weight 5 comes before one of weight
        // 1.
        production.Sort((ResourceCostTuple resourceA, ResourceCostTuple resourceB) =>
        {
            int resourceAWeight = EconomyManager.instance.GetResourceWeight(resourceA.first);
            int resourceBWeight = EconomyManager.instance.GetResourceWeight(resourceB.first);

            return resourceBWeight - resourceAWeight;
        });

        if (target is Structure structure)
        {
            IStructureBehavior structureBehavior = structure.GetStructureBehavior();

            if (structureBehavior is StructureBehavior.GroundStorageBehavior groundStorageBehavior)
            {
                // An auto ground pile that holds nothing takes one resource type: the one whose
                // fitting amount gives the largest weight. For example, with free capacity 10, 3
                // items of weight 4 fit 2 (weight 8) and 9 items of weight 1 fit 9 (weight 9), so
                // the lighter resource wins.
                if (groundStorageBehavior.IsAuto() && groundStorageBehavior.GetContentResource() == null)
                {
                    Dictionary<ResourceName, Resource> storageContent = inventoryView.GetAllowedResourceContent();

                    ResourceCostTuple maxTuple = null;

                    foreach (ResourceCostTuple tuple in production)
                    {
                        if (storageContent.ContainsKey(tuple.first) && SatisfiesZoneStorage(target, tuple.first))
                        {
                            int resourceWeight = EconomyManager.instance.GetResourceWeight(tuple.first);

                            int maxAmount = tuple.second;

                            // A zero-weight resource is not capped by capacity, which also avoids
                            // a division by zero.
                            if (resourceWeight != 0)
                                maxAmount = Mathf.Min(freeCapacity / resourceWeight, maxAmount);

                            int maxWeight = maxAmount * resourceWeight;

                            if (maxWeight > maxDump)
                            {
                                maxDump = maxWeight;
                                maxTuple = tuple;
                            }
                        }
                    }

                    if (maxTuple != null)
                    {
                        int resourceWeight = EconomyManager.instance.GetResourceWeight(maxTuple.first);

                        int maxAmount = maxTuple.second;

                        if (resourceWeight != 0)
                            maxAmount = Mathf.Min(freeCapacity / resourceWeight, maxAmount);

                        list.Add(new ResourceCostTuple(maxTuple.first, maxAmount));
                    }
                }
                else if (groundStorageBehavior.GetContentResource() == null || groundStorageBehavior.GetRestrictedResource() == groundStorageBehavior.GetContentResource().GetResourceName())
                {
                    ResourceName restrictedResource = groundStorageBehavior.GetRestrictedResource();

                    foreach (ResourceCostTuple tuple in production)
                    {
                        if (tuple.first == restrictedResource && SatisfiesZoneStorage(target, tuple.first))
                        {
                            int resourceWeight = EconomyManager.instance.GetResourceWeight(tuple.first);
                            int dump = tuple.second;

                            if (resourceWeight != 0)
                                dump = Mathf.Min(freeCapacity / resourceWeight, dump);

                            if (dump <= 0)
                                break;

                            list.Add(new ResourceCostTuple(tuple.first, dump));
                            break;
                        }
                    }
                }

                // Ground storage returns here, so a pile holding a different resource gets an
                // empty list.
                return list;
            }
        }

        // Other storages take each allowed resource that zone storage permits, in weight order,
        // and reduce free capacity as they go. For example, with capacity 10, 2 items of weight 4
        // use 8, and then only 2 of 5 items of weight 1 fit.
        Dictionary<ResourceName, Resource> storageContent2 = inventoryView.GetAllowedResourceContent();

        foreach (ResourceCostTuple tuple2 in production)
        {
            if (storageContent2.ContainsKey(tuple2.first) && SatisfiesZoneStorage(target, tuple2.first))
            {
                int resourceWeight2 = EconomyManager.instance.GetResourceWeight(tuple2.first);
                int dump2 = tuple2.second;

                if (resourceWeight2 != 0)
                    dump2 = Mathf.Min(freeCapacity / resourceWeight2, tuple2.second);

                int dumpWeight = dump2 * resourceWeight2;

                freeCapacity -= dumpWeight;
                maxDump += dumpWeight;

                if (dump2 > 0)
                {
                    list.Add(new ResourceCostTuple(tuple2.first, dump2));
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Scores the target with the same rules as CalculateStoredItemsFromTarget. It returns true
    /// when at least one item would fit, and maximumToDump is the total weight that fits.
    /// </summary>
    public static bool GetPossibleDumpAmount(IAITargetable target, List<ResourceCostTuple> leftToDump, out int maximumToDump, out int storagePriority, out int remainingAfterDumpWeight)
    {
        maximumToDump = 0;

        IInventoryView inventoryView = target.GetInventory();
        int freeCapacity = inventoryView.GetFreeCapacity();
        bool result = false;

        // The default priority is Normal. Structures use their asset's storagePriority, and auto
        // ground piles are lowered to Low.
        storagePriority = (int)StoragePriority.Normal;
        remainingAfterDumpWeight = freeCapacity;

        if (target is Structure structure)
        {
            storagePriority = (int)structure.GetStructureAsset().storagePriority;
        }

        // Sorts the caller's list in place, heaviest resource first.
        leftToDump.Sort((ResourceCostTuple resourceA, ResourceCostTuple resourceB) =>
        {
            int resourceAWeight = EconomyManager.instance.GetResourceWeight(resourceA.first);
            int resourceBWeight = EconomyManager.instance.GetResourceWeight(resourceB.first);

            return resourceBWeight - resourceAWeight;
        });

        Structure structure2 = target as Structure;

        if (structure2 != null)
        {
            IStructureBehavior structureBehavior = structure2.GetStructureBehavior();

            if (structureBehavior is StructureBehavior.GroundStorageBehavior groundStorageBehavior)
            {
                if (groundStorageBehavior.IsAuto())
                {
                    storagePriority = (int)StoragePriority.Low;
                }

                if (groundStorageBehavior.IsAuto() && groundStorageBehavior.GetContentResource() == null)
                {
                    Dictionary<ResourceName, Resource> storageContent = inventoryView.GetAllowedResourceContent();

                    foreach (ResourceCostTuple tuple in leftToDump)
                    {
                        if (storageContent.ContainsKey(tuple.first) && SatisfiesZoneStorage(target, tuple.first))
                        {
                            int resourceWeight = EconomyManager.instance.GetResourceWeight(tuple.first);
                            int maxAmount = tuple.second;

                            if (resourceWeight != 0)
                                maxAmount = Mathf.Min(freeCapacity / resourceWeight, maxAmount);

                            int maxWeight = maxAmount * resourceWeight;

                            // For an empty auto pile, maximumToDump keeps only the best single
                            // resource, since such a pile takes one type.
                            if (maxWeight > maximumToDump)
                            {
                                maximumToDump = maxWeight;

                                result = result || maxAmount != 0;
                            }
                        }
                    }
                }
                else if (groundStorageBehavior.GetContentResource() == null || groundStorageBehavior.GetRestrictedResource() == groundStorageBehavior.GetContentResource().GetResourceName())
                {
                    ResourceName restrictedResource = groundStorageBehavior.GetRestrictedResource();

                    foreach (ResourceCostTuple tuple in leftToDump)
                    {
                        if (tuple.first == restrictedResource && SatisfiesZoneStorage(target, tuple.first))
                        {
                            int resourceWeight = EconomyManager.instance.GetResourceWeight(tuple.first);
                            int dump = tuple.second;

                            if (resourceWeight != 0)
                                dump = Mathf.Min(freeCapacity / resourceWeight, dump);

                            maximumToDump = dump * resourceWeight;

                            result = result || dump != 0;
                            break;
                        }
                    }
                }

                // Ground storage returns before remainingAfterDumpWeight is updated, so it reports
                // the free capacity from before the dump.
                return result;
            }
        }

        Dictionary<ResourceName, Resource> storageContent2 = inventoryView.GetAllowedResourceContent();

        foreach (ResourceCostTuple tuple in leftToDump)
        {
            if (storageContent2.ContainsKey(tuple.first) && SatisfiesZoneStorage(target, tuple.first))
            {
                int resourceWeight = EconomyManager.instance.GetResourceWeight(tuple.first);
                int dump = tuple.second;

                if (resourceWeight != 0)
                    dump = Mathf.Min(freeCapacity / resourceWeight, tuple.second);

                int dumpWeight = dump * resourceWeight;

                // Free capacity shrinks with each resource, so lighter resources later in the list
                // get only what is left.
                freeCapacity -= dumpWeight;

                maximumToDump += dumpWeight;

                result = result || dump != 0;
            }
        }

        remainingAfterDumpWeight = freeCapacity;

        return result;
    }

    public static void SortDumpTargets(List<DumpTarget> validTargets, Vector3Int pos, Zone prioritizedZone = null)
    {
        // Distances closer than this setting count as equal, so other criteria decide the order.
        int subStoreDist = GameManager.instance.gameSettings.storeawayInterestingStoringDistance;

        bool prioritizeZone = prioritizedZone != null;

        validTargets.Sort((DumpTarget targetA, DumpTarget targetB) =>
        {
            // When a prioritized zone is given, targets inside it come first.
            int targetAInZone = targetA.owningZone == prioritizedZone ? 1 : 0;
            int targetBInZone = targetB.owningZone == prioritizedZone ? 1 : 0;

            if (prioritizeZone && targetAInZone != targetBInZone)
            {
                return targetBInZone - targetAInZone;
            }

            int targetAStoreDist = Mathf.RoundToInt((targetA.target.GetPosInGrid() - pos).magnitude);
            int targetBStoreDist = Mathf.RoundToInt((targetB.target.GetPosInGrid() - pos).magnitude);

            int distDiff = targetAStoreDist - targetBStoreDist;

            // For two close targets, higher storagePriority wins, then the smaller remaining free
            // capacity, then the larger dump weight, then the nearer target. Otherwise the nearer
            // one wins. For example, with the setting at 5, distances 10 and 12 count as close, so
            // priority decides.
            if (Mathf.Abs(distDiff) < subStoreDist)
            {
                if (targetA.storagePriority != targetB.storagePriority)
                {
                    return targetB.storagePriority - targetA.storagePriority;
                }

                int afterDumpWeightDiff = targetA.remainingAfterDumpWeight - targetB.remainingAfterDumpWeight;

                if (afterDumpWeightDiff == 0)
                {
                    afterDumpWeightDiff = targetB.weight - targetA.weight;
                }

                if (afterDumpWeightDiff == 0)
                {
                    return distDiff;
                }

                return Math.Sign(afterDumpWeightDiff);
            }
            return distDiff;
        });
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<ResourceCostTuple> productionLeftToStoreAway = AIAgent.GetRemainingProduction();

        Vector3Int pos = AIAgent.GetPosInGrid();
        List<DumpTarget> utilityList = new List<DumpTarget>();

        foreach (IAITargetable target in allTargets)
        {
            // Only targets that can take at least one item become candidates.
            if (GetPossibleDumpAmount(target, productionLeftToStoreAway, out int dump, out int storagePriority, out int remainingAfterDumpWeight))
            {
                utilityList.Add(new DumpTarget
                {
                    target = target,
                    weight = dump,
                    storagePriority = storagePriority,
                    remainingAfterDumpWeight = remainingAfterDumpWeight,
                    owningZone = (target as Structure)?.GetOwningZone()
                });
            }
        }

        Zone prioritizedZone = null;

        // When the last goal is a zone goal whose zone has prioritizeStorage set, storages in that
        // zone are sorted first.
        if(this.AIAgent.lastGoal != null)
        {
            if (this.AIAgent.lastGoal.IsZoneGoal())
            {
                Zone zone = this.AIAgent.lastGoal.GetZone();

                if (zone != null && zone.prioritizeStorage)
                {
                    prioritizedZone = zone;
                }
            }
        }

        SortDumpTargets(utilityList, pos, prioritizedZone);

        List<IAITargetable> validTargets = new List<IAITargetable>();
        
        foreach (DumpTarget dumpTarget in utilityList)
        {
            validTargets.Add(dumpTarget.target);
        }

        return validTargets;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Store-away activities do not reserve access points at their targets.
        return false;
    }
}
