/*
 * Lets a structure act as a bar, either an inn bar or a celebration bar, that one AI agent can
 * occupy and that one organization can own. When the bar joins or leaves a zone, it registers
 * itself with VisitorManager for inn zones or with PublicCelebrationManager for public zones,
 * depending on isCelebrationBar. The stock checks compare free drink and meal amounts in the
 * structure's inventory with the stock targets from VisitorManager. When an owner is replaced, the
 * old owner receives a contract for any free resources left behind. The occupier and owner are
 * saved as numeric IDs in JSON, and BindSaveData turns them back into references.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarStorageStructureBehavior : IStructureBehavior, ISerializable
{
    private Structure parent;
    /// <summary>
    /// The agent currently staffing the bar, or null. Occupy sets it, and Leave clears it.
    /// </summary>
    private AIAgent occupier;
    private ActiveOrganization ownerOrganization;
    private bool isCelebrationBar;

    public BarStorageStructureBehavior(Structure structure, bool isCelebrationBar)
    {
        this.parent = structure;
        this.isCelebrationBar = isCelebrationBar;
    }

    /// <summary>
    /// Writes the occupier's NPC ID and the owner's ID into JSON. An ID of 0 stands for "none",
    /// because a missing occupier leaves the default 0 and a missing owner is written as 0.
    /// </summary>
    public ISerializableItem Serialize()
    {

        StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
        BarStorageStructureBehaviorSaveData saveData = new BarStorageStructureBehaviorSaveData();
        if (occupier != null)
        {
            saveData.occupierID = ((ActiveNPC)occupier.AIAgentType).GetNumID();
        }

        saveData.ownerOrganizationID = (ownerOrganization != null ? ownerOrganization.GetNumID() : 0);

        structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(saveData);
        return structureBehaviorSaveData;
    }
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        StructureBehaviorSaveData structureBehaviorSaveData = ((StructureBehaviorSaveData)saveData);
        BarStorageStructureBehaviorSaveData barOccpierSaveData = JsonUtility.FromJson<BarStorageStructureBehaviorSaveData>(structureBehaviorSaveData.behaviorSaveDataAsJSON);
        yield break;
    }
    /// <summary>
    /// The IDs are turned into live references here, through the NPC and organization databases.
    /// </summary>
    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        StructureBehaviorSaveData structureBehaviorSaveData = ((StructureBehaviorSaveData)saveData);
        BarStorageStructureBehaviorSaveData barOccpierSaveData = JsonUtility.FromJson<BarStorageStructureBehaviorSaveData>(structureBehaviorSaveData.behaviorSaveDataAsJSON);
        
        // Only positive IDs are looked up. If the NPC no longer exists, the occupier stays null.
        if (barOccpierSaveData.occupierID > 0)
        {
            ActiveNPC occupierNPC = NPCManager.instance.activeNPCDB.GetItemByID(barOccpierSaveData.occupierID);
            if (occupierNPC != null)
                occupier = occupierNPC.AIAgent;
        }

        ownerOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(barOccpierSaveData.ownerOrganizationID);
        
        yield break;
    }

    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    public string GetUIBehaviorDetailText()
    {
        return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
    }

    public void OnUpdate()
    {
    }
    public void OnDestroy()
    {
    }
    public void RefreshSprite()
    {

    }

    /// <summary>
    /// Marks the structure as in use with set ID 1, and turns the NPC to face the structure's
    /// facing cell. The agent's type is expected to be an ActiveNPC.
    /// </summary>
    public void Occupy(AIAgent AIAgent)
    {
        occupier = AIAgent;
        parent.SetSetID(1);
        ActiveNPC closest = AIAgent.AIAgentType as ActiveNPC;
        closest.RotateToPositionIdle(closest.GetPosInGrid(), parent.GetRotateToPosInGrid());
    }
    /// <summary>
    /// The occupier is cleared only when it is the leaving agent. The structure's set ID returns to
    /// 0 in both cases.
    /// </summary>
    public void Leave(AIAgent AIAgent)
    {
        if (occupier == AIAgent)
        {
            occupier = null;
        }
        parent.SetSetID(0);
    }
    public AIAgent GetOccupier()
    {
        return occupier;
    }
    public void InitData()
    {
    }

    /// <summary>
    /// Registration depends on both the bar kind and the zone behaviour. A celebration bar in a
    /// non-public zone, or an inn bar outside an inn, is not registered anywhere.
    /// </summary>
    public void OnAddedToFamily(ActiveOrganization activeOrganization)
    {
        Zone owningZone = parent.GetOwningZone();
        if (isCelebrationBar)
        {
            if (owningZone.GetZoneBehaviour() is ZoneBehaviors.PublicBehavior)
            {
                PublicCelebrationManager.instance.AddCelebrationBar(this);

            }
        }
        else
        {
            if (owningZone.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
            {
                VisitorManager.instance.AddInnOwnedBar(this);
            }
        }
    }

    /// <summary>
    /// Checks the zone the bar is leaving rather than its current zone, mirroring the registration
    /// in OnAddedToFamily.
    /// </summary>
    public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
    {
        if (isCelebrationBar)
        {
            if (oldZone.GetZoneBehaviour() is ZoneBehaviors.PublicBehavior)
            {
                PublicCelebrationManager.instance.RemoveCelebrationBar(this, oldZone);
            }
        }
        else
        {
            if (oldZone.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
            {
                VisitorManager.instance.RemoveInnOwnedBar(this);
            }
        }
    }

    /// <summary>
    /// Reserves every resource with a free amount above zero for the given organization, and hands
    /// it a GroundResourceContract for this structure. If nothing is free, no contract is created.
    /// </summary>
    private void CreateContractForOwner(ActiveOrganization activeOrganization)
    {
        Inventory inventory = (Inventory)parent.GetInventory();
        Dictionary<ResourceName, Resource> existingResources = inventory.GetExistingResourceContent();

        List<ResourceCostTuple> resourcesWithFreeAmounts = new List<ResourceCostTuple>();
        foreach (var resource in existingResources)
        {
            int freeAmount = resource.Value.GetFreeAmount();
            if (freeAmount > 0)
            {
                resourcesWithFreeAmounts.Add(new ResourceCostTuple(resource.Key, freeAmount));
            }
        }

        if (resourcesWithFreeAmounts.Count > 0)
        {
            ResourceTicket ticket = inventory.ReserveResources(resourcesWithFreeAmounts, activeOrganization);
            GroundResourceContract firePitNoSpaceAvailableForLeftOver = new GroundResourceContract()
            {
                target = parent,
                ticket = ticket
            };

            activeOrganization.AddContract(firePitNoSpaceAvailableForLeftOver);
        }
    }

    /// <summary>
    /// True when this drink's free amount is at or below a quarter of the VisitorManager stock
    /// value. With a stock of 20, a refill is needed at 5 or fewer.
    /// </summary>
    public bool RequiredAlcoholForRefill(ResourceName alcoholResource)
    {
        return GetAlcoholAmount(alcoholResource) <= VisitorManager.instance.GetAlcoholinBarStock() / 4;
    }

    /// <summary>
    /// True if any one of beer, wine or mead has a free amount.
    /// </summary>
    public bool HasAlcohol()
    {
        return HasAlcohol(ResourceName.BeerPint)
               || HasAlcohol(ResourceName.WineCup)
               || HasAlcohol(ResourceName.MeadGlass);
    }

    public bool HasAlcohol(ResourceName alcoholResource)
    {
        return parent.GetInventory().GetFreeResourceAmount(alcoholResource) > 0;
    }

    public int GetAlcoholAmount(ResourceName alcoholResource)
    {
        return parent.GetInventory().GetFreeResourceAmount(alcoholResource);
    }

    /// <summary>
    /// Returns 0 while the four meal qualities together exceed a quarter of the stock. Otherwise it
    /// returns the shortfall up to the full stock. With a stock of 20, having 6 meals gives 0, and
    /// having 3 meals gives 17.
    /// </summary>
    public int RequiredMealsForRefill()
    {
        int existingMealAmount = parent.GetInventory().GetFreeResourceAmount(ResourceName.SimpleMeal) +
                                 parent.GetInventory().GetFreeResourceAmount(ResourceName.NormalMeal) +
                                 parent.GetInventory().GetFreeResourceAmount(ResourceName.GoodMeal) +
                                 parent.GetInventory().GetFreeResourceAmount(ResourceName.ExcellentMeal);

        if (existingMealAmount > VisitorManager.instance.GetMealsInBarStock() / 4)
        {
            return 0;
        }
        else
        {
            return Mathf.Clamp(
                VisitorManager.instance.GetMealsInBarStock() - existingMealAmount,
                0,
                VisitorManager.instance.GetMealsInBarStock());

        }
        
    }

    public bool HasFood()
    {

        Inventory inventory = (Inventory)parent.GetInventory();
        return inventory.GetFreeResourceAmount(ResourceName.SimpleMeal) +
               inventory.GetFreeResourceAmount(ResourceName.NormalMeal) +
               inventory.GetFreeResourceAmount(ResourceName.GoodMeal) +
               inventory.GetFreeResourceAmount(ResourceName.ExcellentMeal) > 0;
    }

    public Structure GetStructure()
    {
        return parent;
    }

    /// <summary>
    /// A worker counts if any current or planned reserver is pursuing a GOccupyBar or GRefillBar
    /// goal.
    /// </summary>
    public bool HasWorker()
    {
        foreach (var reserver in parent.GetCurrentAndPlannedReserversWithActivity())
        {
            if (reserver.agent.currentGoal != null)
            {
                if (reserver.agent.currentGoal is GOccupyBar || reserver.agent.currentGoal is GRefillBar)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool HasOwner()
    {
        return ownerOrganization != null;
    }

    public ActiveOrganization GetOwner()
    {
        return ownerOrganization;
    }

    /// <summary>
    /// Replacing one owner with another logs an error but still goes ahead. The old owner loses the
    /// structure as a targetable and gets a contract for its free resources before the new owner is
    /// added.
    /// </summary>
    public void SetBarOwner(ActiveOrganization newOwner)
    {
        if (ownerOrganization != null && newOwner != null)
            Logger.LogAllError("Overriding bar family");
        if (ownerOrganization != null)
        {
            ownerOrganization.inanimateInventoryCollection.RemoveTargetable(parent);
            CreateContractForOwner(ownerOrganization);
        }

        ownerOrganization = newOwner;

        if (ownerOrganization != null)
            ownerOrganization.inanimateInventoryCollection.AddTargetable(parent);
    }

    public bool IsCelebrationBar()
    {
        return isCelebrationBar;
    }

}

/// <summary>
/// Stored as JSON by Serialize. A value of 0 in either field means nothing was set.
/// </summary>
[System.Serializable]
public class BarStorageStructureBehaviorSaveData
{
    public int occupierID;
    public int ownerOrganizationID;


}
