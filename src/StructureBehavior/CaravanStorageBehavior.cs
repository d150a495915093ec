/*
 * Links a structure's inventory to its sprite, its sound effects and an owning organization. The
 * constructor subscribes RefreshSprite to inventory content changes. The add and spend sound
 * handlers are only attached in AfterLoadingFinished, and OnDestroy detaches all three. The owner
 * is saved as a numeric ID, with -1 for none, and is resolved again in BindSaveData. On
 * destruction an owned storage drops its whole inventory for the owner. Changing the owner first
 * reserves the current free stock for the previous owner as a ground contract.
 */
namespace StructureBehavior
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    public class CaravanStorageBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// Structure this behavior serves; the source of its inventory, sprite sets, sound
        /// playback, grid position and ID.
        /// </summary>
        private Structure parent;

        /// <summary>
        /// Cached by the constructor. It is null when the structure's inventory is not an
        /// Inventory, and the listener hookups are then skipped.
        /// </summary>
        private Inventory parentInv;

        /// <summary>
        /// Null means the storage is unowned. Serialize writes that case as ID -1.
        /// </summary>
        private ActiveOrganization owner;

        public CaravanStorageBehavior(Structure parent)
        {
            this.parent = parent;
            // The "as" cast gives null instead of throwing when the inventory is some other
            // IInventory type.
            parentInv = parent.GetInventory() as Inventory;

            if (parentInv != null)
            {
                // Only the sprite listener is attached here. The sound listeners are attached
                // later, in AfterLoadingFinished.
                parentInv.OnInventoryContentChange.AddListener(this.RefreshSprite);
            }
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData data = new StructureBehaviorSaveData();
            CaravanStorageBehaviorSaveData innerData = new CaravanStorageBehaviorSaveData();
            if (owner != null)
            {
                innerData.ownerID = owner.GetNumID();
            }
            else
            {
                // -1 is the "no owner" marker that BindSaveData later passes to the organization
                // lookup.
                innerData.ownerID = -1;
            }
            // The behavior-specific data is nested as a JSON string inside the generic
            // structure-behavior wrapper.
            data.behaviorSaveDataAsJSON = JsonUtility.ToJson(innerData);

            return data;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // No restore happens in this pass. The owner is resolved in BindSaveData.
            yield break;
        }

        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData data = saveData as StructureBehaviorSaveData;
            // Unwraps the JSON string written by Serialize.
            CaravanStorageBehaviorSaveData innerData = (CaravanStorageBehaviorSaveData) JsonUtility.FromJson(data.behaviorSaveDataAsJSON, typeof(CaravanStorageBehaviorSaveData));

            // Looks up the saved ID in the organization database. What an ID of -1 returns is
            // decided by GetItemByID.
            owner = NPCManager.instance.activeOrganizationDB.GetItemByID(innerData.ownerID);
            yield break;
        }

        public void InitData()
        {

        }

        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            if (parentInv != null)
            {
                // Sound handlers are attached only here, once loading has finished, and are
                // removed in OnDestroy.
                parentInv.GetOnResourcesAddedEvent().AddListener(this.PlaySFXOnResourceAdded);
                parentInv.GetOnResourcesSpentEvent().AddListener(this.PlaySFXOnResourceRemoved);
            }
            // Brings the sprite in line with the restored inventory.
            RefreshSprite();
            yield break;
        }

        /// <summary>
        /// Plays one drop sound for a batch of added resources. A lone Money entry gives the coin
        /// sound. Otherwise, if every entry maps to the same ResourceType, that type picks the
        /// sound. Example: two Food entries give Drop_Food, while one Food and one Drink entry give
        /// Drop_General. An empty list leaves sfxType Undefined and falls through to Drop_General.
        /// </summary>
        public void PlaySFXOnResourceAdded(List<ResourceCostTuple> added)
        {
            ResourceType sfxType = ResourceType.Undefined;
            bool plays_single_sfx = true;

            // The coin shortcut applies only when Money is the sole entry. Money mixed with other
            // resources goes through the type check.
            if (added.Count == 1)
            {
                if (added[0].first == ResourceName.Money)
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_Coin));
                    return;
                }
            }

            // Stops at the first entry whose type differs from the first type recorded.
            foreach (ResourceCostTuple resource in added)
            {
                ResourceType resourceType = EconomyManager.instance.GetResourceType(resource.first);

                // An entry whose type is Undefined leaves sfxType unset, so the next entry's type
                // is taken as the reference.
                if (sfxType == ResourceType.Undefined)
                {
                    sfxType = resourceType;
                }
                else if (sfxType != resourceType)
                {
                    plays_single_sfx = false;
                    break;
                }
            }

            if (plays_single_sfx)
            {
                if (sfxType == ResourceType.Drink)
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_Drink));
                }
                else if (sfxType == ResourceType.Equipment)
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_Equipment));
                }
                else if (sfxType == ResourceType.Commodity)
                {
                    // Commodity and Material share the material drop sound.
                    parent.PlaySFX(new SFXData(SFXName.Drop_Material));
                }
                else if (sfxType == ResourceType.Material)
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_Material));
                }
                else if (sfxType == ResourceType.Food)
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_Food));
                }
                else if (sfxType == ResourceType.Potions)
                {
                    // Potions reuse the drink drop sound.
                    parent.PlaySFX(new SFXData(SFXName.Drop_Drink));
                }
                else
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_General));
                }
            }
            else
            {
                // Mixed resource types give the general sound.
                parent.PlaySFX(new SFXData(SFXName.Drop_General));
            }
        }

        /// <summary>
        /// Pickup counterpart of PlaySFXOnResourceAdded with the same choice rules. The input here
        /// is a dictionary keyed by resource, so the coin check tests for the Money key.
        /// </summary>
        public void PlaySFXOnResourceRemoved(Dictionary<ResourceName, int> removed)
        {
            ResourceType sfxType = ResourceType.Undefined;
            bool plays_single_sfx = true;

            // The coin pickup sound applies only when Money is the only key.
            if (removed.Count == 1 && removed.ContainsKey(ResourceName.Money))
            {
                parent.PlaySFX(new SFXData(SFXName.Pickup_Coin));
                return;
            }

            foreach (KeyValuePair<ResourceName, int> resource in removed)
            {
                ResourceType resourceType = EconomyManager.instance.GetResourceType(resource.Key);

                if (sfxType == ResourceType.Undefined)
                {
                    sfxType = resourceType;
                }
                else if (sfxType != resourceType)
                {
                    plays_single_sfx = false;
                    break;
                }
            }

            if (plays_single_sfx)
            {
                if (sfxType == ResourceType.Drink)
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_Drink));
                }
                else if (sfxType == ResourceType.Equipment)
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_Equipment));
                }
                else if (sfxType == ResourceType.Commodity)
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_Material));
                }
                else if (sfxType == ResourceType.Material)
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_Material));
                }
                else if (sfxType == ResourceType.Food)
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_Food));
                }
                else if (sfxType == ResourceType.Potions)
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_Drink));
                }
                else
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_General));
                }
            }
            else
            {
                // Mixed resource types give the general pickup sound.
                parent.PlaySFX(new SFXData(SFXName.Pickup_General));
            }
        }


        public string GetUIBehaviorDetailText()
        {
            // Shows the localized name of the structure's asset.
            return LocalizationManager.GetDisplayName(this.parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// Chooses the sprite set from how full the inventory is. Set 0 is used only for a truly
        /// empty inventory, and sets 1 up to GetNumAnimations()-1 are used for growing fill.
        /// Example with 5 animations: a ratio of 0.1 gives 1+(int)0.4 = 1, 0.5 gives 1+(int)2.0 =
        /// 3, 0.99 gives 1+(int)3.96 = 4, and 1.0 or more gives 4.
        /// </summary>
        public void RefreshSprite()
        {
            // The inventory is fetched again here rather than read from parentInv.
            Inventory inventory = parent.GetInventory() as Inventory;
            if (inventory == null)
            {
                return;
            }
            float ratio = inventory.GetContentToCapacityRatio();
            // Negative ratios are clamped to zero, so they take the empty-or-nearly-empty branch.
            if (ratio < 0.0f)
            {
                ratio = 0.0f;
            }

            if (ratio == 0.0f)
            {
                // A ratio of 0 with some content still present still shows set 1, so the sprite
                // never looks empty while items remain.
                if (parent.GetInventory().IsEmpty())
                {
                    parent.SetSetID(0);
                }
                else
                {
                    parent.SetSetID(1);
                }
            }
            else if (ratio >= 1.0f)
            {
                parent.SetSetID(parent.GetNumAnimations() - 1);
            }
            else
            {
                int chosenIndex = 1 + (int)(ratio * ((float)(parent.GetNumAnimations()) - 1));
                parent.SetSetID(chosenIndex);
            }
        }

        public void OnUpdate()
        {

        }

        public void OnDestroy()
        {
            // The inventory is fetched again, and every listener attached in the constructor and
            // in AfterLoadingFinished is removed before anything is dropped.
            if (parent != null)
            {
                Inventory parentInv = parent.GetInventory() as Inventory;
                if (parentInv != null)
                {
                    parentInv.OnInventoryContentChange.RemoveListener(this.RefreshSprite);
                    parentInv.GetOnResourcesAddedEvent().RemoveListener(this.PlaySFXOnResourceAdded);
                    parentInv.GetOnResourcesSpentEvent().RemoveListener(this.PlaySFXOnResourceRemoved);
                    // Only owned storage drops its contents, and it hands them to the owner at the
                    // structure's grid cell.
                    if (HasOwner() == true)
                    {
                        ActiveOrganization owningFamily = GetOwningFamily();
                        parentInv.DropFullInventory(owningFamily, parent.GetPosInGrid(), false);
                    }
                }
            }
        }

        public void Occupy(AIAgent AIAgent)
        {
        }

        public void Leave(AIAgent AIAgent)
        {
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // Tells the owner that this caravan structure is leaving its zone. Nothing happens
            // when there is no owner.
            if (HasOwner() == true)
            {
                owner.OnCaravanStructureZoneRemoved(parent);
            }
        }

        /// <summary>
        /// Reserves the free amount of every allowed resource for the current owner and registers
        /// the reservation as a ground contract that targets this structure. Entries with no free
        /// amount are skipped. Example: free amounts of 3 and 0 give one tuple of 3. When nothing
        /// is free, no ticket or contract is created.
        /// </summary>
        private void CreateContractsOfCurrentResourcesToOwner()
        {
            Dictionary<ResourceName, Resource> currentResources = parentInv.GetAllowedResourceContent();

            List<ResourceCostTuple> resourceReservationData = new List<ResourceCostTuple>();

            foreach (KeyValuePair<ResourceName, Resource> resourcePair in currentResources)
            {
                int currentAmountOfResource = resourcePair.Value.GetFreeAmount();

                if (currentAmountOfResource > 0)
                {
                    resourceReservationData.Add(new ResourceCostTuple(resourcePair.Key, currentAmountOfResource));
                }
            }

            if (resourceReservationData.Count > 0)
            {
                // The ticket is issued to the owner that is current at the time of the call.
                ResourceTicket resourceTicket = parentInv.ReserveResources(resourceReservationData, owner);
                GroundResourceContract groundResourceContract = new GroundResourceContract();
                groundResourceContract.target = parent;
                groundResourceContract.ticket = resourceTicket;

                owner.AddContract(groundResourceContract);
            }
        }

        /// <summary>
        /// Replaces the owner. Replacing one owner with another logs an error but still goes ahead.
        /// Contracts are created before the field changes, so the stock is reserved for the
        /// outgoing owner, and this also happens when the new owner is null.
        /// </summary>
        public void SetCaravanOwner(ActiveOrganization newOwner)
        {
            if (owner != null && newOwner != null)
            {
                Logger.LogAllError("Overriding caravan storage owner");
            }

            if (owner != null)
            {
                CreateContractsOfCurrentResourcesToOwner();
            }

            owner = newOwner;
        }

        public ActiveOrganization GetOwningFamily()
        {
            return owner;
        }

        public bool HasOwner()
        {
            // HasOwner is the check used by OnDestroy and OnRemovedFromFamily before they touch
            // the owner.
            return owner != null;
        }

        public Structure GetStructure()
        {
            return parent;
        }

        public int GetStructureID()
        {
            // Reports the parent structure's numeric ID.
            return parent.GetNumID();
        }
    }
}
