/*
 * ScriptableObject asset that holds a resource's design data and the economy estimates derived
 * from it. OnValidate recomputes every MReadOnly figure: it walks the primary recipe chain through
 * GetResourceProductionCostR to gather per-unit ingredient amounts, recipe times and step counts,
 * then derives hourly rates, profit and a recommended price. It also writes this resource's hourly
 * demand into each countable ingredient's definition, so ingredient assets hold state written by
 * the resources made from them. The profitability checks read the cached cost list and query
 * MarketManager prices at runtime. The Update and Refresh methods rerun OnValidate before copying
 * results into editable fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Resource", menuName = "Definitions/Resource")]
public class ResourceDefinition : ScriptableObject
{
    public ResourceName resourceName;
    public ResourceType resourceType;
    public SeasonName primarySeasons;
    public CookingIngredient cookingIngredient;
    public Sprite mainIcon;
    public int weightPerUnit;
    public ProductionTier productionTier;
    public LuxuryTier luxuryTier;
    public bool brakesCartDraggable = true;
    public bool isCartDraggable;
    public Sprite[] groundSprites;
    public int startingPrice;
    [MReadOnly]
    public float weightToPrice;
    public Sprite[] linkedSprites;
    public bool uncountable;
    public bool canBeLootedForThievery;
    public bool specialStorageResourceWithRemoveOnTrashpile;
    public bool forbiddenFromDonations;

    [Header("Market")]
    public bool isInnTradeable;
    public bool isMarketTradeable;
    public bool isWarehouseTradeable;
    public bool alwaysProfitable;
    [FormerlySerializedAs("dailyMinSellAmountPerFamily")]
    [MReadOnly]
    public int dailyBaseMaxSellAmountPerFamily;
    public int dailyMinSellWeightPerFamily = 20000;
    [FormerlySerializedAs("yearlyMinimumProduceAmountPerFamily")]
    [FormerlySerializedAs("minimumSellAmountPerFamily")]
    [SerializeField]
    public int yearlyMinimumProduceAmountInSettlement;

    [FormerlySerializedAs("minimumSellWeightPerFamily")]
    [MReadOnly]
    public int yearlyMinimumProduceWeightPerFamily;
    
    public int estimatedProduceAmountPerYear;
    [Header("Taxation")]
    public bool taxable;
    [FormerlySerializedAs("kingTaxable")]
    public bool canBeRequestedInQuests;

    [Header("Passive income")]
    public bool suppliedToNoblemen;
    [Range(0, 1)]
    public float chanceToBeSupplied;
    public Vector2Int minMaxRandomToBeSupplied;
    [FormerlySerializedAs("alcoholStackResource")]
    public ResourceDefinition alcoholContainerResource;


    [Range(0, 1)]
    public float materialWeightEfficiency = 1.0f;

    [Header("Production Estimates")]
    public ProductionRecipe[] containedAsCost;
    public ProductionRecipe[] containedAsProduction;
    public ProductionRecipe primaryProductionRecipe;

    [Range(0, 1)]
    public float productionEfficiencyPriceChange;
    [MReadOnly]
    public float calculatedEfficiencyChange;

    [MReadOnly]
    public List<ResourceCostTupleFloatSO> recipeBasedProductionCost;
    [MReadOnly]
    public float productionCostWeight;
    [MReadOnly]
    public float productionWasteWeightRatio;
    [MReadOnly]
    public float averageIngredientWeight;

    [MReadOnly]
    public List<ResourceCostTupleFloatSO> hourlyDemand;
    [MReadOnly]
    public float hourlyDemandTotal;
    [MReadOnly]
    public float hourlyProductionWithProcessing;
    [MReadOnly]
    public float hourlyProduction;
    [MReadOnly]
    public float amountPerProduction;
    [MReadOnly]
    public float hoursToProduceRecipe;
    [MReadOnly]
    public float hoursToProduceItem;
    [MReadOnly]
    public float hoursToProduceRecipeWithProcessing;
    [MReadOnly]
    public float hoursToProduceItemWithProcessing;
    [MReadOnly]
    public uint estimatedProductionStepsAmount;
    [MReadOnly]
    public int estimatedBaseResourceCost;
    [MReadOnly]
    public uint profitPerUnit;
    [MReadOnly]
    public float hourlySalaryFromProduction;
    [MReadOnly]
    public float estimatedYearlyProduceAmount;
    [MReadOnly]
    public float convertedSTUPrice;
    [MReadOnly]
    public int recommendedStartingPrice;
    [MReadOnly]
    public float productionTimeForMinimumWage;

    void OnValidate()
    {
        // Clamped to at least 1, so the per-family weight below is never zero or negative unless
        // weightPerUnit is.
        yearlyMinimumProduceAmountInSettlement = Mathf.Max(yearlyMinimumProduceAmountInSettlement, 1);
        yearlyMinimumProduceWeightPerFamily = yearlyMinimumProduceAmountInSettlement * weightPerUnit;

        // Turns the daily weight allowance into a unit count: 20000 / 500 gives 40 units; a
        // weightless resource gets no unit limit.
        if (weightPerUnit > 0)
            dailyBaseMaxSellAmountPerFamily = dailyMinSellWeightPerFamily / weightPerUnit;
        else
            dailyBaseMaxSellAmountPerFamily = int.MaxValue;

        if (isCartDraggable)
        {
            if (groundSprites == null || groundSprites.Length == 0)
            {
                Debug.LogError("Cart draggable resource must have ground sprites " + resourceName.ToString());
            }
        }

        if (startingPrice != 0)
        {
            // Weight per unit of price: weight 500 at price 25 gives 20. It keeps its old value
            // while the price is zero.
            weightToPrice = weightPerUnit / (float)startingPrice;
        }

        // Sums the demand entries that other definitions wrote into this list during their own
        // OnValidate runs.
        hourlyDemandTotal = 0;
        foreach (ResourceCostTupleFloatSO cost in hourlyDemand)
        {
            hourlyDemandTotal += cost.second;
        }

        estimatedProductionStepsAmount = 0;
        uint productionTime = 0;
        uint productionTimeWithProcessing = 0;
        // A fresh list each run keeps the amounts from accumulating across validations; the
        // recursion fills it with ingredients needed for one unit of output.
        recipeBasedProductionCost = new List<ResourceCostTupleFloatSO>();
        amountPerProduction = GetResourceProductionCostR(this, 1, ref recipeBasedProductionCost, ref estimatedProductionStepsAmount, ref productionTime, ref productionTimeWithProcessing);
        // Recipe times are summed in seconds and converted to hours here; the per-item figures
        // divide by the recipe yield.
        hoursToProduceRecipeWithProcessing = (float)productionTimeWithProcessing / 60 / 60;
        hoursToProduceItemWithProcessing = hoursToProduceRecipeWithProcessing / amountPerProduction;
        hoursToProduceRecipe = productionTime / 60f / 60f;
        hoursToProduceItem = hoursToProduceRecipe / amountPerProduction;

        hourlyProductionWithProcessing = amountPerProduction / hoursToProduceRecipeWithProcessing;
        hourlyProduction = amountPerProduction / hoursToProduceRecipe;

        // The numerator is divided by hours per item, so 2 hours per item gives 200; zero hours
        // gives 0.
        estimatedYearlyProduceAmount = hoursToProduceItem == 0 ? 0 : (400) / hoursToProduceItem;

        estimatedBaseResourceCost = 0;
        productionCostWeight = 0;
        float averageDividend = 0;
        foreach (ResourceCostTupleFloatSO resourceCostTuple in recipeBasedProductionCost)
        {
            averageDividend += resourceCostTuple.second;
            // Ingredient amounts are fractional per unit, so each ingredient's price and weight
            // contribution is rounded up separately.
            estimatedBaseResourceCost += Mathf.CeilToInt(resourceCostTuple.first.startingPrice * (resourceCostTuple.second));
            productionCostWeight += Mathf.CeilToInt(resourceCostTuple.first.weightPerUnit * (resourceCostTuple.second));

            // An uncountable resource records no demand on its ingredients.
            if (!uncountable)
            {
                bool exists = false;
                foreach (ResourceCostTupleFloatSO resourceDemand in resourceCostTuple.first.hourlyDemand)
                {

                    if (resourceDemand.first == this)
                    {
                        exists = true;
                        // Demand is ingredient amount per recipe over recipe hours: 0.4 units over
                        // 2 hours gives 0.2 per hour. An existing entry is overwritten, so
                        // repeated validation does not add duplicates.
                        resourceDemand.second = resourceCostTuple.second / hoursToProduceRecipe;
                        break;
                    }
                }
                if (!exists)
                {
                    resourceCostTuple.first.hourlyDemand.Add(new ResourceCostTupleFloatSO(this, resourceCostTuple.second / hoursToProduceRecipe));
                }
            }
        }

        // Mean weight per unit of ingredient, with each ingredient weighted by its amount; zero
        // when there are no ingredients.
        averageIngredientWeight = averageDividend == 0 ? 0 : productionCostWeight / averageDividend;
        productionWasteWeightRatio = weightPerUnit / productionCostWeight;

        // Negative margins are clamped to 0 before the unsigned cast.
        profitPerUnit = (uint)Mathf.Max(startingPrice - estimatedBaseResourceCost, 0);
        hourlySalaryFromProduction = profitPerUnit / hoursToProduceItem;

        // The base is the tier's enum value plus one; tier bonuses below are cumulative, so
        // Processed gets 8 + 9 + 14 = 31.
        float minimumBase = ((int)productionTier + 1);
        int harvested = 8;
        int extraction = 9;
        int processing = 14;
        int crafting = 24;
        int wagePerHour = 15;
        int maxWeightPerUnit = 100;
        int clampFactor = 30;

        float percentBonus = 0;

        if (productionTier == ProductionTier.Harvested)
        {
            percentBonus = harvested;
        }

        else if (productionTier == ProductionTier.Extracted)
        {
            percentBonus = harvested + extraction;
        }

        else if (productionTier == ProductionTier.Processed)
        {
            percentBonus = harvested + extraction + processing;
        }

        else if (productionTier == ProductionTier.Crafted)
        {
            percentBonus = harvested + extraction + processing + crafting;
        }


        // Weight is scaled by 100 and clamped to 1..30, then mapped onto 0..1: weight 400 gives 4,
        // which maps to (4 - 1) / 29 ≈ 0.103.
        float weightEfficiency = Mathf.Clamp(Mathf.Max(weightPerUnit, averageIngredientWeight) / maxWeightPerUnit, 1f, clampFactor);
        calculatedEfficiencyChange = (weightEfficiency - 1) / (clampFactor - 1);
        // The sine factor runs from 1 at an efficiency change of 0 down to 0 at 1; at 0.5 it is
        // about 0.707.
        percentBonus *= Mathf.Sin((Mathf.PI / 2) + productionEfficiencyPriceChange * (Mathf.PI / 2));
        // For a tier value of 2 with bonus 31: (3 + 31) × 1.25 = 42.5.
        convertedSTUPrice = (minimumBase + percentBonus) * 1.25f;

        // Luxury multipliers are applied in sequence, and the zero-valued tier halves the price.
        if (luxuryTier == default(LuxuryTier)) convertedSTUPrice *= 0.5f;
        if (luxuryTier == LuxuryTier.Common) convertedSTUPrice *= 1f;
        if (luxuryTier == LuxuryTier.Uncommon) convertedSTUPrice *= 1.25f;
        if (luxuryTier == LuxuryTier.Rare) convertedSTUPrice *= 1.5f;
        if (luxuryTier == LuxuryTier.Precious) convertedSTUPrice *= 1.75f;
        if (luxuryTier == LuxuryTier.Luxurious) convertedSTUPrice *= 2f;

        // Scales the converted price by effective weight per 100: weight 200, efficiency 1 and
        // price 42.5 give ceil(2 × 42.5) = 85.
        recommendedStartingPrice = Mathf.CeilToInt(((weightPerUnit * materialWeightEfficiency)) / maxWeightPerUnit * convertedSTUPrice);
        // Hours of work at 15 per hour that one unit's profit would pay for.
        productionTimeForMinimumWage = (float)profitPerUnit / wagePerHour;
    }
    /// <summary>
    /// Compares the market value of one unit against the market cost of the ingredients for one
    /// unit; alwaysProfitable bypasses the check.
    /// </summary>
    public bool IsProductionProfitable()
    {
        if (alwaysProfitable) return true;
        return GetResourceProductionGainInMoney() >= GetResourceProductionCostInMoney();
    }
    /// <summary>
    /// Ingredient availability is checked first, so prices are only compared when every ingredient
    /// is stocked in the amount one unit needs.
    /// </summary>
    public bool IsProductionProfitableViaWarehouse()
    {
        if (alwaysProfitable) return true;
        return WarehouseIsSellingCostResources() && GetResourceProductionGainInMoney() >= GetResourceProductionCostViaWarehouseInMoney();
    }

    /// <summary>
    /// For the Money resource the gain is the recipe yield, not a market price.
    /// </summary>
    public float GetResourceProductionGainInMoney()
    {
        if (resourceName == ResourceName.Money)
            return amountPerProduction;

        return MarketManager.instance.GetMarketPrice(resourceName);
    }

    /// <summary>
    /// Each ingredient amount is rounded up, so a 0.4 share is charged as one whole unit at the
    /// current market price.
    /// </summary>
    public int GetResourceProductionCostInMoney()
    {
        int cost = 0;
        foreach ( ResourceCostTupleFloatSO recipeCost in recipeBasedProductionCost)
        {
            cost += MarketManager.instance.GetMarketPrice(recipeCost.first.resourceName) * Mathf.CeilToInt(recipeCost.second);
        }
        return cost;
    }

    /// <summary>
    /// Returns false at the first ingredient whose local warehouse amount falls short of the
    /// per-unit need; true when the cost list is empty.
    /// </summary>
    public bool WarehouseIsSellingCostResources()
    {
        foreach (ResourceCostTupleFloatSO recipeCost in recipeBasedProductionCost)
        {
            if (MarketManager.instance.GetLocalWarehouseSellAmount(recipeCost.first.resourceName) < recipeCost.second)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same rounding as the market cost, but priced from the local warehouse.
    /// </summary>
    public int GetResourceProductionCostViaWarehouseInMoney()
    {
        int cost = 0;
        foreach (ResourceCostTupleFloatSO recipeCost in recipeBasedProductionCost)
        {
            cost += MarketManager.instance.GetLocalWarehousePrice(recipeCost.first.resourceName) * Mathf.CeilToInt(recipeCost.second);
        }
        return cost;
    }

    /// <summary>
    /// Recursive walk of a resource's primary recipe. It adds recipe times and step counts into the
    /// ref totals, merges countable ingredient amounts for producedAmount units into the cost list,
    /// and returns the recipe's expected yield. Resources without a primary recipe add nothing and
    /// return 0.
    /// </summary>
    public float GetResourceProductionCostR(ResourceDefinition resource, float producedAmount, ref List<ResourceCostTupleFloatSO> cost, ref uint steps, ref uint productionTime, ref uint productionTimeWithProcessing)
    {
        if (resource.primaryProductionRecipe == null)
        {
            return 0;
        }
        float producedItemAmount;

        // A plain processing recipe adds its time only to the with-processing total; a composed
        // one also adds the times of its sub-recipes to both totals.
        if (resource.primaryProductionRecipe.isProcessing)
        {
            steps++;
            productionTimeWithProcessing += resource.primaryProductionRecipe.recipeTimeTotalInSeconds;

            if (resource.primaryProductionRecipe.isComposed)
            {
                foreach (ProductionRecipe productionRecipe in resource.primaryProductionRecipe.costParts)
                {
                    productionTimeWithProcessing += productionRecipe.recipeTimeTotalInSeconds;
                    productionTime += productionRecipe.recipeTimeTotalInSeconds;
                    steps++;
                }
                foreach (ProductionRecipe productionRecipe in resource.primaryProductionRecipe.productionParts)
                {
                    productionTimeWithProcessing += productionRecipe.recipeTimeTotalInSeconds;
                    productionTime += productionRecipe.recipeTimeTotalInSeconds;
                    steps++;
                }
            }
        }
        else
        {
            steps++;
            productionTimeWithProcessing += resource.primaryProductionRecipe.recipeTimeTotalInSeconds;
            productionTime += resource.primaryProductionRecipe.recipeTimeTotalInSeconds;
        }

        // Yield defaults to 1 when the recipe's production list has no entry for this resource.
        producedItemAmount = 1;
        foreach (ResourceCostTupleSO productionPart in resource.primaryProductionRecipe.production)
        {
            if (productionPart.first.resourceName == resource.resourceName)
            {
                float randomResultMultiplier = 0;
                // The multiplier is the sum of i / n for i from 1 to n, which equals (n + 1) / 2:
                // a factor of 3 gives 2, so a listed yield of 5 becomes 10.
                for (int i = 1; i < resource.primaryProductionRecipe.randomResultFactor + 1; i++)
                {
                    randomResultMultiplier += (float)i / resource.primaryProductionRecipe.randomResultFactor;
                }
                producedItemAmount = productionPart.second * randomResultMultiplier;
            }
        }

        foreach (ResourceCostTupleSO costPart in resource.primaryProductionRecipe.cost)
        {
            // Scales the recipe cost to the requested output: 1 unit from a recipe yielding 10
            // that costs 4 needs 0.4.
            float amount = producedAmount / producedItemAmount * costPart.second;
            if (costPart.first.uncountable)
            {
                // Uncountable ingredients are expanded into their own costs at the scaled amount,
                // so only countable resources end up in the list; the returned yield is not used
                // here.
                GetResourceProductionCostR(costPart.first, amount, ref cost, ref steps, ref productionTime, ref productionTimeWithProcessing);
            }
            else
            {
                bool found = false;
                foreach (ResourceCostTupleFloatSO duplicate in cost)
                {
                    if (duplicate.first == costPart.first)
                    {
                        duplicate.second += amount;
                        found = true;
                        break;
                    }
                }
                if (!found) cost.Add(new ResourceCostTupleFloatSO(costPart.first, amount));
            }
        }

        return producedItemAmount;
    }

    /// <summary>
    /// Reads the figures cached by OnValidate, so it should run after validation; it only logs
    /// warnings and changes no data.
    /// </summary>
    public void ValidateConsistency()
    {
        if (primaryProductionRecipe == null && productionTier != ProductionTier.Harvested && !uncountable)
        {
            Debug.LogWarning("Resource without primary recipe is not harvested type: " + resourceName.ToString());
        }

        if (primaryProductionRecipe != null)
        {
            foreach (ResourceCostTupleFloatSO resourceCostTuple in recipeBasedProductionCost)
            {
                // Same-tier ingredients are flagged unless they are uncountable; higher-tier
                // ingredients are always flagged.
                if (resourceCostTuple.first.productionTier > productionTier)
                {
                    Debug.LogWarning("Resource is made of higher tier resource: " + resourceName.ToString() + " made from: " + resourceCostTuple.first.resourceName.ToString());
                }
                else if (resourceCostTuple.first.productionTier == productionTier && !resourceCostTuple.first.uncountable)
                {
                    Debug.LogWarning("Resource is not made of lower tier resource: " + resourceName.ToString() + " made from: " + resourceCostTuple.first.resourceName.ToString());
                }
            }
        }

        // The threshold matches the wage rate used for productionTimeForMinimumWage.
        if (hourlySalaryFromProduction < 15 && !uncountable)
        {
            Debug.LogWarning("Resource " + resourceName.ToString() + " has salary too low: " + hourlySalaryFromProduction);
        }

        if (hourlyDemandTotal > hourlyProductionWithProcessing && !uncountable)
        {
            Debug.LogWarning("Resource " + resourceName.ToString() + " has demand: " + hourlyDemandTotal + " higher than supply: " + hourlyProductionWithProcessing);
        }
        Debug.Log("Consistency tested");
    }

    /// <summary>
    /// OnValidate runs first so the recommendation is current; profit fields still reflect the old
    /// price until the next validation.
    /// </summary>
    public void UpdateStartingPrice()
    {
        OnValidate();
        startingPrice = recommendedStartingPrice;
    }

    /// <summary>
    /// Rounds the fresh estimate up before storing it in the editable field.
    /// </summary>
    public void UpdateYearlyProduction()
    {
        OnValidate();
        estimatedProduceAmountPerYear = Mathf.CeilToInt(estimatedYearlyProduceAmount);
    }

    public void RefreshData()
    {
        OnValidate();
    }
}
