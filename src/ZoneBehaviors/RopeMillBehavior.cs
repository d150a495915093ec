/*
 * Runs a rope mill zone with two prioritised-production goals, Rope and Carpet, and a resource
 * production tracker. The tracker is created from the zone asset's resourceProduction data once
 * parent is set. The ratio, amount and tracker accessors forward to it. The save hooks turn the
 * tracker's ZoneResourceProductionTrackerSaveData into JSON and back through JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class RopeMillBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public RopeMillBehavior(Zone parent)
        {
            this.parent = parent;
            // Both goals are the same goal type, differing only in the resource they are given.
            goals = new List<AIGoal>()
            {
                new GProducePrioritisedResource(parent, ResourceName.Rope),
                new GProducePrioritisedResource(parent, ResourceName.Carpet),
            };
            // Requires parent to be assigned, since the zone asset comes from it.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // Any save type other than ZoneResourceProductionTrackerSaveData makes this cast
            // throw.
            ZoneResourceProductionTrackerSaveData saveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // The enumerator returned by LoadSaveData is advanced just once.
            resourceProductionZone.LoadSaveData(loadData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // BindSaveData's enumerator also gets a single MoveNext step.
            resourceProductionZone.BindSaveData(loadData).MoveNext();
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
            // Returns the live tracker, so callers share its state.
            return resourceProductionZone;
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
    }
}
