/*
 * Runs a blacksmithery zone: production goals for steel materials, weapons, armor and tools, plus
 * one goal that fills a barrel with water, all working from the parent zone. A
 * ZoneResourceProductionTracker built from the zone asset holds the resource counts; the
 * IResourceProductionZone members forward to it, and the save hooks move its save data to and from
 * JSON with JsonUtility.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class BlacksmitheryBehavior : ZoneBehavior, IResourceProductionZone
    {
        ZoneResourceProductionTracker resourceProductionZone = null;
        public BlacksmitheryBehavior(Zone parent)
        {
            this.parent = parent;
            // Eleven GProducePrioritisedResource goals, each with false as its last argument and
            // no work group, then GFillBarrelWithWater, which takes only the zone.
            this.goals = new List<AIGoal>
            {
                //Materials
                new GProducePrioritisedResource(parent,ResourceName.SteelRod,false),
                //Weapons
                new GProducePrioritisedResource(parent,ResourceName.Sword,false),
                //Armor
                new GProducePrioritisedResource(parent,ResourceName.SteelPlate,false),
                new GProducePrioritisedResource(parent,ResourceName.PlateArmor,false),                   
                new GProducePrioritisedResource(parent,ResourceName.Spear,false),
                new GProducePrioritisedResource(parent,ResourceName.Horseshoe,false),
                new GProducePrioritisedResource(parent,ResourceName.Helmet,false),
                new GProducePrioritisedResource(parent,ResourceName.Warhammer,false),
                new GProducePrioritisedResource(parent,ResourceName.SteelShield,false),
                new GProducePrioritisedResource(parent,ResourceName.SteelBoots,false),
                //Misc
                new GProducePrioritisedResource(parent,ResourceName.Tool,false),
                //Secondary Materials
                new GFillBarrelWithWater(parent),
            };

            // Production settings are read from the parent zone's asset; the tracker is created
            // after the goals and is used unguarded by every method below.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // Throws InvalidCastException if Serialize returns anything other than
            // ZoneResourceProductionTrackerSaveData.
            string jsonData = JsonUtility.ToJson((ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize());
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // LoadSaveData returns an enumerator that is advanced exactly once here; any later
            // steps it has are not run by this class.
            resourceProductionZone.LoadSaveData(loadedData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadedData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Bind reads the same JSON layout as Load and steps BindSaveData's enumerator once.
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
        /// Both targetable handlers are no-ops, so structures added to or removed from the zone do
        /// not change its goals or tracker.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
        }
    }
}
