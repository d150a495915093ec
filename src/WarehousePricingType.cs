/// <summary>
/// How warehouse prices are set; AsMarket is zero.
/// </summary>
public enum WarehousePricingType
{
    AsMarket, Custom, Caravans, Free, CaravanThresholdPrice
}
