/*
 * Represents a contract to collect resource amounts from one organization and converts it to and
 * from a flat save record. Serialize stores the organization as its numeric ID and splits the
 * resource dictionary into two parallel lists. LoadSaveData rebuilds the dictionary, and
 * BindSaveData looks the organization up by that ID in NPCManager's organization database. Each
 * coroutine finishes on its first step.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class CollectionContractSaveData : ISerializableItem
{
    public int collectFromFamilyID;
    public List<int> resourceIDs;
    public List<int> resourceAmounts;
}

public class CollectionContract : ISerializable
{
    public ActiveOrganization collectFromActiveOrganization;
    public Dictionary<ResourceName, int> collectionResources;

    #region Save/Load

    public ISerializableItem Serialize()
    {
        CollectionContractSaveData saveData = new CollectionContractSaveData();

        // The organization must be set before saving, because its ID is read here without a null
        // check.
        saveData.collectFromFamilyID = collectFromActiveOrganization.GetNumID();

        saveData.resourceIDs = new List<int>();
        saveData.resourceAmounts = new List<int>();

        // Index i of both lists forms one pair: an entry whose key casts to 3 with amount 5 is
        // written as resourceIDs[i] = 3 and resourceAmounts[i] = 5.
        foreach (var kv in collectionResources)
        {
            saveData.resourceIDs.Add((int)kv.Key);
            saveData.resourceAmounts.Add(kv.Value);
        }

        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        CollectionContractSaveData result = (CollectionContractSaveData)saveData;

        this.collectionResources = new Dictionary<ResourceName, int>();

        // The loop count comes from resourceIDs alone, so resourceAmounts must be at least as
        // long, and a repeated ID makes Dictionary.Add throw.
        for (int i = 0; i < result.resourceIDs.Count; i++)
        {
            collectionResources.Add((ResourceName)result.resourceIDs[i], result.resourceAmounts[i]);
        }

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        CollectionContractSaveData result = (CollectionContractSaveData)saveData;

        this.collectFromActiveOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(result.collectFromFamilyID);

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    #endregion
}
