/*
 * Plans and carries out buying one meal resource at an inn or celebration bar. Planning stops
 * early if the organization cannot spend in the inn or lacks enough unreserved gold coins for the
 * market price. Otherwise it builds a one-unit transaction at the nearest bar that is not in the
 * organization's own zone and has a free unit. Execution opens the bar's storage if it has an open
 * state, runs the reserved transaction after a timed wait, and blocks the bought resources in the
 * agent's inventory. It requires NPC_purchaseMeal to be true, sets it to false, and sets
 * NPC_collectedPurchasedMeal.
 */
using System.Collections;
using System.Collections.Generic;
using static Inventory;
using StructureBehavior;
using UnityEngine;

public class ACCollectContractedMealFromBar : ACCollectContractedResources
{
    /// <summary>
	/// Some activities should not be change by game difficulty.
	/// If so, set this to true.
	/// </summary>
	public override bool ActivityIsNotDifficultyScalable => true;

    private ResourceName resourceName;

    public ACCollectContractedMealFromBar(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName resourceName, int weight) : base(aiAgent, sfxData, bonusEquipments, resourceName.ToString())
    {
        this.weight = weight;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        this.resourceName = resourceName;
        resourcesProduced.Add(resourceName);
        AddStateEffect("NPC_collectedPurchasedMeal", true, true);
        AddStateEffect("NPC_purchaseMeal", false, true);
        AddStatePrecondition("NPC_purchaseMeal", true);
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACCollectContractedMealFromBar");
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Returns nothing when the parent edge is ACPurchaseMealFromBar, so this activity does not
        // follow that one in a plan.
        if (node.parentEdge != null && node.parentEdge.activity is ACPurchaseMealFromBar)
        {
            return null;
        }

        var ourOrg = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        if(!ourOrg.HasMoneyToSpendInInn())
        {
            return null;
        }

        int resourceAmount = ACPurchaseResources.GetNonReservedGoldCoins(ourOrg, this.AIAgent, node);
        // The gold check compares the market price with the coins not yet reserved. For example, a
        // price of 5 against 4 free coins ends planning with null.
        if (MarketManager.instance.GetMarketPrice(resourceName) > resourceAmount)
        {
            return null;
        }

        List<IAITargetable> results = new List<IAITargetable>();
        Vector3Int pos = this.AIAgent.GetPosInGrid();
        List<IAITargetable> availableBarsList = new List<IAITargetable>();
        foreach(var barBehaviour in VisitorManager.instance.availableInnBars)
        {
            availableBarsList.Add(barBehaviour.GetStructure());
        }
        Zone zone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        List<Structure> celebrationStructures;
        if (PublicCelebrationManager.instance.IsPublicCelebrationDay() && zone != null && PublicCelebrationManager.instance.publicCelebrationBarsByZone.TryGetValue(zone, out celebrationStructures))
        {
            availableBarsList.AddRange(celebrationStructures);
        }

        // For GRemoveHungerDesperate goals, this sort passes 0 as the distance argument instead of
        // the configured maximum bar distance used otherwise.
        if(node.GetGoal() is GRemoveHungerDesperate)
        {
            results.AddRange(SortTargetsByDistance(availableBarsList, pos, 0));
        }
        else
        {
            results.AddRange(SortTargetsByDistance(availableBarsList, pos, GameManager.instance.gameSettings.maxBarDistanceForPurchasingConsumables));
        }
        
        if (results.Count == 0)
        {
            return null;
        }

        foreach (var result in results)
        {
            var structure = result as Structure;
            var targetBar = structure.GetStructureBehavior() as BarStorageStructureBehavior;
            // The first bar in sorted order that lies outside the organization's zones and has a
            // free unit becomes the target, for one unit.
            if (!IsOwnedByOwnOrganization(targetBar, ourOrg) && ContextPlanningUtils.GetFreeAmountByPlannedAndReserved(structure, resourceName) > 0)
            {
                var transaction = new List<ResourceCostTuple>() { new ResourceCostTuple(resourceName, 1) };
                return new GOAPPlanner.GOAPEdge(this, targetBar.GetStructure(), transaction, transaction, stateEffects, statePreconditions, node, this.weight);
            }
        }
        return null;
    }

    private bool IsOwnedByOwnOrganization(BarStorageStructureBehavior bar, ActiveOrganization activeOrganization)
    {
        Zone zone = bar.GetStructure().GetOwningZone();
        return zone != null && zone.GetZoneOwner() == activeOrganization;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var structure = (this.activityExecutionTarget as Structure);
        StructureBehavior.StandardStorageBehavior storage = null;
        //In case the storage is a bar, we want to make sure it's open
        if (structure != null)
        {
            storage = structure.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            // Bar storages with an open state are opened before the wait and closed after it, even
            // when the wait was interrupted.
            if (storage != null && storage.HasOpenState())
            {
                storage.Open();
            }
        }
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false, null, true);
        if (!IsExecutionInterrupted())
        {	
            var purchaseTransaction = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(purchaseTransaction);
            if(executedSuccessfuly)
            {
                // After a successful transaction, each bought resource is blocked in the agent's
                // inventory by the bought amount.
                Inventory inv = (Inventory)AIAgent.GetInventory();
                foreach(var purchase in purchaseTransaction)
                {
                    inv.BlockResources(purchase.Key, purchase.Value);
                }
            }
        }
        if (storage != null && storage.HasOpenState())
        {
            storage.Close();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
