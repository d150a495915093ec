/*
 * Tracks one season's tax bookkeeping per resource: how much land and clergy tax is owed, how much
 * has been collected, gold owed and collected, and resources produced and consumed. Serialize
 * flattens each dictionary into a pair of parallel int lists in the save class, with the resource
 * ID and its amount at the same index, and LoadSaveData rebuilds the dictionaries from those
 * pairs. For land tax the amount, received and malicious dictionaries are kept in step: entries
 * are added together and removed together, so every key in landTaxedAmount has a matching
 * landTaxedReceived entry. Clergy tax keeps the same pairing between its amount and received
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each IDs list pairs by index with its Amounts list; IDs are ResourceName values cast to int, and
/// season is a SeasonName cast to int.
/// </summary>
[Serializable]
public class SeasonedTaxDataSaveData : ISerializableItem
{
    public List<int> taxedReceivedIDs;
    public List<int> taxedReceivedAmounts;
    public List<int> clergyTaxedReceivedIDs;
    public List<int> clergyTaxedReceivedAmounts;
    public List<int> taxedAmountIDs;
    public List<int> taxedAmountAmounts;
    public List<int> clergyTaxedAmountIDs;
    public List<int> clergyTaxedAmountAmounts;
    public List<int> maliciousAmountIDs;
    public List<int> maliciousAmountAmounts;
    /// <summary>
    /// Holds SeasonedTaxData.goldToBeReceived under a different name; Serialize writes it here and
    /// LoadSaveData reads it back.
    /// </summary>
    public int goldToBePaid;
    public int goldReceived;
    public uint year;
    public int season;
    public List<int> resourcesConsumedIDs;
    public List<int> resourcesConsumedAmounts;
    public List<int> resourcesProducedIDs;
    public List<int> resourcesProducedAmounts;
}

public class SeasonedTaxData : ISerializable
{
    public uint year;
    public SeasonName season;

    /// <summary>
    /// Collected so far per resource, counted up by MarkResourceTaxed and subtracted from
    /// landTaxedAmount to give the remainder.
    /// </summary>
    public Dictionary<ResourceName, int> landTaxedReceived;
    public Dictionary<ResourceName, int> clergyTaxedReceived;

    /// <summary>
    /// Owed per resource; RemoveResourceTaxes and DeductGoldToBeReceived drop the entry once it
    /// reaches zero or below.
    /// </summary>
    public Dictionary<ResourceName, int> landTaxedAmount;
    public Dictionary<ResourceName, int> clergyTaxedAmount;
    /// <summary>
    /// Only ever given zero entries in this class, created and removed alongside landTaxedAmount
    /// entries; it is saved and loaded but no method here changes its values.
    /// </summary>
    public Dictionary<ResourceName, int> maliciousAmount;

    /// <summary>
    /// Gold owed for the season; GetGoldReceiveRemainingAmount subtracts goldReceived from it, and
    /// another instance's DeductGoldToBeReceived can lower it.
    /// </summary>
    public int goldToBeReceived;
    public int goldReceived;

    public Dictionary<ResourceName, int> resourcesConsumed;
    public Dictionary<ResourceName, int> resourcesProduced;

    public SeasonedTaxData(Tuple<uint, SeasonName> seasonTuple)
    {
        Initialize(seasonTuple.first, seasonTuple.second);
    }

    public SeasonedTaxData(uint year, SeasonName season)
    {
        Initialize(year, season);
    }

    /// <summary>
    /// Both constructors run this so every dictionary starts empty and non-null, which LoadSaveData
    /// relies on because it only calls Add on them.
    /// </summary>
    private void Initialize(uint year, SeasonName season)
    {
        landTaxedReceived = new Dictionary<ResourceName, int>();
        clergyTaxedReceived = new Dictionary<ResourceName, int>();
        landTaxedAmount = new Dictionary<ResourceName, int>();
        clergyTaxedAmount = new Dictionary<ResourceName, int>();
        maliciousAmount = new Dictionary<ResourceName, int>();
        goldToBeReceived = 0;
        goldReceived = 0;
        this.year = year;
        this.season = season;
        resourcesConsumed = new Dictionary<ResourceName, int>();
        resourcesProduced = new Dictionary<ResourceName, int>();
    }

    /// <summary>
    /// IDs and amounts are appended in the same loop step, so index i in an ID list always pairs
    /// with index i in its amount list; list order follows each dictionary's iteration order.
    /// </summary>
    public ISerializableItem Serialize()
    {
        SeasonedTaxDataSaveData saveData = new SeasonedTaxDataSaveData();
        saveData.taxedReceivedIDs = new List<int>();
        saveData.taxedReceivedAmounts = new List<int>();
        saveData.clergyTaxedReceivedIDs = new List<int>();
        saveData.clergyTaxedReceivedAmounts = new List<int>();
        saveData.taxedAmountIDs = new List<int>();
        saveData.taxedAmountAmounts = new List<int>();
        saveData.clergyTaxedAmountIDs = new List<int>();
        saveData.clergyTaxedAmountAmounts = new List<int>();
        saveData.maliciousAmountIDs = new List<int>();
        saveData.maliciousAmountAmounts = new List<int>();
        saveData.resourcesConsumedIDs = new List<int>();
        saveData.resourcesConsumedAmounts = new List<int>();
        saveData.resourcesProducedIDs = new List<int>();
        saveData.resourcesProducedAmounts = new List<int>();
        saveData.year = year;
        saveData.season = (int)season;
        foreach(var kvp in landTaxedReceived)
        {
            saveData.taxedReceivedIDs.Add((int)kvp.Key);
            saveData.taxedReceivedAmounts.Add(kvp.Value);
        }
        foreach (var kvp in clergyTaxedReceived)
        {
            saveData.clergyTaxedReceivedIDs.Add((int)kvp.Key);
            saveData.clergyTaxedReceivedAmounts.Add(kvp.Value);
        }
        foreach (var kvp in landTaxedAmount)
        {
            saveData.taxedAmountIDs.Add((int)kvp.Key);
            saveData.taxedAmountAmounts.Add(kvp.Value);
        }
        foreach (var kvp in clergyTaxedAmount)
        {
            saveData.clergyTaxedAmountIDs.Add((int)kvp.Key);
            saveData.clergyTaxedAmountAmounts.Add(kvp.Value);
        }
        foreach (var kvp in maliciousAmount)
        {
            saveData.maliciousAmountIDs.Add((int)kvp.Key);
            saveData.maliciousAmountAmounts.Add(kvp.Value);
        }
        saveData.goldToBePaid = goldToBeReceived;
        saveData.goldReceived = goldReceived;
        foreach (var kvp in resourcesConsumed)
        {
            saveData.resourcesConsumedIDs.Add((int)kvp.Key);
            saveData.resourcesConsumedAmounts.Add(kvp.Value);
        }
        foreach (var kvp in resourcesProduced)
        {
            saveData.resourcesProducedIDs.Add((int)kvp.Key);
            saveData.resourcesProducedAmounts.Add(kvp.Value);
        }
        return saveData;
    }

    /// <summary>
    /// Must run on a freshly constructed instance: Add throws ArgumentException for a key already
    /// present, and year and season are not read here, so they come from the constructor. The two
    /// clergy ID lists may be null and are then skipped, while the other lists are read without a
    /// check. All the work happens on the first MoveNext, since nothing yields before yield break.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        SeasonedTaxDataSaveData data = (SeasonedTaxDataSaveData)saveData;
        for (int i = 0; i < data.taxedReceivedIDs.Count; i++)
        {
            landTaxedReceived.Add((ResourceName)data.taxedReceivedIDs[i], data.taxedReceivedAmounts[i]);
        }
        if (data.clergyTaxedReceivedIDs != null)
        {
            for (int i = 0; i < data.clergyTaxedReceivedIDs.Count; i++)
            {
                clergyTaxedReceived.Add((ResourceName)data.clergyTaxedReceivedIDs[i], data.clergyTaxedReceivedAmounts[i]);
            }
        }
        for (int i = 0; i < data.taxedAmountIDs.Count; i++)
        {
            landTaxedAmount.Add((ResourceName)data.taxedAmountIDs[i], data.taxedAmountAmounts[i]);
        }
        if (data.clergyTaxedAmountIDs != null)
        {
            for (int i = 0; i < data.clergyTaxedAmountIDs.Count; i++)
            {
                clergyTaxedAmount.Add((ResourceName)data.clergyTaxedAmountIDs[i], data.clergyTaxedAmountAmounts[i]);
            }
        }
        for (int i = 0; i < data.maliciousAmountIDs.Count; i++)
        {
            maliciousAmount.Add((ResourceName)data.maliciousAmountIDs[i], data.maliciousAmountAmounts[i]);
        }
        goldToBeReceived = data.goldToBePaid;
        goldReceived = data.goldReceived;
        for (int i = 0; i < data.resourcesConsumedIDs.Count; i++)
        {
            resourcesConsumed.Add((ResourceName)data.resourcesConsumedIDs[i], data.resourcesConsumedAmounts[i]);
        }
        for (int i = 0; i < data.resourcesProducedIDs.Count; i++)
        {
            resourcesProduced.Add((ResourceName)data.resourcesProducedIDs[i], data.resourcesProducedAmounts[i]);
        }
        yield break;
    }

    /// <summary>
    /// Does nothing and finishes on its first step.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    /// <summary>
    /// Reading landTaxedReceived works because it holds a key whenever landTaxedAmount does.
    /// Example: owed 10, received 4 gives 6. The result is not clamped, so receiving more than owed
    /// gives a negative number; a resource with no tax entry gives 0.
    /// </summary>
    public int GetTaxedRemainingAmount(ResourceName resourceName)
    {
        if (landTaxedAmount.ContainsKey(resourceName))
        {
            return landTaxedAmount[resourceName] - landTaxedReceived[resourceName];
        }
        return 0;
    }

    /// <summary>
    /// Same as the land version over the clergy dictionaries; it relies on clergyTaxedReceived
    /// having every clergyTaxedAmount key.
    /// </summary>
    public int GetClergyTaxedRemainingAmount(ResourceName resourceName)
    {
        if (clergyTaxedAmount.ContainsKey(resourceName))
        {
            return clergyTaxedAmount[resourceName] - clergyTaxedReceived[resourceName];
        }
        return 0;
    }

    /// <summary>
    /// Amounts for a resource with no received entry are dropped silently; that entry exists only
    /// after AddResourceTaxes or AddTaxes created it.
    /// </summary>
    public void MarkResourceTaxed(ResourceName resourceName, int amount)
    {
        if (landTaxedReceived.ContainsKey(resourceName))
        {
            landTaxedReceived[resourceName] += amount;
        }
    }

    public void MarkResourceClergyTaxed(ResourceName resourceName, int amount)
    {
        if (clergyTaxedReceived.ContainsKey(resourceName))
        {
            clergyTaxedReceived[resourceName] += amount;
        }
    }

    /// <summary>
    /// The resource must already have an entry, or the indexer throws KeyNotFoundException.
    /// Example: owed 5, removing 7 gives -2, so its amount, received and malicious entries are all
    /// removed together; removing 3 instead leaves 2 and keeps the received count.
    /// </summary>
    public void RemoveResourceTaxes(ResourceName resourceName, int amount)
    {
        landTaxedAmount[resourceName] -= amount;
        if (landTaxedAmount[resourceName] <= 0)
        {
            landTaxedAmount.Remove(resourceName);
            landTaxedReceived.Remove(resourceName);
            maliciousAmount.Remove(resourceName);
        }
    }

    /// <summary>
    /// Clergy counterpart of RemoveResourceTaxes; there is no malicious entry to drop here.
    /// </summary>
    public void RemoveResourceClergyTaxes(ResourceName resourceName, int amount)
    {
        clergyTaxedAmount[resourceName] -= amount;
        if (clergyTaxedAmount[resourceName] <= 0)
        {
            clergyTaxedAmount.Remove(resourceName);
            clergyTaxedReceived.Remove(resourceName);
        }
    }

    /// <summary>
    /// A new resource also gets zero entries in landTaxedReceived and maliciousAmount to keep the
    /// three dictionaries paired; those Adds throw if such an entry already exists without an
    /// amount entry.
    /// </summary>
    public void AddResourceTaxes(ResourceName resourceName, int amount)
    {
        if (landTaxedAmount.ContainsKey(resourceName))
        {
            landTaxedAmount[resourceName] += amount;
            return;
        }
        landTaxedAmount.Add(resourceName, amount);
        landTaxedReceived.Add(resourceName, 0);
        maliciousAmount.Add(resourceName, 0);
    }

    /// <summary>
    /// Unlike the land version, an existing received entry is kept, so collections already counted
    /// for the resource are not reset to zero.
    /// </summary>
    public void AddResourceClergyTaxes(ResourceName resourceName, int amount)
    {
        if (clergyTaxedAmount.ContainsKey(resourceName))
        {
            clergyTaxedAmount[resourceName] += amount;
            return;
        }
        clergyTaxedAmount.Add(resourceName, amount);
        if (!clergyTaxedReceived.ContainsKey(resourceName))
        {
            clergyTaxedReceived.Add(resourceName, 0);
        }
    }

    public int GetGoldReceiveRemainingAmount()
    {
        return goldToBeReceived - goldReceived;
    }

    /// <summary>
    /// No cap is applied; goldReceived can pass goldToBeReceived, making the remainder negative.
    /// </summary>
    public void MarkGoldAsReceived(int amount)
    {
        goldReceived += amount;
    }

    /// <summary>
    /// Merges another record's owed and produced or consumed totals into this one by summing per
    /// resource. Received counts, malicious values and gold from data are not carried over, and
    /// resources new to this record start with zero received. Example: this owes 10 of resource A,
    /// data owes 5 of A and 3 of B, giving 15 of A and 3 of B.
    /// </summary>
    public void AddTaxes(SeasonedTaxData data)
    {
        foreach(var kvp in data.landTaxedAmount)
        {
            if (landTaxedAmount.ContainsKey(kvp.Key))
            {
                landTaxedAmount[kvp.Key] += kvp.Value;
            }
            else
            {
                landTaxedAmount.Add(kvp.Key, kvp.Value);
                landTaxedReceived.Add(kvp.Key, 0);
                maliciousAmount.Add(kvp.Key, 0);
            }
        }
        foreach (var kvp in data.clergyTaxedAmount)
        {
            if (clergyTaxedAmount.ContainsKey(kvp.Key))
            {
                clergyTaxedAmount[kvp.Key] += kvp.Value;
            }
            else
            {
                clergyTaxedAmount.Add(kvp.Key, kvp.Value);
                // Adds without a check, so this throws if a clergy received entry exists for a key
                // that has no clergy amount entry.
                clergyTaxedReceived.Add(kvp.Key, 0);
            }
        }
        foreach (var kvp in data.resourcesProduced)
        {
            if (resourcesProduced.ContainsKey(kvp.Key))
            {
                resourcesProduced[kvp.Key] += kvp.Value;
            }
            else
            {
                resourcesProduced.Add(kvp.Key, kvp.Value);
            }
        }
        foreach (var kvp in data.resourcesConsumed)
        {
            if (resourcesConsumed.ContainsKey(kvp.Key))
            {
                resourcesConsumed[kvp.Key] += kvp.Value;
            }
            else
            {
                resourcesConsumed.Add(kvp.Key, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Offsets the gold owed in data against this record's Money land tax, changing both records.
    /// Example: data owes 30 and Money tax is 50, so 30 is deducted, Money tax becomes 20 and data
    /// owes 0. With Money tax at 20, 20 is deducted, the entry reaches 0 and is removed, and data
    /// still owes 10. Nothing changes when data owes nothing or there is no Money tax entry.
    /// </summary>
    public void DeductGoldToBeReceived(SeasonedTaxData data)
    {
        int vaalsLookPlPaymentAmount = data.goldToBeReceived;
        if(vaalsLookPlPaymentAmount > 0 && landTaxedAmount.ContainsKey(ResourceName.Money))
        {
            int amountToDeduct = Mathf.Min(vaalsLookPlPaymentAmount, landTaxedAmount[ResourceName.Money]);
            landTaxedAmount[ResourceName.Money] -= amountToDeduct;
            data.goldToBeReceived -= amountToDeduct;
            if (landTaxedAmount[ResourceName.Money] <= 0)
            {
                // The amount entry is removed together with the matching landTaxedReceived and
                // maliciousAmount entries for Money.
                landTaxedAmount.Remove(ResourceName.Money);
                landTaxedReceived.Remove(ResourceName.Money);
                maliciousAmount.Remove(ResourceName.Money);
            }
        }
    }
}
