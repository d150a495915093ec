/*
 * Represents a contract to deliver resource amounts to one organization, along with a
 * storage-delivery flag, and converts it to and from a flat save record. The resource dictionary
 * is saved as two parallel lists of enum ints and amounts, and the organization is saved as its
 * numeric ID. LoadSaveData restores the resources and the flag, while BindSaveData resolves the
 * organization from NPCManager's organization database. Each coroutine completes on its first
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

[Serializable]
public class DeliveryContractSaveData : ISerializableItem
{
    public int deliverToFamilyID;
    public List<int> resourceIDs;
    public List<int> resourceAmounts;
    public bool isDeliverdToStorages;
}

public class DeliveryContract : ISerializable
{
    public ActiveOrganization DeliverToActiveOrganization;
    public Dictionary<ResourceName, int> deliveryResources;
    public bool isDeliverdToStorages;

    #region Save/Load

    public ISerializableItem Serialize()
    {
        DeliveryContractSaveData saveData = new DeliveryContractSaveData();

        saveData.deliverToFamilyID = DeliverToActiveOrganization.GetNumID();

        saveData.resourceIDs = new List<int>();
        saveData.resourceAmounts = new List<int>();

        // Keys and values go into the two lists at the same index, so their order always stays
        // paired, whatever the dictionary's enumeration order is.
        foreach (var kv in deliveryResources)
        {
            saveData.resourceIDs.Add((int)kv.Key);
            saveData.resourceAmounts.Add(kv.Value);
        }

        saveData.isDeliverdToStorages = isDeliverdToStorages;

        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        DeliveryContractSaveData result = (DeliveryContractSaveData)saveData;

        // A fresh dictionary replaces any existing one, so loading never merges with earlier
        // contents.
        this.deliveryResources = new Dictionary<ResourceName, int>();

        // Pairs are read back by shared index; a duplicated ID makes Dictionary.Add throw, and a
        // shorter amounts list throws on indexing.
        for(int i = 0; i < result.resourceIDs.Count; i++)
        {
            deliveryResources.Add((ResourceName)result.resourceIDs[i], result.resourceAmounts[i]);
        }


        isDeliverdToStorages = result.isDeliverdToStorages;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        DeliveryContractSaveData result = (DeliveryContractSaveData)saveData;

        // The organization with this ID must already be in the database when binding runs.
        this.DeliverToActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(result.deliverToFamilyID);

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    #endregion
}
