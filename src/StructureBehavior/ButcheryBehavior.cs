/*
 * Manages a butcher's table. It holds a reference to the animal carcass on the table and shows
 * that animal's first idle-left frame as an extra sprite. The constructor subscribes to the
 * structure inventory's content-change event and builds the sprite object. Every inventory change,
 * and every carcass added or removed, recomputes whether meat is inside and redraws. Only the
 * carcass is saved, as the animal's numeric ID or -1 for none, and it is resolved in BindSaveData.
 * AfterLoadingFinished then places and rotates the sprite for the structure's rotation and draws
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior
{
    [System.Serializable]
    public class ButcheryBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// The numeric ID of the carcass animal, or -1 when the table is empty.
        /// </summary>
        public int animalID;
    }

    public class ButchersTableBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private BaseAnimal activeAnimal; // The Animal to be Butchered
        private bool hasMeatInside; // if corpse is butchered remember that for display on the butchers table

        #region animal part display
        private GameObject topPartGO;
        private SpriteRenderer topPartSpriteRenderer;
        #endregion

        #region IStructureBehavior interface
        /// <summary>
        /// Subscribes to inventory changes here, so the meat flag follows the inventory for the
        /// table's lifetime; OnDestroy removes the listener.
        /// </summary>
        public ButchersTableBehavior(Structure parent)
        {
            this.parent = parent;
            ((Inventory)this.parent.GetInventory()).OnInventoryContentChange.AddListener(this.OnInventoryChange);

            // The sprite starts at zero offset; AfterLoadingFinished moves it for the structure's
            // rotation.
            topPartGO = new GameObject("Animal Sprite");
            topPartGO.transform.parent = parent.transform;

            topPartGO.transform.localPosition = new Vector3(0f, 0f, 0f);

            topPartSpriteRenderer = topPartGO.AddComponent<SpriteRenderer>();

            topPartSpriteRenderer.sortingLayerName = "Content";
            topPartSpriteRenderer.sortingOrder = 13;
            // Uses the corpse material so the carcass renders like other corpses.
            topPartSpriteRenderer.material = CorpseManager.instance.corpseMaterial;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData behaviorSaveData = new StructureBehaviorSaveData();

            ButcheryBehaviorSaveData butcheryBehaviorSaveData = new ButcheryBehaviorSaveData();

            if (this.activeAnimal != null)
            {
                butcheryBehaviorSaveData.animalID = this.activeAnimal.GetNumID();
            }
            else
            {
                // -1 marks no carcass; BindSaveData skips the lookup for it.
                butcheryBehaviorSaveData.animalID = -1;
            }

            behaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(butcheryBehaviorSaveData);

            return behaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData behaviorSaveData = (StructureBehaviorSaveData)saveData;
            ButcheryBehaviorSaveData butcheryBehaviorSaveData = (ButcheryBehaviorSaveData)JsonUtility.FromJson(behaviorSaveData.behaviorSaveDataAsJSON, typeof(ButcheryBehaviorSaveData));

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            ButcheryBehaviorSaveData butcheryBehaviorSaveData = (ButcheryBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(ButcheryBehaviorSaveData));

            // The animal is looked up by ID; for -1 the reference stays null.
            if(butcheryBehaviorSaveData.animalID != -1)
            {
                this.activeAnimal = AnimalManager.instance.baseAnimalDB.GetItemByID(butcheryBehaviorSaveData.animalID);
            }
            
            yield break;
        }

        public void InitData()
        {
        }

        public IEnumerator AfterLoadingFinished()
        {
            // placement and rotation of animal corpse sprite
            int rotation = this.parent.GetRotation();

            // Each of the four right-angle rotations gets its own offset and matching z-angle. Any
            // other rotation value keeps the constructor's zero offset.
            if(rotation == 0)
            {
                this.topPartGO.transform.localPosition = new Vector3(0.5f, 0.35f, -0.01f);
                this.topPartGO.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            else if(rotation == 90)
            {
                this.topPartGO.transform.localPosition = new Vector3(-0.25f, 0.65f, -0.01f);
                this.topPartGO.transform.localEulerAngles = new Vector3(0, 0, 90f);
            }
            else if (rotation == 180)
            {
                this.topPartGO.transform.localPosition = new Vector3(-0.5f, -0.1f, -0.01f);
                this.topPartGO.transform.localEulerAngles = new Vector3(0, 0, 180f);
            }
            else if (rotation == 270)
            {
                this.topPartGO.transform.localPosition = new Vector3(0.25f, -0.35f, -0.01f);
                this.topPartGO.transform.localEulerAngles = new Vector3(0, 0, 270f);
            }

            // Sets the meat flag from the loaded inventory and draws the table.
            this.OnInventoryChange();

            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }
        #endregion

        #region Butcher Behavior specific methods
        public void AddCarcass(BaseAnimal activeAnimal)
        {
            this.activeAnimal = activeAnimal;
            this.OnInventoryChange();
        }

        public void RemoveCarcass()
        {
            this.activeAnimal = null;
            this.OnInventoryChange();
        }

        public AnimalName GetCarcass()
        {
            // Throws when no carcass is present, so callers need HasCarcass first; GetCarcassAge
            // has the same precondition.
            return this.activeAnimal.animalName;
        }

        public AnimalAgeGroup GetCarcassAge()
        {
            return this.activeAnimal.animalAgeGroup;
        }

        public bool HasCarcass()
        {
            return this.activeAnimal != null;
        }
        #endregion

        #region StructureBehavior interface
        public void OnDestroy()
        {
            ((Inventory)this.parent.GetInventory()).OnInventoryContentChange.RemoveListener(this.OnInventoryChange);
        }

        public void RefreshSprite()
        {
            if (this.activeAnimal != null)
            {
                this.parent.SetSetID(1); // animalspos blocked setstate which shows "posses"

                // display dead animal body
                SpritesheetAnimation idleLeftSpritesheetAnimation;
                // The animal must have an IdleLeft animation; otherwise the out value is null and
                // the next line throws.
                activeAnimal.animations.TryGetValue(AnimalAnimStates.IdleLeft.ToString(), out idleLeftSpritesheetAnimation);
                // Frame 0 serves as a still image of the dead animal.
                topPartSpriteRenderer.sprite = idleLeftSpritesheetAnimation.keyFrames[0];
            }
            else if (this.hasMeatInside)
            {
                this.parent.SetSetID(1); // animalspos blocked setstate which shows "posses"

                // clear sprite so emptbutcher sprite can be seen
                topPartSpriteRenderer.sprite = null;
            }
            else
            {
                this.parent.SetSetID(0); // emptbutcher
                topPartSpriteRenderer.sprite = null;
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
        }
        #endregion

        private void OnInventoryChange()
        {
            // The inventory must be an Inventory and must list Meat among its allowed resources.
            // Any amount above 0 counts as meat inside.
            this.hasMeatInside = (this.parent.GetInventory() as Inventory).GetAllowedResourceContent()[ResourceName.Meat].GetAmount() > 0;

            RefreshSprite();
        }
    }
}
