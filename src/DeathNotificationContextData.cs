/*
 * Stores the damage type behind a death for a notification and saves it as JSON through Unity's
 * JsonUtility, with the enum written as an int. LoadSaveData restores the enum, while BindSaveData
 * parses the same text but keeps nothing. Two such records merge when their damage types match,
 * and the merge returns the incoming record.
 */
using System;
using UnityEngine;

[Serializable]
public class DeathNotificationContextDataSaveData {
    public int lastDamageTypeID;
}

public class DeathNotificationContextData : INotificationContextData, IStringSerializable {
    public AIAgentDamageType lastDamageType;

    public string Serialize() {
        DeathNotificationContextDataSaveData data = new DeathNotificationContextDataSaveData();
        data.lastDamageTypeID = (int) lastDamageType;
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        DeathNotificationContextDataSaveData saveData = JsonUtility.FromJson<DeathNotificationContextDataSaveData>(data);
        this.lastDamageType = (AIAgentDamageType) saveData.lastDamageTypeID;
    }

    public void BindSaveData(string data) {
        DeathNotificationContextDataSaveData saveData = JsonUtility.FromJson<DeathNotificationContextDataSaveData>(data);
    }

    public void AfterLoadingFinished() {
    }

    public INotificationContextData MergeData(INotificationContextData data) {
        return data;
    }

    public bool ShouldMerge(INotificationContextData data) {
        // The direct cast throws for a different context type, so only a null argument reaches the
        // false branch.
        DeathNotificationContextData dataToCompareTo = (DeathNotificationContextData) data;
        if (dataToCompareTo == null) {
            return false;
        }
        return this.lastDamageType == dataToCompareTo.lastDamageType;
    }
}
