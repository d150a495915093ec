/*
 * Tracks whether an anvil structure is in use and shows the icon of the resource being worked as a
 * sprite above it. StartWorking and StopWorking are the only methods that change the state at
 * runtime, and each rejects a call that would not change it. The state is saved as JSON nested
 * inside a generic StructureBehaviorSaveData wrapper. LoadSaveData restores only the fields, so
 * the icon reappears only once AfterLoadingFinished runs after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    //This behavior shows what someone crafting something will be putting together
    [System.Serializable]
    public class AnvilBehaviorSaveData : ISerializableItem
    {
        public bool used;
        /// <summary>
        /// Holds the ResourceName enum as its integer value; Serialize and LoadSaveData cast it in
        /// each direction.
        /// </summary>
        public int resourceOnAnvil;
    }

    public class AnvilBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private bool used;

        private GameObject topPartGO;

        private SpriteRenderer topPartSpriteRenderer;
        private ResourceName resourceOnAnvil;

        public AnvilBehavior(Structure parent)
        {
            this.parent = parent;
            // The sprite object is created in the constructor and parented to the structure, so it
            // follows the structure's transform.
            topPartGO = new GameObject("Resource Sprite");
            topPartGO.transform.parent = parent.transform;
            Vector3 originalPosition = parent.gameObject.transform.position;
            // Starts from the parent position plus its graphics offset, adds small x and y nudges,
            // and lowers z by 0.001.
            topPartGO.transform.position = new Vector3(originalPosition.x + parent.GetGraphicsOffset().x + .05f, originalPosition.y + parent.GetGraphicsOffset().y + .1f, originalPosition.z - .001f);
            topPartSpriteRenderer = topPartGO.AddComponent<SpriteRenderer>();
            topPartSpriteRenderer.sortingLayerName = "Content";
            topPartSpriteRenderer.sortingOrder = 13;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            AnvilBehaviorSaveData anvilBehaviorSaveData = new AnvilBehaviorSaveData();
            anvilBehaviorSaveData.used = used;
            anvilBehaviorSaveData.resourceOnAnvil = (int)resourceOnAnvil;
            // The anvil fields are stored as a JSON string inside the wrapper rather than as
            // wrapper fields.
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(anvilBehaviorSaveData);
            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Assumes saveData is a StructureBehaviorSaveData whose JSON was produced by
            // Serialize; any other type makes the cast fail.
            AnvilBehaviorSaveData behaviorSaveData =
                (AnvilBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON,
                    typeof(AnvilBehaviorSaveData));
            used = behaviorSaveData.used;
            // The sprite is not touched here; AfterLoadingFinished sets it from these restored
            // values.
            resourceOnAnvil = (ResourceName)behaviorSaveData.resourceOnAnvil;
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
            if (used)
            {
                // When not used, the sprite is left as it is, which is unset for a newly built
                // renderer.
                topPartSpriteRenderer.sprite = EconomyManager.instance.GetResourceIcon(resourceOnAnvil);
            }

            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public bool StartWorking(ResourceName resource)
        {
            // Returns false without changing anything if a resource is already on the anvil.
            if (!IsEmpty())
            {
                return false;
            }

            used = true;
            resourceOnAnvil = resource;
            topPartSpriteRenderer.sprite = EconomyManager.instance.GetResourceIcon(resourceOnAnvil);
            return true;
        }

        public bool StopWorking()
        {
            // Only the used flag and sprite are cleared; resourceOnAnvil keeps its last value
            // until the next StartWorking.
            if (IsEmpty())
            {
                return false;
            }

            used = false;
            topPartSpriteRenderer.sprite = null;
            return true;
        }

        public bool IsEmpty()
        {
            // Emptiness depends only on used, so a leftover resourceOnAnvil does not count.
            return !used;
        }

        public void RefreshSprite()
        {
        }

        public void OnDestroy()
        {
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
    }
}
