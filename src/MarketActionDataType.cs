/// <summary>
/// Which market a market action refers to: the local market, the caravan market or the local
/// butchers.
/// </summary>
public enum MarketActionDataType
{
    Undefined,
    LocalMarket,
    CaravanMarket,
    LocalButchers,
}
