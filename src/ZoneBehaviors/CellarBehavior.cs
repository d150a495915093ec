/*
 * Runs a cellar zone where the Winemakers work group grows grapes on trellises and brews wine and
 * mead. Two trackers share the zone's state: a ZoneResourceProductionTracker for resource counts
 * and a ZoneSoilPlantingTracker for planted crops, and trellisTargets lists the Trellis structures
 * in the zone. TargetableAddedToZone and TargetableRemovedFromZone keep the trellis list and the
 * planted-crop count in step, and saving writes both trackers plus the trellis IDs into a single
 * CellarBehaviorSaveData. Loading restores only the trackers; the trellis list is rebuilt from IDs
 * during Bind.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZoneBehaviors
{
    public class CellarBehavior : ZoneBehavior, IResourceProductionZone, ISoilPlantingZone
    {
        /// <summary>
        /// Holds resource counts; the IResourceProductionZone members forward to it.
        /// </summary>
        ZoneResourceProductionTracker resourceProductionZone = null;
        /// <summary>
        /// Crop bookkeeping for the trellises; the ISoilPlantingZone members forward to it, and it
        /// is also public so other code can reach it directly.
        /// </summary>
        public ZoneSoilPlantingTracker soilPlantingZone;

        /// <summary>
        /// Trellis structures currently in the zone. They are kept in memory as Structure
        /// references and saved only as numeric IDs.
        /// </summary>
        List<Structure> trellisTargets = default;


        public CellarBehavior(Zone parent)
        {
            this.parent = parent;

            // Every goal here is bound to the Winemakers work group, covering planting, harvesting
            // and treating grapes, preparing the brewing station, filling the mashing tub and the
            // brewing barrel, finishing wine and mead barrels and clearing the barrel.
            this.goals = new List<AIGoal>
            {
                new GPlantCropsWithWorkGroup(parent,CropName.Grape,WorkGroupName.Winemakers),
                new GHarvestCropsWithWorkGroup(parent,WorkGroupName.Winemakers),
                new GTreatCropsWithWorkGroup(parent,WorkGroupName.Winemakers),
                new GPrepareBrewingStationForWorkGroup(parent,StructureName.BrewingStation,WorkGroupName.Winemakers),
                new GFillMashingTubWithGrapes(parent,WorkGroupName.Winemakers),
                new GFillBrewingBarrelWithHoney(parent,WorkGroupName.Winemakers),
                new GFinishBrewingWithWorkGroup(parent,ResourceName.WineBarrel,WorkGroupName.Winemakers),
                new GFinishBrewingWithWorkGroup(parent,ResourceName.MeadBarrel,WorkGroupName.Winemakers),
                new GClearBrewingBarrelWithWorkGroup(parent,WorkGroupName.Winemakers),
            };

            resourceProductionZone = new ZoneResourceProductionTracker(parent.GetZoneAsset().resourceProduction, parent);
            // Grape is the only crop, with weight 1, so the zone never switches to another crop; the
            // ignore-soil percentage is left unused.
            soilPlantingZone = new ZoneSoilPlantingTracker(new Dictionary<CropName, int> { { CropName.Grape, 1 } }, ignoreSoilPercentage: 1.0f, useIgnoreSoilPercentage: false, parent);
            // Starts empty; it is filled by TargetableAddedToZone and by BindSaveDataSpecific.
            trellisTargets = new List<Structure>();
        }

        protected override string SerializeSpecific()
        {
            // Combines both trackers and the trellis list into a single object, so JsonUtility
            // writes one JSON string for the whole cellar.
            CellarBehaviorSaveData save = new CellarBehaviorSaveData();
            save.resourceSaveData = (ZoneResourceProductionTrackerSaveData)resourceProductionZone.Serialize();
            save.soilSaveData = (CropZoneProductionTrackerSaveData)soilPlantingZone.Serialize();
            save.soilTargetStructureIDs = new List<int>(trellisTargets.Count);
            for (int i = 0; i < trellisTargets.Count; i++)
            {
                // Stores each trellis as its GetNumID value, because BindSaveDataSpecific resolves
                // these numbers back to structures through BuildManager's structureDB.
                save.soilTargetStructureIDs.Add(trellisTargets[i].GetNumID());
            }

            string jsonData = JsonUtility.ToJson(save);
            return jsonData;
        }

        protected override void LoadSaveDataSpecific(string jsonData)
        {
            CellarBehaviorSaveData loadedData = JsonUtility.FromJson<CellarBehaviorSaveData>(jsonData);
            // Each part is null-checked, so JSON missing a section leaves that tracker as the
            // constructor built it instead of throwing.
            if (loadedData != null)
            {
                if (loadedData.resourceSaveData != null)
                {
                    resourceProductionZone.LoadSaveData(loadedData.resourceSaveData).MoveNext();
                }
                if (loadedData.soilSaveData != null)
                {
                    // Trellis IDs are not read here; the structures are resolved only in
                    // BindSaveDataSpecific.
                    soilPlantingZone.LoadSaveData(loadedData.soilSaveData).MoveNext();
                }
            }
        }

        protected override void BindSaveDataSpecific(string jsonData)
        {
            CellarBehaviorSaveData loadedData = JsonUtility.FromJson<CellarBehaviorSaveData>(jsonData);
            if (loadedData != null)
            {
                if (loadedData.resourceSaveData != null)
                {
                    resourceProductionZone.BindSaveData(loadedData.resourceSaveData).MoveNext();
                }
                if (loadedData.soilSaveData != null)
                {
                    soilPlantingZone.BindSaveData(loadedData.soilSaveData).MoveNext();
                }
                // Resolved IDs are appended to trellisTargets without clearing it first, so the
                // list ends up as whatever it already held plus every ID that still resolves.
                if (loadedData.soilTargetStructureIDs != null)
                {
                    for (int i = 0; i < loadedData.soilTargetStructureIDs.Count; i++)
                    {
                        var target = BuildManager.instance.structureDB.GetItemByID(loadedData.soilTargetStructureIDs[i]);
                        // An ID that no longer matches a structure in structureDB is skipped, so
                        // the restored list can be shorter than the saved one.
                        if (target != null)
                        {
                            trellisTargets.Add(target);
                        }
                    }
                }
            }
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

        public override void TargetableAddedToZone(IAITargetable targetable)
        {
            var structure = targetable as Structure;
            // Only Trellis structures count; any other targetable, or anything that is not a
            // Structure, leaves the zone unchanged.
            if (structure != null && structure.GetStructureAsset().structureName == StructureName.Trellis)
            {
                trellisTargets.Add(structure);
                // The structure behavior is cast with as to PlantBehavior before GetCropAsset is
                // called. When the trellis has no crop asset yet, it is still tracked but no
                // planted crop is counted.
                var bush = (structure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();
                if (bush != null)
                {
                    // Goes through AddPlantedCrop, so the soil tracker's PlantCrop records the
                    // trellis's crop.
                    AddPlantedCrop(bush.cropName);
                }
            }
        }

        public override void TargetableRemovedFromZone(IAITargetable targetable)
        {
            var structure = targetable as Structure;
            if (structure != null && structure.GetStructureAsset().structureName == StructureName.Trellis)
            {
                // List.Remove drops the first matching reference and returns false if the trellis
                // was not in the list; the crop count is adjusted either way.
                trellisTargets.Remove(structure);
                var bush = (structure.GetStructureBehavior() as StructureBehavior.PlantBehavior).GetCropAsset();
                if(bush != null)
                {
                    // Mirrors the add path: the trellis's crop, if it has one, is taken off the
                    // soil tracker through RemoveCrop.
                    RemovePlantedCrop(bush.cropName);
                }
            }
        }
        public ZoneSoilPlantingTracker GetSoilPlantingTracker()
        {
            return soilPlantingZone;
        }

        /// <summary>
        /// Because Grape is the only crop configured in the tracker, any other crop name is
        /// answered by the tracker's own handling of unknown crops.
        /// </summary>
        public float GetCropTargetRatio(CropName cropName)
        {
            return soilPlantingZone.GetTargetRatio(cropName);
        }

        public float GetCropAmountToTotalRatio(CropName cropName, int executionCounter = 0)
        {
            return soilPlantingZone.GetAmountToTotalRatio(cropName, executionCounter);
        }

        /// <summary>
        /// Returns the soil tracker's GetAmountPlantedInSeason count rather than a resource amount
        /// from the production tracker.
        /// </summary>
        public int GetCropAmount(CropName cropName)
        {
            return soilPlantingZone.GetAmountPlantedInSeason(cropName);
        }

        /// <summary>
        /// Reads and writes the tracker's ignore-soil value, which the constructor set to 1.0 with
        /// its use switched off.
        /// </summary>
        public float GetIgnoreSoilPercentage()
        {
            return soilPlantingZone.GetIgnoreSoilPercentage();
        }

        public void SetIgnoreSoilPercentage(float newValue)
        {
            soilPlantingZone.SetIgnoreSoilPercentage(newValue);
        }

        /// <summary>
        /// Always false, so anything that checks this limit never holds back planting in a cellar.
        /// </summary>
        public bool IsOverPlantingLimit()
        {
            return false;
        }

        /// <summary>
        /// Harvest, plant and remove all return the soil tracker's own result unchanged; the
        /// trellis handlers above ignore it.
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
    }
}
