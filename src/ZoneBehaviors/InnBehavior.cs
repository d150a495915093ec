/*
 * Sets up an inn zone with bar goals, a resource tracker and two flags for serving meals and beds
 * to locals. The bar goals cover refilling and occupying the bar, each in a normal and a
 * celebration form. The constructor registers the inn with VisitorManager and OnZoneDeleted
 * unregisters it, so the registration lasts as long as the zone. Saved data wraps the tracker's
 * data and both flags in InnBehaviorSaveData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    /// <summary>
    /// JSON shape written by SerializeSpecific and read by both load and bind; the Serializable
    /// attribute lets JsonUtility handle it.
    /// </summary>
    [Serializable]
    public class InnBehaviorSaveData : ISerializableItem
    {
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
        public bool canServeMealsToLocals;   
        public bool canServeBedsToLocals;   
    }

    public class InnBehavior : ZoneBehavior, IResourceProductionZone
    {
        private ZoneResourceProductionTracker resourceProductionZone;
        public bool canServeMealsToLocals;
        public bool canServeBedsToLocals;
        public InnBehavior(Zone parent)
        {
            this.parent = parent;
            goals = new List<AIGoal>()
            {
                new GRefillBarNormal(parent),
                new GRefillBarCelebration(parent),
                new GOccupyBarNormal(parent),
                new GOccupyBarCelebration(parent)
            };
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
            // A new inn serves both meals and beds; a loaded inn takes both flags from its save
            // data instead.
            canServeBedsToLocals = true;
            canServeMealsToLocals = true;
            // Runs during construction, so VisitorManager.instance must already exist when an inn
            // behavior is created.
            VisitorManager.instance.AddInn(this);
        }

        public override void OnZoneDeleted()
        {
            // Unregistered before the base deletion logic runs.
            VisitorManager.instance.RemoveInn(this);
            base.OnZoneDeleted();
        }
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            
        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            
        }

        protected override string SerializeSpecific()
        {
            // Builds a fresh InnBehaviorSaveData on each call, combining the tracker's cast save
            // data with the current flag values.
            return JsonUtility.ToJson(new InnBehaviorSaveData()
            {
                resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize(),
                canServeBedsToLocals = canServeBedsToLocals,
                canServeMealsToLocals = canServeMealsToLocals,
            });
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<InnBehaviorSaveData>(jsonData);
            // Flags are restored before the tracker's enumerator is advanced one step.
            canServeBedsToLocals = saveData.canServeBedsToLocals;
            canServeMealsToLocals= saveData.canServeMealsToLocals;
            resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<InnBehaviorSaveData>(jsonData);
            // Only the tracker is rebound; the flags are restored in LoadSaveDataSpecific alone.
            resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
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
    }
}
