/*
 * Tracks a rope walk's state: 0 empty, 1 rope put on, 2 set up. The state itself is used as the
 * structure's sprite set id, and the animation runs only at state 2. PutOnRope, FinishSettingUp
 * and Clear each set the state and redraw. The state is the only saved value and is shown again
 * once loading finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    [Serializable]
    public class RopeWalkBehaviorSaveData : ISerializableItem
    {
        public int state;
    }

    public class RopeWalkBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private int state;

        public RopeWalkBehavior(Structure parent)
        {
            this.parent = parent;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            RopeWalkBehaviorSaveData data = new RopeWalkBehaviorSaveData();
            data.state = state;
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(data);

            return saveData;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            RopeWalkBehaviorSaveData data = (RopeWalkBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(RopeWalkBehaviorSaveData));
            // The saved state is applied to the sprite later, in AfterLoadingFinished.
            state = data.state;
            yield break;
        }

        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public void InitData()
        {

        }

        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            RefreshSprite();
            yield break;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void PutOnRope()
        {
            state = 1;
            // Only putting the rope on plays a sound.
            parent.PlaySFX(new SFXData(SFXName.Cloth_Move, 0f, 0f, false));
            RefreshSprite();
        }

        public void FinishSettingUp()
        {
            state = 2;
            RefreshSprite();
        }

        public void Clear()
        {
            state = 0;
            RefreshSprite();
        }

        public bool HasRopeOn()
        {
            // States 1 and 2 both count as having a rope.
            return state > 0;
        }

        public void RefreshSprite()
        {
            // The sprite set id equals the state, so the structure needs at least three sets.
            parent.SetSetID(state);
            if (state == 2)
            {
                parent.ToggleAnimation(true);
            }
            else
            {
                parent.ToggleAnimation(false);
            }
        }

        public void OnDestroy()
        {
            
        }

        #region Not implemented
        public void Occupy(AIAgent AIAgent) { }
        public void Leave(AIAgent AIAgent) { }
        public void OnAddedToFamily(ActiveOrganization activeOrganization) { }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone) { }
        #endregion
    }
}
