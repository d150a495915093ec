/*
 * Drives a mining field zone through ten AI goals and keeps its resource production in a tracker.
 * Six goals mine a specific mountain resource, one each for copper, iron, silver and gold ore,
 * stone and limestone. Four goals deal with mineshafts: mining, prioritised mining, emptying and
 * supplying. The tracker is built from the zone asset's resourceProduction data. All
 * IResourceProductionZone members hand off to it, and the save hooks pass its save data through
 * JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class MiningFieldBehavior : ZoneBehavior, IResourceProductionZone
    {

        private ZoneResourceProductionTracker resourceProductionZone;

        public MiningFieldBehavior(Zone parent)
        {
            this.parent = parent;
            // Each GMineSpecificMountain goal is given a single ResourceName and the flag true.
            // The two mining mineshaft goals also take true, while the emptying and supplying
            // goals take only the zone.
            goals = new List<AIGoal>()
            {
                new GMineSpecificMountain(parent, ResourceName.CopperOre, true),
                new GMineSpecificMountain(parent, ResourceName.IronOre, true),
                new GMineSpecificMountain(parent, ResourceName.SilverOre, true),
                new GMineSpecificMountain(parent, ResourceName.GoldOre, true),
                new GMineSpecificMountain(parent, ResourceName.Stone, true),
                new GMineSpecificMountain(parent, ResourceName.Limestone, true),
                new GMineFromMineshaft(parent, true),
				new GMineFromMineshaftPrioritized(parent, true),
				new GEmptyMineshaft(parent),
				new GSupplyMineshaft(parent)
			};
            // Built last, from the parent zone's asset, after both parent and goals are set.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
        }

        protected override string SerializeSpecific()
        {
            // The cast to ZoneResourceProductionTrackerSaveData fails with InvalidCastException if
            // the tracker serializes to another type.
            ZoneResourceProductionTrackerSaveData saveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Only one MoveNext step runs, so the load is not driven to completion here.
            resourceProductionZone.LoadSaveData(loadData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ZoneResourceProductionTrackerSaveData loadData = JsonUtility.FromJson<ZoneResourceProductionTrackerSaveData>(jsonData);
            // Binding advances its enumerator one step, as loading does.
            resourceProductionZone.BindSaveData(loadData).MoveNext();
        }

        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0)
        {
            // Forwards executionCounter untouched.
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
            // Gives out the tracker itself, whose state is what gets saved.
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
