/// <summary>
/// Structure tiers in order Basic, Good, Expensive, Noble, starting from zero.
/// </summary>
public enum StructureTierName
{
    Basic, Good, Expensive, Noble
}
