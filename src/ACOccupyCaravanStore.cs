/*
 * Keeps an NPC at its organization's caravan store during caravan opening hours and plans what to
 * stock there. TryCalculateContext gets the store from the organization and refuses it when a
 * member of the same organization reserves it or another agent occupies it. Otherwise
 * CreateEdgeForStore builds the edge, whose resource list gives the stock the store should end up
 * holding. ShouldStandInStore keeps the NPC in place while the store holds non-money goods or the
 * organization still has something left to sell.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Basic stay in store at caravan
/// </summary>
public class ACOccupyCaravanStore : OccupyStoreActivity {
    public ACOccupyCaravanStore(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) {
    }
    
    /// <summary>
    /// Each tuple records the total the store should hold. Example: 4 free in the household plus 2
    /// on the agent gives 6. With 5 still to sell and 1 already stored, min(6, 5 - 1) = 4 is moved,
    /// and the tuple records 4 + 1 = 5.
    /// </summary>
    protected GOAPPlanner.GOAPEdge CreateEdgeForStore(ActiveOrganization activeOrganization, Structure structure,
            GOAPPlanner.GOAPNode node, bool familyHasStores) {
        IInventoryView householdInventory = activeOrganization.GetOrganizationInanimateCollection(false).GetInventory();
        IInventoryView storeInventory = structure.GetInventory();
        IInventoryView aiAgentInventory = AIAgent.GetInventory();
        
        List<ResourceCostTuple> autonomousResources = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> keyVal in activeOrganization.remainingSellDict) {
            // Ground resources are never stocked here, nor are resources whose market policy bars
            // caravans from selling.
            if (EconomyManager.instance.GetIsResourceGround(keyVal.Key)) {
                continue;
            }
            
            if (!EconomyManager.instance.resourceMarketPolicies[keyVal.Key].caravansAllowedToSell) {
                continue;
            }
            
            int householdFreeAmount = householdInventory.GetFreeResourceAmount(keyVal.Key);
            int aiAgentFreeAmount = aiAgentInventory.GetFreeResourceAmount(keyVal.Key);

            int toStoreAmount = householdFreeAmount + aiAgentFreeAmount;
            if (toStoreAmount <= 0) {
                continue;
            }
            
            int existingStoreAmount = storeInventory.GetFreeResourceAmount(keyVal.Key);
            // Caps the move at the remaining sell amount minus what the store already holds, so a
            // tuple's total never exceeds the remaining sell amount.
            toStoreAmount = Mathf.Min(toStoreAmount, keyVal.Value - existingStoreAmount);
            if (toStoreAmount <= 0) {
                continue;
            }
            
            autonomousResources.Add(new ResourceCostTuple(keyVal.Key, toStoreAmount + existingStoreAmount));
        }

        // Both calls in this class pass false, so an edge is returned here even when the list is
        // empty.
        if (familyHasStores && autonomousResources.Count == 0) {
            return null;
        }
        
        return new GOAPPlanner.GOAPEdge(this, structure, autonomousResources, null, stateEffects, statePreconditions, node, weight);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        if (!MarketManager.instance.IsValidCaravanOpeningHours()) {
            return null;
        }
        
        ActiveOrganization activeOrganization = ((ActiveNPC) AIAgent.AIAgentType).GetActiveOrganization();
        StructureBehavior.StoreBehavior planTarget = activeOrganization.GetCaravanStore();
        
        if (planTarget == null) {
            return null;
        }

        // The check does not skip this agent, so any current or planned reservation from its
        // organization blocks the edge.
        if (StoreHasPlannedFamilyMember(planTarget.GetStructure(), activeOrganization)) {
            return null;
        }
        
        // A store that already has goods to sell is taken when it is free or held by this agent,
        // even if remainingSellDict is empty.
        if (planTarget.HasInventoryToSell()) {
            if (planTarget.GetOccupier() == AIAgent || planTarget.GetOccupier() == null) {
                return CreateEdgeForStore(activeOrganization, planTarget.GetStructure(), node, false);
            }
        }

        // No need to store useless resources here
        if (activeOrganization.remainingSellDict.Count == 0) {
            return null;
        }
        
        if (planTarget != null) {
            if (planTarget.GetOccupier() == AIAgent || planTarget.GetOccupier() == null) {
                return CreateEdgeForStore(activeOrganization, planTarget.GetStructure(), node, false);
            }
        }

        return null;
    }

    protected override bool ShouldStandInStore(StructureBehavior.StoreBehavior currentStore, ActiveOrganization activeOrganization) {
        if (!MarketManager.instance.IsValidCaravanOpeningHours()) { // is closed for the evening
            return false;
        }
        foreach (KeyValuePair<ResourceName, Resource> keyValue in 
                 currentStore.GetStructure().GetInventory().GetAllowedResourceContent()) {
            if (keyValue.Value.GetAmount() <= 0) {
                continue;
            }
            if (keyValue.Key == ResourceName.Money) {
                continue;
            }

            return true;
        }

        // An empty store still keeps the agent standing while the organization has entries left to
        // sell.
        if (activeOrganization.remainingSellDict.Count != 0) {
            return true;
        }

        return false;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        if (!MarketManager.instance.IsValidCaravanOpeningHours()) {
            return null;
        }
        
        List<IAITargetable> targets = GetValidTargetByPlannedTarget();
        // Only the first planned target is tested for removal.
        if (targets != null && !((Structure) targets[0]).IsMarkedForRemoval()) {
            return targets;
        }
        return null;
    }
}
