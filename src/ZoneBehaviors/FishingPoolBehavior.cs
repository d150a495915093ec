/*
 * Gives a fishing pool zone two AI goals, producing fish and repairing fishing nets, and a
 * resource production tracker built from the zone asset's resourceProduction settings. Each
 * IResourceProductionZone method forwards straight to that tracker. The tracker's save data is the
 * whole of this zone's specific JSON: SerializeSpecific writes it, and both the load and bind
 * steps parse it again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class FishingPoolBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Created once in the constructor and not reassigned afterwards, so the object returned by
        /// GetProductionTracker stays the live tracker.
        /// </summary>
        private ZoneResourceProductionTracker resourceProductionZone;
        public FishingPoolBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>()
            {
                new GProducePrioritisedResource(parent, ResourceName.Fish, false),
                new GRepairFishingNet(parent)
            };
            // Created after parent is set, from the zone asset's settings, so the asset must
            // already be available at construction.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext is called once, so the returned enumerator advances a single step instead
            // of being run to its end.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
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
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            
        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            
        }
    }
}
