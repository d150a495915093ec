/*
 * Runs a butchery zone that slaughters animals, prepares carcasses, cuts up meat and makes
 * sausages. It holds an animal zone for the animals waiting inside and a resource production
 * tracker for its prioritised output. It also keeps a running total of standard animal units
 * processed, which grows with each cut-up animal and is reset on every day tick from the
 * GameManager. The day-tick listener is added in the constructor and removed in OnZoneDeleted, so
 * those two calls must stay paired. Saving and loading cover both components plus the processed
 * total; binding covers only the components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    /// <summary>
    /// JsonUtility container; it holds the processed total so the figure survives a save made
    /// partway through a day.
    /// </summary>
    [System.Serializable]
    public class ButcheryBehaviorSaveData : ISerializableItem
    {
        public AnimalZoneSaveData animalZoneSaveData;
        public ZoneResourceProductionTrackerSaveData resourceProductionZoneSaveData;
        public float processedStandardAnimalUnitsLastDay;
    }

    public class ButcheryBehavior : ZoneBehavior, IAnimalZone, IResourceProductionZone
    {
        private AnimalZone animalZone;
        private ZoneResourceProductionTracker resourceProductionZone;

        /// <summary>
        /// Sum of standard animal unit ratios for animals cut up since the last day tick.
        /// </summary>
        private float processedStandardAnimalUnitsLastDay;

        public ButcheryBehavior(Zone parent)
        {
            this.parent = parent;

            // Kept in a local so the carcass-preparation and meat-cutting goals get the same
            // butchering goal instance to work with.
            GButcherAnimal butcherAnimalGoal = new GButcherAnimal(parent);

            goals = new List<AIGoal>()
            {
                butcherAnimalGoal,
                new GPrepareAnimalCarcass(parent, butcherAnimalGoal),
                new GCutUpMeat(parent, butcherAnimalGoal),
                new GProducePrioritisedResource(parent, ResourceName.Sausage),
                new GFillFeeder(parent),
                new GRelocateAnimal(parent),
                new GRelocateAnimalPrioritized(parent)
        };

            // The animal zone starts with an empty AnimalName list, unlike the farmland zone,
            // which passes three species.
            animalZone = new AnimalZone(new List<AnimalName>(), parent);
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);

            // Subscribes to the global day tick. The listener holds a reference to this behavior
            // until OnZoneDeleted removes it.
            GameManager.instance.onDayTick.AddListener(OnLateDayTick);

            processedStandardAnimalUnitsLastDay = 0.0f;
        }

        protected override string SerializeSpecific()
        {
            ButcheryBehaviorSaveData saveData = new ButcheryBehaviorSaveData();
            saveData.animalZoneSaveData = (AnimalZoneSaveData)animalZone.Serialize();
            saveData.resourceProductionZoneSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            saveData.processedStandardAnimalUnitsLastDay = processedStandardAnimalUnitsLastDay;

            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            ButcheryBehaviorSaveData saveData = JsonUtility.FromJson<ButcheryBehaviorSaveData>(jsonData);
            // Unlike the brewery, no null checks are made here, so the JSON is expected to contain
            // both component sections.
            animalZone.LoadSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.LoadSaveData(saveData.resourceProductionZoneSaveData).MoveNext();

            // The processed total is restored on load only; binding does not touch it.
            processedStandardAnimalUnitsLastDay = saveData.processedStandardAnimalUnitsLastDay;
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            ButcheryBehaviorSaveData saveData = JsonUtility.FromJson<ButcheryBehaviorSaveData>(jsonData);
            animalZone.BindSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.BindSaveData(saveData.resourceProductionZoneSaveData).MoveNext();
        }

        #region IAnimalZone Interface
        public void AddAnimal(ActiveAnimal activeAnimal)
        {
            animalZone.AddAnimal(activeAnimal, parent);
        }
        public void RemoveAnimal(ActiveAnimal activeAnimal)
        {
            animalZone.RemoveAnimal(activeAnimal);
        }
        public OnAnimalChangedEvent GetOnMaxChangedEvent()
        {
            return animalZone.OnMaxValueChanged;
        }
        public OnCurrentOrMaxChangedEvent OnCurrentOrMaxChangedEvent()
        {
            return animalZone.OnCurrentOrMaxChangedEvent;
        }
        public List<ActiveAnimal> GetAnimalsInZone()
        {
            return animalZone.GetAnimalsInZone();
        }
        public List<ActiveAnimal> GetAnimalsInZone(AnimalName animalName)
        {
            return animalZone.GetAnimalsInZone(animalName);
        }
        public int GetNumAnimalsInZone(AnimalName animalName)
        {
            // Counts by building the filtered list for that species and taking its length.
            return animalZone.GetAnimalsInZone(animalName).Count;
        }
        public int GetNumAnimalsInZone()
        {
            return animalZone.GetNumAnimalsInZone();
        }
        public int GetMaxInZone(AnimalName animalName)
        {
            return animalZone.GetMaxInZone(animalName);
        }
        #endregion
        #region IResourceProductionZone interface
        public float GetTargetRatio(ResourceName resourceName)
        {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }
        public AnimalZone GetAnimalZone()
        {
            return animalZone;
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
        #endregion
        public override void TargetableAddedToZone(IAITargetable targetable)
        {

        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {

        }

        /// <summary>
        /// Called on each day tick; the day arguments are not used. Resetting here means the getter
        /// reports only the units processed since the most recent tick.
        /// </summary>
        private void OnLateDayTick(uint day, uint deltaDays)
        {
            processedStandardAnimalUnitsLastDay = 0.0f;
        }


        public float GetProcessedStandardAnimalUnitsLastDay()
        {
            return processedStandardAnimalUnitsLastDay;
        }

        /// <summary>
        /// The base cleanup runs first, then the day-tick listener is removed so the GameManager
        /// stops calling into a deleted zone.
        /// </summary>
        public override void OnZoneDeleted()
        {
            base.OnZoneDeleted();
            GameManager.instance.onDayTick.RemoveListener(OnLateDayTick);
        }

        /// <summary>
        /// Adds the species' ratio to the running total. For example, if the ratios were 1.0 for
        /// one animal and 0.5 for another, cutting up one of each would give 1.5 until the next
        /// tick.
        /// </summary>
        public void OnAnimalCutUp(AnimalName animalName)
        {
            processedStandardAnimalUnitsLastDay += AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
        }

        /// <summary>
        /// True as soon as any resource has a priority above zero. An empty priority collection, or
        /// one where every value is zero or less, gives false.
        /// </summary>
        public bool HasPriorities()
        {
            foreach (KeyValuePair<ResourceName, int> priority in resourceProductionZone.GetResourcePriorities())
            {
                if (priority.Value > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
