/*
 * Holds one warehouse market rule: whether to buy, sell or ignore, how much to trade, and how to
 * price it. Serialize copies every field into a MarketActionDataSaveData, storing enums as ints,
 * and LoadSaveData copies them back with casts. BindSaveData and AfterLoadingFinished yield
 * nothing and change no state.
 */
using System.Collections;
using UnityEngine;

public class MarketActionData : ISerializable
{
    public MarketActionDataType type;

    public WarehouseMarketAction marketAction;
    public WarehouseMarketMode sellMarketMode;
    public WarehouseMarketMode buyMarketMode;
    public WarehousePricingType pricingType;

    public int buyUntilStockLimit;

    public int sellUntilStockLimit;
    public int specificAmountToBuy;
    public int specificAmountToSell;
    public int customPrice;

    public float discount;


    /// <summary>
    /// Only the custom price comes from the caller. A new rule ignores the market, sells
    /// everything, buys specific amounts, prices as the market does, and has zero limits, amounts
    /// and discount.
    /// </summary>
    public MarketActionData(MarketActionDataType type, int defaultCustomPrice)
    {
        this.type = type;
        marketAction = WarehouseMarketAction.Ignore;
        sellMarketMode = WarehouseMarketMode.All;
        buyMarketMode = WarehouseMarketMode.Specific;
        sellUntilStockLimit = 0;
        buyUntilStockLimit = 0;
        specificAmountToBuy = 0;
        specificAmountToSell = 0;
        pricingType = WarehousePricingType.AsMarket;
        discount = 0;
        customPrice = defaultCustomPrice;
    }

    public ISerializableItem Serialize()
    {
        // The sell limit goes into stockLimit and the buy limit into buyStockLimit, so any change
        // here must be mirrored in LoadSaveData.
        MarketActionDataSaveData saveData = new MarketActionDataSaveData
        {
            marketAction = (int)marketAction,
            sellMarketMode = (int)sellMarketMode,
            buyMarketMode = (int)buyMarketMode,
            pricingType = (int)pricingType,
            stockLimit = sellUntilStockLimit,
            buyStockLimit = buyUntilStockLimit, 
            specificAmountToBuy = specificAmountToBuy,
            specificAmountToSell = specificAmountToSell,
            customPrice = customPrice,
            discount = discount
        };

        return saveData;
    }

    /// <summary>
    /// Being an iterator, none of these assignments run until the caller calls MoveNext. The cast
    /// throws InvalidCastException for any other ISerializableItem type. The int-to-enum casts
    /// accept undefined values without error.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        MarketActionDataSaveData marketSave = (MarketActionDataSaveData)saveData;
        marketAction = (WarehouseMarketAction)marketSave.marketAction;
        sellMarketMode = (WarehouseMarketMode)marketSave.sellMarketMode;
        buyMarketMode = (WarehouseMarketMode)marketSave.buyMarketMode;
        pricingType = (WarehousePricingType)marketSave.pricingType;
        sellUntilStockLimit = marketSave.stockLimit;
        buyUntilStockLimit = marketSave.buyStockLimit;
        specificAmountToBuy = marketSave.specificAmountToBuy;
        specificAmountToSell = marketSave.specificAmountToSell;
        customPrice = marketSave.customPrice;

        discount = marketSave.discount;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    public bool IsSellMode()
    {
        return marketAction == WarehouseMarketAction.Sell;
    }


    /// <summary>
    /// True only for action Sell with sell mode Specific. A Sell rule with sell mode All returns
    /// false, and buyMarketMode is never checked.
    /// </summary>
    public bool IsSellModeAndSpecific()
    {
        return  IsSellMode() && sellMarketMode == WarehouseMarketMode.Specific;
        
    }

    public bool IsBuyMode()
    {
        return  marketAction == WarehouseMarketAction.Buy ;
    }

}
