/*
 * Runs an apothecary zone: it sets up the herbalist AI goals, tracks how much of each remedy the
 * zone should make, and tracks the crops planted in the zone's homegrowing pots. Pots arrive and
 * leave through TargetableAddedToZone and TargetableRemovedFromZone, which keep the soilTargets
 * list and the soil tracker's planted counts in step. Saving writes both trackers and the pots'
 * numeric IDs into one JSON object. LoadSaveDataSpecific restores the two trackers only, while
 * BindSaveDataSpecific rebinds them and turns the saved IDs back into Structure references.
 * IsOverPlantingLimit combines both sides by comparing planted crops against the pot count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors {
    [System.Serializable]
    public class ApothecaryBehaviorSaveData : ISerializableItem {
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
        public CropZoneProductionTrackerSaveData soilSaveData;
        /// <summary>
        /// Numeric IDs of the pots in soilTargets, in list order; they become Structure references
        /// again only during binding.
        /// </summary>
        public List<int> soilTargetStructureIDs;
    }
    public class ApothecaryBehavior : ZoneBehavior, IResourceProductionZone, ISoilPlantingZone {
        private ZoneResourceProductionTracker resourceProductionZone;
        /// <summary>
        /// Holds the per-crop planted counts; IsOverPlantingLimit compares its total planted amount
        /// against soilTargets.Count.
        /// </summary>
        public ZoneSoilPlantingTracker soilPlantingZone;
        /// <summary>
        /// Small homegrowing pots currently in the zone; its Count is the capacity used by
        /// IsOverPlantingLimit.
        /// </summary>
        private List<Structure> soilTargets;

        public ApothecaryBehavior(Zone parent) {
            this.parent = parent;
            // One harvest goal and four planting goals use the Herbalists work group, followed by
            // three production goals for Cure, Salve and Bandage.
            this.goals = new List<AIGoal>() {
                new GHarvestWildCropsWithWorkGroup(parent, WorkGroupName.Herbalists),
                new GPlantCropsWithWorkGroup(parent, CropName.Echinacea, WorkGroupName.Herbalists),
                new GPlantCropsWithWorkGroup(parent, CropName.Dandellion, WorkGroupName.Herbalists),
                new GPlantCropsWithWorkGroup(parent, CropName.Lavender, WorkGroupName.Herbalists),
                new GPlantCropsWithWorkGroup(parent, CropName.Mushroom, WorkGroupName.Herbalists),
                new GProducePrioritisedResource(parent, ResourceName.Cure, false),
                new GProducePrioritisedResource(parent, ResourceName.Salve, false),
                new GProducePrioritisedResource(parent, ResourceName.Bandage, false)
            };
            // Target amounts come from the resourceProduction settings on the parent zone's asset.
            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);

            // Lists the same four crops the planting goals above use, each with the value 1.
            this.soilPlantingZone = new ZoneSoilPlantingTracker(new Dictionary<CropName, int>() { { CropName.Dandellion, 1 }, { CropName.Echinacea, 1 }, { CropName.Lavender, 1 }, { CropName.Mushroom, 1 } }, 0, false, parent);
            // Starts empty; pots are added as they enter the zone or when saved IDs are rebound.
            soilTargets = new List<Structure>();
        }

        protected override string SerializeSpecific() {
            ApothecaryBehaviorSaveData saveData = new ApothecaryBehaviorSaveData();

            // Both casts expect Serialize to return exactly these save-data types; any other type
            // throws InvalidCastException here.
            saveData.resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            saveData.soilSaveData = (CropZoneProductionTrackerSaveData)soilPlantingZone.Serialize();

            // Capacity is preset to the pot count, and IDs keep the order of soilTargets.
            saveData.soilTargetStructureIDs = new List<int>(soilTargets.Count);
            for (int i=0; i<soilTargets.Count; i++) {
                saveData.soilTargetStructureIDs.Add(soilTargets[i].GetNumID());
            }

            return JsonUtility.ToJson(saveData);
        }

        protected override void LoadSaveDataSpecific(string jsonData) {
            ApothecaryBehaviorSaveData saveData = JsonUtility.FromJson<ApothecaryBehaviorSaveData>(jsonData);
            // MoveNext advances each returned enumerator a single time rather than running it to
            // the end; soilTargets is not touched here.
            resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
            soilPlantingZone.LoadSaveData(saveData.soilSaveData).MoveNext();
        }

        protected override void BindSaveDataSpecific(string jsonData) {
            ApothecaryBehaviorSaveData saveData = JsonUtility.FromJson<ApothecaryBehaviorSaveData>(jsonData);
            resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
            soilPlantingZone.BindSaveData(saveData.soilSaveData).MoveNext();

            // A null ID list leaves soilTargets as it is.
            if(saveData.soilTargetStructureIDs != null) {
                for(int i=0; i<saveData.soilTargetStructureIDs.Count; i++) {
                    Structure structure = BuildManager.instance.structureDB.GetItemByID(saveData.soilTargetStructureIDs[i]);
                    // IDs the structure database does not resolve are dropped, so soilTargets can
                    // end up shorter than the saved list.
                    if(structure != null) {
                        soilTargets.Add(structure);
                    }
                }
            }
        }

        //ZONE RESOURCE PRODUCTION
        public float GetTargetRatio(ResourceName resourceName) {
            return resourceProductionZone.GetTargetRatio(resourceName);
        }

        public float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0) {
            return resourceProductionZone.GetAmountToTotalRatio(resourceName, executionCounter);
        }

        public int GetAmount(ResourceName resourceName) {
            return resourceProductionZone.GetAmount(resourceName);
        }

        public bool AddAmount(ResourceName resourceName, int amount) {
            return resourceProductionZone.AddAmount(resourceName, amount);
        }
        public bool RemoveAmount(ResourceName resourceName, int amount) {
            return resourceProductionZone.RemoveAmount(resourceName, amount);
        }

        public ZoneResourceProductionTracker GetProductionTracker() {
            return resourceProductionZone;
        }

        public override void TargetableAddedToZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            // Only SmallHomegrowingPot structures count as soil; other targetables and structures
            // are ignored.
            if(structure != null && structure.GetStructureAsset().structureName == StructureName.SmallHomegrowingPot) {
                soilTargets.Add(structure);
                // The pot's behavior is used as a PlantBehavior. A pot that already has a crop
                // counts as planted straight away, while an empty pot (null crop) adds capacity
                // only.
                CropAsset crop = (structure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();
                if(crop != null) {
                    AddPlantedCrop(crop.cropName);
                }
            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable) {
            Structure structure = targetable as Structure;
            if (structure != null && structure.GetStructureAsset().structureName == StructureName.SmallHomegrowingPot) {
                // Mirrors the add path: a planted pot that leaves takes away one unit of capacity
                // and one planted crop.
                soilTargets.Remove(structure);
                CropAsset crop = (structure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();
                if (crop != null) {
                    RemovePlantedCrop(crop.cropName);
                }
            }
        }

        //SOIL PLANTING ZONE
        public ZoneSoilPlantingTracker GetSoilPlantingTracker() {
            return soilPlantingZone;
        }
        public float GetCropTargetRatio(CropName cropName) {
            return soilPlantingZone.GetTargetRatio(cropName);
        }
        public float GetCropAmountToTotalRatio(CropName cropName, int executionCounter = 0) {
            return soilPlantingZone.GetAmountToTotalRatio(cropName, executionCounter);
        }
        public int GetCropAmount(CropName cropName) {
            // Reads the amount planted this season from the soil tracker, not a resource amount.
            return soilPlantingZone.GetAmountPlantedInSeason(cropName);
        }
        public float GetIgnoreSoilPercentage() {
            return soilPlantingZone.GetIgnoreSoilPercentage();
        }
        public void SetIgnoreSoilPercentage(float newValue) {
            soilPlantingZone.SetIgnoreSoilPercentage(newValue);
        }
        public bool IsOverPlantingLimit() {
            // With no pots the zone always counts as full, which also keeps the division below
            // from using zero.
            if (soilTargets.Count == 0) {
                return true;
            }
            // Example: with 4 pots, 3 planted and an ignore percentage of 0.25, 3/4 = 0.75 >=
            // 0.75, so planting stops; with 0, all 4 must be planted before the limit is reached.
            return (soilPlantingZone.GetAmountPlanted() / (float)soilTargets.Count) >= (1f - soilPlantingZone.GetIgnoreSoilPercentage());
        }
        public bool HarvestPlantedCrop(CropName cropName) {
            // Each of these three calls changes the tracker by exactly one crop.
            return soilPlantingZone.HarvestCrop(cropName, 1);
        }
        public bool AddPlantedCrop(CropName cropName) {
            return soilPlantingZone.PlantCrop(cropName, 1);
        }
        public bool RemovePlantedCrop(CropName cropName) {
            return soilPlantingZone.RemoveCrop(cropName, 1);
        }
    }
}
