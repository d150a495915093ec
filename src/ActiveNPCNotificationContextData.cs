using System;
using UnityEngine;

[Serializable]
public class ActiveNPCNotificationContextDataSaveData
{
    /// <summary>
    /// The id of the active NPC. Can be -1 if not applicable.
    /// </summary>
    public int activeNPCID;

    /// <summary>
    /// The full name of the active at the time of notification context data creation.
    /// </summary>
    public string npcFullName;
}

/// <summary>
/// A notification context data that is used for notification containing an active NPC.
/// </summary>
public class ActiveNPCNotificationContextData : INotificationContextData, IStringSerializable
{
    /// <summary>
    /// The active NPC for this context data.
    /// </summary>
    public ActiveNPC activeNPC;

    /// <summary>
    /// The full name of the npc at the time of notification context data creation.
    /// </summary>
    public string npcFullName;

    /// <summary>
    /// A method used to set active npc.
    /// </summary>
    public void SetActiveNPC(ActiveNPC activeNPC)
    {
        // The cached name keeps its old value when null is passed, unlike the targetable context,
        // which clears it.
        this.activeNPC = activeNPC;
        if (activeNPC != null)
        {
            npcFullName = activeNPC.baseNPC.GetFullName();
        }
    }

    public string Serialize()
    {
        // A missing NPC is written as id -1 so binding can skip the lookup.
        return JsonUtility.ToJson(new ActiveNPCNotificationContextDataSaveData()
        {
            activeNPCID = activeNPC == null ? -1 : activeNPC.GetNumID(),
            npcFullName = npcFullName
        });
    }

    /// <summary>
    /// Restores only the name; the NPC reference is resolved in BindSaveData.
    /// </summary>
    public void LoadSaveData(string data)
    {
        ActiveNPCNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<ActiveNPCNotificationContextDataSaveData>(data);
        this.npcFullName = notificationContextData.npcFullName;
    }

    /// <summary>
    /// Binds loaded in save data to certain environment, for this instance it is active NPC.
    /// </summary>
    public void BindSaveData(string data)
    {
        ActiveNPCNotificationContextDataSaveData notificationContextData = JsonUtility.FromJson<ActiveNPCNotificationContextDataSaveData>(data);
        if (notificationContextData.activeNPCID != -1)
        {
            // Only for ids other than -1; the cached full name loaded earlier is left untouched.
            this.activeNPC = NPCManager.instance.activeNPCDB.GetItemByID(notificationContextData.activeNPCID);
        }
    }

    public void AfterLoadingFinished()
    {
        //Nothing (yet).
    }

    /// <summary>
    /// No combining takes place; the newer context replaces this one.
    /// </summary>
    public INotificationContextData MergeData(INotificationContextData data)
    {
        return data;
    }

    public bool ShouldMerge(INotificationContextData data)
    {
        ActiveNPCNotificationContextData thisData = data as ActiveNPCNotificationContextData;
        // Both contexts must be this type and refer to the same NPC instance, and two null NPCs
        // also match.
        return thisData != null && this.activeNPC == thisData.activeNPC;
    }
}
