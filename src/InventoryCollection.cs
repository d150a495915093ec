/*
 * Builds a tree of targetable objects and nested collections whose inventories roll up into one
 * InventoryProxy. Adding a targetable or a child collection registers its inventory with the
 * proxy, so a parent's totals include nested contents. Removing one unregisters that inventory and
 * subtracts it again. GetTargets walks the tree and returns a new flat list.
 */
using System.Collections.Generic;
using UnityEngine.Events;


public class InventoryCollection : IAIResourceFlowTarget
{
    private InventoryProxy inventoryProxy;
    private List<InventoryCollection> collections = new List<InventoryCollection>();
    private List<IAITargetable> targets = new List<IAITargetable>();

    public InventoryCollection()
    {
        inventoryProxy = new InventoryProxy();
    }

    public List<IAITargetable> GetTargets()
    {
        List<IAITargetable> list = new List<IAITargetable>();
        list.AddRange(targets);
        foreach (InventoryCollection collection in collections)
        {
            list.AddRange(collection.GetTargets());
        }
        return list;
    }

    public void AddTargetable(IAITargetable target)
    {
        IInventoryView inventory = target.GetInventory();
        // Targets without an inventory are neither stored nor returned by GetTargets.
        if (inventory != null)
        {
            targets.Add(target);
            inventoryProxy.AddInventory(inventory);
        }
    }

    public void RemoveTargetable(IAITargetable target)
    {
        IInventoryView inventory = target.GetInventory();
        if (inventory != null)
        {
            targets.Remove(target);
            inventoryProxy.RemoveInventory(inventory);
        }
    }

    public void AddCollection(InventoryCollection collection)
    {
        collections.Add(collection);
        inventoryProxy.AddInventory(collection.GetInventory());
    }

    public void RemoveCollection(InventoryCollection collection)
    {
        collections.Remove(collection);
        inventoryProxy.RemoveInventory(collection.GetInventory());
    }

    public IInventoryView GetInventory()
    {
        return inventoryProxy;
    }

    public List<InventoryCollection> GetInventoryCollections()
    {
        // Returns the internal list, so changes made through it do not reach the proxy.
        return collections;
    }
}
