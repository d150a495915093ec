/*
 * Runs clergy quarters: the zone has no goals, keeps a ZoneResourceProductionTracker built from
 * the zone asset, and registers itself with ClergyManager while it exists. The constructor
 * registers the parent zone and OnZoneDeleted unregisters it, so the manager's list follows the
 * zone's lifetime. The IResourceProductionZone members forward to the tracker, and the save hooks
 * move its save data through JsonUtility.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class QuartersBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Since the goal list is empty, counts in this tracker change only when other code calls
        /// AddAmount or RemoveAmount.
        /// </summary>
        ZoneResourceProductionTracker resourceProductionZone = null;

        public QuartersBehavior(Zone parent)
        {
            this.parent = parent;
            this.goals = new List<AIGoal>
            {
            };

            // Created before the ClergyManager registration; production settings come from the
            // parent zone's asset.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);

            //Register that a clergy quarter was created at a location, for use in the manager's updates later.
            ClergyManager.instance.RegisterQuartersAdded(parent);
        }

        protected override string SerializeSpecific()
        {
            // Only the tracker is saved; ClergyManager registration is not part of this JSON.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // LoadSaveData's enumerator is advanced once, with its result ignored.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // BindSaveData is stepped once on the same JSON layout.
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

        public override void OnZoneDeleted()
        {
            // The base cleanup runs first, then the zone is taken off ClergyManager's list; every
            // quarters zone that is created is registered, and this is the matching removal.
            base.OnZoneDeleted();
            ClergyManager.instance.RegisterQuartedRemoved(parent);
        }
    }
}
