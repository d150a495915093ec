/// <summary>
/// Contexts an oven is used in, ranging from bakery and furnace to coinmaking and glassmaking.
/// </summary>
public enum OvenContext
{
    Bakery, Furnace, Blacksmithery, Household, 
    Jewelcrafting,
    Art, Alchemy, 
    Coinmaking,
    Glassmaking,
}
