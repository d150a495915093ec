/*
 * Serializable record for ISerializableItem that holds parallel int arrays of production and
 * planted keys, priorities and amounts, plus one ignoreSoilPercentage value.
 */
using UnityEngine;

namespace ZoneBehaviors {
    [System.Serializable]

    public class CropZoneProductionTrackerSaveData : ISerializableItem {
        public int[] productionKeys;
        public int[] productionPriorities;
        public int[] productionAmount;
        public int[] plantedKeys;
        public int[] plantedPriorities;
        public int[] plantedAmount;
        public float ignoreSoilPercentage;
    }
}
