/*
 * Keeps an organization's per-season tax bookkeeping. On the gather day, OnLateDayTick sums the
 * latest tax records of its non-exempt zones into a new SeasonedTaxData. It then fills
 * taxesToPayThisSeason and clergyTaxesToPayThisSeason with what free inventory can cover, clergy
 * first, and rolls over the seasonal finance snapshot. Until the pay day clears those lists,
 * Reserve/Free pairs take amounts out of them, and out of taxReturnsThisSeason, and put them back.
 * The removal, payment and gold-receipt methods spread one amount over owned production zones
 * sorted nearest-first to a position, each zone giving at most what it has left; most then also
 * update the newest organization-level SeasonedTaxData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<Debuffs.FamilyDebuffType>
{
    private class EquipmentToCheck
    {
        public List<Tuple<EquipmentName, bool>> equipmentSlotPriorities;
        public int accumulatedAmount;
        public int amount;
        public float bonus;
    }

    public class AnimalZoneDistributionData
    {
        public Zone zone;
        public ZoneBehaviors.IAnimalZone animalZone;
        public Vector3Int centerPos;
        public int missing;
    }

    private class PrioritizedResourceData
    {
        public ZoneName zoneName;
        public ResourceName producedResourceName;
        public int producedAmount;
        public ZoneResourceProduction zoneResourceProduction;
    }

    private struct AnimalClosestZoneSortData
    {
        public Zone zone;
        public float distance;
        public bool isInZone;
        public bool canBePrioritized;
        public bool isPrioritized;
    }

    public enum CaravanFamilyState
    {
        Arrival,
        Selling,
        Purchasing,
        Collecting,
        Leaving,
    }

    /// <summary>
    /// On the pay day both payable lists are emptied, so anything not reserved by then is no longer
    /// listed. On the day whose index is 4, the gold-return counter is reset to zero. Other days
    /// change nothing.
    /// </summary>
    public void OnDayTickTaxes(uint day, uint deltaDays)
    {
        if (day == (int)WorldTime.DayName.taxPayDay)
        {
            taxesToPayThisSeason.Clear();
            clergyTaxesToPayThisSeason.Clear();
        }
        else if (day == 4)
        {
             taxReturnsThisSeason = 0;
        }
    }

    public void OnLateDayTick(uint day, uint deltaDays)
    {
        // A value of -1 is treated as an unset start snapshot and is filled on the first late tick
        // that sees it. After each gather day the new record gets real start values, so this only
        // fires for a record that began at -1.
        if (currentSeasonFinanceData.moneyAtStart == -1)
            currentSeasonFinanceData.moneyAtStart = totalLastDayMoney;

        if (currentSeasonFinanceData.wealthAtStart == -1)
            currentSeasonFinanceData.wealthAtStart = worldOrganization.GetTotalLastDayWealth();

        if (day == (int)WorldTime.DayName.taxGatherDay)
        {
            // The new record is labelled with the season before the current one, as returned by
            // Utils.GetPreviousSeasonTuple for the current year and season name.
            SeasonedTaxData currentTaxData = new(Utils.GetPreviousSeasonTuple(WorldTime.GetWorldYearNumber(GameManager.instance.GetWorldTime()), GameManager.instance.GetCurrentSeasonName()));
            foreach (Zone zone in allOwnedZones)
            {
                // Zones whose tenure is exempt add nothing to the organization's record; zones
                // with no tax record are skipped as well.
                if (zone.GetZoneTenure().IsExemptFromTaxation())
                    continue;

                var taxData = zone.GetLatestSeasonedTaxData();
                if (taxData != null)
                {
                    currentTaxData.AddTaxes(taxData);
                }
            }

            //Subtract at the end so we dont reserve memory
            foreach (Zone zone in allOwnedZones)
            {
                // The second pass repeats the same exemption and null checks, so gold is deducted
                // for exactly the zones whose taxes were added above.
                if (zone.GetZoneTenure().IsExemptFromTaxation())
                    continue;

                var taxData = zone.GetLatestSeasonedTaxData();
                if (taxData != null)
                {
                    currentTaxData.DeductGoldToBeReceived(taxData);
                }
            }

            // The first argument of AccumulateResourcesToDict receives the sums, so the seasonal
            // collector is added into the record and then replaced with an empty dictionary for
            // the next season. The same happens with the produced totals below.
            Utils.AccumulateResourcesToDict(currentTaxData.resourcesConsumed, nonZoneGoalSeasonalConsumedResources);
            nonZoneGoalSeasonalConsumedResources = new();

            Utils.AccumulateResourcesToDict(currentTaxData.resourcesProduced, nonZoneGoalSeasonalProducedResources);
            nonZoneGoalSeasonalProducedResources = new();
            
            // The union of both taxed key sets lets each resource be visited once, even when it
            // owes both land and clergy tax.
            var inventoryView = allInventoryCollection.GetInventory();
            HashSet<ResourceName> resourcesTaxedSet = new();
            resourcesTaxedSet.UnionWith(currentTaxData.landTaxedAmount.Keys);
            resourcesTaxedSet.UnionWith(currentTaxData.clergyTaxedAmount.Keys);

            // Both lists are rebuilt from scratch here, so the result reflects only this gather's
            // computation and not leftovers from the pay-day clear.
            if (clergyTaxesToPayThisSeason.Count != 0)
                clergyTaxesToPayThisSeason.Clear();

            if (taxesToPayThisSeason.Count != 0)
                taxesToPayThisSeason.Clear();

            foreach (var resourceName in resourcesTaxedSet)
            {
                // Clergy tax has first claim on the free stock and land tax gets what remains. For
                // example, with 10 free, 4 clergy owed and 8 land owed, the clergy entry is 4 and
                // the land entry is min(6, 8) = 6. A missing key reads as 0, so resources that owe
                // nothing get no entry.
                int funds = inventoryView.GetFreeResourceAmount(resourceName);
                currentTaxData.clergyTaxedAmount.TryGetValue(resourceName, out int clergyTaxedAmount);
                int amountToPayClergyTax = Mathf.Min(funds, clergyTaxedAmount);
                if (amountToPayClergyTax > 0)
                {
                    clergyTaxesToPayThisSeason.Add(resourceName, amountToPayClergyTax);
                    funds -= amountToPayClergyTax;
                }

                currentTaxData.landTaxedAmount.TryGetValue(resourceName, out int amount);
                int amountToPay = Mathf.Min(funds, amount);
                if (amountToPay > 0)
                {
                    taxesToPayThisSeason.Add(resourceName, amountToPay);
                }
            }

            // Appending makes this record the one GetLatestSeasonedTaxData returns, which the
            // Mark/Remove/Add helpers below write into.
            seasonedTaxData.Add(currentTaxData);

            // The same previous-season tuple is computed again to key the finance record for the
            // season just closed.
            var sTuple = Utils.GetPreviousSeasonTuple(WorldTime.GetWorldYearNumber(GameManager.instance.GetWorldTime()), GameManager.instance.GetCurrentSeasonName());
            currentSeasonFinanceData.wealth = worldOrganization.GetTotalLastDayWealth();
            currentSeasonFinanceData.money = totalLastDayMoney;
            seasonedFinanceData.Add((sTuple.first, sTuple.second), currentSeasonFinanceData);
            // The next record starts from the closing money and wealth, so the -1 checks at the
            // top of this method leave it unchanged.
            currentSeasonFinanceData = new()
            {
                moneyAtStart = currentSeasonFinanceData.money,
                wealthAtStart = currentSeasonFinanceData.wealth
            };
        }
    }

    /// <summary>
    /// The live dictionary is returned, not a copy, so changes made by callers change this
    /// organization's list.
    /// </summary>
    public Dictionary<ResourceName, int> GetCurrentTaxesToPay()
    {
        return taxesToPayThisSeason;
    }

    public Dictionary<ResourceName, int> GetCurrentClergyTaxesToPay()
    {
        return clergyTaxesToPayThisSeason;
    }

    public int GetCurrentTaxeReturnsToCollect()
    {
        return taxReturnsThisSeason;
    }

    /// <summary>
    /// Unions the non-deductible resources reported by the production tracker of each owned
    /// production zone, so duplicates across zones collapse. Zones of other behaviours contribute
    /// nothing.
    /// </summary>
    public HashSet<ResourceName> GetResourcesThatAreNotDeductible()
    {
        HashSet<ResourceName> retVal = new();
        var ownedZones = GetOwnedZones(false);
        foreach (var zone in ownedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone production)
            {
                foreach (var resource in production.GetProductionTracker().GetResourcesThatAreNotDeductible())
                {
                    retVal.Add(resource);
                }
            }
        }

        return retVal;
    }    

    public HashSet<ResourceName> GetResourcesThatAreDeductible()
    {
        HashSet<ResourceName> retVal = new();
        var ownedZones = GetOwnedZones(false);
        foreach (var zone in ownedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone production)
            {
                foreach (var resource in production.GetProductionTracker().GetResourcesThatAreDeductible())
                {
                    retVal.Add(resource);
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Totals what this organization still owes this season: zone land and clergy taxes, plus the
    /// unreserved parts of both payable lists. Money also gets the service-fee debt and the land
    /// and clergy money owed, minus the land money to receive. For example, 30 Money from the lists
    /// plus 20 debt plus 10 land money gives 60; with 70 to receive the entry reaches -10 and is
    /// removed. A ruling organization always gets an empty result.
    /// </summary>
    public Dictionary<ResourceName, int> GetCurrentSeasonTotalTaxedCollection()
    {
        Dictionary<ResourceName, int> retVal = new();

        if (IsRulingOrganization())
        {
            //This organization is ruling organization;
            return retVal;
        }

        var taxedLandCollection = GetZoneLandTaxes();
        var taxedClergyCollection = GetZoneClergyTaxes();

        Utils.AccumulateResourcesToDict(retVal, taxedLandCollection);
        Utils.AccumulateResourcesToDict(retVal, taxesToPayThisSeason);
        Utils.AccumulateResourcesToDict(retVal, taxedClergyCollection);
        Utils.AccumulateResourcesToDict(retVal, clergyTaxesToPayThisSeason);

        int totalMoneyToPay = GetTotalServiceFeeDebt();
        totalMoneyToPay += GetZoneLandMoneyToPay();
        totalMoneyToPay += GetZoneClergyMoneyToPay();
        if (totalMoneyToPay > 0)
        {
            if (retVal.ContainsKey(ResourceName.Money))
            {
                retVal[ResourceName.Money] += totalMoneyToPay;
            }
            else
            {
                retVal.Add(ResourceName.Money, totalMoneyToPay);
            }
        }

        // Money to receive is only subtracted when a Money entry exists; it never creates a
        // negative entry on its own.
        if (retVal.ContainsKey(ResourceName.Money))
        {
            retVal[ResourceName.Money] -= GetZoneLandMoneyToReceive();
            if (retVal[ResourceName.Money] <= 0)
            {
                retVal.Remove(ResourceName.Money);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Lowers each owed amount by what may still be sold. For example, 10 owed with 4 allowed
    /// leaves 6, and 12 allowed removes the entry. Allowed entries for resources that owe nothing
    /// are ignored.
    /// </summary>
    public Dictionary<ResourceName, int> GetCurrentSeasonTaxedCollectionDeductedAllowedSellable()
    {
        Dictionary<ResourceName, int> taxedResources = GetCurrentSeasonTotalTaxedCollection();

        foreach (var entry in allowedTaxedResourcesToSell)
        {
            if (taxedResources.TryGetValue(entry.Key, out int taxedAmount))
            {
                taxedAmount -= entry.Value;
                if (taxedAmount <= 0)
                {
                    taxedResources.Remove(entry.Key);
                }
                else
                {
                    taxedResources[entry.Key] = taxedAmount;
                }
            }
        }

        return taxedResources;
    }

    /// <summary>
    /// Takes claimed amounts off the land list as a job reserves them. Each key must already be in
    /// the list, because the dictionary indexer throws otherwise. Entries that fall to zero or
    /// below are removed, so no payable entry is left at zero or below.
    /// </summary>
    public void ReserveFromTaxList(Dictionary<ResourceName, int> taxesToReserve)
    {
        foreach(var resource in taxesToReserve)
        {
            taxesToPayThisSeason[resource.Key] -= resource.Value;
            if (taxesToPayThisSeason[resource.Key] <= 0)
            {
                taxesToPayThisSeason.Remove(resource.Key);
            }
        }
    }

    /// <summary>
    /// Same as ReserveFromTaxList but for the clergy list, with the same key precondition and
    /// removal at zero or below.
    /// </summary>
    public void ReserveFromClergyTaxList(Dictionary<ResourceName, int> taxesToReserve)
    {
        foreach (var resource in taxesToReserve)
        {
            clergyTaxesToPayThisSeason[resource.Key] -= resource.Value;
            if (clergyTaxesToPayThisSeason[resource.Key] <= 0)
            {
                clergyTaxesToPayThisSeason.Remove(resource.Key);
            }
        }
    }

    /// <summary>
    /// Returns released amounts to the land list, adding to an entry or creating it. From the pay
    /// day onward nothing is put back, because the lists were cleared on that day.
    /// </summary>
    public void FreeToTaxList(Dictionary<ResourceName, int> taxesToFree)
    {
        if (WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) >= (int)WorldTime.DayName.taxPayDay)
        {
            return;   
        }

        foreach (var restoredResource in taxesToFree)
        {
            if (taxesToPayThisSeason.ContainsKey(restoredResource.Key))
            {
                taxesToPayThisSeason[restoredResource.Key] += restoredResource.Value;
            }
            else
            {
                taxesToPayThisSeason.Add(restoredResource.Key, restoredResource.Value);
            }
        }
    }

    /// <summary>
    /// Clergy counterpart of FreeToTaxList, with the same cutoff at the pay day.
    /// </summary>
    public void FreeToClergyTaxList(Dictionary<ResourceName, int> taxesToFree)
    {
        if (WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) >= (int)WorldTime.DayName.taxPayDay)
        {
            return;
        }

        foreach (var restoredResource in taxesToFree)
        {
            if (clergyTaxesToPayThisSeason.ContainsKey(restoredResource.Key))
            {
                clergyTaxesToPayThisSeason[restoredResource.Key] += restoredResource.Value;
            }
            else
            {
                clergyTaxesToPayThisSeason.Add(restoredResource.Key, restoredResource.Value);
            }
        }
    }

    /// <summary>
    /// Nothing bounds the counter, so reserving more than is left makes it negative.
    /// </summary>
    public void ReserveFromTaxReturns(int reserveAmount)
    {
        taxReturnsThisSeason -= reserveAmount;
    }

    public void FreeToTaxCollection(int freeAmount)
    {
        taxReturnsThisSeason += freeAmount;
    }

    /// <summary>
    /// Takes a reservation of goods from one producing zone off this season's taxes. This applies
    /// only to zones under socage or stewardry. The taxed share is removed from the
    /// trackers of the producing zone first, then from the nearest zones.
    /// </summary>
    public void RemoveResourcesFromCurrentSeasonTaxesByZone(Dictionary<ResourceName, int> reservedResources, Vector3Int pos, Zone produceZone)
    {
        // Zones that do not produce resources have no tracker to take taxes from, so the call does
        // nothing.
        if (produceZone.GetZoneBehaviour() is not ZoneBehaviors.IResourceProductionZone provider)
            return;

        ZoneTenure tenure = produceZone.GetZoneTenure();
        if (tenure == null || (tenure.GetTenureType() != ZoneTenure.TenureType.socage && tenure.GetTenureType() != ZoneTenure.TenureType.stewardry))
        {
            //we are not taxing this zone if the tenure is not socage or stewardry.
            //other tenure types have their own taxes separate to the land tax.
            return;
        }

        //1. subtract from remaining availability of producer of the resources being replaced.
        var taxedTracker = provider.GetProductionTracker();
        // The tracker splits the reservation into a part that owes land tax and a part that owes
        // clergy tax.
        Dictionary<ResourceName, int> taxedAmount = taxedTracker.GetResourcesToTaxBySocage(reservedResources);
        Dictionary<ResourceName, int> taxedClergyAmount = taxedTracker.GetResourcesToClergyTaxBySocage(reservedResources);

        Dictionary<ResourceName, int> leftoverAmount = new();

        // Leftover starts at zero for every key of the clergy share. Both shares must hold every
        // key of reservedResources, because the indexers below throw on a missing key.
        foreach(var entry in taxedClergyAmount)
        {
            leftoverAmount.Add(entry.Key, 0);
        }

        // Computed once before the loop, so each resource is measured against the owed totals as
        // they stood before this reservation.
        var taxableCollection = GetCurrentSeasonTotalTaxedCollection();
        var inventoryView = inanimateInventoryCollection.GetInventory();

        bool zoneHasSomethingToTake = false;

        foreach(var reservedResource in reservedResources)
        {
            // The part of the reservation that owes no tax must first come from stock beyond what
            // is owed; only the rest counts as leftover. For example, reserving 10 with 3 land and
            // 2 clergy owed gives 5 to take. With 8 free and 6 still owed, only 2 are free, so
            // leftover is 3.
            int takeAwayAmount = reservedResource.Value - taxedAmount[reservedResource.Key] - taxedClergyAmount[reservedResource.Key];

            if (!taxableCollection.TryGetValue(reservedResource.Key, out int taxableAmount))
            {
                taxableAmount = 0;
            }

            int freeAmount = Mathf.Max(0, inventoryView.GetFreeResourceAmount(reservedResource.Key) - taxableAmount);
            int leftoverAmount_ = takeAwayAmount - freeAmount;
            if (leftoverAmount_ > 0)
            {
                //the land is free to take this amount!
                leftoverAmount[reservedResource.Key] = leftoverAmount_;
                zoneHasSomethingToTake = true;
            }

            // Any non-zero tax share also gives the zone something to take, even when free stock
            // covered the untaxed part.
            if (taxedAmount[reservedResource.Key] > 0 || taxedClergyAmount[reservedResource.Key] > 0)
            {
                zoneHasSomethingToTake = true;
            }
        }

        if (!zoneHasSomethingToTake)
        {
            //nothing to take
            return;
        }

        List<ZoneBehaviors.ZoneResourceProductionTracker> tatedTrackers = new();
        List<Zone> zones = new(allOwnedZones);
        // Pivots are compared by integer squared distance to pos, nearest first. List.Sort is not
        // stable, so zones at equal distance come in no fixed order.
        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        //make sure the selected zone is removed and inserted at first to be the first tracker reference!
        zones.Remove(produceZone);
        // The producing zone is put first even if Remove found nothing, so its tracker is always
        // index 0 once the type check below passes, as it did at the top.
        zones.Insert(0, produceZone);
        foreach (var zone_ in zones)
        {
            if (zone_.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone provider_)
            {
                tatedTrackers.Add(provider_.GetProductionTracker());
            }
        }

        if (tatedTrackers.Count == 0)
        {
            //theres nothing to replace
            return;
        }

        //2. for each resource in reserved resources that we're subtracting from:
        foreach (var reservedResource in taxedAmount)
        {
            //we are not using free amount to remove resources..
            int toRemoveTax = reservedResource.Value;
            // The land share is taken from trackers nearest first, each giving min(remaining need,
            // its taxed amount), and the loop stops once the need hits zero. Any need left after
            // the last tracker is dropped without effect.
            if (toRemoveTax > 0)
            {
                for (int i = 0; i < tatedTrackers.Count; i++)
                {
                    //we are trying to remove from taxables
                    var taxedTracker_ = tatedTrackers[i];
                    var remaining = taxedTracker_.GetTaxedAmount(reservedResource.Key);
                    var toRemove = Math.Min(toRemoveTax, remaining);
                    if (toRemove > 0)
                    {
                        taxedTracker_.RemoveTaxedAmount(reservedResource.Key, toRemove);
                        toRemoveTax -= toRemove;
                        if (toRemoveTax == 0)
                        {
                            break;
                        }
                    }
                }
            }

            // The clergy share is drawn the same way from the clergy-taxed amounts, independently
            // of the land share.
            int toRemoveClergy = taxedClergyAmount[reservedResource.Key];
            if (toRemoveClergy > 0)
            {
                for (int i = 0; i < tatedTrackers.Count; i++)
                {
                    //we are trying to remove from taxables
                    var taxedTracker_ = tatedTrackers[i];
                    var remaining = taxedTracker_.GetClergyTaxedAmount(reservedResource.Key);
                    var toRemove = Math.Min(toRemoveClergy, remaining);
                    if (toRemove > 0)
                    {
                        taxedTracker_.RemoveClergyTaxedAmount(reservedResource.Key, toRemove);
                        toRemoveClergy -= toRemove;
                        if (toRemoveClergy == 0)
                        {
                            break;
                        }
                    }
                }
            }

            // The leftover is drawn first from land-taxed amounts across all trackers, and only
            // what that cannot cover is then drawn from clergy-taxed amounts.
            var tLeftoverAmount = leftoverAmount[reservedResource.Key];
            if (tLeftoverAmount > 0)
            {
                for (int i = 0; i < tatedTrackers.Count; i++)
                {
                    //We are taxing for land tax
                    var taxedTracker_ = tatedTrackers[i];
                    var remaining = taxedTracker_.GetTaxedAmount(reservedResource.Key);
                    var toRemove = Mathf.Min(tLeftoverAmount, remaining);
                    if (toRemove > 0)
                    {
                        taxedTracker_.RemoveTaxedAmount(reservedResource.Key, toRemove);
                        tLeftoverAmount -= toRemove;
                        if (tLeftoverAmount == 0)
                        {
                            break;
                        }
                    }
                }

                for (int i = 0; i < tatedTrackers.Count; i++)
                {
                    //We are taxing for clergy tax
                    var taxedTracker_ = tatedTrackers[i];
                    var remaining = taxedTracker_.GetClergyTaxedAmount(reservedResource.Key);
                    var toRemove = Mathf.Min(tLeftoverAmount, remaining);
                    if (toRemove > 0)
                    {
                        taxedTracker_.RemoveClergyTaxedAmount(reservedResource.Key, toRemove);
                        tLeftoverAmount -= toRemove;
                        if (tLeftoverAmount == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike the per-zone version, this has no tenure check, no producing zone placed first and no
    /// untaxed or leftover split. The full reserved amount comes off land-taxed amounts, nearest
    /// first. For example, 7 reserved with trackers holding 4 and 5 removes 4, then 3.
    /// </summary>
    public void RemoveResourcesFromCurrentSeasonTaxesAll(Dictionary<ResourceName, int> reservedResources, Vector3Int pos)
    {
        //1. subtract from remaining availability of producer of the resources being replaced.
        List<ZoneBehaviors.ZoneResourceProductionTracker> trackers = new();
        List<Zone> zones = new(allOwnedZones);
        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        foreach (var zone_ in zones)
        {
            if (zone_.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone provider_)
            {
                trackers.Add(provider_.GetProductionTracker());
            }
        }

        if (trackers.Count == 0)
        {
            //theres nothing to replace
            return;
        }

        //2. for each resource in reserved resources that we're subtracting from:
        foreach (var reservedResource in reservedResources)
        {
            int remainingAmountToTakeAway = reservedResource.Value;
            // Whatever exceeds the total over all trackers stays unremoved, with no log.
            for (int i = 0; i < trackers.Count; i++)
            {
                var trackerTightropedTo = trackers[i];
                var availableToTightrope = trackerTightropedTo.GetTaxedAmount(reservedResource.Key);
                var toTightrope = Math.Min(remainingAmountToTakeAway, availableToTightrope);
                if (toTightrope > 0)
                {
                    //theres enough tigthroped resources, removed the amount needed and break.
                    trackerTightropedTo.RemoveTaxedAmount(reservedResource.Key, toTightrope);
                    remainingAmountToTakeAway -= toTightrope;
                    if (remainingAmountToTakeAway == 0)
                    {
                        break;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Clergy counterpart of RemoveResourcesFromCurrentSeasonTaxesAll: the same nearest-first draw
    /// against clergy-taxed amounts.
    /// </summary>
    public void RemoveResourcesFromCurrentSeasonClergyTaxesAll(Dictionary<ResourceName, int> reservedResources, Vector3Int pos)
    {
        //1. subtract from remaining availability of producer of the resources being replaced.
        List<ZoneBehaviors.ZoneResourceProductionTracker> trackers = new();
        List<Zone> zones = new(allOwnedZones);
        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        foreach (var zone_ in zones)
        {
            if (zone_.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone provider_)
            {
                trackers.Add(provider_.GetProductionTracker());
            }
        }

        if (trackers.Count == 0)
        {
            //theres nothing to replace
            return;
        }

        //2. for each resource in reserved resources that we're subtracting from:
        foreach (var reservedResource in reservedResources)
        {
            int remainingAmountToTakeAway = reservedResource.Value;
            for (int i = 0; i < trackers.Count; i++)
            {
                var trackerTightropedTo = trackers[i];
                var availableToTightrope = trackerTightropedTo.GetClergyTaxedAmount(reservedResource.Key);
                var toTightrope = Math.Min(remainingAmountToTakeAway, availableToTightrope);
                if (toTightrope > 0)
                {
                    //theres enough tigthroped resources, removed the amount needed and break.
                    trackerTightropedTo.RemoveClergyTaxedAmount(reservedResource.Key, toTightrope);
                    remainingAmountToTakeAway -= toTightrope;
                    if (remainingAmountToTakeAway == 0)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks a payment as taxed on the latest season of the nearest production zones, each taking
    /// at most its remaining amount. The full paid amount is then marked on the organization's own
    /// latest record. With no production zones the method returns before either is marked.
    /// </summary>
    public void OnResourcesPaidForTaxes(Dictionary<ResourceName, int> reservedResources, Vector3Int pos)
    {
        List<Zone> zones = new();
        foreach (var zone in allOwnedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone)
            {
                zones.Add(zone);
            }
        }

        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        if (zones.Count == 0)
        {
            //theres no production zones so why are we paying for taxes?
            return;
        }

        foreach (var reservedResource in reservedResources)
        {
            int toReserve = reservedResource.Value;
            for (int i = 0; i < zones.Count; i++)
            {
                Zone zone_ = zones[i];
                var availableToMark = zone_.GetLatestSeasonTaxedRemainingAmount(reservedResource.Key);
                var toMark = Math.Min(toReserve, availableToMark);
                if (toMark > 0)
                {
                    zone_.MarkResourceTaxed(reservedResource.Key, toMark);
                    toReserve -= toMark;
                    if (toReserve == 0)
                    {
                        break;
                    }
                }
            }
            // The organization record gets the whole amount, even when the zones together absorbed
            // less.
            MarkResourceTaxed(reservedResource.Key, reservedResource.Value); //this should never fail!
        }
    }

    /// <summary>
    /// Clergy counterpart of OnResourcesPaidForTaxes, with the same early return when there are no
    /// production zones.
    /// </summary>
    public void OnResourcesPaidForClergyTaxes(Dictionary<ResourceName, int> reservedResources, Vector3Int pos)
    {
        List<Zone> zones = new();
        foreach (var zone in allOwnedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone)
            {
                zones.Add(zone);
            }
        }

        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        if (zones.Count == 0)
        {
            //theres no production zones so why are we paying for taxes?
            return;
        }

        foreach (var reservedResource in reservedResources)
        {
            int toReserve = reservedResource.Value;
            for (int i = 0; i < zones.Count; i++)
            {
                Zone zone_ = zones[i];
                var availableToMark = zone_.GetLatestSeasonClergyTaxedRemainingAmount(reservedResource.Key);
                var toMark = Math.Min(toReserve, availableToMark);
                if (toMark > 0)
                {
                    zone_.MarkResourceClergyTaxed(reservedResource.Key, toMark);
                    toReserve -= toMark;
                    if (toReserve == 0)
                    {
                        break;
                    }
                }
            }
            MarkResourceClergyTaxed(reservedResource.Key, reservedResource.Value); //this should never fail!
        }
    }

    /// <summary>
    /// Reverses a payment. The amount first comes off the land list, where each key must exist or
    /// the indexer throws; an entry is dropped when it lands exactly on zero. The same amount is
    /// then removed from the zones' latest taxed remainders, nearest first.
    /// </summary>
    public void RemoveResourcesFromCurrentPaidTaxes(Dictionary<ResourceName, int> reservedResources, Vector3Int pos)
    {
        foreach (var reservedResource in reservedResources)
        {
            taxesToPayThisSeason[reservedResource.Key] -= reservedResource.Value;
            if (taxesToPayThisSeason[reservedResource.Key] == 0)
            {
                taxesToPayThisSeason.Remove(reservedResource.Key);
            }
        }

        List<Zone> zones = new();
        foreach (var zone in allOwnedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone)
            {
                zones.Add(zone);
            }
        }

        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        foreach (var reservedResource in reservedResources)
        {
            int toRemove = reservedResource.Value;
            for (int i = 0; i < zones.Count; i++)
            {
                Zone zone_ = zones[i];
                var availableToRemove = zone_.GetLatestSeasonTaxedRemainingAmount(reservedResource.Key);
                var toRemoveFromRemaining = Math.Min(toRemove, availableToRemove);
                if (toRemoveFromRemaining > 0)
                {
                    zone_.RemoveResourceTaxes(reservedResource.Key, toRemoveFromRemaining);
                    toRemove -= toRemoveFromRemaining;
                    if (toRemove == 0)
                    {
                        break;
                    }
                }
            }

            // The zones could not absorb the full amount; the rest is only logged and nothing else
            // changes.
            if (toRemove > 0)
            {
                Logger.LogAllError("Left to tick off as taxed");
            }
        }
    }

    /// <summary>
    /// Clergy counterpart of RemoveResourcesFromCurrentPaidTaxes, with the same exact-zero removal
    /// and error log.
    /// </summary>
    public void RemoveResourcesFromCurrentPaidClergyTaxes(Dictionary<ResourceName, int> reservedResources, Vector3Int pos)
    {
        foreach (var reservedResource in reservedResources)
        {
            clergyTaxesToPayThisSeason[reservedResource.Key] -= reservedResource.Value;
            if (clergyTaxesToPayThisSeason[reservedResource.Key] == 0)
            {
                clergyTaxesToPayThisSeason.Remove(reservedResource.Key);
            }
        }

        List<Zone> zones = new();
        foreach (var zone in allOwnedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone)
            {
                zones.Add(zone);
            }
        }

        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        foreach (var reservedResource in reservedResources)
        {
            int toRemove = reservedResource.Value;
            for (int i = 0; i < zones.Count; i++)
            {
                Zone zone_ = zones[i];
                var availableToRemove = zone_.GetLatestSeasonClergyTaxedRemainingAmount(reservedResource.Key);
                var toRemoveFromRemaining = Math.Min(toRemove, availableToRemove);
                if (toRemoveFromRemaining > 0)
                {
                    zone_.RemoveResourceClergyTaxes(reservedResource.Key, toRemoveFromRemaining);
                    toRemove -= toRemoveFromRemaining;
                    if (toRemove == 0)
                    {
                        break;
                    }
                }
            }

            if (toRemove > 0)
            {
                Logger.LogAllError("Left to tick off as clergy taxed");
            }
        }
    }

    /// <summary>
    /// Adds paid amounts back onto the land list, creating entries as needed. From the pay day
    /// onward it does nothing, matching FreeToTaxList.
    /// </summary>
    public void OnResourcesAddedToCurrentPaidTaxes(Dictionary<ResourceName, int> reservedResources)
    {
        if (WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) >= (int)WorldTime.DayName.taxPayDay)
        {
            return;
        }

        foreach (var reservedResource in reservedResources)
        {
            if (taxesToPayThisSeason.ContainsKey(reservedResource.Key))
            {
                taxesToPayThisSeason[reservedResource.Key] += reservedResource.Value;
            }
            else
            {
                taxesToPayThisSeason.Add(reservedResource.Key, reservedResource.Value);
            }
        }
    }

    /// <summary>
    /// Clergy counterpart of OnResourcesAddedToCurrentPaidTaxes, with the same pay-day cutoff.
    /// </summary>
    public void OnResourcesAddedToCurrentPaidClergyTaxes(Dictionary<ResourceName, int> reservedResources)
    {
        if (WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime()) >= (int)WorldTime.DayName.taxPayDay)
        {
            return;
        }

        foreach (var reservedResource in reservedResources)
        {
            if (clergyTaxesToPayThisSeason.ContainsKey(reservedResource.Key))
            {
                clergyTaxesToPayThisSeason[reservedResource.Key] += reservedResource.Value;
            }
            else
            {
                clergyTaxesToPayThisSeason.Add(reservedResource.Key, reservedResource.Value);
            }
        }
    }

    /// <summary>
    /// The latest record is the last one appended; returns null before any gather day has run.
    /// </summary>
    public SeasonedTaxData GetLatestSeasonedTaxData()
    {
        if (seasonedTaxData.Count == 0) 
        { 
            return null; 
        }
        return seasonedTaxData[seasonedTaxData.Count - 1];
    }

    /// <summary>
    /// Linear search that returns the first record matching both year and season, or null.
    /// </summary>
    public SeasonedTaxData GetSeasonedTaxData(uint year, SeasonName seasonName)
    {
        foreach (var seasonedTax in seasonedTaxData)
        {
            if (seasonedTax.year == year && seasonedTax.season == seasonName)
            {
                return seasonedTax;
            }
        }
        return null;
    }

    /// <summary>
    /// This and the following five helpers forward to the latest record and silently do nothing
    /// while no record exists.
    /// </summary>
    public void MarkResourceTaxed(ResourceName resourceName, int amount)
    {
        var data = GetLatestSeasonedTaxData();
        data?.MarkResourceTaxed(resourceName, amount);
    }

    public void MarkResourceClergyTaxed(ResourceName resourceName, int amount)
    {
        var data = GetLatestSeasonedTaxData();
        data?.MarkResourceClergyTaxed(resourceName, amount);
    }

    public void RemoveResourceTaxes(ResourceName resourceName, int amount)
    {
        var data = GetLatestSeasonedTaxData();
        data?.RemoveResourceTaxes(resourceName, amount);
    }

    public void RemoveResourceClergyTaxes(ResourceName resourceName, int amount)
    {
        var data = GetLatestSeasonedTaxData();
        data?.RemoveResourceClergyTaxes(resourceName, amount);
    }

    public void AddResourceTaxes(ResourceName resourceName, int amount)
    {
        var data = GetLatestSeasonedTaxData();
        data?.AddResourceTaxes(resourceName, amount);
    }

    public void AddResourceClergyTaxes(ResourceName resourceName, int amount)
    {
        var data = GetLatestSeasonedTaxData();
        data?.AddResourceClergyTaxes(resourceName, amount);
    }

    /// <summary>
    /// Both the counter and the latest record's goldToBeReceived rise together, but only when a
    /// record exists; otherwise neither changes.
    /// </summary>
    public void AddGoldToPickup(int toCollect)
    {
        var data = GetLatestSeasonedTaxData();
        if (data != null)
        {
            taxReturnsThisSeason += toCollect;
            data.goldToBeReceived += toCollect;
        }
    }

    /// <summary>
    /// Only the counter drops here; the latest record's goldToBeReceived is not changed.
    /// </summary>
    public void RemoveGoldToPickup(int toRemove)
    {
        taxReturnsThisSeason -= toRemove;
    }

    public void WaveGoldCollectAmount(int toRemove)
    {
        taxReturnsThisSeason -= toRemove;
    }

    /// <summary>
    /// Spreads a gold receipt over production zones nearest to pos, each taking at most its
    /// remaining gold to receive, and logs any remainder. Only zone records change; the
    /// parameterless-position overload updates the organization's own record.
    /// </summary>
    public void MarkGoldAsReceived(int toAdd, Vector3Int pos)
    {
        List<Zone> zones = new();
        foreach (var zone in allOwnedZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IResourceProductionZone)
            {
                zones.Add(zone);
            }
        }

        zones.Sort((Zone ZoneA, Zone ZoneB) =>
        {
            return (ZoneA.zonePivot - pos).sqrMagnitude - (ZoneB.zonePivot - pos).sqrMagnitude;
        });

        if (zones.Count == 0) return;

        int toMark = toAdd;
        for (int i = 0; i < zones.Count; i++)
        {
            Zone zone_ = zones[i];
            var availableToMark = zone_.GetLatestSeasonGoldReceiveRemainingAmount();
            var realToMark = Math.Min(toMark, availableToMark);
            if (realToMark > 0)
            {
                zone_.MarkGoldAsReceived(realToMark);
                toMark -= realToMark;
                if (toMark == 0)
                {
                    break;
                }
            }
        }

        if (toMark > 0)
        {
            Logger.LogAllError("Left to tick off as received gold");
        }
    }

    /// <summary>
    /// Adds to the latest record's goldReceived, and does nothing while no record exists.
    /// </summary>
    public void MarkGoldAsReceived(int toAdd)
    {
        var data = GetLatestSeasonedTaxData();
        if (data != null)
        {
            data.goldReceived += toAdd;
        }
    }

}
