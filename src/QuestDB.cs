/*
 * Keeps quests in an ObjectDB, restored through the NPCManager quest factory, and lists quests by
 * the organization that gave them.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestDB : ObjectDB<Quest, QuestSaveData>
{
    protected override Quest RestoreObject(QuestSaveData saveData)
    {
        return NPCManager.instance.questFactory.RestoreQuest(saveData);
    }

    /// <summary>
    /// Scans all quests and returns a new list, empty when the organization has given none.
    /// </summary>
    public List<Quest> GetQuestsOfQuestgiver(WorldOrganization organization)
    {
        List<Quest> result = new List<Quest>();

        foreach (var quest in GetAllItems())
        {
            if (quest.questGiver == organization)
            {
                result.Add(quest);
            }
        }

        return result;
    }
}
