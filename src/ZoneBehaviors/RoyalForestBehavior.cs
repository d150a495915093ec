/*
 * Combines three roles in a royal forest zone, each held by its own helper object: an animal area
 * that allows pigs, a resource producer and a tree planting area. The constructor builds the
 * AnimalZone first, then the goals, then the two trackers. The goals cover cutting trees, planting
 * eight tree kinds, producing goods, taming pigs, filling feeders and relocating animals.
 * Interface methods forward to whichever helper owns the data. Tree spots entering or leaving the
 * zone change the planted count for their tree kind by one, and all three helpers are saved,
 * loaded and bound together as one JSON object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static Logger;

namespace ZoneBehaviors
{
    /// <summary>
    /// Serializable container holding each helper's save data as its own field, so one JSON string
    /// covers all three.
    /// </summary>
    [Serializable]
    public class RoyalForestBehaviorSaveData : ISerializableItem
    {
        public AnimalZoneSaveData animalZoneSaveData;
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
        public ZoneProductionTrackerSaveData treePlantingSaveData;

    }

    public class RoyalForestBehavior : ZoneBehavior, IAnimalZone, IResourceProductionZone, ITreePlantingZone
    {
        /// <summary>
        /// Public, unlike the two trackers, and also returned by GetAnimalZone.
        /// </summary>
        public AnimalZone animalZone;
        private ZoneResourceProductionTracker resourceProductionZone;
        /// <summary>
        /// Counts trees planted in the zone by kind; the add and remove hooks below keep it
        /// updated.
        /// </summary>
        private ZoneTreePlantingTracker treePlantingZone;
        public RoyalForestBehavior(Zone parent)
        {
            this.parent = parent;
            // Pig is the only animal name given to the AnimalZone.
            animalZone = new AnimalZone(new List<AnimalName>() { AnimalName.Pig }, parent);
            // Goal entries cover tree cutting and planting, production, pig taming, feeder filling
            // and animal relocation; the relocation goals get null as their second argument.
            goals = new()
            {
                new GCutTrees(parent),
                new GPlantTree(parent, TreeName.AppleTree),
                new GPlantTree(parent, TreeName.BirchTree),
                new GPlantTree(parent, TreeName.BlueberryBush),
                new GPlantTree(parent, TreeName.MapleTree),
                new GPlantTree(parent, TreeName.OakTree),
                new GPlantTree(parent, TreeName.PearTree),
                new GPlantTree(parent, TreeName.PoplarTree),
                new GPlantTree(parent, TreeName.Spruce),
                new GProducePrioritisedResource(parent, ResourceName.WoodPlank, false),
                new GProducePrioritisedResource(parent, ResourceName.Mushrooms, false),
                new GProducePrioritisedResource(parent, ResourceName.Blueberries, false),
                new GProducePrioritisedResource(parent, ResourceName.Clay, false),
                new GProducePrioritisedResource(parent, ResourceName.Mushrooms, false),
                new GTamePig(parent),
                new GFillFeeder(parent),
                new GRelocateAnimal(parent, null),
                new GRelocateAnimalPrioritized(parent, null),
            };
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
            // Unlike the resource tracker, this one is not built from the zone asset's settings.
            treePlantingZone = new ZoneTreePlantingTracker(false, parent);
        }

        protected override string SerializeSpecific()
        {
            // Each Serialize result is cast to its concrete save type; a wrong type throws
            // InvalidCastException.
            return JsonUtility.ToJson(new RoyalForestBehaviorSaveData()
            {
                animalZoneSaveData = (AnimalZoneSaveData)animalZone.Serialize(),
                resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize(),
                treePlantingSaveData = (ZoneProductionTrackerSaveData)treePlantingZone.Serialize()
            });
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<RoyalForestBehaviorSaveData>(jsonData);
            // Helpers load in a fixed order, animals, resources, then trees, each enumerator
            // advanced only one step.
            animalZone.LoadSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
            treePlantingZone.LoadSaveData(saveData.treePlantingSaveData).MoveNext();
        }
        protected override void BindSaveDataSpecific(string jsonData)
        {
            var saveData = JsonUtility.FromJson<RoyalForestBehaviorSaveData>(jsonData);
            // Binding follows the same order as loading.
            animalZone.BindSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
            treePlantingZone.BindSaveData(saveData.treePlantingSaveData).MoveNext();
        }

        public AnimalZone GetAnimalZone()
        {
            return animalZone;
        }

        public void AddAnimal(ActiveAnimal activeAnimal)
        {
            // AddAnimal passes the parent zone along with the animal, while RemoveAnimal needs
            // only the animal.
            animalZone.AddAnimal(activeAnimal, parent);
        }

        public void RemoveAnimal(ActiveAnimal activeAnimal)
        {
            animalZone.RemoveAnimal(activeAnimal);
        }

        /// <summary>
        /// Exposes AnimalZone's OnMaxValueChanged object so callers can reach it through this zone.
        /// </summary>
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
            // Counts by taking the length of the list AnimalZone returns for that name.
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
        #region Tree Planting Tracker
        /// <summary>
        /// Gives direct access to the tree planting tracker, separate from the resource tracker.
        /// </summary>
        public ZoneTreePlantingTracker GetTreePlantingTracker()
        {
            return treePlantingZone;
        }

        public float GetTreeTargetRatio(TreeName treeName)
        {
            // Tree methods mirror the resource ones but key on TreeName and go to the planting
            // tracker.
            return treePlantingZone.GetTargetRatio(treeName);
        }
        public float GetTreeAmountToTotalRatio(TreeName treeName, int executionCounter = 0)
        {
            return treePlantingZone.GetAmountToTotalRatio(treeName, executionCounter);
        }
        public int GetTreeAmount(TreeName treeName)
        {
            return treePlantingZone.GetAmount(treeName);
        }
        /// <summary>
        /// Each call adds exactly one tree of the given kind; RemovePlantedTree takes exactly one
        /// away.
        /// </summary>
        public bool AddPlantedTree(TreeName treeName)
        {
            return treePlantingZone.AddAmount(treeName, 1);
        }
        public bool RemovePlantedTree(TreeName treeName)
        {
            return treePlantingZone.RemoveAmount(treeName, 1);
        }
        #endregion
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            // Non-structure targetables give null from the as-cast and are ignored.
            Structure structure = targetable as Structure;
            if (structure != null)
            {
                // Only TreeSpot structures count; the kind comes from the spot's TreeBehavior
                // asset, and a spot whose asset is null leaves the counts as they are.
                if (structure.GetStructureAsset().structureName == StructureName.TreeSpot)
                {
                    TreeAsset asset = (structure.GetStructureBehavior() as StructureBehavior.TreeBehavior).GetTreeAsset();
                    if (asset != null) AddPlantedTree(asset.treeName);
                }
            }
        }
        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            // Mirrors TargetableAddedToZone: the count taken away is for whatever tree asset the
            // spot has at removal time.
            Structure structure = targetable as Structure;
            if (structure != null)
            {
                if (structure.GetStructureAsset().structureName == StructureName.TreeSpot)
                {
                    TreeAsset asset = (structure.GetStructureBehavior() as StructureBehavior.TreeBehavior).GetTreeAsset();
                    if (asset != null) RemovePlantedTree(asset.treeName);
                }
            }
        }
    }



}
