/*
 * Gives its zone five AI goals, one GProducePrioritisedResource per product, and tracks production
 * in a ZoneResourceProductionTracker built from the zone asset's resourceProduction. Every
 * IResourceProductionZone call forwards to that tracker. The tracker's save data is wrapped in
 * AlchemistWorkshopBehaviorSaveData and stored as JSON, and the load and bind overrides parse that
 * JSON and step the tracker's matching coroutine.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    [System.Serializable]
    public class AlchemistWorkshopBehaviorSaveData : ISerializableItem
    {
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
    }

    public class AlchemistWorkshopBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Holds production amounts and targets; it is the only state this behavior saves.
        /// </summary>
        private ZoneResourceProductionTracker resourceProductionZone;

        public AlchemistWorkshopBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>
            {
                new GProducePrioritisedResource(parent, ResourceName.LovePotion),
                new GProducePrioritisedResource(parent, ResourceName.TransmutedGold),
                new GProducePrioritisedResource(parent, ResourceName.ExoticMixture),
                new GProducePrioritisedResource(parent, ResourceName.TransmutationPotion),
                new GProducePrioritisedResource(parent, ResourceName.PhilosopherStone)
            };

            // Built after the goals, from the zone asset, so parent.GetZoneAsset() must be
            // available at construction.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        /// <summary>
        /// The tracker data sits under resourceSaveData, so this JSON has a different shape from
        /// ArtistsWorkshopBehavior's, which stores the tracker data at the top level.
        /// </summary>
        protected override string SerializeSpecific()
        {
            AlchemistWorkshopBehaviorSaveData saveData = new AlchemistWorkshopBehaviorSaveData()
            {
                resourceSaveData = (ZoneResourceProductionTrackerSaveData)(resourceProductionZone.Serialize())
            };

            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            AlchemistWorkshopBehaviorSaveData saveData = JsonUtility.FromJson<AlchemistWorkshopBehaviorSaveData>(jsonData);
            // MoveNext runs the tracker's load coroutine only up to its first yield.
            resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            AlchemistWorkshopBehaviorSaveData saveData = JsonUtility.FromJson<AlchemistWorkshopBehaviorSaveData>(jsonData);
            resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
        }

        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        /// <summary>
        /// executionCounter is passed through unchanged and defaults to 0.
        /// </summary>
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
        /// Targetables entering or leaving the zone need no handling here.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
