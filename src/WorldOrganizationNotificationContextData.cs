/*
 * Refers to one organization in a notification, keeping its name next to the reference. Saving
 * writes JSON with the numeric ID, or -1 for none, and the name. Loading runs in two steps:
 * LoadSaveData restores the name, and BindSaveData looks the organization up in the world
 * organization database. Two records merge when they point at the same organization, and merging
 * returns the incoming record.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldOrganizationNotificationContextDataSaveData {
    public int WorldOrganizationID;
    public string organizationName;
}

public class WorldOrganizationNotificationContextData : INotificationContextData, IStringSerializable {
    public WorldOrganization worldOrganization;
    public string organizationName;
    public void SetWorldOrganization(WorldOrganization worldOrganization) {
        this.worldOrganization = worldOrganization;
        // Only a non-null organization updates the name; null clears the reference and leaves the
        // old name.
        if(worldOrganization != null) {
            this.organizationName = worldOrganization.GetOrganizationName();
        }
    }

    public string Serialize() {
        WorldOrganizationNotificationContextDataSaveData data = new WorldOrganizationNotificationContextDataSaveData();
        data.WorldOrganizationID = this.worldOrganization == null ? - 1 : this.worldOrganization.GetNumID();
        data.organizationName = organizationName;
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        WorldOrganizationNotificationContextDataSaveData saveData = JsonUtility.FromJson<WorldOrganizationNotificationContextDataSaveData>(data);
        organizationName = saveData.organizationName;
    }

    public void BindSaveData(string data) {
        WorldOrganizationNotificationContextDataSaveData saveData = JsonUtility.FromJson<WorldOrganizationNotificationContextDataSaveData>(data);
        // JsonUtility maps JSON keys to field names, so this field's spelling must match what
        // Serialize wrote.
        if (saveData.WorldOrganizationID != -1) {
            worldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.WorldOrganizationID);
        }
    }

    public void AfterLoadingFinished() {
    }
    public INotificationContextData MergeData(INotificationContextData data) {
        return data;
    }
    public bool ShouldMerge(INotificationContextData data) {
        WorldOrganizationNotificationContextData other = (WorldOrganizationNotificationContextData) data;
        if(other == null) {
            return false;
        }
        return this.worldOrganization == other.worldOrganization;
    }
}
