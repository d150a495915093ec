/// <summary>
/// Market action for a warehouse resource: Ignore at zero, Buy, or Sell.
/// </summary>
public enum WarehouseMarketAction
{
    Ignore, Buy, Sell
}
