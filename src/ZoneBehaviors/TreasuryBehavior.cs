/*
 * Gives a treasury zone a resource production tracker built from its zone asset, with no AI goals
 * of its own. The IResourceProductionZone methods forward to the tracker unchanged. Saving writes
 * the tracker's data as the whole JSON payload. Load and bind parse that JSON and advance the
 * tracker's returned enumerator once.
 */
using System.Collections.Generic;

namespace ZoneBehaviors {
    public class TreasuryBehavior : ZoneBehavior, IResourceProductionZone {
        private ZoneResourceProductionTracker resourceProductionZone;
        public TreasuryBehavior(Zone parent) {
            this.parent = parent;
            // An empty list rather than null, so iterating the goals simply yields none.
            goals = new List<AIGoal>();
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }
        public override void TargetableAddedToZone(IAITargetable targetable) {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }

        protected override string SerializeSpecific() {
            ZoneResourceProductionTrackerSaveData resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();

            // JsonUtility is fully qualified because this file has no using for UnityEngine.
            return UnityEngine.JsonUtility.ToJson(resourceSaveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData) {
            ZoneResourceProductionTrackerSaveData saveData = UnityEngine.JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Advances the enumerator a single time, as the other zone behaviors do.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData) {
            ZoneResourceProductionTrackerSaveData saveData = UnityEngine.JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Binding reads the same JSON shape that SerializeSpecific writes.
            resourceProductionZone.BindSaveData(saveData).MoveNext();
        }

        //ZONE RESOURCE PRODUCTION
        public float GetTargetRatio(ResourceName resourceName) {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0) {
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }

        public int GetAmount(ResourceName resourceName) {
            return resourceProductionZone.GetAmount(resourceName);
        }

        /// <summary>
        /// Amount changes go straight to the tracker, and its bool result is returned unchanged.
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
    }
}
