/*
 * Drives a storage structure's sprite set from its inventory and plays drop or pickup sounds when
 * resources move. The constructor hooks RefreshSprite to inventory content changes and
 * OnMinuteAction to the game's minute tick. AfterLoadingFinished adds the sound handlers, and
 * OnDestroy removes all of these listeners. With visualizeCapacity, the sprite set follows how
 * full the inventory is; otherwise an optional open state shows set 1 while open. Open starts a
 * 20-minute countdown that OnMinuteAction runs down until Close is called, and both the flag and
 * the timer are saved, so a reload resumes the countdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    public class StandardStorageBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// Persisted open flag and minutes left, restored directly into the behavior by
        /// LoadSaveData.
        /// </summary>
        public bool isOpen;
        public float openTimer;
    }

    public class StandardStorageBehavior : IStructureBehavior, ISerializable
    {
        Structure parent;
        /// <summary>
        /// Cached cast of the parent's inventory. When it is null, none of the inventory listeners
        /// are attached here.
        /// </summary>
        Inventory parentInv;

        /// <summary>
        /// Fill-level mode. When true, RefreshSprite ignores the open state entirely.
        /// </summary>
        bool visualizeCapacity;
        bool hasOpenState;
        #region Save Data
        bool isOpen;
        /// <summary>
        /// Minutes left until the storage closes automatically. 0 means no countdown is running.
        /// </summary>
        float openTimer;
        #endregion

        public StandardStorageBehavior(Structure parent, bool visualizeCapacity, bool hasOpenState)
        {
            this.parent = parent;
            this.visualizeCapacity = visualizeCapacity;
            this.hasOpenState = hasOpenState;

            parentInv = parent.GetInventory() as Inventory;
            if (parentInv != null)
            {
                // Refreshes on every content change, so the fill-level sprite stays current.
                parentInv.OnInventoryContentChange.AddListener(RefreshSprite);
            }

            // Stays subscribed until OnDestroy removes it.
            GameManager.instance.onMinuteTick.AddListener(OnMinuteAction);
        }

        #region Save and Load
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData()
            {
                behaviorSaveDataAsJSON = JsonUtility.ToJson(new StandardStorageBehaviorSaveData()
                {
                    isOpen = isOpen,
                    openTimer = openTimer
                })
            };
            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData loadedSaveData = (StructureBehaviorSaveData)saveData;
            StandardStorageBehaviorSaveData interBehaviorSaveData = (StandardStorageBehaviorSaveData)JsonUtility.FromJson(loadedSaveData.behaviorSaveDataAsJSON, typeof(StandardStorageBehaviorSaveData));
            // Restores the state without refreshing the sprite. AfterLoadingFinished applies it.
            isOpen = interBehaviorSaveData.isOpen;
            openTimer = interBehaviorSaveData.openTimer;
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }
        #endregion

        public void InitData()
        {

        }

        /// <summary>
        /// Call after all world objects have been created and placed.
        /// </summary>
        /// <returns></returns>
        public IEnumerator AfterLoadingFinished()
        {
            if (parentInv != null)
            {
                // Sound listeners are attached here rather than in the constructor. OnDestroy
                // removes them together with the content-change listener.
                parentInv.GetOnResourcesAddedEvent().AddListener(PlaySFXOnResourceAdded);
                parentInv.GetOnResourcesSpentEvent().AddListener(PlaySFXOnResourceRemoved);
            }

            RefreshSprite();

            yield break;
        }

        public void PlaySFXOnResourceAdded(List<ResourceCostTuple> added)
        {
            ResourceType consensusResourceType = ResourceType.Undefined;
            bool hasConsensus = true;
            // A lone Money entry plays the coin sound. Money mixed with other resources goes
            // through the type-consensus path below.
            if (added.Count == 1 && added[0].first == ResourceName.Money)
            {
                parent.PlaySFX(new SFXData(SFXName.Drop_Coin, 0, 0, false)); ;
            }
            else
            {
                // The first resource's type sets the consensus, and any different type ends the
                // loop with the general sound. Example: food and food gives Drop_Food; food and
                // drink gives Drop_General. An empty list leaves the type Undefined, which also
                // ends in Drop_General.
                foreach (ResourceCostTuple amound in added)
                {
                    ResourceType currResourceType = EconomyManager.instance.GetResourceType(amound.first);
                    if (consensusResourceType == ResourceType.Undefined)
                    {
                        consensusResourceType = currResourceType;
                    }
                    else if (consensusResourceType != currResourceType)
                    {
                        hasConsensus = false;
                        break;
                    }
                }
                if (hasConsensus)
                {
                    if (consensusResourceType == ResourceType.Drink)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Drink, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Equipment)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Equipment, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Commodity)
                    {
                        // Commodity and Material share the material sound.
                        parent.PlaySFX(new SFXData(SFXName.Drop_Material, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Material)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Material, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Food)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Food, 0, 0, false));
                    }
                    else if(consensusResourceType == ResourceType.Potions)
                    {
                        // Potions reuse the drink sound.
                        parent.PlaySFX(new SFXData(SFXName.Drop_Drink, 0, 0, false));
                    }
                    else
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_General, 0, 0, false));
                    }

                }
                else
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_General, 0, 0, false));
                }
            }
        }

        /// <summary>
        /// Same consensus rules as PlaySFXOnResourceAdded, but it reads the keys of a dictionary
        /// and plays Pickup sounds.
        /// </summary>
        public void PlaySFXOnResourceRemoved(Dictionary<ResourceName, int> removed)
        {
            ResourceType consensusResourceType = ResourceType.Undefined;
            bool hasConsensus = true;
            // A count of 1 together with a Money key means money is the only resource removed.
            if (removed.Count == 1 && removed.ContainsKey(ResourceName.Money))
            {
                parent.PlaySFX(new SFXData(SFXName.Pickup_Coin, 0, 0, false));
            }
            else
            {
                foreach (var amound in removed)
                {
                    ResourceType currResourceType = EconomyManager.instance.GetResourceType(amound.Key);
                    if (consensusResourceType == ResourceType.Undefined)
                    {
                        consensusResourceType = currResourceType;
                    }
                    else if (consensusResourceType != currResourceType)
                    {
                        hasConsensus = false;
                        break;
                    }
                }
                if (hasConsensus)
                {
                    if (consensusResourceType == ResourceType.Drink)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Drink, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Equipment)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Equipment, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Commodity)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Material, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Material)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Material, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Food)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Food, 0, 0, false));
                    }
                    else if (consensusResourceType == ResourceType.Potions)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Drink, 0, 0, false));
                    }
                    else
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_General, 0, 0, false));
                    }
                }
                else
                {
                    parent.PlaySFX(new SFXData(SFXName.Pickup_General, 0, 0, false));
                }
            }
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void RefreshSprite()
        {
            if (visualizeCapacity)
            {
                // Content-to-capacity ratio. Negative values are clamped to 0 just below.
                float fill = (parent.GetInventory() as Inventory).GetContentToCapacityRatio();

                if (fill < 0f)
                {
                    fill = 0f;
                }


                // A ratio of 0 with a non-empty inventory still shows set 1, so any content is
                // visible. Set 0 is kept for a truly empty inventory.
                if (fill == 0)
                {
                    if (parent.GetInventory().IsEmpty())
                    {
                        parent.SetSetID(0);
                    }
                    else
                    {
                        parent.SetSetID(1);
                    }
                }
                else if (fill >= 1)
                {
                    // Full or over capacity shows the last sprite set.
                    parent.SetSetID(parent.GetNumAnimations() - 1);
                }
                else
                {
                    // Example with 5 sprite sets: fill 0.1 gives 1+(int)0.4 = 1, fill 0.5 gives
                    // 1+2 = 3, and fill 0.99 gives 1+3 = 4. Partial fills map to sets 1 to N-1.
                    parent.SetSetID(1 + (int)(fill * (parent.GetNumAnimations() - 1)));
                }
            }
            else
            {
                // Set 1 appears only when the structure supports an open state and is open.
                if (hasOpenState && isOpen)
                {
                    parent.SetSetID(1);
                }
                else
                {
                    parent.SetSetID(0);
                }
            }
        }

        public void OnDestroy()
        {
            // Each unsubscribe is guarded, in case the game manager or the parent is already gone.
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteAction);
            }
            if (parent != null)
            {

                // Fetches the inventory from the parent again instead of using the cached
                // parentInv.
                Inventory parentInventory = parent.GetInventory() as Inventory;
                if (parentInventory != null)
                {
                    parentInventory.OnInventoryContentChange.RemoveListener(RefreshSprite);
                    parentInventory.GetOnResourcesAddedEvent().RemoveListener(PlaySFXOnResourceAdded);
                    parentInventory.GetOnResourcesSpentEvent().RemoveListener(PlaySFXOnResourceRemoved);
                }
                
            }

        }

        public bool HasOpenState()
        {
            return hasOpenState;
        }
        public void Open()
        {
            // Opening while already open does not reset the timer.
            if (hasOpenState && isOpen==false)
            {
                isOpen = true;
                openTimer = 20;
                RefreshSprite();
            }
        }
        public void Close()
        {
            // The timer is cleared even without an open state, so a pending countdown cannot
            // trigger Close again.
            openTimer = 0;
            if (hasOpenState && isOpen)
            {
                isOpen = false;
                RefreshSprite();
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
            // Only altars placed in shrine zones register with the clergy manager.
            if(parent.GetStructureAsset().structureName== StructureName.Altar)
            {
                Zone ownZone = parent.GetOwningZone();
                if(ownZone.GetZoneBehaviour() is ZoneBehaviors.ShrineBehavior)
                {
                    ClergyManager.instance.AddAltar(parent);

                }
                
            }
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            if(parent.GetStructureAsset().structureName == StructureName.Altar)
            {
                if(oldZone.GetZoneBehaviour() is ZoneBehaviors.ShrineBehavior)
                {
                    ClergyManager.instance.RemoveAltar(parent);

                }
            }
        }
        public void OnMinuteAction(uint minutes, uint minutesPassed)
        {
            // Example: with openTimer at 20, ticks of 15 and 15 minutes leave 5 and then -10, and
            // Close then resets the timer to 0 and shows set 0.
            if(openTimer>0)
            {
                openTimer -= minutesPassed;
                if(openTimer<=0)
                {
                    Close();
                }
            }
        }
    }
}
