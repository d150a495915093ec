/*
 * Equips a glass mill zone with three production goals, for glass, glass bottles and sand, and a
 * resource tracker made from the zone asset's resourceProduction settings. Every resource query
 * and change goes straight to that tracker. Saving writes only the tracker's data as JSON, which
 * both the load and bind steps read back.
 */
using UnityEngine;
using static Logger;

namespace ZoneBehaviors
{
    public class GlassMillBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Shared by all the forwarding methods; assigned only in the constructor.
        /// </summary>
        private ZoneResourceProductionTracker resourceProductionZone;
        public GlassMillBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new()
            {
                new GProducePrioritisedResource(parent, ResourceName.Glass, false),
                new GProducePrioritisedResource(parent, ResourceName.GlassBottle, false),
                new GProducePrioritisedResource(parent, ResourceName.Sand, false),
            };
            // Needs parent already assigned, since both the asset lookup and the tracker use it.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // The enumerator is advanced one step only, not iterated to its end.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            resourceProductionZone.BindSaveData(saveData).MoveNext();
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
            // The result comes from the tracker; whatever it returns for removing more than is
            // held is passed on as is.
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }
        public ZoneResourceProductionTracker GetProductionTracker()
        {
            return resourceProductionZone;
        }
        /// <summary>
        /// Glass mills take no action when targetables are added or removed.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }
    }
}
