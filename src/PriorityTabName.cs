/// <summary>
/// Priority tabs, with Default = 0 as the first entry.
/// </summary>
public enum PriorityTabName
{
    Default,
    Production,
    Animals,
    Soil,
    Trees,
    Storage
}
