/// <summary>
/// The saved form of an ISerializable: each *SaveData class is one. It holds plain data that the
/// serializer writes; the ISerializable that made it casts it back in LoadSaveData and BindSaveData.
/// </summary>
public interface ISerializableItem
{
}
