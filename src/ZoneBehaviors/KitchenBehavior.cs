/*
 * Tracks resource production for a kitchen zone and starts with no AI goals of its own. The
 * constructor creates a ZoneResourceProductionTracker from the zone asset's resourceProduction
 * settings. The IResourceProductionZone ratio, amount and tracker methods all forward to that
 * tracker. The save hooks convert the tracker's save data to and from JSON with JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class KitchenBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public KitchenBehavior(Zone parent)
        {
            this.parent = parent;
            // The goal list is empty. Every other production zone in these behaviors adds goals
            // here, but this one still keeps a production tracker.
            goals = new List<AIGoal>()
            {
            };
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }

        protected override string SerializeSpecific()
        {
            ZoneResourceProductionTrackerSaveData saveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            // If the tracker's Serialize returns any other type, this cast throws
            // InvalidCastException.
            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext is called once, so the enumerator is advanced only to its first step.
            resourceProductionZone.LoadSaveData(loadData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Binding takes the same single enumerator step as loading.
            resourceProductionZone.BindSaveData(loadData).MoveNext();
        }

        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            // executionCounter is forwarded as given.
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
            // Exposes the shared tracker instance rather than a snapshot.
            return resourceProductionZone;
        }

    }
}
