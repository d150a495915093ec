/*
 * Serializable save record for a plant behavior: crop asset as int, growth minutes and level,
 * sickness and season.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior {
    [System.Serializable]
    public class PlantBehaviorSaveData : ISerializableItem {
        public int cropAssetName;
        public float minutesGrowing;
        public int growthLvl;
        public int randomizedGrowthLength;
        public bool sick;
        public int sickTimer;
        public uint activeSeason;
    }
}
