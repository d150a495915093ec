/*
 * Runs a brewery zone that grows hops on trellises and brews them into beer barrels. It combines a
 * resource production tracker for beer and a soil planting tracker with a single hop entry, and it
 * keeps a list of the trellis structures inside the zone. When structures enter or leave the zone,
 * the callbacks update that list and add or remove any planted crop in the soil tracker. Saving
 * writes both trackers plus the trellis IDs. Loading restores the trackers, and binding restores
 * them again and rebuilds the trellis list by looking each ID up in the structure database.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    /// <summary>
    /// Flat container for JsonUtility, which needs the Serializable attribute to write the nested
    /// tracker data.
    /// </summary>
    [System.Serializable]
    public class BreweryBehaviorSaveData : ISerializableItem
    {
        public ZoneResourceProductionTrackerSaveData resourceSaveData;
        public CropZoneProductionTrackerSaveData soilSaveData;
        /// <summary>
        /// Trellises are saved as numeric IDs, not object references, and are resolved back to
        /// structures during binding.
        /// </summary>
        public List<int> soilTargetStructureIDs;
    }

    public class BreweryBehavior : ZoneBehavior, IResourceProductionZone, ISoilPlantingZone
    {
        private ZoneResourceProductionTracker resourceProductionZone;
        public ZoneSoilPlantingTracker soilPlantingZone;

        /// <summary>
        /// Trellis structures currently inside the zone, kept in sync by the targetable callbacks
        /// and by binding.
        /// </summary>
        private List<Structure> trellisTargets;

        public BreweryBehavior(Zone parent)
        {
            this.parent = parent;
            // Together these goals cover the chain from planting hops through harvesting and
            // treating, setting up the brewing station, starting and finishing the brew, and
            // clearing the barrel.
            goals = new List<AIGoal>()
            {
                new GPlantCrops(parent, CropName.Hop),
                new GHarvestCrops(parent),
                new GTreatCrops(parent),
                new GPrepareBrewingStation(parent, StructureName.BrewingStation),
                new GStartBrewingBeer(parent),
                new GFinishBrewing(parent, ResourceName.BeerBarrel),
                new GProducePrioritisedResource(parent, ResourceName.BeerBarrel),
                new GClearBrewingBarrel(parent)
            };

            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
            // Hop is the only crop entry, so the soil tracker's ratios and counts only ever
            // concern hops.
            soilPlantingZone = new ZoneSoilPlantingTracker(new Dictionary<CropName, int>(){
            { CropName.Hop, 1 }
            }, 1.0f, false, parent);
            trellisTargets = new List<Structure>();
        }

        protected override string SerializeSpecific()
        {
            BreweryBehaviorSaveData saveData = new BreweryBehaviorSaveData();

            // The casts assume each tracker's Serialize returns its own save data type; any other
            // type would throw InvalidCastException.
            saveData.resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            saveData.soilSaveData = (CropZoneProductionTrackerSaveData)soilPlantingZone.Serialize();

            // The capacity is set to the trellis count, since exactly one ID is written per
            // trellis.
            saveData.soilTargetStructureIDs = new List<int>(trellisTargets.Count);
            for (int i = 0; i < trellisTargets.Count; i++)
            {
                saveData.soilTargetStructureIDs.Add(trellisTargets[i].GetNumID());
            }

            return JsonUtility.ToJson(saveData);
        }

        /// <summary>
        /// Each part is restored only if it is present, so missing fields in older or partial JSON
        /// are skipped rather than passed on as null. Trellises are not restored here; binding
        /// handles them.
        /// </summary>
        protected override void LoadSaveDataSpecific(string jsonData)
        {
            BreweryBehaviorSaveData saveData = JsonUtility.FromJson<BreweryBehaviorSaveData>(jsonData);

            if(saveData != null)
            {
                if(saveData.resourceSaveData != null)
                {
                    resourceProductionZone.LoadSaveData(saveData.resourceSaveData).MoveNext();
                }

                if(saveData.soilSaveData != null)
                {
                    soilPlantingZone.LoadSaveData(saveData.soilSaveData).MoveNext();
                }
            }
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            BreweryBehaviorSaveData saveData = JsonUtility.FromJson<BreweryBehaviorSaveData>(jsonData);

            if (saveData != null)
            {
                if (saveData.resourceSaveData != null)
                {
                    resourceProductionZone.BindSaveData(saveData.resourceSaveData).MoveNext();
                }

                if (saveData.soilSaveData != null)
                {
                    soilPlantingZone.BindSaveData(saveData.soilSaveData).MoveNext();
                }

                // Trellises are rebuilt from IDs here, in the bind pass. IDs that no longer match
                // a structure come back null and are dropped.
                if (saveData.soilTargetStructureIDs != null)
                {
                    for (int i = 0; i < saveData.soilTargetStructureIDs.Count; i++)
                    {
                        Structure trellisTarget = BuildManager.instance.structureDB.GetItemByID(saveData.soilTargetStructureIDs[i]);
                        if (trellisTarget != null)
                        {
                            trellisTargets.Add(trellisTarget);
                        }
                    }
                }
            }   
        }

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

        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            // The as-cast gives null for targetables that are not structures, and those are
            // ignored.
            Structure newStructure = targetable as Structure;

            if (newStructure != null && newStructure.GetStructureAsset().structureName == StructureName.Trellis)
            {
                trellisTargets.Add(newStructure);
                // A trellis is expected to carry a PlantBehavior. GetCropAsset returning null
                // means the trellis has nothing planted, so no crop is counted.
                CropAsset crop = (newStructure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();

                if (crop != null)
                {
                    AddPlantedCrop(crop.cropName);
                }   
            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            Structure removedStructure = targetable as Structure;

            if (removedStructure != null && removedStructure.GetStructureAsset().structureName == StructureName.Trellis)
            {
                // List.Remove does nothing if the structure was never added, so removing a trellis
                // twice leaves the list unchanged.
                trellisTargets.Remove(removedStructure);
                // This mirrors the add path: a planted trellis leaving the zone takes its crop out
                // of the soil tracker.
                CropAsset crop = (removedStructure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();

                if (crop != null)
                {
                    RemovePlantedCrop(crop.cropName);
                }
            }
        }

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

        public bool IsOverPlantingLimit()
        {
            // Brewery never goes over the planting limit
            return false;
        }

        /// <summary>
        /// Harvest, plant and remove all delegate to the soil tracker and return its success flag.
        /// Plant and remove are also driven by the trellis callbacks above.
        /// </summary>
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
    }
}
