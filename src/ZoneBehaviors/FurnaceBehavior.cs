/*
 * Sets up a furnace zone with six production goals and a resource tracker built from the zone
 * asset's settings. The goals cover steel, bronze, silver and gold ingots, clay and brick, each a
 * GProducePrioritisedResource with the same false flag. The resource methods forward to that
 * tracker unchanged, and only the tracker's data is saved and restored, as one JSON object.
 */
using UnityEngine;
using static Logger;

namespace ZoneBehaviors
{
    public class FurnaceBehavior : ZoneBehavior, IResourceProductionZone
    {
        private ZoneResourceProductionTracker resourceProductionZone;
        public FurnaceBehavior(Zone parent)
        {
            this.parent = parent;
            // Target-typed new builds the goals collection; supporting another furnace product
            // means adding one more entry here.
            goals = new()
            {
                new GProducePrioritisedResource(parent, ResourceName.SteelIngot, false),
                new GProducePrioritisedResource(parent, ResourceName.BronzeIngot, false),
                new GProducePrioritisedResource(parent, ResourceName.SilverIngot, false),
                new GProducePrioritisedResource(parent, ResourceName.GoldIngot, false),
                new GProducePrioritisedResource(parent, ResourceName.Clay, false),
                new GProducePrioritisedResource(parent, ResourceName.Brick, false),
            };
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast throws InvalidCastException if the tracker's Serialize result is not
            // ZoneResourceProductionTrackerSaveData.
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Parses the same JSON as LoadSaveDataSpecific but hands it to the tracker's bind
            // step, again advancing the enumerator only once.
            resourceProductionZone.BindSaveData(saveData).MoveNext();
        }
        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }
        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            // executionCounter defaults to 0 and is passed through untouched.
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }
        public int GetAmount(ResourceName resourceName)
        {
            return resourceProductionZone.GetAmount(resourceName);
        }
        public bool AddAmount(ResourceName resourceName, int amount)
        {
            // Returns the tracker's own result; no extra checks are added here.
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
        /// Furnaces ignore targetables entering or leaving the zone.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
    }
}
