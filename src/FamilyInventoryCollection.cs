/// <summary>
/// Inventory collection that also keeps the ActiveOrganization given to its constructor.
/// </summary>
public class FamilyInventoryCollection : InventoryCollection
{
    public ActiveOrganization ActiveOrganization;

    public FamilyInventoryCollection(ActiveOrganization activeOrganization)
    {
        ActiveOrganization = activeOrganization;
    }
}
