/*
 * Plans NPC activities for a goal-oriented planner: collecting resources already reserved under
 * ground contracts, and buying resources for the agent's organization from other village
 * organizations, caravans and the local warehouse. Each class sets the state effect it satisfies
 * and its edge weight in its constructor, then overrides TryCalculateContext. That method reads
 * the planning node's remaining carry weight, resource flows and already-bought amounts, picks
 * quantities, and returns a GOAPEdge, or null when nothing can be done. The purchase variants fill
 * three availability dictionaries keyed by resource through inherited accumulate helpers. They
 * then spend running budgets of gold and carry weight greedily in a set order, and hand the
 * resulting village, warehouse and caravan cost lists to FinalizeEdgeForPurchase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static GOAPPlanner;
using static GOAPState.StateNames;
using UnityEngine;

/// <summary>
/// Plans collection of reserved contract resources. It takes the first accessible contract from
/// which at least one unit fits into the agent's remaining carry weight.
/// </summary>
public class ACCollectContractedResourcesByGoal : ACCollectContractedResourcesWithoutPurchase
{
    public ACCollectContractedResourcesByGoal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(
        aiAgent, sfxData, bonusEquipment, "")
    {
        // Marks the NPC_collectContractedResources state as true, so the planner can pick this
        // activity to satisfy that goal.
        AddStateEffect(nameof(NPC_collectContractedResources), value: true);

        // Passed as the weight of every GOAPEdge this activity builds.
        weight = 1000;

        requiresProfession = false;
    }

    /// <summary>
    /// Builds the list of reserved resources this agent can carry from one contract, bounded by
    /// free carry weight. The weight of each chosen resource is subtracted before the next one is
    /// checked.
    /// </summary>
    private static bool CanStoreAnythingFromContract(List<ResourceCostTuple> resourcesToStore, IAITargetable target,
        List<IAITargetable> storages, out List<ResourceCostTuple> storedResources,
        int freeInventoryWeight)
    {
        storedResources = new List<ResourceCostTuple>();

        foreach (var resourceTuple in resourcesToStore)
        {
            // A resource with weight zero passes the next check even when free weight is zero, and
            // keeps its full reserved amount.
            var weightOfResource = EconomyManager.instance.GetResourceWeight(resourceTuple.first);

            // A resource heavier than the weight still free is skipped, but lighter ones later in
            // the list are still tried. Because the caller sorts heaviest first, light items fill
            // whatever space the heavy ones leave.
            if (freeInventoryWeight >= weightOfResource)
            {
                var toAdd = resourceTuple.second;

                if (weightOfResource != 0)
                {
                    // Integer division gives whole units only. For example, with free weight 10,
                    // resource weight 3 and 5 reserved: min(10 / 3 = 3, 5) = 3 units, which leaves
                    // 10 - 9 = 1 free.
                    toAdd = Mathf.Min(freeInventoryWeight / weightOfResource, toAdd);
                }

                if (toAdd > 0)
                {
                    storedResources.Add(new ResourceCostTuple(resourceTuple.first, toAdd));
                    // Zero-weight resources leave freeInventoryWeight unchanged, so they never
                    // block later entries.
                    freeInventoryWeight -= toAdd * weightOfResource;
                }
            }
        }

        // False when nothing fits, which makes the caller move on to the next contract.
        return storedResources.Count > 0;
    }

    /// <summary>
    /// Returns an edge targeting the chosen contract's target, with the chosen list passed for both
    /// resource arguments. Returns null when no contract qualifies.
    /// </summary>
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        // The agent's type must be an ActiveNPC. Otherwise the as-cast yields null and the method
        // call throws.
        var faction = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        var carryingDict = node.GetAllResourceFlows();

        var availableContracts = faction.availableContracts;

        // Carry weight as already reduced by the plan up to this node, not the agent's live
        // inventory.
        var carryWeight = GetRemainingCarryWeight(node);

        var storages = faction.storageInventoryCollection.GetTargets();

        GroundResourceContract selectedContract = null;

        List<ResourceCostTuple> storedResources = null;

        // Read once so that every contract is checked for inaccessibility against the same moment.
        var timeNow = GameManager.instance.GetWorldTime();


        foreach (var target in availableContracts)
        {
            if (target.Key.IsMarkedInaccessible(timeNow)) continue;

            // Each contract is judged against the full remaining carry weight, because only one
            // contract is ever chosen.
            var freeInventoryWeight = carryWeight;

            var demandedResources = new List<ResourceCostTuple>();

            // Copies the ticket's reserved resource and amount pairs into a list so they can be
            // sorted.
            foreach (var reserve in target.Value.ticket.reservedResources)
            {
                demandedResources.Add(new ResourceCostTuple(reserve.Key, reserve.Value));
            }

            // Sorts by descending weight (B minus A). For example, weights 1, 5, 3 become 5, 3, 1,
            // so heavy items claim space first.
            demandedResources.Sort((ResourceA, ResourceB) =>
                (EconomyManager.instance.GetResourceWeight(ResourceB.first) -
                 EconomyManager.instance.GetResourceWeight(ResourceA.first)));

            // storedResources is overwritten on every call. When the loop breaks, it holds exactly
            // the selected contract's list.
            if (CanStoreAnythingFromContract(demandedResources, target.Value.target, storages, out storedResources,
                    freeInventoryWeight))
            {
                selectedContract = target.Value;
                // The first matching contract in the collection's enumeration order wins, and no
                // later contract is compared.
                break;
            }
        }


        if (selectedContract != null)
        {
            var target = selectedContract.target;
            return new GOAPEdge(this, target, storedResources, storedResources, stateEffects, statePreconditions, node,
                weight);
        }

        return null;
    }
}

/// <summary>
/// Plans a purchase for one resource category (potions, commodities, materials or drinks), using
/// the organization's priority list for that category.
/// </summary>
public class ACCollectContractedResourcesFromPurchaseGoal : ACCollectContractedResourcesWithPurchase
{
    /// <summary>
    /// Selects the priority list in TryCalculateContext and suffixes the state effect key.
    /// </summary>
    public ResourceType resourceType;

    public ACCollectContractedResourcesFromPurchaseGoal(AIAgent aiAgent, ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipments, ResourceType resourceType) : base(
        aiAgent, sfxData, bonusEquipments, resourceType.ToString())
    {
        this.resourceType = resourceType;
        // The state key is "NPC_purchaseResource" followed by the enum name, so each category
        // counts as a separate planner goal.
        AddStateEffect(nameof(NPC_purchaseResource) + resourceType.ToString(), value: true);
        weight = 1000;

        requiresProfession = false;
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        // Returns null when this node was reached through an edge whose activity is any
        // ACCollectContractedResourcesWithPurchase, so two purchase steps of this family are never
        // stacked directly.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedResourcesWithPurchase) return null;

        // Purchases are planned only during the hours MarketManager reports as valid for
        // villagers.
        if (!MarketManager.instance.IsValidVillagerPurchaseHour())
        {
            return null;
        }

        var faction = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        // Ruling organizations are rejected here with an error log, because the message expects
        // callers to have filtered them out already.
        if (faction.IsRulingOrganization())
        {
            Logger.LogAllError("Checking for warehouse family in collect, should've been checked before");
            return null;
        }

        // Amounts already bought earlier in the plan, per resource. They reduce what is still
        // wanted.
        var alreadyBoughtDict = GetAlreadyBoughtDict(node);

        var resourceFlow = node.GetAllResourceFlows();

        // The gold budget for this step. It is reduced as each quantity is chosen.
        var nonReservedCurrency = ACPurchaseResources.GetNonReservedGoldCoins(faction, this.AIAgent, node);

        List<ResourceCostTuple> priorityList = null;

        // Only these four categories have lists. Any other resourceType yields no edge.
        switch (resourceType)
        {
            case ResourceType.Potions:
                priorityList = faction.buyPotionsList;
                break;
            case ResourceType.Commodity:
                priorityList = faction.buyCommodityList;
                break;
            case ResourceType.Material:
                priorityList = faction.buyMaterialsList;
                break;
            case ResourceType.Drink:
                priorityList = faction.buyDrinksList;
                break;
            default:
                return null;
        }

        var resourceNames = new HashSet<ResourceName>();
        var resourcePurchaseDict = new Dictionary<ResourceName, int>();


        var remainingCarryWeight = GetRemainingCarryWeight(node);

        var villageNoBonusDict = new Dictionary<ResourceName, int>();
        var caravanNoBonusDict = new Dictionary<ResourceName, int>();
        var warehouseNoBonusDict = new Dictionary<ResourceName, int>();

        foreach (var priorityOption in priorityList)
        {
            // Example: an entry wanting 10 with 3 already bought leaves toBuy = 7. If 10 or more
            // were already bought, the resource gets no availability entries.
            var toBuy = priorityOption.second;

            var alreadyBought = 0;

            if (alreadyBoughtDict.TryGetValue(priorityOption.first, out alreadyBought))
            {
                toBuy -= alreadyBought;
            }

            if (toBuy > 0)
            {
                // The priority list must not repeat a resource, since Dictionary.Add throws on a
                // duplicate key.
                resourceNames.Add(priorityOption.first);
                // Each dictionary starts at zero and is summed across sellers by the accumulate
                // calls below.
                villageNoBonusDict.Add(priorityOption.first, 0);
                caravanNoBonusDict.Add(priorityOption.first, 0);
                warehouseNoBonusDict.Add(priorityOption.first, 0);
            }

            // Holds the full wanted amount, before already-bought is subtracted. The main loop
            // subtracts that itself.
            resourcePurchaseDict.Add(priorityOption.first, priorityOption.second);
        }

        // Copied into a new set so that removing the agent's own organization does not alter
        // MarketManager's set. The agent never plans to buy from its own organization.
        var villageOrgs =
            new HashSet<ActiveOrganization>(MarketManager.instance.sellingVillageOrganizations);

        villageOrgs.Remove(faction);

        foreach (var org in villageOrgs)
        {
            AccumulateAvailabilityDict(org, resourceNames, villageNoBonusDict, resourceFlow);
        }

        var caravanOrgs =
            new HashSet<ActiveOrganization>(MarketManager.instance.sellingCaravanOrganizations);

        caravanOrgs.Remove(faction);

        foreach (var org in caravanOrgs)
        {
            AccumulateAvailabilityDict(org, resourceNames, caravanNoBonusDict, resourceFlow);
        }

        // The warehouse availability goes into its own dictionary, so each source later applies
        // its own stock limit.
        AccumulateWarehouseAvailabilityDict(false, resourceNames, warehouseNoBonusDict, resourceFlow);

        // One option per resource and source. Caravan options appear only when the resource's
        // market policy lets caravans sell it.
        var potentialOptions = new List<PurchaseOption>();

        foreach (var resource in villageNoBonusDict)
        {
            potentialOptions.Add(new PurchaseOption()
            {
                resourceName = resource.Key,
                fromWarehouse = false, fromCaravan = false,
                price = MarketManager.instance.GetMarketPrice(resource.Key)
            });
        }

        foreach (var resource in caravanNoBonusDict)
        {
            if (EconomyManager.instance.resourceMarketPolicies[resource.Key].caravansAllowedToSell)
            {
                potentialOptions.Add(new PurchaseOption()
                {
                    resourceName = resource.Key,
                    fromWarehouse = false, fromCaravan = true,
                    price = MarketManager.instance.GetResourceImportPrice(resource.Key)
                });
            }
        }

        foreach (var resource in warehouseNoBonusDict)
        {
            potentialOptions.Add(new PurchaseOption()
            {
                resourceName = resource.Key,
                fromWarehouse = true, fromCaravan = false,
                price = MarketManager.instance.GetLocalWarehousePrice(resource.Key)
            });
        }

        // Sorts by ascending price. On equal prices the rank prefers village (1), then warehouse
        // (2), then caravan (3). Example: warehouse at 10 and village at 10 puts the village
        // first, while a caravan at 8 comes before both.
        potentialOptions.Sort((optionA, optionB) =>
        {
            if (optionA.price == optionB.price)
            {
                int rankA = 1;
                if (optionA.fromWarehouse)
                {
                    rankA = 2;
                }
                else if (optionA.fromCaravan)
                {
                    rankA = 3;
                }

                int rankB = 1;
                if (optionB.fromWarehouse)
                {
                    rankB = 2;
                }
                else if (optionB.fromCaravan)
                {
                    rankB = 3;
                }

                return rankA - rankB;
            }

            return optionA.price - optionB.price;
        });

        var totalAmountBought = 0;

        var totalResourcesToBuyDict = new Dictionary<ResourceName, int>();

        var seenNames = new HashSet<ResourceName>();

        var villageCostList = new List<ResourceCostTuple>();
        var warehouseCostList = new List<ResourceCostTuple>();
        var caravanCostList = new List<ResourceCostTuple>();

        // Greedy pass in sorted order: each option takes as much as need, stock at that source,
        // carry weight and gold allow.
        foreach (var option in potentialOptions)
        {
            int alreadyBought = 0;

            // Already-bought is counted only on the first option seen for a resource. It is then
            // stored in totalResourcesToBuyDict, so later options for that resource see it through
            // alreadyBoughtThisRun instead.
            if (alreadyBoughtDict.TryGetValue(option.resourceName, out var already) && !seenNames.Contains(option.resourceName))
            {
                alreadyBought = already;
            }


            resourcePurchaseDict.TryGetValue(option.resourceName, out var wantedAmount);

            totalResourcesToBuyDict.TryGetValue(option.resourceName, out var alreadyBoughtThisRun);


            // Example: wanted 10 and already bought 3. The first option computes 10 - 3 - 0 = 7.
            // If it buys 4, the next option for the same resource computes 10 - 0 - (3 + 4) = 3.
            var toBuy = wantedAmount - alreadyBought - alreadyBoughtThisRun;
            
            int limit = 0;

            var weightOfResource = EconomyManager.instance.GetResourceWeight(option.resourceName);

            //if we have lets say 2 left to buy, compute that actual weight that is availble in our warehouses
            //then available space and then number of gold
            if (toBuy > 0)
            {
                // A zero-weight resource is never limited by carry weight.
                var availableItems = int.MaxValue;

                if (weightOfResource != 0)
                {
                    availableItems = remainingCarryWeight / weightOfResource;
                }

                Dictionary<ResourceName, int> noBonusDict = null;

                if (option.fromWarehouse)
                {
                    noBonusDict = warehouseNoBonusDict;
                }
                else if (option.fromCaravan)
                {
                    noBonusDict = caravanNoBonusDict;
                }
                else
                {
                    noBonusDict = villageNoBonusDict;
                }

                // limit is the smallest of carry capacity in units, remaining need, and stock at
                // this option's source.
                limit = Mathf.Min(availableItems,
                    Mathf.Min(toBuy, noBonusDict[option.resourceName]));
                //whats the max items I can buy with owned cash

                var maxItemsWithCurrency = Int32.MaxValue;

                // A free resource is never limited by gold.
                if (option.price != 0)
                {
                    maxItemsWithCurrency = nonReservedCurrency / option.price;
                }

                // Example: need 7, stock 5, carry 20 / weight 2 = 10, so limit = 5. With 12 gold
                // at price 3, the gold bound is 4, so toBuy = 4.
                toBuy = Mathf.Min(maxItemsWithCurrency, limit);
            }

            var toBuyActual = toBuy;

            // Marked as seen even when nothing is bought, so already-bought is never counted twice
            // for this resource.
            seenNames.Add(option.resourceName);

            // Records the already-bought share (zero after the first sighting) so later options
            // subtract it.
            if (totalResourcesToBuyDict.ContainsKey(option.resourceName))
            {
                totalResourcesToBuyDict[option.resourceName] += alreadyBought;
            }
            else
            {
                totalResourcesToBuyDict.Add(option.resourceName, alreadyBought);
            }


            if (toBuyActual > 0)
            {
                if (option.fromWarehouse)
                {
                    warehouseCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                }
                else if (option.fromCaravan)
                {
                    caravanCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                }
                else
                {
                    villageCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                }

                if (totalResourcesToBuyDict.ContainsKey(option.resourceName))
                {
                    totalResourcesToBuyDict[option.resourceName] += toBuyActual;
                }
                else
                {
                    totalResourcesToBuyDict.Add(option.resourceName, toBuyActual);
                }

                totalAmountBought += toBuyActual;
                // Carry weight and gold are shared budgets across all resources, so earlier,
                // cheaper options can starve later ones.
                remainingCarryWeight -= toBuyActual * weightOfResource;
                nonReservedCurrency -= toBuyActual * option.price;

                // toBuyActual equals toBuy, so this breaks only when gold, not stock or weight,
                // held toBuy below limit. The remaining options are then abandoned.
                if (toBuyActual == toBuy && toBuy != limit)
                {
                    break;
                }
            }
        }

        // Hands the three source-split cost lists, the warehouse stock, the seller sets and the
        // total to the inherited finalizer, which builds or refuses the edge.
        return FinalizeEdgeForPurchase(villageCostList, warehouseCostList, caravanCostList, warehouseNoBonusDict, villageOrgs, caravanOrgs, resourceFlow, totalAmountBought, node);
    }
}

/// <summary>
/// Plans equipment purchases. Each entry of the organization's equipment list offers alternative
/// resources in priority order, which together fill one wanted count.
/// </summary>
public class ACCollectContractedResourcesFromPurchaseGoalEquipment : ACCollectContractedResourcesWithPurchase
{
    public ACCollectContractedResourcesFromPurchaseGoalEquipment(AIAgent aiAgent, ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipment) : base(
        aiAgent, sfxData, bonusEquipment, "")
    {
        // Marks the equipment purchase state key as true, in the same form as the category
        // variant.
        AddStateEffect(nameof(NPC_purchaseResource) + ResourceType.Equipment.ToString(), value: true);
        weight = 1000;

        requiresProfession = false;
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        // Applies the same guards as the category purchase: no directly stacked purchase step,
        // valid purchase hours, and no ruling organization.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedResourcesWithPurchase) return null;

        if (!MarketManager.instance.IsValidVillagerPurchaseHour())
        {
            return null;
        }
        
        var faction = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        if (faction.IsRulingOrganization())
        {
            Logger.LogAllError("Checking for warehouse family in collect, should've been checked before");
            return null;
        }

        var alreadyBoughtDict = GetAlreadyBoughtDict(node);

        var resourceFlow = node.GetAllResourceFlows();

        var nonReservedCurrency = ACPurchaseResources.GetNonReservedGoldCoins(faction, this.AIAgent, node);

        // Each entry's priorityOrder holds resource and amount pairs. The amount is read as the
        // target count for the whole entry.
        var priorityList = faction.buyEquipmentList;

        var resourceNames = new HashSet<ResourceName>();


        var remainingCarryWeight = GetRemainingCarryWeight(node);

        var storages = faction.storageInventoryCollection.GetTargets();

        var villageNoBonusDict = new Dictionary<ResourceName, int>();
        var caravanNoBonusDict = new Dictionary<ResourceName, int>();
        var warehouseNoBonusDict = new Dictionary<ResourceName, int>();

        foreach (var equipPriorityOption in priorityList)
        {
            // A resource that appears in more than one entry, or twice within one, makes
            // Dictionary.Add throw.
            foreach (var priorityOption in equipPriorityOption.priorityOrder)
            {
                var toBuy = priorityOption.second;

                if (toBuy > 0)
                {
                    resourceNames.Add(priorityOption.first);
                    villageNoBonusDict.Add(priorityOption.first, 0);
                    caravanNoBonusDict.Add(priorityOption.first, 0);
                    warehouseNoBonusDict.Add(priorityOption.first, 0);
                }
            }
        }


        // The agent's own organization is removed from the seller sets, as in the category
        // variant.
        var villageOrgs =
            new HashSet<ActiveOrganization>(MarketManager.instance.sellingVillageOrganizations);

        villageOrgs.Remove(faction);

        foreach (var org in villageOrgs)
        {
            AccumulateAvailabilityDict(org, resourceNames, villageNoBonusDict, resourceFlow);
        }

        var caravanOrgs =
            new HashSet<ActiveOrganization>(MarketManager.instance.sellingCaravanOrganizations);

        caravanOrgs.Remove(faction);

        foreach (var org in caravanOrgs)
        {
            AccumulateAvailabilityDict(org, resourceNames, caravanNoBonusDict, resourceFlow);
        }

        AccumulateWarehouseAvailabilityDict(false, resourceNames, warehouseNoBonusDict, resourceFlow);

        var totalAmountBought = 0;

        var villageCostList = new List<ResourceCostTuple>();
        var warehouseCostList = new List<ResourceCostTuple>();
        var caravanCostList = new List<ResourceCostTuple>();

        // Entries are served in list order against shared gold and carry weight, so earlier
        // equipment gets priority.
        foreach (var equipPriorityOption in priorityList)
        {
            // Counts units already owned or chosen for this entry across its alternatives. Owning
            // one alternative therefore lowers the need for the rest.
            var equipAlreadyBought = 0;

            foreach (var priorityOption in equipPriorityOption.priorityOrder)
            {
                if (priorityOption.second > 0)
                {
                    int alreadyBought = 0;

                    if (alreadyBoughtDict.TryGetValue(priorityOption.first, out var already))
                    {
                        alreadyBought = already;
                    }

                    // Unlike the category variant, already-bought is added for every alternative,
                    // not only the first one seen.
                    equipAlreadyBought += alreadyBought;

                    // Three prices for the same resource: caravan import, village market and local
                    // warehouse.
                    var price = MarketManager.instance.GetResourceImportPrice(priorityOption.first);
                    var veryLocalPrice = MarketManager.instance.GetMarketPrice(priorityOption.first);
                    var absolutelyLocalPrice =
                        MarketManager.instance.GetLocalWarehousePrice(priorityOption.first);
                    // When the prices are equal, the village is the first choice.
                    var isLocallyBought = veryLocalPrice > absolutelyLocalPrice;

                    var weightOfResource = EconomyManager.instance.GetResourceWeight(priorityOption.first);

                    // Example: the entry wants 3 and an earlier alternative already covers 1, so
                    // toBuy = 2 for this alternative.
                    var toBuy = priorityOption.second - equipAlreadyBought;

                    if (toBuy > 0)
                    {
                        var availableItems = int.MaxValue;

                        if (weightOfResource != 0)
                        {
                            availableItems = remainingCarryWeight / weightOfResource;
                        }

                        if (isLocallyBought) //warehouse has the cheaper price for the resource
                        {
                            // A warehouse price of zero leaves gold unbounded.
                            var limitWarehouse = Int32.MaxValue;
                            if (absolutelyLocalPrice != 0)
                            {
                                limitWarehouse = nonReservedCurrency / absolutelyLocalPrice;
                            }

                            // Example: need 2 and warehouse stock 5 give 2. With 30 gold at price
                            // 20, gold allows 1, so localLimit = 1, and carry weight may cut it
                            // further.
                            var noLimit = Mathf.Min(toBuy, warehouseNoBonusDict[priorityOption.first]);
                            //number of items that can be bought, if there was no weight limitation

                            var localLimit =
                                Mathf.Min(limitWarehouse, noLimit);
                            toBuy = Mathf.Min(availableItems,
                                Mathf.Min(toBuy, localLimit)); //final number of items to buy
                        }
                        else
                        {
                            // Gold divided by the village price bounds the units affordable in the
                            // village.
                            var limitVillage = nonReservedCurrency / veryLocalPrice; //number of items

                            int noLimit = Mathf.Min(toBuy, villageNoBonusDict[priorityOption.first]);

                            int villageLimit = Mathf.Min(limitVillage, noLimit);

                            toBuy = Mathf.Min(availableItems,
                                Mathf.Min(toBuy, villageLimit)); //final number of items to buy
                        }
                    }

                    var toAdd = toBuy;

                    if (toAdd > 0)
                    {
                        if (isLocallyBought)
                        {
                            warehouseCostList.Add(new ResourceCostTuple(priorityOption.first, toAdd));
                            nonReservedCurrency -= (toAdd) * absolutelyLocalPrice;
                        }
                        else
                        {
                            nonReservedCurrency -= (toAdd) * veryLocalPrice;
                            villageCostList.Add(new ResourceCostTuple(priorityOption.first, toAdd));
                        }

                        totalAmountBought += toAdd;
                        remainingCarryWeight -= (toAdd) * weightOfResource; //reduce remaining carry weight
                        equipAlreadyBought += (toAdd);

                        // Once the entry's count is met, the remaining alternatives of this entry
                        // are skipped and the next equipment entry starts.
                        if (equipAlreadyBought >= priorityOption.second)
                        {
                            break;
                        }
                    }

                    // Second attempt at this alternative: whatever is still missing is sought from
                    // the other source, the warehouse if the village was first and the village
                    // otherwise. Example: need 4, warehouse supplied 1, so remaining is 3 from the
                    // village.
                    int remaining = priorityOption.second - equipAlreadyBought;

                    // When this block is skipped, remaining is zero or negative, so nothing is
                    // added below.
                    if (remaining > 0)
                    {
                        int maxItemsRemaining = int.MaxValue;

                        if (weightOfResource != 0)
                        {
                            maxItemsRemaining = remainingCarryWeight / weightOfResource;
                        }

                        if (!isLocallyBought)
                        {
                            int limitWarehouse = int.MaxValue;
                            if (absolutelyLocalPrice != 0)
                            {
                                limitWarehouse = nonReservedCurrency / absolutelyLocalPrice;
                            }

                            int noLimitReached = Mathf.Min(remaining, warehouseNoBonusDict[priorityOption.first]);

                            int warehouseLoopRemaining = Mathf.Min(limitWarehouse, noLimitReached);

                            // Bounded by carry weight, gold at the warehouse price, and warehouse
                            // stock.
                            remaining = Mathf.Min(maxItemsRemaining, warehouseLoopRemaining);
                        }
                        else
                        {
                            int limitLocal = (nonReservedCurrency) / veryLocalPrice;

                            int countWithoutNonBonusDictLimit =
                                Mathf.Min(maxItemsRemaining, Mathf.Min(remaining, villageNoBonusDict[priorityOption.first]));

                            // Bounded by carry weight, village stock and gold at the village
                            // price.
                            remaining = Mathf.Min(limitLocal, countWithoutNonBonusDictLimit);
                        }
                    }

                    var finalRemaining = remaining;

                    if (finalRemaining > 0)
                    {
                        if (!isLocallyBought)
                        {
                            warehouseCostList.Add(new ResourceCostTuple(priorityOption.first, finalRemaining));
                            nonReservedCurrency -= (finalRemaining) * absolutelyLocalPrice;
                        }
                        else
                        {
                            nonReservedCurrency -= (finalRemaining) * veryLocalPrice;
                            villageCostList.Add(new ResourceCostTuple(priorityOption.first, finalRemaining));
                        }

                        totalAmountBought += finalRemaining;
                        remainingCarryWeight -= (finalRemaining) * weightOfResource; //reduce remaining carry weight
                        equipAlreadyBought += finalRemaining;

                        if (equipAlreadyBought >= priorityOption.second)
                        {
                            break;
                        }
                    }

                    // The third and last attempt buys from caravans at the import price, but only
                    // when the policy lets caravans sell this resource.
                    if (EconomyManager.instance.resourceMarketPolicies[priorityOption.first]
                            .caravansAllowedToSell == true)
                    {
                        var caravanRemaining = priorityOption.second - equipAlreadyBought;

                        if (caravanRemaining > 0) //need to buy from caravans
                        {
                            int caravanMaxItemsRemaining = int.MaxValue;

                            if (weightOfResource != 0)
                            {
                                caravanMaxItemsRemaining = remainingCarryWeight / weightOfResource;
                            }

                            // Integer division of the remaining gold by the import price gives the
                            // affordable caravan units.
                            int limitCaravan = nonReservedCurrency / price; //number of items

                            int caravanCountWithoutNonBonusDictLimit =
                                Mathf.Min(caravanMaxItemsRemaining,
                                    Mathf.Min(caravanRemaining, caravanNoBonusDict[priorityOption.first]));

                            // When caravanRemaining was zero or negative, it stays so, and no
                            // caravan purchase is made.
                            caravanRemaining = Mathf.Min(limitCaravan, caravanCountWithoutNonBonusDictLimit);
                        }

                        int caravanFinalRemaining = caravanRemaining;

                        if (caravanFinalRemaining > 0)
                        {
                            caravanCostList.Add(new ResourceCostTuple(priorityOption.first, caravanFinalRemaining));
                            nonReservedCurrency -= (caravanFinalRemaining) * price;
                            totalAmountBought += caravanFinalRemaining;

                            remainingCarryWeight -= (caravanFinalRemaining) * weightOfResource; //reduce remaining carry weight
                            equipAlreadyBought += caravanFinalRemaining;

                            if (equipAlreadyBought >= priorityOption.second)
                            {
                                // Breaking here ends the alternatives for the entry. If the count
                                // is still unmet, the loop continues with the next alternative.
                                break;
                            }
                        }
                    }
                }
            }
        }

        // The finalizer receives the same kind of inputs as in the category variant.
        return FinalizeEdgeForPurchase(villageCostList, warehouseCostList, caravanCostList, warehouseNoBonusDict, villageOrgs, caravanOrgs, resourceFlow, totalAmountBought, node);
    }
}

/// <summary>
/// Plans food ingredient purchases, either for a normal meal with weight budgets or for an
/// excellent meal with a weight target per category.
/// </summary>
public class ACCollectContractedResourcesFromPurchaseGoalFood : ACCollectContractedResourcesWithPurchase
{
    public ACCollectContractedResourcesFromPurchaseGoalFood(AIAgent aiAgent, ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipment) : base(
        aiAgent, sfxData, bonusEquipment, "")
    {
        // Marks the food purchase state key as true.
        AddStateEffect(nameof(NPC_purchaseResource) + ResourceType.Food.ToString(), value: true);
        weight = 1000;

        requiresProfession = false;
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        // The same guards as the other purchase variants.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedResourcesWithPurchase) return null;

        if (!MarketManager.instance.IsValidVillagerPurchaseHour())
        {
            return null;
        }
        
        var faction = (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        if (faction.IsRulingOrganization())
        {
            Logger.LogAllError("Checking for warehouse family in collect, should've been checked before");
            return null;
        }

        var alreadyBoughtDict = GetAlreadyBoughtDict(node);

        var resourceFlow = node.GetAllResourceFlows();

        var nonReservedCurrency = ACPurchaseResources.GetNonReservedGoldCoins(faction, this.AIAgent, node);

        // Supplies the meal mode and the weight targets that both branches below consume.
        var foodInfo = faction.buyFoodInfo;

        var resourceNames = new HashSet<ResourceName>();


        var remainingCarryWeight = GetRemainingCarryWeight(node);

        var storages = faction.storageInventoryCollection.GetTargets();

        // The candidate ingredients considered for a normal meal.
        var ingredientsOrderedByWeightPrice = MarketManager.instance.ingredientsOrderedByWeightPrice;

        var villageNoBonusDict = new Dictionary<ResourceName, int>();
        var caravanNoBonusDict = new Dictionary<ResourceName, int>();
        var warehouseNoBonusDict = new Dictionary<ResourceName, int>();

        // A normal meal considers every listed ingredient. Otherwise only resources from
        // categories still left to buy are considered. A resource listed under two categories
        // would make Add throw.
        if (foodInfo.normalMeal)
        {
            foreach (var priorityOption in ingredientsOrderedByWeightPrice)
            {
                resourceNames.Add(priorityOption);
                villageNoBonusDict.Add(priorityOption, 0);
                caravanNoBonusDict.Add(priorityOption, 0);
                warehouseNoBonusDict.Add(priorityOption, 0);
            }
        }
        else
        {
            foreach (var nonMostCategory in foodInfo.excellentIngredientPurchaseCategoriesLeft)
            {
                foreach (var priorityOption in EconomyManager.instance.GetResourceNamesOfIngredientCategory(nonMostCategory.Key))
                {
                    resourceNames.Add(priorityOption);
                    villageNoBonusDict.Add(priorityOption, 0);
                    caravanNoBonusDict.Add(priorityOption, 0);
                    warehouseNoBonusDict.Add(priorityOption, 0);
                }
            }
        }


        var villageOrgs =
            new HashSet<ActiveOrganization>(MarketManager.instance.sellingVillageOrganizations);

        villageOrgs.Remove(faction);

        foreach (var org in villageOrgs)
        {
            AccumulateAvailabilityDict(org, resourceNames, villageNoBonusDict, resourceFlow);
        }

        var caravanOrgs =
            new HashSet<ActiveOrganization>(MarketManager.instance.sellingCaravanOrganizations);

        caravanOrgs.Remove(faction);

        foreach (var org in caravanOrgs)
        {
            AccumulateAvailabilityDict(org, resourceNames, caravanNoBonusDict, resourceFlow);
        }

        AccumulateWarehouseAvailabilityDict(false, resourceNames, warehouseNoBonusDict, resourceFlow);

        // Besides price, each option carries a price per weight, which decides the order here
        // because meals are measured by weight.
        var potentialOptions = new List<PurchaseOption>();

        foreach (var resource in villageNoBonusDict)
        {
            potentialOptions.Add(new PurchaseOption()
            {
                resourceName = resource.Key,
                fromWarehouse = false,
                price = MarketManager.instance.GetMarketPrice(resource.Key),
                pricePerWeight = MarketManager.instance.GetPricePerWeight(resource.Key)
            });
        }

        foreach (var resource in caravanNoBonusDict)
        {
            if (EconomyManager.instance.resourceMarketPolicies[resource.Key].caravansAllowedToSell)
            {
                potentialOptions.Add(new PurchaseOption()
                {
                    resourceName = resource.Key,
                    fromWarehouse = false,
                    fromCaravan = true,
                    price = MarketManager.instance.GetResourceImportPrice(resource.Key),
                    pricePerWeight = MarketManager.instance.GetResourceImportPrice(resource.Key) /
                                     Mathf.Max(1, EconomyManager.instance.GetResourceWeight(resource.Key))
                });
            }
        }

        foreach (var resource in warehouseNoBonusDict)
        {
            potentialOptions.Add(new PurchaseOption()
            {
                resourceName = resource.Key,
                fromWarehouse = true,
                price = MarketManager.instance.GetLocalWarehousePrice(resource.Key),
                pricePerWeight = MarketManager.instance.GetLocalWarehousePricePerWeight(resource.Key)
            });
        }

        // Ascending price per weight, with the same village, warehouse, caravan tie order as the
        // category variant.
        potentialOptions.Sort((optionA, optionB) =>
        {
            if (optionA.pricePerWeight == optionB.pricePerWeight)
            {
                int rankA = 1;
                if (optionA.fromWarehouse)
                {
                    rankA = 2;
                }
                else if (optionA.fromCaravan)
                {
                    rankA = 3;
                }

                int rankB = 1;
                if (optionB.fromWarehouse)
                {
                    rankB = 2;
                }
                else if (optionB.fromCaravan)
                {
                    rankB = 3;
                }

                return rankA - rankB;
            }

            return optionA.pricePerWeight - optionB.pricePerWeight;
        });


        var totalAmountBought = 0;

        var totalResourcesToBuyDict = new Dictionary<ResourceName, int>();

        var seenNames = new HashSet<ResourceName>();

        var villageCostList = new List<ResourceCostTuple>();
        var warehouseCostList = new List<ResourceCostTuple>();
        var caravanCostList = new List<ResourceCostTuple>();

        // Normal meal: weight must first cover the budget reserved for ingredients other than the
        // main one. After that, each category may take up to half of the any-ingredient budget.
        if (foodInfo.normalMeal)
        {
            var remainingMostIngredientWeight = foodInfo.normalNonMostIngredientWeightLeft;
            var mostIngridient = foodInfo.normalMostIngridient;
            var anyIngredientWeightRemaining = foodInfo.normalAnyIngredientWeightLeft;

            // Integer halving: a budget of 9 allows 4 per category.
            var halfOfAnyIngredientWeight = foodInfo.normalAnyIngredientWeight / 2;

            var amountForIngredientCategory = new Dictionary<CookingIngredient, int>();

            // Seeds the per-category totals from normalIngredientPurchaseCategories. That
            // dictionary needs an entry for every CookingIngredient value, or the indexer throws.
            foreach (var foodIngredientCategory in (CookingIngredient[])Enum.GetValues(typeof(CookingIngredient)))
            {
                amountForIngredientCategory.Add(foodIngredientCategory,
                    foodInfo.normalIngredientPurchaseCategories[foodIngredientCategory]);
            }


            foreach (var option in potentialOptions)
            {
                var ingredientType = EconomyManager.instance.GetResourceIngredient(option.resourceName);

                var weightOfResource = EconomyManager.instance.GetResourceWeight(option.resourceName);

                int alreadyBought = 0;

                // Already-bought weight is applied only on the first option for a resource. It is
                // credited first against the non-main requirement, and the rest counts toward its
                // category and the any-ingredient budget.
                if (alreadyBoughtDict.TryGetValue(option.resourceName, out var already) &&
                    !seenNames.Contains(option.resourceName))
                {
                    alreadyBought = already;
                    int alreadyBoughtWeight = 0;
                    if (remainingMostIngredientWeight > 0 && ingredientType != mostIngridient)
                    {
                        // Example: 3 units of weight 2 give 6, with a non-main remainder of 4 and
                        // an ingredient that is not the main one. Then 4 is credited, leaving 0,
                        // and 2 goes to the category while the any budget drops by 2.
                        alreadyBoughtWeight = Mathf.Min(alreadyBought * weightOfResource,
                            remainingMostIngredientWeight);
                        remainingMostIngredientWeight -= alreadyBoughtWeight;
                    }

                    var actualRemainingWeight = alreadyBought * weightOfResource - alreadyBoughtWeight;

                    amountForIngredientCategory[ingredientType] += actualRemainingWeight;
                    anyIngredientWeightRemaining -= actualRemainingWeight;
                }


                // The weight target is the whole open non-main requirement (when it applies), plus
                // this category's room under the half cap, limited by the any budget.
                var weightBought = 0;
                if (remainingMostIngredientWeight > 0 && ingredientType != mostIngridient)
                {
                    weightBought = remainingMostIngredientWeight;
                }

                weightBought += Mathf.Min(halfOfAnyIngredientWeight - amountForIngredientCategory[ingredientType],
                    anyIngredientWeightRemaining);

                // Rounds up to whole units. Example: 7 weight at weight 2 per unit gives 3.5,
                // which becomes 4.
                var toBuy = Mathf.CeilToInt(weightBought / (float)weightOfResource);

                int limit = 0;

                // Also entered when already-bought is non-zero, so the resource is marked as seen
                // even if nothing more is wanted.
                if (toBuy > 0 || alreadyBought != 0)
                {
                    if (toBuy > 0)
                    {
                        var availableItems = int.MaxValue;

                        if (weightOfResource != 0)
                        {
                            availableItems = remainingCarryWeight / weightOfResource;
                        }

                        Dictionary<ResourceName, int> noBonusDict = null;

                        if (option.fromWarehouse)
                        {
                            noBonusDict = warehouseNoBonusDict;
                        }
                        else if (option.fromCaravan)
                        {
                            noBonusDict = caravanNoBonusDict;
                        }
                        else
                        {
                            noBonusDict = villageNoBonusDict;
                        }

                        limit = Mathf.Min(availableItems,
                            Mathf.Min(toBuy, noBonusDict[option.resourceName]));
                        //whats the max items I can buy with owned cash

                        var maxItemsWithCurrency = Int32.MaxValue;

                        if (option.price != 0)
                        {
                            maxItemsWithCurrency = nonReservedCurrency / option.price;
                        }

                        // Combines the stock, carry weight and gold limits, as in the category
                        // variant.
                        toBuy = Mathf.Min(maxItemsWithCurrency, limit);
                    }

                    var toBuyActual = toBuy;

                    seenNames.Add(option.resourceName);

                    if (toBuyActual > 0)
                    {
                        if (option.fromWarehouse)
                        {
                            warehouseCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                        }
                        else if (option.fromCaravan)
                        {
                            caravanCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                        }
                        else
                        {
                            villageCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                        }

                        totalAmountBought += toBuyActual;
                        remainingCarryWeight -= toBuyActual * weightOfResource;
                        nonReservedCurrency -= toBuyActual * option.price;

                        var alreadyBoughtWeight = 0;

                        if (remainingMostIngredientWeight > 0 && ingredientType != mostIngridient)
                        {
                            // Purchased weight goes first to the non-main requirement, the same
                            // way as already-bought weight above.
                            alreadyBoughtWeight = Mathf.Min(toBuyActual * weightOfResource,
                                remainingMostIngredientWeight);
                            remainingMostIngredientWeight -= alreadyBoughtWeight;
                        }

                        var actualRemainingWeight = toBuyActual * weightOfResource - alreadyBoughtWeight;

                        amountForIngredientCategory[ingredientType] += actualRemainingWeight;
                        anyIngredientWeightRemaining -= actualRemainingWeight;

                        // Stops scanning once the any-ingredient budget has been overshot.
                        if (anyIngredientWeightRemaining < 0)
                        {
                            if (anyIngredientWeightRemaining < 0)
                            {
                                break;
                            }
                        }

                        // Stops when gold, not stock or weight, limited the purchase.
                        if (toBuyActual == toBuy && toBuy != limit)
                        {
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Excellent meal: tracks the weight gathered per category that is still open. Each
            // category starts at zero.
            var amountForIngredientCategory = new Dictionary<CookingIngredient, int>();

            foreach (var category in foodInfo.excellentIngredientPurchaseCategoriesLeft)
            {
                amountForIngredientCategory.Add(category.Key, 0);
            }


            // The same dictionary object as in foodInfo. It is only read here.
            var remainingIngredientWeightDict =
                foodInfo.excellentIngredientPurchaseCategoriesLeft;

            foreach (var option in potentialOptions)
            {
                var ingredientType = EconomyManager.instance.GetResourceIngredient(option.resourceName);

                // Options whose category is not wanted, or already satisfied and removed, are
                // skipped.
                if (amountForIngredientCategory.ContainsKey(ingredientType))
                {
                    var weightOfResource = EconomyManager.instance.GetResourceWeight(option.resourceName);

                    int alreadyBought = 0;

                    if (alreadyBoughtDict.TryGetValue(option.resourceName, out var already) &&
                        !seenNames.Contains(option.resourceName))
                    {
                        alreadyBought = already;
                        // Already-bought units count toward the category's weight only on the
                        // first option seen for the resource.
                        amountForIngredientCategory[ingredientType] += alreadyBought * weightOfResource;
                    }

                    // Example: the category still needs 10, 4 is gathered, and the weight is 3, so
                    // ceil(6 / 3) = 2 units.
                    var toBuy = Mathf.CeilToInt(
                        ((remainingIngredientWeightDict[ingredientType] - amountForIngredientCategory[ingredientType])) /
                        (float)weightOfResource);

                    int limit = 0;

                    // toBuy can be negative once a category is overfilled. It then skips the
                    // purchase but still reaches the completion check below.
                    if (toBuy != 0 || alreadyBought != 0)
                    {
                        if (toBuy > 0)
                        {
                            var availableItems = int.MaxValue;

                            if (weightOfResource != 0)
                            {
                                availableItems = remainingCarryWeight / weightOfResource;
                            }

                            Dictionary<ResourceName, int> noBonusDict = null;

                            if (option.fromWarehouse)
                            {
                                noBonusDict = warehouseNoBonusDict;
                            }
                            else if (option.fromCaravan)
                            {
                                noBonusDict = caravanNoBonusDict;
                            }
                            else
                            {
                                noBonusDict = villageNoBonusDict;
                            }

                            limit = Mathf.Min(availableItems,
                                Mathf.Min(toBuy, noBonusDict[option.resourceName]));
                            //whats the max items I can buy with owned cash

                            var maxItemsWithCurrency = Int32.MaxValue;

                            if (option.price != 0)
                            {
                                maxItemsWithCurrency = nonReservedCurrency / option.price;
                            }

                            toBuy = Mathf.Min(maxItemsWithCurrency, limit);
                        }

                        var toBuyActual = toBuy;

                        seenNames.Add(option.resourceName);


                        if (toBuyActual > 0)
                        {
                            if (option.fromWarehouse)
                            {
                                warehouseCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                            }
                            else if (option.fromCaravan)
                            {
                                caravanCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                            }
                            else
                            {
                                villageCostList.Add(new ResourceCostTuple(option.resourceName, toBuyActual));
                            }

                            totalAmountBought += toBuyActual;
                            remainingCarryWeight -= toBuyActual * weightOfResource;
                            nonReservedCurrency -= toBuyActual * option.price;

                            amountForIngredientCategory[ingredientType] += toBuyActual * weightOfResource;

                            // Stops when gold, not stock or weight, limited the purchase.
                            if (toBuyActual == toBuy && toBuy != limit)
                            {
                                break;
                            }
                        }

                        // When a category reaches its target, it is dropped, so later options for
                        // it are skipped. The scan ends once no category is left.
                        if (amountForIngredientCategory[ingredientType] >=
                            remainingIngredientWeightDict[ingredientType])
                        {
                            amountForIngredientCategory.Remove(ingredientType);
                            if (amountForIngredientCategory.Count == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // All three variants finish through the same inherited finalizer.
        return FinalizeEdgeForPurchase(villageCostList, warehouseCostList, caravanCostList, warehouseNoBonusDict, villageOrgs, caravanOrgs, resourceFlow, totalAmountBought, node);
    }
}
