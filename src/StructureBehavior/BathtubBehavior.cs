/*
 * Gives a bathtub structure a behavior whose only job is to report its localized structure name as
 * detail text. It keeps nothing to save, so Serialize returns an empty wrapper, and every load,
 * lifecycle and occupancy hook does nothing.
 */
using System.Collections;
using UnityEngine;

namespace StructureBehavior
{
    public class BathtubBehavior : IStructureBehavior,
        ISerializable //BathtubBehavior has no custom data to save. Just make it implement the saveable interface.    
    {
        private Structure parent;

        public string GetUIBehaviorDetailText()
        {
            // The detail text is just the structure's localized display name, with no state of its
            // own.
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public BathtubBehavior(Structure parent)
        {
            this.parent = parent;
        }

        public ISerializableItem Serialize()
        {
            // The wrapper's behavior JSON is never set, so the save system gets an entry with no
            // behavior data.
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            return structureBehaviorSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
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
            yield break;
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
