/*
 * Runs a shrine zone with two holy-water goals, one for the Monks work group and one with no work
 * group, and a ZoneResourceProductionTracker built from the zone asset. The
 * IResourceProductionZone members forward to the tracker, and saving and loading move its save
 * data through JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class ShrineBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone = null;
        public ShrineBehavior(Zone parent)
        {
            this.parent = parent;

            // GProduceHolyWater is bound to the Monks work group, while GProduceHolyWaterMinister
            // takes only the zone.
            this.goals = new List<AIGoal>
            {
                new GProduceHolyWater(parent,WorkGroupName.Monks),
                new GProduceHolyWaterMinister(parent),
            };

            // Configured from the parent zone asset's resourceProduction; every method below uses
            // it unguarded.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        /// <summary>
        /// Both targetable handlers are empty, so structures added to or removed from the shrine
        /// are not tracked here.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }

        protected override string SerializeSpecific()
        {
            // Only the tracker's state is written; the cast throws InvalidCastException if
            // Serialize returns another type.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // A single MoveNext runs only the first step of LoadSaveData's enumerator, and its
            // result is discarded.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // BindSaveData is stepped once in the same way on the same JSON layout.
            resourceProductionZone.BindSaveData(loadedData).MoveNext();
        }

        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }

        public int GetAmount(ResourceName resourceName)
        {
            return resourceProductionZone.GetAmount(resourceName);
        }

        public bool AddAmount(ResourceName resourceName, int amount)
        {
            return resourceProductionZone.AddAmount(resourceName, amount);
        }

        public bool RemoveAmount(ResourceName resourceName, int amount)
        {
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }

        public ZoneResourceProductionTracker GetProductionTracker()
        {
            return resourceProductionZone;
        }
    }
}
