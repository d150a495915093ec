/*
 * Represents one animal in the world. It ties a BaseAnimal holding the lasting data to an optional
 * ActiveAnimal, and carries herd and organization membership, a rider, an inventory and three
 * debuff modules. Links are saved as numeric IDs: -1 means no herd or family, and mounterID keeps
 * its default when there is no rider. LoadSaveData restores values and nested modules,
 * BindSaveData resolves IDs through the managers' DBs, and AfterLoadingFinished finishes
 * everything once. Removal takes two steps: OnPrepareDestroyDBItem leaves herd and organization
 * and drops the rider, then OnDestroyDBItem unlinks the BaseAnimal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldAnimal : ISerializable, IDBItem, IInventoryOwner, IHasInventory, Debuffs.IDebuffModuleOwner<Debuffs.AgentHealthConditionDebuffType>, 
    Debuffs.IDebuffModuleOwner<Debuffs.AgentDebuffType>, Debuffs.IDebuffModuleOwner<Debuffs.AnimalDebuffType>
{
    public int id;

    public ActiveAnimal activeAnimal;
    public BaseAnimal baseAnimal;
    /// <summary>
    /// Reads through to baseAnimal, so it needs a BaseAnimal to be set.
    /// </summary>
    public AnimalName animalName { get { return baseAnimal.animalName; } }

    public Herd herd;
    public WorldOrganization worldOrganization;

    public Debuffs.DebuffModule<Debuffs.AgentDebuffType> debuffModule;
    public Debuffs.DebuffModule<Debuffs.AnimalDebuffType> animalSpecificDebuffModule;
    public Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType> healthConditionDebuffModule;

    public Inventory inventory;
    /// <summary>
    /// The rider. The link is two-sided, and Mount and Unmount update the rider's side through
    /// SetMount.
    /// </summary>
    private WorldNPC mounter = null;

    /// <summary>
    /// Set by MarkDeadOnTryToReturn and saved with the animal; nothing in this class resets it.
    /// </summary>
    private bool isDeadOnReturn = false;
    
    private bool hasExecutedAfterLoadingFinished;
    
    public Vector3Int spawnNotifyPosition;
    
    public WorldAnimal()
    {
        // The inventory and all three debuff modules are created with this animal as owner, so
        // EconomyManager.instance must exist before a WorldAnimal is constructed.
        inventory = EconomyManager.instance.CreateInventory(InventoryType.NPC, this);
        debuffModule = new Debuffs.DebuffModule<Debuffs.AgentDebuffType>(this);
        animalSpecificDebuffModule = new Debuffs.DebuffModule<Debuffs.AnimalDebuffType>(this);
        healthConditionDebuffModule = new Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType>(this);
    }

    #region Serialization
    public ISerializableItem Serialize()
    {
        WorldAnimalSaveData saveData = new WorldAnimalSaveData();

        saveData.id = this.id;
        saveData.baseID = this.baseAnimal.id;
        saveData.isDeadOnReturn = this.isDeadOnReturn;
        saveData.debuffModuleSaveData = (Debuffs.DebuffModuleSaveData) this.debuffModule.Serialize();
        saveData.animalSpecificDebuffModuleSaveData = (Debuffs.DebuffModuleSaveData) this.animalSpecificDebuffModule.Serialize();
        saveData.healthConditionDebuffModuleSaveData = (Debuffs.DebuffModuleSaveData) this.healthConditionDebuffModule.Serialize();
        saveData.spawnNotifyPosition = spawnNotifyPosition;

        // -1 means no herd, and BindSaveData skips the lookup for it.
        if (this.herd != null)
        {
            saveData.herdID = this.herd.GetNumID();
        }
        else
        {
            saveData.herdID = -1;
        }

        if (this.worldOrganization != null)
        {
            saveData.familyID = this.worldOrganization.GetNumID();
        }
        else
        {
            saveData.familyID = -1;
        }

        // With no rider, mounterID keeps its default of 0. BindSaveData treats that as no rider
        // because it only looks up IDs above 0.
        if (this.mounter != null)
        {
            saveData.mounterID = this.mounter.GetNumID();
        }

        if (this.inventory != null)
        {
            saveData.inventorySaveData = (InventorySaveData) this.inventory.Serialize();
        }

        return saveData;
    }

    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        WorldAnimalSaveData animalSaveData = (WorldAnimalSaveData)saveData;

        this.isDeadOnReturn = animalSaveData.isDeadOnReturn;
        spawnNotifyPosition = animalSaveData.spawnNotifyPosition;

        // Each MoveNext runs the nested load synchronously up to its first yield.
        this.debuffModule.LoadSaveData(animalSaveData.debuffModuleSaveData).MoveNext();
        this.animalSpecificDebuffModule.LoadSaveData(animalSaveData.animalSpecificDebuffModuleSaveData).MoveNext();
        this.healthConditionDebuffModule.LoadSaveData(animalSaveData.healthConditionDebuffModuleSaveData).MoveNext();

        this.inventory.LoadSaveData(animalSaveData.inventorySaveData).MoveNext();

        yield break;
    }

    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        WorldAnimalSaveData animalSaveData = (WorldAnimalSaveData)saveData;

        // Inventory binding is skipped when no inventory data was saved.
        if (animalSaveData.inventorySaveData != null)
        {
            this.inventory.BindSaveData(animalSaveData.inventorySaveData).MoveNext();
        }

        this.debuffModule.BindSaveData(animalSaveData.debuffModuleSaveData).MoveNext();
        this.animalSpecificDebuffModule.BindSaveData(animalSaveData.animalSpecificDebuffModuleSaveData).MoveNext();
        this.healthConditionDebuffModule.BindSaveData(animalSaveData.healthConditionDebuffModuleSaveData).MoveNext();

        if (animalSaveData.herdID != -1)
        {
            this.herd = AnimalManager.instance.herdDB.GetItemByID(animalSaveData.herdID);
        }

        if (animalSaveData.familyID != -1)
        {
            this.worldOrganization = NPCManager.instance.worldOrganizationDB.GetItemByID(animalSaveData.familyID);
        }

        if(animalSaveData.mounterID > 0)
        {
            this.mounter = NPCManager.instance.worldNPCDB.GetItemByID(animalSaveData.mounterID);
        }

        yield break;
    }

    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        // The flag makes repeated calls do nothing. baseAnimal's AfterLoadingFinished is also
        // guarded by its own flag.
        if (hasExecutedAfterLoadingFinished) yield break;

        this.baseAnimal.AfterLoadingFinished().MoveNext();

        if (this.inventory != null)
        {
            this.inventory.AfterLoadingFinished().MoveNext();
        }

        this.debuffModule.AfterLoadingFinished().MoveNext();
        this.animalSpecificDebuffModule.AfterLoadingFinished().MoveNext();
        this.healthConditionDebuffModule.AfterLoadingFinished().MoveNext();

        hasExecutedAfterLoadingFinished = true;

        yield break;
    }
    #endregion

    public string GetID()
    {
        return "AnimalWorld_" + this.id;
    }

    public int GetNumID()
    {
        return this.id;
    }

    public void OnPrepareDestroyDBItem()
    {
        // Leaving the organization and herd and dropping the rider before removal stops those
        // objects from keeping a reference to this animal.
        if (this.worldOrganization != null)
        {
            this.worldOrganization.RemoveAnimalMember(this);
        }

        if (this.herd != null)
        {
            this.herd.RemoveAnimal(this);
        }

        this.Unmount();
    }

    public void OnDestroyDBItem()
    {
        // Clears baseAnimal.worldAnimal as well as this side's reference.
        this.SetBaseAnimal(null);
    }

    public IInventoryView GetInventory()
    {
        return inventory;
    }

    public Sprite GetInventoryIcon()
    {
        return this.baseAnimal.GetPreviewSprite();
    }

    public string GetInventoryOwnerName()
    {
        return LocalizationManager.GetDisplayName(this.baseAnimal.animalName);
    }

    /// <summary>
    /// These explicit implementations pick the module by debuff type, so a caller reaches each one
    /// through the matching IDebuffModuleOwner interface.
    /// </summary>
    Debuffs.DebuffModule<Debuffs.AgentHealthConditionDebuffType> Debuffs.IDebuffModuleOwner<Debuffs.AgentHealthConditionDebuffType>.GetDebuffModule()
    {
        return healthConditionDebuffModule;
    }

    Debuffs.DebuffModule<Debuffs.AgentDebuffType> Debuffs.IDebuffModuleOwner<Debuffs.AgentDebuffType>.GetDebuffModule()
    {
        return debuffModule;
    }

    Debuffs.DebuffModule<Debuffs.AnimalDebuffType> Debuffs.IDebuffModuleOwner<Debuffs.AnimalDebuffType>.GetDebuffModule()
    {
        return animalSpecificDebuffModule;
    }

    public INotificationTarget GetNotificationTarget()
    {
        if (activeAnimal != null)
            return activeAnimal;
        return null;
    }

    public void SetWorldOrganization(WorldOrganization worldOrganization)
    {
        // The old organization drops this animal only when a new one replaces it; passing null
        // just clears the field below.
        if(this.worldOrganization != null && worldOrganization != null)
        {
            this.worldOrganization.RemoveAnimalMember(this);
        }

        if(this.activeAnimal != null)
        {
            // For a caravan family, the Eat need is zeroed and switched off. Any other
            // organization, or none, switches it back on. This happens only while an ActiveAnimal
            // exists.
            if(worldOrganization == null || !worldOrganization.baseOrganization.IsCaravanFamily())
            {
                this.activeAnimal.AIAgent.ToggleNeed(Needs.AgentNeedName.Eat, true);
            }
            else
            {
                this.activeAnimal.AIAgent.SetNeed(Needs.AgentNeedName.Eat, 0f);
                this.activeAnimal.AIAgent.ToggleNeed(Needs.AgentNeedName.Eat, false);
            }
        }

        this.worldOrganization = worldOrganization;
    }

    public void SetHerd(Herd inHerd)
    {
        // Only the ActiveAnimal is moved between herds. With no ActiveAnimal, just the reference
        // changes.
        if(this.herd != null && this.activeAnimal != null)
        {
            this.herd.RemoveActiveAnimal(this.activeAnimal);
        }

        this.herd = inHerd;

        if(this.herd == null)
        {
            return;
        }
        
        if(this.activeAnimal != null)
        {
            this.herd.AddActiveAnimal(this.activeAnimal);
        }
    }

    public bool HasActiveAnimal()
    {
        return this.activeAnimal != null;
    }

    public void SetBaseAnimal(BaseAnimal baseAnimal)
    {
        // Keeps the BaseAnimal back-link in step: null clears the old base's worldAnimal, and
        // otherwise the new base is pointed at this animal.
        if (baseAnimal == null)
        {
            this.baseAnimal.worldAnimal = null;
        }
        else
        {
            baseAnimal.worldAnimal = this;
        }

        this.baseAnimal = baseAnimal;
    }

    public ActiveOrganization GetActiveOrganization()
    {
        return worldOrganization?.activeOrganization;
    }

    public WorldOrganization GetWorldOrganization()
    {
        return worldOrganization;
    }

    public bool IsBeingMounted()
    {
        return mounter != null;
    }

    public void Mount(WorldNPC worldNpc)
    {
        // Refuses when the NPC already rides something or when this animal already has a rider.
        if(worldNpc.IsMounting() || IsBeingMounted()) return;

        this.mounter = worldNpc;
        this.mounter.SetMount(this);
    }

    public void Unmount()
    {
        if(this.mounter != null)
        {
            this.mounter.SetMount(null);
            this.mounter = null;
        }
    }

    public bool CanBeMounted()
    {
        // Kids cannot be ridden, and both the Body and Feet slots must hold equipment. The indexer
        // finds both keys because BaseAnimal seeds every slot at construction.
        return this.baseAnimal.animalAgeGroup != AnimalAgeGroup.Kid
            && this.baseAnimal.equipments[EquipmentSlot.Body] != null 
            && this.baseAnimal.equipments[EquipmentSlot.Feet] != null;
    }

    public WorldNPC GetMounter()
    {
        return mounter;
    }

    public void MarkDeadOnTryToReturn()
    {
        this.isDeadOnReturn = true;
    }

    public bool GetIsDeadOnReturn()
    {
        return this.isDeadOnReturn;
    }
    
    public void SetSpawnNotifyPosition(Vector3Int position)
    {
        this.spawnNotifyPosition = position;
    }
}
