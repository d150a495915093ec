/*
 * Counts work steps on a structure in processLevel and shows each step as the parent's sprite set
 * ID. Clear sets the level to 0 (empty), Load sets it to 1, and each Work plays the constructor's
 * sound and adds one. Every change goes through RefreshSprite, which sets the set ID to
 * processLevel. Only processLevel is saved, and after a load AfterLoadingFinished sets the set ID
 * from it through RefreshSprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace StructureBehavior
{
    [System.Serializable]
    public class MultiWorkStepBehaviorSaveData : ISerializableItem
    {
        [FormerlySerializedAs("woodProcessLvl")] public int processLevel;
    }

    public class MultiWorkStepBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private int processLevel;
        /// <summary>
        /// Sound passed in at construction and played on each Work call.
        /// </summary>
        private SFXData workSFXData;

        public MultiWorkStepBehavior(Structure parent, SFXData workSFXData)
        {
            this.parent = parent;
            processLevel = 0;
            this.workSFXData = workSFXData;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            MultiWorkStepBehaviorSaveData woodProcessingStructureBehaviorSaveData = new MultiWorkStepBehaviorSaveData();
            woodProcessingStructureBehaviorSaveData.processLevel = processLevel;
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(woodProcessingStructureBehaviorSaveData);
            return structureBehaviorSaveData;
        }
        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            MultiWorkStepBehaviorSaveData loadSaveData = (MultiWorkStepBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(MultiWorkStepBehaviorSaveData));
            processLevel = loadSaveData.processLevel;
            // Sets a set ID of processLevel + 1 during loading. AfterLoadingFinished then replaces
            // it with processLevel through RefreshSprite.
            parent.SetSetID(processLevel + 1);
            yield break;
        }
        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }
        public void InitData()
        {
            //No special init needed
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

        //=======================================================================
        //Actions

        public void Load()
        {
            // Overwrites any current level with 1 rather than adding to it.
            processLevel = 1; //Change sprite and state
            RefreshSprite();
        }
        public void Work()
        {
            parent.PlaySFX(workSFXData);
            // There is no upper bound; each call raises the level, and with it the set ID, by one,
            // for example from 1 to 2.
            processLevel++;
            RefreshSprite();
        }
        public void Clear()
        {
            processLevel = 0;
            RefreshSprite();
        }
        public bool IsEmpty()
        {
            // Only level 0 counts as empty.
            if (processLevel == 0) return true;
            return false;
        }
        public int GetWoodProcessLvl()
        {
            return processLevel;
        }
        public void RefreshSprite()
        {
            // The set ID equals the level directly: 0 when empty, 1 when loaded, then one more
            // after each Work.
            parent.SetSetID(processLevel);
        }
        public void OnDestroy()
        {
            //Nothing to do here
        }
        public void Occupy(AIAgent AIAgent)
        {
            //No specific occupy action
        }
        public void Leave(AIAgent AIAgent)
        {
            //No specific leave action
        }
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {

        }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {

        }
    }
}
