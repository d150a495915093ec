/// <summary>
/// Storage priority levels, ascending from Lowest at zero to Highest at four.
/// </summary>
public enum StoragePriority
{
    Lowest, Low, Normal, Higher, Highest
}
