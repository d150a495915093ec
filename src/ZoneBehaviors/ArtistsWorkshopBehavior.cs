/*
 * Gives its zone five GProducePrioritisedResource goals, each created with timeBasedBonus true,
 * and tracks production in a ZoneResourceProductionTracker built from the zone asset's
 * resourceProduction. The tracker's save data is written straight to JSON with no wrapper, so both
 * loaders parse that JSON as ZoneResourceProductionTrackerSaveData. All IResourceProductionZone
 * methods delegate to the tracker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class ArtistsWorkshopBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone;

        public ArtistsWorkshopBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>
            {
                new GProducePrioritisedResource(parent, ResourceName.Art, timeBasedBonus: true),
                new GProducePrioritisedResource(parent, ResourceName.StoneStatue, timeBasedBonus: true),
                new GProducePrioritisedResource(parent, ResourceName.BronzeStatue, timeBasedBonus: true),
                new GProducePrioritisedResource(parent, ResourceName.SilverStatue, timeBasedBonus: true),
                new GProducePrioritisedResource(parent, ResourceName.GoldenStatue, timeBasedBonus: true)
            };

            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast expects the tracker's Serialize to return
            // ZoneResourceProductionTrackerSaveData; if this JSON changes shape, the two loaders
            // below must change with it.
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext drives the tracker's coroutine only up to its first yield.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
            
        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            resourceProductionZone.BindSaveData(saveData).MoveNext();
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
        /// Targetables entering or leaving this zone are ignored.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
