/*
 * Wraps a ZoneTrackingUtilityWithTaxes built from a zone's production list and exposes its
 * production, tax and daily counters to the rest of the game. The constructor turns each
 * ZoneResourceProduction into a default priority and, when the player may change it, into a member
 * of the player-managed set. Serialize flattens the tracker's per-resource dictionaries into
 * parallel arrays ordered by the priority dictionary, and LoadSaveData rebuilds dictionaries from
 * those arrays and pushes them back into the tracker. Mutators that change produced or taxed stock
 * raise OnChangedEvent afterwards, while the stocking setters write straight into the tracker's
 * live dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ZoneBehaviors
{
    // this is where we track production before it is sold via EconomyManager's market sales,
    // we are also tracking daily production and taxation here.
    public class ZoneResourceProductionTracker : ISerializable
    {
        /// <summary>
        /// Holds all of this object's state; every other member here reads it or forwards to it.
        /// The tracker's getters return its own dictionaries, so callers of the dictionary getters
        /// below share them by reference.
        /// </summary>
        private ZoneTrackingUtilityWithTaxes tracker;
        /// <summary>
        /// Raised after produced or taxed amounts change and after ClearTaxTrackers, so listeners
        /// can refresh; ClearDailyTrackers and the stocking setters do not raise it.
        /// </summary>
        public UnityEvent OnChangedEvent;
        public ZoneResourceProductionTracker(List<ZoneResourceProduction> resourceProduction, Zone parent)
        {
            HashSet<ResourceName> playerManagedResourcesWithDefaultPriority = new HashSet<ResourceName>();
            Dictionary<ResourceName, int> resourcesWithDefaultPriority = new Dictionary<ResourceName, int>();
            
            // Dictionary.Add throws ArgumentException on a repeated key, so each resourceName must
            // appear only once in resourceProduction.
            foreach (var resource in resourceProduction)
            {
                resourcesWithDefaultPriority.Add(resource.resourceAsset.resourceName, resource.defaultPriority);
                if (resource.playerCanModifyPriority)
                {
                    playerManagedResourcesWithDefaultPriority.Add(resource.resourceAsset.resourceName);
                }
            }
            
            // The true argument goes to the base tracker's resetOnSeason parameter, and the
            // tracker seeds every per-resource counter from the keys of
            // resourcesWithDefaultPriority.
            tracker = new ZoneTrackingUtilityWithTaxes(true, resourcesWithDefaultPriority,
                playerManagedResourcesWithDefaultPriority, parent);

            OnChangedEvent = new UnityEvent();
        }

        /// <summary>
        /// Index i of every per-resource array describes the same resource, the i-th key in the
        /// priority dictionary's enumeration. The first loop indexes each other dictionary by that
        /// key, so a key missing from any of them throws KeyNotFoundException. Arrays sized from
        /// other dictionaries' counts are filled by the same index, so those counts must match
        /// priorities.Count.
        /// </summary>
        public ISerializableItem Serialize()
        {
            ZoneResourceProductionTrackerSaveData saveData = new ZoneResourceProductionTrackerSaveData();
            var priorities = tracker.GetResourcePriorities();
            var production = tracker.GetResourceProduction();
            var currentTaxedAmount = tracker.GetLandTaxedResources();
            var untaxedDaily = tracker.GetUntaxedDailyProducedResources();
            var dailyProduced = tracker.GetDailyProducedResources();
            var portionTaxedAmount = tracker.GetPortionLandTaxedAmount();
            var portionTaxedConsumed = tracker.GetPortionLandTaxedConsumedAmount();
            var portionClergyTaxAmount = tracker.GetPortionClergyTaxedAmount();
            var portionClergyTaxConsumed = tracker.GetPortionClergyTaxedConsumedAmount();
            var stockingAmountMultiplier = tracker.GetStockingAmountMultiplier();
            var stockingAmountLimit = tracker.GetStockingAmountLimit();
            var allowConsumeTaxedForProduction = tracker.GetAllowConsumeTaxedForProduction();
            // Number of resources that have a priority; it sizes the arrays that the first loop
            // fills.
            int count = priorities.Count;
            saveData.productionKeys = new int[count];
            saveData.productionPriorities = new int[count];
            saveData.productionAmount = new int[count];
            saveData.productionKeys = new int[count];
            saveData.untaxedDailyAmount = new int[untaxedDaily.Count];
            saveData.producedDailyAmount = new int[dailyProduced.Count];
            saveData.portionTaxedAmount = new float[portionTaxedAmount.Count];
            saveData.portionClergyTaxedAmount = new float[portionTaxedAmount.Count];;
            saveData.currentTaxedID = new int[currentTaxedAmount.Count];
            saveData.currentTaxedAmount = new int[currentTaxedAmount.Count];
            saveData.portionTaxConsumedID = new int[portionTaxedConsumed.Count];
            saveData.portionTaxConsumedAmount = new float[portionTaxedConsumed.Count];
            // no length here since this data might not exist before the playerCanModifyPriority was added in version v0.8.2
            saveData.portionClergyTaxConsumedID = new();
            saveData.portionClergyTaxConsumedAmount = new();
            // The stocking and allow-consume arrays are sized from priorities.Count because their
            // dictionaries share the constructor-seeded keys.
            saveData.stockingAmountMultiplier = new float[priorities.Count];
            saveData.stockingAmountLimit = new int[priorities.Count];
            saveData.allowConsumeTaxedForProduction = new bool[priorities.Count];

            // First pass writes one slot per prioritized resource into every per-resource array at
            // the same index.
            int index = 0;
            foreach (var keypair in priorities)
            {
                // The enum is stored as its int value and cast back on load, so the saved number,
                // not the name, identifies the resource.
                saveData.productionKeys[index] = (int) keypair.Key;
                saveData.productionPriorities[index] = keypair.Value;
                saveData.productionAmount[index] = production[keypair.Key];
                saveData.untaxedDailyAmount[index] = untaxedDaily[keypair.Key];
                saveData.producedDailyAmount[index] = dailyProduced[keypair.Key];
                saveData.portionTaxedAmount[index] = portionTaxedAmount[keypair.Key];
                saveData.portionClergyTaxedAmount[index] = portionClergyTaxAmount[keypair.Key];
                saveData.stockingAmountMultiplier[index] = stockingAmountMultiplier[keypair.Key];
                saveData.stockingAmountLimit[index] = stockingAmountLimit[keypair.Key];
                saveData.allowConsumeTaxedForProduction[index] = allowConsumeTaxedForProduction[keypair.Key];


                ++index;
            }
            
            // The taxed stock only has entries for resources that were taxed, so it gets its own
            // ID and amount arrays, whose length can differ from count.
            index = 0;
            foreach (var keypair in currentTaxedAmount)
            {
                saveData.currentTaxedID[index] = (int) keypair.Key;
                saveData.currentTaxedAmount[index] = keypair.Value;
                ++index;
            }
            
            // Land-tax carry from reserved-resource taxation; a resource has an entry only after
            // GetResourcesToTaxBySocage has handled it.
            index = 0;
            foreach (var keypair in portionTaxedConsumed)
            {
                saveData.portionTaxConsumedID[index] = (int) keypair.Key;
                saveData.portionTaxConsumedAmount[index] = keypair.Value;
                ++index;
            }
            
            // These lists grow with Add, so they need no pre-sizing.
            foreach (var keypair in portionClergyTaxConsumed)
            {
                saveData.portionClergyTaxConsumedID.Add((int) keypair.Key);
                saveData.portionClergyTaxConsumedAmount.Add(keypair.Value);
            }

            return saveData;
        }

        /// <summary>
        /// Runs as an iterator, so nothing executes until the caller iterates it. The cast throws
        /// InvalidCastException for another ISerializableItem type. A null save, or one without
        /// productionKeys, leaves the tracker untouched.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            var trackerSaveData = (ZoneResourceProductionTrackerSaveData) saveData;
            Dictionary<ResourceName, int> resourcePriorities = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> resourceProduction = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> untaxedDailyProduction = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, int> dailyProduction = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, float> portionTaxedAmount = new Dictionary<ResourceName, float>();
            Dictionary<ResourceName, float> portionClergyTaxedAmount = new Dictionary<ResourceName, float>();
            Dictionary<ResourceName, int> stockingAmountLimit = new Dictionary<ResourceName, int>();
            Dictionary<ResourceName, bool> allowConsumeTaxedForProduction = new Dictionary<ResourceName, bool>();
            Dictionary<ResourceName, float> stockingAmountMultiplier = new Dictionary<ResourceName, float>();

            if (trackerSaveData == null || trackerSaveData.productionKeys == null)
            {
                yield break;
            }
            
            // All arrays are read by the same index i. productionPriorities, productionAmount,
            // untaxedDailyAmount and portionTaxedAmount are read without checks, so each must be
            // at least as long as productionKeys.
            for (int i = 0; i < trackerSaveData.productionKeys.Length; i++)
            {
                ResourceName resourceName = (ResourceName) trackerSaveData.productionKeys[i];
                resourcePriorities.Add(resourceName, trackerSaveData.productionPriorities[i]);
                resourceProduction.Add(resourceName, trackerSaveData.productionAmount[i]);
                untaxedDailyProduction.Add(resourceName, trackerSaveData.untaxedDailyAmount[i]);
                // Arrays absent from a save arrive as null. Skipping them leaves the tracker's
                // constructor defaults: daily produced 0, clergy carry 0, limit 0, multiplier 1
                // and consumption allowed.
                if (trackerSaveData.producedDailyAmount != null)
                {
                    dailyProduction.Add(resourceName, trackerSaveData.producedDailyAmount[i]);
                }

                portionTaxedAmount.Add(resourceName, trackerSaveData.portionTaxedAmount[i]);
                // for v0.8.2
                if (trackerSaveData.portionClergyTaxedAmount != null)
                {
                    portionClergyTaxedAmount.Add(resourceName, trackerSaveData.portionClergyTaxedAmount[i]);
                }
                // for v0.9.0
                if (trackerSaveData.stockingAmountLimit != null)
                {
                    stockingAmountLimit.Add(resourceName, trackerSaveData.stockingAmountLimit[i]);
                }
                if (trackerSaveData.allowConsumeTaxedForProduction != null)
                {
                    allowConsumeTaxedForProduction.Add(resourceName, trackerSaveData.allowConsumeTaxedForProduction[i]);
                }
                // for v1.1.3
                if (trackerSaveData.stockingAmountMultiplier != null)
                {
                    stockingAmountMultiplier.Add(resourceName, trackerSaveData.stockingAmountMultiplier[i]);
                }
            }


            tracker.LoadProductionPriorities(resourcePriorities);
            tracker.LoadProductionAmounts(resourceProduction);
            // These Load calls merge. They overwrite only resources the tracker was constructed
            // with, so saved resources no longer in the production list are ignored and new
            // resources keep their defaults.
            tracker.LoadDailyUntaxedAmount(untaxedDailyProduction);
            if (trackerSaveData.producedDailyAmount != null)
            {
                tracker.LoadDailyProducedAmount(dailyProduction);
            }
            tracker.LoadPortionTaxedAmount(portionTaxedAmount);
            tracker.LoadPortionClergyTaxedAmount(portionClergyTaxedAmount);
            tracker.LoadStockingAmountLimit(stockingAmountLimit);
            tracker.LoadStockingAmountMultiplier(stockingAmountMultiplier);
            tracker.LoadAllowConsumeTaxedForProduction(allowConsumeTaxedForProduction);
            
            // taxed
            Dictionary<ResourceName, int> taxed = new Dictionary<ResourceName, int>();
            // Unlike the Load calls, SetTaxedAmount replaces the whole taxed dictionary, so a
            // resource not in the save ends with no taxed entry. The loop reads currentTaxedAmount
            // at every index of currentTaxedID.
            for (int i = 0; i < trackerSaveData.currentTaxedID.Length; ++i)
            {
                taxed.Add((ResourceName)trackerSaveData.currentTaxedID[i], trackerSaveData.currentTaxedAmount[i]);
            }
            tracker.SetTaxedAmount(taxed);

            Dictionary<ResourceName, float> taxeConsumed = new Dictionary<ResourceName, float>();
            // The land-tax carry is replaced in the same way, and a repeated ID in the save makes
            // Add throw.
            for (int i = 0; i < trackerSaveData.portionTaxConsumedID.Length; ++i)
            {
                taxeConsumed.Add((ResourceName)trackerSaveData.portionTaxConsumedID[i], trackerSaveData.portionTaxConsumedAmount[i]);
            }
            tracker.SetPortionTaxedConsumedAmount(taxeConsumed);

            // Without the clergy consumed lists, the tracker keeps its current clergy carry
            // dictionary, which is empty after construction.
            if (trackerSaveData.portionClergyTaxConsumedID != null)
            {
                Dictionary<ResourceName, float> clergyTaxeConsumed = new Dictionary<ResourceName, float>();
                for (int i = 0; i < trackerSaveData.portionClergyTaxConsumedID.Count; ++i)
                {
                    clergyTaxeConsumed.Add((ResourceName)trackerSaveData.portionClergyTaxConsumedID[i], trackerSaveData.portionClergyTaxConsumedAmount[i]);
                }
            
                tracker.SetPortionClergyTaxedConsumedAmount(clergyTaxeConsumed);
            }
        }

        /// <summary>
        /// Nothing to resolve in this phase, because LoadSaveData restores all state.
        /// </summary>
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        /// <summary>
        /// No work is needed once loading has finished.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        public void OnDestroy()
        {
            tracker.OnDestroy();
        }
        
        /// ------------------------------------------------ RESOURCE PRODUCTION ------------------------------------------------

        public Dictionary<ResourceName, int> GetResourcePriorities()
        {
            return tracker.GetResourcePriorities();
        }

        public void SetProductionPriority(ResourceName productionKey, int priority)
        {
            tracker.SetProductionPriority(productionKey, priority);
        }
        
        public float GetTargetRatio(ResourceName productionKey)
        {
            return tracker.GetTargetRatio(productionKey);
        }

        public float GetAmountToTotalRatio(ResourceName productionKey, int executionCounter = 0)
        {
            return tracker.GetAmountToTotalRatio(productionKey, executionCounter);
        }

        public int GetAmount(ResourceName productionKey)
        {
            return tracker.GetAmount(productionKey);
        }

        /// <summary>
        /// Widens the stored int limit to float. The indexer throws KeyNotFoundException for a
        /// resource outside the tracker's production list.
        /// </summary>
        public float GetStockingAmountLimit(ResourceName resourceName)
        {
            return tracker.GetStockingAmountLimit()[resourceName];
        }
        
        /// <summary>
        /// Returns true for a resource with no entry, which matches the constructor's default of
        /// allowing consumption.
        /// </summary>
        public bool GetAllowConsumeTaxedForProduction(ResourceName resourceName)
        {
            var allowConsumeTaxedForProduction = tracker.GetAllowConsumeTaxedForProduction();
            return (!allowConsumeTaxedForProduction.ContainsKey(resourceName)) || allowConsumeTaxedForProduction[resourceName];
        }

        /// <summary>
        /// Together with GetResourcesThatAreDeductible, this splits the allow-consume keys into two
        /// disjoint sets. A resource without an entry appears in neither.
        /// </summary>
        public HashSet<ResourceName> GetResourcesThatAreNotDeductible()
        {
            HashSet<ResourceName> resourcesThatAreNotDeductible = new HashSet<ResourceName>();
            var allowConsumeTaxedForProduction = tracker.GetAllowConsumeTaxedForProduction();
            foreach (var keypair in allowConsumeTaxedForProduction)
            {
                if (!keypair.Value)
                {
                    resourcesThatAreNotDeductible.Add(keypair.Key);
                }
            }

            return resourcesThatAreNotDeductible;
        }
        
        public HashSet<ResourceName> GetResourcesThatAreDeductible()
        {
            HashSet<ResourceName> resourcesThatAreDeductible = new HashSet<ResourceName>();
            var allowConsumeTaxedForProduction = tracker.GetAllowConsumeTaxedForProduction();
            foreach (var keypair in allowConsumeTaxedForProduction)
            {
                if (keypair.Value)
                {
                    resourcesThatAreDeductible.Add(keypair.Key);
                }
            }

            return resourcesThatAreDeductible;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a resource the tracker was not constructed with.
        /// </summary>
        public float GetStockingAmountMultiplier(ResourceName resourceName)
        {
            return tracker.GetStockingAmountMultiplier()[resourceName];
        }
        
        /// <summary>
        /// Writes into the tracker's live dictionary. The indexer adds an entry for an unknown
        /// resource instead of throwing, and no OnChangedEvent is raised; the two setters below
        /// behave the same way.
        /// </summary>
        public void SetStockingAmountLimit(ResourceName resourceName, int amount)
        {
            tracker.GetStockingAmountLimit()[resourceName] = amount;
        }

        public void SetAllowConsumeTaxedForProduction(ResourceName resourceName, bool val)
        {
            tracker.GetAllowConsumeTaxedForProduction()[resourceName] = val;
        }
        
        public void SetStockingAmountMultiplier(ResourceName resourceName, float multiplier)
        {
            tracker.GetStockingAmountMultiplier()[resourceName] = multiplier;
        }

        // tax
        public void AddTaxedAmount(ResourceName productionKey, int amount)
        {
            // The event fires after the tracker update, so listeners see the new totals.
            tracker.AddTaxedAmount(productionKey, amount);
            OnChangedEvent.Invoke();
        }

        public void AddClergyTaxedAmount(ResourceName productionKey, int amount)
        {
            tracker.AddClergyTaxedAmount(productionKey, amount);
            OnChangedEvent.Invoke();
        }

        /// <summary>
        /// Returns the tracker's result, which is false when the base tracker rejects the amount;
        /// OnChangedEvent fires either way.
        /// </summary>
        public bool AddAmount(ResourceName productionKey, int amount)
        {
            var result = tracker.AddAmount(productionKey, amount);
            OnChangedEvent.Invoke();
            return result;
        }

        // destructive
        public bool RemoveAmount(ResourceName productionKey, int amount)
        {
            // Forwards the tracker's result unchanged and notifies listeners whether or not the
            // removal succeeded.
            var result = tracker.RemoveAmount(productionKey, amount);
            OnChangedEvent.Invoke();
            return result;
        }

        /// <summary>
        /// Skips zero and negative amounts, so only resources currently in stock are listed.
        /// </summary>
        public List<ResourceCostTuple> GetProducedResources()
        {
            List<ResourceCostTuple> producedResources = new List<ResourceCostTuple>();
            foreach (var keypair in tracker.GetResourceProduction())
            {
                if (keypair.Value > 0)
                {
                    producedResources.Add(new ResourceCostTuple(keypair.Key, keypair.Value));
                }
            }
            return producedResources;
        }
        
        // ------------------------------------------------ TAXATION ------------------------------------------------

        public int GetTaxedAmount(ResourceName resourceName)
        {
            // TryGetValue leaves result at 0 when the resource has no taxed entry, so callers
            // cannot tell an absent entry from a zero one.
            tracker.GetLandTaxedResources().TryGetValue(resourceName, out int result);
            return result;
        }

        public int GetClergyTaxedAmount(ResourceName resourceName)
        {
            tracker.GetClergyTaxedResources().TryGetValue(resourceName, out int result);
            return result;
        }
        public void RemoveTaxedAmount(ResourceName resourceName, int toRemove)
        {
            // The tracker deletes the entry when it lands exactly on zero, which keeps emptied
            // resources out of the taxed dictionary and the saved taxed arrays. A resource with no
            // entry throws KeyNotFoundException.
            tracker.RemoveTaxedAmount(resourceName, toRemove);
            OnChangedEvent.Invoke();
        }

        public void RemoveClergyTaxedAmount(ResourceName resourceName, int toRemove)
        {
            tracker.RemoveClergyTaxedAmount(resourceName, toRemove);
            OnChangedEvent.Invoke();
        }

        public Dictionary<ResourceName, int> GetLandTaxedResourceDict()
        {
            return tracker.GetLandTaxedResources();
        }

        public Dictionary<ResourceName, int> GetClergyTaxedResourceDict()
        {
            return tracker.GetClergyTaxedResources();
        }
        
        /// <summary>
        /// Filters out non-positive entries, for example the zero entries that AddAmount creates
        /// when a production taxes nothing.
        /// </summary>
        public List<ResourceCostTuple> GetTaxedResources()
        {
            List<ResourceCostTuple> taxedResources = new List<ResourceCostTuple>();
            foreach (var keypair in tracker.GetLandTaxedResources())
            {
                if (keypair.Value > 0)
                {
                    taxedResources.Add(new ResourceCostTuple(keypair.Key, keypair.Value));
                }
            }
            return taxedResources;
        }

        public List<ResourceCostTuple> GetClergyTaxedResources()
        {
            List<ResourceCostTuple> taxedResources = new List<ResourceCostTuple>();
            foreach (var keypair in tracker.GetClergyTaxedResources())
            {
                if (keypair.Value > 0)
                {
                    taxedResources.Add(new ResourceCostTuple(keypair.Key, keypair.Value));
                }
            }
            return taxedResources;
        }

        public Dictionary<ResourceName, int> GetUntaxedDailyProducedResources()
        {
            return tracker.GetUntaxedDailyProducedResources();
        }
        
        // used for the tooltips and resource display to view daily produced
        public Dictionary<ResourceName, int> GetDailyProducedResources()
        {
            return tracker.GetDailyProducedResources();
        }

        /// <summary>
        /// Resets the daily counters to zero without raising OnChangedEvent.
        /// </summary>
        public void ClearDailyTrackers()
        {
            tracker.ClearDailyTrackers();
        }

        public void ClearTaxTrackers()
        {
            tracker.ClearTaxTrackers();
            OnChangedEvent.Invoke();
        }

        /// <summary>
        /// This is not a pure query. The tracker adds to its per-resource fractional carry and
        /// returns only whole units, so each call changes what the next call returns.
        /// </summary>
        public Dictionary<ResourceName, int> GetResourcesToTaxBySocage(Dictionary<ResourceName, int> reservedResources)
        {
            return tracker.GetResourcesToTaxBySocageOrStewardry(reservedResources);
        }

        /// <summary>
        /// Uses the same carry scheme as the land-tax version, with the clergy carry and the clergy
        /// percentage.
        /// </summary>
        public Dictionary<ResourceName, int> GetResourcesToClergyTaxBySocage(Dictionary<ResourceName, int> reservedResources)
        {
            return tracker.GetResourcesToClergyTaxBySocage(reservedResources);
        }

        public bool IsManagedByPlayer(ResourceName resourceName)
        {
            return tracker.IsManagedByPlayer(resourceName);
        }
    }
}
