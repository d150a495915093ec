/*
 * Tracks blueprints waiting to be built, grouped into list items by buildable asset. Blueprints
 * holding no resources go into a normal or a prioritized dictionary keyed by asset. Every group
 * from both dictionaries also sits in one shared list sorted by descending priority. Blueprints
 * already holding resources go into a flat started list instead. A group is created on first use
 * and, once empty, is removed from both its dictionary and the list, which keeps the two views in
 * step.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public class AvailableBlueprintsModule
{
    public List<Blueprint> startedBlueprints;
    /// <summary>
    /// Prioritized groups get priority 1000, so they sort ahead of any normal group with a lower
    /// priority.
    /// </summary>
    public List<BlueprintListItem> blueprintPriorityList;
    public Dictionary<IBuildableObjectAsset, BlueprintListItem> blueprintDict;
    public Dictionary<IBuildableObjectAsset, BlueprintListItem> prioritizedBlueprintDict;
    public UnityEvent OnBlueprintModuleChanged;

    public AvailableBlueprintsModule()
    {
        blueprintPriorityList = new List<BlueprintListItem>();
        blueprintDict =new Dictionary<IBuildableObjectAsset, BlueprintListItem>();
        prioritizedBlueprintDict =new Dictionary<IBuildableObjectAsset, BlueprintListItem>();
        startedBlueprints = new List<Blueprint>();

        OnBlueprintModuleChanged = new UnityEvent();
    }

    /// <summary>
    /// Add blueprint, either to the dict or to started blueprints if at least one resource is being delivered
    /// </summary>
    public void AddBlueprint(Blueprint blueprint)
    {
        // A blueprint counts as started once its inventory holds any resource; started blueprints
        // are not grouped, sorted or prioritized.
        if (blueprint.GetInventory().GetExistingResourceContent().Count > 0)
        {
            startedBlueprints.Add(blueprint);
            OnBlueprintModuleChanged.Invoke();
        }
        else
        {
            IBuildableObjectAsset asset = blueprint.GetBuildableObjectAsset();
            if (blueprintDict.TryGetValue(blueprint.GetBuildableObjectAsset(), out BlueprintListItem item))
            {
                // Joining an existing group does not reorder the list, because the group keeps the
                // priority it got from the asset when it was created.
                item.blueprints.Add(blueprint);
            }
            else
            {
                item = new BlueprintListItem()
                    { buildableObjectAsset = asset, blueprints = new List<Blueprint> { blueprint }, priority = asset.GetBuildPriority() };
                blueprintDict.Add(item.buildableObjectAsset, item);
                InsertIntoSortedList(item);
            }

            OnBlueprintModuleChanged.Invoke();
        }
    }

    /// <summary>
    /// Mark blueprint as prioritized, moving it from the dict to the prioritized dict. Started blueprints are ignored.
    /// </summary>
    public void MarkBlueprintAsPrioritized(Blueprint blueprint)
    {
        IBuildableObjectAsset asset = blueprint.GetBuildableObjectAsset();
        // Started blueprints cannot be prioritized, and this return raises no event.
        if (startedBlueprints.Contains(blueprint))
        {
            return;
        }
        // If the asset has no normal group, the blueprint is still added to the prioritized
        // dictionary below. Only a group that exists but lacks the blueprint is logged as an
        // error.
        if (blueprintDict.TryGetValue(blueprint.GetBuildableObjectAsset(), out BlueprintListItem item))
        {
            if (item.blueprints.Contains(blueprint))
            {
                item.blueprints.Remove(blueprint);
                
                if (item.blueprints.Count == 0)
                {
                    blueprintDict.Remove(item.buildableObjectAsset);
                    blueprintPriorityList.Remove(item);
                }
            }
            else
            {
                Logger.LogAllError("Attempted to prioritized blueprint that is not in the module");
                return;
            }
        }

        if (prioritizedBlueprintDict.TryGetValue(blueprint.GetBuildableObjectAsset(), out BlueprintListItem prioritizedBlueprint))
        {
            prioritizedBlueprint.blueprints.Add(blueprint);
        }
        else
        {
            prioritizedBlueprint = new BlueprintListItem()
                { buildableObjectAsset = asset, blueprints = new List<Blueprint> { blueprint }, priority = 1000f};
            prioritizedBlueprintDict.Add(prioritizedBlueprint.buildableObjectAsset, prioritizedBlueprint);
            InsertIntoSortedList(prioritizedBlueprint);
        }

        OnBlueprintModuleChanged.Invoke();
    }

    public void UnmarkBlueprintAsPrioritized(Blueprint blueprint)
    {
        IBuildableObjectAsset asset = blueprint.GetBuildableObjectAsset();

        // If the asset has no prioritized group, this is skipped and the blueprint is simply added
        // through AddBlueprint.
        if (prioritizedBlueprintDict.TryGetValue(asset, out BlueprintListItem item))
        {
            if (item.blueprints.Contains(blueprint))
            {
                item.blueprints.Remove(blueprint);
                
                if (item.blueprints.Count == 0)
                {
                    prioritizedBlueprintDict.Remove(asset);
                    blueprintPriorityList.Remove(item);
                }
            }
            else
            {
                Logger.LogAllError("Attempted to unprioritize blueprint that is not in the module or is not prioritized");
                return;
            }
        }
        
        // AddBlueprint decides where the blueprint returns to, so one that gained resources while
        // prioritized lands in the started list.
        AddBlueprint(blueprint);
    }

    public bool IsBlueprintPrioritized(Blueprint blueprint)
    {
        IBuildableObjectAsset asset = blueprint.GetBuildableObjectAsset();
        if (prioritizedBlueprintDict.TryGetValue(asset, out BlueprintListItem item))
        {
            return item.blueprints.Contains(blueprint);
        }

        return false;
    }

    private void InsertIntoSortedList(BlueprintListItem item)
    {
        float priority = item.priority;
        // Inserts before the first group with strictly lower priority, so equal priorities keep
        // arrival order: inserting 3 into [5, 3, 3, 1] puts it at index 3, just before 1.
        for (int i = 0; i < blueprintPriorityList.Count; i++)
        {
            if (priority > blueprintPriorityList[i].priority)
            {
                blueprintPriorityList.Insert(i, item);
                return;
            }
        }
        blueprintPriorityList.Add(item);
    }

    public void RemoveBlueprint(Blueprint blueprint)
    {
        // The started list is checked first, and both dictionaries are searched only if the
        // blueprint is not there. The event fires only when a whole group disappears, not when one
        // of several blueprints leaves a group.
        if (startedBlueprints.Remove(blueprint))
        {
            OnBlueprintModuleChanged.Invoke();
        }
        else
        {
            IBuildableObjectAsset asset = blueprint.GetBuildableObjectAsset();
            //Remove from dict
            if (blueprintDict.TryGetValue(asset, out BlueprintListItem item))
            {
                item.blueprints.Remove(blueprint);
                //Remove list item if it was the last blueprint in it
                if (item.blueprints.Count == 0)
                {
                    blueprintDict.Remove(item.buildableObjectAsset);
                    blueprintPriorityList.Remove(item);
                    OnBlueprintModuleChanged.Invoke();
                }
            }

            if (prioritizedBlueprintDict.TryGetValue(asset, out BlueprintListItem prioritizedItem))
            {
                prioritizedItem.blueprints.Remove(blueprint);
                //Remove list item if it was the last blueprint in it
                if (prioritizedItem.blueprints.Count == 0)
                {
                    prioritizedBlueprintDict.Remove(prioritizedItem.buildableObjectAsset);
                    blueprintPriorityList.Remove(prioritizedItem);
                    OnBlueprintModuleChanged.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Remove and re-add the blueprint in module
    /// </summary>
    public void DetectSuppliedResourcesOnBlueprint(Blueprint blueprint)
    {
        // Re-adding reclassifies the blueprint by its current inventory. Because AddBlueprint
        // never uses the prioritized dictionary, a prioritized blueprint comes back unprioritized.
        RemoveBlueprint(blueprint);
        AddBlueprint(blueprint);
    }

    public int GetTotalAmountOfBlueprints()
    {
        int amountToBuild = startedBlueprints.Count;
        // The list holds both normal and prioritized groups, so blueprints in either are counted.
        foreach (BlueprintListItem blueprintListItem in blueprintPriorityList)
        {
            amountToBuild += blueprintListItem.blueprints.Count;
        }

        return amountToBuild;
    }

    /// <summary>
    /// Priority list item
    /// </summary>
    public class BlueprintListItem
    {
        /// <summary>
        /// The key in whichever dictionary holds this group; one asset can have both a normal and a
        /// prioritized group at the same time.
        /// </summary>
        public IBuildableObjectAsset buildableObjectAsset;
        public float priority;
        public List<Blueprint> blueprints;
    }
}
