/*
 * Records the outcome of a resource delivery to an organization: the amounts delivered, money,
 * value, favor points and relationship bonus. Saving flattens the resource dictionary into two
 * parallel int arrays and replaces the organization with its numeric ID, all written as JSON.
 * Loading runs in two steps: LoadSaveData rebuilds the plain values, and BindSaveData then looks
 * the organization up by ID in NPCManager's world organization database. These records never
 * merge, since ShouldMerge is false and MergeData returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DeliveryNotificationContextDataSaveData {
    public int[] deliveredResources;
    public int[] deliveredResourceAmounts;
    public int moneyReward;
    public int valueContributed;
    public int favorPointsBonus;

    public int targetOrganizationID;
    public float relationshipBonus;
}

public class DeliveryNotificationContextData : INotificationContextData, IStringSerializable {
    public Dictionary<ResourceName, int> deliveredResources;

    public int moneyReward;
    public int valueContributed;
    public float relationshipBonus;
    public int favorPointsBonus;

    public WorldOrganization targetOrganization;

    public string Serialize() {
        DeliveryNotificationContextDataSaveData data = new DeliveryNotificationContextDataSaveData();
        // JsonUtility does not serialize a Dictionary, so keys and amounts go into two arrays of
        // equal length, matched by index.
        data.deliveredResources = new int[deliveredResources.Count];
        data.deliveredResourceAmounts = new int[deliveredResources.Count];
        data.relationshipBonus = relationshipBonus;
        int index = 0;
        foreach (var item in deliveredResources) {
            data.deliveredResources[index] = (int)item.Key;
            data.deliveredResourceAmounts[index] = item.Value;
            index++;
        }
        data.moneyReward = moneyReward;
        data.valueContributed = valueContributed;
        data.favorPointsBonus = favorPointsBonus;
        // -1 marks a missing organization, and BindSaveData skips the lookup for it.
        data.targetOrganizationID = targetOrganization == null ? -1 : targetOrganization.GetNumID();
        return JsonUtility.ToJson(data);
    }

    public void LoadSaveData(string data) {
        DeliveryNotificationContextDataSaveData saveData = JsonUtility.FromJson<DeliveryNotificationContextDataSaveData>(data);
        this.deliveredResources = new Dictionary<ResourceName, int>();
        // Pair i comes from index i of both arrays; for example keys [3, 7] with amounts [10, 2]
        // rebuild {3: 10, 7: 2}. A repeated key would make Add throw.
        for (int i = 0; i < saveData.deliveredResources.Length; i++) {
            this.deliveredResources.Add((ResourceName) saveData.deliveredResources[i],saveData.deliveredResourceAmounts[i]);
        }
        this.relationshipBonus = saveData.relationshipBonus;
        this.moneyReward = saveData.moneyReward;
        this.valueContributed = saveData.valueContributed;
        this.favorPointsBonus = saveData.favorPointsBonus;
    }

    public void BindSaveData(string data) {
        DeliveryNotificationContextDataSaveData saveData = JsonUtility.FromJson<DeliveryNotificationContextDataSaveData>(data);
        if (saveData.targetOrganizationID != -1) {
            this.targetOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(saveData.targetOrganizationID);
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
