/*
 * Names a single resource for a notification and saves it as an int in JSON. Two records merge
 * when they name the same resource, and the merge returns the incoming record. BindSaveData parses
 * the text but keeps nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourceNotificationContextDataSaveData {
    public int resourceName;
}

public class ResourceNotificationContextData : INotificationContextData, IStringSerializable {
    public ResourceName resource;

    public string Serialize() {
        ResourceNotificationContextDataSaveData data = new ResourceNotificationContextDataSaveData();
        data.resourceName = (int) this.resource;
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        ResourceNotificationContextDataSaveData saveData = JsonUtility.FromJson<ResourceNotificationContextDataSaveData>(data);
        this.resource = (ResourceName) saveData.resourceName;
    }

    public void BindSaveData(string data) {
        ResourceNotificationContextDataSaveData saveData = JsonUtility.FromJson<ResourceNotificationContextDataSaveData>(data);
    }

    public void AfterLoadingFinished() {
    }

    public INotificationContextData MergeData(INotificationContextData data) {
        // The passed-in record is kept and this one is dropped.
        return data;
    }

    public bool ShouldMerge(INotificationContextData data) {
        // The direct cast throws for another context type; only a null argument gives false.
        ResourceNotificationContextData other = (ResourceNotificationContextData) data;
        if (other == null) {
            return false;
        }
        bool isResourceNameTheSame = this.resource == other.resource;
        return isResourceNameTheSame;
    }
}
