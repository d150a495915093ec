/*
 * Tracks which NPC occupies a storefront and which organization owns it, and keeps the owner's
 * storeInventoryCollection, the MarketManager open/closed state and the structure's sprite set in
 * step with them. Occupy opens the store and records what kind of zone it sits in. Leave closes it
 * unless it was opened as a private store. Ownership is released once the inventory holds neither
 * free goods nor the owner's reservations; this is checked on leaving, on closing a private store
 * and whenever inventory is spent. After the market close hour, leftover goods are flagged, and
 * the next OnResourcesAdded trims them. On loading, LoadSaveData restores flags, BindSaveData
 * resolves saved IDs to objects, and AfterLoadingFinished re-registers the store and subscribes to
 * organization removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;

namespace StructureBehavior
{
    /// <summary>
    /// Save record written by Serialize and read by both LoadSaveData and BindSaveData; occupierID
    /// and owniningFamilyID hold -1 when there is no occupier or owner.
    /// </summary>
    [System.Serializable]
    public class StoreBehaviorSaveData : ISerializableItem
    {
        public int occupierID;
        public int owniningFamilyID;
        public bool hasRemainingInventoryFromYesterday;

        /// <summary>
        /// Carries isInCaravanZone; only BindSaveData reads it back.
        /// </summary>
        public bool isCaravanStore;
        /// <summary>
        /// Holds the StorefrontOccupierType as its int value.
        /// </summary>
        public int lastStorefrontOccupierType;

        public bool hasBeenOpenedByPrivate;
    }

    public class StoreBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// The numeric values are what is saved in lastStorefrontOccupierType, so renumbering them
        /// changes how existing saves are read back.
        /// </summary>
        public enum StorefrontOccupierType
        {
            Undefined = 0,
            Warehouse = 1,
            Caravan = 2,
            Market = 3,
            Private = 4
        }

        private Structure parent;

        /// <summary>
        /// Null means nobody is inside; together with hasBeenOpenedByPrivate this decides IsOpen.
        /// </summary>
        private AIAgent occupier = null;

        /// <summary>
        /// Current owner. Every change goes through SetOwningFamily so OnOwnerChanged fires, and
        /// callers remove the structure from the old owner's storeInventoryCollection before the
        /// change and add it to the new one afterwards.
        /// </summary>
        private ActiveOrganization activeOrganization;

        /// <summary>
        /// Set by an hour tick at or after market close while the owner still has goods here.
        /// Cleared when goods are next added (after the excess is dropped), when ownership is
        /// released, or when a caravan owner is set. While it is set, HasInventoryToSell returns
        /// false.
        /// </summary>
        private bool hasRemainingInventoryFromYesterday=false;

        /// <summary>
        /// True when the owning zone's behaviour is a CaravanMarketplaceBehavior; such stores keep
        /// their owner when the occupier changes or leaves.
        /// </summary>
        private bool isInCaravanZone = false;

        public OnActiveOrganizationChange OnOwnerChanged;
        private StorefrontOccupierType lastStorefrontOccupierType;
        /// <summary>
        /// Set when the store is occupied inside a zone that is not a warehouse, caravan or
        /// marketplace. The store then stays open after the occupier leaves, until
        /// TryClosePrivateStore runs.
        /// </summary>
        private bool hasBeenOpenedByPrivate;

        /// <summary>
        /// Subscribes to inventory spending and hour ticks and registers with MarketManager.
        /// OnOwnerChanged must exist before any SetOwningFamily call, because that method invokes
        /// it without a null check.
        /// </summary>
        public StoreBehavior(Structure parent)
        { 
            this.parent = parent;
            ((Inventory)parent.GetInventory()).OnInventoryResourcesSpent.AddListener(OnInventoryResourceRemoved);

            GameManager.instance.onHourTick.AddListener(OnHourTick);
            MarketManager.instance.OnStoreCreated(this);

            OnOwnerChanged = new OnActiveOrganizationChange();
        }

        /// <summary>
        /// The occupier and owner are stored by numeric ID, with -1 for none. The occupier's
        /// AIAgentType is cast to ActiveNPC to get that ID.
        /// </summary>
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            StoreBehaviorSaveData storeSaveData = new StoreBehaviorSaveData();
            
            if (occupier != null)
            {
                storeSaveData.occupierID = ((ActiveNPC)occupier.AIAgentType).GetNumID();
            }
            else
            {
                storeSaveData.occupierID = -1;
            }

            if(activeOrganization != null)
            {
                storeSaveData.owniningFamilyID = activeOrganization.GetNumID();
            }
            else
            {
                storeSaveData.owniningFamilyID = -1;
            }

            storeSaveData.hasRemainingInventoryFromYesterday = hasRemainingInventoryFromYesterday;
            storeSaveData.isCaravanStore = isInCaravanZone;
            storeSaveData.lastStorefrontOccupierType = (int)lastStorefrontOccupierType;
            storeSaveData.hasBeenOpenedByPrivate = hasBeenOpenedByPrivate;
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(storeSaveData);

            return saveData;
        }

        /// <summary>
        /// Restores only plain flags. The occupier and owner references are resolved later, in
        /// BindSaveData.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StoreBehaviorSaveData storeSaveData = (StoreBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(StoreBehaviorSaveData));
            hasRemainingInventoryFromYesterday = storeSaveData.hasRemainingInventoryFromYesterday;
            lastStorefrontOccupierType = (StorefrontOccupierType)storeSaveData.lastStorefrontOccupierType;
            hasBeenOpenedByPrivate = storeSaveData.hasBeenOpenedByPrivate;
            yield break;
        }

        /// <summary>
        /// Looks up the saved IDs in NPCManager's databases. A -1 skips the lookup and leaves the
        /// field null.
        /// </summary>
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            StoreBehaviorSaveData storeSaveData = (StoreBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(StoreBehaviorSaveData));
            if (storeSaveData.occupierID != -1)
            {
                occupier = NPCManager.instance.activeNPCDB.GetItemByID(storeSaveData.occupierID).AIAgent;
            }
                
            if (storeSaveData.owniningFamilyID != -1)
            {
                activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(storeSaveData.owniningFamilyID);
            }
            hasRemainingInventoryFromYesterday = storeSaveData.hasRemainingInventoryFromYesterday;
            isInCaravanZone = storeSaveData.isCaravanStore;

            yield break;
        }

        public void InitData()
        {
            
        }

        /// <summary>
        /// Re-adds an owned store to its owner's collection. An unowned store loses its leftover
        /// flag, and if it is also unoccupied, SetOwningFamily(null) still fires OnOwnerChanged
        /// with null.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            if(activeOrganization != null)
            {
                activeOrganization.storeInventoryCollection.AddTargetable(parent);
            }

            if (this.activeOrganization == null)
            {
                hasRemainingInventoryFromYesterday = false;
                
                if (this.occupier == null)
                {
                    SetOwningFamily(null);
                }
            }

            // This subscription is made here rather than in the constructor; OnDestroy removes it.
            NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnFamilyDiedOrRemoved);
    
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void RefreshSprite()
        {
        }

        /// <summary>
        /// Unsubscribes from every event, then drops the whole inventory for the owner at the
        /// structure's grid position, unregisters from MarketManager and leaves the owner's
        /// collection.
        /// </summary>
        public void OnDestroy()
        {
            NPCManager.instance.OnActiveOrganizationRemoved.RemoveListener(OnFamilyDiedOrRemoved);
            ((Inventory)parent.GetInventory()).OnInventoryResourcesSpent.RemoveListener(OnInventoryResourceRemoved);
            GameManager.instance.onHourTick.RemoveListener(OnHourTick);
            

            if (HasOwner())
            {
                ActiveOrganization owner = GetOwningOrganization();
                ((Inventory)parent.GetInventory()).DropFullInventory(owner, parent.GetPosInGrid(), false);
            }

            MarketManager.instance.OnStoreRemoved(this);

            if(activeOrganization != null)
            {
                activeOrganization.storeInventoryCollection.RemoveTargetable(parent);
            }
            
        }

        /// <summary>
        /// Classifies the zone by its behaviour type. The checks run in order, so the first
        /// matching type wins. Every branch except Private closes a store that is currently open as
        /// private.
        /// </summary>
        private void StoreLastStorefrontOccupierType()
        {
            Zone zone = GetStructure().GetOwningZone();
            if (zone?.GetZoneBehaviour() is WarehouseBehavior)
            {
                lastStorefrontOccupierType = StorefrontOccupierType.Warehouse;
                TryClosePrivateStore();
            }
            else if (zone?.GetZoneBehaviour() is CaravanMarketplaceBehavior)
            {
                lastStorefrontOccupierType = StorefrontOccupierType.Caravan;
                TryClosePrivateStore();
            }
            else if (zone?.GetZoneBehaviour() is MarketplaceBehavior)
            {
                lastStorefrontOccupierType = StorefrontOccupierType.Market;
                TryClosePrivateStore();
            }
            else if (zone != null)
            {
                lastStorefrontOccupierType = StorefrontOccupierType.Private;
                hasBeenOpenedByPrivate = true;
            }
            else
            {
                lastStorefrontOccupierType = StorefrontOccupierType.Undefined;
                TryClosePrivateStore();
            }
        }
        
        /// <summary>
        /// Records the occupier and classifies the zone. Outside caravan zones, ownership moves to
        /// the occupier's organization. Then the open sprite set is shown, the door sound plays and
        /// MarketManager is told the store is open.
        /// </summary>
        public void Occupy(AIAgent AIAgent)
        {
            this.occupier = AIAgent;
            StoreLastStorefrontOccupierType();

            if (!isInCaravanZone)
            {
                if(this.activeOrganization != null)
                {
                    this.activeOrganization.storeInventoryCollection.RemoveTargetable(parent);
                }

                // The occupier must belong to an organization, because the result is dereferenced
                // on the next line.
                SetOwningFamily(((ActiveNPC)this.occupier.AIAgentType).GetActiveOrganization());
                this.activeOrganization.storeInventoryCollection.AddTargetable(parent);
            }
                

            parent.SetSetID(1); // open store
            parent.PlaySFX(new SFXData(SFXName.DoorOpen_Wood, 0f, 0f, false));

            MarketManager.instance.OpenStore(this);
        }

        /// <summary>
        /// Private stores skip the close here and stay open. The occupier is cleared only if it is
        /// the agent that is leaving. Other agents heading here to buy are then interrupted.
        /// </summary>
        public void Leave(AIAgent AIAgent)
        {
            if (lastStorefrontOccupierType != StorefrontOccupierType.Private)
            {
                MarketManager.instance.CloseStore(this);
                parent.SetSetID(0); // close store    
            }

            // A different agent leaving does not clear the current occupier.
            if (this.occupier == AIAgent)
            {
                this.occupier = null;
            }

            
            parent.PlaySFX(new SFXData(SFXName.DoorClose_Wood, 0f, 0f, false));

            // Removing ownership

            if (!isInCaravanZone && !hasBeenOpenedByPrivate)
            {
                // Caravan stores keep their owner, and private stores release ownership through
                // TryClosePrivateStore instead.
                TryRemoveOwnershipFromNonCaravanStore();
            }

            InterruptApproaching(AIAgent);

            
        }

        /// <summary>
        /// Releases ownership when there is no owner, or when the inventory holds no free goods and
        /// nothing reserved by the owner. Otherwise the owner keeps the store so it can collect its
        /// goods.
        /// </summary>
        private void TryRemoveOwnershipFromNonCaravanStore()
        {
            if (this.activeOrganization == null || !HasInventoryReserverdOrRemainingLeft(this.activeOrganization))
            {
                if(this.activeOrganization != null)
                {
                    this.activeOrganization.storeInventoryCollection.RemoveTargetable(parent);
                }

                SetOwningFamily(null);
                this.hasRemainingInventoryFromYesterday = false;
            }
        }

        /// <summary>
        /// Interrupts every planned reserver, other than ignoreAgent, whose plan step is a purchase
        /// of resources, a build service or an animal. Entries with a null agent are skipped.
        /// </summary>
        private void InterruptApproaching(AIAgent ignoreAgent)
        {
            foreach (var plannedAgents in parent.GetPlannedReserversWithPlanStep())
            {
                if (plannedAgents.agent == null || plannedAgents.agent == ignoreAgent)
                    continue;
                AIActivity activity = plannedAgents.step?.activity;

                if (activity is ACPurchaseResources || activity is PurchaseBuildService || activity is ACPurchaseAnimal)
                {
                    plannedAgents.agent.InterruptCurrentPlan();
                }
            }
            
        }

        public AIAgent GetOccupier()
        {
            return occupier;
        }

        /// <summary>
        /// The organization argument is unused. Only the caravan flag is recomputed, from the
        /// owning zone, which must be non-null.
        /// </summary>
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            Zone owningZone = parent.GetOwningZone();
            isInCaravanZone = owningZone.GetZoneBehaviour() is CaravanMarketplaceBehavior;
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // In a caravan zone the flag is cleared after notifying the owner. Otherwise an
            // existing owner gets a contract for the free goods. Either way, a private store is
            // then closed.
            if (isInCaravanZone)
            {
                // If store is not market or workshop, owner is the one responsible to refill store with purchased items,and thus needs
                //  to be informed when caravan removed from him
                if (HasOwner())
                {
                    this.activeOrganization.OnCaravanStructureZoneRemoved(parent);
                }
                isInCaravanZone = false;
            }
            else if(this.activeOrganization != null)
            {
                CreateContractsOfCurrentResourcesToOwner(this.activeOrganization);
            }
            TryClosePrivateStore();
        }

        /// <summary>
        /// Reacts only when the removed organization is the current owner. The free goods are
        /// contracted to the ruling organization if there is one, and the store is then unowned.
        /// </summary>
        private void OnFamilyDiedOrRemoved(ActiveOrganization removedFamily)
        {
            if (removedFamily == this.activeOrganization)
            {
                this.activeOrganization.storeInventoryCollection.RemoveTargetable(parent);

                if(PlayerManager.instance.GetActiveRulingOrganization() != null)
                {
                    CreateContractsOfCurrentResourcesToOwner(PlayerManager.instance.GetActiveRulingOrganization());
                }

                SetOwningFamily(null);
            }
            
        }

        /// <summary>
        /// Reserves every resource with a positive free amount for the given organization in one
        /// ticket, and wraps that ticket in a GroundResourceContract targeting this structure. For
        /// example, 5 free bread and 0 free wood yield the single tuple (bread, 5). When nothing is
        /// free, no ticket or contract is created.
        /// </summary>
        private void CreateContractsOfCurrentResourcesToOwner(ActiveOrganization activeOrganization)
        {
            Inventory inventory = (Inventory)parent.GetInventory();
            var currentContent = inventory.GetExistingResourceContent();

            List<ResourceCostTuple> resourcesToContract = new List<ResourceCostTuple>();

            foreach (var resource in currentContent)
            {
                int freeAmount = resource.Value.GetFreeAmount();
                if(freeAmount > 0)
                {
                    resourcesToContract.Add(new ResourceCostTuple(resource.Key, freeAmount));
                }  
            }

            if (resourcesToContract.Count > 0)
            {
                ResourceTicket newTicket = inventory.ReserveResources(resourcesToContract, activeOrganization);
                GroundResourceContract contract = new GroundResourceContract()
                { 
                    target=parent, 
                    ticket = newTicket};
                activeOrganization.AddContract(contract);
            }
        }
        
        /// <summary>
        /// Sets the owner directly, for caravan stores. The previous owner receives a contract for
        /// the free goods and leaves the collection. The leftover flag is cleared, and a non-null
        /// new owner joins its collection. Passing null just releases the store.
        /// </summary>
        public void SetCaravanOwner(ActiveOrganization activeOrganization)
        {
            if (this.activeOrganization != null && activeOrganization != null)
            {
                // Replacing one owner with another is logged but still carried out.
                Logger.LogAllError("Overriding store family");
            }

            if(this.activeOrganization != null)
            {
                this.activeOrganization.storeInventoryCollection.RemoveTargetable(parent);

                CreateContractsOfCurrentResourcesToOwner(this.activeOrganization);
            }

            SetOwningFamily(activeOrganization);
            hasRemainingInventoryFromYesterday = false;

            if(this.activeOrganization != null)
            {
                this.activeOrganization.storeInventoryCollection.AddTargetable(parent);
            }

            
        }

        public int GetStructureID()
        {
            return parent.GetNumID();
        }

        public bool HasOwner()
        {
            return this.activeOrganization != null;
        }

        /// <summary>
        /// Inventory has resources reserved by the given owner or free content left
        /// </summary>
        private bool HasInventoryReserverdOrRemainingLeft(ActiveOrganization reserver)
        {
            Inventory inventory = (Inventory)parent.GetInventory();
            foreach (var reserveTicket in inventory.reservedResourceTickets)
            {
                if (ResourceTicketUtils.IsOfSame(reserveTicket.reserverOwner, reserver))
                {
                    return true;
                }
            }

            // Free content counts no matter who stocked it; only reservations are filtered by the
            // given reserver.
            var currentContent = inventory.GetExistingResourceContent();
            foreach (var resourceTuple in currentContent)
            {
                if (resourceTuple.Value.GetFreeAmount() > 0)
                {
                    return true;
                }
            }

            return false;
        }


        public Structure GetStructure()
        {
            return parent;
        }

        public ActiveOrganization GetOwningOrganization()
        {
            return this.activeOrganization;
        }

        /// <summary>
        /// Invokes OnOwnerChanged on every call, even when the owner is unchanged.
        /// </summary>
        private void SetOwningFamily(ActiveOrganization newOwningFamily)
        {
            this.activeOrganization = newOwningFamily;

            this.OnOwnerChanged.Invoke(newOwningFamily);
        }

        public void OnResourcesAdded(Dictionary<ResourceName,int> resourcesAdded, ActiveOrganization activeOrganization)
        {

            // Assumption: Caravan ownership can only be changed manually (SetCaravanOwner)
            if (hasRemainingInventoryFromYesterday)
            {
                List<ResourceCostTuple> resourcesToDrop = new List<ResourceCostTuple>();

                Inventory inventory = (Inventory)parent.GetInventory();
                var currentContent = inventory.GetExistingResourceContent();
                foreach (var resource in currentContent)
                {
                    int freeAmount = resource.Value.GetFreeAmount();
                    if (freeAmount > 0)
                    {
                        int keptAmount = 0;
                        // Only resources the adding organization still has in remainingSellDict
                        // are kept. For example, free 10, added 4 and remaining sell 5 give a kept
                        // amount of min(6, 5) = 5, so 5 are dropped. Resources missing from
                        // resourcesAdded count as 0 added.
                        if (activeOrganization.remainingSellDict.ContainsKey(resource.Key))
                        {
                            int moneyAdded;
                            resourcesAdded.TryGetValue(resource.Key, out moneyAdded);
                            keptAmount = Mathf.Min(freeAmount - moneyAdded, activeOrganization.remainingSellDict[resource.Key]);
                        }
                        
                        // Any resource not in remainingSellDict keeps 0 and is dropped entirely.
                        int dropAmount = freeAmount - keptAmount;
                        if (dropAmount > 0)
                        {
                            resourcesToDrop.Add(new ResourceCostTuple(resource.Key, dropAmount));
                        }
                    }
                }

                hasRemainingInventoryFromYesterday = false;


                if (resourcesToDrop.Count != 0)
                {
                    if (resourcesToDrop.Count != 0)
                    {
                        // Reserving and then spending takes the goods out of the inventory. The
                        // same list then becomes a trash pile at the structure's grid position.
                        ResourceTicket newTicket = inventory.ReserveResources(resourcesToDrop, activeOrganization);
                        inventory.SpendResources(newTicket);
                    }
                    EconomyManager.instance.DropTrashpile(resourcesToDrop, null, parent.GetPosInGrid(), activeOrganization, true, false);
                }
            }

            // Adding goods transfers ownership to the adding organization, moving the structure
            // between the old and new owners' collections.
            if (this.activeOrganization != activeOrganization)
            {
                if(this.activeOrganization != null)
                {
                    this.activeOrganization.storeInventoryCollection.RemoveTargetable(parent);
                }

                SetOwningFamily(activeOrganization);

                if(this.activeOrganization != null)
                {
                    this.activeOrganization.storeInventoryCollection.AddTargetable(parent);
                }
            }


            if (!isInCaravanZone)
            {
                SetOwningFamily(activeOrganization);
            }

        }


        /// <summary>
        /// Releases ownership after spending only when the store is owned, not private, unoccupied,
        /// outside a caravan zone, and holds no free goods or owner reservations.
        /// </summary>
        private void OnInventoryResourceRemoved(Dictionary<ResourceName, int> resourcesRemoved)
        {
            if(activeOrganization != null && !hasBeenOpenedByPrivate && !HasInventoryReserverdOrRemainingLeft(this.activeOrganization) && 
                this.occupier == null && !isInCaravanZone)
            {
                if (!isInCaravanZone)
                {
                    
                    if(this.activeOrganization != null)
                    {
                        this.activeOrganization.storeInventoryCollection.RemoveTargetable(parent);
                    }
                    

                    SetOwningFamily(null);
                }
                hasRemainingInventoryFromYesterday = false;
            }
        }

        /// <summary>
        /// Every tick whose hour is at or after marketsCloseHour qualifies; with a close hour of
        /// 18, ticks at 18 through 23 do. The leftover flag is set only once, while it is still
        /// false and the owner still has goods here.
        /// </summary>
        private void OnHourTick(uint hour, uint deltaHours)
        {
            int marketCloseHour = MarketManager.instance.marketData.marketsCloseHour;
            if(!hasRemainingInventoryFromYesterday && !isInCaravanZone && hour >= marketCloseHour && activeOrganization != null && 
                HasInventoryReserverdOrRemainingLeft(activeOrganization))
            {
                hasRemainingInventoryFromYesterday = true;
            }
            
            // A private store is closed on every such tick; TryClosePrivateStore does nothing for
            // non-private stores.
            if(hour >= marketCloseHour)
            {
                TryClosePrivateStore();
            }
        }

        /// <summary>
        /// Clears the private flag, closes the store in MarketManager, shows the closed sprite set
        /// and may release ownership.
        /// </summary>
        private void TryClosePrivateStore()
        {
            if (hasBeenOpenedByPrivate)
            {
                hasBeenOpenedByPrivate = false;
                MarketManager.instance.CloseStore(this);
                parent.SetSetID(0);
                TryRemoveOwnershipFromNonCaravanStore();
            }
        }

        /// <summary>
        /// True when any allowed resource other than Money has a free amount, and the store has no
        /// leftovers from the previous day.
        /// </summary>
        public bool HasInventoryToSell()
        {
            var structureInventory = parent.GetInventory();
            var inventory = structureInventory.GetAllowedResourceContent();
            bool hasSellableItems = false;
            // Check inventory has  resources it can sell
            foreach (var resource in inventory)
            {
                if (resource.Value.GetFreeAmount() > 0 && resource.Key != ResourceName.Money)
                {
                    hasSellableItems = true;
                    break;
                }
            }

            return hasSellableItems && !hasRemainingInventoryFromYesterday;
        }

        public bool HasRemainingInventoryFromYesterday()
        {
            return hasRemainingInventoryFromYesterday;
        }

        public bool HasBeenOpenedAsPrivate()
        {
            return hasBeenOpenedByPrivate;
        }

        /// <summary>
        /// A private store counts as open even with no occupier.
        /// </summary>
        public bool IsOpen()
        {
            return occupier != null || hasBeenOpenedByPrivate;
        }
    }
}
