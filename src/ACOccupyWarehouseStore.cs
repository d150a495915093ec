/*
 * Lets an agent of the ruling organization staff a warehouse store while the village is open and
 * the warehouse has something to sell. TryCalculateContext gates planning on opening hours, stock
 * and ruling status. It then offers the nearest live target store that is free or already held by
 * this agent. ShouldStandInStore repeats the hours and stock checks and adds zone and removal
 * checks, to decide whether an agent already in the store keeps standing there.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACOccupyWarehouseStore : OccupyStoreActivity
{
    public ACOccupyWarehouseStore(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (!MarketManager.instance.IsValidVillageOpeningHours())
        {
            return null;
        }

        // Stock counts as either a positive local or caravan sell amount, or a butcherable or
        // corpse animal on sale.
        if (!HasResourceForSale() && !MarketManager.instance.WarehouseIsSellingButcherableOrCorpseAnimal())
        {
            return null;
        }

        ActiveOrganization activeOrganization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        if (!activeOrganization.IsRulingOrganization())
        {
            return null;
        }

        Vector3Int agentPos = AIAgent.GetPosInGrid();

        //Pick the closest store that is free or already occupied by this agent.
        List<IAITargetable> sortedTargets = SortTargetsByDistance(activityTargets, agentPos);

        foreach (IAITargetable target in sortedTargets)
        {
            Structure targetStructure = (Structure)target;

            StructureBehavior.StoreBehavior storeBehavior = targetStructure.GetStructureBehavior() as StructureBehavior.StoreBehavior;

            if (targetStructure.IsMarkedForRemoval())
            {
                continue;
            }

            // A store this agent already occupies stays eligible, so replanning does not make it
            // abandon its own post.
            if (storeBehavior.GetOccupier() == AIAgent || storeBehavior.GetOccupier() == null)
            {
                return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }

    /// <summary>
    /// Each list index is cast straight to ResourceName, so both market data lists must be ordered
    /// like that enum. The method returns true at the first positive sell amount found in either
    /// list.
    /// </summary>
    private bool HasResourceForSale()
    {
        for (int i = 0; i < MarketManager.instance.warehouseResourceLocalMarketData.Count; i++)
        {
            if (MarketManager.instance.GetLocalWarehouseSellAmount((ResourceName)i) > 0)
            {
                return true;
            }
        }

        for (int i = 0; i < MarketManager.instance.warehouseResourceCaravanMarketData.Count; i++)
        {
            if (MarketManager.instance.GetCaravanWarehouseSellAmount((ResourceName)i) > 0)
            {
                return true;
            }
        }

        return false;
    }


    protected override bool ShouldStandInStore(StructureBehavior.StoreBehavior currentStore, ActiveOrganization activeOrganization)
    {
        if (!MarketManager.instance.IsValidVillageOpeningHours())
        {
            return false;
        }

        if (!HasResourceForSale() && !MarketManager.instance.WarehouseIsSellingButcherableOrCorpseAnimal())
        {
            return false;
        }

        // A store that has lost its owning zone stops being staffed.
        if (currentStore.GetStructure().GetOwningZone() == null)
        {
            return false;
        }

        if (currentStore.GetStructure().IsMarkedForRemoval())
        {
            return false;
        }

        return true;
    }
}
