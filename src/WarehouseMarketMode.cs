/// <summary>
/// Warehouse market modes, with All at zero, then Limited, UntilTaxed and Specific.
/// </summary>
public enum WarehouseMarketMode
{
    All, Limited, UntilTaxed, Specific
}
