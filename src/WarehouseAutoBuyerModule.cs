/*
 * Automatically buys goods and animals for the player's ruling organization from local and caravan
 * sellers. Update does nothing while game speed is 0 or below or outside valid purchase hours;
 * otherwise it runs five passes: local resources, caravan resources, local butcherable animals and
 * corpses, and local and caravan offspring animals. Wanted amounts and prices arrive as
 * MarketManager method groups through the delegates, so one routine serves both local and caravan
 * sellers. Each pass reads the ruler's free money once at its start and then tracks its own
 * spending in a local count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WarehouseAutoBuyerModule
{
    /// <summary>
    /// These signatures let MarketManager methods be passed straight in as amount and price
    /// providers.
    /// </summary>
    private delegate int BuyResourceAmountFunction(ResourceName item);
    private delegate int BuyResourcePriceFunction(ResourceName item);
    private delegate int BuyAnimalAmountFunction(AnimalName item);
    private delegate (int female, int male) BuyAnimalAmountBySexFunction(AnimalName item);
    private delegate int BuyAnimalPriceFunction(AnimalName item);

    /// <summary>
    /// One candidate animal purchase, holding its computed price and the organization selling it.
    /// </summary>
    private struct WarehouseAutoBuyAnimalOption
    {
        public BaseAnimal animal;
        public int price;
        public ActiveOrganization sellingOrganization;
    }

    public void Update()
    {
        if (GameManager.instance.GetGameSpeedLvl() <= 0 ||
            !MarketManager.instance.IsValidVillagerPurchaseHour())
        {
            return;
        }

        TryBuyResources(MarketManager.instance.GetLocalWarehouseBuyAmount, 
            MarketManager.instance.GetMarketPrice,
            MarketManager.instance.sellingVillageOrganizations);

        TryBuyResources(MarketManager.instance.GetCaravanWarehouseBuyAmount,
            MarketManager.instance.GetResourceImportPrice,
            MarketManager.instance.sellingCaravanOrganizations, true);

        TryBuyButcherableAnimalsAndCorpses(MarketManager.instance.GetLocalWarehouseButcherableBuyAmount,
            MarketManager.instance.GetButcherableMarketPrice, MarketManager.instance.sellingVillageOrganizations);

        TryBuyNormalAnimals(MarketManager.instance.GetLocalWarehouseOffspringBuyAmount,
            MarketManager.instance.GetOffspringMarketPrice,
            MarketManager.instance.sellingVillageOrganizations);

        TryBuyNormalAnimals(MarketManager.instance.GetCaravanWarehouseOffspringBuyAmount,
            MarketManager.instance.GetOffspringImportPrice,
            MarketManager.instance.sellingCaravanOrganizations, true);
    }

    

    /// <summary>
    /// For each resource type with a positive wanted amount, sellers are visited in set order. Each
    /// one sells the smallest of: the amount still wanted, the amount still affordable, its free
    /// stock, and its listed amount minus what is already planned. Example: want 10 at price 3 with
    /// 20 money, so 6 are affordable. A seller lists 8 with 5 planned, leaving 3, and has 7 in
    /// stock, so 3 are bought. Money drops to 11 and the wanted amount drops to 7.
    /// </summary>
    private void TryBuyResources(BuyResourceAmountFunction buyResourceAmountFunction, BuyResourcePriceFunction buyResourcePriceFunction,
        HashSet<ActiveOrganization> sellingOrganizations, bool isFromCaravan = false)
    {
        int totalMoney = PlayerManager.instance.GetActiveRulingOrganization().inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);
        foreach (ResourceName resourceName in Enum.GetValues(typeof(ResourceName)))
        {
            int passAmount = buyResourceAmountFunction(resourceName);

            if (passAmount > 0)
            {
                int resourcePrice = buyResourcePriceFunction(resourceName);

                foreach (var organization in sellingOrganizations)
                {
                    var remainingSellDict = organization.remainingSellDict;
                    var sellerInventory = organization.inanimateWithStoreInventoryCollection.GetInventory();
                    var plannedPurchaseFromSellDict = organization.plannedPurchaseFromSellDict;
                    var sellerStorefront = organization.GetOwnedStorefront();

                    // No storefront no buying
                    if (sellerStorefront == null)
                        continue;

                    // Organization has resource to sell and is allowed to do so
                    if (!remainingSellDict.TryGetValue(resourceName, out int sellAmount))
                        continue;

                    // How much of that has already been purchased from
                    plannedPurchaseFromSellDict.TryGetValue(resourceName, out int plannedPurchase);

                    int potentialBuyFromOrganization = Mathf.Max(0, sellAmount - plannedPurchase);

                    // Make sure it has enough of this resource available
                    int maxBuyAmount = Mathf.Min(sellerInventory.GetFreeResourceAmount(resourceName), potentialBuyFromOrganization);
                    // Integer division rounds affordability down, so the purchase never exceeds
                    // the tracked money.
                    maxBuyAmount = Mathf.Min(new int[] {
                            passAmount,
                            totalMoney / resourcePrice,
                            maxBuyAmount,
                        });

                    if (maxBuyAmount > 0)
                    {
                        MarketManager.instance.RulerBuyResources(organization, sellerStorefront, resourceName, maxBuyAmount, isFromCaravan, true);
                        // Both counters are local, so the next seller is limited by whatever
                        // budget and demand remain.
                        totalMoney -= maxBuyAmount * resourcePrice;
                        passAmount -= maxBuyAmount;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each species with female or male demand, collects the offers of the wanted sex that are
    /// affordable at the pass's starting money. It then sorts them from most to least expensive and
    /// buys from the top until demand or money runs out. Every seller's dictionary must hold a list
    /// for each AnimalName value, since the indexer throws on a missing key.
    /// </summary>
    private void TryBuyNormalAnimals(BuyAnimalAmountBySexFunction buyAnimalAmountFunction, BuyAnimalPriceFunction buyAnimalPriceFunction, 
        HashSet<ActiveOrganization> sellingOrganizations, bool isFromCaravan = false)
    {
        int totalMoney = PlayerManager.instance.GetActiveRulingOrganization().inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);

        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            var passAmounts = buyAnimalAmountFunction(animalName);
            bool buyFemale = passAmounts.female > 0;
            bool buyMale = passAmounts.male > 0;

            if (buyFemale || buyMale)
            {
                int animalPrice = buyAnimalPriceFunction(animalName);

                // Get list of all options
                List<WarehouseAutoBuyAnimalOption> autoBuyAnimalOptions = new List<WarehouseAutoBuyAnimalOption>();

                foreach (var organization in sellingOrganizations)
                {
                    var sellAnimalList = organization.normalAnimalSellDict[animalName];

                    foreach (var animal in sellAnimalList)
                    {
                        bool isFemale = animal.baseAnimal.gender == Gender.Female;

                        // Check if the gender matches request
                        if (!((isFemale && buyFemale) || (!isFemale && buyMale)))
                            continue;

                        // The base price is scaled by the animal's percentage and rounded up: 0.75
                        // × 10 = 7.5 becomes 8.
                        int price = Mathf.CeilToInt(animal.GetPricePercentageForNormal() * animalPrice);
                        if (price <= totalMoney)
                            autoBuyAnimalOptions.Add(new WarehouseAutoBuyAnimalOption()
                            {
                                animal = animal.baseAnimal,
                                price = price,
                                sellingOrganization = organization,
                            });
                    }
                }

                // Order by price high to low
                autoBuyAnimalOptions.Sort((optionA, optionB) => {
                    // Subtracting A from B sorts in descending order. List.Sort is unstable, so
                    // options with equal prices come out in no fixed order.
                    return optionB.price - optionA.price;
                });

                // Pick the most expensive until we hit the villagers budget also make sure the amounts are met


                for (int i = 0; i < autoBuyAnimalOptions.Count && (passAmounts.female > 0 || passAmounts.male > 0); ++i)
                {
                    var option = autoBuyAnimalOptions[i];
                    // Stops the whole species at the first option it cannot afford, without
                    // looking at the cheaper options after it.
                    if (totalMoney < option.price)
                        break;

                    // First check if our previous options already bought the needed amount
                    // This could have changed since we adjust our pass amounts while buying
                    bool isFemalePass = passAmounts.female > 0;
                    bool isMalePass = passAmounts.male > 0;
                    bool isFemaleOption = option.animal.gender == Gender.Female;

                    // Skip if gender is not buy-able, because we purchased our needed amount already
                    if (!((isFemaleOption && isFemalePass) || (!isFemaleOption && isMalePass)))
                        continue;

                    // Buy the animal
                    MarketManager.instance.TransferAnimalBetweenFamilies(option.animal, option.sellingOrganization,
                        PlayerManager.instance.GetActiveRulingOrganization(), true);
                    MarketManager.instance.RulerCreateMoneyContractsFromPurchasing(option.sellingOrganization, option.price);

                    if (isFromCaravan)
                        MarketManager.instance.OnAutoPurchasedOffspringAnimalFromCaravan(option.animal.animalName);
                    else
                        MarketManager.instance.OnAutoPurchasedOffspringAnimalFromLocal(option.animal.animalName);

                    // Money and the demand for the matching sex go down only after a purchase,
                    // which is why the sex check above is repeated for each option.
                    totalMoney -= option.price;

                    // Adjust pass amounts
                    if (option.animal.gender == Gender.Female)
                        passAmounts.female--;
                    else
                        passAmounts.male--;
                }
            }
        }
    }

    /// <summary>
    /// Treats living butcherable animals and corpses as one pool with a single count and no split
    /// by sex. Corpses qualify only when their decay is below the allowed percentage. Every
    /// purchase is reported through the local butcherable callback.
    /// </summary>
    private void TryBuyButcherableAnimalsAndCorpses(BuyAnimalAmountFunction buyAnimalAmountFunction,
        BuyAnimalPriceFunction buyAnimalPriceFunction,
        HashSet<ActiveOrganization> sellingOrganizations)
    {
        int totalMoney = PlayerManager.instance.GetActiveRulingOrganization().inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);

        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            int passAmount = buyAnimalAmountFunction(animalName);

            if (passAmount > 0)
            {
                int animalPrice = buyAnimalPriceFunction(animalName);

                // Get list of all options
                List<WarehouseAutoBuyAnimalOption> autoBuyAnimalOptions = new List<WarehouseAutoBuyAnimalOption>();

                foreach (var organization in sellingOrganizations)
                {
                    // Butcherable animals
                    var sellAnimalList = organization.butcherAnimalSellDict[animalName];
                    foreach (var animal in sellAnimalList)
                    {
                        int price = Mathf.CeilToInt(animal.GetPricePercentageForButcherable() * animalPrice);
                        if (price <= totalMoney)
                            autoBuyAnimalOptions.Add(new WarehouseAutoBuyAnimalOption()
                            {
                                animal = animal.baseAnimal,
                                price = price,
                                sellingOrganization = organization,
                            });
                    }

                    // Corpse animals
                    var sellCorpseList = organization.corpseAnimalSellDict[animalName];
                    foreach (var animal in sellCorpseList)
                    {
                        int price = Mathf.CeilToInt(animal.GetPricePercentage() * animalPrice);
                        // The cast with 'as' yields null if the corpse's mortalBase is not a
                        // BaseAnimal.
                        if (price <= totalMoney && animal.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage)
                            autoBuyAnimalOptions.Add(new WarehouseAutoBuyAnimalOption()
                            {
                                animal = animal.mortalBase as BaseAnimal,
                                price = price,
                                sellingOrganization = organization,
                            });
                    }
                }

                // Order by price high to low
                autoBuyAnimalOptions.Sort((optionA, optionB) => {
                    return optionB.price - optionA.price;
                });

                // Pick the most expensive until we hit the villagers budget also make sure the amounts are met
                for (int i = 0; i < autoBuyAnimalOptions.Count && passAmount > 0; --passAmount, ++i)
                {
                    var option = autoBuyAnimalOptions[i];
                    if (totalMoney < option.price)
                        break;

                    // Buy the animal
                    MarketManager.instance.TransferAnimalBetweenFamilies(option.animal, option.sellingOrganization,
                        PlayerManager.instance.GetActiveRulingOrganization(), true);
                    MarketManager.instance.RulerCreateMoneyContractsFromPurchasing(option.sellingOrganization, option.price);

                    MarketManager.instance.OnAutoPurchasedButcherableAnimalFromLocal(option.animal.animalName);
                    totalMoney -= option.price;
                }
            }
        }
    }
}
