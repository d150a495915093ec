/*
 * Abstract base for contracted collection that buys resources, with helpers that derived
 * activities use to plan purchases. Ancestor edges are walked to total what the plan has already
 * bought, overall or split by warehouse and non-warehouse sources. Availability is accumulated per
 * resource from the player warehouse or an organization's store, capped by free stock and reduced
 * by purchases already planned. FinalizeEdgeForPurchase builds one edge from a single source: the
 * warehouse first, then caravan sellers, then village sellers. An edge that buys less than the
 * total needed carries continueShoppingEffects instead of stateEffects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACCollectContractedResourcesWithPurchase : ACCollectContractedResources
{
    public struct PurchaseOption
    {
        public ResourceName resourceName;
        public bool fromWarehouse;
        public bool fromCaravan;
        public int price;
        public float pricePercentageDiff;
        public int pricePerWeight;
    }

    private List<Tuple<string, bool>> continueShoppingEffects;

    public ACCollectContractedResourcesWithPurchase(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix)
    {
        AddStateEffect("NPC_purchaseGroundResourceContract", false, true);
        AddStatePrecondition("NPC_purchaseGroundResourceContract", true);
        // Copies the effect list as it stands now. The two lists hold the same entries unless
        // effects are added to stateEffects after this copy, for example by a derived constructor.
        continueShoppingEffects = new List<Tuple<string, bool>>(stateEffects);

    }

    /// <summary>
    /// Walks from parentNode's edge up to the root and sums the production of every edge whose
    /// activity is any purchasing activity, not only this instance.
    /// </summary>
    protected Dictionary<ResourceName, int> GetAlreadyBoughtDict(GOAPPlanner.GOAPNode parentNode)
    {
        var dict = new Dictionary<ResourceName, int>();
        var parentEdge = parentNode.parentEdge;
        while (parentEdge != null)
        {
            if (parentEdge.activity is ACCollectContractedResourcesWithPurchase)
            {
                foreach (var resource in parentEdge.production)
                {
                    if (dict.ContainsKey(resource.first))
                    {
                        dict[resource.first] += resource.second;
                    }
                    else
                    {
                        dict.Add(resource.first, resource.second);
                    }
                }
            }
            parentEdge = parentEdge.parentNode.parentEdge;
        }
        return dict;
    }

    /// <summary>
    /// Same walk, counting only edges whose consumption target is a warehouse inventory collection.
    /// Summed with GetAlreadyBoughtDictVillage, it gives GetAlreadyBoughtDict per resource.
    /// </summary>
    protected Dictionary<ResourceName, int> GetAlreadyBoughtDictWarehouse(GOAPPlanner.GOAPNode parentNode)
    {
        var dict = new Dictionary<ResourceName, int>();
        var parentEdge = parentNode.parentEdge;
        while (parentEdge != null)
        {
            if (parentEdge.activity is ACCollectContractedResourcesWithPurchase &&
                parentEdge.consumptionTarget is WarehouseInventoryCollection)
            {
                foreach (var resource in parentEdge.production)
                {
                    if (dict.ContainsKey(resource.first))
                    {
                        dict[resource.first] += resource.second;
                    }
                    else
                    {
                        dict.Add(resource.first, resource.second);
                    }
                }
            }
            parentEdge = parentEdge.parentNode.parentEdge;
        }
        return dict;
    }

    /// <summary>
    /// The complement of the warehouse variant: purchasing edges whose consumption target is
    /// anything other than a warehouse inventory collection.
    /// </summary>
    protected Dictionary<ResourceName, int> GetAlreadyBoughtDictVillage(GOAPPlanner.GOAPNode parentNode)
    {
        var dict = new Dictionary<ResourceName, int>();
        var parentEdge = parentNode.parentEdge;
        while (parentEdge != null)
        {
            if (parentEdge.activity is ACCollectContractedResourcesWithPurchase && !(parentEdge.consumptionTarget is WarehouseInventoryCollection))
            {
                foreach (var resource in parentEdge.production)
                {
                    if (dict.ContainsKey(resource.first))
                    {
                        dict[resource.first] += resource.second;
                    }
                    else
                    {
                        dict.Add(resource.first, resource.second);
                    }
                }
            }
            parentEdge = parentEdge.parentNode.parentEdge;
        }
        return dict;
    }

    /// <summary>
    /// Adds, per resource, how much the player warehouse can still sell. The sell amount comes from
    /// the caravan or the local warehouse figure, depending on the buyer. The dictionary must
    /// already hold a key for every resource that is still on sale, or the += throws. It does
    /// nothing when no warehouse store is open.
    /// </summary>
    protected void AccumulateWarehouseAvailabilityDict(bool caravanBuyer, HashSet<ResourceName> resourcesToBuy, Dictionary<ResourceName, int> warehouseAvailabilityDict, 
        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows)
    {
        if (MarketManager.instance.warehouseOpenStores.Count == 0)
        {
            return;
        }
        var playerWarehouseInventoryCollection = PlayerManager.instance.playerInventory;
        var remainingSellDict = PlayerManager.instance.rulingActiveOrganization.plannedPurchaseFromSellDict;
        var playerIView = playerWarehouseInventoryCollection.GetInventory();
        if (allResourceFlows.TryGetValue(playerWarehouseInventoryCollection, out var playerInventoryResourceFlow))
        {
            foreach (var resourceType in resourcesToBuy)
            {
                var remainingToSell = 0;
                if (caravanBuyer)
                {
                    remainingToSell = MarketManager.instance.GetCaravanWarehouseSellAmount(resourceType);
                }
                else
                {
                    remainingToSell = MarketManager.instance.GetLocalWarehouseSellAmount(resourceType);
                }
                if (remainingToSell > 0)
                {
                    var planned = 0;
                    if (playerInventoryResourceFlow.TryGetValue(resourceType, out var item))
                    {
                        planned = item.goalProduction;
                    }
                    // A missing entry leaves playerPlanned at 0. Example: 20 on sale, 5 planned by
                    // the ruling organization leaves 15. Free stock 12 caps it at 12, and 4
                    // already produced from the player inventory in this plan makes the addition
                    // 8. The result can be negative.
                    remainingSellDict.TryGetValue(resourceType, out var playerPlanned);
                    var actualRemaining = Mathf.Max(0, remainingToSell - playerPlanned);
                    warehouseAvailabilityDict[resourceType] += Mathf.Min(playerIView.GetFreeResourceAmount(resourceType), actualRemaining) - planned;
                }
            }
        }
        else
        {
            foreach (var resourceType in resourcesToBuy)
            {
                var remainingToSell = 0;
                if (caravanBuyer)
                {
                    remainingToSell = MarketManager.instance.GetCaravanWarehouseSellAmount(resourceType);
                }
                else
                {
                    remainingToSell = MarketManager.instance.GetLocalWarehouseSellAmount(resourceType);
                }
                if (remainingToSell > 0)
                {
                    remainingSellDict.TryGetValue(resourceType, out var playerPlanned);
                    var actualRemaining = Mathf.Max(0, remainingToSell - playerPlanned);
                    warehouseAvailabilityDict[resourceType] += Mathf.Min(playerIView.GetFreeResourceAmount(resourceType), actualRemaining);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the warehouse version for an organization's store inventory. Resources missing from
    /// its remaining-sell dictionary are skipped instead of tested for a positive amount, and the
    /// dictionary must already hold a key for every resource that is on sale.
    /// </summary>
    protected void AccumulateAvailabilityDict(ActiveOrganization activeOrganization, HashSet<ResourceName> resourcesToBuy, Dictionary<ResourceName, int> availabilityDict, 
        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows)
    {
        var remainingSellDict = activeOrganization.remainingSellDict;
        var inanimateWithStoreInventoryCollection = activeOrganization.inanimateWithStoreInventoryCollection;
        var sellerIView = inanimateWithStoreInventoryCollection.GetInventory();
        var plannedDict = activeOrganization.plannedPurchaseFromSellDict;

        if (allResourceFlows.TryGetValue(inanimateWithStoreInventoryCollection, out var sellersInventoryResourceFlow))
        {
            foreach (var resourceType in resourcesToBuy)
            {
                if (remainingSellDict.TryGetValue(resourceType, out var remainingToSell))
                {
                    var planned = 0;
                    if (sellersInventoryResourceFlow.TryGetValue(resourceType, out var item))
                    {
                        planned = item.goalProduction;
                    }
                    // Subtracts purchases the organization already planned, clamps at zero, caps
                    // by free stock, then subtracts what this plan already takes from the store.
                    plannedDict.TryGetValue(resourceType, out var plannedPurchase);
                    var actualRemaining = Mathf.Max(0, remainingToSell - plannedPurchase);
                    availabilityDict[resourceType] += Mathf.Min(sellerIView.GetFreeResourceAmount(resourceType), actualRemaining) - planned;
                }
            }
        }
        else
        {
            foreach (var resourceType in resourcesToBuy)
            {
                if (remainingSellDict.TryGetValue(resourceType, out var remainingToSell))
                {
                    plannedDict.TryGetValue(resourceType, out var plannedPurchase);
                    var actualRemaining = Mathf.Max(0, remainingToSell - plannedPurchase);
                    availabilityDict[resourceType] += Mathf.Min(sellerIView.GetFreeResourceAmount(resourceType), actualRemaining);
                }
            }
        }
    }

    /// <summary>
    /// True when the lesser of free stock and the remaining sell amount exceeds what this plan
    /// already takes from the store. It does not subtract the organization's planned purchases,
    /// unlike AccumulateAvailabilityDict. A resource with no remaining-sell entry counts as 0, so
    /// the method returns false.
    /// </summary>
    public bool SellingResource(ActiveOrganization activeOrganization, ResourceName type
        , Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows)
    {
        var remainingSellDict = activeOrganization.remainingSellDict;
        var inanimateWithStoreInventoryCollection = activeOrganization.inanimateWithStoreInventoryCollection;
        var iView = inanimateWithStoreInventoryCollection.GetInventory();
        if (allResourceFlows.TryGetValue(inanimateWithStoreInventoryCollection, out var inventoryResourceFlow))
        {
            var planned = 0;
            if (inventoryResourceFlow.TryGetValue(type, out var item))
            {
                planned += item.goalProduction;
            }
            remainingSellDict.TryGetValue(type, out var remainingToSell);
            return (Mathf.Min(iView.GetFreeResourceAmount(type), remainingToSell) - planned) > 0;
        }
        else
        {
            remainingSellDict.TryGetValue(type, out var remainingToSell);
            return Mathf.Min(iView.GetFreeResourceAmount(type), remainingToSell) > 0;
        }
    }

    /// <summary>
    /// Store-based overload: only free stock minus this plan's production from the structure
    /// counts, with no sell limit.
    /// </summary>
    private bool SellingResource(StructureBehavior.StoreBehavior store, ResourceName type,
        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows)
    {
        var structure = store.GetStructure();
        var iView = structure.GetInventory();
        allResourceFlows.TryGetValue(structure, out var inventoryResourceFlow);
        var planned = 0;
        if (inventoryResourceFlow != null && inventoryResourceFlow.TryGetValue(type, out var item))
        {
            planned = item.goalProduction;
        }
        return (iView.GetFreeResourceAmount(type) - planned) > 0;
    }

    /// <summary>
    /// Builds an edge that buys from the player inventory. Each listed resource that has an
    /// availability entry transfers the lesser of the wanted amount and its capped, plan-reduced
    /// free stock. Example: wanted 10, free 6, available 8, planned 2 gives min(10, 6 - 2) = 4. The
    /// edge weight is the base weight plus gold times weightPerGold. An edge is returned even when
    /// nothing could be transferred.
    /// </summary>
    private GOAPPlanner.GOAPEdge FinalizeEdgeForPurchaseFromWarehouse(bool isCaravanBuyer, List<ResourceCostTuple> warehouseRemainingToBuyList,
        Dictionary<ResourceName, int> warehouseAvailabilityDict, Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows,
        GOAPPlanner.GOAPNode node, int weightPerGold, int totalToBuy, bool buyMoreByStateEffect)
    {
        var list = new List<ResourceCostTuple>();
        var availabilityDict = warehouseAvailabilityDict;
        var warehouseInventoryCollection = PlayerManager.instance.playerInventory;
        var iView = warehouseInventoryCollection.GetInventory();
        var goldGainTotal = 0;
        var totalAdded = 0;

        allResourceFlows.TryGetValue(warehouseInventoryCollection, out var inventoryResourceFlow);

        foreach (var resource in warehouseRemainingToBuyList)
        {
            if (availabilityDict.TryGetValue(resource.first, out var available))
            {
                var planned = 0;
                if (inventoryResourceFlow != null && inventoryResourceFlow.TryGetValue(resource.first, out var item))
                {
                    planned = item.goalProduction;
                }
                var toTransfer = Mathf.Min(resource.second, Mathf.Min(iView.GetFreeResourceAmount(resource.first), available) - planned);
                if (toTransfer > 0)
                {
                    list.Add(new ResourceCostTuple(resource.first, toTransfer));
                    // The price depends on the buyer: the caravan warehouse price for caravan
                    // buyers, otherwise the local warehouse price.
                    goldGainTotal += (isCaravanBuyer ? MarketManager.instance.GetCaravanWarehousePrice(resource.first) : MarketManager.instance.GetLocalWarehousePrice(resource.first)) * toTransfer;
                    totalAdded += toTransfer;
                }
            }
        }

        var effects = stateEffects;
        // A shortfall against totalToBuy swaps in the continue-shopping effects, which the caller
        // enables by passing true.
        if (buyMoreByStateEffect && totalAdded != totalToBuy)
        {
            effects = continueShoppingEffects;
        }

        return new GOAPPlanner.GOAPEdge(this, warehouseInventoryCollection,
            list, list, effects, statePreconditions, node, weight + goldGainTotal * weightPerGold);

    }

    /// <summary>
    /// Picks the seller that can sell the largest positive total of the list. Candidates are
    /// screened by SellingResource on the first entry only, so the list must not be empty. On a
    /// tied total the seller enumerated first wins. The method returns null when no seller's total
    /// is positive, and prices the chosen purchase at import price.
    /// </summary>
    protected GOAPPlanner.GOAPEdge FinalizeEdgeForPurchaseFromCaravan(List<ResourceCostTuple> remainingCaravanGroundToBuyList,
        HashSet<ActiveOrganization> groundResourceSellers, Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows,
        GOAPPlanner.GOAPNode node, int weightPerGold, int totalToBuy, bool buyMoreByStateEffect)
    {
        var chosenOptionTuple = Tuple.Create<ActiveOrganization, int>(null, 0);
        foreach (var seller in groundResourceSellers)
        {
            var totalCanSell = 0;
            if (SellingResource(seller, remainingCaravanGroundToBuyList[0].first, allResourceFlows))
            {
                var sellerRemainingSellDict = seller.remainingSellDict;
                var inanimateWithStoreInventoryCollection = seller.inanimateWithStoreInventoryCollection;
                var iView = inanimateWithStoreInventoryCollection.GetInventory();
                allResourceFlows.TryGetValue(inanimateWithStoreInventoryCollection, out var inventoryResourceFlow);
                foreach (var resource in remainingCaravanGroundToBuyList)
                {
                    var planned = 0;
                    if (inventoryResourceFlow != null && inventoryResourceFlow.TryGetValue(resource.first, out var item))
                    {
                        planned = item.goalProduction;
                    }
                    sellerRemainingSellDict.TryGetValue(resource.first, out var remainingToSell);
                    // A negative per-resource figure, where the plan already takes more than is
                    // free or on sale, lowers the seller's total rather than being ignored.
                    var canSell = Mathf.Min(resource.second, Mathf.Min(iView.GetFreeResourceAmount(resource.first), remainingToSell) - planned);
                    totalCanSell += canSell;
                }
            }
            if (totalCanSell > chosenOptionTuple.Item2)
            {
                chosenOptionTuple = Tuple.Create(seller, totalCanSell);
            }
        }

        if (chosenOptionTuple.Item1 == null)
        {
            return null;
        }

        var goldCost = 0;
        var totalAdded = 0;
        var list = new List<ResourceCostTuple>();
        var remainingSellDict = chosenOptionTuple.Item1.remainingSellDict;
        var allSellerInventoryCollection = chosenOptionTuple.Item1.inanimateWithStoreInventoryCollection;
        var sellerIView = allSellerInventoryCollection.GetInventory();

        allResourceFlows.TryGetValue(allSellerInventoryCollection, out var sellerInventoryResourceFlow);

        foreach (var resource in remainingCaravanGroundToBuyList)
        {
            // Availability here is the raw remaining-sell amount, without subtracting the
            // organization's planned purchases.
            if (remainingSellDict.TryGetValue(resource.first, out var available))
            {
                var planned = 0;
                if (sellerInventoryResourceFlow != null && sellerInventoryResourceFlow.TryGetValue(resource.first, out var item))
                {
                    planned = item.goalProduction;
                }
                var toTransfer = Mathf.Min(resource.second, Mathf.Min(sellerIView.GetFreeResourceAmount(resource.first), available) - planned);
                if (toTransfer > 0)
                {
                    list.Add(new ResourceCostTuple(resource.first, toTransfer));
                    goldCost += MarketManager.instance.GetResourceImportPrice(resource.first) * toTransfer;
                    totalAdded += toTransfer;
                }
            }
        }

        var effects = stateEffects;
        if (buyMoreByStateEffect && totalAdded != totalToBuy)
        {
            effects = continueShoppingEffects;
        }

        return new GOAPPlanner.GOAPEdge(this, chosenOptionTuple.Item1.inanimateWithStoreInventoryCollection,
            list, list, effects, statePreconditions, node, weight + goldCost * weightPerGold);
    }

    /// <summary>
    /// Chooses one seller and prices the purchase at market price; otherwise it works like the
    /// caravan version. The list must not be empty because of the screen on its first entry.
    /// </summary>
    protected GOAPPlanner.GOAPEdge FinalizeEdgeForPurchaseFromVillage(List<ResourceCostTuple> remainingGroundToBuyList,
        HashSet<ActiveOrganization> groundResourceSellers, Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows,
        GOAPPlanner.GOAPNode node, int weightPerGold, int totalToBuy, bool buyMoreByStateEffect)
    {
        ActiveOrganization chosenSeller = null;
        var highestCanSellSoFar = 0;
        var caravanSeller = false;
        foreach (var seller in groundResourceSellers)
        {
            var currentCanSell = 0;
            if (SellingResource(seller, remainingGroundToBuyList[0].first, allResourceFlows))
            {
                var sellerRemainingSellDict = seller.remainingSellDict;
                var inanimateWithStoreInventoryCollection = seller.inanimateWithStoreInventoryCollection;
                var iView = inanimateWithStoreInventoryCollection.GetInventory();
                allResourceFlows.TryGetValue(inanimateWithStoreInventoryCollection, out var inventoryResourceFlow);
                foreach (var resource in remainingGroundToBuyList)
                {
                    var planned = 0;
                    if (inventoryResourceFlow != null && inventoryResourceFlow.TryGetValue(resource.first, out var item))
                    {
                        planned = item.goalProduction;
                    }
                    sellerRemainingSellDict.TryGetValue(resource.first, out var remainingToSell);
                    var canSell = Mathf.Min(resource.second, Mathf.Min(iView.GetFreeResourceAmount(resource.first), remainingToSell) - planned);
                    currentCanSell += canSell;
                }
            }
            var isCaravanSeller = !seller.baseOrganization.IsCaravanFamily();
            // A seller whose base organization is not of the caravan family, and that can sell
            // something, displaces any current choice of the other kind. Otherwise only a seller
            // of the same kind with a larger total replaces the choice. Example, in enumeration
            // order: X (caravan family, 5) is chosen first, then Y (not caravan family, 2)
            // replaces it, then Z (not caravan family, 4) beats Y. Z wins even though X had more.
            if ((isCaravanSeller && !caravanSeller && currentCanSell > 0) ||
                (currentCanSell > highestCanSellSoFar && caravanSeller == isCaravanSeller))
            {
                highestCanSellSoFar = currentCanSell;
                chosenSeller = seller;
                caravanSeller = isCaravanSeller;
            }
        }

        if (chosenSeller == null)
        {
            return null;
        }
        var goldCost = 0;
        var totalAdded = 0;
        var list = new List<ResourceCostTuple>();
        var remainingSellDict = chosenSeller.remainingSellDict;
        var allSellerInventoryCollection = chosenSeller.inanimateWithStoreInventoryCollection;
        var sellerIView = allSellerInventoryCollection.GetInventory();

        allResourceFlows.TryGetValue(allSellerInventoryCollection, out var sellerInventoryResourceFlow);

        foreach (var resource in remainingGroundToBuyList)
        {
            if (remainingSellDict.TryGetValue(resource.first, out var available))
            {
                var planned = 0;
                if (sellerInventoryResourceFlow != null && sellerInventoryResourceFlow.TryGetValue(resource.first, out var item))
                {
                    planned = item.goalProduction;
                }
                var toTransfer = Mathf.Min(resource.second, Mathf.Min(sellerIView.GetFreeResourceAmount(resource.first), available) - planned);
                if (toTransfer > 0)
                {
                    list.Add(new ResourceCostTuple(resource.first, toTransfer));
                    goldCost += MarketManager.instance.GetMarketPrice(resource.first) * toTransfer;
                    totalAdded += toTransfer;
                }
            }
        }

        var effects = stateEffects;
        if (buyMoreByStateEffect && totalAdded != totalToBuy)
        {
            effects = continueShoppingEffects;
        }

        return new GOAPPlanner.GOAPEdge(this, chosenSeller.inanimateWithStoreInventoryCollection,
            list, list, effects, statePreconditions, node, weight + goldCost * weightPerGold);
    }

    /// <summary>
    /// Returns null when all three lists are empty; otherwise it returns an edge for exactly one
    /// source. A non-empty warehouse list wins over caravan, and caravan wins over village. Gold
    /// cost never adds to the weight, because weightPerGold is 0. isCaravanBuyer affects only the
    /// warehouse price and sell amounts.
    /// </summary>
    protected GOAPPlanner.GOAPEdge FinalizeEdgeForPurchase(List<ResourceCostTuple> remainingVillagBuyList,
        List<ResourceCostTuple> remainingWarehouseToBuyList, List<ResourceCostTuple> remainingCaravanBuyList, Dictionary<ResourceName, int> warehouseAvailabilityDict,
        HashSet<ActiveOrganization> villageSellers, HashSet<ActiveOrganization> caravanSellers,
        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> allResourceFlows, int totalToBuy,
        GOAPPlanner.GOAPNode node, bool isCaravanBuyer = false)
    {
        if (remainingVillagBuyList.Count == 0 && remainingWarehouseToBuyList.Count == 0 && remainingCaravanBuyList.Count == 0)
        {
            return null;
        }
        if (remainingWarehouseToBuyList.Count != 0)
        {
            return FinalizeEdgeForPurchaseFromWarehouse(isCaravanBuyer, remainingWarehouseToBuyList, warehouseAvailabilityDict, allResourceFlows, node, 0, totalToBuy, true);
        }
        else if (remainingCaravanBuyList.Count != 0)
        {
            return FinalizeEdgeForPurchaseFromCaravan(remainingCaravanBuyList, caravanSellers, allResourceFlows, node, 0, totalToBuy, true);
        }
        else
        {
            return FinalizeEdgeForPurchaseFromVillage(remainingVillagBuyList, villageSellers, allResourceFlows, node, 0, totalToBuy, true);
        }
    }
}
