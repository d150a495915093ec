/// <summary>
/// Serializable record of a caravan family's state, with its storage and store structures kept as
/// ids.
/// </summary>
[System.Serializable]
public class NPCFamilyCaravanSaveData : ISerializableItem
{
    public int caravanFamilyState;
    public int caravanStorageStructureID;
    public int caravanStoreStructureID;
    public bool soldAnyLastDay;
    public int caravanDaysStayed;
    public int caravanDaysPurchasing;
}
