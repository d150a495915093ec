/*
 * Holds the economy's event types, its save-data shapes and two runtime helpers.
 * GlobalProducedData keeps three running per-resource totals (produced, taxed, clergy-taxed) in
 * dictionaries. Serialize flattens each dictionary into a pair of parallel int lists in
 * GlobalProducedDataSaveData, and LoadSaveData rebuilds the dictionaries from those lists.
 * ResourceMarketPolicies holds one resource's trade switches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Achievements;

public class ResourceAddedEvent : UnityEvent<ResourceName, int> { }
public class ResourceManipulatedEvent : UnityEvent<ResourceName, int, ActiveOrganization> { }

#region Save Data
[System.Serializable]
public class GlobalProducedDataSaveData : ISerializableItem
{
    /// <summary>
    /// Each ID list is parallel to the amounts list after it: entry i of the IDs is the int value
    /// of a ResourceName, and entry i of the amounts is that resource's total.
    /// </summary>
    public List<int> producedResourcesIDs;
    public List<int> producedResourcesAmounts;

    public List<int> taxedResourcesIDs;
    public List<int> taxedResourcesAmounts;

    public List<int> clergyTaxedResourcesIDs;
    public List<int> clergyTaxedResourcesAmounts;
}

[System.Serializable]
public class EconomyManagerSaveData : ISerializableItem
{
    public int equipmentIDCounter;
    public ObjectDBSaveData<CartSaveData> cartDBSaveData;
    public ObjectDBSaveData<TrashpileSaveData> trashpileDBSaveData;

    //Ticket
    public ObjectDBSaveData<ResourceTicketSaveData> resourceTicketDBSaveData;
    public ObjectDBSaveData<DeliverySaveData> deliveryDBSaveData;

    public GlobalProducedDataSaveData currentGlobalProducedDataSaveData;
    public List<int> globalResourceTrackerIDs;
    public List<GlobalProducedDataSaveData> globalResourceTrackerDatas;

    //Market policies
    public int[] resourceTradePoliciesIDs;
    public bool[] resourceForceTradeValue;
    /// <summary>
    /// FormerlySerializedAs lets Unity load data written under either listed field name into this
    /// field; the buy array below works the same way.
    /// </summary>
    [FormerlySerializedAs("caravanAllowedToSell")][FormerlySerializedAs("caravanSellEmbargoValue")]  public bool[] caravansAllowedToSellValue;
    [FormerlySerializedAs("caravanAllowedToBuy")][FormerlySerializedAs("caravanBuyEmbargoValue")] public bool[] caravansAllowedToBuyValue;
}
#endregion
/// <summary>
/// A dictionary has an entry only for a resource that was added at least once, so a missing key
/// means nothing was ever recorded rather than a stored zero.
/// </summary>
public class GlobalProducedData : ISerializable
{
    public GlobalProducedData()
    {
        producedResources = new Dictionary<ResourceName, int>();
        taxedResources = new Dictionary<ResourceName, int>();
        clergyTaxedResources = new Dictionary<ResourceName, int>();
    }

    /// <summary>
    /// Sums into the running total: adding 5 and then 3 for the same resource leaves 8, and a
    /// negative amount lowers it. The first call for a resource creates its entry with that amount.
    /// </summary>
    public void AddProducedResource(ResourceName resourceName, int amount)
    {
        if (producedResources.ContainsKey(resourceName))
            producedResources[resourceName] += amount;
        else
            producedResources.Add(resourceName, amount);
    }


    /// <summary>
    /// Same accumulation as AddProducedResource, applied to the taxed totals.
    /// </summary>
    public void AddTaxedResource(ResourceName resourceName, int amount)
    {
        if (taxedResources.ContainsKey(resourceName))
            taxedResources[resourceName] += amount;
        else
            taxedResources.Add(resourceName, amount);
    }

    public void AddClergyTaxedResource(ResourceName resourceName, int amount)
    {
        if (clergyTaxedResources.ContainsKey(resourceName))
            clergyTaxedResources[resourceName] += amount;
        else
            clergyTaxedResources.Add(resourceName, amount);
    }

    public Dictionary<ResourceName, int> producedResources;
    public Dictionary<ResourceName, int> taxedResources;
    public Dictionary<ResourceName, int> clergyTaxedResources;

    #region Save
    /// <summary>
    /// Each dictionary pair is enumerated once, so index i of an ID list and of its amounts list
    /// belong together. Fresh lists are made on every call, so the save data shares nothing with
    /// the live dictionaries.
    /// </summary>
    public ISerializableItem Serialize()
    {
        GlobalProducedDataSaveData saveData = new GlobalProducedDataSaveData();

        saveData.producedResourcesIDs = new List<int>();
        saveData.producedResourcesAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> keyValuePair in producedResources)
        {
            saveData.producedResourcesIDs.Add((int)keyValuePair.Key);
            saveData.producedResourcesAmounts.Add(keyValuePair.Value);
        }

        saveData.taxedResourcesIDs = new List<int>();
        saveData.taxedResourcesAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> keyValuePair in taxedResources)
        {
            saveData.taxedResourcesIDs.Add((int)keyValuePair.Key);
            saveData.taxedResourcesAmounts.Add(keyValuePair.Value);
        }

        saveData.clergyTaxedResourcesIDs = new List<int>();
        saveData.clergyTaxedResourcesAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> keyValuePair in clergyTaxedResources)
        {
            saveData.clergyTaxedResourcesIDs.Add((int)keyValuePair.Key);
            saveData.clergyTaxedResourcesAmounts.Add(keyValuePair.Value);
        }

        return saveData;
    }

    /// <summary>
    /// Adds saved entries without clearing the dictionaries first, so it expects them to be empty,
    /// either freshly constructed or after Clear. Dictionary.Add throws if an ID is already
    /// present, and the direct cast throws if it is given another save type.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        GlobalProducedDataSaveData globalProducedDataSaveData = (GlobalProducedDataSaveData)saveData;
        for (int i = 0; i < globalProducedDataSaveData.producedResourcesIDs.Count; i++)
            producedResources.Add((ResourceName)globalProducedDataSaveData.producedResourcesIDs[i], globalProducedDataSaveData.producedResourcesAmounts[i]);

        for (int i = 0; i < globalProducedDataSaveData.taxedResourcesIDs.Count; i++)
            taxedResources.Add((ResourceName)globalProducedDataSaveData.taxedResourcesIDs[i], globalProducedDataSaveData.taxedResourcesAmounts[i]);

        // A save whose clergy lists are null loads with the clergy totals left empty instead of
        // failing.
        if (globalProducedDataSaveData.clergyTaxedResourcesIDs != null)
        {
            for (int i = 0; i < globalProducedDataSaveData.clergyTaxedResourcesIDs.Count; i++)
                clergyTaxedResources.Add((ResourceName)globalProducedDataSaveData.clergyTaxedResourcesIDs[i], globalProducedDataSaveData.clergyTaxedResourcesAmounts[i]);
        }

        yield break;
    }

    /// <summary>
    /// There is nothing to link after loading, so this coroutine and the next end at once.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
	#endregion

    public void Clear()
    {
        producedResources.Clear();
        taxedResources.Clear();
        clergyTaxedResources.Clear();
    }
}

/// <summary>
/// A new instance forces no trade and lets caravans both sell and buy the resource.
/// </summary>
public class ResourceMarketPolicies
{
    public ResourceMarketPolicies()
    {
        forceTrade = false;
        caravansAllowedToSell = true;
        caravansAllowedToBuy = true;
    }

    public bool forceTrade;
    public bool caravansAllowedToSell;
    public bool caravansAllowedToBuy;
}
