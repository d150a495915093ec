/*
 * Saved form of a quest: ID, type as int, giver ID or -1, type data, timestamp.
 */
using UnityEngine;

public class QuestSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;

    public int type;

    public int questGiverID;

    public string questTypeSaveDataJson;

    public uint createdTimestamp;

    public int GetNumID()
    {
        return id;
    }
}
