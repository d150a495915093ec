/*
 * Keeps per-key production counts and player-set priorities for a zone, generic over the key type
 * T. Construction copies the given priority table: every key gets an amount slot starting at 0,
 * but only keys in the player-managed set get a priority. Each priority's share of the priority
 * sum is cached in percentageLookup. AddAmount and RemoveAmount move a key's count and the running
 * totalAmount together, and GetAmountToTotalRatio divides one by the other. With resetOnSeason
 * set, the instance listens to GameManager's season tick to zero all counts, and OnDestroy must be
 * called to drop that listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ZoneBehaviors
{
    [Serializable]
    public class ZoneProductionTrackerSaveData : ISerializableItem
    {
        /// <summary>
        /// Keys, priorities and amounts are held as separate int arrays rather than as a
        /// dictionary.
        /// </summary>
        public int[] productionKeys;
        public int[] productionPriorities;

        public int[] productionAmount;
    }

    public class ZoneTrackingUtility<T>
    {
        /// <summary>
        /// Holds only player-managed keys, so it can have fewer entries than productionAmount.
        /// </summary>
        protected Dictionary<T, int> productionPriority;
        /// <summary>
        /// Gets an entry for every key passed to the constructor. Later loads and updates only
        /// overwrite existing entries and never add keys.
        /// </summary>
        protected Dictionary<T, int> productionAmount;
        /// <summary>
        /// Rebuilt as a new dictionary by CalculatePercentages after every priority change.
        /// </summary>
        protected Dictionary<T, float> percentageLookup;
        protected HashSet<T> managedByPlayer;

        /// <summary>
        /// A running sum kept in step by Add, Remove, LoadProductionAmounts and the season reset.
        /// GetTotalAmount recomputes the sum from the dictionary instead of reading this field.
        /// </summary>
        protected int totalAmount;
        protected bool resetOnSeason;

        protected Zone parent;

        /// <summary>
        /// managedByPlayer must be assigned before InitProductionPriorities, which reads it. The
        /// set is kept by reference, so the caller's later changes to it affect IsManagedByPlayer.
        /// </summary>
        public ZoneTrackingUtility(bool resetOnSeason, Dictionary<T, int> productionPriorities, HashSet<T> managedByPlayer, Zone parent)
        {
            this.resetOnSeason = resetOnSeason;
            if (resetOnSeason)
            {
                GameManager.instance.onSeasonTick.AddListener(OnSeasonalTickAction);
            }
            this.parent = parent;
            totalAmount = 0;
            this.managedByPlayer = managedByPlayer;

            InitProductionPriorities(productionPriorities);
        }

        private void CalculatePercentages()
        {
            // Example: priorities {A: 3, B: 1} give a total of 4 and shares of 0.75 and 0.25.
            // total is a float, so priority.Value / total divides as a float and does not truncate
            // to 0.
            percentageLookup = new Dictionary<T, float>();
            float total = 0;
            foreach (KeyValuePair<T, int> priority in productionPriority)
            {
                total += priority.Value;
            }
            // If every priority is 0, or there are no keys, each key gets a share of 0 and no
            // division by zero happens.
            if (total == 0)
            {
                foreach (KeyValuePair<T, int> priority in productionPriority) {
                    percentageLookup.Add(priority.Key, 0);
                }
            }
            else
            {
                foreach (KeyValuePair<T, int> priority in productionPriority)
                {
                    percentageLookup.Add(priority.Key, priority.Value / total);
                }
            }
        }

        public void OnSeasonalTickAction(uint season, uint seasonsPassed)
        {
            // The keys are copied to an array first, so the dictionary is not written while its
            // key collection is being enumerated.
            foreach (T key in productionAmount.Keys.ToArray())
            {
                productionAmount[key] = 0;
            }
            totalAmount = 0;
        }
        
        public void OnDestroy()
        {
            // Unsubscribes only when the constructor subscribed. If this is never called,
            // GameManager keeps a listener that points at this instance.
            if (resetOnSeason)
            {
                GameManager.instance.onSeasonTick.RemoveListener(OnSeasonalTickAction);
            }
        }

        public Dictionary<T, int> GetResourceProduction()
        {
            // Returns the live dictionary. Writes made through it bypass totalAmount.
            return productionAmount;
        }

        public Dictionary<T, int> GetResourcePriorities()
        {
            // Returns the live dictionary. Changes made through it are not reflected in
            // percentageLookup until a priority setter recalculates.
            return productionPriority;
        }

        /// <summary>
        /// Example: priorities {A: 2, B: 5} with only A player-managed give amounts {A: 0, B: 0}
        /// and priorities {A: 2}. A's share is then 1, and B has no share.
        /// </summary>
        private void InitProductionPriorities(Dictionary<T, int> productionPriorities)
        {
            productionPriority = new Dictionary<T, int>();
            productionAmount = new Dictionary<T, int>();
            foreach (KeyValuePair<T, int> priority in productionPriorities)
            {
                productionAmount.Add(priority.Key, 0);
                if (managedByPlayer.Contains(priority.Key))
                {
                    productionPriority.Add(priority.Key, priority.Value);
                }
            }
            CalculatePercentages();
        }

        public void LoadProductionPriorities(Dictionary<T, int> loadedProductionPriorities)
        {
            // A loaded key without an existing priority entry is skipped, and this includes every
            // key the player does not manage.
            foreach (KeyValuePair<T, int> priority in loadedProductionPriorities)
            {
                if (productionPriority.ContainsKey(priority.Key))
                {
                    productionPriority[priority.Key] = priority.Value;
                }
            }
            CalculatePercentages();
        }

        public void LoadProductionAmounts(Dictionary<T, int> loadedProductionAmounts)
        {
            // totalAmount is rebuilt from the loaded values of tracked keys only. Loaded keys with
            // no amount slot are ignored.
            totalAmount = 0;
            foreach (KeyValuePair<T, int> priority in loadedProductionAmounts)
            {
                if (productionAmount.ContainsKey(priority.Key))
                {
                    productionAmount[priority.Key] = priority.Value;
                    totalAmount += priority.Value;
                }
            }
        }

        public void SetProductionPriority(T productionKey, int priority)
        {
            // Unknown keys are ignored, but the shares are recalculated either way.
            if (productionPriority.ContainsKey(productionKey))
            {
                productionPriority[productionKey] = priority;
            }
            CalculatePercentages();
        }

        public float GetTargetRatio(T productionKey)
        {
            if (percentageLookup.ContainsKey(productionKey))
            {
                return percentageLookup[productionKey];
            }

            // A warning is logged only when T is ResourceName. For other key types, a miss returns
            // quietly.
            if (typeof(T) == typeof(ResourceName))
            {
                Logger.LogAllWarning("Attempted to get target ratio on a production key that is not tracked! " + productionKey.ToString() + " " + parent.GetZoneAsset().zoneName.ToString());
            }

            // -1 marks a key with no share, such as one not managed by the player. This keeps it
            // apart from a real share of 0.
            return -1;
        }

        public float GetAmountToTotalRatio(T productionKey, int executionCounter = 0)
        {
            // Guards against 0/0: with nothing recorded and no extra count, the result is 0.
            if (totalAmount == 0 && executionCounter == 0)
            {
                return 0;
            }
            if (productionAmount.ContainsKey(productionKey))
            {
                // executionCounter is added to both the key's amount and the total. Example:
                // amount 2, total 8 and counter 1 give 3 / 9, about 0.33. With total 0 and counter
                // 1, a tracked key with amount 0 gets 1 / 1 = 1.
                float returnAmount = productionAmount[productionKey] + executionCounter;
                float total = totalAmount + executionCounter;
                return returnAmount / total;
            }

            if (typeof(T) == typeof(ResourceName))
            {
                Logger.LogAllWarning("Attempted to get production ratio on a resource that is not tracked! " + productionKey.ToString() + " " + parent.GetZoneAsset().zoneName.ToString());
            }

            // An untracked key returns 0, the same value as a tracked key with nothing produced.
            return 0;
        }

        public int GetTotalAmount()
        {
            // Sums the dictionary afresh rather than returning totalAmount.
            int total = 0;
            foreach (KeyValuePair<T, int> kvp in productionAmount)
            {
                total += kvp.Value;
            }
            return total;
        }

        public int GetAmount(T productionKey)
        {
            if (productionAmount.ContainsKey(productionKey))
            {
                return productionAmount[productionKey];
            }

            if (typeof(T) == typeof(ResourceName))
            {
                Logger.LogAllWarning("Attempted to get seasonal production on a resource that is not tracked! " + productionKey.ToString() + " " + parent.GetZoneAsset().zoneName.ToString());
            }

            return 0;
        }

        public virtual bool AddAmount(T productionKey, int amount)
        {
            if (productionAmount.ContainsKey(productionKey))
            {
                // The key's count and the running total move by the same amount. The amount itself
                // is not range-checked.
                productionAmount[productionKey] += amount;
                totalAmount += amount;
                return true;
            }

            if (typeof(T) == typeof(ResourceName))
            {
                Logger.LogAllWarning("Attempted to add production to a resource that is not tracked! " + productionKey.ToString() + " " + parent.GetZoneAsset().zoneName.ToString());
            }

            return false;
        }

        public bool RemoveAmount(T productionKey, int amount)
        {
            if (productionAmount.ContainsKey(productionKey))
            {
                // A count is never taken below zero. With 3 recorded, removing 5 returns false and
                // changes nothing.
                if (productionAmount[productionKey] < amount)
                {
                    if (typeof(T) == typeof(ResourceName))
                    {
                        Logger.LogAllWarning("Attempted to remove production from a resource that was not produced! " + productionKey.ToString() + ": " + amount.ToString() + "/"
                            + productionAmount[productionKey].ToString() + " " + parent.GetZoneAsset().zoneName.ToString());
                    }

                    return false;
                }
                productionAmount[productionKey] -= amount;
                totalAmount -= amount;
                return true;
            }

            if (typeof(T) == typeof(ResourceName))
            {
                Logger.LogAllWarning("Attempted to remove production from a resource that is not tracked! " + productionKey.ToString() + ": " + amount.ToString()
                   + " " + parent.GetZoneAsset().zoneName.ToString());
            }

            return false;
        }

        public bool IsManagedByPlayer(T item)
        {
            // True only for keys in the set held from the constructor, as that set stands at the
            // time of the call.
            return managedByPlayer.Contains(item);
        }

    }
}
