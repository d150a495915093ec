/// <summary>
/// Serializable save record for an organization, returning its id from GetNumID.
/// </summary>
[System.Serializable]
public class BaseOrganizationSaveData : ISerializableItem, IDBItemSaveData
{
    public int id;
    public string lastName;

    public int familyProfession;
    public int organizationType;

    public int GetNumID()
    {
        return id;
    }
}
