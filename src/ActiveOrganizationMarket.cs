using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The family's market bookkeeping: what it bought and sold today and what that cost or earned,
/// what its buy lists still hold while its agents have purchases planned, and which animals and
/// corpses it still offers.
/// </summary>
public partial class ActiveOrganization
{
    #region Purchases
    /// <summary>
    /// Goods bought for one of the family's purchase goals. Warehouse goods are priced at the
    /// warehouse price (the caravan warehouse price when bought below market value), goods from a
    /// family at the market price; free goods cost nothing.
    /// </summary>
    public void OnResourcePurchased(Dictionary<ResourceName, int> purchased, bool fromWarehouse, bool costMoney = true, bool bellowMarket = false)
    {
        RecordPurchase(currentDayPurchasedDict, purchased, fromWarehouse, costMoney, bellowMarket);
    }

    /// <summary>
    /// Goods bought on the way while serving another goal (a meal at a bar, a drink).
    /// </summary>
    public void OnResourcePurchasedAdHoc(Dictionary<ResourceName, int> purchased, bool fromWarehouse, bool costMoney, bool bellowMarket = false)
    {
        RecordPurchase(currentDayPurchasedAdhocDict, purchased, fromWarehouse, costMoney, bellowMarket);
    }

    private void RecordPurchase(Dictionary<ResourceName, int> purchasedDict, Dictionary<ResourceName, int> purchased, bool fromWarehouse, bool costMoney, bool bellowMarket)
    {
        foreach (KeyValuePair<ResourceName, int> purchase in purchased)
        {
            AddToMarketDict(purchasedDict, purchase.Key, purchase.Value);
            if (!costMoney)
            {
                continue;
            }
            int price;
            if (fromWarehouse)
            {
                price = bellowMarket ? MarketManager.instance.GetCaravanWarehousePrice(purchase.Key) : MarketManager.instance.GetLocalWarehousePrice(purchase.Key);
            }
            else
            {
                price = MarketManager.instance.GetMarketPrice(purchase.Key);
            }
            RecordSpending(purchase.Key, price * purchase.Value);
        }
    }

    /// <summary>
    /// The ruler bought goods from a family or caravan through the warehouse book; they are valued
    /// at the market price.
    /// </summary>
    public void OnRulerResourcesPurchased(ResourceName resourceName, int amount)
    {
        AddToMarketDict(currentDayPurchasedDict, resourceName, amount);
        RecordSpending(resourceName, MarketManager.instance.GetMarketPrice(resourceName) * amount);
    }

    private void RecordSpending(ResourceName resourceName, int spent)
    {
        AddToMarketDict(currentDaySpentPerResourceDict, resourceName, spent);
        currentSeasonFinanceData.OnResourcePurchased(resourceName, spent);
    }
    #endregion

    #region Sales
    /// <summary>
    /// Goods sold from the family's stores: they leave what the family still offers today (the sell
    /// list itself is lowered by the seller's contracts), and paid sales count as income at the
    /// market price.
    /// </summary>
    public void OnResourcesSold(Dictionary<ResourceName, int> sold, bool costMoney)
    {
        foreach (KeyValuePair<ResourceName, int> sale in sold)
        {
            TakeFromMarketDict(remainingCurrentDaySellDict, sale.Key, sale.Value);
            FamilyStockData stock = familyStockData[(int)sale.Key];
            stock.soldAmount += sale.Value;
            familyStockData[(int)sale.Key] = stock;
            if (costMoney)
            {
                currentSeasonFinanceData.OnResourceSold(sale.Key, MarketManager.instance.GetMarketPrice(sale.Key) * sale.Value);
            }
        }
        RecordSale();
    }

    /// <summary>
    /// A sale from the family's stores: the time a private store's seller keeps standing is
    /// counted from it, and a caravan that sold keeps selling.
    /// </summary>
    private void RecordSale()
    {
        lastSellTimestamp = GameManager.instance.GetWorldTime();
        OnCaravanSoldAny();
    }

    /// <summary>
    /// The ruler sold goods from the warehouse; value is the money made.
    /// </summary>
    public void OnRulerResourcesSold(ResourceName resourceName, int value)
    {
        currentSeasonFinanceData.OnResourceSold(resourceName, value);
    }

    public void OnNormalAnimalSold(ActiveAnimal activeAnimalSold)
    {
        if (normalAnimalSellDict.TryGetValue(activeAnimalSold.animalName, out List<ActiveAnimal> offered) && offered.Remove(activeAnimalSold))
        {
            OnAnimalSellDictChanged.Invoke();
        }
        RecordSale();
    }

    public void OnButcherAnimalSold(ActiveAnimal activeAnimalSold)
    {
        if (butcherAnimalSellDict.TryGetValue(activeAnimalSold.animalName, out List<ActiveAnimal> offered) && offered.Remove(activeAnimalSold))
        {
            OnAnimalSellDictChanged.Invoke();
        }
        RecordSale();
    }

    public void OnCorpseAnimalSold(Corpse corpseSold)
    {
        AnimalName animalName = ((BaseAnimal)corpseSold.mortalBase).animalName;
        if (corpseAnimalSellDict.TryGetValue(animalName, out List<Corpse> offered) && offered.Remove(corpseSold))
        {
            OnAnimalCorpseSellDictChanged.Invoke();
        }
        corpseStockData.soldAmount += 1;
        RecordSale();
    }

    /// <summary>
    /// An animal offered for butchering died between two market ticks: its corpse is offered in its
    /// place, unless it has already decayed past what may be sold.
    /// </summary>
    public void AddCorpseToSellDictOutsideMarketTick(Corpse corpse)
    {
        AnimalName animalName = ((BaseAnimal)corpse.mortalBase).animalName;
        if (corpse.GetDecayPercentage() >= AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage)
        {
            return;
        }
        if (!corpseAnimalSellDict.TryGetValue(animalName, out List<Corpse> offered))
        {
            offered = new List<Corpse>();
            corpseAnimalSellDict.Add(animalName, offered);
        }
        if (!offered.Contains(corpse))
        {
            offered.Add(corpse);
            OnAnimalCorpseSellDictChanged.Invoke();
        }
    }
    #endregion

    #region Stock
    /// <summary>
    /// Once a day the amount the family puts out for sale of each good follows what it sold of it:
    /// a share sold above the desired band raises it, a share below lowers it (never to zero, so a
    /// good keeps being offered), and the count of sold goods starts again.
    /// </summary>
    private void UpdateFamilyStock(MarketData marketData)
    {
        for (int i = 0; i < familyStockData.Count; i++)
        {
            familyStockData[i] = GetUpdatedStock(familyStockData[i], marketData);
        }
        corpseStockData = GetUpdatedStock(corpseStockData, marketData);
    }

    private static FamilyStockData GetUpdatedStock(FamilyStockData stock, MarketData marketData)
    {
        if (stock.currentMaxAmount > 0f)
        {
            float soldPercentage = stock.soldAmount / stock.currentMaxAmount;
            if (soldPercentage > marketData.familyDesiredSoldStockPercentage.y)
            {
                float multiplier = marketData.familySellStockIncreaseRatePerPercentage * 100 *
                                   Mathf.Min(soldPercentage - marketData.familyDesiredSoldStockPercentage.y, marketData.familySellStockIncreaseMaxRate);
                stock.currentMaxAmount += stock.currentMaxAmount * multiplier;
            }
            else if (soldPercentage < marketData.familyDesiredSoldStockPercentage.x)
            {
                float multiplier = marketData.familySellStockDecreasesRatePerPercentage * 100 *
                                   Mathf.Min(marketData.familyDesiredSoldStockPercentage.x - soldPercentage, marketData.familySellStockDecreaseMaxRate);
                stock.currentMaxAmount = Mathf.Max(0.5001f, stock.currentMaxAmount - stock.currentMaxAmount * multiplier);
            }
        }
        stock.soldAmount = 0f;
        return stock;
    }
    #endregion

    #region Buy lists
    /// <summary>
    /// A planned purchase takes its goods off the buy list of their type, so other agents do not
    /// plan to buy them again; FreeToPurchaseList gives them back when the plan is dropped.
    /// </summary>
    public void ReserveFromPurchaseList(ResourceType resourceType, List<ResourceCostTuple> resources)
    {
        ChangePurchaseList(resourceType, resources, -1);
    }

    public void FreeToPurchaseList(ResourceType resourceType, List<ResourceCostTuple> resources)
    {
        ChangePurchaseList(resourceType, resources, 1);
    }

    /// <summary>
    /// Goods donated to the family no longer need to be bought: they come off whichever buy list
    /// holds them (the daily update lists food and equipment goods on the commodity list), and
    /// food also off the ingredient weight still to buy.
    /// </summary>
    public void DeductResourcesFromPurchaseListByDonation(List<ResourceCostTuple> donatedResources)
    {
        ChangeBuyList(buyPotionsList, donatedResources, -1);
        ChangeBuyList(buyCommodityList, donatedResources, -1);
        ChangeBuyList(buyMaterialsList, donatedResources, -1);
        ChangeBuyList(buyDrinksList, donatedResources, -1);
        foreach (ConditionedPurchaseEquipment conditioned in buyEquipmentList)
        {
            ChangeBuyList(conditioned.priorityOrder, donatedResources, -1);
        }
        foreach (ResourceCostTuple donated in donatedResources)
        {
            if ((EconomyManager.instance.GetResourceType(donated.first) & ResourceType.Food) != 0)
            {
                ChangeFoodPurchase(donated, -1);
            }
        }
    }

    private void ChangePurchaseList(ResourceType resourceType, List<ResourceCostTuple> resources, int sign)
    {
        switch (resourceType)
        {
            case ResourceType.Potions:
                ChangeBuyList(buyPotionsList, resources, sign);
                break;
            case ResourceType.Commodity:
                ChangeBuyList(buyCommodityList, resources, sign);
                break;
            case ResourceType.Material:
                ChangeBuyList(buyMaterialsList, resources, sign);
                break;
            case ResourceType.Drink:
                ChangeBuyList(buyDrinksList, resources, sign);
                break;
            case ResourceType.Equipment:
                foreach (ConditionedPurchaseEquipment conditioned in buyEquipmentList)
                {
                    ChangeBuyList(conditioned.priorityOrder, resources, sign);
                }
                break;
            case ResourceType.Food:
                foreach (ResourceCostTuple resource in resources)
                {
                    ChangeFoodPurchase(resource, sign);
                }
                break;
        }
    }

    /// <summary>
    /// Only entries already on the list change; an amount never drops below zero.
    /// </summary>
    private static void ChangeBuyList(List<ResourceCostTuple> buyList, List<ResourceCostTuple> resources, int sign)
    {
        foreach (ResourceCostTuple resource in resources)
        {
            foreach (ResourceCostTuple entry in buyList)
            {
                if (entry.first == resource.first)
                {
                    entry.second = Mathf.Max(0, entry.second + sign * resource.second);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Food is bought by ingredient weight. For normal meals the weight comes first out of what is
    /// left for ingredients other than the dominant one, the rest out of the weight left for any
    /// ingredient; for excellent meals out of what is left for the food's ingredient.
    /// </summary>
    private void ChangeFoodPurchase(ResourceCostTuple food, int sign)
    {
        CookingIngredient ingredient = EconomyManager.instance.GetResourceIngredient(food.first);
        int weight = food.second * EconomyManager.instance.GetResourceWeight(food.first);
        if (buyFoodInfo.normalMeal)
        {
            if (sign < 0)
            {
                int fromNonMost = 0;
                if (ingredient != buyFoodInfo.normalMostIngridient)
                {
                    fromNonMost = Mathf.Min(weight, buyFoodInfo.normalNonMostIngredientWeightLeft);
                    buyFoodInfo.normalNonMostIngredientWeightLeft -= fromNonMost;
                }
                int fromAny = Mathf.Min(weight - fromNonMost, buyFoodInfo.normalAnyIngredientWeightLeft);
                buyFoodInfo.normalAnyIngredientWeightLeft -= fromAny;
                buyFoodInfo.normalIngredientPurchaseCategories[ingredient] += fromAny;
            }
            else
            {
                int toAny = Mathf.Min(weight, buyFoodInfo.normalIngredientPurchaseCategories[ingredient]);
                buyFoodInfo.normalIngredientPurchaseCategories[ingredient] -= toAny;
                buyFoodInfo.normalAnyIngredientWeightLeft += toAny;
                if (ingredient != buyFoodInfo.normalMostIngridient)
                {
                    buyFoodInfo.normalNonMostIngredientWeightLeft = Mathf.Min(buyFoodInfo.normalNonMostIngredientWeight,
                        buyFoodInfo.normalNonMostIngredientWeightLeft + weight - toAny);
                }
            }
        }
        else if (buyFoodInfo.excellentIngredientPurchaseCategoriesLeft.ContainsKey(ingredient))
        {
            buyFoodInfo.excellentIngredientPurchaseCategoriesLeft[ingredient] =
                Mathf.Max(0, buyFoodInfo.excellentIngredientPurchaseCategoriesLeft[ingredient] + sign * weight);
        }
    }

    /// <summary>
    /// Animal feed is bought by weight per animal kind; the weight of each feed goes to the first
    /// kind that eats it and still needs (or, when freed, is missing) feed.
    /// </summary>
    public void ReserveFromPurchaseListAnimalFood(List<ResourceCostTuple> resources)
    {
        ChangeAnimalFoodPurchase(resources, -1);
    }

    public void FreeToPurchaseListAnimalFood(List<ResourceCostTuple> resources)
    {
        ChangeAnimalFoodPurchase(resources, 1);
    }

    private void ChangeAnimalFoodPurchase(List<ResourceCostTuple> resources, int sign)
    {
        foreach (ResourceCostTuple resource in resources)
        {
            int weight = resource.second * EconomyManager.instance.GetResourceWeight(resource.first);
            foreach (AnimalName animalName in new List<AnimalName>(buyAnimalFoodInfo.animalFoodWeightLeft.Keys))
            {
                if (weight <= 0)
                {
                    break;
                }
                if (!AnimalManager.instance.GetAnimalFeederResources(animalName).Contains(resource.first))
                {
                    continue;
                }
                int left = buyAnimalFoodInfo.animalFoodWeightLeft[animalName];
                int change = sign < 0 ? Mathf.Min(weight, left) : Mathf.Min(weight, buyAnimalFoodInfo.animalFoodWeight[animalName] - left);
                buyAnimalFoodInfo.animalFoodWeightLeft[animalName] = left + sign * change;
                weight -= change;
            }
        }
    }

    /// <summary>
    /// An animal planned to be bought takes one place of its kind and gender off the animal buy
    /// lists (or, for butchering, its share of standard animal units); freeing gives it back.
    /// </summary>
    public void ReserveFromAnimalPurchaseList(IAITargetable target)
    {
        ChangeAnimalPurchase(target, -1);
    }

    public void FreeFromAnimalPurchaseList(IAITargetable target)
    {
        ChangeAnimalPurchase(target, 1);
    }

    private void ChangeAnimalPurchase(IAITargetable target, int sign)
    {
        BaseAnimal baseAnimal = null;
        if (target is ActiveAnimal activeAnimal)
        {
            baseAnimal = activeAnimal.baseAnimal;
            if (activeAnimal.AvailableForButchering() && buyButcherableAnimalOrCorpseSAUInfoBase > 0)
            {
                ChangeButcherablePurchase(baseAnimal.animalName, sign);
                return;
            }
        }
        else if (target is Corpse corpse)
        {
            ChangeButcherablePurchase(((BaseAnimal)corpse.mortalBase).animalName, sign);
            return;
        }
        if (baseAnimal == null)
        {
            return;
        }
        Dictionary<AnimalName, int> buyInfo = baseAnimal.gender == Gender.Male ? buyNormalAnimalMaleInfo : buyNormalAnimalFemaleInfo;
        Dictionary<AnimalName, int> buyInfoBase = baseAnimal.gender == Gender.Male ? buyNormalAnimalMaleInfoBase : buyNormalAnimalFemaleInfoBase;
        if (buyInfo.TryGetValue(baseAnimal.animalName, out int toBuy))
        {
            int maximum = buyInfoBase.TryGetValue(baseAnimal.animalName, out int baseAmount) ? baseAmount : int.MaxValue;
            buyInfo[baseAnimal.animalName] = Mathf.Clamp(toBuy + sign, 0, maximum);
        }
    }

    private void ChangeButcherablePurchase(AnimalName animalName, int sign)
    {
        float units = AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
        buyButcherableAnimalOrCorpseSAUInfo = Mathf.Clamp(buyButcherableAnimalOrCorpseSAUInfo + sign * units, 0f, buyButcherableAnimalOrCorpseSAUInfoBase);
    }

    /// <summary>
    /// How many females and males of a kind the ruler still has to obtain to own totalRequired of
    /// them, split the way the kind's asset distributes a herd of that size.
    /// </summary>
    public (int, int) GetRulerRequiredAnimalsToZoneLimitations(AnimalName animalName, int totalRequired)
    {
        Vector2Int target = AnimalManager.instance.GetAnimalAsset(animalName).GetTargetFemaleToMaleDistribution(totalRequired);
        int females = 0;
        int males = 0;
        if (activeAnimalMemberDict.TryGetValue(animalName, out List<ActiveAnimal> owned))
        {
            foreach (ActiveAnimal animal in owned)
            {
                if (animal.baseAnimal.gender == Gender.Female)
                {
                    females++;
                }
                else
                {
                    males++;
                }
            }
        }
        return (Mathf.Max(0, target.x - females), Mathf.Max(0, target.y - males));
    }
    #endregion

    private static void AddToMarketDict(Dictionary<ResourceName, int> dict, ResourceName resourceName, int amount)
    {
        if (dict.ContainsKey(resourceName))
        {
            dict[resourceName] += amount;
        }
        else
        {
            dict.Add(resourceName, amount);
        }
    }

    private static void TakeFromMarketDict(Dictionary<ResourceName, int> dict, ResourceName resourceName, int amount)
    {
        if (dict.TryGetValue(resourceName, out int current))
        {
            if (current - amount > 0)
            {
                dict[resourceName] = current - amount;
            }
            else
            {
                dict.Remove(resourceName);
            }
        }
    }
}
