/// <summary>
/// Serializable preset map kinds, plus Custom.
/// </summary>
[System.Serializable]
public enum MapTypeName
{
    Lake,
    Forest,
    Mountains,
    Fields,
    Hills,
    Swamp,
    Islands,
    Custom
}
