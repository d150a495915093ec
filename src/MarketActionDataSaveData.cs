/// <summary>
/// Int-based copy of MarketActionData for saving. stockLimit holds the sell limit and buyStockLimit
/// holds the buy limit.
/// </summary>
[System.Serializable()]
public class MarketActionDataSaveData : ISerializableItem
{
    public int marketAction;
    public int sellMarketMode;
    public int buyMarketMode;
    public int pricingType;

    public int stockLimit;

    public int specificAmountToBuy;
    public int specificAmountToSell;

    public int customPrice;

    public float discount;

    public int buyStockLimit;
}
