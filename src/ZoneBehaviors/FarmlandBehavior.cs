/*
 * Runs a farmland zone that grows twelve field crops, plants apple and pear trees, and keeps
 * chickens, cows and sheep for milk, wool and eggs. It combines four trackers: animal, resource
 * production, soil planting and tree planting. It also keeps the soil structures inside the zone
 * and a per-tree planting count used for an achievement. The targetable callbacks keep the soil
 * list and the crop and tree counts in step as structures enter or leave the zone. Saving writes
 * all of this to JSON. Loading restores the trackers and tree counts, and binding restores the
 * trackers again and rebuilds the soil list from structure IDs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    /// <summary>
    /// JsonUtility cannot write dictionaries, so the tree counts are stored as two lists; index i
    /// in one matches index i in the other.
    /// </summary>
    [System.Serializable]
    public class FarmlandBehaviorSaveData : ISerializableItem
    {
        public AnimalZoneSaveData animalZoneSaveData;
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
        public CropZoneProductionTrackerSaveData soilSaveData;
        public ZoneProductionTrackerSaveData treeSaveData;
        public List<int> soilTargetStructureIDs;
        /// <summary>
        /// TreeName values are saved as ints.
        /// </summary>
        public List<int> totalPlantedTreesIDs;
        public List<int> totalPlantedTreesAmounts;
    }

    public class FarmlandBehavior : ZoneBehavior, IAnimalZone, IResourceProductionZone, ISoilPlantingZone, ITreePlantingZone
    {
        public AnimalZone animalZone;
        public ZoneResourceProductionTracker resourceProductionZone;
        public ZoneSoilPlantingTracker soilPlantingZone;
        public ZoneTreePlantingTracker treePlantingZone;

        // This list contains all the soil structures that should have crops planted on them
        private List<Structure> soilTargets;
        /// <summary>
        /// How many trees of each type have been planted, counted by IncrementTotalTreesPlanted; it
        /// only feeds the achievement check.
        /// </summary>
        private Dictionary<TreeName, int> totalPlantedTrees;

        public FarmlandBehavior(Zone parent)
        {
            this.parent = parent;
            // The goals cover crop harvesting, planting and treating; fruit tree planting;
            // processed goods such as grain, butter and cheese; and animal taming, milking,
            // shearing, egg collection, feeding and relocation.
            goals = new List<AIGoal>()
            {
                new GHarvestCrops(parent),
                new GPlantCrops(parent, CropName.Wheat),
                new GPlantCrops(parent, CropName.Oat),
                new GPlantCrops(parent, CropName.Rice),
                new GPlantCrops(parent, CropName.Rye),
                new GPlantCrops(parent, CropName.Barley),
                new GPlantCrops(parent, CropName.Cabbage),
                new GPlantCrops(parent, CropName.Carrot),
                new GPlantCrops(parent, CropName.Corn),
                new GPlantCrops(parent, CropName.Melon),
                new GPlantCrops(parent, CropName.Pumpkin),
                new GPlantCrops(parent, CropName.Parsnip),
                new GPlantCrops(parent, CropName.Potato),

                new GPlantTree(parent, TreeName.AppleTree),
                new GPlantTree(parent, TreeName.PearTree),

                new GProducePrioritisedResource(parent, ResourceName.Apples),
                new GProducePrioritisedResource(parent, ResourceName.Pears),

                new GTreatCrops(parent),
                new GProducePrioritisedResource(parent, ResourceName.Grain),
                new GProducePrioritisedResource(parent, ResourceName.Butter),
                new GProducePrioritisedResource(parent, ResourceName.Cheese),
                new GProducePrioritisedResource(parent, ResourceName.RiceGrain),
                new GFinishFlailing(parent),

                new GTameChicken(parent),
                new GTameCow(parent),
                new GTameSheep(parent),
                new GMilkCow(parent),
                new GShearSheep(parent),
                new GProduceEggs(parent),
                new GFillFeeder(parent),
                new GRelocateAnimal(parent),
                new GRelocateAnimalPrioritized(parent)
            };

            // Chicken, cow and sheep are the only species passed to this animal zone.
            animalZone = new AnimalZone(new List<AnimalName>() { AnimalName.Chicken,AnimalName.Cow,AnimalName.Sheep},parent);
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
            // All twelve crops start at zero.
            soilPlantingZone = new ZoneSoilPlantingTracker(new Dictionary<CropName, int>()
            {
                {CropName.Wheat, 0},
                {CropName.Barley, 0},
                {CropName.Oat, 0},
                {CropName.Rye, 0},
                {CropName.Rice, 0},
                {CropName.Corn, 0},
                {CropName.Cabbage, 0},
                {CropName.Potato, 0},
                {CropName.Parsnip, 0},
                {CropName.Carrot, 0},
                {CropName.Melon, 0},
                {CropName.Pumpkin, 0}
            }, 0.25f, true, parent);
            treePlantingZone = new ZoneTreePlantingTracker(true, parent);

            soilTargets = new List<Structure>();
            totalPlantedTrees = new Dictionary<TreeName, int>();
        }

        protected override string SerializeSpecific()
        {
            FarmlandBehaviorSaveData saveData = new FarmlandBehaviorSaveData();

            saveData.animalZoneSaveData = (AnimalZoneSaveData)animalZone.Serialize();
            saveData.resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            saveData.soilSaveData = (CropZoneProductionTrackerSaveData)soilPlantingZone.Serialize();
            saveData.treeSaveData = (ZoneProductionTrackerSaveData)treePlantingZone.Serialize();

            // Soil targets are saved as numeric IDs and resolved back to structures during
            // binding.
            saveData.soilTargetStructureIDs = new List<int>(soilTargets.Count);
            for (int i = 0; i < soilTargets.Count; i++)
            {
                saveData.soilTargetStructureIDs.Add(soilTargets[i].GetNumID());
            }

            saveData.totalPlantedTreesIDs = new List<int>();
            saveData.totalPlantedTreesAmounts = new List<int>();
            // Each entry writes its key and its amount in the same iteration, so the two lists
            // stay aligned.
            foreach (KeyValuePair<TreeName, int> kvp in totalPlantedTrees)
            {
                saveData.totalPlantedTreesIDs.Add((int)kvp.Key);
                saveData.totalPlantedTreesAmounts.Add(kvp.Value);
            }

            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            FarmlandBehaviorSaveData saveData = JsonUtility.FromJson<FarmlandBehaviorSaveData>(jsonData);
            // No null checks are made on these sections, so each tracker receives whatever the
            // JSON contained.
            animalZone.LoadSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
            soilPlantingZone.LoadSaveData(saveData.soilSaveData).MoveNext();
            treePlantingZone.LoadSaveData(saveData.treeSaveData).MoveNext();

            // Each amount is read at the same index as its ID, so the amounts list must be at
            // least as long as the IDs list. Dictionary.Add throws on a key that is already
            // present, so this expects a fresh dictionary that is loaded only once.
            if (saveData.totalPlantedTreesIDs != null)
            {
                for (int i = 0; i < saveData.totalPlantedTreesIDs.Count; i++)
                {
                    totalPlantedTrees.Add((TreeName)saveData.totalPlantedTreesIDs[i], saveData.totalPlantedTreesAmounts[i]);
                }
            }
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            FarmlandBehaviorSaveData saveData = JsonUtility.FromJson<FarmlandBehaviorSaveData>(jsonData);
            animalZone.BindSaveData(saveData.animalZoneSaveData).MoveNext();
            resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
            soilPlantingZone.BindSaveData(saveData.soilSaveData).MoveNext();
            treePlantingZone.BindSaveData(saveData.treeSaveData).MoveNext();

            // Soil targets are rebuilt here from IDs; IDs that no longer match a structure are
            // skipped.
            if (saveData.soilTargetStructureIDs != null)
            {
                for (int i = 0; i < saveData.soilTargetStructureIDs.Count; i++)
                {
                    Structure soilTarget = BuildManager.instance.structureDB.GetItemByID(saveData.soilTargetStructureIDs[i]);
                    if (soilTarget != null)
                    {
                        soilTargets.Add(soilTarget);
                    }
                }
            }
        }


        #region misc
        /// <summary>
        /// Starts a tree type at 1 on its first planting, then increments it on each later one.
        /// </summary>
        public void IncrementTotalTreesPlanted(TreeName treeName)
        {
            if (!totalPlantedTrees.ContainsKey(treeName))
            {
                totalPlantedTrees.Add(treeName, 1);
            }
            else
            {
                totalPlantedTrees[treeName]++;
            }

            // The stat is set only once both apple and pear counts reach 25. For example, with 25
            // apples and 24 pears nothing happens; the 25th pear sets it, and so does every
            // planting after that.
            if (totalPlantedTrees.TryGetValue(TreeName.AppleTree, out int applesAmount) &&
                    totalPlantedTrees.TryGetValue(TreeName.PearTree, out int pearAmount) &&
                    applesAmount >= 25 && pearAmount >= 25)
            {
                Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.EachFruitPlanted);
            }
        }
        #endregion

        #region IAnimalZone interface
        public AnimalZone GetAnimalZone()
        {
            return animalZone;
        }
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
        #region ISoilPlantingZone interface
        public ZoneSoilPlantingTracker GetSoilPlantingTracker()
        {
            return soilPlantingZone;
        }

        public float GetCropTargetRatio(CropName cropName)
        {
            return soilPlantingZone.GetTargetRatio(cropName);
        }

        public float GetCropAmountToTotalRatio(CropName cropName, int executionCounter = 0)
        {
            return soilPlantingZone.GetAmountToTotalRatio(cropName, executionCounter);
        }

        public int GetCropAmount(CropName cropName)
        {
            // Returns the amount planted in the current season, not a lifetime total.
            return soilPlantingZone.GetAmountPlantedInSeason(cropName);
        }

        public float GetIgnoreSoilPercentage()
        {
            return soilPlantingZone.GetIgnoreSoilPercentage();
        }

        public void SetIgnoreSoilPercentage(float newValue)
        {
            soilPlantingZone.SetIgnoreSoilPercentage(newValue);
        }

        /// <summary>
        /// Reports the zone as full once the planted share of soil spots reaches 1 minus the
        /// ignore-soil percentage.
        /// </summary>
        public bool IsOverPlantingLimit()
        {
            // With no soil spots there is nowhere to plant, so the zone counts as full; this also
            // avoids dividing by zero below.
            if(soilTargets.Count == 0)
            {
                return true;
            }

            // The float cast prevents integer division. Example: 20 spots with ignore 0.25 gives a
            // limit of 0.75; 15 planted gives 0.75, which is over the limit, while 14 gives 0.7,
            // which is not.
            return soilPlantingZone.GetAmountPlanted() / (float)soilTargets.Count >= 1.0f - soilPlantingZone.GetIgnoreSoilPercentage();
        }

        public bool HarvestPlantedCrop(CropName cropName)
        {
            return soilPlantingZone.HarvestCrop(cropName);
        }

        public bool AddPlantedCrop(CropName cropName)
        {
            return soilPlantingZone.PlantCrop(cropName);
        }

        public bool RemovePlantedCrop(CropName cropName)
        {
            return soilPlantingZone.RemoveCrop(cropName);
        }

        #endregion
        #region ITreePlantingZone interface
        public ZoneTreePlantingTracker GetTreePlantingTracker()
        {
            return treePlantingZone;
        }

        public float GetTreeTargetRatio(TreeName treeName)
        {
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
        /// Trees are counted one at a time in the tree tracker, separately from totalPlantedTrees.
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
        /// <summary>
        /// FarmingSpot structures join the soil list and add their planted crop, if any. TreeSpot
        /// structures add to the tree tracker only when they hold a fruit tree. Other structures
        /// are ignored.
        /// </summary>
        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            Structure structure = targetable as Structure;
            if (structure != null)
            {
                if (structure.GetStructureAsset().structureName == StructureName.FarmingSpot)
                {
                    soilTargets.Add(structure);
                    CropAsset crop = (structure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();

                    if (crop != null)
                    {
                        AddPlantedCrop(crop.cropName);
                    }
                }
                else if (structure.GetStructureAsset().structureName == StructureName.TreeSpot)
                {
                    // A TreeSpot is expected to carry a TreeBehavior; a null tree asset means the
                    // spot is empty.
                    TreeAsset tree = (structure.GetStructureBehavior() as StructureBehavior.TreeBehavior).GetTreeAsset();

                    if (tree != null && tree.IsFruitTree())
                    {
                        AddPlantedTree(tree.treeName);
                    }
                }

            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            Structure structure = targetable as Structure;
            if (structure != null)
            {
                if (structure.GetStructureAsset().structureName == StructureName.FarmingSpot)
                {
                    // List.Remove does nothing if the spot is absent. The crop is removed from the
                    // soil tracker so the planted count matches the remaining spots.
                    soilTargets.Remove(structure);
                    CropAsset crop = (structure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();

                    if (crop != null)
                    {
                        RemovePlantedCrop(crop.cropName);
                    }
                }
                else if (structure.GetStructureAsset().structureName == StructureName.TreeSpot)
                {
                    // Unlike the add path, removal does not check IsFruitTree, so any tree asset
                    // on a leaving spot is passed to RemovePlantedTree.
                    TreeAsset tree = (structure.GetStructureBehavior() as StructureBehavior.TreeBehavior).GetTreeAsset();
                    if (tree != null)
                    {
                        RemovePlantedTree(tree.treeName);
                    }
                }
            }
        }
    }
}
