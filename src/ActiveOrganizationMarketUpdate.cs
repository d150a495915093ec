/*
 * Builds an organization's daily market plan. OnMarketUpdate works out how much of each tradeable
 * resource to hold, then turns surpluses into a sell list and shortfalls into four buy lists split
 * by resource type. The held amount combines zone demand with extra costs from blueprints, repairs
 * and the Calculate*ArtificialCosts steps. Zone demand runs three passes over the same records:
 * FindAndAccumulatePrioritizedResourceWeightsForZoneDemand picks products and totals their input
 * weights, UpdateZoneDemandForPrioritizedResourceData moves the per-person demand stored in
 * familyZoneProducedResourceDemand through GetNewDemand, and GenerateZoneCostFromZoneDemand
 * multiplies it by a head count. If planned sales would not cover survival costs, more stock is
 * put up for sale from the priciest resource down, then the day's records roll over and carry
 * money is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debuffs;
using OdinSerializer;
using UnityEngine;
using ZoneBehaviors;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<FamilyDebuffType>
{


    /// <summary>
    /// Picks which of this zone type's products drive demand for their inputs. It appends one
    /// record per chosen product to prioritizedResourceData and adds that product's weight to
    /// zoneProductionMaterialCostDict under each input resource. The weight is the minimum
    /// per-person amount times yesterday's produced amount, so an input needed at 2 per person by a
    /// product that yielded 10 adds 20. Both collections are shared across every zone type the
    /// caller loops over, so the totals cover all zones before any share is computed. Along the way
    /// it stores profitability changes in MarketManager and raises the matching notifications.
    /// </summary>
    private void FindAndAccumulatePrioritizedResourceWeightsForZoneDemand(ZoneAsset zoneAsset, ZoneName zoneName,
        List<Zone> zoneList, Dictionary<ResourceName, int> yesterdayZoneProduction,
        Dictionary<ResourceName, int> zoneProductionMaterialCostDict,
        List<PrioritizedResourceData> prioritizedResourceData)
    {
        foreach (ZoneResourceProduction zoneResourceProduction in zoneAsset.resourceProduction)
        {
            bool isProfitable = zoneResourceProduction.resourceAsset.IsProductionProfitable();
            bool isForceTraded = EconomyManager.instance.resourceMarketPolicies[zoneResourceProduction.resourceAsset.resourceName].forceTrade;
            bool wasProfitable = MarketManager.instance.WasResourceProfitable(zoneResourceProduction.resourceAsset.resourceName);
            // The 'profitable again' notice fires only when the stored flag was false, and the
            // flag is set right away, so it fires once per transition.
            if (isProfitable && !wasProfitable)
            {
                ResourceCollectionNotificationContextData data = new ResourceCollectionNotificationContextData();
                data.affectedResources = new HashSet<ResourceName> {zoneResourceProduction.resourceAsset.resourceName};
                data.resourceType = zoneResourceProduction.resourceAsset.resourceType;
                NotificationManager.instance.TriggerNotification(NotificationName.ResourceProfitableAgain,
                    NotificationContextTypeName.Default, data);
                MarketManager.instance.SetResourceProfitable(zoneResourceProduction.resourceAsset.resourceName, true);
            }
            
            // Products with no per-person input list create no demand and skip the zone scan.
            // Their profitability is still tracked by the step above.
            if (zoneResourceProduction.minimumDemandPerPerson.Count > 0)
            {
                bool addedResourceForDemand = false;
                bool accessibleByWarehouse =
                    zoneResourceProduction.resourceAsset.IsProductionProfitableViaWarehouse();
                bool zonesManagedByStewards = false;

                // The scan stops at the first qualifying zone, so the stewardry check looks only
                // at that zone.
                foreach (Zone zone in zoneList)
                {
                    ZoneResourceProductionTracker zoneResourceProductionTracker = (zone.GetZoneBehaviour() as IResourceProductionZone).GetProductionTracker();
                    Dictionary<ResourceName, int> priorityDict = zoneResourceProductionTracker.GetResourcePriorities();
                    // A zone qualifies when the player does not manage this product there, or
                    // manages it with a priority above zero. Because of the short-circuit ||, the
                    // priority lookup is reached only for player-managed products.
                    if (!zoneResourceProductionTracker.IsManagedByPlayer(zoneResourceProduction.resourceAsset.resourceName) || 
                        priorityDict[zoneResourceProduction.resourceAsset.resourceName] > 0
                        )
                    {

                        if (!isProfitable && zone.GetZoneTenure().GetTenureType() == ZoneTenure.TenureType.stewardry)
                        {
                            zonesManagedByStewards = true;
                        }
                        
                        addedResourceForDemand = true;
                        break;
                    }
                }

                // An unprofitable product that cannot be sold via the warehouse and is not in a
                // stewardry zone is marked unprofitable. Its demand is dropped unless the market
                // policy forces trading, in which case the record is still added below. The 'not
                // profitable' notice fires only while the stored flag is still true.
                if (addedResourceForDemand && !isProfitable && !accessibleByWarehouse && !zonesManagedByStewards)
                {
                    if (!isForceTraded)
                    {
                        addedResourceForDemand =
                            false; // do not add zone demand if unprofitable, otherwise manual worker production reduce demand for resources like trout
                    }

                    if (wasProfitable)
                    {
                        ResourceCollectionNotificationContextData data = new ResourceCollectionNotificationContextData();
                        data.affectedResources = new HashSet<ResourceName> {zoneResourceProduction.resourceAsset.resourceName};
                        data.resourceType = zoneResourceProduction.resourceAsset.resourceType;
                        NotificationManager.instance.TriggerNotification(NotificationName.ResourceNotProfitable,
                            NotificationContextTypeName.Default, data);
                    }

                    MarketManager.instance.SetResourceProfitable(zoneResourceProduction.resourceAsset.resourceName,
                        false);
                }

                if (addedResourceForDemand)
                {
                    // A product with no entry for yesterday gets producedAmount 0. It still gets a
                    // record, but it adds 0 weight to each of its inputs.
                    yesterdayZoneProduction.TryGetValue(zoneResourceProduction.resourceAsset.resourceName,
                        out int producedAmount);
                    prioritizedResourceData.Add(new PrioritizedResourceData()
                    {
                        producedResourceName = zoneResourceProduction.resourceAsset.resourceName,
                        zoneName = zoneName,
                        producedAmount = producedAmount,
                        zoneResourceProduction = zoneResourceProduction,
                    });

                    foreach (ResourceCostTupleSO zoneResourceCost in zoneResourceProduction.minimumDemandPerPerson)
                    {
                        // Weights from different products that share an input are summed. The
                        // total is the denominator later used to split that input's consumption
                        // between them.
                        if (zoneProductionMaterialCostDict.ContainsKey(zoneResourceCost.first.resourceName))
                        {
                            zoneProductionMaterialCostDict[zoneResourceCost.first.resourceName] += zoneResourceCost.second * producedAmount;
                        }
                        else
                        {
                            zoneProductionMaterialCostDict.Add(zoneResourceCost.first.resourceName, zoneResourceCost.second * producedAmount);

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the stored per-person demand for each input of one chosen product toward what was
    /// actually consumed. The input's consumption yesterday is split between its consumers by
    /// weight share, then divided by the head count and by the current demand. That gives the ratio
    /// that GetNewDemand compares with the desired band. Example: consumption 30, this product's
    /// weight 20 of a total 40, 3 members and current demand 2.5 give 30 x 0.5 / 3 / 2.5 = 2.0. It
    /// must run only after the weights of every product are summed.
    /// </summary>
    private void UpdateZoneDemandForPrioritizedResourceData(PrioritizedResourceData prioritizedResource, Dictionary<ResourceName, int> yesterdayZoneConsumption, Dictionary<ResourceName, int> zoneProductionMaterialCostDict, int subMemberCount)
    {
        foreach (ResourceCostTupleSO costTupleData in prioritizedResource.zoneResourceProduction.minimumDemandPerPerson)
        {
            (ZoneName, ResourceName, ResourceName) keyTuple = (prioritizedResource.zoneName,
                prioritizedResource.producedResourceName, costTupleData.first.resourceName);
            // A key seen for the first time starts at the input's minimum per-person amount.
            if (!familyZoneProducedResourceDemand.ContainsKey(keyTuple))
            {
                familyZoneProducedResourceDemand.Add(keyTuple, costTupleData.second);
            }

            float familyZoneDemand = familyZoneProducedResourceDemand[keyTuple];

            int zoneResourceConsumptionAmount;
            yesterdayZoneConsumption.TryGetValue(costTupleData.first.resourceName,
                out zoneResourceConsumptionAmount);
            // If every consumer of this input produced nothing, the weight share is 0/0 in float
            // arithmetic and the ratio is NaN. Both comparisons in GetNewDemand are then false, so
            // demand stays as it was.
            float percentageDemanded =
                zoneResourceConsumptionAmount *
                ((float)(costTupleData.second * prioritizedResource.producedAmount) /
                 zoneProductionMaterialCostDict[costTupleData.first.resourceName])
                / subMemberCount
                / familyZoneDemand;

            float newDemandValue = GetNewDemand(familyZoneDemand, percentageDemanded,
                MarketManager.instance.marketData);
            // The result is floored at the minimum per-person amount, so demand never drops below
            // the seed value even though GetNewDemand alone stops at 0.5001.
            familyZoneProducedResourceDemand[keyTuple] =
                Mathf.Max(newDemandValue, costTupleData.second);
        }
    }

    /// <summary>
    /// Turns each input's per-person demand for one product into a total: it multiplies by
    /// subMemberCount, rounds, and appends the result to totalZoneCost. Example: demand 2.4 for 3
    /// members gives 7. Entries for the same input from different products stay separate in the
    /// list; callers merge them with Utils.AccumulateResourcesToDict.
    /// </summary>
    private void GenerateZoneCostFromZoneDemand(PrioritizedResourceData prioritized, List<ResourceCostTuple> totalZoneCost, int subMemberCount)
    {
        foreach (ResourceCostTupleSO costTupleData in prioritized.zoneResourceProduction.minimumDemandPerPerson)
        {
            (ZoneName, ResourceName, ResourceName) keyTuple = (prioritized.zoneName,
                prioritized.producedResourceName, costTupleData.first.resourceName);
            // Seeding here keeps the lookup below valid even without the update pass. Both callers
            // in this file run the update pass first over the same records.
            if (!familyZoneProducedResourceDemand.ContainsKey(keyTuple))
            {
                familyZoneProducedResourceDemand.Add(keyTuple, costTupleData.second);
            }

            totalZoneCost.Add(new ResourceCostTuple(costTupleData.first.resourceName,
                Mathf.RoundToInt(familyZoneProducedResourceDemand[keyTuple] * subMemberCount)));
        }
    }
    

    /// <summary>
    /// Computes zone demand by family size, using activeFamilyMembers.Count as the head count for
    /// every record. Weights are gathered over every zone type first; then demand is updated for
    /// every record, and only then turned into costs. The first dictionary holds yesterday's
    /// consumption, which drives the update. The second holds yesterday's production, which sets
    /// each product's weight.
    /// </summary>
    private List<ResourceCostTuple> CalculateZoneDemand(Dictionary<ResourceName, int> yestedayZoneConsumption, Dictionary<ResourceName, int> yesterdayZoneProduction)
    {
        Dictionary<ZoneName, List<Zone>> zoneTypesToZoneLists = GetZoneTypesToZoneLists();
        
        Dictionary<ResourceName, int> zoneProductionMaterialCostDict = new Dictionary<ResourceName, int>();
        List<PrioritizedResourceData> prioritizedResourceData = new List<PrioritizedResourceData>();

        foreach (KeyValuePair<ZoneName,List<Zone>> kwp in zoneTypesToZoneLists)
        {
            ZoneAsset zoneAsset = BuildManager.instance.zoneAssetLibrary[kwp.Key];

            FindAndAccumulatePrioritizedResourceWeightsForZoneDemand(zoneAsset, kwp.Key, kwp.Value,
                yesterdayZoneProduction, zoneProductionMaterialCostDict, prioritizedResourceData);

        }
        int subMemberCount = activeFamilyMembers.Count;
        foreach (PrioritizedResourceData prioritizedResource in prioritizedResourceData)
        {
            UpdateZoneDemandForPrioritizedResourceData(prioritizedResource, yestedayZoneConsumption, zoneProductionMaterialCostDict, subMemberCount);
        }
        
        
        List<ResourceCostTuple> totalZoneCost = new List<ResourceCostTuple>();
        foreach (PrioritizedResourceData prioritized in prioritizedResourceData)
        {
            GenerateZoneCostFromZoneDemand(prioritized, totalZoneCost, subMemberCount);
        }

        return totalZoneCost;
    }

    /// <summary>
    /// Variant used for clergy, where a zone can be costed by the workers able to run it rather
    /// than by family size. It returns an empty list when there are no active family members. A
    /// zone whose asset lists exactly one required profession is skipped when no work group for
    /// that profession has a member. Such zones use the summed membership of those work groups as
    /// the head count. Zones with any other number of professions use activeFamilyMembers.Count.
    /// </summary>
    private List<ResourceCostTuple> CalculateWorkGroupZoneDemand(Dictionary<ResourceName, int> zoneCosts, Dictionary<ResourceName, int> zoneProduction)
    {
        if(activeFamilyMembers.Count == 0)
        {
            return new List<ResourceCostTuple>();
        }
        
        Dictionary<ZoneName, List<Zone>> zoneTypesToZoneLists = GetZoneTypesToZoneLists();
        
        Dictionary<ResourceName, int> zoneProductionMaterialCostDict = new Dictionary<ResourceName, int>();
        List<PrioritizedResourceData> prioritizedResourceData = new List<PrioritizedResourceData>();

        foreach (KeyValuePair<ZoneName,List<Zone>> kwp in zoneTypesToZoneLists)
        {
            ZoneAsset zoneAsset = BuildManager.instance.zoneAssetLibrary[kwp.Key];
            // Skip unitasker worker group production if didnt exist
            if (zoneAsset.requiredProfessions.Count == 1)
            {
                NPCProfessionName requiredProfession = zoneAsset.requiredProfessions[0].professionName;
                List<WorkGroupName> workGroupNames = NPCManager.instance.workGroupFactory.GetWorkGroupPurposeTypeForProfession(requiredProfession);
                bool hasWorkGroupWithWorker = false;
                // Stops at the first work group with at least one member. Work group names with no
                // entry in the world organization are passed over.
                foreach (WorkGroupName workGroupName in workGroupNames)
                {
                    if (worldOrganization.GetWorkGroups().TryGetValue(workGroupName, out List<WorkGroup> workGroups))
                    {
                        foreach (WorkGroup workGroup in workGroups)
                        {
                            if (workGroup.GetMemberCount() > 0)
                            {
                                hasWorkGroupWithWorker = true;
                                break;
                            }
                        }

                        if (hasWorkGroupWithWorker)
                        {
                            break;
                        }
                    }
                }

                // The continue skips FindAndAccumulatePrioritizedResourceWeightsForZoneDemand, so
                // this zone type adds no weight and no records.
                if (!hasWorkGroupWithWorker)
                {
                    continue;
                }
            }
            FindAndAccumulatePrioritizedResourceWeightsForZoneDemand(zoneAsset, kwp.Key, kwp.Value,
                zoneProduction, zoneProductionMaterialCostDict, prioritizedResourceData);
        }
        int subMemberCount = activeFamilyMembers.Count;

        foreach (PrioritizedResourceData prioritizedResource in prioritizedResourceData)
        {
            // Head count per record: work group membership for single-profession zones, family
            // size otherwise. Example: two matching groups with 3 and 2 members give 5.
            int subMemberCountInner = subMemberCount;
            ZoneAsset zoneAsset = BuildManager.instance.zoneAssetLibrary[prioritizedResource.zoneName];
            if (zoneAsset.requiredProfessions.Count == 1)
            {
                subMemberCountInner = 0;
                NPCProfessionName requiredProfession = zoneAsset.requiredProfessions[0].professionName;
                foreach (WorkGroupName workGroupName in NPCManager.instance.workGroupFactory.GetWorkGroupPurposeTypeForProfession(requiredProfession))
                {
                    if (worldOrganization.GetWorkGroups().TryGetValue(workGroupName, out List<WorkGroup> workGroups))
                    {
                        foreach (WorkGroup workGroup in workGroups)
                        {
                            subMemberCountInner += workGroup.GetMemberCount();
                        }
                    }
                }
            }
            UpdateZoneDemandForPrioritizedResourceData(prioritizedResource, zoneCosts, zoneProductionMaterialCostDict, subMemberCountInner);
        }
        
        List<ResourceCostTuple> totalZoneCost = new List<ResourceCostTuple>();
        foreach (PrioritizedResourceData prioritized in prioritizedResourceData)
        {
            // Recomputes the same head count as the update pass, so costs scale with the same
            // number the demand was tuned against.
            int subMemberCountInner = subMemberCount;
            ZoneAsset zoneAsset = BuildManager.instance.zoneAssetLibrary[prioritized.zoneName];
            if (zoneAsset.requiredProfessions.Count == 1)
            {
                subMemberCountInner = 0;
                NPCProfessionName requiredProfession = zoneAsset.requiredProfessions[0].professionName;
                foreach (WorkGroupName workGroupName in NPCManager.instance.workGroupFactory.GetWorkGroupPurposeTypeForProfession(requiredProfession))
                {
                    if (worldOrganization.GetWorkGroups().TryGetValue(workGroupName, out List<WorkGroup> workGroups))
                    {
                        foreach (WorkGroup workGroup in workGroups)
                        {
                            subMemberCountInner += workGroup.GetMemberCount();
                        }
                    }
                }
            }
            
            GenerateZoneCostFromZoneDemand(prioritized, totalZoneCost, subMemberCountInner);
        }

        return totalZoneCost;
    }

    /// <summary>
    /// Maps the consumption ratio onto a new per-person demand, using
    /// marketData.zoneDesiredConsumedStockPercentage with x as the lower and y as the upper bound.
    /// Above the band, demand grows in proportion to the excess; below it, demand shrinks in
    /// proportion to the shortfall. Each change is capped by its own max rate, and inside the band
    /// demand is unchanged. Example: with y 1.0, ratio 1.2, rate 0.01 and max rate 0.5, the
    /// multiplier is 0.01 x 100 x 0.2 = 0.2, so demand 2.5 becomes 3.0.
    /// </summary>
    private float GetNewDemand(float oldDemand, float percentageDemanded, MarketData marketData)
    {
        if (percentageDemanded > marketData.zoneDesiredConsumedStockPercentage.y)
        {
            float percentageAboveDesired = percentageDemanded - marketData.zoneDesiredConsumedStockPercentage.y;
            float multiplier = marketData.zoneDemandIncreaseRatePerPercentage * 100 *
                               Mathf.Min(percentageAboveDesired, marketData.zoneDemandIncreaseMaxRate);
            return oldDemand + oldDemand * multiplier;
        }

        if (percentageDemanded < marketData.zoneDesiredConsumedStockPercentage.x)
        {
            float percentageBelowDesired = marketData.zoneDesiredConsumedStockPercentage.x - percentageDemanded;
            float multiplier = marketData.zoneDemandDecreaseRatePerPercentage * 100 *
                               Mathf.Min(percentageBelowDesired, marketData.zoneDemandDecreaseMaxRate);
            // Shrinking stops at 0.5001. For example, demand 1.0 with multiplier 0.6 would give
            // 0.4 and is raised to 0.5001.
            return Mathf.Max(0.5001f, oldDemand - oldDemand * multiplier);
        }

        return oldDemand;
    }
    
    
    /// <summary>
    /// Money kept back to feed and clothe active members: six meals plus one set of clothes per
    /// member, at current market prices. Artisan businesses are costed at excellent meals and fine
    /// clothes, others at normal meals and clothes. Example: 4 members, meal price 5 and clothes
    /// price 20 give 4 x 5 x 6 + 4 x 20 = 200.
    /// </summary>
    public int GetSurvivalMoneyAmount()
    {
        if (IsArtisanFamilyBusiness())
        {
            return activeFamilyMembers.Count * MarketManager.instance.GetApproximatedExcellentMealPrice() * 6
                + activeFamilyMembers.Count *
                MarketManager.instance.GetMarketPrice(ResourceName.FineClothes);
        }
        else
        {
            return activeFamilyMembers.Count * MarketManager.instance.GetApproximatedNormalMealPrice() * 6 
                + activeFamilyMembers.Count *
                    MarketManager.instance.GetMarketPrice(ResourceName.Clothes);
        }
    }
    

    /// <summary>
    /// Daily entry point. The per-day flags are reset for every organization. Ruling organizations
    /// then only recompute carry money, and organizations for which IsControlledByPlayer is false
    /// stop. The rest rebuilds the buy and sell plan from yesterday's figures and tops up the sell
    /// list if the day's money would not cover survival costs. It then rolls purchase and sale
    /// records from current to last day, recomputes carry money, and invokes onMarketUpdated last
    /// so listeners see the finished plan.
    /// </summary>
    public void OnMarketUpdate(MarketData marketData)
    {
        openedStoreLastDay = false;
        
        UpdateFamilyMoney();
        hasMoneyToSpendInInn = true;
        plannedPurchaseFromSellDict.Clear();
        
        
        
        // Recalculate Max carryable amount
        if (IsRulingOrganization())
        {
            // This runs before the buy lists are rebuilt, so for a ruling organization the reserve
            // uses the lists' existing contents.
            CalculateMaxAllowedCarryAmount();
            return;
        }
        
        if (!IsControlledByPlayer())
        {
            return;
        }
        
        // The purchase list in yesterday's recommendation
        lastDayRemainingBuyDict = GetCompletePurchaseListAsDictionary();
        
        UpdateFamilyStock(marketData);

        Dictionary<ResourceName, int> idealConsumedStockDict = new Dictionary<ResourceName, int>();
        Dictionary<ResourceName, int> clergyPredictedDemandDict = new Dictionary<ResourceName, int>();
        
        
        // Bought/Sold, stock state is based after buy/sell quests
        List<ResourceCostTuple> zoneConsumptionListYesterday = GetYesterdayZoneConsumption();
        Dictionary<ResourceName, int> zoneConsumptionYesterdayDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(zoneConsumptionYesterdayDict,
            zoneConsumptionListYesterday);
        
        List<ResourceCostTuple> zoneTransactionListYesterday = GetYesterdayZoneTransactions();
        Dictionary<ResourceName, int> zoneTransactionYesterdayDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(zoneTransactionYesterdayDict,
            zoneTransactionListYesterday);

        Dictionary<ResourceName, int> ownedConsumedStockYesterdayDict = new Dictionary<ResourceName, int>();

        // Owned consumption is consumption minus what came through zone transactions; for example,
        // 12 consumed with 5 transacted leaves 7. Only positive results are kept, so fully covered
        // resources count as zero consumption in the demand update. A negative result is logged
        // and dropped.
        foreach (KeyValuePair<ResourceName, int> kwp in zoneConsumptionYesterdayDict)
        {
            zoneTransactionYesterdayDict.TryGetValue(kwp.Key, out int yesterdayTransaction);
            int ownedConsumedStockYesterday = kwp.Value - yesterdayTransaction;
            if (ownedConsumedStockYesterday > 0)
            {
                ownedConsumedStockYesterdayDict.Add(kwp.Key, ownedConsumedStockYesterday);
            } else if (ownedConsumedStockYesterday < 0)
            {
                Logger.LogAllError("Seems like bug");
            }
        }
        
        // Two production views are built. zoneProductionDict holds the stock-multiplied production
        // and zoneRawProductionDict the non-taxed part; their difference is treated below as taxed
        // production.
        List<ResourceCostTuple> zoneProductionList = GetYesterdayZoneProductionStockMultiplied();
        Dictionary<ResourceName, int> zoneProductionDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(zoneProductionDict,
            zoneProductionList);
        
        
        
        List<ResourceCostTuple> zoneRawProductionList = GetYesterdayZoneNonTaxedProduction();
        Dictionary<ResourceName, int> zoneRawProductionDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(zoneRawProductionDict,
            zoneRawProductionList);

        List<ResourceCostTuple> zoneProductionListAdjusted;
        if (worldOrganization.IsClergyOrganization())
        {
            // Clergy pass yesterday's owned consumption, measured against raw production.
            zoneProductionListAdjusted = CalculateWorkGroupZoneDemand(ownedConsumedStockYesterdayDict, zoneRawProductionDict);
        }
        else
        {
            // Other organizations weigh each product by the stock-multiplied view and scale by
            // family size.
            zoneProductionListAdjusted = CalculateZoneDemand(ownedConsumedStockYesterdayDict, zoneProductionDict);
        }
        
        Utils.AccumulateResourcesToDict(idealConsumedStockDict, zoneProductionListAdjusted);
        // For clergy, the zone demand so far is also collected into clergyPredictedDemandDict with
        // the market's clergyDemandPredictedDaysToAvoidSelling setting. That dictionary is later
        // merged into the held-back amounts, keeping this stock off the sell list.
        if (IsClergyOrganization())
        {
            Utils.AccumulateResourcesToDict(clergyPredictedDemandDict,
                idealConsumedStockDict, MarketManager.instance.marketData.clergyDemandPredictedDaysToAvoidSelling);
        }

        // This copy is taken before blueprint, repair and artificial costs are added, so it holds
        // only zone demand. Later, idealConsumedStock minus this copy gives what those steps
        // added, which the sell calculation calls ownedConsumedStock.
        Dictionary<ResourceName, int> consumedStockPriorityWithCurrentSeasonTax =
            new Dictionary<ResourceName, int>(idealConsumedStockDict);
        Dictionary<ResourceName, int> currentSeasonTaxedCollectionDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(currentSeasonTaxedCollectionDict, GetCurrentSeasonTotalTaxedCollection());
        Dictionary<ResourceName, int> totalContractedResourceDict = GetTotalContractedResourceDict();


        bool clergyHasMoneyToPayRent = HasMoneyToPayRent();
        
        List<ResourceCostTuple> blueprintCostsFiltered = GetBlueprintArtificialCosts();
        Utils.AccumulateResourcesToDict(idealConsumedStockDict, blueprintCostsFiltered);
        
        List<ResourceCostTuple> repairMaterialCostList = GetRepairMaterialArtificialCost();
        Utils.AccumulateResourcesToDict(idealConsumedStockDict, repairMaterialCostList);

        if (IsClergyOrganization())
        {
            Utils.AccumulateResourcesToDict(clergyPredictedDemandDict,
                repairMaterialCostList, MarketManager.instance.marketData.clergyDemandPredictedDaysToAvoidSelling);
        }
        
        Dictionary<ResourceName, int> InventoryDataWithStore = GetInventoryWithStoreDict();
        Dictionary<int, Equipment> equipmentWithClothes = allInventoryCollection.GetInventory().GetEquipmentContent();
        
        // These steps receive idealConsumedStockDict, and for firewood and food also
        // clergyPredictedDemandDict. Whatever they add there flows into the sell and buy
        // calculation below.
        CalculatePotionArtificialCosts(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, currentSeasonTaxedCollectionDict, zoneRawProductionDict);
        CalculateFireWoodArtificialCosts(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, zoneRawProductionDict, clergyPredictedDemandDict);
        CalculateFoodArtificialCosts(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, currentSeasonTaxedCollectionDict, zoneRawProductionDict,
            clergyHasMoneyToPayRent, clergyPredictedDemandDict);
        CalculateAnimalFoodArtificialCosts(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, currentSeasonTaxedCollectionDict, zoneRawProductionDict);
        
        // calculate food and clothing consumption
        CalculateClothingArtificialCosts(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, currentSeasonTaxedCollectionDict, zoneRawProductionDict,
            clergyHasMoneyToPayRent, equipmentWithClothes);
        
        //calculate manuscript consumption
        CalculateManuscriptArtificialCosts(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, zoneRawProductionDict);
        
        //calculate paper consumption
        CalculatePaperArtificialCost(InventoryDataWithStore, totalContractedResourceDict,
            idealConsumedStockDict, zoneRawProductionDict);
        
        CalculateMineshaftSupplyArtificialCost(InventoryDataWithStore, totalContractedResourceDict, idealConsumedStockDict, zoneRawProductionDict);

        List<ResourceCostTuple> temporaryDebuffGrantedResourceList = new List<ResourceCostTuple>();
        // Resources granted by temporary debuffs are collected so they can be held back from sale.
        // Only debuffs carrying a resource list contribute; other kinds fall through the switch.
        if (debuffModule.GetDebuffDict()
            .TryGetValue(FamilyDebuffType.GrantedResources, out List<Debuff<FamilyDebuffType>> debuffList))
        {
            foreach (var debuff in debuffList)
            {
                switch (debuff)
                {
                    case DebuffWithResourceList<FamilyDebuffType> debuffWithResourceList:
                        
                        foreach (ResourceCostTuple resourceCostTuple in debuffWithResourceList.resourceList)
                        {
                            temporaryDebuffGrantedResourceList.Add(new ResourceCostTuple(resourceCostTuple.first, resourceCostTuple.second));
                        }
                        break;
                }
            }
        }
        
        Dictionary<ResourceName, int> temporaryDebuffGrantedResourceArtificialCost = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(temporaryDebuffGrantedResourceArtificialCost,temporaryDebuffGrantedResourceList);

        // Non-clergy organizations hand their rag stock to the clergy family when that family has
        // active members. In that case rags are also kept off the sell list below.
        bool supplyClergyRag = !IsClergyOrganization() &&
                               ClergyManager.instance.GetActiveClergyFamily().GetActiveMembers().Count > 0;
        
        
        if(IsClergyOrganization())
        {
            Utils.AccumulateResourcesToDict(temporaryDebuffGrantedResourceArtificialCost,
                clergyPredictedDemandDict);
        }

        // Any Rag entry in an existing contract with the clergy family is removed first, and the
        // contract is dropped once nothing is left. This happens before a new contract for today's
        // full rag stock may be created below.
        if (deliveryContracts.TryGetValue(ClergyManager.instance.GetActiveClergyFamily(),out DeliveryContract deliveryContract))
        {
            deliveryContract.deliveryResources.Remove(ResourceName.Rag);
            if (deliveryContract.deliveryResources.Count == 0)
            {
                deliveryContracts.Remove(ClergyManager.instance.GetActiveClergyFamily());
            }
        }
        
        if (supplyClergyRag && InventoryDataWithStore.TryGetValue(ResourceName.Rag, out int ragAmount) && ragAmount > 0)
        {
            ActiveOrganization networkActiveOrganization = ClergyManager.instance.GetActiveClergyFamily();
            Dictionary<ResourceName, int> ragAmountDict =
                new Dictionary<ResourceName, int>();
            ragAmountDict.Add(ResourceName.Rag, ragAmount);
            CreateDeliveryContract(networkActiveOrganization,ragAmountDict, true);
        }
        
        // The lists are cleared only after lastDayRemainingBuyDict was captured above.
        buyPotionsList.Clear();
        buyCommodityList.Clear();
        buyMaterialsList.Clear();
        buyDrinksList.Clear();
        remainingSellDict.Clear();

        // Every resource that is demanded, produced, collected as seasonal tax or in stock is
        // considered; non-tradeable ones are skipped.
        HashSet<ResourceName> resourceNames = new HashSet<ResourceName>();

        resourceNames.UnionWith(idealConsumedStockDict.Keys);
        resourceNames.UnionWith(zoneProductionDict.Keys);
        resourceNames.UnionWith(currentSeasonTaxedCollectionDict.Keys);
        resourceNames.UnionWith(InventoryDataWithStore.Keys);

        Dictionary<ResourceName, int> freeSellDict = new Dictionary<ResourceName, int>();

        foreach (ResourceName resourceName in resourceNames)
        {
            if (EconomyManager.instance.GetResourceIsMarketTradeable(resourceName))
            {
                ResourceType resourceType = EconomyManager.instance.GetResourceType(resourceName);
                InventoryDataWithStore.TryGetValue(resourceName, out int warehouseStoreAmount);
                totalContractedResourceDict.TryGetValue(resourceName, out int contractedResourceStoreAmount);
                idealConsumedStockDict.TryGetValue(resourceName, out int idealConsumedStock);
                consumedStockPriorityWithCurrentSeasonTax.TryGetValue(resourceName,
                    out int consumedStockIdealWithSeasonTax);
                currentSeasonTaxedCollectionDict.TryGetValue(resourceName, out int seasonTaxedStock);
                zoneProductionDict.TryGetValue(resourceName, out int remainingProductionAmount);
                zoneRawProductionDict.TryGetValue(resourceName, out int rawProductionAmount);


                // ownedConsumedStock is the part of the held amount added by blueprints, repairs
                // and artificial costs. consumedStockIdealWithSeasonTax is the zone-demand part.
                int ownedConsumedStock = idealConsumedStock - consumedStockIdealWithSeasonTax;
                int taxedProductionAmount = remainingProductionAmount - rawProductionAmount;

                // Compute remaining owned seasonal tax.
                int remainingSeasonalTax =
                    Mathf.Max(consumedStockIdealWithSeasonTax - taxedProductionAmount - seasonTaxedStock, 0);
                // Apply seasonal tax on the production that is to be saved so that when it is taxed, it is still that ideal owned production
                
                int remainingZoneProduction = warehouseStoreAmount + contractedResourceStoreAmount + rawProductionAmount -
                                 ownedConsumedStock - remainingSeasonalTax -
                                 Mathf.Clamp(seasonTaxedStock + taxedProductionAmount - remainingSeasonalTax, 0, seasonTaxedStock);

                // Positive means surplus, negative means shortfall. Example: stock 50, contracted
                // 0, held 30 of which 20 is zone demand, taxed stock 10, production 25 of which 15
                // is raw. That gives owned 10, taxed production 10, remaining tax max(20 - 10 -
                // 10, 0) = 0 and clamp(10 + 10, 0, 10) = 10, so 50 + 15 - 10 - 0 - 10 = 45.
                int changeDelta = remainingZoneProduction;
                if (changeDelta > 0)
                {
                    temporaryDebuffGrantedResourceArtificialCost.TryGetValue(resourceName, out int debuffGrantedAmount);
                    // A sale is capped by what is already on hand: stock plus contracted, minus
                    // taxed stock and any held-back debuff or clergy amounts. Continuing the
                    // example, min(45, 50 - 10 - 0) = 40 is offered. It is recorded in both
                    // remainingSellDict and freeSellDict, which the deficit pass later subtracts.
                    changeDelta = Mathf.Min(changeDelta, warehouseStoreAmount + contractedResourceStoreAmount -
                        seasonTaxedStock - debuffGrantedAmount);
                    if (changeDelta > 0 && !(resourceName == ResourceName.Rag && supplyClergyRag))
                    {
                        remainingSellDict.Add(resourceName, changeDelta);
                        freeSellDict.Add(resourceName, changeDelta);
                    }
                }
                else if (changeDelta < 0)
                {
                    // Of two shortfalls, the smaller is bought. The second counts stock beyond
                    // taxed stock, floored at zero, instead of subtracting the clamped tax term.
                    // Example: stock 5 and a held amount of 30 with no tax or production give -25
                    // both ways, so 25 are bought.
                    changeDelta = Mathf.Max(changeDelta,
                                Mathf.Max(warehouseStoreAmount - seasonTaxedStock, 0) + 
                                contractedResourceStoreAmount + rawProductionAmount - ownedConsumedStock - remainingSeasonalTax);

                    if (changeDelta < 0)
                    {
                        // Equipment, food and commodities share one list; a resource type not
                        // handled here throws.
                        switch (resourceType)
                        {
                            case ResourceType.Equipment:
                            case ResourceType.Food:
                            case ResourceType.Commodity:
                                buyCommodityList.Add(new ResourceCostTuple(resourceName,
                                        -changeDelta));
                                break;
                            case ResourceType.Material:
                                buyMaterialsList.Add(new ResourceCostTuple(resourceName,
                                        -changeDelta));
                                break;
                            case ResourceType.Potions:
                                buyPotionsList.Add(new ResourceCostTuple(resourceName,
                                        -changeDelta));
                                break;
                            case ResourceType.Drink:
                                buyDrinksList.Add(new ResourceCostTuple(resourceName,
                                        -changeDelta));
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        // This runs before the money tally, which reads normalAnimalSellDict,
        // butcherAnimalSellDict and corpseAnimalSellDict.
        CalculateAnimalSellAndPurchaseList();
        
        
        // Estimates the money the day will bring: planned resource sales at market price, and live
        // animals at their own price percentage of the offspring or butcherable price, rounded up.
        // Corpses count at the full butcherable price.
        int moneyToSpend = 0;
        foreach (KeyValuePair<ResourceName,int> kwp in remainingSellDict)
        {
            moneyToSpend += MarketManager.instance.GetMarketPrice(kwp.Key) * kwp.Value;
        }
        
        foreach (KeyValuePair<AnimalName,List<ActiveAnimal>> kwp in normalAnimalSellDict)
        {
            int animalOffspringMarketPrice = MarketManager.instance.GetOffspringMarketPrice(kwp.Key);
            foreach (ActiveAnimal activeAnimal in kwp.Value)
            {
                moneyToSpend += Mathf.CeilToInt(activeAnimal.GetPricePercentageForNormal() * animalOffspringMarketPrice);
            }
        }
        
        foreach (KeyValuePair<AnimalName,List<ActiveAnimal>> kwp in butcherAnimalSellDict)
        {
            int animalButcherableMarketPrice = MarketManager.instance.GetButcherableMarketPrice(kwp.Key);
            foreach (ActiveAnimal activeAnimal in kwp.Value)
            {
                moneyToSpend += Mathf.CeilToInt(activeAnimal.GetPricePercentageForButcherable() * animalButcherableMarketPrice);
            }
        }

        foreach (KeyValuePair<AnimalName, List<Corpse>> kwp in corpseAnimalSellDict)
        {
            int animalButcherableMarketPrice = MarketManager.instance.GetButcherableMarketPrice(kwp.Key);
            foreach (Corpse corpse in kwp.Value)
            {
                moneyToSpend += Mathf.CeilToInt(animalButcherableMarketPrice);
            }
        }

        // Cleared here because only the deficit pass below refills it.
        allowedTaxedResourcesToSell.Clear();
        
        // Survival costs are subtracted at normal meal and clothes prices, and free money is
        // added. Example: sales worth 120, 3 members, meal 4 and clothes 10 give 120 - (72 + 30) =
        // 18, plus 50 free money = 68.
        moneyToSpend -= activeFamilyMembers.Count * MarketManager.instance.GetApproximatedNormalMealPrice() * 6 + activeFamilyMembers.Count *
            MarketManager.instance.GetMarketPrice(ResourceName.Clothes);
        
        moneyToSpend += allInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);

        
        // apply deficiency if has nothing to buy and willing to buy.
        if (moneyToSpend < 0)
        {
            List<ResourceName> resources = new List<ResourceName>();
            foreach (KeyValuePair<ResourceName,int> kwp in InventoryDataWithStore)
            {
                resources.Add(kwp.Key);
            }
            // Sorted by descending market price, so the gap is closed with as few units as
            // possible.
            resources.Sort((ResourceName ResourceA, ResourceName ResourceB) => MarketManager.instance.GetMarketPrice(ResourceB) - MarketManager.instance.GetMarketPrice(ResourceA));

            foreach (ResourceName resourceName in resources)
            {
                if (EconomyManager.instance.GetResourceIsMarketTradeable(resourceName))
                {
                    InventoryDataWithStore.TryGetValue(resourceName, out int warehouseStoreAmount);
                    totalContractedResourceDict.TryGetValue(resourceName, out int contractedResourceStoreAmount);
                    currentSeasonTaxedCollectionDict.TryGetValue(resourceName, out int seasonTaxedStock);
                    zoneProductionDict.TryGetValue(resourceName, out int remainingProductionAmount);
                    freeSellDict.TryGetValue(resourceName, out int freeSellAmount);
                    temporaryDebuffGrantedResourceArtificialCost.TryGetValue(resourceName, out int debuffGranted);
                    idealConsumedStockDict.TryGetValue(resourceName, out int idealConsumedStock);

                    // Sellable amount: on hand plus contracted, minus held-back amounts and what
                    // is already on the free sell list, reduced by any production shortfall
                    // against the held amount. Example: stock 30, free sell 10, production 5
                    // against a held amount of 8 gives 30 - 10 - 3 = 17.
                    int totalOwnedAndFreeProduction = warehouseStoreAmount + contractedResourceStoreAmount -
                                                      debuffGranted - freeSellAmount + Mathf.Min(remainingProductionAmount - idealConsumedStock, 0);
                    if (totalOwnedAndFreeProduction > 0)
                    {
                        int resourcePrice = MarketManager.instance.GetMarketPrice(resourceName);
                        // The units needed to cover the gap at this price. Example: a gap of 25 at
                        // price 10 gives 3. The gap is reduced by each planned sale.
                        int sellPriceOffset = Mathf.CeilToInt(-moneyToSpend / (float)resourcePrice);
                        
                        int sellAmountTotalClamped = Mathf.Min(totalOwnedAndFreeProduction, sellPriceOffset);
                        
                        // The part of the sale that must come from taxed stock, with untaxed units
                        // used first. Example: 20 sellable with 8 taxed and a sale of 15 gives 8 +
                        // 15 - 20 = 3 taxed units allowed. A sale of 12 or fewer needs none.
                        int sellAmountStockClamped = Mathf.Min(seasonTaxedStock, totalOwnedAndFreeProduction) 
                            + sellAmountTotalClamped - totalOwnedAndFreeProduction;
                        
                        if (sellAmountStockClamped > 0)
                        {
                            allowedTaxedResourcesToSell.Add(resourceName, sellAmountStockClamped);    
                        }

                        if (remainingSellDict.ContainsKey(resourceName))
                        {
                            remainingSellDict[resourceName] += sellAmountTotalClamped;
                        }
                        else
                        {
                            remainingSellDict.Add(resourceName, sellAmountTotalClamped);
                        }

                        // The loop stops once the gap is closed; resources with nothing sellable
                        // are passed over.
                        moneyToSpend += sellAmountTotalClamped * resourcePrice;
                        if (moneyToSpend >= 0)
                        {
                            break;
                        }
                    }
                    
                }
            }
        }
        
        // Buy lists are ordered cheapest first.
        buyPotionsList.Sort((ResourceCostTuple ResourceA, ResourceCostTuple ResourceB) => MarketManager.instance.GetMarketPrice(ResourceA.first) - MarketManager.instance.GetMarketPrice(ResourceB.first));
        buyCommodityList.Sort((ResourceCostTuple ResourceA, ResourceCostTuple ResourceB) => MarketManager.instance.GetMarketPrice(ResourceA.first) - MarketManager.instance.GetMarketPrice(ResourceB.first));
        buyMaterialsList.Sort((ResourceCostTuple ResourceA, ResourceCostTuple ResourceB) => MarketManager.instance.GetMarketPrice(ResourceA.first) - MarketManager.instance.GetMarketPrice(ResourceB.first));
        buyDrinksList.Sort((ResourceCostTuple ResourceA, ResourceCostTuple ResourceB) => MarketManager.instance.GetMarketPrice(ResourceA.first) - MarketManager.instance.GetMarketPrice(ResourceB.first));
        
        // The current-day dictionaries are handed to the last-day fields by reference and replaced
        // with new ones, so today's purchases do not change yesterday's records.
        lastDayPurchasedDict = currentDayPurchasedDict;
        lastDayPurchasedAdhocDict = currentDayPurchasedAdhocDict;
        lastDaySpentPerResourceDict = currentDaySpentPerResourceDict;
        currentDayPurchasedDict = new Dictionary<ResourceName, int>();
        currentDayPurchasedAdhocDict = new Dictionary<ResourceName, int>();
        currentDaySpentPerResourceDict = new Dictionary<ResourceName, int>();

        fixedLastDaySellDict = fixedCurrentDaySellDict;
        // A copy is needed because remainingCurrentDaySellDict is cleared and refilled with
        // today's plan right after.
        remainingLastDaySellDict = new Dictionary<ResourceName, int>(remainingCurrentDaySellDict);
        remainingCurrentDaySellDict.Clear();
        foreach (KeyValuePair<ResourceName,int> kwp in remainingSellDict)
        {
            if (remainingCurrentDaySellDict.ContainsKey(kwp.Key))
            {
                remainingCurrentDaySellDict[kwp.Key] += kwp.Value;
            }
            else
            {
                remainingCurrentDaySellDict.Add(kwp.Key, kwp.Value);
            }
        }
        
        // This is a separate copy, so later changes to remainingCurrentDaySellDict leave the fixed
        // snapshot of today's plan untouched.
        fixedCurrentDaySellDict = new Dictionary<ResourceName, int>(remainingCurrentDaySellDict);

        // Animal sell plans are snapshotted as counts per animal kind.
        fixedCurrentDayNormalAnimalSellDict.Clear();
        fixedCurrentDayButcherAnimalSellDict.Clear();
        fixedCurrentDayCorpseAnimalSellDict.Clear();

        foreach (KeyValuePair<AnimalName,List<ActiveAnimal>> kwp in normalAnimalSellDict)
        {
            fixedCurrentDayNormalAnimalSellDict.Add(kwp.Key, kwp.Value.Count);
        }
        
        foreach (KeyValuePair<AnimalName,List<ActiveAnimal>> kwp in butcherAnimalSellDict)
        {
            fixedCurrentDayButcherAnimalSellDict.Add(kwp.Key, kwp.Value.Count);
        }
        
        foreach (KeyValuePair<AnimalName, List<Corpse>> kwp in corpseAnimalSellDict)
        {
            fixedCurrentDayCorpseAnimalSellDict.Add(kwp.Key, kwp.Value.Count);
        }

        // This runs after the buy lists are rebuilt and sorted, because its reserve is based on
        // their total value.
        CalculateMaxAllowedCarryAmount();
        
        onMarketUpdated.Invoke();
    }

    /// <summary>
    /// Limits how much money each member may carry: free money minus a reserve, split evenly. The
    /// reserve is the buy lists' total value times moneyBufferBuyListMultiplierForCarrying,
    /// rounded, plus GetSurvivalMoneyAmount. Example: lists worth 200, multiplier 1.5, survival 200
    /// and free money 800 give 800 - 500 = 300, so 4 members get 75 each. A reserve above free
    /// money yields 0.
    /// </summary>
    private void CalculateMaxAllowedCarryAmount()
    {
        int cornerBuyMoneyReserved = Mathf.RoundToInt(GetTotalBuyListsValue() * NPCManager.instance.npcData.moneyBufferBuyListMultiplierForCarrying);
        int freeMoneyAmount = allInventoryCollection.GetInventory().GetFreeResourceAmount(ResourceName.Money);
        int reservedMoney = cornerBuyMoneyReserved;
        reservedMoney += GetSurvivalMoneyAmount();
        
        int spendable = Mathf.Max(0, freeMoneyAmount - reservedMoney);

        // Divides by familyMembers.Count, not the active member count that GetSurvivalMoneyAmount
        // uses.
        maxAllowedMoneyCarryAmount = Mathf.FloorToInt(spendable / (float)familyMembers.Count);
    }
    
}
