/*
 * Tracks who runs a storefront structure, which family owns it and how it was last opened, and
 * answers other systems' questions about whether the store is operating. Occupy and Leave set or
 * clear the occupier, and a per-role lookup table decides which agent roles may occupy the store.
 * Saving stores the occupier and the family as numeric IDs, with -1 for none. LoadSaveData
 * restores the plain flags, and BindSaveData turns the IDs back into an NPC or the caravan
 * manager, and an organization. The constructor subscribes to the inventory's transaction event so
 * that each transaction updates prices and quality on the parent, and OnDestroy unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace StructureBehavior
{
    [Serializable]
    public class StoreBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// -1 means no occupier; any other value is looked up first among NPCs, then the caravan
        /// manager is used.
        /// </summary>
        public int occupierID;
        public int owniningFamilyID;
        public bool hasRemainingInventoryFromYesterday;

        public bool isCaravanStore;
        /// <summary>
        /// Enum stored as an int and cast back on load.
        /// </summary>
        public int lastStorefrontOccupierType;/// <see cref="LastStorefrontOccupierType"/>

        public bool hasBeenOpenedByPrivate;
    }

    public class StoreBehavior : IStructureBehavior, ISerializable
    {
        protected Structure parent;
        protected Inventory parentInventory;

        #region Save Data
        protected AIAgent occupier;
        protected ActiveOrganization owningFamily;
        public bool hasRemainingInventoryFromYesterday;

        public bool isCaravanStore;
        /// <summary>
        /// Starts as NonePrivate, which IsStoreNotOpenedYet reads as not yet opened.
        /// </summary>
        private LastStorefrontOccupierType lastStorefrontOccupierType = LastStorefrontOccupierType.NonePrivate;///<see cref="LastStorefrontOccupierType"/>

        public bool hasBeenOpenedByPrivate;
        #endregion
        public StoreBehavior(Structure parent)
        {
            this.parent = parent;
            parentInventory = parent.GetInventory() as Inventory;
            if (parentInventory != null)
            {
                parentInventory.OnTransactionEvent.AddListener(OnTransaction);
            }
            // A CaravanOwner component on the structure marks a caravan store. LoadSaveData
            // overwrites this with the saved value.
            isCaravanStore = parent.GetComponent<CaravanOwner>() != null;
        }

        #region Save and Load
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            StoreBehaviorSaveData interBehaviorSaveData = new StoreBehaviorSaveData
            {
                occupierID = occupier == null ? -1 : occupier.GetNumID(),
                owniningFamilyID = owningFamily == null ? -1 : owningFamily.GetNumID(),
                hasRemainingInventoryFromYesterday = hasRemainingInventoryFromYesterday,
                isCaravanStore = isCaravanStore,
                lastStorefrontOccupierType = (int)lastStorefrontOccupierType,
                hasBeenOpenedByPrivate = hasBeenOpenedByPrivate,
            };
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(interBehaviorSaveData);
            //Save data as JSON
            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData loadedSaveData = (StructureBehaviorSaveData)saveData;
            StoreBehaviorSaveData interBehaviorSaveData = (StoreBehaviorSaveData)JsonUtility.FromJson(loadedSaveData.behaviorSaveDataAsJSON, typeof(StoreBehaviorSaveData));

            hasRemainingInventoryFromYesterday = interBehaviorSaveData.hasRemainingInventoryFromYesterday;
            isCaravanStore = interBehaviorSaveData.isCaravanStore;
            lastStorefrontOccupierType = (LastStorefrontOccupierType)interBehaviorSaveData.lastStorefrontOccupierType;
            hasBeenOpenedByPrivate = interBehaviorSaveData.hasBeenOpenedByPrivate;
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData loadedSaveData = (StructureBehaviorSaveData)saveData;
            StoreBehaviorSaveData interBehaviorSaveData = (StoreBehaviorSaveData)JsonUtility.FromJson(loadedSaveData.behaviorSaveDataAsJSON, typeof(StoreBehaviorSaveData));

            InitData();
            if (interBehaviorSaveData.occupierID != -1)
            {
                // Looks in the NPC database first. If no NPC matches, the caravan manager
                // singleton is used.
                occupier = NPCManager.instance.activeNPCDB.GetItemByID(interBehaviorSaveData.occupierID);
                if (occupier == null)
                {
                    // If the ID is not an NPC, the caravan manager is tried instead.
                    occupier = GetCaravanManager();
                }

                // An occupier that lacks the RunStorefront errand is dropped, so the store loads
                // unoccupied.
                if (occupier == null || occupier.HasErrand(ErrandType.RunStorefront) == false)
                {
                    occupier = null;
                    Debug.LogWarning("¡¡No aplicable unit to run store, fix this/inform Sam!!");
                }



            }
            if (interBehaviorSaveData.owniningFamilyID != -1)
            {
                // A saved family ID with no matching organization fails the assertion.
                owningFamily = GetOwningFamilyWithID(interBehaviorSaveData.owniningFamilyID);
                Assert.IsNotNull(owningFamily);
            }

            yield break;
        }
        #endregion

        /// <summary>
        /// Linear search over all organizations. Returns null when none has the ID.
        /// </summary>
        public ActiveOrganization GetOwningFamilyWithID(int numID)
        {
            foreach (ActiveOrganization org in OrganizationManager.instance.organizationDB)
            {
                if (org.GetNumID() == numID)
                {
                    return org;
                }
            }
            return null;
        }
        public void InitData()
        {

        }

        /// <summary>
        /// Call after all world objects have been created and placed.
        /// </summary>
        /// <returns></returns>
        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void RefreshSprite()
        {
            //None, not visual here.
        }

        public void OnDestroy()
        {
            if (parentInventory != null)
            {
                parentInventory.OnTransactionEvent.RemoveListener(OnTransaction);
            }

        }
        public void OnHourTick(uint hours)
        {
        }

        public AIAgent GetOccupier()
        {
            return occupier;
        }

        public bool IsOccupierAvailable()
        {
            return occupier != null;
        }

        public void Occupy(AIAgent newOccupier)
        {
            // The table is indexed by the role's enum value. A role whose entry is false is
            // logged, and the occupier stays unchanged.
            if (defaultStoreAIDescription[(int)newOccupier.AIAgentType.aiAgentRoleType])
            {
                occupier = newOccupier;

                // Any occupier other than the caravan manager sets hasBeenOpenedByPrivate and sets
                // the last occupier type to NonePrivate.
                if (newOccupier != null && false == (occupier is CaravanManager))
                {
                    lastStorefrontOccupierType = LastStorefrontOccupierType.NonePrivate;
                    hasBeenOpenedByPrivate = true;
                }
            }
            else
            {
                Logger.LogError("Non store occupier cannot occupy store! Occupying npc type: " + newOccupier.AIAgentType.aiAgentRoleType);
            }
        }

        /// <summary>
        /// Clears the occupier whatever agent is passed in.
        /// </summary>
        public void Leave(AIAgent currentOccupier)
        {
            //Hide sign and closes the store
            occupier = null;
        }



        #region Can?
        /// <summary>
        /// One entry per AIAgentRoleType value, in enum order, shared by Occupy and
        /// GetCanNPCBeStorefrontOccupier.
        /// </summary>
        readonly static bool[] defaultStoreAIDescription = { false, true, true, false, true, false, true, false, false, false, true, false, false, false, false, false, false, false, false, false, false, false, false };
        /// <summary>
        /// Static form of the same role check that Occupy uses.
        /// </summary>
        public static bool GetCanNPCBeStorefrontOccupier(AIAgentRoleType role)
        {
            return defaultStoreAIDescription[(int)role];
        }



        public bool IsOccupiedBySomethingOtherThanNPC()
        {
            // True for any occupier that is not an ActiveNPC, for example the caravan manager.
            return occupier != null && !(occupier is ActiveNPC);
        }
        public bool IsOccupiedByCaravan()
        {
            return occupier != null && occupier is CaravanManager;
        }

        public bool IsFamilyOrCaravanMerchant()
        {
            //Check if this is the official family merchant
            return IsFamilyMerchant() || IsOccupiedByCaravan();
        }

        /// <summary>
        /// Compares references: true only when the owning family's merchant NPC has this
        /// structure's inventory as its store inventory.
        /// </summary>
        public bool IsFamilyMerchant()
        {
            if (owningFamily != null)
            {
                NPCReference ownerMerchant = owningFamily.familyStore.merchantNPCReference;
                if (ownerMerchant != null)
                {
                    //Check if this is the official family merchant's store
                    return ownerMerchant.owningNPC.storeInventory == parent.GetInventory();
                }
            }

            return false;
        }



        /// <summary>
        /// Returns true if an agent actively runs this store. Or is ready to run this store and the store is empty. 
        /// This store may be owned by caravan but currently that caravan is not open and this store is empty to save space 
        /// but in order to be operational this requires a caravan that owns this store to get open.
        /// </summary>
        /// <returns></returns>
        public bool IsRunningOperational()
        {
            // No occupier, or an occupier that is not the caravan, counts as operational. A
            // caravan occupier counts only when the store inventory is empty and the caravan
            // manager has an open caravan.
            if (occupier != null)
            {
                if (IsOccupiedByCaravan() == true)
                {
                    //Family reference automatically should be null by.
                    //If belongs to caravan, then inventory must be null and the caravan that owns this is open
                    return parentInventory.IsEmpty() == true && ((CaravanManager)occupier).currentOpenCaravan != null;
                }
            }
            return true;
        }

        public bool IsRunningActively()
        {
            // Requires both an occupier and a non-empty inventory.
            return occupier != null && parentInventory.IsEmpty() == false;
        }

        #endregion

        public ActiveOrganization GetOwningFamilyReference()
        {
            return owningFamily;
        }

        public void SetFamilyOrCaravanOwner(Structure structure)
        {
            
            // A structure with a CaravanOwner hands this storefront to the caravan manager; any
            // other structure passes on its owning family. Zone demand is refreshed in both cases.
            CaravanOwner realCaravanOwner = structure.GetComponent<CaravanOwner>();
            if (realCaravanOwner != null)
            {
                Debug.Assert(parent == realCaravanOwner.storefront, "Object bad with " + realCaravanOwner);
                GetCaravanManager().AcquireNewStorefront(parent);
            }
            else
            {
                owningFamily = structure.GetOwningFamilyReference();
            }

            parent.GetOwningZone().zoneDemand.RefreshDemandRelatedToUpgrade();
        }

        /// <returns>Caravan object that this structure might be owned, if it isn't null, the storefront may run by different merchant and not this caravan.</returns>
        public CaravanManager GetCaravanManager()
        {
            // Always the global singleton, whichever structure asks.
            CaravanManager manager = CaravanManager.instance;

            return manager;
        }

        public void HandleOnFamilyOrOnCaravanIsRunOutOfMoney()
        {
            string merchantName = "null";
            // Captures the name before the merchant quits the errand. The message says "null" when
            // there is no occupier.
            if (occupier != null)
            {
                merchantName = occupier.GetFullName();
                occupier.QuitStoreMerchantErrand();
            }

            //make the merchant quit the location


            if (isCaravanStore)
            {
                // The message wording depends on isCaravanStore.
                Logger.LogUIImportantInfo($"The boardwalk does not have enough money to run the storefront {parent.GetStructureAsset().localizedStructureName}, and thus {merchantName} leaves.");
            }
            else
            {
                Logger.LogUIImportantInfo($"The family does not have enough money to run the storefront {parent.GetStructureAsset().localizedStructureName}, and thus {merchantName} leaves.");
            }
        }

        public bool HasBeenOpenedByPrivate()
        {
            return hasBeenOpenedByPrivate;
        }
        public bool HasBeenOpenedByCaravan()
        {
            return lastStorefrontOccupierType == LastStorefrontOccupierType.Boardwalk;
        }
        public bool HasBeenOpenedByFootTraveler()
        {
            return lastStorefrontOccupierType == LastStorefrontOccupierType.AdventurerParty;
        }
        public bool IsStoreNotOpenedYet()
        {
            return lastStorefrontOccupierType == LastStorefrontOccupierType.NonePrivate;
        }



        /// <summary>
        /// The parameters are not used; each transaction re-prices every product on the parent.
        /// </summary>
        private void OnTransaction(ActiveOrganization activeOrganization, ResourceName resourceName, int quantity)
        {
            //Update price, when items are repriced.
            parent.UpdatePriceAndQualityForEachProduct();
        }
    }

}
