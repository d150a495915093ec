/*
 * Runs a paper mill where the Papermakers work group mashes rags, dries wet paper and produces
 * PaperStack. A ZoneResourceProductionTracker built from the zone asset holds the resource counts;
 * the IResourceProductionZone members forward to it, and saving and loading round-trip its save
 * data as JSON with JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class PaperMillBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone = null;

        public PaperMillBehavior(Zone parent)
        {
            this.parent = parent;
            // All three goals use the Papermakers work group; the production goal for PaperStack
            // receives false as its last argument.
            this.goals = new List<AIGoal>
            {
                new GMashRags(parent,WorkGroupName.Papermakers),
                new GDryWetPaper(parent,WorkGroupName.Papermakers),
                new GProducePrioritisedResourceWithWorkGroup(parent,ResourceName.PaperStack,WorkGroupName.Papermakers,false)
            };

            // Built from the parent zone asset's production settings after the goals are set; the
            // methods below rely on it being present.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast throws InvalidCastException if Serialize returns a different save-data
            // type.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Stepping LoadSaveData's enumerator once runs only its first step synchronously; the
            // bool from MoveNext is discarded.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // BindSaveData reads the same JSON layout and is stepped once in the same way.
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

        /// <summary>
        /// Both targetable handlers are empty, so structure changes in the zone never reach the
        /// tracker through this class.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
