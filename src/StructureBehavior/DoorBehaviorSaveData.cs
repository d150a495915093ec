/*
 * Serializable record of a door's open and unlocked flags, their timers and its initial rotation.
 */
using UnityEngine;

namespace StructureBehavior
{
    [System.Serializable]
    public class DoorBehaviorSaveData : ISerializableItem
    {
        public bool open;
        public float closeTimer;
        public bool unlocked;
        public float unlockDoorTimer;
        public int initRotation;
    }

}
