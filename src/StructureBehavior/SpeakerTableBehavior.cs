/*
 * Keeps an on/off state for a table structure and shows it by switching the structure's sprite
 * set, and can also run its animation. ToggleActiveState stores the flag and calls RefreshSprite.
 * Loading restores only the flag, and the visuals are applied in AfterLoadingFinished once the
 * world is placed. When the table joins or leaves an organization, the zone's behavior decides
 * whether it is registered with the clergy manager (church or chapel), the public hearing manager
 * (city hall) or neither.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace StructureBehavior
{
    [Serializable]
    public class SpeakerTableBehaviorSaveData : ISerializableItem
    {
        /// <summary>
        /// The only persisted state. Whether the active state is animated comes from the
        /// constructor instead.
        /// </summary>
        public bool isActive;
    }

    //Idle active table structure

    public class SpeakerTableBehavior : IStructureBehavior, ISerializable
    {
        Structure parent;

        /// <summary>
        /// Fixed at construction. When true, the active state also starts the parent's animation
        /// and the idle state stops it.
        /// </summary>
        bool activeStateIsAnimated;
        bool isActive;

        public SpeakerTableBehavior(Structure parent, bool activeStateIsAnimated)
        {
            this.activeStateIsAnimated = activeStateIsAnimated;
            this.parent = parent;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData
            {
                behaviorSaveDataAsJSON = JsonUtility.ToJson(new SpeakerTableBehaviorSaveData
                {
                    isActive = isActive,
                })
            };
            return saveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            StructureBehaviorSaveData loadedSaveData = (StructureBehaviorSaveData)saveData;
            // Restores only the flag. The sprite is not refreshed here; that happens in
            // AfterLoadingFinished.
            SpeakerTableBehaviorSaveData interBehaviorSaveData = (SpeakerTableBehaviorSaveData)JsonUtility.FromJson(loadedSaveData.behaviorSaveDataAsJSON, typeof(SpeakerTableBehaviorSaveData));
            isActive = interBehaviorSaveData.isActive;
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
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
            // Applies the loaded flag to the visuals now that the parent structure is placed in
            // the world.
            RefreshSprite();

            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// Every call refreshes the visuals, even when the value is unchanged.
        /// </summary>
        public void ToggleActiveState(bool val)
        {
            isActive = val;
            RefreshSprite();
        }

        public bool IsActive()
        {
            return isActive;
        }

        public void RefreshSprite()
        {
            if (isActive)
            {
                // Sprite set 1 is the active look and set 0 the idle look.
                parent.SetSetID(1);
                if (activeStateIsAnimated)
                {
                    parent.ToggleAnimation(true);
                }

            }
            else
            {
                parent.SetSetID(0);
                if (activeStateIsAnimated)
                {
                    parent.ToggleAnimation(false);
                }

            }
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
            Zone homeZone = parent.GetOwningZone();
            // Church and chapel zones register with the same manager. Zones of any other type
            // register the table nowhere.
            if (homeZone.GetZoneBehaviour() is ZoneBehaviors.ChurchBehavior || homeZone.GetZoneBehaviour() is ZoneBehaviors.ChapelBehavior)
            {
                ClergyManager.instance.AddSpeakerTableToServiceArea(parent, homeZone);
            }
            else if (homeZone.GetZoneBehaviour() is ZoneBehaviors.CityHallBehavior)
            {
                PublicHearingManager.instance.AddPublicHearingSpeakingTable(parent);
            }
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // Mirrors OnAddedToFamily, but tests the zone passed in instead of the parent's
            // current owning zone.
            if (oldZone.GetZoneBehaviour() is ZoneBehaviors.ChurchBehavior || oldZone.GetZoneBehaviour() is ZoneBehaviors.ChapelBehavior)
            {
                ClergyManager.instance.RemoveSpeakerTableToServiceArea(parent, oldZone);
            }
            else if (oldZone.GetZoneBehaviour() is ZoneBehaviors.CityHallBehavior)
            {
                PublicHearingManager.instance.RemovePublicHearingSpeakingTable(parent);
            }
        }
    }
}
