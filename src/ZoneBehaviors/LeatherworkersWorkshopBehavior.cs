/*
 * Sets up a leatherworker's workshop zone with eight production goals and a resource tracker from
 * the zone asset's settings. The goals cover leather armor, heavy leather armor, leather shields,
 * horse saddles and four kinds of shoes and boots. The resource interface forwards to that
 * tracker, and only the tracker's data is saved.
 */
using UnityEngine;

namespace ZoneBehaviors
{
    public class LeatherworkersWorkshopBehavior : ZoneBehavior, IResourceProductionZone
    {
        /// <summary>
        /// Public, so other code can reach the tracker directly as well as through
        /// GetProductionTracker.
        /// </summary>
        public ZoneResourceProductionTracker resourceProductionZone;
        public LeatherworkersWorkshopBehavior(Zone parent)
        {
            this.parent = parent;
            // Each entry is a GProducePrioritisedResource for one product, all with the flag
            // false.
            goals = new()
            {
                new GProducePrioritisedResource(parent, ResourceName.LeatherArmor, false),
                new GProducePrioritisedResource(parent, ResourceName.HeavyLeatherArmor, false),
                new GProducePrioritisedResource(parent, ResourceName.LeatherShield, false),
                new GProducePrioritisedResource(parent, ResourceName.HorseSaddle, false),
                new GProducePrioritisedResource(parent, ResourceName.LeatherShoes, false),
                new GProducePrioritisedResource(parent, ResourceName.DrawstringBoots, false),
                new GProducePrioritisedResource(parent, ResourceName.HighBoots, false),
                new GProducePrioritisedResource(parent, ResourceName.FrontLacedBoots, false),
            };
            // Built after parent is set, since the asset lookup reads it.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        /// <summary>
        /// No action when targetables enter or leave this workshop.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            
        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            
        }

        protected override string SerializeSpecific()
        {
            // Casting Serialize's result to ZoneResourceProductionTrackerSaveData throws if the
            // tracker returns another type.
            return JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // MoveNext is called once, so only the first step of the load enumerator runs.
            resourceProductionZone.LoadSaveData(saveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Same JSON as load, handed to the tracker's bind step with a single MoveNext.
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
            // The tracker alone decides whether removal succeeds.
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }
        public ZoneResourceProductionTracker GetProductionTracker()
        {
            return resourceProductionZone;
        }
    }
}
