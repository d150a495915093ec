/*
 * Sets out what a zone producing resources must provide. Per resource name it gives a target
 * ratio, an amount-to-total ratio and an amount, plus bool-returning add and remove calls and its
 * production tracker.
 */
namespace ZoneBehaviors
{
    public interface IResourceProductionZone
    {
        float GetTargetRatio(ResourceName resourceName);
        float GetAmountToTotalRatio(ResourceName resourceName, int executionCounter = 0);
        int GetAmount(ResourceName resourceName);
        bool AddAmount(ResourceName resourceName, int amount);
        bool RemoveAmount(ResourceName resourceName, int amount);
        ZoneResourceProductionTracker GetProductionTracker();
    }
}
