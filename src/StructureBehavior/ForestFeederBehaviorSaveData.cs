/*
 * Save record with public fields eatenWeightPart and herdID, stored as JSON.
 */
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class ForestFeederBehaviorSaveData : ISerializableItem
    {
        public int eatenWeightPart;
        public int herdID;
    }
}
