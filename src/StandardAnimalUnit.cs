/*
 * Defines a reference animal as resources with amounts, and uses it to value butchery output and
 * to judge whether processing pays. OnValidate sums starting price times amount over
 * referenceYield into calculatedBasePriceFull, and stores that sum scaled by reducedPriceForProfit
 * in calculatedBasePrice. GetStandardAnimalUnitPart expresses another yield as a fraction of the
 * full price. The profitability checks compare the reference yield's current market value with the
 * market's unit price or with the cheapest warehouse source.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct ResourceLinkWithAmount
{
    public ResourceDefinition resource;
    public int amount;

    public ResourceLinkWithAmount(ResourceDefinition resource, int amount)
    {
        this.resource = resource;
        this.amount = amount;
    }
}


[CreateAssetMenu(fileName = "StandardAnimalUnit", menuName = "Objects/Standard Animal Unit")]
public class StandardAnimalUnit : ScriptableObject
{
    [Header("Market")]
    public List<ResourceLinkWithAmount> referenceYield = new List<ResourceLinkWithAmount>();
    [MReadOnly]
    public int calculatedBasePrice;
    public int calculatedBasePriceFull;
    public float averageDailyDemandPerButcher;
    public float estimatedProduceAmountPerYear;
    public float corpseDailyBaseMaxSellAmountPerFamily;
    [Range(0f, 1f)]
    public float reducedPriceForProfit;
    
    [Header("Processing")]
    public int baseProcessingTimeMinutes;
    public int extraProcessingTimePerALUMinutes; 

    public float GetStandardAnimalUnitPart(List<ResourceLinkWithAmount> butcheryProduction)
    {
        float SAU = 0f;
        foreach (var resLink in butcheryProduction)
        {
            if (resLink.resource != null)
            {
                SAU += (resLink.resource.startingPrice * resLink.amount);
            }
        }

        // With a full base price of 200, a yield worth 50 at starting prices returns 0.25. A full
        // price of 0 gives infinity or NaN through float division.
        return SAU / calculatedBasePriceFull;
    }

    public bool IsProductionProfitable()
    {
        return GetResourceProductionGainInMoney() >= GetResourceProductionCostInMoney();
    }

    public bool IsProductionProfitableViaWarehouse()
    {
        // The && short-circuits, so gain is not computed when the warehouse sells no butcherable
        // or corpse animal.
        return  WarehouseIsSellingCostResources() &&
                GetResourceProductionGainInMoney() >= GetResourceProductionCostViaWarehouseInMoney();
    }

    private float GetResourceProductionGainInMoney()
    {
        int gainInMoney = 0;
        foreach (var resIQ in referenceYield)
        {
            // Live market prices are used here instead of starting prices, so the gain moves with
            // the market.
            gainInMoney += (MarketManager.instance.GetMarketPrice(resIQ.resource.resourceName) * resIQ.amount);
        }

        return gainInMoney;
    }

    private int GetResourceProductionCostInMoney()
    {
        return Mathf.RoundToInt(MarketManager.instance.GetSAUPrice());
    }

    public bool WarehouseIsSellingCostResources()
    {
        return MarketManager.instance.WarehouseIsSellingButcherableOrCorpseAnimal();
    }

    public int GetResourceProductionCostViaWarehouseInMoney()
    {
        return MarketManager.instance.GetMinimumWarehouseAnimalOrCorpseToSAUPrice();
    }

    #region Editor

    private void OnValidate()
    {
        calculatedBasePrice = 0;
        foreach (var resLink in referenceYield)
        {
            if (resLink.resource != null)
            {
                calculatedBasePrice += (resLink.resource.startingPrice * resLink.amount);
            }
        }

        calculatedBasePriceFull = calculatedBasePrice;

        // The int cast truncates toward zero, so a full price of 95 with a factor of 0.5 gives 47.
        calculatedBasePrice = (int)(calculatedBasePrice * reducedPriceForProfit);
    }

    #endregion
}
