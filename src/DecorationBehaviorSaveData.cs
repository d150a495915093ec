/// <summary>
/// Holds a decoration behavior's saved state as one JSON string.
/// </summary>
[System.Serializable]
public class DecorationBehaviorSaveData : ISerializableItem
{
    public string behaviorSaveDataAsJSON;
}
