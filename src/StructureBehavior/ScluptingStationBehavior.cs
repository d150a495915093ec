/*
 * Shows a chosen resource's sprite on top of a station structure and limits which resource the
 * station may produce. SetProduceContext records the resource, takes the first linked sprite from
 * its definition and pushes it to a child SpriteRenderer through RefreshSprite.
 * RemoveProduceContext clears the restriction and the sprite. CanProduceContext accepts any
 * resource until a restriction is set, and after that accepts only that resource. Serialize and
 * LoadSaveData round-trip the restriction as JSON, and loading rebuilds the sprite the same way so
 * the overlay matches the saved choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    //This is basic version without any variations. 
    public class ScluptingStationBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// Owning structure. Its transform anchors the overlay and its asset name feeds the UI
        /// text.
        /// </summary>
        Structure parent;

        #region Save Data
        #endregion
        /// <summary>
        /// Overlay object created in the constructor and parented to the structure, so it moves
        /// with it.
        /// </summary>
        GameObject topPartGO;
        SpriteRenderer topPartSpriteRenderer;

        /// <summary>
        /// Sprite shown by the overlay. It is null when no restriction is set, which leaves the
        /// renderer blank.
        /// </summary>
        Sprite contentSprite;
        /// <summary>
        /// Meaningful only while hasRestrictedContentResource is true. RemoveProduceContext leaves
        /// the old value here, and the false flag makes it ignored.
        /// </summary>
        ResourceName restrictedContentResource;
        bool hasRestrictedContentResource;

        public ScluptingStationBehavior(Structure parent)
        {
            this.parent = parent;
            topPartGO = new GameObject("Resource Sprite");
            topPartGO.transform.parent = parent.transform;
            Vector3 realParentPos = parent.gameObject.transform.position;
            // Places the overlay at the structure's graphics offset, at a z 0.001 lower than the
            // structure.
            topPartGO.transform.position = new Vector3(realParentPos.x + parent.GetGraphicsOffset().x, realParentPos.y + parent.GetGraphicsOffset().y, realParentPos.z - 0.001f);
            topPartSpriteRenderer = topPartGO.AddComponent<SpriteRenderer>();
            topPartSpriteRenderer.sortingLayerName = "Content";
            // Renders with the same material as the structure's own sprite.
            topPartSpriteRenderer.material = parent.GetSpriteRenderer().material;
            topPartSpriteRenderer.sortingOrder = 13;
        }

        #region Save and Load
        public ISerializableItem Serialize()
        {
            // The resource enum is stored as an int next to its flag, so both fields are needed to
            // tell "no restriction" apart from a restriction to the first enum value.
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData
            {
                behaviorSaveDataAsJSON = JsonUtility.ToJson(new StatueCraftingStationBehaviorSaveData
                {
                    restrictedContentResource = (int)restrictedContentResource,
                    hasRestrictedContentResource = hasRestrictedContentResource,
                })
            };
            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData loadedSaveData = (StructureBehaviorSaveData)saveData;

            // If the JSON is null, nothing is restored and the constructor defaults stay: no
            // restriction and an empty overlay.
            if (loadedSaveData.behaviorSaveDataAsJSON != null)
            {
                StatueCraftingStationBehaviorSaveData interBehaviorSaveData = (StatueCraftingStationBehaviorSaveData)JsonUtility.FromJson(loadedSaveData.behaviorSaveDataAsJSON, typeof(StatueCraftingStationBehaviorSaveData));

                restrictedContentResource = (ResourceName)interBehaviorSaveData.restrictedContentResource;
                hasRestrictedContentResource = interBehaviorSaveData.hasRestrictedContentResource;

                if (hasRestrictedContentResource)
                {
                    // Uses only index 0 of linkedSprites, the same lookup as SetProduceContext.
                    contentSprite = EconomyManager.instance.GetResourceDefinition(restrictedContentResource).linkedSprites[0];
                }

                // Runs even without a restriction, so the renderer reflects the loaded state in
                // both cases.
                RefreshSprite();
            }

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
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void RefreshSprite()
        {
            topPartSpriteRenderer.sprite = contentSprite;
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

        public bool CanProduceContext(ResourceName produceContextResource)
        {
            // Example: with no restriction any resource returns true. After SetProduceContext(X),
            // only X returns true until RemoveProduceContext is called.
            return !hasRestrictedContentResource || produceContextResource == restrictedContentResource;
        }
        public void SetProduceContext(ResourceName produceContextResource)
        {
            hasRestrictedContentResource = true;
            restrictedContentResource = produceContextResource;
            // Derives the overlay sprite from the resource definition, so the visual always
            // follows the restriction just set.
            contentSprite = EconomyManager.instance.GetResourceDefinition(restrictedContentResource).linkedSprites[0];
            RefreshSprite();
        }
        public void RemoveProduceContext()
        {
            hasRestrictedContentResource = false;
            // Clearing the sprite blanks the overlay. The stale resource value is ignored because
            // the flag is now false.
            contentSprite = null;
            RefreshSprite();
        }
    }
}
