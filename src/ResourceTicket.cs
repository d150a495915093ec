/*
 * Records how many units of each resource a reserver has set aside from an inventory owner, under
 * a numeric database ID. Add accumulates amounts per resource. Saving writes the amounts as
 * parallel arrays and both parties as string IDs. LoadSaveData restores the ID and amounts, and
 * BindSaveData then resolves the two parties from those IDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ResourceTicketSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int[] reservedIDs;
    public int[] reservedValues;
    public string reserverID;
    public string inventoryOwnerID;

    public int GetNumID()
    {
        return id;
    }
}


public class ResourceTicket : IDBItem, ISerializable
{
    private int id;
    /// <summary>
    /// Readonly reference: entries change, but the dictionary itself stays the one created in the
    /// constructor.
    /// </summary>
    public readonly Dictionary<ResourceName, int> reservedResources;
    public IResourceReserver reserverOwner;
    public IInventoryOwner inventoryOwner;

    bool hasExecutedAfterLoadingFinished;

    public ResourceTicket()
    {
        reservedResources = new Dictionary<ResourceName, int>();
    }

    public ResourceTicket(IResourceReserver reserverOwner, IInventoryOwner inventoryOwner, int id)
    {
        this.id = id;
        this.reserverOwner = reserverOwner;
        this.inventoryOwner = inventoryOwner;
        reservedResources = new Dictionary<ResourceName, int>();
    }

    /// <summary>
    /// Adds to an existing entry or creates it, so repeated calls for one resource sum.
    /// </summary>
    public void Add(ResourceName resource, int amount)
    {
        if(reservedResources.ContainsKey(resource))
        {
            reservedResources[resource] += amount;
        }
        else
        {
            reservedResources.Add(resource, amount);
        }
    }

    /// <summary>
    /// Same accumulation for a tuple whose first item is the resource and whose second is the
    /// amount.
    /// </summary>
    public void Add(ResourceCostTuple resources)
    {
        if (reservedResources.ContainsKey(resources.first))
        {
            reservedResources[resources.first] += resources.second;
        }
        else
        {
            reservedResources.Add(resources.first, resources.second);
        }
    }

    public ISerializableItem Serialize()
    {
        var data = new ResourceTicketSaveData();
        data.id = id;
        data.reservedIDs = new int[reservedResources.Count];
        data.reservedValues = new int[reservedResources.Count];

        int i = 0;
        foreach (var reservedResource in reservedResources)
        {
            data.reservedIDs[i] = (int)reservedResource.Key;
            data.reservedValues[i] = reservedResource.Value;
            i++;
        }
        // Parties are saved by string ID, not by reference, and resolved again at bind time.
        data.reserverID = reserverOwner.GetID();
        data.inventoryOwnerID = inventoryOwner.GetID();

        return data;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        var convertedSaveData = (ResourceTicketSaveData)saveData;
        id = convertedSaveData.id;

        for (int i = 0; i < convertedSaveData.reservedIDs.Length; i++)
        {
            // Dictionary.Add throws on a key already present, so this expects a ticket with no
            // entries yet.
            reservedResources.Add((ResourceName)convertedSaveData.reservedIDs[i], convertedSaveData.reservedValues[i]);
        }

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        var convertedSaveData = (ResourceTicketSaveData)saveData;

        // Lookups can fail; a missing party is logged and left null rather than stopping the load.
        reserverOwner = (IResourceReserver)Utils.GetDBItemByID(convertedSaveData.reserverID);
        if (reserverOwner == null)
        {
            Logger.LogAllError($"Could not load reserver {convertedSaveData.reserverID}");
        }
        inventoryOwner = (IInventoryOwner)Utils.GetDBItemByID(convertedSaveData.inventoryOwnerID);
        if (inventoryOwner == null)
        {
            Logger.LogAllError($"Could not load inventory owner {convertedSaveData.inventoryOwnerID}");
        }

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        // The flag makes every call after the first do nothing.
        if (hasExecutedAfterLoadingFinished) yield break;
        hasExecutedAfterLoadingFinished = true;

        yield break;
    }

    public string GetID()
    {
        // Prefixed form, e.g. id 7 gives ResourceTicket_7.
        return $"ResourceTicket_{id.ToString()}";
    }

    public int GetNumID()
    {
        return id;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }
}
