/*
 * Tracks tree planting priorities and counts for a zone through a single ZoneTrackingUtility and
 * forwards priority, ratio and amount calls to it. The constructor chooses default priorities:
 * either a fruit-only apple and pear set or a full set of tree types. Saving and loading use
 * parallel key, priority and amount arrays.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZoneBehaviors
{
    public class ZoneTreePlantingTracker : ISerializable
    {
        ZoneTrackingUtility<TreeName> tracker;

        /// <summary>
        /// Example: a fruit-only zone that is not RoyalForest starts with only apples enabled, at
        /// priority 1.
        /// </summary>
        public ZoneTreePlantingTracker(bool onlyFruitTrees, Zone parent)
        {
            Dictionary<TreeName, int> defaultTreePriorities = null;
            if (onlyFruitTrees)
            {
                defaultTreePriorities = new Dictionary<TreeName, int>
                {
                    {TreeName.AppleTree, parent.GetZoneAsset().zoneName==ZoneName.RoyalForest ? 0:1}, // Only for Royal forest production is 0, others use 1
                    {TreeName.PearTree, 0} //Should be 0 as default
                };
            }
            else
            {
                // Every listed tree starts at priority 1 except BlueberryBush at 0.
                defaultTreePriorities = new Dictionary<TreeName, int>
                {
                    {TreeName.OakTree, 1},
                    {TreeName.MapleTree, 1},
                    {TreeName.PoplarTree, 1},
                    {TreeName.Spruce, 1},
                    {TreeName.BirchTree, 1},
                    {TreeName.AppleTree, 1},
                    {TreeName.PearTree, 1},
                    {TreeName.BlueberryBush, 0}
                };
            }

            // The tracked set is exactly the priority keys, so a tree left out of these defaults
            // is not in the set.
            var treeNames = new HashSet<TreeName>();
            foreach (var cropPriority in defaultTreePriorities)
            {
                treeNames.Add(cropPriority.Key);
            }

            tracker = new ZoneTrackingUtility<TreeName>(true, defaultTreePriorities, treeNames, parent);
        }

        public ISerializableItem Serialize()
        {
            // Plain ZoneProductionTrackerSaveData; index i of each array describes one tree, and
            // the priority dictionary decides which trees are written.
            var treeZoneProductionTrackerSaveData = new ZoneProductionTrackerSaveData();
            var priorities = tracker.GetResourcePriorities();
            var productions = tracker.GetResourceProduction();

            treeZoneProductionTrackerSaveData.productionKeys = new int[priorities.Count];
            treeZoneProductionTrackerSaveData.productionPriorities = new int[priorities.Count];
            treeZoneProductionTrackerSaveData.productionAmount = new int[priorities.Count];
            treeZoneProductionTrackerSaveData.productionKeys = new int[priorities.Count];


            int i = 0;
            foreach (var priority in priorities)
            {
                treeZoneProductionTrackerSaveData.productionKeys[i] = (int)priority.Key;
                treeZoneProductionTrackerSaveData.productionPriorities[i] = priority.Value;
                // Amounts are read by the same key, so each prioritized tree needs an amount
                // entry.
                treeZoneProductionTrackerSaveData.productionAmount[i] = productions[priority.Key];
                i++;
            }

            return treeZoneProductionTrackerSaveData;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Expects save data with productionKeys set; a null there throws
            // NullReferenceException at the loop.
            var treeZoneProductionTrackerSaveData = (ZoneProductionTrackerSaveData)saveData;

            var priorityProductions = new Dictionary<TreeName, int>();
            var amountProductions = new Dictionary<TreeName, int>();

            for (int i = 0; i < treeZoneProductionTrackerSaveData.productionKeys.Length; i++)
            {
                var cropName = (TreeName)treeZoneProductionTrackerSaveData.productionKeys[i];
                // Dictionary.Add throws if a tree key repeats in the save.
                priorityProductions.Add(cropName, treeZoneProductionTrackerSaveData.productionPriorities[i]);
                amountProductions.Add(cropName, treeZoneProductionTrackerSaveData.productionAmount[i]);
            }

            tracker.LoadProductionPriorities(priorityProductions);
            tracker.LoadProductionAmounts(amountProductions);

            // Loading completes in one step.
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        /// <summary>
        /// Forwards teardown to the tracker.
        /// </summary>
        public void OnDestroy()
        {
            tracker.OnDestroy();
        }


        public Dictionary<TreeName, int> GetResourcePriorities()
        {
            return tracker.GetResourcePriorities();
        }

        public void SetProductionPriority(TreeName productionKey, int priority)
        {
            tracker.SetProductionPriority(productionKey, priority);
        }

        public float GetTargetRatio(TreeName productionKey)
        {
            return tracker.GetTargetRatio(productionKey);
        }

        public float GetAmountToTotalRatio(TreeName productionKey, int executionCounter = 0)
        {
            return tracker.GetAmountToTotalRatio(productionKey, executionCounter);
        }

        public int GetAmount(TreeName productionKey)
        {
            return tracker.GetAmount(productionKey);
        }

        /// <summary>
        /// Passes straight through and returns the tracker's success flag, as RemoveAmount does.
        /// </summary>
        public bool AddAmount(TreeName productionKey, int amount)
        {
            return tracker.AddAmount(productionKey, amount);
        }

        public bool RemoveAmount(TreeName productionKey, int amount)
        {
            return tracker.RemoveAmount(productionKey, amount);
        }
    }
}
