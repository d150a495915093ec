/*
 * Runs a scribery zone whose single goal has the Inscriptionists work group produce Manuscript. A
 * ZoneResourceProductionTracker built from the zone asset holds the resource counts; the
 * IResourceProductionZone members forward to it, and the save hooks round-trip its save data as
 * JSON with JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class ScriberyBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone = null;
        public ScriberyBehavior(Zone parent)
        {
            this.parent = parent;
            // This is the only production goal in these zones given true as its last argument; the
            // Apiary and PaperMill goals of the same type pass false.
            this.goals = new List<AIGoal>
            {
                new GProducePrioritisedResourceWithWorkGroup(parent,ResourceName.Manuscript,WorkGroupName.Inscriptionists,true),
            };

            // Production settings come from the parent zone's asset; the tracker is used by every
            // method below without a null check.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast throws InvalidCastException if Serialize returns any other save-data type.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext is called once, so just the first step of LoadSaveData's enumerator runs
            // here.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // BindSaveData is likewise stepped once on the JSON that SerializeSpecific wrote.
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

        /// <summary>
        /// No-ops, so structures entering or leaving the scribery do not affect its goal or
        /// tracker.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
