/*
 * Creates and restores Quest objects. Each quest gets the type definition stored under its
 * QuestTypeName and a new quest-type handler whose parent is set back to the quest. A new quest
 * also gets an ID and the current world time, and is registered in the quest database. A restored
 * quest takes those values from save data instead.
 */
using System.Collections.Generic;
public class QuestFactory{
    public Dictionary<QuestTypeName, QuestTypeDefinition> questTypeDefinitions;

    public QuestFactory(Dictionary<QuestTypeName, QuestTypeDefinition> questTypeDefinitions) {
        this.questTypeDefinitions = questTypeDefinitions;
    }
    public Quest CreateNewQuest(QuestTypeName typeName){
        Quest newQuest = new Quest();

        newQuest.id = NPCManager.instance.questDB.GetNewID();
        // Indexing the dictionary throws KeyNotFoundException when the constructor's dictionary
        // has no entry for typeName.
        newQuest.questTypeDefinition = questTypeDefinitions[typeName];
        newQuest.questType = CreateQuestType(typeName);
        newQuest.questType.SetParent(newQuest);
        newQuest.createdTimestamp = GameManager.instance.GetWorldTime();

        NPCManager.instance.questDB.AddToDB(newQuest.id, newQuest);

        return newQuest;
    }
    public Quest RestoreQuest(QuestSaveData questData){
        Quest newQuest = new Quest();

        // The saved type is cast back to the QuestTypeName enum before both lookups.
        QuestTypeName type = (QuestTypeName)questData.type;

        newQuest.questTypeDefinition = questTypeDefinitions[type];
        newQuest.questType = CreateQuestType(type);
        newQuest.questType.SetParent(newQuest);
        // The handler and definition are attached before LoadSaveData runs, so the load can reach
        // both through the quest.
        newQuest.LoadSaveData(questData).MoveNext();

        return newQuest;
    }

    /// <summary>
    /// Maps a quest type name to its handler class. ResourceDelivery maps to QuestTypeDelivery, and
    /// any other name returns null.
    /// </summary>
    private IQuestType CreateQuestType(QuestTypeName type){
        if(type == QuestTypeName.ResourceDelivery){
            return new QuestTypeDelivery();
        }
        return null;
    }
}
