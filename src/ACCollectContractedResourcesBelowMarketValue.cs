/*
 * Plans a caravan-hour purchase of goods priced at or under a configured percentage-difference
 * threshold, bought from other village organizations and from the warehouse. TryCalculateContext
 * builds a target per resource, removes what earlier steps of the plan already bought, and totals
 * the available stock. It then ranks the purchase options and fills them greedily against the
 * agent's remaining carry weight and unreserved gold. GetRemainingCarryWeight supplies the
 * starting weight budget by subtracting the node's open production and this activity's own earlier
 * consumptions along the parent chain. The chosen village and warehouse amounts go to
 * FinalizeEdgeForPurchase, which builds the planner edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debuffs;
using static GameManager;
using static IAIResourceFlowTarget;

public class ACCollectContractedResourcesBelowMarketValue : ACCollectContractedResourcesWithPurchase
{
    public ACCollectContractedResourcesBelowMarketValue(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
    {
        // Edges from this activity satisfy the NPC_purchaseBelowMarketValue state.
        AddStateEffect("NPC_purchaseBelowMarketValue", true, true);
    }

    /// <summary>
    /// Starts from free inventory capacity, subtracts the weight of every open goal production in
    /// the node's flow, then subtracts the consumption of each parent-chain edge that ran this same
    /// activity instance. The result can drop below zero; a negative budget gives a zero or
    /// negative buy limit later, so nothing is bought.
    /// </summary>
    private int GetRemainingCarryWeight (GOAPPlanner.GOAPNode node)
    {
        int remainingCarryWeight = AIAgent.GetInventory().GetFreeCapacity();
        foreach (KeyValuePair<ResourceName, GOAPPlanner.ResourceFlowItem> production in node.GetResourceFlow())
        {
            int amount = production.Value.goalProduction;
            // Example: 100 free capacity and an open goal of 5 units weighing 3 each leaves 85.
            remainingCarryWeight -= amount * EconomyManager.instance.GetResourceWeight(production.Key);
        }

        // Walks up to the root, where parentEdge is null and the loop ends.
        GOAPPlanner.GOAPEdge edge = node.parentEdge;
        while (edge != null)
        {
            if (edge.activity == this) //if this was executed earlier on a parent edge, the resources were already produced on their parentNode
            {
                foreach (ResourceCostTuple production in edge.consumption)
                {
                    int amount = production.second;
                    remainingCarryWeight -= amount * EconomyManager.instance.GetResourceWeight(production.first);
                }
            }

            edge = edge.parentNode.parentEdge;
        }

        return remainingCarryWeight;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Any contracted purchase collection on the parent edge blocks this edge, this class
        // included, so two purchase collections never sit on consecutive edges.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedResourcesWithPurchase)
        {
            return null;
        }

        // Below-market buying follows the caravan purchase hours, not the villager ones.
        if (!MarketManager.instance.IsValidCaravanPurchaseHour())
        {
            return null;
        }

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization org = activeNPC.GetActiveOrganization();
        // Amounts bought from village and warehouse by earlier steps of this plan; they are
        // subtracted from the targets below.
        Dictionary<ResourceName, int> alreadyBoughtDictVillage = GetAlreadyBoughtDictVillage(node);
        Dictionary<ResourceName, int> alreadyBoughtDictWarehouse = GetAlreadyBoughtDictWarehouse(node);

        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> resourceFlowsSnapshot = node.GetAllResourceFlows();
        // Spendable gold after reservations on this node; it shrinks as options are bought.
        int goldAmount = ACPurchaseResources.GetNonReservedGoldCoins(org, AIAgent, node);

        List<ResourceCostTuple> villageTargetAmounts = new List<ResourceCostTuple>();
        List<ResourceCostTuple> warehouseTargetAmounts = new List<ResourceCostTuple>();

        float pricePercentageDifferenceThreshold = MarketManager.instance.GetCaravanPricePercentageDifferenceThreshold();

        // A village target is the allowed caravan purchase amount when the base price difference
        // is at or under the threshold. A warehouse target is int.MaxValue when the warehouse
        // offers the resource at or under the threshold, so only stock, weight and gold limit
        // warehouse buys.
        foreach (ResourceName resourceName in EconomyManager.instance.GetCountableResources())
        {
            switch (resourceName)
            {
                // Money and Undefined are never purchase targets.
                case ResourceName.Money:
                case ResourceName.Undefined:
                    break;
                default:
                    float pricePercentageDifference = MarketManager.instance.GetBasePricePercentageDifference(resourceName);
                    int allowedAmount = MarketManager.instance.GetAllowedCaravanPurchaseAmount(resourceName);
                    if (pricePercentageDifference <= pricePercentageDifferenceThreshold && allowedAmount > 0)
                    {
                        villageTargetAmounts.Add(new ResourceCostTuple(resourceName, allowedAmount));
                    }

                    if (MarketManager.instance.GetCaravanWarehouseBasePricePercentageDifference(resourceName) <= pricePercentageDifferenceThreshold
                        && MarketManager.instance.IsWarehouseResourceOfferedToCaravan(resourceName))
                    {
                        warehouseTargetAmounts.Add(new ResourceCostTuple(resourceName, int.MaxValue));
                    }
                    break;
            }
        }

        HashSet<ResourceName> purchaseableVillageResources = new HashSet<ResourceName>();
        Dictionary<ResourceName, int> villageTargetAmountsDict = new Dictionary<ResourceName, int>();
        HashSet<ResourceName> purchaseableWarehouseResources = new HashSet<ResourceName>();
        Dictionary<ResourceName, int> warehouseTargetAmountsDict = new Dictionary<ResourceName, int>();
        int remainingCarryWeight = GetRemainingCarryWeight(node);
        Dictionary<ResourceName, int> villageAvailability = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> warehouseAvailability = new Dictionary<ResourceName, int>();
        // A resource becomes purchaseable, with a zero availability slot, only while its target
        // minus earlier purchases stays positive. For example, target 10 with 4 bought keeps 6 to
        // buy, while target 10 with 10 bought drops out.
        foreach (ResourceCostTuple villageTargetAmount in villageTargetAmounts)
        {
            int targetAmount = villageTargetAmount.second;
            if (alreadyBoughtDictVillage.TryGetValue(villageTargetAmount.first, out int alreadyBought))
            {
                targetAmount -= alreadyBought;
            }

            // Only process things where we need to purchase more
            if (targetAmount > 0)
            {
                purchaseableVillageResources.Add(villageTargetAmount.first);
                villageAvailability.Add(villageTargetAmount.first, 0);
            }

            // Used later on. The weights are accumulated here without regarding whether the object was purchased.
            // It doesn't matter since goods that were purchased during a previous activity are accounted for in the remaining weight.
            villageTargetAmountsDict.Add(villageTargetAmount.first, villageTargetAmount.second);
        }

        // Warehouse targets are filtered the same way.
        foreach (ResourceCostTuple warehouseTargetAmount in warehouseTargetAmounts)
        {
            int targetAmount = warehouseTargetAmount.second;
            if (alreadyBoughtDictWarehouse.TryGetValue(warehouseTargetAmount.first, out int alreadyBought))
            {
                targetAmount -= alreadyBought;
            }

            // Only process things where we need to purchase more
            if (targetAmount > 0)
            {
                purchaseableWarehouseResources.Add(warehouseTargetAmount.first);
                warehouseAvailability.Add(warehouseTargetAmount.first, 0);
            }

            // Used later on. The weights are accumulated here without regarding whether the object was purchased.
            // It doesn't matter since goods that were purchased during a previous activity are accounted for in the remaining weight.
            warehouseTargetAmountsDict.Add(warehouseTargetAmount.first, warehouseTargetAmount.second);
        }

        // Copies the market's seller set so that removing the agent's own organization leaves the
        // shared set untouched. Only sellers that are not caravan families add stock.
        HashSet<ActiveOrganization> sellingOrganizations = new HashSet<ActiveOrganization>(MarketManager.instance.sellingVillageOrganizations);
        sellingOrganizations.Remove(org);
        foreach (ActiveOrganization sellingOrganization in sellingOrganizations)
        {
            if (!sellingOrganization.baseOrganization.IsCaravanFamily())
            {
                AccumulateAvailabilityDict(sellingOrganization, purchaseableVillageResources, villageAvailability, resourceFlowsSnapshot);
            }
        }

        // Sums warehouse stock for the purchaseable warehouse resources, passing true where the
        // animal food variant passes false.
        AccumulateWarehouseAvailabilityDict(true, purchaseableWarehouseResources, warehouseAvailability, resourceFlowsSnapshot);

        // Each resource still worth buying gets its own option per side, so one resource can have
        // both a village and a warehouse option with separate prices.
        List<PurchaseOption> options = new List<PurchaseOption>();
        foreach (KeyValuePair<ResourceName, int> villageAvailabilityPair in villageAvailability)
        {
            float pricePercentageDifference = MarketManager.instance.GetBasePricePercentageDifference(villageAvailabilityPair.Key);
            options.Add(new PurchaseOption { resourceName = villageAvailabilityPair.Key,
                fromWarehouse = false, price = MarketManager.instance.GetMarketPrice(villageAvailabilityPair.Key),
                pricePercentageDiff = pricePercentageDifference});
        }

        foreach (KeyValuePair<ResourceName, int> warehouseAvailabilityPair in warehouseAvailability)
        {
            float pricePercentageDifference = MarketManager.instance.GetCaravanWarehouseBasePricePercentageDifference(warehouseAvailabilityPair.Key);
            options.Add(new PurchaseOption
            {
                resourceName = warehouseAvailabilityPair.Key,
                fromWarehouse = true,
                price = MarketManager.instance.GetCaravanWarehousePrice(warehouseAvailabilityPair.Key),
                pricePercentageDiff = pricePercentageDifference
            });
        }

        // Orders options by pricePercentageDiff from highest to lowest. Math.Sign is used because
        // casting a fractional difference to int would truncate small gaps to zero. Equal
        // differences put village (rank 1) before warehouse (rank 2); rank 3 never occurs here
        // because no option sets fromCaravan.
        options.Sort((PurchaseOption optionA, PurchaseOption optionB) => {
            if (optionA.pricePercentageDiff == optionB.pricePercentageDiff)
            {
                int rankA = 1;
                if (optionA.fromWarehouse)
                    rankA = 2;
                else if (optionA.fromCaravan)
                    rankA = 3;
                int rankB = 1;
                if (optionB.fromWarehouse)
                    rankB = 2;
                else if (optionB.fromCaravan)
                    rankB = 3;
                return rankA - rankB;
            }
            return Math.Sign(optionB.pricePercentageDiff - optionA.pricePercentageDiff);
        });

        int fillWeight = 0;
        Dictionary<ResourceName, int> alreadyBoughtVillageResources = new Dictionary<ResourceName, int>();
        HashSet<ResourceName> processedVillageResources = new HashSet<ResourceName>();
        Dictionary<ResourceName, int> alreadyBoughtWarehouseResources = new Dictionary<ResourceName, int>();
        HashSet<ResourceName> processedWarehouseResources = new HashSet<ResourceName>();
        List<ResourceCostTuple> purchasedRawResources = new List<ResourceCostTuple>();
        List<ResourceCostTuple> purchasedCaravanResources = new List<ResourceCostTuple>();
        // Greedy fill: each option buys as much as its target, stock, carry weight and gold allow
        // before the next option is considered.
        foreach (PurchaseOption option in options)
        {
            int alreadyBoughtAmount = 0;
            int targetAmount = 0;
            int currentAlreadyBought = 0;
            if (option.fromWarehouse)
            {
                // The plan's earlier purchase counts only the first time a resource is handled on
                // the warehouse side; after that, the running total in
                // alreadyBoughtWarehouseResources is used.
                if (alreadyBoughtDictWarehouse.TryGetValue(option.resourceName, out int boughtAmount) && !processedWarehouseResources.Contains(option.resourceName))
                {
                    alreadyBoughtAmount = boughtAmount;
                }

                warehouseTargetAmountsDict.TryGetValue(option.resourceName, out targetAmount);
                alreadyBoughtWarehouseResources.TryGetValue(option.resourceName, out currentAlreadyBought);
            }
            else
            {
                if (alreadyBoughtDictVillage.TryGetValue(option.resourceName, out int boughtAmount) && !processedVillageResources.Contains(option.resourceName))
                {
                    alreadyBoughtAmount = boughtAmount;
                }

                villageTargetAmountsDict.TryGetValue(option.resourceName, out targetAmount);
                alreadyBoughtVillageResources.TryGetValue(option.resourceName, out currentAlreadyBought);
            }

            // Example: target 10, 3 bought earlier in the plan and 0 so far here leaves 7.
            int remainingAmount = targetAmount - alreadyBoughtAmount - currentAlreadyBought;
            int availableAmount = 0;

            int unitWeight = EconomyManager.instance.GetResourceWeight(option.resourceName);
            if (remainingAmount > 0)
            {
                // Integer division caps the count by carry weight, so 25 weight left at 4 per unit
                // allows 6. Weightless resources have no weight cap.
                int maxBuyAmount = int.MaxValue;
                if (unitWeight != 0)
                    maxBuyAmount = remainingCarryWeight / unitWeight;
                Dictionary<ResourceName, int> availabilityDict = option.fromWarehouse ? warehouseAvailability : villageAvailability;
                availableAmount = Mathf.Min(maxBuyAmount, Mathf.Min(remainingAmount, availabilityDict[option.resourceName])); //not buying anymore than needed

                int affordAmount = int.MaxValue;
                // A zero price means gold never limits the amount.
                if (option.price != 0)
                {
                    affordAmount = goldAmount / option.price;
                }
                remainingAmount = Mathf.Min(affordAmount, availableAmount);
            }

            // When remainingAmount was not positive it passes through unchanged, so nothing is
            // bought, but the running totals below are still updated with that value.
            int remainingAmountPurchase = remainingAmount;

            if (option.fromWarehouse)
            {
                processedWarehouseResources.Add(option.resourceName);

                if (alreadyBoughtWarehouseResources.ContainsKey(option.resourceName))
                {
                    alreadyBoughtWarehouseResources[option.resourceName] += remainingAmountPurchase;
                }
                else
                {
                    // A resource's first entry also includes the plan's earlier purchase.
                    alreadyBoughtWarehouseResources.Add(option.resourceName, remainingAmountPurchase + alreadyBoughtAmount);
                }
            }
            else
            {
                processedVillageResources.Add(option.resourceName);

                if (alreadyBoughtVillageResources.ContainsKey(option.resourceName))
                {
                    alreadyBoughtVillageResources[option.resourceName] += remainingAmountPurchase;
                }
                else
                {
                    alreadyBoughtVillageResources.Add(option.resourceName, remainingAmountPurchase + alreadyBoughtAmount);
                }
            }

            // Only positive amounts become purchases: warehouse buys go to
            // purchasedCaravanResources and village buys to purchasedRawResources.
            if (remainingAmountPurchase > 0)
            {
                if (option.fromWarehouse)
                {
                    purchasedCaravanResources.Add(new ResourceCostTuple(option.resourceName, remainingAmountPurchase));
                    if (alreadyBoughtWarehouseResources.ContainsKey(option.resourceName))
                    {
                        alreadyBoughtWarehouseResources[option.resourceName] += remainingAmountPurchase;
                    }
                    else
                    {
                        alreadyBoughtWarehouseResources.Add(option.resourceName, remainingAmountPurchase);
                    }
                }
                else
                {
                    purchasedRawResources.Add(new ResourceCostTuple(option.resourceName, remainingAmountPurchase));
                    if (alreadyBoughtVillageResources.ContainsKey(option.resourceName))
                    {
                        alreadyBoughtVillageResources[option.resourceName] += remainingAmountPurchase;
                    }
                    else
                    {
                        alreadyBoughtVillageResources.Add(option.resourceName, remainingAmountPurchase);
                    }
                }

                // fillWeight counts units bought, while remainingCarryWeight and goldAmount drop
                // by weight and by cost.
                fillWeight += remainingAmountPurchase;
                remainingCarryWeight -= remainingAmountPurchase * unitWeight;
                goldAmount -= remainingAmountPurchase * option.price;
                // remainingAmountPurchase was copied from remainingAmount, so this fires only when
                // gold capped the amount below availableAmount. For example, 10 available but 4
                // affordable buys 4 and leaves the loop.
                if (remainingAmountPurchase == remainingAmount && remainingAmount != availableAmount)
                {
                    // Assumption for calculation: for each resource, we always purchase the max possible before going to the next one
                    break; //if we bought ONLY because of weight/gold and not because we needed this specific amount, then we break off the loop
                }
            }
        }


        // Warehouse purchases fill the second list slot, caravan purchases and caravan sellers are
        // empty, and the final flag is true, as in the warehouse accumulation above.
        return FinalizeEdgeForPurchase(purchasedRawResources, purchasedCaravanResources, new List<ResourceCostTuple>(), warehouseAvailability, sellingOrganizations, new HashSet<ActiveOrganization>(), resourceFlowsSnapshot, fillWeight, node, true);
    }
}
