/*
 * Runs a hunting area: three goals, refilling feeders, reloading traps and hunting animals, each
 * built from the zone alone with no work group. A ZoneResourceProductionTracker built from the
 * zone asset keeps the resource counts; the IResourceProductionZone members forward to it, and the
 * save hooks move its save data through JsonUtility.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class HuntingAreaBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone = null;
        public HuntingAreaBehavior(Zone parent)
        {
            this.parent = parent;
            // Unlike the work-group zones in this folder, these goals take only the parent zone,
            // so no work group is named for them here.
            this.goals = new List<AIGoal>
            {
                new GFillFeeder(parent),
                new GReloadTrap(parent),
                new GHuntAnimal(parent)
            };

            // Configured from the parent zone asset's resourceProduction; every forwarding and
            // save method uses it without a null check.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast requires Serialize to return ZoneResourceProductionTrackerSaveData; any
            // other type throws InvalidCastException.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // The enumerator from LoadSaveData is advanced a single time, and whether it had more
            // steps is not checked.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Same single MoveNext step for BindSaveData on the JSON that SerializeSpecific
            // produced.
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
        /// No-ops: feeders, traps and other structures entering or leaving the zone are not tracked
        /// by this class.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
