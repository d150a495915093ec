/*
 * Holds a mashing tub's saved state, amount, content resource ID and occupying NPC ID as integers.
 */
using System;
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class MashingTubBehaviorSaveData : ISerializableItem
    {
        public int state;
        public int amount;
        public int contentResourceID;
        public int occuypingNPCID;
    }
}
