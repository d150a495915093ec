/*
 * Extends the per-resource tracker with taxation. Each accepted production amount is split into
 * land-taxed, clergy-taxed and untaxed parts according to the zone's tenure, and fractional
 * remainders are carried per resource so fractions add up across calls. Taxed parts build up in
 * stock dictionaries until they are removed or cleared, while daily totals build up until
 * ClearDailyTrackers. The getters hand out the live dictionaries. Load methods merge saved values
 * into the keys the constructor seeded, whereas Set methods replace a whole dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZoneBehaviors {
    public class ZoneTrackingUtilityWithTaxes : ZoneTrackingUtility<ResourceName> {
        // relevant resources
        private HashSet<ResourceName> relevantResources;
        
        // taxing
        private Dictionary<ResourceName, int> currentTaxedAmount;

        // clergy taxing
        private Dictionary<ResourceName, int> currentClergyTaxedAmount;

        // daily tracker
        private Dictionary<ResourceName, int> dailyProducedAmount;
        /// <summary>
        /// For each day, the part of every accepted amount left after both taxes; it is reset
        /// together with dailyProducedAmount.
        /// </summary>
        private Dictionary<ResourceName, int> untaxedDailyProducedAmount;
        
        /// <summary>
        /// Land-tax fractional carry per resource: the part below one whole unit not yet taxed,
        /// which is added into the next AddAmount.
        /// </summary>
        private Dictionary<ResourceName, float> portionTaxedAmount;
        /// <summary>
        /// Carry for GetResourcesToTaxBySocageOrStewardry; it starts empty and gains an entry for a
        /// resource the first time that resource is handled.
        /// </summary>
        private Dictionary<ResourceName, float> portionTaxConsumed;
        
        /// <summary>
        /// Clergy counterpart of portionTaxedAmount, carried the same way in AddAmount.
        /// </summary>
        private Dictionary<ResourceName, float> portionClergyTaxedAmount;
        /// <summary>
        /// Clergy counterpart of portionTaxConsumed, used by GetResourcesToClergyTaxBySocage.
        /// </summary>
        private Dictionary<ResourceName, float> portionClergyTaxConsumed;

        /// <summary>
        /// Scales daily totals in GetDailyProducedResourcesStockMultiplied; it is seeded at 1, so
        /// by default the totals are unchanged.
        /// </summary>
        private Dictionary<ResourceName, float> stockingAmountMultiplier;
        /// <summary>
        /// Seeded at 0 for each resource; it is stored here, handed out and saved.
        /// </summary>
        private Dictionary<ResourceName, int> stockingAmountLimit;

        // whether or not to allow taxed amounts to be used for production
        private Dictionary<ResourceName, bool> allowConsumeTaxedForProduction;

        /// <summary>
        /// Seeds each per-resource dictionary with one key for every priority resource, which lets
        /// AddAmount and the Load methods index them without checks. The taxed stock and the
        /// consumed carries start empty and gain keys as they are used.
        /// </summary>
        public ZoneTrackingUtilityWithTaxes(bool resetOnSeason, Dictionary<ResourceName, int> productionPriorities, HashSet<ResourceName> managedByPlayer, 
            Zone parent) : base(resetOnSeason, productionPriorities, managedByPlayer, parent)
        {
            currentTaxedAmount = new Dictionary<ResourceName, int>();
            currentClergyTaxedAmount = new Dictionary<ResourceName, int>();
            untaxedDailyProducedAmount = new Dictionary<ResourceName, int>();
            dailyProducedAmount = new Dictionary<ResourceName, int>();
            relevantResources = new HashSet<ResourceName>();
            portionTaxedAmount = new Dictionary<ResourceName, float>();
            portionTaxConsumed = new Dictionary<ResourceName, float>();
            portionClergyTaxedAmount = new Dictionary<ResourceName, float>();
            portionClergyTaxConsumed = new Dictionary<ResourceName, float>();
            stockingAmountMultiplier = new Dictionary<ResourceName, float>();
            stockingAmountLimit = new Dictionary<ResourceName, int>();
            allowConsumeTaxedForProduction = new Dictionary<ResourceName, bool>();
            foreach (var keypair in productionPriorities)
            {
                untaxedDailyProducedAmount.Add(keypair.Key, 0);
                dailyProducedAmount.Add(keypair.Key, 0);
                relevantResources.Add(keypair.Key);
                portionTaxedAmount.Add(keypair.Key, 0f);
                portionClergyTaxedAmount.Add(keypair.Key, 0f);
                stockingAmountMultiplier.Add(keypair.Key, 1f);
                stockingAmountLimit.Add(keypair.Key, 0);
                allowConsumeTaxedForProduction.Add(keypair.Key, true);
            }
        }

        /// <summary>
        /// Adds to an existing entry or creates one, so a zero amount from AddAmount still creates
        /// a zero entry and still fires the notifications. The zone is notified first, then the
        /// tenure's owner when the zone has a tenure.
        /// </summary>
        public void AddTaxedAmount(ResourceName productionKey, int amount)
        {
            if (currentTaxedAmount.ContainsKey(productionKey))
            {
                currentTaxedAmount[productionKey] += amount;
            }
            else
            {
                currentTaxedAmount.Add(productionKey, amount);
            }
            // notify
            parent.onTaxedResourcesAdded.Invoke();

            // if there is an owner notify
            if (parent.GetZoneTenure() != null)
            {
                parent.GetZoneTenure().GetOwner().onTaxedResourcesAdded.Invoke();
            }
        }

        public void AddClergyTaxedAmount(ResourceName productionKey, int amount)
        {
            if (currentClergyTaxedAmount.ContainsKey(productionKey))
            {
                currentClergyTaxedAmount[productionKey] += amount;
            }
            else
            {
                currentClergyTaxedAmount.Add(productionKey, amount);
            }
            // notify
            parent.onTaxedResourcesAdded.Invoke();

            // if there is an owner notify
            if (parent.GetZoneTenure() != null)
            {
                parent.GetZoneTenure().GetOwner().onTaxedResourcesAdded.Invoke();
            }
        }

        /// <summary>
        /// Only amounts that the base tracker accepts are counted and split. A rejected amount
        /// still fires allResourceProducedEvent and returns false.
        /// </summary>
        public override bool AddAmount(ResourceName productionKey, int amount)
        {
            if (base.AddAmount(productionKey, amount))
            {
                // keeping track of how much was daily produced
                dailyProducedAmount[productionKey] += amount;
                
                // Without a tenure, the whole amount counts as untaxed, and the method returns
                // before any WorldManager event fires.
                ZoneTenure zoneTenure = parent.GetZoneTenure();
                if (zoneTenure == null)
                {
                    Logger.LogAllError("Tenure zero when adding to production tracker");
                    untaxedDailyProducedAmount[productionKey] += amount;
                    return true;
                }

                // if it is taxable and if the resource has a discretionary tax exemption
                float percentageToTax = 0f;
                float percentageToClergyTax = 0f;
                // Both rates stay 0 when the tenure is exempt, the resource is not taxable, or the
                // tenure is neither socage nor stewardry. Stewardry sends the whole amount to land
                // tax and none to clergy.
                if (!zoneTenure.IsExemptFromTaxation() && EconomyManager.instance.ResourceIsTaxable(productionKey))
                {
                    if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.socage) 
                    {
                        percentageToTax = zoneTenure.GetSocagePercentage();
                        percentageToClergyTax = zoneTenure.GetSocageClergyPercentage();
                    }
                    else if(zoneTenure.GetTenureType() == ZoneTenure.TenureType.stewardry)
                    {
                        percentageToTax = 1f;
                        percentageToClergyTax = 0f;
                    }
                }

                // updating portion taxed
                float newPortionTaxed = amount * percentageToTax + portionTaxedAmount[productionKey];
                // The cast truncates, and the fraction is kept for the next call. For example,
                // with socage 0.25, clergy 0.125 and empty carries, adding 6 gives a land value of
                // 1.5, so 1 is taxed and 0.5 carried. Clergy gets 0.75, so 0 is taxed and 0.75
                // carried, and 5 is untaxed. Adding 6 again gives land 2.0 (2 taxed, 0 carried)
                // and clergy 1.5 (1 taxed, 0.5 carried), leaving 3 untaxed.
                int taxedAmount = (int)newPortionTaxed;
                portionTaxedAmount[productionKey] = newPortionTaxed - taxedAmount;

                // updating clergy portion taxed
                float newClergyPortionTaxed = amount * percentageToClergyTax + portionClergyTaxedAmount[productionKey];
                int clergyTaxedAmount = (int)newClergyPortionTaxed;
                portionClergyTaxedAmount[productionKey] = newClergyPortionTaxed - clergyTaxedAmount;
                
                // the untaxed amount
                int untaxedAmount = Mathf.Max(0, amount - taxedAmount - clergyTaxedAmount);
                
                // updating the priority tracker
                AddTaxedAmount(productionKey, taxedAmount);
                // Both Add calls run even for zero, and each fires the taxed-resources
                // notifications.
                AddClergyTaxedAmount(productionKey, clergyTaxedAmount);
                // untaxedAmount is clamped at 0, so the daily untaxed total cannot fall when the
                // two taxed parts together exceed the amount.
                untaxedDailyProducedAmount[productionKey] += untaxedAmount;
                
                // notify
                WorldManager.instance.zoneResourceProducedEvent.Invoke(productionKey, amount);
                // allResourceProducedEvent fires for accepted and rejected amounts, while
                // zoneResourceProducedEvent fires only for accepted ones.
                WorldManager.instance.allResourceProducedEvent.Invoke(productionKey, amount);

                // The taxed events fire only when at least one whole unit was taxed.
                if (taxedAmount > 0)
                {
                    WorldManager.instance.resourceTaxedEvent.Invoke(productionKey, taxedAmount);
                }

                if (clergyTaxedAmount > 0)
                {
                    WorldManager.instance.resourceClergyTaxedEvent.Invoke(productionKey, clergyTaxedAmount);
                }
                return true;
            }

            WorldManager.instance.allResourceProducedEvent.Invoke(productionKey, amount);
            return false;
        }

        /// <summary>
        /// This and the other getters return the live field, so writes by callers change this
        /// tracker's state directly.
        /// </summary>
        public Dictionary<ResourceName, int> GetLandTaxedResources()
        {
            return currentTaxedAmount;
        }
        
        public Dictionary<ResourceName, int> GetClergyTaxedResources()
        {
            return currentClergyTaxedAmount;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a resource with no entry. The entry is dropped only when
        /// it lands exactly on zero, so removing more than is stored leaves a negative entry.
        /// </summary>
        public void RemoveTaxedAmount(ResourceName item, int toRemove)
        {
            currentTaxedAmount[item] -= toRemove;
            if (currentTaxedAmount[item] == 0)
            {
                currentTaxedAmount.Remove(item);
            }
        }

        public void RemoveClergyTaxedAmount(ResourceName item, int toRemove)
        {
            currentClergyTaxedAmount[item] -= toRemove;
            if (currentClergyTaxedAmount[item] == 0)
            {
                currentClergyTaxedAmount.Remove(item);
            }
        }

        /// <summary>
        /// Resets only the constructor's resources. It sets them to 0 rather than removing them, so
        /// the += in AddAmount keeps working.
        /// </summary>
        public void ClearDailyTrackers()
        {
            foreach (ResourceName resourceName in relevantResources)
            {
                untaxedDailyProducedAmount[resourceName] = 0;
                dailyProducedAmount[resourceName] = 0;
            }
        }

        /// <summary>
        /// Empties the taxed stock, and AddTaxedAmount recreates entries as needed. The fractional
        /// carries are left as they are.
        /// </summary>
        public void ClearTaxTrackers()
        {
            currentTaxedAmount.Clear();
            currentClergyTaxedAmount.Clear();
        }

        public Dictionary<ResourceName, int> GetUntaxedDailyProducedResources()
        {
            return untaxedDailyProducedAmount;
        }
        
        public Dictionary<ResourceName, int> GetDailyProducedResources()
        {
            return dailyProducedAmount;
        }

        /// <summary>
        /// Each daily total is multiplied and rounded up; for example, 5 with multiplier 1.5 gives
        /// 7.5, which becomes 8. A daily key without a multiplier entry throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<ResourceName, int> GetDailyProducedResourcesStockMultiplied()
        {
            Dictionary<ResourceName, int> result = new Dictionary<ResourceName, int>();
            foreach (var keypair in dailyProducedAmount)
            {
                result.Add(keypair.Key, Mathf.CeilToInt(keypair.Value * stockingAmountMultiplier[keypair.Key]));
            }
            return result;
        }

        public Dictionary<ResourceName, float> GetPortionLandTaxedAmount()
        {
            return portionTaxedAmount;
        }

        public Dictionary<ResourceName, float> GetPortionLandTaxedConsumedAmount()
        {
            return portionTaxConsumed;
        }
        
        public Dictionary<ResourceName, float> GetPortionClergyTaxedAmount()
        {
            return portionClergyTaxedAmount;
        }
        
        public Dictionary<ResourceName, float> GetPortionClergyTaxedConsumedAmount()
        {
            return portionClergyTaxConsumed;
        }

        public Dictionary<ResourceName, float> GetStockingAmountMultiplier()
        {
            return stockingAmountMultiplier;
        }
        
        public Dictionary<ResourceName, int> GetStockingAmountLimit()
        {
            return stockingAmountLimit;
        }

        public Dictionary<ResourceName, bool> GetAllowConsumeTaxedForProduction()
        {
            return allowConsumeTaxedForProduction;
        }

        /// <summary>
        /// Expects the zone to have a tenure. The factor is 1 for any non-socage tenure and the
        /// socage percentage otherwise. Each reserved amount times the factor is added to that
        /// resource's carry; the whole part is returned and the fraction stays. With socage 0.25,
        /// reserving 6 adds 1.5, returns 1 and keeps 0.5, and reserving 6 again reaches 2.0,
        /// returns 2 and keeps 0.
        /// </summary>
        public Dictionary<ResourceName, int> GetResourcesToTaxBySocageOrStewardry(Dictionary<ResourceName, int> reservedResources)
        {
            ZoneTenure zoneTenure = parent.GetZoneTenure();
            
            // if clergy, no need to update this portion based on changes to socage, or if all taxed on stewardry
            float portionNotTaxed = 1f;
            if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.socage)
            {
                portionNotTaxed = zoneTenure.GetSocagePercentage();
            }

            // obtaining the portion to tax
            Dictionary<ResourceName, int> resourcesToTax = new Dictionary<ResourceName, int>();
            foreach (var keypair in reservedResources)
            {
                // to tax resources would be updated because these are reserved for production
                float toTaxAmount = portionNotTaxed * keypair.Value;
                if (portionTaxConsumed.ContainsKey(keypair.Key))
                {
                    portionTaxConsumed[keypair.Key] += toTaxAmount;
                }
                else
                {
                    portionTaxConsumed.Add(keypair.Key, toTaxAmount);
                }

                int resourcesToTaxAmount = (int) portionTaxConsumed[keypair.Key];
                // remainder
                portionTaxConsumed[keypair.Key] -= resourcesToTaxAmount;
                resourcesToTax.Add(keypair.Key, resourcesToTaxAmount);
            }

            return resourcesToTax;
        }

        /// <summary>
        /// Uses the same carry scheme with the clergy percentage. For non-socage tenures the factor
        /// is 0, so every resource maps to 0 but still gets a carry entry.
        /// </summary>
        public Dictionary<ResourceName, int> GetResourcesToClergyTaxBySocage(Dictionary<ResourceName, int> reservedResources)
        {
            ZoneTenure zoneTenure = parent.GetZoneTenure();
            
            // if clergy, no need to update this portion based on changes to socage, or if all taxed on stewardry
            float portionToBeTaxedByClergy = 0f;
            if (zoneTenure.GetTenureType() == ZoneTenure.TenureType.socage)
            {
                portionToBeTaxedByClergy = zoneTenure.GetSocageClergyPercentage();
            }

            // obtaining the portion to tax
            Dictionary<ResourceName, int> resourcesToTax = new Dictionary<ResourceName, int>();
            foreach (var keypair in reservedResources)
            {
                // to tax resources would be updated because these are reserved for production
                float toTaxAmount = portionToBeTaxedByClergy * keypair.Value;
                if (portionClergyTaxConsumed.ContainsKey(keypair.Key))
                {
                    portionClergyTaxConsumed[keypair.Key] += toTaxAmount;
                }
                else
                {
                    portionClergyTaxConsumed.Add(keypair.Key, toTaxAmount);
                }

                int resourcesToTaxAmount = (int) portionClergyTaxConsumed[keypair.Key];
                // remainder
                portionClergyTaxConsumed[keypair.Key] -= resourcesToTaxAmount;
                resourcesToTax.Add(keypair.Key, resourcesToTaxAmount);
            }

            return resourcesToTax;
        }

        /// <summary>
        /// Merges rather than replaces. Only resources already seeded are overwritten, unknown keys
        /// in the input are ignored, and seeded keys missing from the input keep their values; the
        /// other Load methods follow the same rule.
        /// </summary>
        public void LoadDailyUntaxedAmount(Dictionary<ResourceName, int> untaxedDaily)
        {
            foreach(var keypair in untaxedDaily)
            {
                if (untaxedDailyProducedAmount.ContainsKey(keypair.Key))
                {
                    untaxedDailyProducedAmount[keypair.Key] = keypair.Value;
                }
            }
        }

        // used only to update save files to the newest version for detailed tooltip daily productions debug
        public void SetDailyUntaxedAmount(Dictionary<ResourceName, int> untaxedDaily)
        {
            untaxedDailyProducedAmount = untaxedDaily;
        }

        public void LoadDailyProducedAmount(Dictionary<ResourceName, int> producedDaily)
        {
            foreach(var keypair in producedDaily)
            {
                if (dailyProducedAmount.ContainsKey(keypair.Key))
                {
                    dailyProducedAmount[keypair.Key] = keypair.Value;
                }
            }
        }
        
        // used only to update save files to the newest version for detailed tooltip daily productions debug
        public void SetDailyProducedAmount(Dictionary<ResourceName, int> producedDaily)
        {
            dailyProducedAmount = producedDaily;
        }

        public void LoadPortionTaxedAmount(Dictionary<ResourceName, float> portionTaxed)
        {
            foreach(var keypair in portionTaxed)
            {
                if (portionTaxedAmount.ContainsKey(keypair.Key))
                {
                    portionTaxedAmount[keypair.Key] = keypair.Value;
                }
            }
        }
        
        /// <summary>
        /// The parameter shadows the field, so the field is reached through this.
        /// </summary>
        public void LoadStockingAmountLimit(Dictionary<ResourceName, int> stockingAmountLimit)
        {
            foreach(var keypair in stockingAmountLimit)
            {
                if (this.stockingAmountLimit.ContainsKey(keypair.Key))
                {
                    this.stockingAmountLimit[keypair.Key] = keypair.Value;
                }
            }
        }

        public void LoadAllowConsumeTaxedForProduction(Dictionary<ResourceName, bool> allowConsumeTaxedForProduction)
        {
            foreach(var keypair in allowConsumeTaxedForProduction)
            {
                if (this.allowConsumeTaxedForProduction.ContainsKey(keypair.Key))
                {
                    this.allowConsumeTaxedForProduction[keypair.Key] = keypair.Value;
                }
            }
        }
        
        public void LoadStockingAmountMultiplier(Dictionary<ResourceName, float> stockingAmountMultiplier)
        {
            foreach(var keypair in stockingAmountMultiplier)
            {
                if (this.stockingAmountMultiplier.ContainsKey(keypair.Key))
                {
                    this.stockingAmountMultiplier[keypair.Key] = keypair.Value;
                }
            }
        }

        public void LoadPortionClergyTaxedAmount(Dictionary<ResourceName, float> portionTaxed)
        {
            foreach(var keypair in portionTaxed)
            {
                if (portionClergyTaxedAmount.ContainsKey(keypair.Key))
                {
                    portionClergyTaxedAmount[keypair.Key] = keypair.Value;
                }
            }
        }
        
        /// <summary>
        /// Replaces the dictionary instead of merging, so the passed object becomes live state and
        /// any resource it lacks loses its entry. A later AddAmount for such a resource throws when
        /// it indexes the carry.
        /// </summary>
        public void SetPortionTaxedAmount(Dictionary<ResourceName, float> portionTaxed)
        {
            portionTaxedAmount = portionTaxed;
        }
        
        /// <summary>
        /// Replaces the carry dictionary. A resource it lacks gets its entry back on the next
        /// GetResourcesToTaxBySocageOrStewardry call.
        /// </summary>
        public void SetPortionTaxedConsumedAmount(Dictionary<ResourceName, float> portionTaxedConsumed)
        {
            portionTaxConsumed = portionTaxedConsumed;
        }
        
        public void SetPortionClergyTaxedConsumedAmount(Dictionary<ResourceName, float> portionTaxedConsumed)
        {
            portionClergyTaxConsumed = portionTaxedConsumed;
        }
        
        /// <summary>
        /// Replaces the taxed stock, and AddTaxedAmount adds entries for resources that are not in
        /// it.
        /// </summary>
        public void SetTaxedAmount(Dictionary<ResourceName, int> taxed)
        {
            currentTaxedAmount = taxed;
        }

    }
}
