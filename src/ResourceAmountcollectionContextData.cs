/*
 * Records the amounts of resources collected from a source organization, for a notification. The
 * resource dictionary is saved as two parallel int arrays, and the organization as its numeric ID
 * plus a copied name, all as JSON. LoadSaveData rebuilds the dictionary and the name, and
 * BindSaveData afterwards looks the organization up by ID, skipping -1. These records never merge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ResourceAmountcollectionContextDataSaveData {
    public int[] deliveredResources;
    public int[] deliveredResourceAmounts;
    public int sourceOrganizationID;
    public string sourceOrganizationName;
}
public class ResourceAmountcollectionContextData : INotificationContextData, IStringSerializable {
    public Dictionary<ResourceName, int> deliveredResources;
    public WorldOrganization sourceOrganization;
    public string sourceOrganizationName;

    /// <summary>
    /// The name is captured only for a non-null organization; null clears the reference and keeps
    /// any earlier name.
    /// </summary>
    public void SetSourceOrganization(WorldOrganization worldOrganization) {
        sourceOrganization = worldOrganization;
        if(worldOrganization != null) {
            sourceOrganizationName = sourceOrganization.GetOrganizationName();
        }
    }

    public string Serialize() {
        ResourceAmountcollectionContextDataSaveData data = new ResourceAmountcollectionContextDataSaveData();
        // JsonUtility does not serialize a Dictionary, so it is written as two arrays in
        // enumeration order, with each key and its amount at the same index.
        data.deliveredResources = new int[deliveredResources.Count];
        data.deliveredResourceAmounts = new int[deliveredResources.Count];
        data.sourceOrganizationName = sourceOrganizationName;
        int index = 0;
        foreach (var item in deliveredResources) {
            data.deliveredResources[index] = (int) item.Key;
            data.deliveredResourceAmounts[index] = item.Value;
            index++;
        }
        data.sourceOrganizationID = sourceOrganization == null ? -1 : sourceOrganization.GetNumID();
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        ResourceAmountcollectionContextDataSaveData saveData = JsonUtility.FromJson<ResourceAmountcollectionContextDataSaveData>(data);
        this.deliveredResources = new Dictionary<ResourceName, int>();
        sourceOrganizationName = saveData.sourceOrganizationName;
        // Both arrays are read at the same index; for example keys [2, 4] with amounts [5, 1] give
        // key 2 with 5 and key 4 with 1. The amount array must be at least as long as the key
        // array.
        for (int i = 0; i < saveData.deliveredResources.Length; i++) {
            this.deliveredResources.Add((ResourceName) saveData.deliveredResources[i], saveData.deliveredResourceAmounts[i]);
        }
    }

    public void BindSaveData(string data) {
        ResourceAmountcollectionContextDataSaveData saveData = JsonUtility.FromJson<ResourceAmountcollectionContextDataSaveData>(data);
        if (saveData.sourceOrganizationID != -1) {
            this.sourceOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.sourceOrganizationID);
        }
    }

    public void AfterLoadingFinished() {
    }

    public INotificationContextData MergeData(INotificationContextData data) {
        return null;
    }

    public bool ShouldMerge(INotificationContextData data) {
        return false;
    }
}
