/// <summary>
/// Serializable save record holding the blueprint's elapsed wait time as a float.
/// </summary>
[System.Serializable]
public class BuildBlueprintSaveData : ISerializableItem
{
    public float waitTimePassed;
}
