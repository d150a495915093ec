/*
 * Tracks crop planting in a zone with two ZoneTrackingUtility instances built over the same crops
 * and priorities: one counts what was planted over the season, the other what is in the ground
 * now. Planting adds to both, removing takes from both, and harvesting takes only from the current
 * count, so the season total keeps harvested crops. Priorities, ratios and season amounts are all
 * read from the season tracker. Saving flattens each tracker into parallel key, priority and
 * amount arrays, and loading rebuilds dictionaries from them. An ignore-soil percentage, clamped
 * by its setter, and a usage flag ride along.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors
{
    public class ZoneSoilPlantingTracker : ISerializable
    {
        //Crop Production Data
        ZoneTrackingUtility<CropName> plantedOverSeasonTracker;
        /// <summary>
        /// Built with false as its first argument, while the season tracker gets true.
        /// </summary>
        ZoneTrackingUtility<CropName> currentlyPlantedTracker;
        /// <summary>
        /// Set only in the constructor and never saved, so whoever rebuilds the tracker must supply
        /// it again.
        /// </summary>
        private bool useIgnoreSoilPercentage;

        //IgnoreSoilPercentage
        private float ignoreSoilPercentage;

        /// <summary>
        /// The crop set is taken from the priority keys, so a crop must have a priority entry to be
        /// tracked. Both trackers receive the same cropPriorities object.
        /// </summary>
        public ZoneSoilPlantingTracker(Dictionary<CropName, int> cropPriorities, float ignoreSoilPercentage,
            bool useIgnoreSoilPercentage, Zone parent)
        {
            var cropNames = new HashSet<CropName>();
            foreach (var cropPriority in cropPriorities)
            {
                cropNames.Add(cropPriority.Key);
            }

            // Stored as given here; only SetIgnoreSoilPercentage clamps.
            this.ignoreSoilPercentage = ignoreSoilPercentage;
            this.useIgnoreSoilPercentage = useIgnoreSoilPercentage;

            plantedOverSeasonTracker = new ZoneTrackingUtility<CropName>(true, cropPriorities, cropNames, parent);
            currentlyPlantedTracker = new ZoneTrackingUtility<CropName>(false, cropPriorities, cropNames, parent);
        }

        public ISerializableItem Serialize()
        {
            // Parallel arrays: index i of keys, priorities and amounts together describe one crop.
            var cropZoneProductionTrackerSaveData = new CropZoneProductionTrackerSaveData();
            // Production
            var productionPriorities = plantedOverSeasonTracker.GetResourcePriorities();
            var productionAmounts = plantedOverSeasonTracker.GetResourceProduction();

            cropZoneProductionTrackerSaveData.productionKeys = new int[productionPriorities.Count];
            cropZoneProductionTrackerSaveData.productionPriorities = new int[productionPriorities.Count];
            cropZoneProductionTrackerSaveData.productionAmount = new int[productionPriorities.Count];
            cropZoneProductionTrackerSaveData.productionKeys = new int[productionPriorities.Count];

            int i = 0;
            // Iterates priorities and reads amounts by the same key, so each prioritized crop
            // needs an amount entry. For example, crops A:2 and B:1 with amounts A:5 and B:0 give
            // keys [A, B], priorities [2, 1] and amounts [5, 0].
            foreach (var productionPriority in productionPriorities)
            {
                cropZoneProductionTrackerSaveData.productionKeys[i] = (int)productionPriority.Key;
                cropZoneProductionTrackerSaveData.productionPriorities[i] = productionPriority.Value;
                cropZoneProductionTrackerSaveData.productionAmount[i] = productionAmounts[productionPriority.Key];
                i++;
            }

            // Planted
            var plantedPriorities = currentlyPlantedTracker.GetResourcePriorities();
            var plantedAmounts = currentlyPlantedTracker.GetResourceProduction();

            cropZoneProductionTrackerSaveData.plantedKeys = new int[plantedPriorities.Count];
            cropZoneProductionTrackerSaveData.plantedPriorities = new int[plantedPriorities.Count];
            cropZoneProductionTrackerSaveData.plantedAmount = new int[plantedPriorities.Count];
            cropZoneProductionTrackerSaveData.plantedKeys = new int[plantedPriorities.Count];

            var index = 0;
            foreach (var plantedPriority in plantedPriorities)
            {
                cropZoneProductionTrackerSaveData.plantedKeys[index] = (int)plantedPriority.Key;
                cropZoneProductionTrackerSaveData.plantedPriorities[index] = plantedPriority.Value;
                cropZoneProductionTrackerSaveData.plantedAmount[index] = plantedAmounts[plantedPriority.Key];
                index++;
            }

            // Only the percentage is written; useIgnoreSoilPercentage is not.
            cropZoneProductionTrackerSaveData.ignoreSoilPercentage = ignoreSoilPercentage;
            return cropZoneProductionTrackerSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // A null input casts to null and leads to the early exit below; a save item of another
            // type makes the cast throw.
            var cropZoneProductionTrackerSaveData = (CropZoneProductionTrackerSaveData)saveData;

            var plantingPriorities = new Dictionary<CropName, int>();
            var plantingAmounts = new Dictionary<CropName, int>();

            // A save without productionKeys leaves both trackers and the percentage at their
            // constructed state.
            if (cropZoneProductionTrackerSaveData == null ||
                cropZoneProductionTrackerSaveData.productionKeys == null)
            {
                yield break;
            }

            for (int i = 0; i < cropZoneProductionTrackerSaveData.productionKeys.Length; i++)
            {
                var cropName = (CropName)cropZoneProductionTrackerSaveData.productionKeys[i];
                // Dictionary.Add throws if a crop key repeats in the save.
                plantingPriorities.Add(cropName, cropZoneProductionTrackerSaveData.productionPriorities[i]);
                plantingAmounts.Add(cropName, cropZoneProductionTrackerSaveData.productionAmount[i]);
            }

            // Both dictionaries are passed by ref, so they may be replaced or edited before they
            // are applied.
            VersionPatchUtilities.ValidatePlantingPriorities(ref plantingPriorities, ref plantingAmounts);

            plantedOverSeasonTracker.LoadProductionPriorities(plantingPriorities);
            plantedOverSeasonTracker.LoadProductionAmounts(plantingAmounts);

            // When plantedKeys is null, the current tracker keeps its constructed state while the
            // season data still loads.
            if (cropZoneProductionTrackerSaveData.plantedKeys != null)
            {
                var plantedPriorities = new Dictionary<CropName, int>();
                var plantedAmounts = new Dictionary<CropName, int>();

                for (int i = 0; i < cropZoneProductionTrackerSaveData.plantedKeys.Length; i++)
                {
                    var cropName = (CropName)cropZoneProductionTrackerSaveData.plantedKeys[i];
                    plantedPriorities.Add(cropName,
                        cropZoneProductionTrackerSaveData.plantedPriorities[i]);
                    plantedAmounts.Add(cropName,
                        cropZoneProductionTrackerSaveData.plantedAmount[i]);
                }

                currentlyPlantedTracker.LoadProductionPriorities(plantedPriorities);
                currentlyPlantedTracker.LoadProductionAmounts(plantedAmounts);
            }

            // The loaded percentage is neither clamped nor announced through the event.
            ignoreSoilPercentage = cropZoneProductionTrackerSaveData.ignoreSoilPercentage;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        public float GetPlantedCoverage()
        {
            return 0.0f;
        }
 
        /// <summary>
        /// Forwards teardown to both trackers.
        /// </summary>
        public void OnDestroy()
        {
            plantedOverSeasonTracker.OnDestroy();
            currentlyPlantedTracker.OnDestroy();
        }

        public Dictionary<CropName, int> GetResourcePriorities()
        {
            return plantedOverSeasonTracker.GetResourcePriorities();
        }

        public void SetProductionPriority(CropName productionKey, int priority)
        {
            plantedOverSeasonTracker.SetProductionPriority(productionKey, priority);
        }

        public float GetTargetRatio(CropName productionKey)
        {
            return plantedOverSeasonTracker.GetTargetRatio(productionKey);
        }

        /// <summary>
        /// executionCounter is passed unchanged to the season tracker.
        /// </summary>
        public float GetAmountToTotalRatio(CropName productionKey, int executionCounter = 0)
        {
            return plantedOverSeasonTracker.GetAmountToTotalRatio(productionKey, executionCounter);
        }

        /// <summary>
        /// This count includes harvested crops, because HarvestCrop does not touch the season
        /// tracker.
        /// </summary>
        public int GetAmountPlantedInSeason(CropName productionKey)
        {
            return plantedOverSeasonTracker.GetAmount(productionKey);
        }

        public float GetIgnoreSoilPercentage()
        {
            return ignoreSoilPercentage;
        }

        /// <summary>
        /// Clamps the stored value to 0..1, then raises soilPercentageAdjustedEvent.
        /// </summary>
        public void SetIgnoreSoilPercentage(float newVal)
        {
            ignoreSoilPercentage = Mathf.Clamp01(newVal);
            WorldManager.instance.soilPercentageAdjustedEvent.Invoke(newVal);
        }

        public int GetAmountPlanted()
        {
            return currentlyPlantedTracker.GetTotalAmount();
        }

        /// <summary>
        /// Lowers only the current count, leaving the season total as planted.
        /// </summary>
        public bool HarvestCrop(CropName productionKey, int amount = 1)
        {
            var resultCurrently = currentlyPlantedTracker.RemoveAmount(productionKey, amount);
            
            return resultCurrently;
        }

        /// <summary>
        /// The event fires before either tracker changes and whether or not the adds succeed. Both
        /// adds always run, and the result is true only if both succeed.
        /// </summary>
        public bool PlantCrop(CropName productionKey, int amount = 1)
        {
            WorldManager.instance.cropPlantedEvent.Invoke(productionKey, amount);
            
            var resultOverSeason = plantedOverSeasonTracker.AddAmount(productionKey, amount);
            var resultCurrently = currentlyPlantedTracker.AddAmount(productionKey, amount);

            return resultOverSeason && resultCurrently;
        }

        /// <summary>
        /// Unlike harvesting, removal undoes a planting in both counts. Both removals run even if
        /// the first fails.
        /// </summary>
        public bool RemoveCrop(CropName productionKey, int amount = 1)
        {
            var resultOverSeason = plantedOverSeasonTracker.RemoveAmount(productionKey, amount);
            var resultCurrently = currentlyPlantedTracker.RemoveAmount(productionKey, amount);

            return resultOverSeason && resultCurrently;
        }

        public bool IsUsignIgnoreSoilPercentage()
        {
            return useIgnoreSoilPercentage;
        }
    }
}
