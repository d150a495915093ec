/*
 * Runs an apiary zone: its single goal has the Beekeepers work group produce Honey, and a
 * ZoneResourceProductionTracker holds the zone's resource counts. Every IResourceProductionZone
 * member forwards straight to that tracker, and the three save hooks turn the tracker's save data
 * into JSON and back with JsonUtility.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class ApiaryBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so the object handed out by
        /// GetProductionTracker is the same one the forwarding methods read and change.
        /// </summary>
        ZoneResourceProductionTracker resourceProductionZone = null;
        public ApiaryBehavior(Zone parent)
        {
            this.parent = parent;
            this.goals = new List<AIGoal>
            {
                new GProducePrioritisedResourceWithWorkGroup(parent,ResourceName.Honey,WorkGroupName.Beekeepers,false),
            };

            // Production settings come from the parent zone's asset. The tracker must exist before
            // any save hook or forwarding method runs, because none of them checks it for null.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast throws InvalidCastException if Serialize ever returns a different save-data
            // type.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext is called a single time, so only the first step of the enumerator that
            // LoadSaveData returns runs here, synchronously, and its bool result is dropped.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // As with loading, BindSaveData's enumerator is stepped once and its result ignored.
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

        public ZoneResourceProductionTracker GetProductionTracker()
        {
            return resourceProductionZone;
        }

        public bool RemoveAmount(ResourceName resourceName, int amount)
        {
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
