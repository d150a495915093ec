/*
 * Save shape holding resource tracker data, soil tracker data and numeric soil structure IDs, with
 * the same fields ApothecaryBehavior saves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors {
    [System.Serializable]
    public class CellarBehaviorSaveData : ISerializableItem {
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
        public CropZoneProductionTrackerSaveData soilSaveData;
        public List<int> soilTargetStructureIDs;
    }
}
