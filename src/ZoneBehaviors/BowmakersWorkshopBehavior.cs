/*
 * Manages a workshop zone that makes bows and crossbows. It sets up two AI goals that produce the
 * prioritised resources, and one resource production tracker built from the zone asset's resource
 * production settings. Every IResourceProductionZone call is passed straight to that tracker, and
 * save data holds only that tracker's state as JSON. The zone tracks no structures, so the
 * targetable add and remove callbacks do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
namespace ZoneBehaviors
{
    public class BowmakersWorkshopBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public BowmakersWorkshopBehavior(Zone parent)
        {
            this.parent = parent;
            // The AI planner reads these goals: one per resource, each producing whichever of the
            // two the tracker currently prioritises.
            this.goals = new List<AIGoal>()
            {
                new GProducePrioritisedResource(parent, ResourceName.Bow),
                new GProducePrioritisedResource(parent, ResourceName.Crossbow)
            };
            // The tracker is the only state this zone keeps; the interface methods, serialization
            // and loading all go through it.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);   
        }

        protected override string SerializeSpecific()
        {
            return JsonUtility.ToJson(resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // A single MoveNext runs the tracker's LoadSaveData enumerator only up to its first
            // yield or its end; it is not handed to a coroutine runner.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Binding is a separate pass from loading; like loading, only the first step of the
            // enumerator runs.
            resourceProductionZone.BindSaveData(saveData).MoveNext();
        }

        #region IResourceProductionZone interface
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
        #endregion

        /// <summary>
        /// Empty because this zone keeps no per-structure state.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
    }
}
