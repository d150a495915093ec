/*
 * Gives a household zone no AI goals but still a resource production tracker. Resource amounts can
 * therefore be read, added and removed through IResourceProductionZone, and they are saved with
 * the zone as the tracker's JSON.
 */
using UnityEngine;

namespace ZoneBehaviors
{
    public class HouseholdBehavior : ZoneBehavior, IResourceProductionZone
    {
        private ZoneResourceProductionTracker resourceProductionZone;
        public HouseholdBehavior(Zone parent)
        {
            this.parent = parent;
            // Empty but not null, so the zone has zero goals of its own.
            goals = new()
            {

            };
            // The tracker is made even with no goals, so resources can still be stored and read
            // here.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }
        /// <summary>
        /// Households do nothing when targetables enter or leave.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }

        protected override string SerializeSpecific()
        {
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Only the first step of the tracker's load enumerator runs here.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Bind reads the same JSON as load and again calls MoveNext once.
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
        /// <summary>
        /// Success or failure is decided by the tracker alone.
        /// </summary>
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
