/*
 * Sets up a carpentry zone with two AI goals and a resource production tracker. The goals are
 * prioritised production of BasicRepairKit and blueprint building at the Woodworking tier. The
 * tracker is configured from the zone asset's resourceProduction entry. Every
 * IResourceProductionZone method delegates to that tracker. Saving and loading serialize the
 * tracker's ZoneResourceProductionTrackerSaveData with Unity's JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class CarpentryBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public CarpentryBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>()
            {
                new GProducePrioritisedResource(parent, ResourceName.BasicRepairKit),
                new GBuildBlueprintNormal(null, parent, BuildableTierName.Woodworking)
            };
            // parent has to be set first, because the tracker is configured from
            // parent.GetZoneAsset().
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The result of Serialize is cast to the resource tracker's save type, so any other
            // type throws here.
            ZoneResourceProductionTrackerSaveData saveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Only the first step of the enumerator runs, because MoveNext is called once and the
            // enumerator is not run to completion.
            resourceProductionZone.LoadSaveData(loadData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Binding follows the same single MoveNext step as loading.
            resourceProductionZone.BindSaveData(loadData).MoveNext();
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
            // The caller gets the live tracker, not a copy, so its edits show up in the next save.
            return resourceProductionZone;
        }

        /// <summary>
        /// A targetable entering this zone causes nothing here.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
    }
}
