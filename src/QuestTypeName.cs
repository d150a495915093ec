/// <summary>
/// Quest type names, in which ResourceDelivery is the only entry.
/// </summary>
public enum QuestTypeName
{
    ResourceDelivery
}
