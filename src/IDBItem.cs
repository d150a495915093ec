/// <summary>
/// Serializable item with string and numeric ids and destroy callbacks, plus a matching save data
/// contract.
/// </summary>
public interface IDBItem : ISerializable
{
    string GetID();
    int GetNumID();
    void OnPrepareDestroyDBItem();
    void OnDestroyDBItem();
}
public interface IDBItemSaveData : ISerializableItem
{
    int GetNumID();
}
