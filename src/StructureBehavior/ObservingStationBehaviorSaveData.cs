/*
 * Serializable save record holding one integer, occupyingNPC, for JSON storage.
 */
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class ObservingStationBehaviorSaveData : ISerializableItem
    {
        public int occupyingNPC;
    }
}
