using System;
using UnityEngine;
/// <summary>
/// Save data for filtering tubs
/// </summary>
namespace StructureBehavior
{
    /// <summary>
    /// Saved state of a filtering tub, stored as plain ints for JsonUtility.
    /// </summary>
    [Serializable]
    public class FilteringTubBehaviorSaveData : ISerializableItem
    {
        public int state;
        public int filteringTimer;

        public int amount;
    }
}
