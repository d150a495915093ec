/*
 * Tracks a crafting table's display state from three flags: whether its inventory holds anything,
 * whether it is switched on, and whether a prepared work resource is pending. It turns these flags
 * into one of three sprite sets on the parent structure. The inventory's content-change event
 * drives the content flag through OnInventoryChange, while ToggleActiveState and the work-state
 * setters change the other two. The flags and the work resource are written to JSON on save and
 * read back in LoadSaveData, and after a load the sprite is redrawn from them in
 * AfterLoadingFinished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    public class JewelcraftingTableBehavior : IStructureBehavior
    {
        private Structure parent;
        private bool hasContent = false;
        private bool isActive = false;
        private bool hasWorkState = false;
        /// <summary>
        /// Which resource the pending work state refers to; it only matters while hasWorkState is
        /// true, and RemoveWorkState leaves it as it is.
        /// </summary>
        private ResourceName workStateResource;

        public JewelcraftingTableBehavior(Structure parent)
        {
            this.parent = parent;
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.AddListener(OnInventoryChange);
        }
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();

            JewelcraftingTableBehaviorSaveData behaviorSaveData = new JewelcraftingTableBehaviorSaveData();
            behaviorSaveData.hasContent = hasContent;
            behaviorSaveData.isActive = isActive;
            behaviorSaveData.hasWorkState = hasWorkState;
            // The enum is stored as its integer value and cast back in LoadSaveData.
            behaviorSaveData.workStateResource = (int)workStateResource;
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            JewelcraftingTableBehaviorSaveData behaviorSaveData = (JewelcraftingTableBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(JewelcraftingTableBehaviorSaveData));

            hasContent = behaviorSaveData.hasContent;
            isActive = behaviorSaveData.isActive;
            hasWorkState = behaviorSaveData.hasWorkState;
            workStateResource = (ResourceName)behaviorSaveData.workStateResource;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {
            // Only the content flag is reset; the active and work-state flags keep whatever values
            // they already hold.
            hasContent = false;
        }

        public IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void ToggleActiveState(bool val)
        {
            isActive = val;
            RefreshSprite();
        }

        public bool IsActive()
        {
            return isActive;
        }

        public bool HasContent()
        {
            return hasContent;
        }

        public void RefreshSprite()
        {
           // Active has priority, so an active table shows set 2 even when it also holds content;
           // set 1 covers content or a pending work state, and set 0 an idle, empty table.
           if(isActive)
            {
                parent.SetSetID(2);
            }
            else if(hasContent || hasWorkState)
            {
                parent.SetSetID(1);
            }
            else
            {
                parent.SetSetID(0);
            }
        }

        public void OnUpdate()
        {

        }

        public void OnDestroy()
        {
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
        }


        private void OnInventoryChange()
        {
            // The flag is recomputed from scratch on each change and becomes true as soon as any
            // allowed resource has a positive amount, so an inventory with only zero entries
            // counts as empty.
            hasContent = false;
            foreach (KeyValuePair<ResourceName, Resource> rnc in (parent.GetInventory() as Inventory).GetAllowedResourceContent())
            {
                if (rnc.Value.GetAmount() > 0)
                {
                    hasContent = true;
                    break;
                }
            }
            RefreshSprite();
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
        }

        public bool HasWorkState()
        {
            return hasWorkState;
        }

        public bool HasWorkState(ResourceName workStateResource)
        {
            return hasWorkState && workStateResource == this.workStateResource;
        }

        /// <summary>
        /// Neither this nor RemoveWorkState redraws the sprite; the change shows on the next
        /// RefreshSprite call.
        /// </summary>
        public void SetWorkState(ResourceName preparedResource)
        {
            this.workStateResource = preparedResource;
            this.hasWorkState = true;
        }

        public void RemoveWorkState()
        {
            hasWorkState = false;
        }
    }
}
