/*
 * Well behavior with no saved state: Serialize returns an empty StructureBehaviorSaveData and
 * every load hook ends at once. Its one action is Toggle, which switches the parent structure's
 * set ID and plays a splash when turned on.
 */
using System.Collections;
using UnityEngine;

namespace StructureBehavior
{
    public class WellBehavior : IStructureBehavior
    {
        private Structure parent;

        public WellBehavior(Structure parent)
        {
            this.parent = parent;
        }

        public ISerializableItem Serialize()
        {
            return new StructureBehaviorSaveData();
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData) //No need to load anything, unless more data are added later.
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

        /// <summary>
        /// True sets set ID 1 and plays Water_SplashOut, while false goes back to set ID 0
        /// silently; repeated true calls replay the sound each time.
        /// </summary>
        public void Toggle(bool val) //Toggles the visual setID to a different sprite
        {
            if (val)
            {
                parent.SetSetID(1);
                parent.PlaySFX(new SFXData(SFXName.Water_SplashOut));
            }
            else
            {
                parent.SetSetID(0);
            }
        }

        public void RefreshSprite()
        {
        }

        public void OnDestroy()
        {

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
