/*
 * Plain serializable record for an execution display behavior, holding four numeric IDs, one
 * unsigned timestamp and two flags.
 */
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class ExecutionDisplayBehaviorSaveData : ISerializableItem
    {
        public int executionerID;
        public int criminalID;
        public int jailorID;
        public int criminalCorpseID;
        public uint criminalCorpseStartHangingTimestmap;
        public bool executedCriminalToday;
        public bool criminalIsReady;
    }
}
