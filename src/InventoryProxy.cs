/*
 * Merges any number of IInventoryView sources into one view by keeping a mirror of them rather
 * than querying them each time. AddInventory subscribes to each source's change events and replays
 * the source's current contents, reservations, blocks and capacity as if they had just been added.
 * RemoveInventory unsubscribes and replays the inverse. Each mirrored change updates the proxy's
 * own Resource objects, totals, equipment map and capacity, then re-raises the same payload on the
 * proxy's own events. That is how a nested collection's proxy feeds its parent's proxy. Most
 * queries read the mirror; reserver-specific free amounts are asked of the sources directly.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using System.Linq;
public class InventoryProxy : IInventoryView
{
    /// <summary>
    /// Sources currently merged; only the reserver-aware queries iterate it, and the rest read the
    /// mirrored state.
    /// </summary>
    private List<IInventoryView> inventoryViews;
    private UnityEvent OnInventoryChange;
    /// <summary>
    /// Holds one Resource per ResourceName from construction on, so handlers and getters can index
    /// it without checking for missing keys.
    /// </summary>
    private Dictionary<ResourceName, Resource> proxyResources;
    /// <summary>
    /// Subset of proxyResources whose merged amount is above zero, sharing the same Resource
    /// objects. An entry is added when a positive gain arrives and dropped when its amount reaches
    /// zero.
    /// </summary>
    private Dictionary<ResourceName, Resource> existingResources;
    /// <summary>
    /// Groups the same Resource objects as proxyResources by ResourceType, so it reflects amount
    /// changes without separate upkeep.
    /// </summary>
    private Dictionary<ResourceType, List<Resource>> proxyResourcesByType;
    private Dictionary<int, Equipment> equipmentContent;
    private List<ResourceTicket> reservedResourceTickets;
    private OnResourceChangeEvent OnInventoryResourcesAdded;
    private OnResourceChangeDictEvent OnInventoryResourcesSpent;
    private OnResourceChangeEvent OnInventoryResourcesRemoved;
    private OnResourceChangeEvent OnInventoryResourcesReserved;
    private OnResourceChangeDictEvent OnInventoryResourcesFreed;
    private OnResourceChangeEvent OnInventoryResourcesBlocked;
    private OnResourceChangeDictEvent OnInventoryResourcesUnblocked;
    private OnEquipmentChangedEvent OnEquipmentAdded;
    private OnEquipmentChangedEvent OnEquipmentRemoved;
    private OnValueChangedEvent OnCapacityChanged;
    /// <summary>
    /// Sum of the sources' capacities as received through capacity deltas; it is clamped only when
    /// read through GetCapacity and GetFreeCapacity.
    /// </summary>
    private long maxCapacity;
    /// <summary>
    /// Resource units times their EconomyManager per-unit weight, plus the weight of each held
    /// equipment.
    /// </summary>
    private int totalWeight;

    /// <summary>
    /// Sum of resource units across all kinds, updated by the same handlers as totalWeight.
    /// </summary>
    private int totalAmount;

    public InventoryProxy() 
    {
        inventoryViews = new List<IInventoryView>();
        OnInventoryChange = new UnityEvent();
        proxyResources = new Dictionary<ResourceName, Resource>();
        // Enum.GetValues yields each named ResourceName, so every kind gets a zero-amount entry
        // even if no source holds it. EconomyManager.instance must exist before a proxy is
        // constructed.
        foreach (ResourceName name in Enum.GetValues(typeof(ResourceName)))
        {
            proxyResources.Add(name, EconomyManager.instance.CreateResource(name, 0));
        }
        proxyResourcesByType = new Dictionary<ResourceType, List<Resource>>();
        // Built after the loop above so the lists hold the exact Resource objects that the event
        // handlers change.
        foreach (KeyValuePair<ResourceName, Resource> resource in proxyResources)
        {
            ResourceType resType = resource.Value.GetResourceType();
            if (!proxyResourcesByType.ContainsKey(resType))
            {
                proxyResourcesByType.Add(resType, new List<Resource>());
            }
            proxyResourcesByType[resType].Add(resource.Value);
        }
        existingResources = new Dictionary<ResourceName, Resource>();
        equipmentContent = new Dictionary<int, Equipment>();
        OnInventoryResourcesAdded = new OnResourceChangeEvent();
        OnInventoryResourcesSpent = new OnResourceChangeDictEvent();
        OnInventoryResourcesRemoved = new OnResourceChangeEvent();
        OnInventoryResourcesReserved = new OnResourceChangeEvent();
        OnInventoryResourcesFreed = new OnResourceChangeDictEvent();
        OnInventoryResourcesBlocked = new OnResourceChangeEvent();
        OnInventoryResourcesUnblocked = new OnResourceChangeDictEvent();
        OnEquipmentAdded = new OnEquipmentChangedEvent();
        OnEquipmentRemoved = new OnEquipmentChangedEvent();
        OnCapacityChanged = new OnValueChangedEvent();
    }

    public void AddInventory(IInventoryView view)
    {
        if (view != null)
        {
            // Passing the same view twice adds it to the list twice and replays, and so counts,
            // its contents a second time.
            inventoryViews.Add(view);
            view.GetOnInventoryChangeEvent().AddListener(OnInventoryChangeAction);
            view.GetOnResourcesAddedEvent().AddListener(OnResourcesAddedEvent);
            view.GetOnResourcesSpentEvent().AddListener(OnResourcesSpentEvent);
            view.GetOnResourcesRemovedEvent().AddListener(OnResourcesRemovedEvent);
            view.GetOnResourcesReservedEvent().AddListener(OnResourcesReservedEvent);
            view.GetOnResourcesFreedEvent().AddListener(OnResourcesFreedEvent);
            view.GetOnResourcesBlockedEvent().AddListener(OnResourcesBlockedEvent);
            view.GetOnResourcesUnblockedEvent().AddListener(OnResourcesUnblockedEvent);
            view.GetOnEquipmentAddedEvent().AddListener(OnEquipmentAddedEvent);
            view.GetOnEquipmentRemovedEvent().AddListener(OnEquipmentRemovedEvent);
            view.GetOnCapacityChangedEvent().AddListener(OnCapacityChangedEvent);

            // Replays the source's current state so its amounts, equipment, reservations, blocks
            // and capacity enter the totals and are re-announced to this proxy's listeners.
            // Amounts go in first, so reservations and blocks are applied on top of them.
            OnResourcesAddedEvent(view.GetExistingResourceContentAsList());
            OnEquipmentAddedEvent(view.GetEquipmentContentAsList());
            OnResourcesReservedEvent(view.GetAllReservedResources());
            OnResourcesBlockedEvent(view.GetAllBlockedResources());
            OnCapacityChangedEvent(view.GetCapacity());
        }
    }

    public void RemoveInventory(IInventoryView view)
    {
        if (view != null)
        {
            // The replay below runs whether or not the view was in the list, so only a view
            // previously passed to AddInventory should be given here.
            inventoryViews.Remove(view);
            view.GetOnInventoryChangeEvent().RemoveListener(OnInventoryChangeAction);
            view.GetOnResourcesAddedEvent().RemoveListener(OnResourcesAddedEvent);
            view.GetOnResourcesSpentEvent().RemoveListener(OnResourcesSpentEvent);
            view.GetOnResourcesRemovedEvent().RemoveListener(OnResourcesRemovedEvent);
            view.GetOnResourcesReservedEvent().RemoveListener(OnResourcesReservedEvent);
            view.GetOnResourcesFreedEvent().RemoveListener(OnResourcesFreedEvent);
            view.GetOnResourcesBlockedEvent().RemoveListener(OnResourcesBlockedEvent);
            view.GetOnResourcesUnblockedEvent().RemoveListener(OnResourcesUnblockedEvent);
            view.GetOnEquipmentAddedEvent().RemoveListener(OnEquipmentAddedEvent);
            view.GetOnEquipmentRemovedEvent().RemoveListener(OnEquipmentRemovedEvent);
            view.GetOnCapacityChangedEvent().RemoveListener(OnCapacityChangedEvent);

            // Replays the source's current state in reverse. Blocks and reservations are lifted
            // before the amounts they sit on are removed, then the equipment goes. Capacity is
            // subtracted by passing the negated value.
            OnResourcesUnblockedEvent(view.GetAllBlockedResourcesAsDict());
            OnResourcesFreedEvent(view.GetAllReservedResourcesAsDict());
            OnResourcesRemovedEvent(view.GetExistingResourceContentAsList());
            OnEquipmentRemovedEvent(view.GetEquipmentContentAsList());
            OnCapacityChangedEvent(-view.GetCapacity());
        }
    }

    /// <summary>
    /// Forwarded unchanged; the generic change event carries no payload, so nothing is mirrored
    /// here.
    /// </summary>
    public void OnInventoryChangeAction()
    {
        OnInventoryChange.Invoke();
    }

    /// <summary>
    /// Example: gaining 3 units of a resource whose EconomyManager weight is 2 raises totalAmount
    /// by 3 and totalWeight by 6. A zero-amount tuple never adds the resource to existingResources.
    /// </summary>
    private void OnResourcesAddedEvent(List<ResourceCostTuple> resources)
    {
        foreach (ResourceCostTuple res in resources)
        {
            proxyResources[res.first].Gain(res.second);
            if (res.second > 0 && !existingResources.ContainsKey(res.first))
            {
                existingResources.Add(res.first, proxyResources[res.first]);
            }
            totalAmount += res.second;
            totalWeight += res.second * EconomyManager.instance.GetResourceWeight(res.first);
        }
        OnInventoryResourcesAdded.Invoke(resources);
    }
    /// <summary>
    /// Mirrors a spend through Resource.Spend. A resource whose merged amount drops to zero leaves
    /// existingResources, and both totals fall by the spent units and their weight.
    /// </summary>
    private void OnResourcesSpentEvent(Dictionary<ResourceName, int> resources)
    {
        foreach (KeyValuePair<ResourceName, int> res in resources)
        {
            proxyResources[res.Key].Spend(res.Value);
            if (proxyResources[res.Key].GetAmount() == 0)
            {
                existingResources.Remove(res.Key);
            }
            totalAmount -= res.Value;
            totalWeight -= res.Value * EconomyManager.instance.GetResourceWeight(res.Key);
        }
        OnInventoryResourcesSpent.Invoke(resources);
    }
    /// <summary>
    /// Same bookkeeping as spending, but through Resource.Remove and re-raised as a list rather
    /// than a dictionary.
    /// </summary>
    private void OnResourcesRemovedEvent(List<ResourceCostTuple> resources)
    {
        foreach (ResourceCostTuple res in resources)
        {
            proxyResources[res.first].Remove(res.second);
            if (proxyResources[res.first].GetAmount() == 0)
            {
                existingResources.Remove(res.first);
            }
            totalAmount -= res.second;
            totalWeight -= res.second * EconomyManager.instance.GetResourceWeight(res.first);
        }
        OnInventoryResourcesRemoved.Invoke(resources);
    }
    /// <summary>
    /// Reservations and blocks only change the Resource's reserved or blocked share; amounts,
    /// totals and existingResources stay as they are.
    /// </summary>
    private void OnResourcesReservedEvent(List<ResourceCostTuple> resources)
    {
        foreach (ResourceCostTuple res in resources)
        {
            proxyResources[res.first].Reserve(res.second);
        }
        OnInventoryResourcesReserved.Invoke(resources);
    }

    /// <summary>
    /// Inverse of the reserve handler; it takes a dictionary because the sources' freed events
    /// carry one.
    /// </summary>
    private void OnResourcesFreedEvent(Dictionary<ResourceName, int> resources)
    {
        foreach (KeyValuePair<ResourceName, int> res in resources)
        {
            proxyResources[res.Key].Free(res.Value);
        }
        OnInventoryResourcesFreed.Invoke(resources);
    }
    private void OnResourcesBlockedEvent(List<ResourceCostTuple> resources)
    {
        foreach (ResourceCostTuple res in resources)
        {
            proxyResources[res.first].Block(res.second);
        }
        OnInventoryResourcesBlocked.Invoke(resources);
    }
    private void OnResourcesUnblockedEvent(Dictionary<ResourceName, int> resources)
    {
        foreach (KeyValuePair<ResourceName, int> res in resources)
        {
            proxyResources[res.Key].FreeBlock(res.Value);
        }
        OnInventoryResourcesUnblocked.Invoke(resources);
    }

    private void OnEquipmentAddedEvent(List<Equipment> addedEquipment)
    {
        foreach (Equipment eq in addedEquipment)
        {
            // Dictionary.Add throws if the id is already held, for example when the same equipment
            // arrives from two sources.
            equipmentContent.Add(eq.id, eq);
            totalWeight += eq.GetWeight();
        }
        OnEquipmentAdded.Invoke(addedEquipment);
    }

    /// <summary>
    /// Removing an id that is not held leaves the dictionary unchanged but still subtracts that
    /// equipment's weight.
    /// </summary>
    private void OnEquipmentRemovedEvent(List<Equipment> addedEquipment)
    {
        foreach (Equipment eq in addedEquipment)
        {
            equipmentContent.Remove(eq.id);
            totalWeight -= eq.GetWeight();
        }
        OnEquipmentRemoved.Invoke(addedEquipment);
    }

    /// <summary>
    /// Capacity arrives as a signed delta: AddInventory passes a source's capacity, RemoveInventory
    /// its negation, and live events pass whatever the source reports.
    /// </summary>
    private void OnCapacityChangedEvent(int change)
    {
        maxCapacity += change;
        OnCapacityChanged.Invoke(change);
    }

    /// <summary>
    /// Asks each source instead of the mirror, because the answer depends on the reserver argument,
    /// which only the sources receive.
    /// </summary>
    public int GetFreeResourceAmount(ResourceName name, IResourceReserver reserver)
    {
        int sum = 0;
        foreach (IInventoryView view in inventoryViews)
        {
            sum += view.GetFreeResourceAmount(name, reserver);
        }
        return sum;
    }

    /// <summary>
    /// Only resources with a positive merged amount are checked, each summed across sources for the
    /// given reserver, and kinds with no free units are left out. Example: sources reporting 2 and
    /// 0 free units give one tuple of 2.
    /// </summary>
    public List<ResourceCostTuple> GetFreeResourcesAsList(IResourceReserver reserver)
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            int freeAmount = 0;
            foreach(IInventoryView view in inventoryViews)
            {
                freeAmount += view.GetFreeResourceAmount(resource.Key, reserver);
            }
            if (freeAmount > 0)
            {
                list.Add(new ResourceCostTuple(resource.Key, freeAmount));
            }
        }
        return list;
    }

    /// <summary>
    /// Builds one IngredientsCollection per named CookingIngredient plus three combined flag keys.
    /// It then puts each ingredient resource into every key that shares a bit with its type,
    /// whatever the resource's amount, zero included. Example: a resource typed Meat lands in the
    /// Meat entry and in Meat|Grain.
    /// </summary>
    public Dictionary<CookingIngredient, IngredientsCollection> GetIngredientResources()
    {
        Dictionary<CookingIngredient, IngredientsCollection> ingredients = new Dictionary<CookingIngredient, IngredientsCollection>();
        foreach (CookingIngredient cookingIngredient in Enum.GetValues(typeof(CookingIngredient)))
        {
            ingredients.Add(cookingIngredient, new IngredientsCollection());
        }
        ingredients.Add(CookingIngredient.Meat | CookingIngredient.Grain, new IngredientsCollection());
        ingredients.Add(CookingIngredient.MadeProduct | CookingIngredient.AnimalProduct, new IngredientsCollection());
        ingredients.Add(CookingIngredient.Vegetable | CookingIngredient.Fruit, new IngredientsCollection());

        foreach (KeyValuePair<ResourceName, Resource> resource in proxyResources)
        {
            if (resource.Value.IsIngredient())
            {
                CookingIngredient resIngredient = resource.Value.GetIngredientType();
                foreach (KeyValuePair<CookingIngredient, IngredientsCollection> ingredient in ingredients)
                {
                    // Bitwise test, so a key matches when it shares any flag with the resource's
                    // ingredient type, not only when the two are equal.
                    if ((ingredient.Key & resIngredient) != 0)
                    {
                        ingredient.Value.AddResource(resource.Value);
                    }
                }
            }
        }

        return ingredients;
    }

    /// <summary>
    /// Returns the live mirror dictionary with an entry for every ResourceName, so changes made by
    /// callers alter the proxy's state.
    /// </summary>
    public Dictionary<ResourceName, Resource> GetAllowedResourceContent()
    {
        return proxyResources;
    }
    /// <summary>
    /// Unlike the existing-content getters, this copies amounts for every ResourceName, including
    /// those at zero.
    /// </summary>
    public Dictionary<ResourceName, int> GetAllowedResourceContentAmounts()
    {
        Dictionary<ResourceName, int> resourceCostTuples = new Dictionary<ResourceName, int>(proxyResources.Count);
        foreach (KeyValuePair<ResourceName, Resource> resource in proxyResources)
        {
            resourceCostTuples.Add(resource.Key, resource.Value.GetAmount());
        }
        return resourceCostTuples;
    }


    public Dictionary<ResourceName, int> GetExistingResourceContentAmounts()
    {
        Dictionary<ResourceName, int> resourceCostTuples = new Dictionary<ResourceName, int>(existingResources.Count);
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            resourceCostTuples.Add(resource.Key, resource.Value.GetAmount());
        }
        return resourceCostTuples;
    }

    public List<ResourceCostTuple> GetAllowedResourceContentAsList()
    {
        List<ResourceCostTuple> resourceCostTuples = new List<ResourceCostTuple>(proxyResources.Count);
        foreach (KeyValuePair<ResourceName, Resource> resource in proxyResources)
        {
            resourceCostTuples.Add(new ResourceCostTuple(resource.Key, resource.Value.GetAmount()));
        }
        return resourceCostTuples;
    }

    public Dictionary<ResourceName, Resource> GetExistingResourceContent()
    {
        return existingResources;
    }

    /// <summary>
    /// AddInventory and RemoveInventory call this on each source, so a nested proxy hands its
    /// parent only its non-zero amounts.
    /// </summary>
    public List<ResourceCostTuple> GetExistingResourceContentAsList()
    {
        List<ResourceCostTuple> resourceCostTuples = new List<ResourceCostTuple>(existingResources.Count);
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            resourceCostTuples.Add(new ResourceCostTuple(resource.Key, resource.Value.GetAmount()));
        }
        return resourceCostTuples;
    }

    /// <summary>
    /// Lists only resources with a positive merged amount and a reservation. AddInventory replays
    /// this list form from a source, and RemoveInventory uses the dictionary form below.
    /// </summary>
    public List<ResourceCostTuple> GetAllReservedResources()
    {
        List<ResourceCostTuple> resourceCostTuples = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            if (resource.Value.GetReservedAmount() > 0)
            {
                resourceCostTuples.Add(new ResourceCostTuple(resource.Key, resource.Value.GetReservedAmount()));
            }
        }
        return resourceCostTuples;
    }
    public Dictionary<ResourceName, int> GetAllReservedResourcesAsDict()
    {
        Dictionary<ResourceName, int> resourceCostTuples = new Dictionary<ResourceName, int>();
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            if (resource.Value.GetReservedAmount() > 0)
            {
                resourceCostTuples.Add(resource.Key, resource.Value.GetReservedAmount());
            }
        }
        return resourceCostTuples;
    }
    /// <summary>
    /// Same filter as the reservation getters, applied to blocked amounts. The list form is
    /// replayed by AddInventory and the dictionary form by RemoveInventory.
    /// </summary>
    public List<ResourceCostTuple> GetAllBlockedResources()
    {
        List<ResourceCostTuple> resourceCostTuples = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            if (resource.Value.GetBlockedAmount() > 0)
            {
                resourceCostTuples.Add(new ResourceCostTuple(resource.Key, resource.Value.GetBlockedAmount()));
            }
        }
        return resourceCostTuples;
    }
    public Dictionary<ResourceName, int> GetAllBlockedResourcesAsDict()
    {
        Dictionary<ResourceName, int> resourceCostTuples = new Dictionary<ResourceName, int>();
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            if (resource.Value.GetBlockedAmount() > 0)
            {
                resourceCostTuples.Add(resource.Key, resource.Value.GetBlockedAmount());
            }
        }
        return resourceCostTuples;
    }

    public Dictionary<ResourceType, List<Resource>> GetResourcesByType()
    {
        return proxyResourcesByType;
    }

    /// <summary>
    /// Returns a copy, so callers may iterate it while equipment is added or removed.
    /// </summary>
    public List<Equipment> GetEquipmentContentAsList()
    {
        return new List<Equipment>(equipmentContent.Values.ToArray());
    }

    public Dictionary<int, Equipment> GetEquipmentContent()
    {
        return equipmentContent;
    }

    public bool HasEquipment(int equipmentID)
    {
        return equipmentContent.ContainsKey(equipmentID);
    }

    /// <summary>
    /// Recomputed from the held equipment on each call rather than taken from totalWeight, which
    /// also includes resources.
    /// </summary>
    public int GetEquipmentWeight()
    {
        int weight = 0;
        foreach(KeyValuePair<int, Equipment> equipmentPair in equipmentContent)
        {
            weight += equipmentPair.Value.GetWeight();
        }
        return weight;
    }

    /// <summary>
    /// Not clamped below zero: with maxCapacity 100 and totalWeight 120 this returns -20. The upper
    /// clamp keeps the long difference within MAX_INVENTORY_CAPACITY before the cast to int.
    /// </summary>
    public int GetFreeCapacity()
    {
        return (int)Math.Min(maxCapacity - totalWeight, InventoryDefinition.MAX_INVENTORY_CAPACITY);
    }

    /// <summary>
    /// The float cast avoids integer division; with zero capacity the float division gives infinity
    /// or NaN instead of throwing.
    /// </summary>
    public float GetContentToCapacityRatio()
    {
        return (float)GetTotalWeight() / GetCapacity();
    }

    public int GetTotalWeight()
    {
        return totalWeight;
    }

    /// <summary>
    /// Reads the running totals, so it is true only when the merged resource amount is zero and no
    /// equipment is held.
    /// </summary>
    public bool IsEmpty()
    {
        return GetTotalResourceAmount() == 0 && equipmentContent.Count == 0;
    }

    public int GetTotalResourceAmount()
    {
        return totalAmount;
    }

    public int GetCapacity()
    {
        return (int)Math.Min(maxCapacity, InventoryDefinition.MAX_INVENTORY_CAPACITY);
    }

    public int GetResourceAmount(ResourceName resource)
    {
        return proxyResources[resource].GetAmount();
    }
    /// <summary>
    /// These single-name getters read the mirror and take no reserver, unlike the overload above
    /// that asks each source.
    /// </summary>
    public int GetFreeResourceAmount(ResourceName name)
    {
        return proxyResources[name].GetFreeAmount();
    }
    public int GetBlockedResourceAmount(ResourceName name)
    {
        return proxyResources[name].GetBlockedAmount();
    }
    public int GetUnblockedResourceAmount(ResourceName name)
    {
        return proxyResources[name].GetUnblockedAmount();
    }
    public bool HasFreeResourceAmount(ResourceName name, int requiredAmount = 1)
    {
        return proxyResources[name].GetFreeAmount() >= requiredAmount;
    }

    /// <summary>
    /// Null or empty input counts as affordable. Each tuple is checked on its own, so two tuples of
    /// 3 for the same resource pass when only 4 are free.
    /// </summary>
    public bool HasFreeAmountOfResources(List<ResourceCostTuple> resourcesToSpend)
    {
        if (resourcesToSpend == null || resourcesToSpend.Count == 0)
            return true;
        foreach (ResourceCostTuple tuple in resourcesToSpend)
        {
            if (!HasFreeResourceAmount(tuple.first, tuple.second))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Subtracts the weight of blocked units from the clamped capacity, using each Resource's own
    /// per-unit weight and only resources with a positive amount. Example: capacity 50 with 4
    /// blocked units weighing 3 each gives 38.
    /// </summary>
    public int GetUnblockedCapacity()
    {
        int blockedWeight = 0;
        foreach (KeyValuePair<ResourceName, Resource> resource in existingResources)
        {
            blockedWeight += resource.Value.GetWeightPerUnit() * resource.Value.GetBlockedAmount();
        }
        return GetCapacity() - blockedWeight;
    }

    /// <summary>
    /// Always every ResourceName, since proxyResources is filled from the enum at construction.
    /// </summary>
    public List<ResourceName> GetAllowedResources()
    {
        return proxyResources.Keys.ToList();
    }

    /// <summary>
    /// These getters hand out the proxy's own events; a parent InventoryProxy subscribes to them in
    /// AddInventory, which is how changes climb a nested collection tree.
    /// </summary>
    public UnityEvent GetOnInventoryChangeEvent()
    {
        return OnInventoryChange;
    }

    public OnResourceChangeEvent GetOnResourcesAddedEvent()
    {
        return OnInventoryResourcesAdded;
    }
    public OnResourceChangeDictEvent GetOnResourcesSpentEvent()
    {
        return OnInventoryResourcesSpent;
    }
    public OnResourceChangeEvent GetOnResourcesRemovedEvent()
    {
        return OnInventoryResourcesRemoved;
    }
    public OnResourceChangeEvent GetOnResourcesReservedEvent()
    {
        return OnInventoryResourcesReserved;
    }
    public OnResourceChangeDictEvent GetOnResourcesFreedEvent()
    {
        return OnInventoryResourcesFreed;
    }

    public OnResourceChangeEvent GetOnResourcesBlockedEvent()
    {
        return OnInventoryResourcesBlocked;
    }
    public OnResourceChangeDictEvent GetOnResourcesUnblockedEvent()
    {
        return OnInventoryResourcesUnblocked;
    }
    public OnEquipmentChangedEvent GetOnEquipmentAddedEvent()
    {
        return OnEquipmentAdded;
    }

    public OnEquipmentChangedEvent GetOnEquipmentRemovedEvent()
    {
        return OnEquipmentRemoved;
    }

    public OnValueChangedEvent GetOnCapacityChangedEvent()
    {
        return OnCapacityChanged;
    }
}
