/*
 * Decides whether a village organization, passed in as the family, needs this agent to sell at a
 * market store, and which store it should use. Most helpers scan
 * MarketManager.instance.marketStores, which groups store behaviours by zone. They skip structures
 * marked for removal and compare each store's owning organization with the family.
 * HasOtherExistingOrPlannedSeller also walks the base activity's activityTargets. No helper keeps
 * state between calls, so they can be called in any order.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACOccupyStoreByVillageOrganization : OccupyStoreActivity
{
    protected ACOccupyStoreByVillageOrganization(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
    }

    /// <summary>
    /// Short-circuits left to right: a non-empty remainingSellDict is enough, and only then are the
    /// animal or corpse check and the builder zone check consulted.
    /// </summary>
    protected bool HasThingsToSell(ActiveOrganization activeOrganization)
    {
        return activeOrganization.remainingSellDict.Count > 0 || activeOrganization.HasAnimalOrCorpseToSell() || activeOrganization.HasBuilderZone();
    }

    /// <summary>
    /// True when someone other than this agent already sells for the family or is planned to. The
    /// first loop treats any live target store as a seller if another agent occupies it, whoever
    /// owns it, or if a family member is planned for it. The second loop counts family-owned market
    /// stores only when another agent occupies them. It counts other organizations' stores only
    /// when they are unoccupied but planned for a family member.
    /// </summary>
    protected bool HasOtherExistingOrPlannedSeller(ActiveOrganization family)
    {
        foreach (IAITargetable structure in activityTargets)
        {
            if (structure is Structure store && !store.IsMarkedForRemoval())
            {
                StructureBehavior.StoreBehavior storeBehavior = store.GetStructureBehavior() as StructureBehavior.StoreBehavior;

                // An occupier equal to this agent is ignored, so the agent never counts itself as
                // a competing seller.
                if (storeBehavior.GetOccupier() != null && storeBehavior.GetOccupier() != AIAgent)
                {
                    return true;
                }

                if (StoreHasPlannedFamilyMember(storeBehavior.GetStructure(), family))
                {
                    return true;
                }
            }
        }

        foreach (KeyValuePair<Zone, List<StructureBehavior.StoreBehavior>> marketStorePair in MarketManager.instance.marketStores)
        {
            foreach (StructureBehavior.StoreBehavior storeBehavior in marketStorePair.Value)
            {
                if (storeBehavior.GetStructure().IsMarkedForRemoval())
                {
                    continue;
                }

                ActiveOrganization owningOrganization = storeBehavior.GetOwningOrganization();

                if (owningOrganization == family)
                {
                    //Someone already occupies this store. 
                    if (storeBehavior.GetOccupier() != null && storeBehavior.GetOccupier() != AIAgent)
                    {
                        return true;
                    }
                }
                else
                {
                    // An unoccupied store of another organization still counts when a family
                    // member is planned for it.
                    if (storeBehavior.GetOccupier() == null && StoreHasPlannedFamilyMember(storeBehavior.GetStructure(), family))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first live family-owned store with inventory, in dictionary iteration order
    /// rather than by distance, or null when there is none.
    /// </summary>
    protected IAITargetable TryGetMarketStoreWithInventory(ActiveOrganization family)
    {
        foreach (KeyValuePair<Zone, List<StructureBehavior.StoreBehavior>> marketStorePair in MarketManager.instance.marketStores)
        {
            foreach (StructureBehavior.StoreBehavior storeBehavior in marketStorePair.Value)
            {
                Structure store = storeBehavior.GetStructure();

                if (store.IsMarkedForRemoval())
                {
                    continue;
                }

                ActiveOrganization owningOrganization = storeBehavior.GetOwningOrganization();

                if (owningOrganization == family && storeBehavior.HasInventoryToSell())
                {
                    return store;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Tests the same three conditions as HasThingsToSell, but evaluates all three into locals
    /// before combining them.
    /// </summary>
    protected bool HasRemainingSellListOrSellConditons(ActiveOrganization family)
    {
        bool hasSellAmount = family.remainingSellDict.Count > 0;
        bool hasAnimalOrCorpseToSell = family.HasAnimalOrCorpseToSell();
        bool hasBuilderZone = family.HasBuilderZone();

        return hasSellAmount || hasAnimalOrCorpseToSell || hasBuilderZone;
    }

    /// <summary>
    /// Being inside a family-owned store is not enough: the store's behaviour must also appear in
    /// one of the market lists, otherwise the result is false.
    /// </summary>
    protected bool IsOccupyingMarketStore(ActiveOrganization family)
    {
        Structure occupiedStructure = AIAgent.occupiedTargetable as Structure;

        //Is this agent occupying a market store owned by the family.
        if (occupiedStructure != null && !occupiedStructure.IsMarkedForRemoval() && occupiedStructure.GetStructureBehavior() is StructureBehavior.StoreBehavior storeBehavior && storeBehavior.GetOwningOrganization() == family)
        {
            foreach (KeyValuePair<Zone, List<StructureBehavior.StoreBehavior>> marketStorePair in MarketManager.instance.marketStores)
            {
                if (marketStorePair.Value.Contains(storeBehavior))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A live family-owned store wins as soon as the scan reaches it, whatever its distance.
    /// Failing that, the result is the nearest store with no occupier and no reservers or planned
    /// reservers, or null. Distance is squared grid distance: an agent at (0,0) and a store at
    /// (3,4) give 25.
    /// </summary>
    protected IAITargetable GetBestMarketStore(ActiveOrganization family)
    {
        var agentPos = AIAgent.GetPosInGrid();
        var marketStores = MarketManager.instance.marketStores;
        StructureBehavior.StoreBehavior bestStore = null;
        float bestDist = float.MaxValue;

        foreach (KeyValuePair<Zone, List<StructureBehavior.StoreBehavior>> marketPair in marketStores)
        {
            foreach (StructureBehavior.StoreBehavior store in marketPair.Value)
            {
                if (store.GetStructure().IsMarkedForRemoval())
                {
                    continue;
                }

                // The distance is computed for every live store but only matters in the branch for
                // stores of other organizations.
                int dist = (agentPos - store.GetStructure().GetPosInGrid()).sqrMagnitude;
                ActiveOrganization owningOrganization = store.GetOwningOrganization();

                if (owningOrganization == family)
                {
                    // A family store wins at once, so the search ends here.
                    return store.GetStructure();
                }
                else if (dist < bestDist && store.GetOccupier() == null && !store.GetStructure().IsOrHasPlannedReservers(null))
                {
                    // Because the comparison is strict, the first store found at a tied distance
                    // is kept.
                    bestStore = store;
                    bestDist = dist;
                }
            }
        }

        return bestStore?.GetStructure();
    }
}
