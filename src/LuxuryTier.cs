/// <summary>
/// Rarity ladder for goods, declared from Abundant up to Luxurious.
/// </summary>
public enum LuxuryTier
{   
    Abundant,
    Common,
    Uncommon,
    Rare,
    Precious,
    Luxurious,
}
