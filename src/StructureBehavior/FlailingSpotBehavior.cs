/*
 * Tracks which grain sits on a flailing spot and how far it has been worked, and maps that to a
 * sprite set. Inventory change events pick the active grain and move the level between -1, meaning
 * empty, and 0 when grain first arrives, while Work advances the level one step at a time. Every
 * change goes through RefreshSprite, which lays out set IDs in blocks of five per grain. Grain and
 * level are saved as integers, and the sprite is reapplied after loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace StructureBehavior
{
    [System.Serializable]
    public class FlailingSpotBehaviorSaveData : ISerializableItem
    {
        public int activeResource;
        public int flailingLvl;
    }

    public class FlailingSpotBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private ResourceName activeResource;
        /// <summary>
        /// -1 marks an empty spot; 0 and above count the Work calls since grain arrived.
        /// </summary>
        private int flailingLvl = -1;

        public FlailingSpotBehavior(Structure parent)
        {
            this.parent = parent;

            flailingLvl = -1;

            ((Inventory)parent.GetInventory()).OnInventoryContentChange.AddListener(OnInventoryChange);
        }

        // Serializing
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            FlailingSpotBehaviorSaveData flailingSpotSaveData = new FlailingSpotBehaviorSaveData();

            flailingSpotSaveData.activeResource = (int)this.activeResource;
            flailingSpotSaveData.flailingLvl = this.flailingLvl;

            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(flailingSpotSaveData);

            return saveData;
        }

        // Loading
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            FlailingSpotBehaviorSaveData flailingSpotSaveData = (FlailingSpotBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(FlailingSpotBehaviorSaveData));

            this.activeResource = (ResourceName)flailingSpotSaveData.activeResource;
            this.flailingLvl = flailingSpotSaveData.flailingLvl;
            yield return null;
        }

        // Binding
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield return null;
        }

        public void InitData()
        {

        }

        public IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            yield return null;
        }

        /// <summary>
        /// Base per grain plus level: Rye at level 2 gives 11 + 2 = 13. A grain not listed gives 0,
        /// the empty set, whatever the level.
        /// </summary>
        int GetSetID(ResourceName resource, int lvl)
        {
            if (resource == ResourceName.Wheat)
                return 1 + lvl;
            else if (resource == ResourceName.Oat)
                return 6 + lvl;
            else if (resource == ResourceName.Rye)
                return 11 + lvl;
            else if (resource == ResourceName.Barley)
                return 16 + lvl;
            else if (resource == ResourceName.Rice)
                return 21 + lvl;

            return 0;
        }

        public string GetUIBehaviorDetailText()
        {
            string s = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);

            // The "Filled with" label is a fixed English string, not a localized key.
            if (!IsEmpty())
                s += "\r\n Filled with: " + LocalizationManager.GetDisplayName(this.activeResource);

            return s;
        }

        public void Work()
        {
            // Each call advances one level and redraws at once.
            flailingLvl++;
            RefreshSprite();
        }

        public bool IsEmpty()
        {
            return flailingLvl == -1;
        }

        public void RefreshSprite()
        {
            // The empty case ignores activeResource, which may still hold the last grain.
            if (flailingLvl == -1)
            {
                parent.SetSetID(0);
                return;
            }

            parent.SetSetID(GetSetID(activeResource, flailingLvl));
        }

        public void OnDestroy()
        {
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
        }

        public void Occupy(AIAgent AIAgent)
        {

        }

        public void Leave(AIAgent AIAgent)
        {

        }

        #region NotImplemented
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // Nothing to do yet
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // Nothing to do yet
        }
        #endregion

        private void OnInventoryChange()
        {
            IInventoryView inventory = parent.GetInventory();
            bool containsResource = false;

            // Check if there is any resource
            foreach (KeyValuePair<ResourceName, Resource> resource in inventory.GetAllowedResourceContent())
            {
                if (resource.Value.GetAmount() > 0)
                {
                    containsResource = true;
                    this.activeResource = resource.Key;
                    break;
                }
            }

            // Update lvl
            if (!containsResource)
            {
                // With no grain left, the spot resets to empty.
                this.flailingLvl = -1;
            }
            else
            {
                // Grain arriving on an empty spot starts at level 0; adding more to a spot already
                // being worked keeps its level.
                if (this.flailingLvl == -1)
                    this.flailingLvl = 0;
            }

            RefreshSprite();

            // The detail text is refreshed only when this structure is the highlighted one.
            if (parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }
    }
}
