/*
 * Sets out what a zone planting crops in soil must provide. Per crop it gives target and
 * amount-to-total ratios, an amount, and bool-returning plant, harvest and remove calls. It also
 * exposes an ignore-soil percentage with getter and setter, a planting-limit check and its
 * planting tracker.
 */
namespace ZoneBehaviors
{
    public interface ISoilPlantingZone
    {
        float GetCropTargetRatio(CropName resourceName);
        float GetCropAmountToTotalRatio(CropName resourceName, int executionCounter = 0);
        int GetCropAmount(CropName resourceName);
        float GetIgnoreSoilPercentage();
        void SetIgnoreSoilPercentage(float newValue);
        bool IsOverPlantingLimit();
        bool HarvestPlantedCrop(CropName resourceName);
        bool AddPlantedCrop(CropName resourceName);
        bool RemovePlantedCrop(CropName resourceName);
        ZoneSoilPlantingTracker GetSoilPlantingTracker();
    }
}
