using System.Collections;
using UnityEngine;

namespace Achievements
{
    /// <summary>
    /// Turns game events into achievement stats. It keeps no game state of its own, so it saves an
    /// empty AchievementManagerSaveData beside the other managers.
    /// </summary>
    public class AchievementTrackerManager : MonoBehaviour, ISerializable
    {
        public static AchievementTrackerManager instance;

        private void Awake()
        {
            instance = this;
        }

        public void InitNewGameData()
        {
        }

        /// <summary>
        /// Counts an animal that an organization of the player's settlement has obtained (tamed or
        /// bought); animals going to other organizations are not counted.
        /// </summary>
        public static void TryRegisterAnimalObtained(ActiveOrganization organization, ActiveAnimal animal)
        {
            if (organization == null || animal == null || AchievementConnectionManager.instance == null)
                return;

            if (organization.IsControlledOrOwnedByPlayer())
            {
                AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.AnimalsObtained, 1);
            }
        }

        public ISerializableItem Serialize()
        {
            return new AchievementManagerSaveData();
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }
    }
}
