/*
 * Save record for a tanning pit: content values and a soaked count.
 */
using UnityEngine;
using StructureBehavior;

namespace StructureBehavior
{
    [System.Serializable]
    public class TanningPitBehaviorSaveData : ISerializableItem
    {
        public uint[] content;
        public int soaked;
    }
}
