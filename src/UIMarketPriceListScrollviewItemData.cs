/// <summary>
/// Holds the resource that one scrolling price-list row displays.
/// </summary>
public class UIMarketPriceListScrollviewItemData {
    public ResourceName resource;
}
