/*
 * Gives a builders' guild zone its AI goals and its per-resource production bookkeeping. The
 * constructor fills the inherited goals list with a prioritised-production goal for
 * AdvancedRepairKit and a blueprint-building goal at the Architect tier. It then builds a
 * ZoneResourceProductionTracker from the zone asset's resourceProduction data. Every
 * IResourceProductionZone member forwards to that one tracker, and the three save hooks turn its
 * save data into JSON and back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class BuildersGuildBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public BuildersGuildBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>()
            {
                new GProducePrioritisedResource(parent, ResourceName.AdvancedRepairKit),
                new GBuildBlueprintNormal(null, parent, BuildableTierName.Architect)
            };
            // The tracker is created after parent is assigned and reads its configuration from the
            // parent zone's asset, so parent must already point at a zone with an asset.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast throws InvalidCastException if the tracker's Serialize returns any other
            // save-data type.
            ZoneResourceProductionTrackerSaveData saveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Only one MoveNext step is taken on the returned enumerator, so work it does after
            // its first step is not run by this call.
            resourceProductionZone.LoadSaveData(loadData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Same single-step pattern as loading, but through the tracker's BindSaveData.
            resourceProductionZone.BindSaveData(loadData).MoveNext();
        }

        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            // executionCounter is passed through unchanged, default 0 included.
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
            // Returns the tracker instance itself, so callers read and change the same state this
            // behavior saves.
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
