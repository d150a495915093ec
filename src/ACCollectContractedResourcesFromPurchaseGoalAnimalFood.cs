/*
 * Plans a villager-hour purchase of animal feed that covers each animal's remaining food weight,
 * buying from village sellers, caravans and the local warehouse. TryCalculateContext turns the
 * market's feed list into options priced per unit of weight, sorts them cheapest first, and fills
 * them greedily against carry weight and unreserved gold. A per-animal snapshot records how much
 * food weight this plan already assigns, first from earlier purchases in the plan and then from
 * each new purchase. Buying stops once every tracked animal reaches its animalFoodWeight entry.
 * The amounts chosen per source go to FinalizeEdgeForPurchase.
 */
using System.Collections.Generic;
using UnityEngine;
using Debuffs;
using static GameManager;

public class ACCollectContractedResourcesFromPurchaseGoalAnimalFood : ACCollectContractedResourcesWithPurchase
{
    public ACCollectContractedResourcesFromPurchaseGoalAnimalFood(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_purchaseResourceAnimalFood", true, true);
        // Planner weight for this activity is 1000, and any NPC may run it regardless of
        // profession.
        weight = 1000;

        requiresProfession = false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // No edge is made directly after another contracted purchase collection.
        if (node.parentEdge != null && node.parentEdge.activity is ACCollectContractedResourcesWithPurchase)
        {
            return null;
        }

        if (!MarketManager.instance.IsValidVillagerPurchaseHour())
        {
            return null;
        }

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization org = activeNPC.GetActiveOrganization();

        // Ruling organizations should already have been filtered out before this point, so this
        // logs an error and yields no edge.
        if (org.IsRulingOrganization())
        {
            Logger.LogAllError("Checking for warehouse family in collect, should've been checked before");
            return null;
        }

        // Feed bought by earlier steps of this plan; it pre-fills the animal snapshot below.
        Dictionary<ResourceName, int> alreadyBoughtDict = GetAlreadyBoughtDict(node);
        Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, GOAPPlanner.ResourceFlowItem>> resourceFlowsSnapshot = node.GetAllResourceFlows();
        int goldAmount = ACPurchaseResources.GetNonReservedGoldCoins(org, AIAgent, node);
        ConditionedPurchaseAnimalFood condition = org.buyAnimalFoodInfo;

        HashSet<ResourceName> purchaseableResources = new HashSet<ResourceName>();
        int remainingCarryWeight = GetRemainingCarryWeight(node);

        org.storageInventoryCollection.GetTargets();

        // Every listed feed gets a zero slot in all three availability maps. Each feed therefore
        // yields a village and a warehouse option, plus a caravan option where policy allows.
        List<ResourceName> purchaseableFoods = MarketManager.instance.animalFeederFoodOrderedByWeightPrice;

        Dictionary<ResourceName, int> villageAvailability = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> caravanAvailability = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> warehouseAvailability = new Dictionary<ResourceName, int>();

        foreach (ResourceName purchaseableFood in purchaseableFoods)
        {
            purchaseableResources.Add(purchaseableFood);
            villageAvailability.Add(purchaseableFood, 0);
            caravanAvailability.Add(purchaseableFood, 0);
            warehouseAvailability.Add(purchaseableFood, 0);
        }

        // Copies the market's seller sets without the agent's own organization. Unlike the
        // below-market variant, caravan-family village sellers are not skipped.
        HashSet<ActiveOrganization> sellingOrganizations = new HashSet<ActiveOrganization>(MarketManager.instance.sellingVillageOrganizations);
        sellingOrganizations.Remove(org);
        foreach (ActiveOrganization sellingOrganization in sellingOrganizations)
        {
            AccumulateAvailabilityDict(sellingOrganization, purchaseableResources, villageAvailability, resourceFlowsSnapshot);
        }

        HashSet<ActiveOrganization> sellingCaravans = new HashSet<ActiveOrganization>(MarketManager.instance.sellingCaravanOrganizations);
        sellingCaravans.Remove(org);
        foreach (ActiveOrganization sellingCaravan in sellingCaravans)
        {
            AccumulateAvailabilityDict(sellingCaravan, purchaseableResources, caravanAvailability, resourceFlowsSnapshot);
        }

        AccumulateWarehouseAvailabilityDict(false, purchaseableResources, warehouseAvailability, resourceFlowsSnapshot);

        List<PurchaseOption> options = new List<PurchaseOption>();
        foreach (KeyValuePair<ResourceName, int> villageAvailabilityPair in villageAvailability)
        {
            options.Add(new PurchaseOption { resourceName = villageAvailabilityPair.Key,
                fromWarehouse = false, price = MarketManager.instance.GetMarketPrice(villageAvailabilityPair.Key),
                pricePerWeight = MarketManager.instance.GetPricePerWeight(villageAvailabilityPair.Key)});
        }

        // Caravan options get their import price per weight, so they sort with the others.
        foreach (KeyValuePair<ResourceName, int> caravanAvailabilityPair in caravanAvailability)
        {
            // Caravan options exist only where the resource's market policy lets caravans sell.
            // Their price per weight is the import price divided by unit weight, using integer
            // division with weight floored at 1; for example, import price 7 at weight 2 gives 3.
            if (EconomyManager.instance.resourceMarketPolicies[caravanAvailabilityPair.Key].caravansAllowedToSell)
            {
                options.Add(new PurchaseOption
                {
                    resourceName = caravanAvailabilityPair.Key,
                    fromWarehouse = false,
                    fromCaravan = true,
                    price = MarketManager.instance.GetResourceImportPrice(caravanAvailabilityPair.Key),
                    pricePerWeight = MarketManager.instance.GetResourceImportPrice(caravanAvailabilityPair.Key) /
                                     Mathf.Max(1, EconomyManager.instance.GetResourceWeight(caravanAvailabilityPair.Key))
                });
            }
        }

        foreach (KeyValuePair<ResourceName, int> warehouseAvailabilityPair in warehouseAvailability)
        {
            options.Add(new PurchaseOption
            {
                resourceName = warehouseAvailabilityPair.Key,
                fromWarehouse = true,
                price = MarketManager.instance.GetLocalWarehousePrice(warehouseAvailabilityPair.Key),
                pricePerWeight = MarketManager.instance.GetLocalWarehousePricePerWeight(warehouseAvailabilityPair.Key)
            });
        }

        // Sorts by pricePerWeight in ascending order, so the cheapest feed per weight comes first;
        // ties go village, then warehouse, then caravan.
        options.Sort((PurchaseOption optionA, PurchaseOption optionB) => {
            if (optionA.pricePerWeight == optionB.pricePerWeight)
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
            return optionA.pricePerWeight - optionB.pricePerWeight;
        });

        // fillWeight counts units. processedResources makes sure the plan's earlier purchase of a
        // feed is applied only once, even though a feed can have up to three options.
        int fillWeight = 0;
        HashSet<ResourceName> processedResources = new HashSet<ResourceName>();

        List<ResourceCostTuple> purchasedRawResources = new List<ResourceCostTuple>();
        List<ResourceCostTuple> purchasedCaravanResources = new List<ResourceCostTuple>();
        List<ResourceCostTuple> purchasedWarehouseResources = new List<ResourceCostTuple>();

        // Per-animal weight already covered in this plan, starting at 0 and tracked only for
        // animals whose animalFoodWeightLeft is positive.
        Dictionary<AnimalName, int> buyingAnimalFoodWeightLeftSnapshot = new Dictionary<AnimalName, int>();
        foreach (KeyValuePair<AnimalName, int> animalFoodWeightLeft in condition.animalFoodWeightLeft)
        {
            if (animalFoodWeightLeft.Value > 0)
            {
                buyingAnimalFoodWeightLeftSnapshot.Add(animalFoodWeightLeft.Key, 0);
            }
        }

        HashSet<AnimalName> animalsWithFoodLeft = new HashSet<AnimalName>(buyingAnimalFoodWeightLeftSnapshot.Keys);
        Dictionary<AnimalName, HashSet<ResourceName>> availableFoodForAnimals = AnimalManager.instance.GetAnimalFeederResourceSets();

        foreach (PurchaseOption option in options)
        {
            int unitWeight = EconomyManager.instance.GetResourceWeight(option.resourceName);
            int alreadyBoughtAmount = 0;
            // On a feed's first option, the weight the plan already bought goes to the animals
            // that eat it, in set order. Each animal takes at most its animalFoodWeightLeft minus
            // its snapshot value.
            if (alreadyBoughtDict.TryGetValue(option.resourceName, out int boughtAmount) && !processedResources.Contains(option.resourceName))
            {
                alreadyBoughtAmount = boughtAmount;

                int remainingBoughtAmountWeight = alreadyBoughtAmount * unitWeight;
                foreach (AnimalName animalWithFoodLeft in animalsWithFoodLeft)
                {
                    if (availableFoodForAnimals[animalWithFoodLeft].Contains(option.resourceName))
                    {
                        // Example: an animal with 12 left and 5 recorded takes min(7, 20) = 7,
                        // leaving 13 for the next animal.
                        int filled = Mathf.Min(condition.animalFoodWeightLeft[animalWithFoodLeft] - buyingAnimalFoodWeightLeftSnapshot[animalWithFoodLeft],
                            remainingBoughtAmountWeight);
                        remainingBoughtAmountWeight -= filled;
                        buyingAnimalFoodWeightLeftSnapshot[animalWithFoodLeft] += filled;

                        if (remainingBoughtAmountWeight == 0)
                            break;
                    }
                }
            }

            // Determine needed amount
            int remainingFoodWeight = 0;
            // The weight needed from this feed is the uncovered weight of every tracked animal
            // that can eat it.
            foreach (AnimalName animalWithFoodLeft in animalsWithFoodLeft)
            {
                if (availableFoodForAnimals[animalWithFoodLeft].Contains(option.resourceName))
                {
                    remainingFoodWeight += Mathf.Max(0, condition.animalFoodWeightLeft[animalWithFoodLeft]
                        - buyingAnimalFoodWeightLeftSnapshot[animalWithFoodLeft]);
                }
            }
            // Rounds up to whole units, so 10 weight at 3 per unit needs 4 units.
            int remainingAmount = Mathf.CeilToInt(remainingFoodWeight / (float)unitWeight);
            int availableAmount = 0;

            // Options with no need and no prior purchase are skipped without marking the feed
            // processed.
            if (remainingAmount != 0 || alreadyBoughtAmount != 0)
            {
                // Now constrain this required amount to the buying limits
                if (remainingAmount > 0)
                {
                    int maxBuyAmount = int.MaxValue;
                    if (unitWeight != 0)
                        maxBuyAmount = remainingCarryWeight / unitWeight;
                    Dictionary<ResourceName, int> availabilityDict = null;
                    if (option.fromWarehouse)
                        availabilityDict = warehouseAvailability;
                    else if (option.fromCaravan)
                        availabilityDict = caravanAvailability;
                    else
                        availabilityDict = villageAvailability;
                    // The amount is capped by carry weight, remaining need and the stock of this
                    // option's own source.
                    availableAmount  = Mathf.Min(maxBuyAmount, Mathf.Min(remainingAmount, availabilityDict[option.resourceName]));

                    int affordAmount = int.MaxValue;
                    if (option.price != 0)
                    {
                        affordAmount = goldAmount / option.price;
                    }
                    remainingAmount = Mathf.Min(affordAmount, availableAmount);
                }

                int remainingAmountPurchase = remainingAmount;
                processedResources.Add(option.resourceName);

                // Each purchase goes into its source's list, then spreads its weight over the
                // animals the same way prior purchases did.
                if (remainingAmountPurchase > 0)
                {
                    if (option.fromWarehouse)
                    {
                        purchasedWarehouseResources.Add(new ResourceCostTuple(option.resourceName, remainingAmountPurchase));
                    }
                    else if (option.fromCaravan)
                    {
                        purchasedCaravanResources.Add(new ResourceCostTuple(option.resourceName, remainingAmountPurchase));
                    }
                    else
                    {
                        purchasedRawResources.Add(new ResourceCostTuple(option.resourceName, remainingAmountPurchase));
                    }

                    fillWeight += remainingAmountPurchase;
                    remainingCarryWeight -= remainingAmountPurchase * unitWeight;
                    goldAmount -= remainingAmountPurchase * option.price;

                    int netPurchasedWeight = remainingAmountPurchase * unitWeight;

                    // Add to the snapshot
                    foreach (AnimalName animalWithFoodLeft in animalsWithFoodLeft)
                    {
                        if (availableFoodForAnimals[animalWithFoodLeft].Contains(option.resourceName))
                        {
                            int filled = Mathf.Min(condition.animalFoodWeightLeft[animalWithFoodLeft] - buyingAnimalFoodWeightLeftSnapshot[animalWithFoodLeft],
                                netPurchasedWeight);
                            netPurchasedWeight -= filled;
                            buyingAnimalFoodWeightLeftSnapshot[animalWithFoodLeft] += filled;

                            if (netPurchasedWeight == 0)
                                break;
                        }
                    }

                    // remainingAmountPurchase equals remainingAmount, so this leaves the whole
                    // loop only when gold cut the amount below availableAmount, which also skips
                    // the fulfilment check.
                    if (remainingAmountPurchase == remainingAmount && remainingAmount != availableAmount)
                    {
                        // Assumption for calculation: for each resource, we always purchase the max possible before going to the next one
                        break; //if we bought ONLY because of weight/gold and not because we needed this specific amount, then we break off the loop
                    }
                }

                // Stops once each tracked animal's snapshot value is at least its
                // condition.animalFoodWeight entry.
                bool allFoodLeftFulfilled = true;
                foreach (KeyValuePair<AnimalName, int> animalFoodWeightLeft in buyingAnimalFoodWeightLeftSnapshot)
                {
                    if (animalFoodWeightLeft.Value < condition.animalFoodWeight[animalFoodWeightLeft.Key])
                    {
                        allFoodLeftFulfilled = false;
                        break;
                    }
                }

                if (allFoodLeftFulfilled)
                    break;
            }
        }

        // Village, warehouse and caravan purchases are passed in that order, with both seller sets
        // and a false flag.
        return FinalizeEdgeForPurchase(purchasedRawResources, purchasedWarehouseResources, purchasedCaravanResources,
                warehouseAvailability, sellingOrganizations, sellingCaravans, resourceFlowsSnapshot, fillWeight, node, false);
    }
}
