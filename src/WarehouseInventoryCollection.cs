/// <summary>
/// Inventory collection that adds no state or behaviour of its own to InventoryCollection.
/// </summary>
public class WarehouseInventoryCollection : InventoryCollection
{
    public WarehouseInventoryCollection()
    {
    }

}
