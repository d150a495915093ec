/*
 * A database quest that links its type definition, its type-specific IQuestType object and the
 * organization that gave it. Before destruction it queues any active delivery for destruction,
 * leaves the giver's availableQuests, and notifies and then clears its listeners. Loading restores
 * plain values and type data, binds the giver from worldOrganizationDB, and finally queues the
 * quest for destruction if it has no giver. questType must be assigned before LoadSaveData,
 * because the type data is loaded into it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Event that carries the quest; used for onQuestRemoved.
/// </summary>
public class QuestEvent : UnityEngine.Events.UnityEvent<Quest>
{

}

public class Quest : IDBItem, ISerializable
{
    public int id;
    public QuestTypeDefinition questTypeDefinition;
    public IQuestType questType;

    public WorldOrganization questGiver;

    public QuestEvent onQuestRemoved = new QuestEvent();

    public uint createdTimestamp;

    public string GetID()
    {
        return "Quest_" + id.ToString();
    }

    public int GetNumID()
    {
        return id;
    }

    /// <summary>
    /// Listeners are notified first and then removed, so subscribers of a destroyed quest are not
    /// called again.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
        if(questType is QuestTypeDelivery && ((QuestTypeDelivery)questType).activeDelivery != null)
        {
            EconomyManager.instance.deliveryDB.MarkItemToBeDestroyed(((QuestTypeDelivery)questType).activeDelivery);
        }

        if (questGiver != null)
            questGiver.availableQuests.Remove(this);
		
        onQuestRemoved.Invoke(this);
        onQuestRemoved.RemoveAllListeners();
	}

    public void OnDestroyDBItem()
    {
        
    }

    public ISerializableItem Serialize()
    {
        QuestSaveData data = new QuestSaveData();
        data.id = id;
        // The enum value of the type definition's name is stored as an int.
        data.type = (int)questTypeDefinition.questTypeName;
        if (questGiver != null)
        {
            data.questGiverID = questGiver.GetNumID();
        }
        else
        {
            data.questGiverID = -1;
        }
        // The type-specific state is saved as a string produced by questType.
        data.questTypeSaveDataJson = questType.Serialize();
        data.createdTimestamp = createdTimestamp;
        return data;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        QuestSaveData data = saveData as QuestSaveData;
        id = data.id;
        createdTimestamp = data.createdTimestamp;
        questType.LoadSaveData(data.questTypeSaveDataJson);
        yield return 0;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        QuestSaveData data = saveData as QuestSaveData;
        // A -1 means the quest had no giver when saved, so the field stays unset.
        if (data.questGiverID != -1)
        {
            questGiver = NPCManager.instance.worldOrganizationDB.GetItemByID(data.questGiverID);
        }
        questType.BindSaveData(data.questTypeSaveDataJson);
        yield return 0;
    }
    public IEnumerator AfterLoadingFinished()
    {
        // A quest left with no bound giver after loading is queued for destruction.
        if (questGiver == null)
        {
            NPCManager.instance.questDB.MarkItemToBeDestroyed(this);
        }
        yield return 0;
    }
}
