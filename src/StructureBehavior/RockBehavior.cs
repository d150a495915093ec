/*
 * Gives a rock a random look variant and switches it between two sprite sets by season. It also
 * keeps the world's clay rock count in step with creation and destruction. The constructor
 * subscribes to the season tick and OnDestroy unsubscribes. Nothing is saved, so the variant is
 * drawn again each time the behavior is built.
 */
using System;

namespace StructureBehavior
{
    public class RockBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        private int variation;
        private int variationsTotal;

        public RockBehavior(Structure parent, int variations)
        {
            this.parent = parent;
            // Range with integers excludes the upper bound, so the variant is 0 to variations − 1.
            this.variation = UnityEngine.Random.Range(0, variations);
            variationsTotal = variations;
            GameManager.instance.onSeasonTick.AddListener(OnSeasonTickAction);
            if(parent.GetStructureAsset().structureName == StructureName.ClayRock)
            {
                WorldManager.instance.cachedClayRocksAmount++;
            }
        }

        #region ISerializableAPI
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            return saveData;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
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
            yield break;
        }
        #endregion
        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        /// <summary>
        /// Season 0 selects the first set and season 3 the second set, offset by the number of
        /// variants. Example: 3 variants, variant 1 gives set 1 in season 0 and set 4 in season 3.
        /// Other seasons keep the current set.
        /// </summary>
        public void OnSeasonTickAction(uint seasons, uint seasonsAdded)
        {
            if (seasons == 0)
            {
                parent.SetSetID(variation);
            }

            if (seasons == 3)
            {
                parent.SetSetID(variationsTotal + variation);
            }
        }

        public void RefreshSprite()
        {

        }

        public void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                GameManager.instance.onSeasonTick.RemoveListener(OnSeasonTickAction);
            }

            if (parent.GetStructureAsset().structureName == StructureName.ClayRock)
            {
                // Matches the increment in the constructor, so only clay rocks change the cached
                // count.
                WorldManager.instance.cachedClayRocksAmount--;
            }
        }

        #region Not implemented
        public void Occupy(AIAgent AIAgent) { }
        public void Leave(AIAgent AIAgent) { }
        public void OnAddedToFamily(ActiveOrganization activeOrganization) { }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone) { }
        #endregion
    }
}
