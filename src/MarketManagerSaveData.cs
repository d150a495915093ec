/*
 * Saved state of the market manager: open and caravan store IDs and structures, price arrays,
 * estimated meal prices, daily meal sales, warehouse buy and sell rules, and the last day's demand
 * and offers. Keyed data is stored as parallel collections of IDs and values instead of
 * dictionaries. WarehouseMarketDataOldSaveData holds a separate warehouse setting format with an
 * offer flag, a price and an int pricing type.
 */
using System.Collections.Generic;

[System.Serializable()]
public class MarketManagerSaveData : ISerializableItem
{
    public List<int> openStoreIDs;
    public MarketZoneStructureSaveData[] marketStores;

    public List<PriceMarketDataSaveData> resourceMarketData;
    public List<PriceMarketDataSaveData> normalAnimalMarketData;
    public PriceMarketDataSaveData standardAnimalUnitMarketData;

    public float[] currentPrice;
    public float[] lastPrice;

    public int[] groundResourceFamilyIDs;
    public int[] groundResourceCaravanFamilyIDs;

    public int approximatedMealPrice;
    public int approximatedGoodMealPrice;
    public int approximatedExcellentMealPrice;

    public int lastNonWarehouseApproximatedMealPrice;
    public int lastNonWarehouseApproximatedGoodMealPrice;
    public int lastNonWarehouseApproximatedExcellentMealPrice;

    public int dailyNormalMealsSold;
    public int dailyGoodMealsSold;
    public int dailyExcellentMealsSold;

    public int dailyNormalMealResourceWeight;
    public int dailyNormalMealResorucePrice;

    public List<int> warehouseStoreIDs;
    public List<int> warehouseOpenOrCloseStoreIDs;

    public int dailyGoodMealResourceWeight;
    public int dailyGoodMealResorucePrice;

    public int dailyExcellentMealResourceWeight;
    public int dailyExcellentMealResorucePrice;

    /// <summary>
    /// Each list holds one MarketActionDataSaveData per entry, produced by
    /// MarketActionData.Serialize.
    /// </summary>
    public List<MarketActionDataSaveData> resourceWarehouseLocalMarketData;
    public List<MarketActionDataSaveData> resourceWarehouseCaravanMarketData;
    public List<MarketActionDataSaveData> offspringWarehouseLocalMarketData;
    public List<MarketActionDataSaveData> offspringWarehouseCaravanMarketData;
    public List<MarketActionDataSaveData> butcherableWarehouseLocalMarketData;

    /// <summary>
    /// Parallel arrays: index i of the IDs pairs with index i of the amounts, so both need the same
    /// length and order.
    /// </summary>
    public int[] warehouseSellDictIDs;
    public int[] warehouseSellDictAmounts;

    public List<int> warehouseSoldAnimals;
    public List<int> warehouseLocalSoldNormalAnimals;
    public List<int> warehouseCaravanSoldNormalAnimals;
    public List<int> warehouseLocalSoldButcherableAnimals;
    public List<int> warehouseSoldCorpses;
    public MarketZoneStructureSaveData[] caravanMarketStores;

    /// <summary>
    /// The demanded and the offered ID lists each pair index by index with their amount list, like
    /// the warehouse sell arrays.
    /// </summary>
    public List<int> lastDayDemandedResourcesIDs;
    public List<int> lastDayDemandedResourcesAmounts;

    public List<int> lastDayOfferedResourcesIDs;
    public List<int> lastDayOfferedResourcesAmounts;

    public MarketZoneStructureSaveData[] caravanMarketStorages;

    public List<int> caravanOpenStoresIDs;

    /// <summary>
    /// The out-of-stock flag at index i belongs to the ID at the same index.
    /// </summary>
    public int[] warehouseOutOfStockDictIDs;
    public bool[] warehouseOutOfStockDictValues;

    /// <summary>
    /// These three lists use WarehouseMarketDataOldSaveData, not MarketActionDataSaveData.
    /// </summary>
    public List<WarehouseMarketDataOldSaveData> warehouseResourceMarketData;
    public List<WarehouseMarketDataOldSaveData> warehouseNormalAnimalMarketData;
    public List<WarehouseMarketDataOldSaveData> warehouseButcherableAndCorpseAnimalMarketData;

}

/// <summary>
/// Per-entry warehouse setting with an offer-to-caravan flag, a price and a pricing type stored as
/// an int.
/// </summary>
[System.Serializable()]
public class WarehouseMarketDataOldSaveData : ISerializableItem
{
    public bool offeredToCaravan;
    public int price;
    public int warehousePricingType;
}
