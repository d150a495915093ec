/*
 * Sets out what a tree-planting zone must provide per tree name: target and amount-to-total
 * ratios, an amount, bool-returning add and remove calls, and its tracker.
 */
namespace ZoneBehaviors
{
    public interface ITreePlantingZone
    {
        float GetTreeTargetRatio(TreeName resourceName);
        float GetTreeAmountToTotalRatio(TreeName resourceName, int executionCounter = 0);
        int GetTreeAmount(TreeName resourceName);
        bool AddPlantedTree(TreeName resourceName);
        bool RemovePlantedTree(TreeName resourceName);
        ZoneTreePlantingTracker GetTreePlantingTracker();
    }
}
