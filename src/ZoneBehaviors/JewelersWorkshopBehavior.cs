/*
 * Runs a jeweler's workshop zone. A fixed list of AI goals produces gems, jewelry and metal rods
 * and finishes items at the jewelry table, while a resource production tracker built from the zone
 * asset holds target and current amounts. The IResourceProductionZone methods forward straight to
 * that tracker. Saving writes the tracker's save data as the whole JSON with no wrapper object,
 * and loading and binding read it back the same way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors {
    public class JewelersWorkshopBehavior : ZoneBehavior, IResourceProductionZone {
        private ZoneResourceProductionTracker resourceProductionZone;
        public JewelersWorkshopBehavior(Zone parent) {
            this.parent = parent;
            // The three rod goals pass false as a third argument; the gem and jewelry goals use
            // the constructor's default for it.
            this.goals = new List<AIGoal>() {
                new GProducePrioritisedResource(parent, ResourceName.Gem),
                new GProducePrioritisedResource(parent, ResourceName.GoldenJewelry),
                new GProducePrioritisedResource(parent, ResourceName.SilverJewelry),
                new GProducePrioritisedResource(parent, ResourceName.BronzeJewelry),
                new GProducePrioritisedResource(parent, ResourceName.BronzeRod, false),
                new GProducePrioritisedResource(parent, ResourceName.SilverRod, false),
                new GProducePrioritisedResource(parent, ResourceName.GoldRod, false),
                new GFinishFromJewelryTable(parent)
            };
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific() {
            // The tracker data is the entire payload, so saving any other part would change the
            // JSON shape that LoadSaveDataSpecific and BindSaveDataSpecific parse.
            ZoneResourceProductionTrackerSaveData resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();

            return JsonUtility.ToJson(resourceSaveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData) {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Advances the returned enumerator once rather than iterating it fully.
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

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0) {
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }

        public int GetAmount(ResourceName resourceName) {
            return resourceProductionZone.GetAmount(resourceName);
        }

        /// <summary>
        /// Returns whatever the tracker reports; this class adds no checks of its own.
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
        /// Structures entering or leaving this zone are ignored.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable) {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
        }
    }
}
