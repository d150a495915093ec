/*
 * Gives a tailor's workshop zone six prioritised-production goals and a resource production
 * tracker. The goals cover Silk, Yarn, Clothes, FineClothes, Robe and Cape, one goal per resource,
 * all of the same type. The tracker takes its configuration from the zone asset's
 * resourceProduction. Every IResourceProductionZone member forwards to it. The save hooks
 * serialize the tracker's save data with JsonUtility and load it back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class TailorsWorkshopBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public TailorsWorkshopBehavior(Zone parent)
        {
            this.parent = parent;
            // Each entry is a GProducePrioritisedResource bound to this zone and to one resource.
            goals = new List<AIGoal>()
            {
                new GProducePrioritisedResource(parent, ResourceName.Silk),
                new GProducePrioritisedResource(parent, ResourceName.Yarn),
                new GProducePrioritisedResource(parent, ResourceName.Clothes),
                new GProducePrioritisedResource(parent, ResourceName.FineClothes),
                new GProducePrioritisedResource(parent, ResourceName.Robe),
                new GProducePrioritisedResource(parent, ResourceName.Cape),
            };
            // Created after parent is set, because it reads parent.GetZoneAsset().
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // Throws InvalidCastException if Serialize yields anything other than the resource
            // tracker save type.
            ZoneResourceProductionTrackerSaveData saveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // A single MoveNext call advances LoadSaveData's enumerator only to its first step.
            resourceProductionZone.LoadSaveData(loadData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Binding uses the same one-step enumerator call as loading.
            resourceProductionZone.BindSaveData(loadData).MoveNext();
        }

        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            // executionCounter is handed to the tracker without change.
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
            // Returns the tracker instance that the save hooks also use.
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
