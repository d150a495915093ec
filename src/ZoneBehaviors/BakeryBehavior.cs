using UnityEngine;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    /// <summary>
    /// Runs a bakery zone with one production goal per baked product, from Bread through the six
    /// pies, all sharing a ZoneResourceProductionTracker built from the zone asset. The
    /// IResourceProductionZone members forward to that tracker unchanged, and saving and loading
    /// pass its save data through JsonUtility as a single JSON object.
    /// </summary>
    public class BakeryBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone = null;
        public BakeryBehavior(Zone parent)
        {
            this.parent = parent;
            // Seven GProducePrioritisedResource goals, one per product, each given the parent zone
            // and false as its last argument; none of them names a work group.
            this.goals = new List<AIGoal>
            {
                new GProducePrioritisedResource(parent,ResourceName.Bread,false),
                new GProducePrioritisedResource(parent,ResourceName.ApplePie,false),
                new GProducePrioritisedResource(parent,ResourceName.PearPie,false),
                new GProducePrioritisedResource(parent,ResourceName.CarrotPie,false),
                new GProducePrioritisedResource(parent,ResourceName.MeatPie,false),
                new GProducePrioritisedResource(parent,ResourceName.PumpkinPie,false),
                new GProducePrioritisedResource(parent,ResourceName.BlueberryPie,false)
            };

            // Built from the parent zone asset's resourceProduction after the goals; all
            // forwarding and save methods below assume it is non-null.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // Only the tracker's state is saved for this zone; the goals are rebuilt by the
            // constructor rather than stored.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // One MoveNext call runs just the first step of LoadSaveData's enumerator; its return
            // value is not checked.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // BindSaveData is likewise stepped once, with the same JSON shape that
            // SerializeSpecific wrote.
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

        public bool RemoveAmount(ResourceName resourceName, int amount)
        {
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }

        public ZoneResourceProductionTracker GetProductionTracker()
        {
            return resourceProductionZone;
        }

        /// <summary>
        /// Structures entering or leaving the zone are not tracked here; among these zone behaviors
        /// only CellarBehavior reacts to them.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
