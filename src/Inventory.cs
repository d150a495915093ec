/*
 * Tracks a container's resources and equipment against a weight capacity taken from an
 * InventoryDefinition, and lets other code add, reserve, block, spend, free and drop them.
 * Resources live in allowedResourceContent, which is shared by reference with the constructor's
 * caller. existingResourceContent is the subset holding units, and resourcesByType groups the same
 * Resource objects by type. totalWeight and totalResourceAmount are running tallies that each add,
 * spend and equipment change adjusts rather than recomputes. Reservations are ResourceTickets from
 * EconomyManager, kept in reservedResourceTickets until FreeResources or SpendResources retires
 * them. Loading must run LoadSaveData, then BindSaveData, then AfterLoadingFinished, and most
 * changes fire UnityEvents that listeners reach through the getters at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Inventory : IInventoryView, ISerializable
{
    /// <summary>
    /// Built once in the constructor from every allowed resource, whatever its amount. Nothing
    /// later updates it, but its lists hold the same Resource objects, so amounts read through it
    /// stay current.
    /// </summary>
    private Dictionary<ResourceType, List<Resource>> resourcesByType;
    /// <summary>
    /// Every resource name this inventory may hold. A name missing here makes the add and reserve
    /// calls fail and the amount queries return 0.
    /// </summary>
    private Dictionary<ResourceName, Resource> allowedResourceContent;
    /// <summary>
    /// Resources that held units when they were added, keyed by name. Entries join when an add or a
    /// load gives a name a positive amount, and SpendResources removes them when the amount reaches
    /// 0. Many queries below iterate only this subset.
    /// </summary>
    private Dictionary<ResourceName, Resource> existingResourceContent;
    /// <summary>
    /// Keyed by equipment id. Dictionary.Add throws on a duplicate id, so the same item cannot be
    /// added twice.
    /// </summary>
    private Dictionary<int, Equipment> equipmentContent;
    /// <summary>
    /// Open tickets issued against this inventory. FreeResources, SpendResources, CombineTickets
    /// and DivideTicket remove entries here and in the ticket DB together.
    /// </summary>
    public List<ResourceTicket> reservedResourceTickets;
    /// <summary>
    /// Weight per unit times amount for each resource, plus each equipment item's weight. Every add
    /// is checked against inventoryDefinition.maxCapacity using this value.
    /// </summary>
    private int totalWeight;
    /// <summary>
    /// Count of resource units, with equipment left out. IsEmpty reads it, and loading restores it
    /// from the save rather than summing amounts.
    /// </summary>
    private int totalResourceAmount;
    /// <summary>
    /// Fires with no payload after resources or equipment are added, resources are spent, or
    /// equipment is removed. Reserving and blocking do not fire it.
    /// </summary>
    public UnityEvent OnInventoryContentChange;
    private OnResourceChangeEvent OnInventoryResourcesAdded;
    public OnResourceChangeDictEvent OnInventoryResourcesSpent;
    public OnResourceChangeEvent OnInventoryResourcesRemoved;
    private OnResourceChangeEvent OnInventoryResourcesReserved;
    private OnResourceChangeDictEvent OnInventoryResourcesFreed;
    private OnResourceChangeEvent OnInventoryResourcesBlocked;
    private OnResourceChangeDictEvent OnInventoryResourcesUnblocked;
    private OnEquipmentChangedEvent OnEquipmentAdded;
    private OnEquipmentChangedEvent OnEquipmentRemoved;
    private OnValueChangedEvent OnCapacityChange;
    /// <summary>
    /// Supplies maxCapacity and canHaveEquipment. LoadSaveData replaces it with the definition
    /// registered for the saved type.
    /// </summary>
    private InventoryDefinition inventoryDefinition;
    /// <summary>
    /// Set on every ticket this inventory creates. CombineTickets and DivideTicket compare it to
    /// reject tickets from other inventories.
    /// </summary>
    private IInventoryOwner inventoryOwner;

    public Inventory(
        InventoryDefinition inventoryDefinition,
        Dictionary<ResourceName, Resource> resourceContent,
        IInventoryOwner inventoryOwner)
    {
        this.inventoryOwner = inventoryOwner;
        this.inventoryDefinition = inventoryDefinition;
        this.totalWeight = 0;
        this.totalResourceAmount = 0;
        this.OnInventoryContentChange = new UnityEvent();
        this.OnInventoryResourcesAdded = new OnResourceChangeEvent();
        this.OnInventoryResourcesSpent = new OnResourceChangeDictEvent();
        this.OnInventoryResourcesRemoved = new OnResourceChangeEvent();
        this.OnInventoryResourcesReserved = new OnResourceChangeEvent();
        this.OnInventoryResourcesFreed = new OnResourceChangeDictEvent();
        this.OnInventoryResourcesBlocked = new OnResourceChangeEvent();
        this.OnInventoryResourcesUnblocked = new OnResourceChangeDictEvent();
        this.OnEquipmentAdded = new OnEquipmentChangedEvent();
        this.OnEquipmentRemoved = new OnEquipmentChangedEvent();
        this.OnCapacityChange = new OnValueChangedEvent();

        this.equipmentContent = new Dictionary<int, Equipment>();
        this.resourcesByType = new Dictionary<ResourceType, List<Resource>>();
        this.reservedResourceTickets = new List<ResourceTicket>();
        this.allowedResourceContent = resourceContent; //This is a reference on purpose!!
        this.existingResourceContent = new Dictionary<ResourceName, Resource>();

        // Every entry goes into resourcesByType, but only positive amounts go into
        // existingResourceContent. totalWeight and totalResourceAmount stay at the 0 set above, so
        // initial amounts are not counted in them; a resource given with amount 5 is listed as
        // existing while totalWeight is still 0.
        foreach (var res in resourceContent)
        {
            ResourceType type = res.Value.GetResourceType();

            if (!this.resourcesByType.ContainsKey(type))
            {
                this.resourcesByType.Add(type, new List<Resource>());
            }
            this.resourcesByType[type].Add(res.Value);
            if (res.Value.GetAmount() > 0)
            {
                this.existingResourceContent.Add(res.Key, res.Value);
            }
        }
    }

    /// <summary>
    /// Writes the inventory type as an int, the save data of every equipment item and of every
    /// allowed resource (zero amounts included), only the numeric ids of open tickets, and
    /// totalResourceAmount. totalWeight is not written; LoadSaveData rebuilds it from resource and
    /// equipment weights.
    /// </summary>
    public ISerializableItem Serialize()
    {
        InventorySaveData data = new InventorySaveData();
        data.type = (int)this.inventoryDefinition.inventoryType;

        foreach (KeyValuePair<int, Equipment> equip in equipmentContent)
        {
            data.equipmentContent.Add((EquipmentSaveData)equip.Value.Serialize());
        }
        foreach (KeyValuePair<ResourceName, Resource> res in allowedResourceContent)
        {
            data.resourceContent.Add((ResourceSaveData)res.Value.Serialize());
        }
        foreach (ResourceTicket ticket in reservedResourceTickets)
        {
            data.resourceTicketIDs.Add(ticket.GetNumID());
        }
        data.totalResourceAmount = totalResourceAmount;

        return data;
    }
    /// <summary>
    /// First load pass. The cast throws InvalidCastException for any other save type. Saved
    /// resource names that this inventory does not allow are skipped without notice.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        InventorySaveData data = (InventorySaveData)saveData;
        InventoryType type = (InventoryType)data.type;
        this.inventoryDefinition = EconomyManager.instance.GetInventoryDefinition(type);

        foreach (ResourceSaveData res in data.resourceContent)
        {
            if (this.allowedResourceContent.ContainsKey((ResourceName)res.resourceName))
            {
                // A single MoveNext runs the resource's loader synchronously up to its first
                // yield, so only work before any yield takes effect.
                this.allowedResourceContent[(ResourceName)res.resourceName].LoadSaveData(res).MoveNext();
                // Adds to the current totalWeight rather than resetting it, so loading into a
                // fresh inventory starts from the constructor's 0.
                this.totalWeight += allowedResourceContent[(ResourceName)res.resourceName].GetTotalWeight();
            }
        }
        foreach (EquipmentSaveData equip in data.equipmentContent)
        {
            // Saved equipment is restored only when the loaded definition allows equipment.
            if (this.inventoryDefinition.canHaveEquipment)
            {
                Equipment loadedEquipment = EconomyManager.instance.RestoreEquipment(equip);
                this.equipmentContent.Add(loadedEquipment.id, loadedEquipment);
                this.totalWeight += loadedEquipment.GetWeight();
            }
        }

        // Taken straight from the save rather than summed from the loaded amounts.
        this.totalResourceAmount = data.totalResourceAmount;
        // The enumerator yields nothing, so one MoveNext by the caller runs the whole load.
        yield break;
    }
    /// <summary>
    /// Second load pass, run after LoadSaveData because the equipment indexer below needs the items
    /// that pass added; a missing id throws KeyNotFoundException. Tickets are looked up by their
    /// saved ids, and existingResourceContent is filled here once amounts are bound.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        InventorySaveData data = (InventorySaveData)saveData;
        foreach (EquipmentSaveData equip in data.equipmentContent)
        {
            this.equipmentContent[equip.id].BindSaveData(equip).MoveNext();
        }

        // Fires once with every equipment item, or with an empty list when there is none.
        this.OnEquipmentAdded.Invoke(equipmentContent.Values.ToList());


        foreach (int ID in data.resourceTicketIDs)
        {
            ResourceTicket ticket = EconomyManager.instance.resourceTicketDB.GetItemByID(ID);
            // A ticket is kept only when both owner references resolved. Otherwise FreeResources
            // releases its reserved amounts and deletes it from the ticket DB.
            if (ticket.inventoryOwner != null && ticket.reserverOwner != null)
            {
                this.reservedResourceTickets.Add(ticket);
            }
            else
            {
                this.FreeResources(ticket);
                Logger.LogAllError("Ticket had null owner or reserver");
            }
        }

        // existingResourceContent is filled only after each resource is bound, because amounts are
        // known only then. It uses Dictionary.Add, so a name already present there would throw
        // ArgumentException.
        foreach (ResourceSaveData res in data.resourceContent)
        {
            if (this.allowedResourceContent.ContainsKey((ResourceName)res.resourceName))
            {
                this.allowedResourceContent[(ResourceName)res.resourceName].BindSaveData(res).MoveNext();

                if (allowedResourceContent[(ResourceName)res.resourceName].GetAmount() > 0)
                {
                    this.existingResourceContent.Add((ResourceName)res.resourceName, allowedResourceContent[(ResourceName)res.resourceName]);
                }
            }
        }

        // Reports the full loaded state as though it had just been added, reserved and blocked, so
        // listeners can build their view from these three events.
        this.OnInventoryResourcesAdded.Invoke(this.GetExistingResourceContentAsList());
        this.OnInventoryResourcesReserved.Invoke(this.GetAllReservedResources());
        this.OnInventoryResourcesBlocked.Invoke(this.GetAllBlockedResources());

        yield break;
    }

    /// <summary>
    /// Third load pass: steps every equipment item and every allowed resource, zero amounts
    /// included, once.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        foreach(var equip in equipmentContent)
        {
            equip.Value.AfterLoadingFinished().MoveNext();
        }

        foreach (var res in this.allowedResourceContent)
        {
            res.Value.AfterLoadingFinished().MoveNext();
        }

        yield break;
    }

    public UnityEvent GetOnInventoryChangeEvent()
    {
        return this.OnInventoryContentChange;
    }

    public InventoryType GetInventoryType()
    {
        return this.inventoryDefinition.inventoryType;
    }

    /// <summary>
    /// Returns the live shared dictionary. Changing amounts through it bypasses totalWeight,
    /// totalResourceAmount and existingResourceContent.
    /// </summary>
    public Dictionary<ResourceName, Resource> GetAllowedResourceContent()
    {
        return this.allowedResourceContent;
    }

    /// <summary>
    /// Skips zero amounts, so the list holds only names that currently have units, not every
    /// allowed name.
    /// </summary>
    public List<ResourceCostTuple> GetAllowedResourceContentAsList()
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        foreach (var pair in this.allowedResourceContent)
        {
            if (pair.Value.GetAmount() > 0)
                list.Add(new ResourceCostTuple(pair.Key, pair.Value.GetAmount()));
        }
        return list;
    }

    /// <summary>
    /// Reads each resource's own reserved amount, not the tickets, and lists only names in
    /// existingResourceContent with a positive reservation.
    /// </summary>
    public List<ResourceCostTuple> GetAllReservedResources()
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        foreach (var pair in this.existingResourceContent)
        {
            if (pair.Value.GetReservedAmount() > 0)
                list.Add(new ResourceCostTuple(pair.Key, pair.Value.GetReservedAmount()));
        }
        return list;
    }
    /// <summary>
    /// Same selection as GetAllReservedResources, keyed by name.
    /// </summary>
    public Dictionary<ResourceName, int> GetAllReservedResourcesAsDict()
    {
        Dictionary<ResourceName, int> dict = new Dictionary<ResourceName, int>();
        foreach (var pair in this.existingResourceContent)
        {
            if (pair.Value.GetReservedAmount() > 0)
                dict.Add(pair.Key, pair.Value.GetReservedAmount());
        }
        return dict;
    }

    /// <summary>
    /// Reads each resource's own blocked amount, not the tickets, and lists only names in
    /// existingResourceContent with a positive blocked amount.
    /// </summary>
    public List<ResourceCostTuple> GetAllBlockedResources()
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        foreach (var pair in this.existingResourceContent)
        {
            if (pair.Value.GetBlockedAmount() > 0)
                list.Add(new ResourceCostTuple(pair.Key, pair.Value.GetBlockedAmount()));
        }
        return list;
    }
    public Dictionary<ResourceName, int> GetAllBlockedResourcesAsDict()
    {
        Dictionary<ResourceName, int> dict = new Dictionary<ResourceName, int>();
        foreach (var pair in this.existingResourceContent)
        {
            if (pair.Value.GetBlockedAmount() > 0)
                dict.Add(pair.Key, pair.Value.GetBlockedAmount());
        }
        return dict;
    }

    /// <summary>
    /// Unlike the list form, this includes every allowed name, zero amounts too.
    /// </summary>
    public Dictionary<ResourceName, int> GetAllowedResourceContentAmounts()
    {
        Dictionary<ResourceName, int> dict = new Dictionary<ResourceName, int>();
        foreach (var pair in this.allowedResourceContent)
        {
            dict.Add(pair.Key, pair.Value.GetAmount());
        }

        return dict;
    }

    public Dictionary<ResourceName, int> GetExistingResourceContentAmounts()
    {
        Dictionary<ResourceName, int> dict = new Dictionary<ResourceName, int>();
        foreach (var pair in this.existingResourceContent)
        {
            dict.Add(pair.Key, pair.Value.GetAmount());
        }

        return dict;
    }

    /// <summary>
    /// Live dictionary; callers see later adds and removals.
    /// </summary>
    public Dictionary<ResourceName, Resource> GetExistingResourceContent()
    {
        return this.existingResourceContent;
    }

    public List<ResourceCostTuple> GetExistingResourceContentAsList()
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        foreach (var pair in this.existingResourceContent)
        {
            if (pair.Value.GetAmount() > 0)
                list.Add(new ResourceCostTuple(pair.Key, pair.Value.GetAmount()));
        }
        return list;
    }
    /// <summary>
    /// Lists only the names in existingResourceContent whose free amount is positive.
    /// </summary>
    public List<ResourceCostTuple> GetFreeExistingResourceContentAsList()
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        foreach (var pair in this.existingResourceContent)
        {
            if (pair.Value.GetFreeAmount() > 0)
                list.Add(new ResourceCostTuple(pair.Key, pair.Value.GetFreeAmount()));
        }
        return list;
    }


    /// <summary>
    /// Makes one bucket for each defined CookingIngredient value plus three combined-flag buckets.
    /// Each ingredient resource then goes into every bucket whose key shares a bit with its type.
    /// For example, a resource of type Meat lands in both the Meat bucket and the Meat|Grain
    /// bucket. Allowed resources with zero amount are included too.
    /// </summary>
    public Dictionary<CookingIngredient, IngredientsCollection> GetIngredientResources()
    {

        Dictionary<CookingIngredient, IngredientsCollection> dict;
        CookingIngredient[] cookingIngredients = (CookingIngredient[])Enum.GetValues(typeof(CookingIngredient));

        dict = new Dictionary<CookingIngredient, IngredientsCollection>();

        foreach (CookingIngredient ing in cookingIngredients)
        {
            dict.Add(ing, new IngredientsCollection());
        }
        dict.Add(CookingIngredient.Meat | CookingIngredient.Grain, new IngredientsCollection());
        dict.Add(CookingIngredient.MadeProduct | CookingIngredient.AnimalProduct, new IngredientsCollection());
        dict.Add(CookingIngredient.Vegetable | CookingIngredient.Fruit, new IngredientsCollection());

        foreach (KeyValuePair<ResourceName, Resource> pair in this.allowedResourceContent)
        {
            if (pair.Value.IsIngredient())
            {
                CookingIngredient ingType = pair.Value.GetIngredientType();
                foreach (var ingCollection in dict)
                {
                    if ((ingCollection.Key & ingType) != 0)
                    {
                        ingCollection.Value.AddResource(pair.Value);
                    }
                }
            }
        }

        return dict;
    }
    /// <summary>
    /// A new list, so callers may change it without touching the inventory.
    /// </summary>
    public List<Equipment> GetEquipmentContentAsList()
    {
        return new List<Equipment>(equipmentContent.Values.ToArray());
    }
    public Dictionary<int, Equipment> GetEquipmentContent()
    {
        return this.equipmentContent;
    }
    public Dictionary<ResourceType, List<Resource>> GetResourcesByType()
    {
        return this.resourcesByType;
    }

    public bool HasEquipment(int equipmentID)
    {
        return this.equipmentContent.ContainsKey(equipmentID);
    }
    /// <summary>
    /// Returns false for names this inventory does not allow. A requiredAmount of 0 passes for any
    /// allowed name.
    /// </summary>
    public bool HasFreeResourceAmount(ResourceName name, int requiredAmount = 1)
    {
        if (!this.allowedResourceContent.ContainsKey(name) || this.allowedResourceContent[name].GetFreeAmount() < requiredAmount)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// A null or empty list passes. Each entry is checked alone, so duplicate names are not summed:
    /// two entries of 3 for one name pass when only 3 are free.
    /// </summary>
    public bool HasFreeAmountOfResources(List<ResourceCostTuple> resourcesToSpend)
    {
        if (resourcesToSpend == null || resourcesToSpend.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < resourcesToSpend.Count; i++)
        {
            if (!this.HasFreeResourceAmount(resourcesToSpend[i].first, resourcesToSpend[i].second))
                return false;
        }
        return true;
    }

    public int GetFreeResourceAmount(ResourceName name)
    {
        if (this.allowedResourceContent.ContainsKey(name))
            return this.allowedResourceContent[name].GetFreeAmount();

        return 0;
    }
    /// <summary>
    /// Adds the amounts of this name held in tickets whose reserver matches under
    /// ResourceTicketUtils.IsOfSame, so a reserver counts its own reservation as available. For
    /// example, 4 free plus a matching ticket holding 3 gives 7.
    /// </summary>
    public int GetFreeResourceAmount(ResourceName name, IResourceReserver reserver)
    {
        if (this.allowedResourceContent.ContainsKey(name))
        {
            int extendedFreeRes = 0;
            foreach (ResourceTicket ticket in this.reservedResourceTickets)
            {
                int resCount;
                if (ResourceTicketUtils.IsOfSame(ticket.reserverOwner, reserver) &&
                    ticket.reservedResources.TryGetValue(name, out resCount))
                {
                    extendedFreeRes += resCount;
                }
            }

            return this.allowedResourceContent[name].GetFreeAmount() + extendedFreeRes;
        }
        return 0;
    }

    /// <summary>
    /// Clamped at 0 because totalWeight can exceed maxCapacity, for example after a load. With a
    /// max of 100 and a weight of 120 this returns 0.
    /// </summary>
    public int GetFreeCapacity()
    {
        return Mathf.Max(0, this.inventoryDefinition.maxCapacity - this.totalWeight);
    }
    public int GetResourceAmount(ResourceName resource)
    {
        if (!this.allowedResourceContent.ContainsKey(resource))
            return 0;

        return this.allowedResourceContent[resource].GetAmount();
    }
    /// <summary>
    /// Float division, so an overfull inventory gives a value above 1. A maxCapacity of 0 gives
    /// Infinity, or NaN when the weight is also 0.
    /// </summary>
    public float GetContentToCapacityRatio()
    {
        return this.totalWeight / (float)this.inventoryDefinition.maxCapacity;
    }
    /// <summary>
    /// Subtracts only the weight of blocked units from maxCapacity and ignores the rest of the
    /// content. For example, a max of 100 with 10 blocked units of weight 3 gives 70; the result
    /// can go negative.
    /// </summary>
    public int GetUnblockedCapacity()
    {
        int blockedCapacity = 0;

        foreach (var pair in this.existingResourceContent)
        {
            blockedCapacity += pair.Value.GetWeightPerUnit() * pair.Value.GetBlockedAmount();
        }

        return this.inventoryDefinition.maxCapacity - blockedCapacity;
    }

    /// <summary>
    /// Reserved and blocked units still count as content here.
    /// </summary>
    public bool IsEmpty()
    {
        return this.totalResourceAmount == 0 && this.equipmentContent.Count == 0;
    }
    public int GetTotalResourceAmount()
    {
        return this.totalResourceAmount;
    }
    public int GetTotalWeight()
    {
        return this.totalWeight;
    }
    /// <summary>
    /// Summed fresh on each call, unlike the totalWeight tally.
    /// </summary>
    public int GetEquipmentWeight()
    {
        int weight = 0;
        foreach (KeyValuePair<int, Equipment> pair in this.equipmentContent)
        {
            weight += pair.Value.GetWeight();
        }
        return weight;
    }
    /// <summary>
    /// An overfull inventory reports its weight as its capacity: a max of 100 with a weight of 120
    /// gives 120.
    /// </summary>
    public int GetCapacity()
    {
        return Mathf.Max(this.inventoryDefinition.maxCapacity, this.totalWeight);
    }
    public bool CanHaveEquipment()
    {
        return this.inventoryDefinition.canHaveEquipment;
    }

    /// <summary>
    /// Spawns one floating world item per entry, stacked upward from worldPosition: the first at
    /// y+1 and each next 0.75 higher. Money is split by Utils.GetMoneyDistribution into gold,
    /// silver and copper, each with its own icon, and zero parts are skipped. For example, Money
    /// split into gold and copper followed by Wood places them at y+1, y+1.75 and y+2.5.
    /// </summary>
    public void AnimateResourceChange(List<ResourceCostTuple> resourceList, Vector3 worldPosition, bool added)
    {
        float higherBy = 1f;
        float addAmount = 0.75f;
        Vector3 spawnPosition;

        for (int i = 0; i < resourceList.Count; i++)
        {
            if (resourceList[i].first == ResourceName.Money)
            {
                MoneyDistribution distribution = Utils.GetMoneyDistribution(resourceList[i].second);

                if (distribution.gold > 0)
                {
                    spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                    UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(ResourceName.GoldCoins), distribution.gold, spawnPosition, added);
                    higherBy += addAmount;
                }
                if (distribution.silver > 0)
                {
                    spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                    UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(ResourceName.SilverCoins), distribution.silver, spawnPosition, added);
                    higherBy += addAmount;

                }
                if (distribution.copper > 0)
                {
                    spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                    UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(ResourceName.CopperCoins), distribution.copper, spawnPosition, added);
                    higherBy += addAmount;
                }
            }
            else
            {
                spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(resourceList[i].first), resourceList[i].second, spawnPosition, added);
                higherBy += addAmount;
            }
        }
    }
    /// <summary>
    /// Dictionary overload with tighter 0.55 spacing. Items stack in the dictionary's enumeration
    /// order.
    /// </summary>
    public void AnimateResourceChange(Dictionary<ResourceName, int> resources, Vector3 worldPosition, bool added)
    {

        float higherBy = 1f;
        float addAmount = 0.55f;
        Vector3 spawnPosition;

        foreach (var pair in resources)
        {
            if (pair.Key == ResourceName.Money)
            {
                MoneyDistribution distribution = Utils.GetMoneyDistribution(pair.Value);

                if (distribution.gold > 0)
                {
                    spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                    UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(ResourceName.GoldCoins), distribution.gold, spawnPosition, added);
                    higherBy += addAmount;
                }
                if (distribution.silver > 0)
                {
                    spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                    UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(ResourceName.SilverCoins), distribution.silver, spawnPosition, added);
                    higherBy += addAmount;

                }
                if (distribution.copper > 0)
                {
                    spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                    UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(ResourceName.CopperCoins), distribution.copper, spawnPosition, added);
                    higherBy += addAmount;
                }
            }
            else
            {
                spawnPosition = new Vector3(worldPosition.x, worldPosition.y + higherBy, worldPosition.z);
                UIManager.instance.InstantiateFadeoutItemWorld().SetItem(EconomyManager.instance.GetResourceIcon(pair.Key), pair.Value, spawnPosition, added);
                higherBy += addAmount;
            }
        }
    }

    /// <summary>
    /// All or nothing: the item is added only if equipment is allowed and its weight fits.
    /// Dictionary.Add throws if its id is already present. Only OnInventoryContentChange fires, not
    /// OnEquipmentAdded.
    /// </summary>
    public bool AddEquipment(Equipment item)
    {
        if (this.inventoryDefinition.canHaveEquipment && this.totalWeight + item.GetWeight() <= this.inventoryDefinition.maxCapacity)
        {
            this.equipmentContent.Add(item.id, item);
            this.totalWeight += item.GetWeight();
            this.OnInventoryContentChange.Invoke();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Greedy fill from the end of the list. The list passed in is changed in place and returned
    /// holding what did not fit. For example, with a max of 10, a weight of 4 and item weights [5,
    /// 3], the 3 fits and makes 7, the 5 no longer fits, and [5] comes back.
    /// </summary>
    public List<Equipment> AddEquipmentToMax(List<Equipment> items)
    {
        // Checks only an exact full match. An overfull inventory still enters the loop, but there
        // freeCapacity is negative, so no item fits.
        if (!this.inventoryDefinition.canHaveEquipment || this.totalWeight == this.inventoryDefinition.maxCapacity)
            return items;

        bool added = false;
        // Walking backward lets RemoveAt drop an item without shifting the indices still to be
        // visited.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            // Recomputed on each pass because every accepted item lowers it.
            int freeCapacity = inventoryDefinition.maxCapacity - totalWeight;
            if (items[i].GetWeight() <= freeCapacity)
            {
                this.equipmentContent.Add(items[i].id, items[i]);
                this.totalWeight += items[i].GetWeight();
                added = true;
                items.RemoveAt(i);
            }
        }

        if (added)
            this.OnInventoryContentChange.Invoke();

        return items;
    }

    /// <summary>
    /// Also refuses when the definition does not allow equipment, even if the id is present.
    /// </summary>
    public bool RemoveEquipment(int id)
    {
        if (this.inventoryDefinition.canHaveEquipment && equipmentContent.ContainsKey(id))
        {
            this.totalWeight -= equipmentContent[id].GetWeight();
            this.equipmentContent.Remove(id);
            this.OnInventoryContentChange.Invoke();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Two passes. The first rejects the whole list on any unknown name or on a total weight over
    /// capacity, leaving nothing changed. The second applies every entry. An empty list returns
    /// true without firing events.
    /// </summary>
    public bool AddResources(List<ResourceCostTuple> resourcesToAdd)
    {
        int addAmount = 0;
        bool added = false;
        for (int i = 0; i < resourcesToAdd.Count; i++)
        {
            if (!this.allowedResourceContent.ContainsKey(resourcesToAdd[i].first))
            {
                return false;
            }
            addAmount += this.allowedResourceContent[resourcesToAdd[i].first].GetWeightPerUnit() * resourcesToAdd[i].second;
        }

        if (addAmount + totalWeight > this.inventoryDefinition.maxCapacity)
        {
            return false;
        }
        for (int i = 0; i < resourcesToAdd.Count; i++)
        {
            added = true;
            this.allowedResourceContent[resourcesToAdd[i].first].Gain(resourcesToAdd[i].second);
            this.totalWeight += this.allowedResourceContent[resourcesToAdd[i].first].GetWeightPerUnit() * resourcesToAdd[i].second;
            this.totalResourceAmount += resourcesToAdd[i].second;
            // Zero-amount entries do not create an existing-content entry.
            if (resourcesToAdd[i].second > 0 && !existingResourceContent.ContainsKey(resourcesToAdd[i].first))
            {
                this.existingResourceContent.Add(resourcesToAdd[i].first, allowedResourceContent[resourcesToAdd[i].first]);
            }
        }
        if (added)
        {
            this.OnInventoryContentChange.Invoke();
            // Listeners receive the caller's list itself.
            this.OnInventoryResourcesAdded.Invoke(resourcesToAdd);
        }
        return true;
    }
    /// <summary>
    /// Walks the list backward and adds as much of each entry as the remaining capacity allows. The
    /// amount added is the smaller of the requested amount and free capacity divided by weight per
    /// unit. For example, with 10 free and weight 3 per unit, 5 requested gives 3 added and leaves
    /// 2. Entries are changed in place and removed once fully added, and unknown names stay
    /// untouched. The same list comes back holding the leftovers.
    /// </summary>
    public List<ResourceCostTuple> AddResourcesToMax(List<ResourceCostTuple> resourcesToAdd)
    {
        List<ResourceCostTuple> actuallyAdded = new List<ResourceCostTuple>();
        bool added = false;
        for (int i = resourcesToAdd.Count - 1; i >= 0; i--)
        {
            // Stops early only on an exact fill; a partly fitting entry leaves a little capacity
            // unused.
            if (this.totalWeight == this.inventoryDefinition.maxCapacity)
                break;

            if (this.allowedResourceContent.ContainsKey(resourcesToAdd[i].first))
            {
                int freeCapacity = this.inventoryDefinition.maxCapacity - this.totalWeight;
                int perItemWeight = this.allowedResourceContent[resourcesToAdd[i].first].GetWeightPerUnit();
                int maxAmount = 0;
                // Weightless resources skip the division and are added in full.
                if (perItemWeight != 0)
                {
                    maxAmount = freeCapacity / perItemWeight;
                }
                if (maxAmount > resourcesToAdd[i].second || perItemWeight == 0)
                {
                    maxAmount = resourcesToAdd[i].second;
                }
                if (maxAmount > 0)
                {
                    added = true;
                    this.allowedResourceContent[resourcesToAdd[i].first].Gain(maxAmount);
                    this.totalWeight += perItemWeight * maxAmount;
                    this.totalResourceAmount += maxAmount;
                    if (resourcesToAdd[i].second > 0 && !existingResourceContent.ContainsKey(resourcesToAdd[i].first))
                    {
                        this.existingResourceContent.Add(resourcesToAdd[i].first, allowedResourceContent[resourcesToAdd[i].first]);
                    }

                    // The caller's tuple now holds the part that did not fit.
                    resourcesToAdd[i].second -= maxAmount;
                    actuallyAdded.Add(new ResourceCostTuple(resourcesToAdd[i].first, maxAmount));
                    if (resourcesToAdd[i].second == 0)
                    {
                        resourcesToAdd.RemoveAt(i);
                    }
                }
            }
        }

        if (added)
        {
            this.OnInventoryContentChange.Invoke();
            this.OnInventoryResourcesAdded.Invoke(actuallyAdded);
        }
        return resourcesToAdd;
    }
    /// <summary>
    /// Returns false for unknown names. A zero amount returns true with no change and no events.
    /// </summary>
    public bool AddResource(ResourceName name, int amount)
    {
        if (!this.allowedResourceContent.ContainsKey(name))
        {
            return false;
        }
        if (amount == 0)
        {
            return true;
        }

        if (this.totalWeight + this.allowedResourceContent[name].GetWeightPerUnit() * amount > this.inventoryDefinition.maxCapacity)
        {
            return false;
        }

        this.allowedResourceContent[name].Gain(amount);
        this.totalWeight += this.allowedResourceContent[name].GetWeightPerUnit() * amount;
        this.totalResourceAmount += amount;
        if (!existingResourceContent.ContainsKey(name))
        {
            this.existingResourceContent.Add(name, allowedResourceContent[name]);
        }
        this.OnInventoryContentChange.Invoke();
        this.OnInventoryResourcesAdded.Invoke(new List<ResourceCostTuple>() { new ResourceCostTuple(name, amount) });

        return true;
    }
    /// <summary>
    /// Returns null for an empty list or when any entry lacks free amount, and then reserves
    /// nothing. The ticket is created only after every check passes, so a failed call leaves no
    /// ticket in the DB.
    /// </summary>
    public ResourceTicket ReserveResources(List<ResourceCostTuple> resourcesToSpend, IResourceReserver reserver)
    {
        if (resourcesToSpend.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < resourcesToSpend.Count; i++)
        {

            if (!this.HasFreeResourceAmount(resourcesToSpend[i].first, resourcesToSpend[i].second))
            {
                return null;
            }
        }
        ResourceTicket ticket = EconomyManager.instance.CreateResourceTicket(reserver, inventoryOwner);
        for (int i = 0; i < resourcesToSpend.Count; i++)
        {
            this.allowedResourceContent[resourcesToSpend[i].first].Reserve(resourcesToSpend[i].second);
            ticket.Add(resourcesToSpend[i]);
        }

        this.reservedResourceTickets.Add(ticket);

        // Listeners receive the caller's list, not the ticket.
        this.OnInventoryResourcesReserved.Invoke(resourcesToSpend);

        return ticket;
    }
    /// <summary>
    /// Single-name form of ReserveResources. It returns null when the name is not allowed or has
    /// too little free.
    /// </summary>
    public ResourceTicket ReserveResource(ResourceName name, int amount, IResourceReserver reserver)
    {

        if (!this.HasFreeResourceAmount(name, amount))
        {
            return null;
        }

        ResourceTicket ticket = EconomyManager.instance.CreateResourceTicket(reserver, inventoryOwner);
        this.allowedResourceContent[name].Reserve(amount);
        ticket.Add(name, amount);

        this.reservedResourceTickets.Add(ticket);

        this.OnInventoryResourcesReserved.Invoke(new List<ResourceCostTuple>() { new ResourceCostTuple(name, amount) });

        return ticket;
    }
    /// <summary>
    /// Gives back each reserved amount on the ticket, fires Freed with the ticket's own dictionary,
    /// then retires the ticket from the list and the ticket DB. A ticket name this inventory does
    /// not allow throws KeyNotFoundException.
    /// </summary>
    public void FreeResources(ResourceTicket ticket)
    {
        foreach (var res in ticket.reservedResources)
        {
            this.allowedResourceContent[res.Key].Free(res.Value);
        }

        this.OnInventoryResourcesFreed.Invoke(ticket.reservedResources);
        this.reservedResourceTickets.Remove(ticket);
        EconomyManager.instance.resourceTicketDB.RemoveFromDB(ticket.GetNumID());
    }

    /// <summary>
    /// Consumes what a ticket reserved, lowering both tallies by the ticket's amounts. For example,
    /// a ticket of 5 units at weight 2 each lowers totalWeight by 10 and totalResourceAmount by 5.
    /// A name whose amount reaches 0 leaves existingResourceContent.
    /// </summary>
    public void SpendResources(ResourceTicket ticket)
    {
        foreach (var res in ticket.reservedResources)
        {
            this.totalWeight -= this.allowedResourceContent[res.Key].GetWeightPerUnit() * res.Value;
            this.totalResourceAmount -= res.Value;
            this.allowedResourceContent[res.Key].Spend(res.Value);

            if (allowedResourceContent[res.Key].GetAmount() == 0)
            {
                this.existingResourceContent.Remove(res.Key);
            }
        }

        // The ticket is retired before the events fire, so listeners no longer find it in
        // reservedResourceTickets.
        this.reservedResourceTickets.Remove(ticket);
        EconomyManager.instance.resourceTicketDB.RemoveFromDB(ticket.GetNumID());
        this.OnInventoryResourcesSpent.Invoke(ticket.reservedResources);
        this.OnInventoryContentChange.Invoke();

    }

    /// <summary>
    /// Check-then-apply: either every entry is blocked or none is. Blocks belong to no ticket, so
    /// they are released only through UnblockResources or UnblockResource with explicit amounts.
    /// </summary>
    public bool BlockResources(List<ResourceCostTuple> resourcesToBlock)
    {

        for (int i = 0; i < resourcesToBlock.Count; i++)
        {
            if (!this.HasFreeResourceAmount(resourcesToBlock[i].first, resourcesToBlock[i].second))
            {
                return false;
            }
        }
        for (int i = 0; i < resourcesToBlock.Count; i++)
        {
            this.allowedResourceContent[resourcesToBlock[i].first].Block(resourcesToBlock[i].second);

        }

        this.OnInventoryResourcesBlocked.Invoke(resourcesToBlock);

        return true;
    }
    /// <summary>
    /// Single-name form; returns false when the name is not allowed or has too little free.
    /// </summary>
    public bool BlockResources(ResourceName resourceName, int amount)
    {

        if (!this.HasFreeResourceAmount(resourceName, amount))
        {
            return false;
        }

        this.allowedResourceContent[resourceName].Block(amount);
        this.OnInventoryResourcesBlocked.Invoke(new List<ResourceCostTuple>() { new ResourceCostTuple(resourceName, amount) });
        return true;
    }
    /// <summary>
    /// No check is made: every name must be allowed or the indexer throws KeyNotFoundException.
    /// </summary>
    public void UnblockResources(Dictionary<ResourceName, int> resourcesToUnblock)
    {
        foreach (var res in resourcesToUnblock)
        {
            this.allowedResourceContent[res.Key].FreeBlock(res.Value);
        }

        this.OnInventoryResourcesUnblocked.Invoke(resourcesToUnblock);
    }
    /// <summary>
    /// Unlike the dictionary form, this fires no event.
    /// </summary>
    public void UnblockResource(ResourceName resourceName, int amount)
    {
        this.allowedResourceContent[resourceName].FreeBlock(amount);
    }
    public int GetUnblockedResourceAmount(ResourceName name)
    {
        if (this.allowedResourceContent.ContainsKey(name))
        {
            int resAmount = this.allowedResourceContent[name].GetUnblockedAmount();
            return resAmount;
        }
        return 0;
    }
    /// <summary>
    /// Returns the first resource flagged as ground in dictionary enumeration order, or null when
    /// none is.
    /// </summary>
    public Resource GetGroundResource()
    {
        foreach (KeyValuePair<ResourceName, Resource> resource in this.allowedResourceContent)
        {
            if (resource.Value.IsGround())
            {
                return resource.Value;
            }
        }
        return null;
    }
    public List<ResourceName> GetAllowedResources()
    {
        return this.allowedResourceContent.Keys.ToList();
    }
    /// <summary>
    /// Both tickets must belong to this inventory and share one reserver; the comparisons are by
    /// reference. Only ticket bookkeeping changes: the old tickets leave the list and the DB, and
    /// the reserved amounts on the resources stay as they were. No event fires.
    /// </summary>
    public ResourceTicket CombineTickets(ResourceTicket ticketA, ResourceTicket ticketB)
    {
        if (ticketA.inventoryOwner != ticketB.inventoryOwner || ticketA.inventoryOwner != this.inventoryOwner ||
            ticketA.reserverOwner != ticketB.reserverOwner)
        {
            Logger.LogAllError("Trying to combine tickets from different owners");
            return null;
        }

        ResourceTicket ticket = EconomyManager.instance.CreateResourceTicket(ticketA.reserverOwner, inventoryOwner);
        foreach (KeyValuePair<ResourceName, int> pair in ticketA.reservedResources)
        {
            ticket.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<ResourceName, int> pair in ticketB.reservedResources)
        {
            ticket.Add(pair.Key, pair.Value);
        }


        this.reservedResourceTickets.Remove(ticketA);
        EconomyManager.instance.resourceTicketDB.RemoveFromDB(ticketA.GetNumID());

        this.reservedResourceTickets.Remove(ticketB);
        EconomyManager.instance.resourceTicketDB.RemoveFromDB(ticketB.GetNumID());

        this.reservedResourceTickets.Add(ticket);

        return ticket;
    }
    /// <summary>
    /// Moves the toExtract amounts from an open ticket into a new one for the same reserver,
    /// leaving the resources' reserved amounts unchanged. Returns true only when the original ends
    /// up empty and is retired. For example, {Wood 5, Stone 2} minus {Stone 2} leaves {Wood 5} on
    /// the original, gives {Stone 2} to the new ticket, and returns false. A name not on the ticket
    /// throws KeyNotFoundException.
    /// </summary>
    public bool DivideTicket(ResourceTicket ticket, Dictionary<ResourceName, int> toExtract, out ResourceTicket outTicket)
    {
        if (ticket.inventoryOwner != inventoryOwner)
        {
            Logger.LogAllError("Trying to extract tickets from different owners");
            outTicket = null;
            return false;
        }

        if (!reservedResourceTickets.Contains(ticket))
        {
            Logger.LogAllError("Trying to extract ticket which has already been used (Should not be possible)");
            outTicket = null;
            return false;
        }


        outTicket = EconomyManager.instance.CreateResourceTicket(ticket.reserverOwner, inventoryOwner);

        // Refers to the ticket's own dictionary, not a copy, so the original ticket shrinks in
        // place.
        Dictionary<ResourceName, int> reducedResources = ticket.reservedResources;

        foreach (KeyValuePair<ResourceName, int> pair in toExtract)
        {
            if (reducedResources[pair.Key] == pair.Value)
            {
                reducedResources.Remove(pair.Key);
            }
            else
            {
                reducedResources[pair.Key] -= pair.Value;
            }
            outTicket.Add(pair.Key, pair.Value);
        }


        if (reducedResources.Count == 0)
        {
            this.reservedResourceTickets.Remove(ticket);
            EconomyManager.instance.resourceTicketDB.RemoveFromDB(ticket.GetNumID());
        }

        this.reservedResourceTickets.Add(outTicket);
        return reducedResources.Count == 0;
    }
    /// <summary>
    /// Drops everything as trash piles. Each reserved ticket becomes its own pile for its reserver
    /// and is spent. The remaining free contents then go into one pile for activeOrganization, and the
    /// resources and equipment are removed from the inventory.
    /// </summary>
    public void DropFullInventory(ActiveOrganization activeOrganization, Vector3Int posInGrid, bool excludePosition = false)
    {
        // The increment step leaves i unchanged, so each pass reads index 0. SpendResources below
        // removes that ticket from the list, which moves the loop forward and ends it once the
        // list is empty.
        for (int i = 0; i < this.reservedResourceTickets.Count; i--, i++)
        {
            ResourceTicket ticket = this.reservedResourceTickets[i];
            List<ResourceCostTuple> resToMove = new List<ResourceCostTuple>();
            foreach (KeyValuePair<ResourceName, int> pair in ticket.reservedResources)
            {
                resToMove.Add(new ResourceCostTuple(pair.Key, pair.Value));
            }
            // The reserved amounts are dropped for the reserver's organization before
            // SpendResources deletes the ticket.
            EconomyManager.instance.DropTrashpile(resToMove, null, posInGrid, ticket.reserverOwner.GetActiveOrganization(), excludePosition, false);
            SpendResources(ticket);

            //Remove trashpile from IAIAgentTypes that generate a ticket for it
            ActiveOrganization orgCast = ticket.reserverOwner as ActiveOrganization;
            // For an organization reserver, the ticket is detached from the contract or the member
            // agent that holds it. An agent losing its ticket has its current plan interrupted.
            if (orgCast != null)
            {
                bool wasFound = false;
                foreach (KeyValuePair<IAITargetable, GroundResourceContract> contPair in orgCast.availableContracts)
                {
                    if (contPair.Value.ticket == ticket)
                    {
                        orgCast.RemoveContract(contPair.Key);
                        wasFound = true;
                        break;
                    }
                }
                foreach (ActiveNPC npc in orgCast.GetActiveMembers())
                {
                    if (npc.AIAgent.CAExecutionCostTicket == ticket)
                    {
                        npc.AIAgent.CAExecutionCostTicket = null;
                        wasFound = true;
                        npc.AIAgent.InterruptCurrentPlan();
                        break;
                    }
                }

                if (!wasFound)
                {
                    Logger.LogAllError("Dropped ticket as trashpile, but no owner was found");
                }
            }
            else
            {
                // Any other reserver must be a single agent that holds this exact ticket as its
                // execution cost.
                IAIAgentType IAICast = ticket.reserverOwner as IAIAgentType;
                if (IAICast != null)
                {
                    if (IAICast.GetAgent().CAExecutionCostTicket == ticket)
                    {
                        IAICast.GetAgent().CAExecutionCostTicket = null;
                        IAICast.GetAgent().InterruptCurrentPlan();
                    }
                    else
                    {
                        Logger.LogAllError("Dropped ticket as trashpile for agent, but agent didn't use ticket");
                    }
                }
                else
                {
                    Logger.LogAllError("Dropped ticket as trashpile, reserver wasn't agent or family");
                }
            }
        }

        List<ResourceCostTuple> resourcesList = new List<ResourceCostTuple>();
        List<Equipment> equipmentList = new List<Equipment>();


        // Collected only after every ticket is spent, so the amounts those tickets held are no
        // longer part of what is read here.
        foreach (KeyValuePair<ResourceName, Resource> pair in this.existingResourceContent)
        {
            if (pair.Value.GetFreeAmount() > 0)
                resourcesList.Add(new ResourceCostTuple(pair.Key, pair.Value.GetFreeAmount()));
        }

        // Collected into a list first so RemoveEquipment below does not change equipmentContent
        // while it is being iterated.
        foreach (KeyValuePair<int, Equipment> pair in this.equipmentContent)
        {
            equipmentList.Add(pair.Value);
        }

        // The copy is made before DropTrashpile receives resourcesList, so the reservation below
        // uses the amounts exactly as listed here.
        List<ResourceCostTuple> moveCopyList = Utils.DeepCopyResourceList(resourcesList);

        if (resourcesList.Count != 0 || equipmentList.Count != 0)
            EconomyManager.instance.DropTrashpile(resourcesList, equipmentList, posInGrid, activeOrganization, excludePosition, false);
        if (moveCopyList.Count != 0)
        {
            // Only free amounts were listed and all tickets were spent above, so this reservation
            // covers the listed amounts. Amounts still reserved stay in the inventory.
            ResourceTicket ticket = this.ReserveResources(moveCopyList, activeOrganization);
            this.SpendResources(ticket);

        }
        // Equipment is removed only after the drop has been given the list.
        for (int i = 0; i < equipmentList.Count; i++)
        {
            this.RemoveEquipment(equipmentList[i].id);
        }
    }
    public int GetBlockedResourceAmount(ResourceName name)
    {
        if (this.allowedResourceContent.ContainsKey(name))
        {
            int blockedAmount = this.allowedResourceContent[name].GetBlockedAmount();
            return blockedAmount;
        }
        return 0;
    }
    /// <summary>
    /// Market price times amount for each tradeable resource that holds units, then the Money
    /// amount added at face value, then one market price per equipment item for its connected
    /// resource. For example, 3 Wood at price 5 and 40 Money give 15 + 40. If Money is itself
    /// marked tradeable, its market value is added on top.
    /// </summary>
    public int GetWealthValue()
    {
        int value = 0;

        foreach (KeyValuePair<ResourceName, Resource> resource in this.existingResourceContent)
        {
            int amount = resource.Value.GetAmount();
            if (EconomyManager.instance.GetResourceIsMarketTradeable(resource.Key) && amount > 0)
            {
                value += MarketManager.instance.GetMarketPrice(resource.Key) * amount;
            }
        }

        Resource currency;
        if (this.existingResourceContent.TryGetValue(ResourceName.Money, out currency))
        {
            value += currency.GetAmount();
        }

        foreach (KeyValuePair<int, Equipment> equipment in this.equipmentContent)
        {
            value += MarketManager.instance.GetMarketPrice(equipment.Value.equipmentDefinition.resourceConnection.resourceName);
        }
        return value;
    }
    /// <summary>
    /// Counts only free units of theft-lootable resources. Non-tradeable ones fall back to their
    /// base price. All equipment is counted, since it has no reservation.
    /// </summary>
    public int GetFreeTheftLootableWealthValue()
    {
        int value = 0;

        foreach (KeyValuePair<ResourceName, Resource> resource in this.existingResourceContent)
        {
            int amount = resource.Value.GetFreeAmount();
            if (amount > 0 && EconomyManager.instance.GetResourceIsTheftLootable(resource.Key))
            {
                if (EconomyManager.instance.GetResourceIsMarketTradeable(resource.Key))
                {
                    value += MarketManager.instance.GetMarketPrice(resource.Key) * amount;
                }
                else
                {
                    value += EconomyManager.instance.GetResourceBasePrice(resource.Key) * amount;
                }
            }
        }

        foreach (KeyValuePair<int, Equipment> equipment in this.equipmentContent)
        {
            value += MarketManager.instance.GetMarketPrice(equipment.Value.equipmentDefinition.resourceConnection.resourceName);
        }
        return value;
    }
    /// <summary>
    /// For each name in existingResourceContent, counts free units plus those held in this
    /// reserver's own tickets, as in GetFreeResourceAmount; zero results are left out.
    /// </summary>
    public List<ResourceCostTuple> GetFreeResourcesAsList(IResourceReserver reserver)
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();

        foreach (var pair in this.existingResourceContent)
        {
            int freeAmount = this.GetFreeResourceAmount(pair.Key, reserver);
            if (freeAmount > 0)
                list.Add(new ResourceCostTuple(pair.Key, freeAmount));
        }
        return list;

    }
    /// <summary>
    /// These getters hand out the live event objects so other code can subscribe to them.
    /// </summary>
    public OnResourceChangeEvent GetOnResourcesAddedEvent()
    {
        return this.OnInventoryResourcesAdded;
    }
    public OnResourceChangeDictEvent GetOnResourcesSpentEvent()
    {
        return this.OnInventoryResourcesSpent;
    }
    public OnResourceChangeEvent GetOnResourcesRemovedEvent()
    {
        return this.OnInventoryResourcesRemoved;
    }
    public OnResourceChangeEvent GetOnResourcesReservedEvent()
    {
        return this.OnInventoryResourcesReserved;
    }
    public OnResourceChangeDictEvent GetOnResourcesFreedEvent()
    {
        return this.OnInventoryResourcesFreed;
    }
    public OnResourceChangeEvent GetOnResourcesBlockedEvent()
    {
        return this.OnInventoryResourcesBlocked;
    }
    public OnResourceChangeDictEvent GetOnResourcesUnblockedEvent()
    {
        return this.OnInventoryResourcesUnblocked;
    }
    public OnEquipmentChangedEvent GetOnEquipmentAddedEvent()
    {
        return this.OnEquipmentAdded;
    }
    public OnEquipmentChangedEvent GetOnEquipmentRemovedEvent()
    {
        return this.OnEquipmentRemoved;
    }
    public OnValueChangedEvent GetOnCapacityChangedEvent()
    {
        return this.OnCapacityChange;
    }
}
