/*
 * Refers to a work group in a notification, keeping its display name next to the reference. Saving
 * writes JSON with the group's numeric ID, or -1 when there is none, and the name. LoadSaveData
 * restores the name, and BindSaveData then looks the group up in NPCManager's work group database.
 * Records for the same group merge, and the merge keeps the incoming record.
 */
using System;
using UnityEngine;

[Serializable]
public class WorkGroupNotificationContextDataSaveData {
    public int workGroupID;
    public string workGroupName;
}

public class WorkGroupNotificationContextData : INotificationContextData, IStringSerializable {
    public WorkGroup workGroup;
    public string workGroupName;
    /// <summary>
    /// A null group clears the reference but leaves any earlier name in place.
    /// </summary>
    public void SetWorkGroup(WorkGroup workGroup) {
        this.workGroup = workGroup;
        if (workGroup != null) {
            workGroupName = workGroup.GetDisplayName();
        }
    }
    public string Serialize() {
        WorkGroupNotificationContextDataSaveData data = new WorkGroupNotificationContextDataSaveData();
        data.workGroupID = this.workGroup == null ? -1 : workGroup.GetNumID();
        data.workGroupName = workGroupName;
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        WorkGroupNotificationContextDataSaveData saveData = JsonUtility.FromJson<WorkGroupNotificationContextDataSaveData>(data);
        this.workGroupName = saveData.workGroupName;
    }

    public void BindSaveData(string data) {
        WorkGroupNotificationContextDataSaveData saveData = JsonUtility.FromJson<WorkGroupNotificationContextDataSaveData>(data);
        // A -1 ID skips the lookup, so the group stays unset while the loaded name is still kept.
        if (saveData.workGroupID != -1) {
            this.workGroup = NPCManager.instance.workGroupDB.GetItemByID(saveData.workGroupID);
        }
    }

    public void AfterLoadingFinished() {
    }
    public INotificationContextData MergeData(INotificationContextData data) {
        return data;
    }
    public bool ShouldMerge(INotificationContextData data) {
        WorkGroupNotificationContextData other = (WorkGroupNotificationContextData) data;
        if (other == null) {
            return false;
        }
        return workGroup == other.workGroup;
    }
}
