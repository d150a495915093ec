/*
 * Holds a fishing rod's state and turns each state change into a splash sound and a sprite set on
 * the parent structure. The state is saved as an integer and restored directly, so loading plays
 * no sound and sets no sprite here. IsAdjacentToWater checks the four neighbouring map cells for
 * water terrain.
 */
using System.Collections;
using UnityEngine;

namespace StructureBehavior
{
    public class FishingRodBehaviorSaveData
    {
        /// <summary>
        /// The enum value as an int, cast back to FishingRodState on load.
        /// </summary>
        public int state;
    }

    public class FishingRodBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;
        FishingRodState state;

        public FishingRodBehavior(Structure parent)
        {
            this.parent = parent;
        }

        // Serializing
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            FishingRodBehaviorSaveData fishingRodSaveData = new FishingRodBehaviorSaveData();

            fishingRodSaveData.state = (int)state;

            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(fishingRodSaveData);

            return saveData;
        }

        // Loading
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            FishingRodBehaviorSaveData fishingRodSaveData = (FishingRodBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(FishingRodBehaviorSaveData));

            // Assigned directly rather than through SetState, which skips its sound and sprite
            // change.
            this.state = (FishingRodState)fishingRodSaveData.state;
            yield return null;
        }

        // Binding
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield return null;
        }

        public void InitData()
        {
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield return null;
        }

        public string GetUIBehaviorDetailText()
        {
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);
        }

        public void SetState(FishingRodState state)
        {
            this.state = state;

            // Set IDs: Empty 0, InWater 1, WithFish 2, Dirty 3. InWater plays a splash in,
            // WithFish and Dirty a splash out, and Empty is silent; any other value only updates
            // the field.
            switch (state)
            {
                case FishingRodState.Dirty:
                    this.parent.PlaySFX(new SFXData(SFXName.Water_SplashOut, 0f, 0f, false));
                    parent.SetSetID(3);
                    break;
                case FishingRodState.InWater:
                    this.parent.PlaySFX(new SFXData(SFXName.Water_SplashIn, 0f, 0f, false));
                    parent.SetSetID(1);
                    break;
                case FishingRodState.WithFish:
                    this.parent.PlaySFX(new SFXData(SFXName.Water_SplashOut, 0f, 0f, false));
                    parent.SetSetID(2);
                    break;
                case FishingRodState.Empty:
                    parent.SetSetID(0);
                    break;
                default:
                    break;
            }
        }

        public FishingRodState GetState()
        {
            return state;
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

        public bool IsAdjacentToWater()
        {
            Vector3Int pos = parent.GetPosInGrid();

            // Walks the first four rows of Dictionaries.directions as x and y offsets from the
            // rod's cell, with z fixed at 0.
            for (int i = 0; i < 4; i++)
            {
                Vector3Int newPos = new Vector3Int(
                    pos.x + Dictionaries.directions[i, 0],
                    pos.y + Dictionaries.directions[i, 1],
                    0);

                // Neighbours off the map are skipped, so a rod on the edge still checks its
                // in-bounds sides.
                if (!WorldManager.IsWithinMapBoundaries(newPos))
                    continue;

                // Returns at the first water cell found; the result is false only when all four
                // neighbours are non-water or out of bounds.
                if (WorldManager.instance.mapData[newPos.x, newPos.y].terrainType == TerrainTypeName.Water)
                    return true;
            }

            return false;
        }

        #region NotImplemented
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // Nothing to do yet
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // Nothing to do yet
        }
        #endregion
    }
}
