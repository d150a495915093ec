/*
 * Records a resource type and a set of affected resource names for a notification, saving both as
 * ints in JSON. Unlike most context records it merges: records with the same defined type combine
 * by adding the incoming set into this instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ResourceCollectionNotificationContextDataSaveData {
    public int resourceType;
    public int[] affectedResources;
}

public class ResourceCollectionNotificationContextData : INotificationContextData, IStringSerializable {
    public ResourceType resourceType;
    public HashSet<ResourceName> affectedResources;

    public string Serialize() {
        ResourceCollectionNotificationContextDataSaveData data = new ResourceCollectionNotificationContextDataSaveData();
        data.resourceType = (int)this.resourceType;
        // The set becomes an int array in its enumeration order; the order does not matter,
        // because loading rebuilds a set.
        data.affectedResources = new int[affectedResources.Count];
        int index = 0;
        foreach (var resource in affectedResources) {
            data.affectedResources[index] = (int) resource;
            index++;
        }
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        ResourceCollectionNotificationContextDataSaveData saveData = JsonUtility.FromJson<ResourceCollectionNotificationContextDataSaveData>(data);
        this.resourceType = (ResourceType) saveData.resourceType;
        this.affectedResources = new HashSet<ResourceName>();
        // A null array leaves an empty set, so the set is never null after loading.
        if (saveData.affectedResources != null) {
            foreach (var item in saveData.affectedResources) {
                this.affectedResources.Add((ResourceName)item);
            }
        }
    }

    public void BindSaveData(string data) {
        ResourceCollectionNotificationContextDataSaveData saveData = JsonUtility.FromJson<ResourceCollectionNotificationContextDataSaveData>(data);
    }

    public void AfterLoadingFinished() {
    }

    public INotificationContextData MergeData(INotificationContextData data) {
        // The incoming record's resources are added to this one, which is then returned; for
        // example {1, 2} merged with {2, 5} becomes {1, 2, 5}. If this set is null, nothing is
        // added.
        ResourceCollectionNotificationContextData newData = (ResourceCollectionNotificationContextData) data;
        if(this.affectedResources != null) {
            this.affectedResources.UnionWith(newData.affectedResources);
        }
        return this;
    }

    public bool ShouldMerge(INotificationContextData data) {
        // The direct cast throws for another context type; only a null argument returns false.
        ResourceCollectionNotificationContextData dataToCompareTo = (ResourceCollectionNotificationContextData) data;
        if (dataToCompareTo == null) {
            return false;
        }
        // Data with an Undefined type never merges, even with other Undefined data.
        bool isTypeTheSame = this.resourceType != ResourceType.Undefined && this.resourceType == dataToCompareTo.resourceType;
        return isTypeTheSame;
    }
}
