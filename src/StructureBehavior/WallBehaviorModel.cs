/*
 * Shows a structure's stored content as a sprite drawn over it and keeps that sprite in step with
 * the structure's inventory. The constructor builds a child sprite GameObject and hooks
 * OnInventoryChange to the inventory's content-change event. OnInventoryChange picks the first
 * allowed resource with a positive amount and hands it to SetContentResource, which chooses the
 * sprite and calls RefreshSprite. Saving stores the chosen resource as JSON inside a
 * StructureBehaviorSaveData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior {
    [System.Serializable]
    public class WoodBlockBehaviorSaveData : ISerializableItem
    {
        public int contentResource;
        public bool usesLinkedSprite;

        public WoodBlockBehaviorSaveData() { }
    }

    public class WoodBlockBehavior : IStructureBehavior {

        private Structure parent;
        private GameObject topPartGO;
        private SpriteRenderer topPartSpriteRenderer;

        private Sprite contentSprite;
        private ResourceName contentResource;
        /// <summary>
        /// True while the content resource is uncountable; while it is set, inventory changes no
        /// longer replace the resource shown.
        /// </summary>
        private bool hasUncountableResource;

        public WoodBlockBehavior(Structure parent) {
            this.parent = parent;

            //Create gameobject and change renderer reference in the wall renderer
            topPartGO = new GameObject("Resource Sprite");
            topPartGO.transform.parent = parent.transform;
            Vector3 parentPos = parent.gameObject.transform.position;
            // Placed at the parent's position plus its graphics offset and 0.001 lower on z, and
            // parented to the structure's transform so it moves with it.
            topPartGO.transform.position = new Vector3(parentPos.x + parent.GetGraphicsOffset().x, parentPos.y + parent.GetGraphicsOffset().y, parentPos.z - 0.001f); 
            topPartSpriteRenderer = topPartGO.AddComponent<SpriteRenderer>();

            //Setup renderer
            topPartSpriteRenderer.sortingLayerName = "Content";
            // Reuses the structure renderer's material for the overlay.
            topPartSpriteRenderer.material = parent.GetSpriteRenderer().material;
            topPartSpriteRenderer.sortingOrder = 13;

            ((Inventory)parent.GetInventory()).OnInventoryContentChange.AddListener(OnInventoryChange);
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData data = new StructureBehaviorSaveData();
            WoodBlockBehaviorSaveData blockData = new WoodBlockBehaviorSaveData();
            blockData.contentResource = (int)contentResource;
            // usesLinkedSprite records the uncountable flag, but loading does not read it:
            // SetContentResource recomputes the flag from the resource definition.
            blockData.usesLinkedSprite = hasUncountableResource;
            data.behaviorSaveDataAsJSON = JsonUtility.ToJson(blockData);
            return data;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData) {
            StructureBehaviorSaveData data = (StructureBehaviorSaveData)saveData;
            // A null JSON string leaves the content unset until AfterLoadingFinished reads the
            // inventory again.
            if (data.behaviorSaveDataAsJSON != null)
            {
                WoodBlockBehaviorSaveData blockData = (WoodBlockBehaviorSaveData)JsonUtility.FromJson(data.behaviorSaveDataAsJSON, typeof(WoodBlockBehaviorSaveData));
                SetContentResource((ResourceName)blockData.contentResource);
            }

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData() { }

        public IEnumerator AfterLoadingFinished()
        {
            // Reads the inventory again after loading: a countable resource is replaced by
            // whatever the inventory now holds, while an uncountable one stays as loaded.
            OnInventoryChange();
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        private void OnInventoryChange() {
            // Once an uncountable resource is shown, this handler does nothing, so the sprite
            // stays on that resource even if the inventory empties.
            if (!hasUncountableResource) {
                bool foundResource = false;
                // Loops through the inventory and makes sure there's something to show
                foreach (KeyValuePair<ResourceName, Resource> entry in (parent.GetInventory() as Inventory).GetAllowedResourceContent())
                {
                    // The first entry with a positive amount wins, in the dictionary's enumeration
                    // order; if none is found, Undefined clears the sprite.
                    if (entry.Value.GetAmount() > 0)
                    {
                        SetContentResource(entry.Value.GetResourceName());
                        foundResource = true;
                        break;
                    }
                }
                if (!foundResource)
                {
                    SetContentResource(ResourceName.Undefined);
                }
            }
        }

        public void RefreshSprite()
        {
            topPartSpriteRenderer.sprite = contentSprite;
        }

        public void SetContentResource(ResourceName res) {
            contentResource = res;
            // The definition is looked up even for Undefined, so EconomyManager has to return a
            // definition for it.
            hasUncountableResource = EconomyManager.instance.GetResourceDefinition(res).uncountable;

            if (res == ResourceName.Undefined)
            {
                contentSprite = null;
            }
            else if (hasUncountableResource)
            {
                contentSprite = EconomyManager.instance.GetResourceDefinition(contentResource).mainIcon;
            }
            else
            {
                // Uses the last ground sprite: with four groundSprites, index 3 is chosen.
                contentSprite = EconomyManager.instance.GetGroundResourceSprite(contentResource, EconomyManager.instance.GetResourceDefinition(contentResource).groundSprites.Length - 1); //Use ground resource sprite to get the most stacked one available
            }

            RefreshSprite();
        }

        /// <summary>
        /// Only the inventory listener is removed here; the overlay GameObject is a child of the
        /// structure and is destroyed along with the structure's GameObject.
        /// </summary>
        public void OnDestroy() {
            ((Inventory)parent.GetInventory()).OnInventoryContentChange.RemoveListener(OnInventoryChange);
        }
        public void Occupy(AIAgent AIAgent) { }
        public void Leave(AIAgent AIAgent) { }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {

        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {

        }
    }
}
