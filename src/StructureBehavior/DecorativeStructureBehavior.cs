/*
 * Behavior for purely decorative structures: it keeps no state, so every lifecycle, occupancy and
 * zone hook is empty and its only output is the localized structure name for the UI. Serialize
 * still returns an empty StructureBehaviorSaveData, so these structures save through the same
 * wrapper as other behaviors.
 */
using System.Collections;
using ZoneBehaviors;

namespace StructureBehavior
{
    public class DecorativeStructureBehavior : IStructureBehavior
    {
        private Structure parent;
        public DecorativeStructureBehavior(Structure parent)
        {
            this.parent = parent;
        }
        public ISerializableItem Serialize()
        {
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
        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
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

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization,Zone oldZone)
        {
            
        }
    }
}
