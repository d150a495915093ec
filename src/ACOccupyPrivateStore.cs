/*
 * Plans and keeps an NPC at its organization's private storefront during village opening hours.
 * This happens only when no market store already holds the organization's inventory. Planning
 * prefers a storefront that already has goods or was opened as private. Next it tries the
 * storefront the agent already occupies, and then the nearest one.
 * ShouldStandInPrivateStoreByDemand decides whether staying is worthwhile. A store never opened as
 * private always qualifies. An opened store needs the agent within trading range, plus either a
 * recent sale or a nearby buyer among its reservers. The same test gates the plan edges and ends
 * the stay in ShouldStandInStore.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Basic stay in private storefront store
/// </summary>
public class ACOccupyPrivateStore : ACOccupyStoreByVillageOrganization {
    public ACOccupyPrivateStore(AIAgent aiAgent, ActivitySFXData sfxData,List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment) {
    }

    /// <summary>
    /// Distances are compared as squares. Example: a max trade distance of 10 becomes 100. An agent
    /// offset by (6, 8, 0) has sqrMagnitude 100, which is not beyond the limit, so it passes this
    /// check.
    /// </summary>
    private bool ShouldStandInPrivateStoreByDemand(ActiveOrganization family, Structure storeStructure) {
        if (!((StructureBehavior.StoreBehavior) storeStructure.GetStructureBehavior()).HasBeenOpenedAsPrivate()) {
            return true;
        }

        Vector3Int storePosition = storeStructure.GetPosInGrid();
        float sqrMaxTradeDistance = MarketManager.instance.marketData.privateStorefrontSellerMaxDistance;
        sqrMaxTradeDistance *= sqrMaxTradeDistance;
        if ((AIAgent.GetPosInGrid() - storePosition).sqrMagnitude > sqrMaxTradeDistance) {
            return false;
        }
        
        uint lastSoldTimestamp = family.GetLastSellTimestamp();
        // The configured stay window is converted from minutes to seconds with 60u. While
        // TimestampIsDeltaTimeAgo returns false for the last sale timestamp, the agent stays.
        if (!WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastSoldTimestamp,
                MarketManager.instance.marketData.privateStoreStayTimeAfterLastSellMinutes * 60u)) {
            return true;
        }

        float sqrBuyerDistanceTrigger = MarketManager.instance.marketData.privateStorefrontBuyerDistanceTrigger;
        sqrBuyerDistanceTrigger *= sqrBuyerDistanceTrigger;
        
        // Otherwise staying needs another reserver of the store within the buyer trigger distance;
        // the agent itself is skipped.
        List<AIAgent> reservers = storeStructure.GetReservers();
        foreach (AIAgent reserver in reservers) {
            if (reserver == AIAgent) {
                continue;
            }

            if ((reserver.GetPosInGrid() - storePosition).sqrMagnitude <= sqrBuyerDistanceTrigger) {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// When demand says not to stay, an edge is still built if CreateEdgeForStore finds goods to
    /// move. The flag only rejects an empty resource list.
    /// </summary>
    private GOAPPlanner.GOAPEdge TryCreateEdgeIfShouldOccupyOrSetupWithFill(ActiveOrganization family, Structure storeStructure, GOAPPlanner.GOAPNode node) {
        bool failIfNothingToStore = !ShouldStandInPrivateStoreByDemand(family, storeStructure);
        
        // Clergy organizations never get a restocking list. They get an empty-list edge when
        // demand allows it, and no edge otherwise.
        if (family.IsClergyOrganization()) {
            if (failIfNothingToStore) {
                return null;
            }
            return new GOAPPlanner.GOAPEdge(this, storeStructure, new List<ResourceCostTuple>(), 
                null, stateEffects, statePreconditions, node, weight);
        }
        
        return CreateEdgeForStore(family, storeStructure, node, failIfNothingToStore);
    }

    /// <summary>
    /// Used for a store that already has goods or was opened as private, so nothing is restocked
    /// and the demand test alone decides.
    /// </summary>
    private GOAPPlanner.GOAPEdge TryCreateEdgeIfShouldOccupyOrSetupWithoutFill(ActiveOrganization family,
        Structure storeStructure, GOAPPlanner.GOAPNode node) {
        if (ShouldStandInPrivateStoreByDemand(family, storeStructure)) {
            return new GOAPPlanner.GOAPEdge(this, storeStructure, new List<ResourceCostTuple>(), 
                null, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    /// <summary>
    /// Returns the first activity target, in list order, that is not marked for removal and either
    /// holds goods to sell or has been opened as private.
    /// </summary>
    private IAITargetable TryGetPrivateStoreWithInventoryOrOpened(ActiveOrganization family) {
        foreach (IAITargetable privateTarget in activityTargets) {
            Structure structure = privateTarget as Structure;
            if (structure.IsMarkedForRemoval()) {
                continue;
            }
            StructureBehavior.StoreBehavior privateStore = structure.GetStructureBehavior() as StructureBehavior.StoreBehavior;
            if (privateStore.HasInventoryToSell()) {
                return privateTarget;
            }

            if (privateStore.HasBeenOpenedAsPrivate()) {
                return privateTarget;
            }
        }

        return null;
    }

    private bool IsOccupyingPrivateStore(ActiveOrganization family) {
        Structure occupied = this.AIAgent.occupiedTargetable as Structure;
        return occupied != null && !occupied.IsMarkedForRemoval() && occupied.GetStructureBehavior() is StructureBehavior.StoreBehavior 
               && activityTargets.Contains(occupied);
    }

    /// <summary>
    /// Picks the nearest storefront by squared grid distance and skips any marked for removal.
    /// Returns null when none remain.
    /// </summary>
    private IAITargetable GetBestPrivateStore(ActiveOrganization family) {
        Vector3Int positionOfNPC = AIAgent.GetPosInGrid();
        List<IAITargetable> targets = activityTargets;

        StructureBehavior.StoreBehavior minDistanceBehavior = null;
        float minDistance = float.MaxValue;
        foreach (IAITargetable marketTarget in targets) {
            Structure structure = marketTarget as Structure;
            if (structure.IsMarkedForRemoval()) {
                continue;
            }
            int currDistanceSqr = (positionOfNPC - structure.GetPosInGrid()).sqrMagnitude;
            StructureBehavior.StoreBehavior storeBehavior = structure.GetStructureBehavior()
                as StructureBehavior.StoreBehavior;
            // Strict less-than keeps the earlier target when distances tie.
            if (currDistanceSqr < minDistance) {
                minDistanceBehavior = storeBehavior;
                minDistance = currDistanceSqr;
            }
        }
        
        return minDistanceBehavior?.GetStructure();
    }
    
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        if (!MarketManager.instance.IsValidVillageOpeningHours()) {
            return null;
        }
        
        ActiveOrganization activeOrganization = ((ActiveNPC) AIAgent.AIAgentType).GetActiveOrganization();
        if (activeOrganization.IsRulingOrganization()) {
            // Ruling household cannot sell
            return null;
        }
        
        if (!HasThingsToSell(activeOrganization)) {
            return null;
        }

        if (HasOtherExistingOrPlannedSeller(activeOrganization)) {
            return null;
        }
        
        // If a market store already holds the organization's inventory, this activity offers no
        // edge.
        if (TryGetMarketStoreWithInventory(activeOrganization) != null) {
            return null;
        }

        // An existing stocked or opened storefront is used without restocking, and only if the
        // demand test says to stay.
        IAITargetable targetStructure = TryGetPrivateStoreWithInventoryOrOpened(activeOrganization);
        if (targetStructure != null) {
            return TryCreateEdgeIfShouldOccupyOrSetupWithoutFill(activeOrganization, targetStructure as Structure, node);
        }
        
        // A restocking edge is considered only from here on: first for the storefront already
        // occupied, then for the nearest one.
        if (!HasRemainingSellListOrSellConditons(activeOrganization)) {
            return null;
        }

        if (IsOccupyingPrivateStore(activeOrganization)) {
            return TryCreateEdgeIfShouldOccupyOrSetupWithFill(activeOrganization, 
                this.AIAgent.occupiedTargetable as Structure, node);
        }

        IAITargetable bestStore = GetBestPrivateStore(activeOrganization);
        if (bestStore != null) {
            return TryCreateEdgeIfShouldOccupyOrSetupWithFill(activeOrganization, bestStore as Structure, node);
        }

        return null;
    }

    protected override bool ShouldStandInStore(StructureBehavior.StoreBehavior currentStore, 
        ActiveOrganization activeOrganization) {
        if (!MarketManager.instance.IsValidVillageOpeningHours()) { // is closed for the evening
            return false;
        }
        
        Zone zone = currentStore.GetStructure().GetOwningZone();
        // The store's zone must be owned by this same organization.
        if (zone == null || !zone.IsOwned() || zone.GetZoneTenure().GetOwner() != activeOrganization) {
            return false;
        }
        
        if (currentStore.GetStructure().IsMarkedForRemoval()) {
            return false;
        }

        // The demand test makes the agent leave once it is out of trading range, or once the sale
        // window has lapsed with no buyer nearby.
        if (!ShouldStandInPrivateStoreByDemand(activeOrganization, currentStore.GetStructure())) {
            return false;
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
        
        // In a marketplace zone, the agent leaves if any other store of its organization in
        // marketStores has an occupier, or if any other target store does. In any other zone, it
        // leaves only if another target in the same zone has an occupier.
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
