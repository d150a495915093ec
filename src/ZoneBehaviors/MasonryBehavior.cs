/*
 * Gives a masonry zone four production goals, for stone blocks, stone tiles, limestone blocks and
 * limestone tiles, and a resource tracker made from the zone asset's settings. All resource
 * methods forward to that tracker. The zone's specific save data is just the tracker's data as
 * JSON.
 */
using UnityEngine;
using static Logger;

namespace ZoneBehaviors
{
    public class MasonryBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Private and set only in the constructor; GetProductionTracker hands out this same
        /// instance.
        /// </summary>
        private ZoneResourceProductionTracker resourceProductionZone;
        public MasonryBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new()
            {
                new GProducePrioritisedResource(parent, ResourceName.StoneBlock, false),
                new GProducePrioritisedResource(parent, ResourceName.StoneTile, false),
                new GProducePrioritisedResource(parent, ResourceName.LimestoneBlock, false),
                new GProducePrioritisedResource(parent, ResourceName.LimestoneTile, false),
            };
            // Needs parent assigned first, as it reads the zone asset through it.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Advances the load enumerator a single step rather than running it to completion.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Bind parses the same JSON the load step does.
            resourceProductionZone.BindSaveData(saveData).MoveNext();
        }
        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }
        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            // executionCounter is passed on unchanged, defaulting to 0.
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }
        public int GetAmount(ResourceName resourceName)
        {
            return resourceProductionZone.GetAmount(resourceName);
        }
        public bool AddAmount(ResourceName resourceName, int amount)
        {
            // The tracker's bool result is returned as is.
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
        /// Masonries ignore targetables added to or removed from the zone.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
    }
}
