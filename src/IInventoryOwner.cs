/// <summary>
/// Something that owns an inventory (a structure, blueprint, trashpile, world NPC or animal). Tickets
/// reserved on that inventory keep the owner and save it by its database ID.
/// </summary>
public interface IInventoryOwner : IHasInventory
{
    string GetID();
}
