/*
 * Base for activities in which an NPC occupies a store and stays there while the subclass's
 * ShouldStandInStore allows it. Subclasses plan with CreateEdgeForStore. Its resource list sets
 * the total each sellable resource should reach in the store. That total is bounded by wanted
 * stock, by household and agent holdings minus seasonal tax, and by remaining store capacity.
 * ExecuteActivitySteps first checks ownership and ShouldStandInStore. It then moves the agent onto
 * the target if needed and waits until the check fails or it is interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Basic stay in store
/// </summary>
public abstract class OccupyStoreActivity : AIActivity {
    /// <summary>
    /// Checked once before occupying and then every frame in ExecuteActivitySteps; returning false
    /// ends the stay.
    /// </summary>
    protected abstract bool ShouldStandInStore(StructureBehavior.StoreBehavior storeBehavior, ActiveOrganization activeOrganization);
    
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public OccupyStoreActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : 
            base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_occupyStore", true, true);
        weight = 4;
        requiresProfession = false;
    }

    public override string GetActivityGerund() {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Handling) + " " + 
               LocalizationManager.GetDisplayName(StructureName.Storefront);
    }

    /// <summary>
    /// True if any current or planned reserver belongs to the given organization; the agent itself
    /// is not skipped.
    /// </summary>
    protected bool StoreHasPlannedFamilyMember(Structure storeStructure, ActiveOrganization activeOrganization) {
        List<AIAgent> reservers = storeStructure.GetCurrentAndPlannedReservers();
        foreach (AIAgent reserver in reservers) {
            if (((ActiveNPC) reserver.AIAgentType).GetActiveOrganization() == activeOrganization) {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Accepts only storefronts in a zone that is neither a marketplace nor a caravan marketplace.
    /// Storefronts without a zone are rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable) {
        Structure structure = targetable as Structure;
        if (structure is { } storefront) {
            if (storefront.GetStructureAsset().structureName == StructureName.Storefront) {
                Zone zone = storefront.GetOwningZone();
                if (zone != null) {
                    if (!(zone.GetZoneBehaviour() is ZoneBehaviors.MarketplaceBehavior) && 
                        !(zone.GetZoneBehaviour() is ZoneBehaviors.CaravanMarketplaceBehavior)) { // Not in a market
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        if (!MarketManager.instance.IsValidVillageOpeningHours()) {
            return null;
        }
        
        List<IAITargetable> targets = GetValidTargetByPlannedTarget();
        // Only the first planned target is tested for removal.
        if (targets != null && !((Structure) targets[0]).IsMarkedForRemoval()) {
            return targets;
        }
        return null;
    }
    
    public override bool IsReservingAccessPoints(IAITargetable target) {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }

    protected GOAPPlanner.GOAPEdge CreateEdgeForStore(ActiveOrganization activeOrganization, Structure structure,
            GOAPPlanner.GOAPNode node, bool failIfNothingToStore) {
        FamilyInventoryCollection inventoryCollections = activeOrganization.GetOrganizationInanimateCollection(false);
        
        Dictionary<ResourceName, int> currentSeasonTax = activeOrganization.GetCurrentSeasonTaxedCollectionDeductedAllowedSellable();
        
        IInventoryView householdInventory = inventoryCollections.GetInventory();
        IInventoryView storeInventory = structure.GetInventory();
        IInventoryView aiAgentInventory = AIAgent.GetInventory();
        
        // Free capacity is shared across resources in dictionary iteration order, so earlier
        // resources can leave later ones no room.
        int storeRemainingSpace = storeInventory.GetFreeCapacity();
        List<ResourceCostTuple> autonomousResources = new List<ResourceCostTuple>();
        // Example for one resource: remaining sell 10 and wanted stock 6 give a cap of 6.
        // Household free 5 plus agent unblocked 3 minus tax 2 gives 6. At weight 2 with 8 free
        // capacity, min(4, 6) = 4. With 1 already stored, min(4, 6 - 1) = 4. The tuple records 4 +
        // 1 = 5, and capacity drops by 8 to 0.
        foreach (KeyValuePair<ResourceName, int> keyValue in activeOrganization.remainingSellDict) {
            if (EconomyManager.instance.GetIsResourceGround(keyValue.Key)) {
                continue;
            }

            int toKeepAmount = activeOrganization.GetWantedResourceStock(keyValue.Key);
            // The smaller of the remaining sell amount and the organization's wanted stock caps
            // the store's total.
            int toStoreAmount = Mathf.Min(keyValue.Value, toKeepAmount);
            if (toStoreAmount == 0) {
                continue;
            }
            
            currentSeasonTax.TryGetValue(keyValue.Key, out int taxAmount);
            
            // This resource's seasonal tax amount is subtracted from the household's free amount
            // plus the agent's unblocked amount.
            int householdFreeAmount = householdInventory.GetFreeResourceAmount(keyValue.Key) 
                                      + aiAgentInventory.GetUnblockedResourceAmount(keyValue.Key) - taxAmount;
            if (householdFreeAmount <= 0) {
                continue;
            }

            int resourceWeight = EconomyManager.instance.GetResourceWeight(keyValue.Key);
            // Weightless resources skip the capacity limit and never reduce storeRemainingSpace.
            if (resourceWeight != 0) {
                householdFreeAmount = Mathf.Min(storeRemainingSpace/resourceWeight, householdFreeAmount);
            }

            int existingStoreAmount = storeInventory.GetFreeResourceAmount(keyValue.Key);
            
            householdFreeAmount = Mathf.Min(householdFreeAmount, toStoreAmount - existingStoreAmount);
            if (householdFreeAmount <= 0) {
                continue;
            }
            
            autonomousResources.Add(new ResourceCostTuple(keyValue.Key, householdFreeAmount + existingStoreAmount));
            storeRemainingSpace -= householdFreeAmount * resourceWeight;
        }

        // With the flag false, an edge with an empty list is still returned.
        if (failIfNothingToStore && autonomousResources.Count == 0) {
            return null;
        }
        
        return new GOAPPlanner.GOAPEdge(this, structure, autonomousResources, null, stateEffects, statePreconditions, node, weight);
    }

    protected override IEnumerator ExecuteActivitySteps() {
        ActiveNPC activeNPC = (ActiveNPC) AIAgent.AIAgentType;
        ActiveOrganization family = activeNPC.GetActiveOrganization();
        StructureBehavior.StoreBehavior store = 
            (StructureBehavior.StoreBehavior) ((Structure) activityExecutionTarget).GetStructureBehavior();

        // Because && binds tighter than ||, the run fails when another organization owns the store
        // or when ShouldStandInStore already says no. An unowned store passes the ownership test.
        if (store.GetOwningOrganization() != null && 
            store.GetOwningOrganization() != family || !ShouldStandInStore(store, family)) {
            executedSuccessfuly = false;
            yield break;
        }
        
        // Occupancy is switched only when the agent occupies something other than the store, so an
        // agent already there is not moved.
        if (activityExecutionTarget != null && AIAgent.occupiedTargetable != activityExecutionTarget) {
            AIAgent.LeaveTargetable();
            AIAgent.OccupyTargetable(activityExecutionTarget, false);
        }

        while (!executionInterrupted && ShouldStandInStore(store, family)) {
            yield return null;
        }

        // Marked successful whether the loop stopped by interruption or because ShouldStandInStore
        // returned false.
        executedSuccessfuly = true;
    }
}
