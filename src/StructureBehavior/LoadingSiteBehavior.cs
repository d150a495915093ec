/*
 * Manages a loading site that holds goods for one reserved delivery at a time and reports how its
 * contents match that delivery. A delivery is bound through ReserveDelivery and released through
 * Free; both keep the delivery's reservedSite back-reference in step and fire
 * OnLoadingSiteDeliveryChanged. Inventory changes redraw one of four sprite sets, and resource add
 * and spend events play a drop or pickup sound chosen by resource type. Joining or leaving an
 * organization updates its loading-site list and makes it redistribute active deliveries. The
 * reservation is saved as the delivery's numeric ID, with -1 for none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior
{
    public class LoadingSiteEvent : UnityEvent<LoadingSiteBehavior>
    {

    }


    [System.Serializable]
    public class LoadingSiteBehaviorSaveData : ISerializableItem
    {
        public int reservedByDeliveryID;
    }

    public class LoadingSiteBehavior : IStructureBehavior
    {
        private Structure parent;
        /// <summary>
        /// The delivery this site is holding goods for, or null when the site is free; the sprite,
        /// validity and remaining-amount checks all read it.
        /// </summary>
        public Delivery reservedByDelivery = null;

        /// <summary>
        /// Null when the structure's inventory is not an Inventory; the constructor and
        /// AfterLoadingFinished check for that before subscribing.
        /// </summary>
        private Inventory parentInv = null;
        public LoadingSiteEvent OnLoadingSiteDeliveryChanged = null;

        public LoadingSiteBehavior(Structure parent)
        {
            this.parent = parent;
            parentInv = parent.GetInventory() as Inventory;

            if (parentInv != null)
            {
                parentInv.OnInventoryContentChange.AddListener(OnInventoryChange);
            }

            OnLoadingSiteDeliveryChanged = new LoadingSiteEvent();
        }


        public ISerializableItem Serialize()
        {
            LoadingSiteBehaviorSaveData behaviorSaveData = new LoadingSiteBehaviorSaveData();
            // -1 marks no reservation, and LoadSaveData checks for it.
            behaviorSaveData.reservedByDeliveryID = reservedByDelivery == null ? -1 : reservedByDelivery.GetNumID();

            return new StructureBehaviorSaveData
            {
                behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData)
            };
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            LoadingSiteBehaviorSaveData behaviorSaveData = JsonUtility.FromJson<LoadingSiteBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);

            if (behaviorSaveData.reservedByDeliveryID != -1)
            {
                // Resolved from the delivery database during LoadSaveData, so the lookup depends
                // on that database being loaded by then; the delivery's own reservedSite is not
                // set here.
                reservedByDelivery = EconomyManager.instance.deliveryDB.GetItemByID(behaviorSaveData.reservedByDeliveryID);
            }

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {

        }

        public IEnumerator AfterLoadingFinished()
        {
            if (parentInv != null)
            {
                // Subscribed here instead of in the constructor, so resources added or spent
                // before this call play no sound.
                parentInv.GetOnResourcesAddedEvent().AddListener(PlaySFXOnResourceAdded);
                parentInv.GetOnResourcesSpentEvent().AddListener(PlaySFXOnResourceRemoved);

            }
            // Draws the sprite once from the restored reservation and contents.
            OnInventoryChange();
            yield break;
        }
        public void PlaySFXOnResourceAdded(List<ResourceCostTuple> added)
        {
            ResourceType commonType = ResourceType.Undefined;
            bool common = true;
            // A lone money entry gets the coin sound; money mixed with other resources falls
            // through to the type check below.
            if (added.Count == 1 && added[0].first == ResourceName.Money)
            {
                parent.PlaySFX(new SFXData(SFXName.Drop_Coin));
            }
            else
            {
                foreach (ResourceCostTuple rnc in added)
                {
                    ResourceType type = EconomyManager.instance.GetResourceType(rnc.first);

                    // The first entry fixes the type, and any later entry of another type marks
                    // the set as mixed and ends the scan. An empty list leaves the type Undefined
                    // but still common, which reaches the general sound.
                    if (commonType == ResourceType.Undefined)
                    {
                        commonType = type;
                    }
                    else if (commonType != type)
                    {
                        common = false;
                        break;
                    }
                }

                if (common)
                {
                    if (commonType == ResourceType.Drink)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Drink));
                    }
                    else if (commonType == ResourceType.Equipment)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Equipment));
                    }
                    else if (commonType == ResourceType.Commodity)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Material));
                    }
                    else if (commonType == ResourceType.Material)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Material));
                    }
                    else if (commonType == ResourceType.Food)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Food));
                    }
                    else if (commonType == ResourceType.Potions)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_Drink));
                    }
                    else
                    {
                        parent.PlaySFX(new SFXData(SFXName.Drop_General));
                    }
                }
                else
                {
                    parent.PlaySFX(new SFXData(SFXName.Drop_General));
                }
            }
        }

        /// <summary>
        /// Mirrors PlaySFXOnResourceAdded for removals, using pickup sounds; the resource names
        /// come from the dictionary keys, so the amounts play no part.
        /// </summary>
        public void PlaySFXOnResourceRemoved(Dictionary<ResourceName, int> removed)
        {
            ResourceType commonType = ResourceType.Undefined;
            bool common = true;

            if (removed.Count == 1 && removed.ContainsKey(ResourceName.Money))
            {
                parent.PlaySFX(new SFXData(SFXName.Pickup_Coin));
            }
            else
            {
                foreach (KeyValuePair<ResourceName, int> rnp in removed)
                {
                    ResourceType type = EconomyManager.instance.GetResourceType(rnp.Key);

                    if (commonType == ResourceType.Undefined)
                    {
                        commonType = type;
                    }
                    else if (commonType != type)
                    {
                        common = false;
                        break;
                    }
                }

                if (common)
                {
                    if (commonType == ResourceType.Drink)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Drink));
                    }
                    else if (commonType == ResourceType.Equipment)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Equipment));
                    }
                    else if (commonType == ResourceType.Commodity)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Material));
                    }
                    else if (commonType == ResourceType.Material)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Material));
                    }
                    else if (commonType == ResourceType.Food)
                    {
                        parent.PlaySFX(new SFXData(SFXName.Pickup_Food));
                    }
                    else if (commonType == ResourceType.Potions)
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
                    parent.PlaySFX(new SFXData(SFXName.Pickup_General));
                }
            }
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void OnInventoryChange()
        {
            RefreshSprite();
        }

        public void RefreshSprite()
        {
            float ratio = parentInv.GetContentToCapacityRatio();

            // A negative ratio is treated as empty.
            if (ratio < 0)
            {
                ratio = 0;
            }

            // Set 1 is an empty reserved site, set 0 an empty free site, set 3 a reserved site
            // with nothing left to deliver, and set 2 any other site with content.
            if (ratio == 0 && reservedByDelivery != null)
            {
                parent.SetSetID(1);
                return;
            }
            else if (ratio == 0)
            {
                parent.SetSetID(0);
                return;
            }

            if (reservedByDelivery != null && GetRemainingDelivery().Count == 0)
            {
                parent.SetSetID(3);
            }
            else
            {
                parent.SetSetID(2);
            }
        }

        public void OnDestroy()
        {
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
            ((Inventory)parent.GetInventory()).GetOnResourcesAddedEvent().RemoveListener(PlaySFXOnResourceAdded);
            ((Inventory)parent.GetInventory()).GetOnResourcesSpentEvent().RemoveListener(PlaySFXOnResourceRemoved);
        }

        public void Occupy(AIAgent AIAgent)
        {
        }

        public void Leave(AIAgent AIAgent)
        {
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // The site is sorted into the list before active deliveries are redistributed over it.
            activeOrganization.loadingSites.Add(this);
            activeOrganization.SortLoadingSites();
            activeOrganization.DistributeActiveDeliveries();
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            activeOrganization.loadingSites.Remove(this);
            activeOrganization.DistributeActiveDeliveries();
        }

        public Structure GetStructure()
        {
            return parent;
        }

        public bool CanReserveDelivery()
        {
            return reservedByDelivery == null;
        }

        public void ReserveDelivery(Delivery delivery)
        {
            // A second reservation on an occupied site is ignored without notice; callers can test
            // CanReserveDelivery first.
            if (CanReserveDelivery())
            {
                reservedByDelivery = delivery;
                delivery.reservedSite = this;

                OnLoadingSiteDeliveryChanged.Invoke(this);
                RefreshSprite();
            }
        }

        public void Free()
        {
            // The delivery's back-reference is cleared only if it still points here, so a delivery
            // already reassigned to another site keeps that link. The event fires and the sprite
            // redraws even when nothing was reserved.
            if (reservedByDelivery?.reservedSite == this)
            {
                reservedByDelivery.reservedSite = null;
            }
            reservedByDelivery = null;

            OnLoadingSiteDeliveryChanged.Invoke(this);
            RefreshSprite();
        }

        public bool HasFullfilledDelivery()
        {
            return reservedByDelivery != null && GetRemainingDelivery().Count == 0;
        }

        public bool HasInvalidContent()
        {
            if (reservedByDelivery == null)
            {
                // With no reservation, anything at all in the inventory counts as invalid.
                return !parentInv.IsEmpty();
            }
            else
            {
                return GetInvalidContent().Count > 0;
            }
        }

        public Dictionary<ResourceName, int> GetRemainingDelivery()
        {
            if (reservedByDelivery == null)
            {
                return new Dictionary<ResourceName, int>();
            }

            Dictionary<ResourceName, int> remaining = new Dictionary<ResourceName, int>();
            foreach (var item in reservedByDelivery.deliveredResources)
            {
                // Example: a delivery of 5 wood with 3 free wood on the site leaves 2 remaining.
                // With 6 free wood the entry would be 0 and is omitted, so an empty result means
                // every listed amount is met.
                int freeAmount = parentInv.GetFreeResourceAmount(item.Key);
                int amountToAdd = Mathf.Max(0, item.Value - freeAmount);
                if (amountToAdd > 0)
                {
                    remaining.Add(item.Key, amountToAdd);
                }
            }
            return remaining;
        }

        public Dictionary<ResourceName, int> GetInvalidContent()
        {
            if (reservedByDelivery == null)
            {
                // Without a reservation, every existing resource amount is returned as invalid.
                return parent.GetInventory().GetExistingResourceContentAmounts();
            }

            Dictionary<ResourceName, int> validContent = reservedByDelivery.deliveredResources;
            Dictionary<ResourceName, int> invalid = new Dictionary<ResourceName, int>();
            foreach (var item in parentInv.GetExistingResourceContent())
            {
                // Only free amounts count. Example: 7 free wood against 5 required gives 2
                // invalid; a resource the delivery does not list counts in full, and zero results
                // are omitted.
                int invalidAmount = item.Value.GetFreeAmount();
                if (validContent.ContainsKey(item.Key))
                {
                    invalidAmount = Mathf.Max(0, invalidAmount - validContent[item.Key]);
                }
                if (invalidAmount > 0)
                {
                    invalid.Add(item.Key, invalidAmount);
                }
            }
            return invalid;
        }
    }
}
