/*
 * Plans and keeps an NPC at one of its organization's stores in a marketplace during village
 * opening hours. TryCalculateContext checks in a fixed order. It refuses ruling organizations,
 * organizations with nothing to sell, and those that already have another seller. A market store
 * that already holds inventory is taken with an empty resource list. Only after that are stores
 * filled through CreateEdgeForStore: first the store the agent occupies, then the one
 * GetBestMarketStore returns. ShouldStandInStore keeps the agent in place while the store is in a
 * marketplace and either holds goods or no other relevant store has an occupier.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Basic stay in store in markets
/// </summary>
public class ACOccupyMarketStore : ACOccupyStoreByVillageOrganization {
    public ACOccupyMarketStore(AIAgent aiAgent, ActivitySFXData sfxData,List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment) {
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        if (!MarketManager.instance.IsValidVillageOpeningHours()) {
            return null;
        }
        ActiveOrganization activeOrganization = ((ActiveNPC) AIAgent.AIAgentType).GetActiveOrganization();
        if (activeOrganization.IsRulingOrganization()) {
            // Ruling organization cannot occupy target
            return null;
        }

        if (!HasThingsToSell(activeOrganization)) {
            return null;
        }

        if (HasOtherExistingOrPlannedSeller(activeOrganization)) {
            return null;
        }
        
        // A store that already holds inventory needs no restocking, so the edge carries an empty
        // resource list.
        IAITargetable targetWithInventory = TryGetMarketStoreWithInventory(activeOrganization);
        if (targetWithInventory != null) {
            return new GOAPPlanner.GOAPEdge(this, targetWithInventory, new List<ResourceCostTuple>(), 
                null, stateEffects, statePreconditions, node, weight);
        }

        if (!HasRemainingSellListOrSellConditons(activeOrganization)) {
            return null;
        }
        
        // If the agent already occupies a market store, that store is refilled instead of
        // searching for another.
        if (IsOccupyingMarketStore(activeOrganization)) {
            return CreateEdgeForStore(activeOrganization, 
                this.AIAgent.occupiedTargetable as Structure, node, false);
        }
        
        // The best-store search runs only when activityTargets is empty; otherwise no edge is
        // offered.
        if (activityTargets.Count > 0) {
            return null;
        }

        IAITargetable targetStore = GetBestMarketStore(activeOrganization);
        if (targetStore != null) {
            return CreateEdgeForStore(activeOrganization, targetStore as Structure, node, false);
        }

        return null;
    }

    protected override bool ShouldStandInStore(StructureBehavior.StoreBehavior currentStore, ActiveOrganization activeOrganization) {
        if (!MarketManager.instance.IsValidVillageOpeningHours()) { // is closed for the evening
            return false;
        }
        
        Zone zone = currentStore.GetStructure().GetOwningZone();
        if (zone == null || !(zone.GetZoneBehaviour() is ZoneBehaviors.MarketplaceBehavior)) {
            return false;
        }
        
        if (currentStore.GetStructure().IsMarkedForRemoval()) {
            return false;
        }
        
        // Any positive non-money stock in the store keeps the agent standing, and the seller
        // checks below are not reached.
        foreach (KeyValuePair<ResourceName, Resource> keyValue in currentStore.GetStructure().GetInventory().GetExistingResourceContent()) {
            if (keyValue.Value.GetAmount() <= 0) {
                continue;
            }
            if (keyValue.Key == ResourceName.Money) {
                continue;
            }

            return true;
        }

        if (!HasThingsToSell(activeOrganization)) {
            return false;
        }

        List<StructureBehavior.StoreBehavior> marketBehaviors = new List<StructureBehavior.StoreBehavior>();
        IAITargetable structureHere = currentStore.GetStructure();
        bool occupiedExists = false;
        // Collects the other target stores and notes whether any store in the same zone has an
        // occupier.
        foreach (IAITargetable iaiTargetable in allTargets) {
            if (iaiTargetable != structureHere) {
                Structure marketTarget = (Structure) iaiTargetable;
                marketBehaviors.Add(marketTarget.GetStructureBehavior() as StructureBehavior.StoreBehavior);
                if (marketTarget.GetOwningZone() == zone && ((StructureBehavior.StoreBehavior) marketTarget.GetStructureBehavior()).GetOccupier() != null) {
                    occupiedExists = true;
                }
            }
        }

        // The zone check above already makes this a marketplace. The agent leaves if any other
        // store of its organization in marketStores has an occupier, or if any other target store
        // does.
        if (zone.GetZoneBehaviour() is ZoneBehaviors.MarketplaceBehavior) {
            foreach (KeyValuePair<Zone, List<StructureBehavior.StoreBehavior>> keyVal in MarketManager.instance.marketStores) {
                foreach (StructureBehavior.StoreBehavior structureBehavior in keyVal.Value) {
                    if (structureBehavior.GetOwningOrganization() == activeOrganization && 
                        structureBehavior.GetOccupier() != null && structureBehavior != currentStore) {
                        return false;
                    }
                }
            }

            foreach (StructureBehavior.StoreBehavior structureBehavior in marketBehaviors) {
                if (structureBehavior.GetOccupier() != null) {
                    return false;
                }
            }

            return true;
        }
        return !occupiedExists;
    }
}
