/*
 * Records one purchase-list reservation made by a plan step: which resource type it came from, or
 * the animal-food list, and which resources in what amounts. Serialize flattens the list into
 * parallel ID and amount arrays, and LoadSaveData rebuilds it. Binding and the post-load step have
 * nothing to resolve.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BuyListReservationSaveData : ISerializableItem
{
    public bool animalFood;
    public int resourceTypeID;
    public int[] resourcesIDs;
    public int[] resourcesAmounts;
}
public class BuyListReservation : ISerializable
{
    /// <summary>
    /// When true, FreeReservation frees the reservation through the animal-food list and ignores
    /// resourceType, which the step sets to Undefined in that case.
    /// </summary>
    public bool animalFood;
    public ResourceType resourceType;
    public List<ResourceCostTuple> resources;

    public ISerializableItem Serialize()
    {
        BuyListReservationSaveData saveData = new BuyListReservationSaveData();
        saveData.animalFood = animalFood;
        saveData.resourceTypeID = (int)resourceType;
        saveData.resourcesIDs = new int[resources.Count];
        saveData.resourcesAmounts = new int[resources.Count];
        // Entry i of resources goes to index i of both arrays, so the order survives a save and
        // load.
        for (int i = 0; i < resources.Count; i++)
        {
            saveData.resourcesIDs[i] = (int)resources[i].first;
            saveData.resourcesAmounts[i] = resources[i].second;
        }
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        BuyListReservationSaveData s = (BuyListReservationSaveData)saveData;
        animalFood = s.animalFood;
        resourceType = (ResourceType)s.resourceTypeID;
        resources = new List<ResourceCostTuple>();
        for (int i = 0; i < s.resourcesIDs.Length; i++)
        {
            resources.Add(new ResourceCostTuple((ResourceName)s.resourcesIDs[i], s.resourcesAmounts[i]));
        }
        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }
    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
}
