/*
 * Read-only contract over an inventory that holds resources keyed by ResourceName and equipment
 * keyed by integer ID, along with capacity and weight totals. Resource amounts are reported in
 * several ways: allowed, existing, reserved, blocked, free and unblocked. Change events let
 * listeners follow resources being added, spent, removed, reserved, freed, blocked and unblocked,
 * and equipment being added or removed.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Read-only variant of <see cref="Inventory"/>
/// </summary>
public interface IInventoryView
{    
    /// <summary>
    /// Allowed content covers what the inventory may hold, while the Existing variants below report
    /// what it holds now.
    /// </summary>
    public Dictionary<ResourceName, Resource> GetAllowedResourceContent();
    public List<ResourceCostTuple> GetAllowedResourceContentAsList();
    public Dictionary<ResourceName, int> GetAllowedResourceContentAmounts();
    public Dictionary<ResourceName, int> GetExistingResourceContentAmounts();
    public Dictionary<ResourceName, Resource> GetExistingResourceContent();
    public List<Equipment> GetEquipmentContentAsList();
    public Dictionary<int, Equipment> GetEquipmentContent();
    public Dictionary<ResourceType, List<Resource>> GetResourcesByType();
    public Dictionary<CookingIngredient, IngredientsCollection> GetIngredientResources();
    public bool HasEquipment(int equipmentID);
    /// <summary>
    /// When requiredAmount is left out, the check is for a single unit.
    /// </summary>
    public bool HasFreeResourceAmount(ResourceName name, int requiredAmount = 1);
    public bool HasFreeAmountOfResources(List<ResourceCostTuple> resourcesToSpend);
    public int GetResourceAmount(ResourceName resource);
    public float GetContentToCapacityRatio();
    public int GetFreeCapacity();
    public int GetTotalWeight();
    public int GetEquipmentWeight();
    public int GetCapacity();
    public int GetFreeResourceAmount(ResourceName name);
    /// <summary>
    /// This overload takes an IResourceReserver, and so does GetFreeResourcesAsList.
    /// </summary>
    public int GetFreeResourceAmount(ResourceName name, IResourceReserver reserver);
    public int GetBlockedResourceAmount(ResourceName money);
    public int GetUnblockedResourceAmount(ResourceName name);
    public int GetUnblockedCapacity();
    public List<ResourceCostTuple> GetExistingResourceContentAsList();
    public Dictionary<ResourceName, int> GetAllReservedResourcesAsDict();
    public Dictionary<ResourceName, int> GetAllBlockedResourcesAsDict();
    public List<ResourceName> GetAllowedResources();
    public int GetTotalResourceAmount();
    public bool IsEmpty();
    /// <summary>
    /// This is a plain UnityEvent with no payload, while the events below use typed event classes.
    /// </summary>
    public UnityEvent GetOnInventoryChangeEvent();
    public OnResourceChangeEvent GetOnResourcesAddedEvent();
    /// <summary>
    /// Spent, freed and unblocked use the dictionary event type, while added, removed, reserved and
    /// blocked use OnResourceChangeEvent.
    /// </summary>
    public OnResourceChangeDictEvent GetOnResourcesSpentEvent();
    public OnResourceChangeEvent GetOnResourcesRemovedEvent();
    public OnResourceChangeEvent GetOnResourcesReservedEvent();
    public OnResourceChangeDictEvent GetOnResourcesFreedEvent();
    public OnResourceChangeEvent GetOnResourcesBlockedEvent();
    public OnResourceChangeDictEvent GetOnResourcesUnblockedEvent();
    public List<ResourceCostTuple> GetAllReservedResources();
    public List<ResourceCostTuple> GetAllBlockedResources();
    public OnEquipmentChangedEvent GetOnEquipmentAddedEvent();
    public OnEquipmentChangedEvent GetOnEquipmentRemovedEvent();
    public OnValueChangedEvent GetOnCapacityChangedEvent();
    public List<ResourceCostTuple> GetFreeResourcesAsList(IResourceReserver reserver);
}
