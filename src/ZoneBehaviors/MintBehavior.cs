/*
 * Runs a mint zone with a single goal that produces Money, backed by a resource production tracker
 * built from the zone asset. IResourceProductionZone queries and changes are forwarded unchanged
 * to that tracker. The tracker's own save data is serialized directly as the JSON. Load and bind
 * each parse that JSON and advance the tracker's returned enumerator once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors {
    public class MintBehavior : ZoneBehavior, IResourceProductionZone {
        private ZoneResourceProductionTracker resourceProductionZone;

        public MintBehavior(Zone parent) {
            this.parent = parent;
            this.goals = new List<AIGoal>() {
                new GProducePrioritisedResource(parent, ResourceName.Money)
            };
            // Target amounts are read from the resourceProduction settings on the parent zone's
            // asset.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific() {
            ZoneResourceProductionTrackerSaveData resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();

            return JsonUtility.ToJson(resourceSaveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData) {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext is called once, so only the enumerator's first step runs here.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData) {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            resourceProductionZone.BindSaveData(saveData).MoveNext();
        }

        //ZONE RESOURCE PRODUCTION
        public float GetTargetRatio(ResourceName resourceName) {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        /// <summary>
        /// executionCounter defaults to 0 and is passed through untouched to the tracker.
        /// </summary>
        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0) {
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }

        public int GetAmount(ResourceName resourceName) {
            return resourceProductionZone.GetAmount(resourceName);
        }

        /// <summary>
        /// The bool result comes directly from the tracker.
        /// </summary>
        public bool AddAmount(ResourceName resourceName, int amount) {
            return resourceProductionZone.AddAmount(resourceName, amount);
        }
        public bool RemoveAmount(ResourceName resourceName, int amount) {
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }

        public ZoneResourceProductionTracker GetProductionTracker() {
            return resourceProductionZone;
        }

        /// <summary>
        /// The mint reacts to no structures entering or leaving.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable) {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }
    }
}
