/*
 * Base for activities in which an NPC carries resources from its organization's stock to another
 * party. CreateEdgeForPaying caps each owed amount by what the organization and the NPC hold and
 * by the NPC's free carrying capacity. GetValidTargetsForDeliveringResources lists storage
 * structures in owned zones, sorted by StoreAwayActivity's rules, followed by up to five walkable
 * tiles of the nearest owned zone. GetExecutionCost prices these two target kinds differently, one
 * as a whole drop and one as what the storage can take.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PayActivity : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } } //Because we pay

    public PayActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        weight = 4;
        // Paying needs no profession, so any NPC can take these steps.
        requiresProfession = false;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Amounts are capped in dictionary order and share one capacity budget. For example, 10 Wood
    /// owed, 6 free in the organization and 2 on the NPC gives 8. At weight 3 with 20 free capacity
    /// the cap is 20/3 = 6, so 6 is paid and 2 capacity is left for the next resource.
    /// </summary>
    protected GOAPPlanner.GOAPEdge CreateEdgeForPaying(GOAPPlanner.GOAPNode node, ActiveNPC npc, ActiveOrganization activeOrganization, Dictionary<ResourceName, int> taxedResources, ActiveOrganization activeOrganizationTarget = null)
    {
        //Check if the active organization has enough resources to pay the taxes for.
        //The agents should pay up to the amount possible, will pay the amount it can afford.

        if (taxedResources.Count == 0)
        {
            return null;
        }

        IInventoryView organizationInventory = activeOrganization.GetOrganizationInanimateCollection(false).GetInventory();
        IInventoryView npcInventory = npc.GetInventory();
        int inventoryRemainingCapacity = npc.GetInventory().GetFreeCapacity();

        List<ResourceCostTuple> productionToBePaid = new List<ResourceCostTuple>();

        foreach (KeyValuePair<ResourceName, int> taxedResourcePair in taxedResources)
        {
            int resourceWeight = EconomyManager.instance.GetResourceWeight(taxedResourcePair.Key);

            int agentInventoryAmount = organizationInventory.GetFreeResourceAmount(taxedResourcePair.Key) + npcInventory.GetFreeResourceAmount(taxedResourcePair.Key);

            int actualAmount = Mathf.Min(taxedResourcePair.Value, agentInventoryAmount);

            // Weightless resources skip the capacity cap, which also avoids dividing by zero.
            if (resourceWeight != 0)
            {
                actualAmount = Mathf.Min(actualAmount, inventoryRemainingCapacity / resourceWeight);
            }

            // Resources that cannot be paid at all are left out of the edge. If none remain, the
            // method returns null.
            if (actualAmount > 0)
            {
                productionToBePaid.Add(new ResourceCostTuple(taxedResourcePair.Key, actualAmount));
                inventoryRemainingCapacity -= actualAmount * resourceWeight;
            }
        }

        if (productionToBePaid.Count > 0)
        {
            // The optional target organization travels on the edge, where the service fee activity
            // later reads it back from its plan step.
            return new GOAPPlanner.GOAPEdge(this, AIAgent, productionToBePaid, productionToBePaid, stateEffects, statePreconditions, node, weight, null, null, activeOrganizationTarget);
        }

        return null;
    }

    public static List<IAITargetable> GetValidTargetsForDeliveringResources(List<Zone> zones, AIAgent AIAgent)
    {
        // An empty zone list gives null, not an empty list.
        if (zones.Count == 0)
        {
            return null;
        }

        Vector3Int agentPos = AIAgent.GetPosInGrid();

        Zone zoneTarget = null;
        int bestDistance = int.MaxValue;

        foreach (Zone zone in zones)
        {
            int distance = (agentPos - zone.zonePivot).sqrMagnitude;

            // Picks the owned zone whose pivot is nearest by squared distance. Because the
            // comparison is strict, the first zone keeps a tie.
            if (distance < bestDistance && zone.IsOwned())
            {
                bestDistance = distance;
                zoneTarget = zone;
            }
        }

        List<IAITargetable> zoneTargetables = new List<IAITargetable>();

        // Storage candidates come from every owned zone, not only the nearest one.
        foreach (Zone zone in zones)
        {
            if (zone.IsOwned())
            {
                zoneTargetables.AddRange(zone.GetTargetables());
            }
        }

        List<ResourceCostTuple> resourcesLeft = AIAgent.GetRemainingProduction();
        List<StoreAwayActivity.DumpTarget> validTargetData = new List<StoreAwayActivity.DumpTarget>();

        foreach (IAITargetable targetable in zoneTargetables)
        {
            if (targetable is Structure structure)
            {
                //These are the validity checks
                if (structure.GetStructureBehavior() is StructureBehavior.StandardStorageBehavior || structure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior || structure.GetStructureBehavior() is BarStorageStructureBehavior)
                {
                    // Only storages that can take part of the remaining production are kept. The
                    // out values feed the sort below.
                    if (StoreAwayActivity.GetPossibleDumpAmount(targetable, resourcesLeft, out int weight, out int storagePriority, out int remainingAfterDumpWeight))
                    {
                        StoreAwayActivity.DumpTarget dumpTarget = new StoreAwayActivity.DumpTarget()
                        {
                            target = targetable,
                            weight = weight,
                            storagePriority = storagePriority,
                            remainingAfterDumpWeight = remainingAfterDumpWeight
                        };

                        validTargetData.Add(dumpTarget);
                    }
                }
            }
        }

        // Sorted storages come first, and the tile fallbacks are appended after them.
        StoreAwayActivity.SortDumpTargets(validTargetData, agentPos);

        List<IAITargetable> validTargets = new List<IAITargetable>();

        foreach (StoreAwayActivity.DumpTarget dumpTarget in validTargetData)
        {
            validTargets.Add(dumpTarget.target);
        }

        //Also add some random walkable tiles of the closest owned zone
        if (zoneTarget != null)
        {
            int attempts = 0;
            int successfulAttempts = 0;

            List<Vector3Int> zoneTiles = new List<Vector3Int>(zoneTarget.GetZoneTiles());

            // Tiles are drawn at random without replacement. Drawing stops after 30 draws, after 5
            // walkable tiles, or when the zone runs out of tiles.
            while (zoneTiles.Count != 0 && attempts < 30 && successfulAttempts < 5)
            {
                int index = Random.Range(0, zoneTiles.Count);

                Vector3Int tilePos = zoneTiles[index];
                zoneTiles.RemoveAt(index);

                attempts++;

                if (WorldManager.instance.mapData[tilePos.x, tilePos.y].IsNPCWalkable())
                {
                    validTargets.Add(WorldManager.instance.mapData[tilePos.x, tilePos.y].locationTargetable);
                    successfulAttempts++;
                }
            }
        }

        // Null rather than an empty list signals that there is nowhere to pay.
        if (validTargets.Count == 0)
        {
            return null;
        }

        return validTargets;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // A tile target takes the whole remaining production in one drop, or null when nothing
        // remains.
        if (target is LocationTargetable)
        {
            List<ResourceCostTuple> remainder = AIAgent.GetRemainingProduction();

            if (remainder.Count != 0)
                return remainder;
            else
                return null;
        }


        // A storage target costs only what that structure can accept.
        return StoreAwayActivity.CalculateStoredItemsFromTarget(target, AIAgent);
    }
}
