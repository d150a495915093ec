/// <summary>
/// What a warehouse does with a resource; Donate is zero.
/// </summary>
public enum WarehouseResourceMode
{
    Donate, Seize, Send, Buy, Nothing, Remove
}
