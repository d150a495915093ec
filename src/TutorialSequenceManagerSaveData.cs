/// <summary>
/// Contains serialized data on the Tutorial Manager
/// </summary>

[System.Serializable]
public class TutorialSequenceManagerSaveData : ISerializableItem
{
}
