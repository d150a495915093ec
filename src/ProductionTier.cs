/// <summary>
/// Production stages, from harvested goods up to crafted items and currency.
/// </summary>
public enum ProductionTier
{
    Undefined,
    Harvested,
    Extracted,
    Processed,
    Crafted,
    Currency
}
