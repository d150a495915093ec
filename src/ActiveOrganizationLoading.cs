/*
 * Rebuilds an ActiveOrganization from an OrganizationSaveData in three passes that must run in
 * order. LoadSaveData copies plain values and rebuilds collections owned by the organization.
 * BindSaveData turns saved IDs into live NPCs, animals, zones, structures and other organizations
 * taken from the manager databases. AfterLoadingFinished completes links that need the bound
 * objects and subscribes to the game tick events. Contracts and some corpses are parked in temp
 * lists between passes and matched again by index or key, and the rest of the file offers zone,
 * member and profession queries plus Spawn.
 */
using OdinSerializer;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<Debuffs.FamilyDebuffType>
{
    /// <summary>
    /// Entries are appended to the existing collections and none are cleared first, so this expects
    /// a freshly built organization whose collections start empty. Each nested LoadSaveData is
    /// advanced with a single MoveNext, so only the work up to its first yield runs.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // The direct cast throws InvalidCastException if any other ISerializableItem is passed.
        OrganizationSaveData organizationSaveData = (OrganizationSaveData)saveData;
        id = organizationSaveData.id;
        // Saved goals are matched to the existing familyGoals by goal name, not by position; a
        // saved goal with no matching name is skipped, and the break stops after the first match.
        for (int i = 0; i < organizationSaveData.familyGoalSaveData.Length; i++)
        {
            for (int j = 0; j < familyGoals.Count; j++)
            {
                if (organizationSaveData.familyGoalSaveData[i].goalName == familyGoals[j].GetGoalName())
                {
                    // A single MoveNext runs the goal's loader up to its first yield.
                    familyGoals[j].LoadSaveData(organizationSaveData.familyGoalSaveData[i]).MoveNext();
                    break;
                }
            }
        }
        // The save stores dictionaries as parallel arrays: the ID at index i pairs with the amount
        // at index i and is cast to ResourceName. The amounts array must be at least as long as
        // the IDs array or indexing throws.
        for (int i = 0; i < organizationSaveData.groundResourceSellListIDs.Length; i++)
        {
            remainingSellDict.Add((ResourceName)organizationSaveData.groundResourceSellListIDs[i], organizationSaveData.groundResourceSellListAmounts[i]);
        }
        for (int i = 0; i < organizationSaveData.allowedTaxedResourcesToSellIDs.Length; i++)
        {
            allowedTaxedResourcesToSell.Add((ResourceName)organizationSaveData.allowedTaxedResourcesToSellIDs[i], organizationSaveData.allowedTaxedResourcesToSellValues[i]);
        }
        for (int i = 0; i < organizationSaveData.totalDailySellDictIDs.Length; i++)
        {
            remainingCurrentDaySellDict.Add((ResourceName)organizationSaveData.totalDailySellDictIDs[i], organizationSaveData.totalDailySellDictAmounts[i]);
        }
        for (int i = 0; i < organizationSaveData.buyPotionsListIDs.Length; i++)
        {
            buyPotionsList.Add(new ResourceCostTuple((ResourceName)organizationSaveData.buyPotionsListIDs[i], organizationSaveData.buyPotionsListAmounts[i]));
        }
        // A null ID array skips the block; the amount array is read only when IDs exist. The
        // neighbouring lists get no null check and must be present.
        if (organizationSaveData.buyCommodityListIDs != null)
        {
            for (int i = 0; i < organizationSaveData.buyCommodityListIDs.Length; i++)
            {
                buyCommodityList.Add(new ResourceCostTuple((ResourceName)organizationSaveData.buyCommodityListIDs[i], organizationSaveData.buyCommodityListAmounts[i]));
            }
        }
        for (int i = 0; i < organizationSaveData.buyMaterialsListIDs.Length; i++)
        {
            buyMaterialsList.Add(new ResourceCostTuple((ResourceName)organizationSaveData.buyMaterialsListIDs[i], organizationSaveData.buyMaterialsListAmounts[i]));
        }
        for (int i = 0; i < organizationSaveData.buyDrinksListIDs.Length; i++)
        {
            buyDrinksList.Add(new ResourceCostTuple((ResourceName)organizationSaveData.buyDrinksListIDs[i], organizationSaveData.buyDrinksListAmounts[i]));
        }

        // Each saved entry becomes one ConditionedPurchaseEquipment whose priorityOrder keeps the
        // saved order of its resource and amount pairs.
        for (int i = 0; i < organizationSaveData.buyEquipmentListsData.Length; i++)
        {
            ConditionedPurchaseEquipmentSaveData data = organizationSaveData.buyEquipmentListsData[i];
            List<ResourceCostTuple> prioritys = new List<ResourceCostTuple>();
            for (int j = 0; j < data.resourceNames.Length; j++)
            {
                prioritys.Add(new ResourceCostTuple((ResourceName)data.resourceNames[j], data.resourceAmounts[j]));
            }
            buyEquipmentList.Add(new ConditionedPurchaseEquipment() { priorityOrder = prioritys});
        }
        // The food buy info objects already exist and are filled in place rather than replaced.
        buyFoodInfo.LoadSaveData(organizationSaveData.buyFoodSaveData).MoveNext();
        buyAnimalFoodInfo.LoadSaveData(organizationSaveData.buyAnimalFoodSaveData).MoveNext();
        // Contracts are created and loaded here but kept in tempContractList; BindSaveData binds
        // them by the same index and only then moves them into availableContracts.
        for (int i = 0; i < organizationSaveData.availableContracts.Length; i++)
        {
            GroundResourceContract groundResourceContract = new GroundResourceContract();
            groundResourceContract.LoadSaveData(organizationSaveData.availableContracts[i]).MoveNext();
            tempContractList.Add(groundResourceContract);
        }

        // Delivery and collection contracts follow the same two-pass pattern, and a null saved
        // list leaves their temp lists empty.
        if (organizationSaveData.deliveryContracts != null)
        {
            for (int i = 0; i < organizationSaveData.deliveryContracts.Count; i++)
            {
                DeliveryContract deliveryContract = new DeliveryContract();
                deliveryContract.LoadSaveData(organizationSaveData.deliveryContracts[i]).MoveNext();
                tempDeliveryContractList.Add(deliveryContract);
            }
        }
        if (organizationSaveData.collectionContracts != null)
        {
            for (int i = 0; i < organizationSaveData.collectionContracts.Count; i++)
            {
                CollectionContract collectionContract = new CollectionContract();
                collectionContract.LoadSaveData(organizationSaveData.collectionContracts[i]).MoveNext();
                tempCollectionContractList.Add(collectionContract);
            }
        }

        // Saved positions are mapped to animal names through
        // VersionPatchUtilities.LoadAnimalNameValue, so the list index, not a stored ID, selects
        // the animal. The indexer overwrites existing values. Only the male list is null-checked,
        // so the other three lists must be present whenever it is.
        if (organizationSaveData.buyAnimalsMaleAmounts != null)
        {

            for (int i = 0; i < organizationSaveData.buyAnimalsMaleAmounts.Count; i++)
            {
                buyNormalAnimalMaleInfo[VersionPatchUtilities.LoadAnimalNameValue(i)] = organizationSaveData.buyAnimalsMaleAmounts[i];
            }
            for (int i = 0; i < organizationSaveData.buyAnimalsMaleBaseAmounts.Count; i++)
            {
                buyNormalAnimalMaleInfoBase[VersionPatchUtilities.LoadAnimalNameValue(i)] = organizationSaveData.buyAnimalsMaleBaseAmounts[i];
            }
            for (int i = 0; i < organizationSaveData.buyAnimalsFemaleAmounts.Count; i++)
            {
                buyNormalAnimalFemaleInfo[VersionPatchUtilities.LoadAnimalNameValue(i)] = organizationSaveData.buyAnimalsFemaleAmounts[i];
            }

            for (int i = 0; i < organizationSaveData.buyAnimalsFemaleBaseAmounts.Count; i++)
            {
                buyNormalAnimalFemaleInfoBase[VersionPatchUtilities.LoadAnimalNameValue(i)] = organizationSaveData.buyAnimalsFemaleBaseAmounts[i];
            }
        }

        // The current and base amounts for butcherable animals or corpses are restored as a pair,
        // like the per-animal dictionaries above.
        buyButcherableAnimalOrCorpseSAUInfo = organizationSaveData.buyAnyCorpseOrAnimalAmount;
        buyButcherableAnimalOrCorpseSAUInfoBase = organizationSaveData.buyAnyCorpseOrAnimalBaseAmount;
      
        

        //Taxes
        for (int i = 0; i < organizationSaveData.seasonedTaxDataData.Count; i++)
        {
            // Each tax entry is built with its saved year and season before its own data is
            // loaded. BindSaveData later reaches this.seasonedTaxData by the same index i, so the
            // list must be empty before loading for the positions to match.
            SeasonedTaxData seasonedTaxData = new SeasonedTaxData(organizationSaveData.seasonedTaxDataData[i].year, (SeasonName)organizationSaveData.seasonedTaxDataData[i].season);
            seasonedTaxData.LoadSaveData(organizationSaveData.seasonedTaxDataData[i]).MoveNext();
            this.seasonedTaxData.Add(seasonedTaxData);
        }
        for (int i = 0; i < organizationSaveData.taxesToPayThisSeasonIDs.Count; i++)
        {
            // Taxes still owed this season are restored from parallel ID and amount lists.
            taxesToPayThisSeason.Add((ResourceName)organizationSaveData.taxesToPayThisSeasonIDs[i], organizationSaveData.taxesToPayThisSeasonAmounts[i]);
        }
        // The clergy tax lists may be absent; when null, clergyTaxesToPayThisSeason stays as it
        // was.
        if(organizationSaveData.clergyTaxesToPayThisSeasonIDs != null)
        {
            for (int i = 0; i < organizationSaveData.clergyTaxesToPayThisSeasonIDs.Count; i++)
            {
                clergyTaxesToPayThisSeason.Add((ResourceName)organizationSaveData.clergyTaxesToPayThisSeasonIDs[i], organizationSaveData.clergyTaxesToPayThisSeasonAmounts[i]);
            }
        }
      
        // Tax returns are a single value and are copied as is.
        taxReturnsThisSeason = organizationSaveData.taxReturnsThisSeason;

        //Totally Received Donations
        for (int i = 0; i < organizationSaveData.totalyReceivedDonationsIDs.Count; i++)
        {
            // Donations are rebuilt from parallel ID and amount lists; the amount list must be at
            // least as long as the ID list.
            totalyReceivedDonations.Add((ResourceName)organizationSaveData.totalyReceivedDonationsIDs[i], organizationSaveData.totalyReceivedDonationsAmounts[i]);
        }
        //Totally Received Seizure Amounts
        for (int i = 0; i < organizationSaveData.totalyReceivedSeizuresIDs.Count; i++)
        {
            // Seizure totals use the same parallel list layout as donations.
            totalyReceivedSeizures.Add((ResourceName)organizationSaveData.totalyReceivedSeizuresIDs[i], organizationSaveData.totalyReceivedSeizuresAmounts[i]);
        }

        // Each ResourceDictSaveData.LoadSaveData call fills the given live dictionary from its
        // saved counterpart, so the target dictionaries must already exist.
        ResourceDictSaveData.LoadSaveData(organizationSaveData.currentDaySellDict, fixedCurrentDaySellDict).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.lastDaySellDict, fixedLastDaySellDict).MoveNext();

        ResourceDictSaveData.LoadSaveData(organizationSaveData.lastDayRemainingDict, remainingLastDaySellDict).MoveNext();


        // Purchase records are kept separately for planned and ad hoc buying, each for the current
        // and the previous day.
        ResourceDictSaveData.LoadSaveData(organizationSaveData.currentDayPurchasedDict, currentDayPurchasedDict).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.currentDayPurchasedAdhocDict, currentDayPurchasedAdhocDict).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.lastDayPurchasedDict, lastDayPurchasedDict).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.lastDayPurchasedAdhocDict, lastDayPurchasedAdhocDict).MoveNext();
        
        ResourceDictSaveData.LoadSaveData(organizationSaveData.currentDaySpentPerResourceDict, currentDaySpentPerResourceDict).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.lastDaySpentPerResourceDict, lastDaySpentPerResourceDict).MoveNext();

        // The non-zone goal totals exist both as running values and as seasonal values, and each
        // is restored on its own.
        ResourceDictSaveData.LoadSaveData(organizationSaveData.nonZoneGoalTransactedResources, nonZoneGoalTransactedResources).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.nonZoneGoalConsumedResources, nonZoneGoalConsumedResources).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.nonZoneGoalSeasonalConsumedResources, nonZoneGoalSeasonalConsumedResources).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.nonZoneGoalProducedResources, nonZoneGoalProducedResources).MoveNext();
        ResourceDictSaveData.LoadSaveData(organizationSaveData.nonZoneGoalSeasonalProducedResources, nonZoneGoalSeasonalProducedResources).MoveNext();

        // Plain state for inn spending, leaving the village, spawning and the entry position is
        // copied straight from the save.
        hasMoneyToSpendInInn = organizationSaveData.shouldSpendMoneyInInn;
        leaveVillageTimer = organizationSaveData.leaveVillageTimer;
        decidedToLeaveVillage = organizationSaveData.decidedToLeaveVillage;
        spawned = organizationSaveData.spawned;
        entryPosition = organizationSaveData.entryPosition;
        forestFeedersCount = organizationSaveData.forestFeedersCount;

        // organizationType is not read from the save here, so it must already be set for caravan
        // data to load.
        if (organizationType == OrganizationType.Caravan)
        {
            CaravanLoadSaveData(organizationSaveData.caravanSaveData);
        }
        // Four parallel lists form one entry per index: the zone, produced and consumed resource
        // at index i make the tuple key and the demand value at i is its value. The loop length
        // comes from the demand list, so the other three must be at least as long.
        for (int i = 0; i < organizationSaveData.familyZoneProducedResourceDemandDemandValue.Count; i++)
        {
            // The zone ID goes through VersionPatchUtilities.LoadZoneNameValue instead of a direct
            // cast.
            ZoneName zoneName = VersionPatchUtilities.LoadZoneNameValue(organizationSaveData.familyZoneProducedResourceDemandZoneID[i]);
            ResourceName producedResource = (ResourceName)organizationSaveData.familyZoneProducedResourceDemandProducedResourecID[i];
            ResourceName consumedResource = (ResourceName)organizationSaveData.familyZoneProducedResourceDemandConsumedResourceID[i];
            float demandValue = organizationSaveData.familyZoneProducedResourceDemandDemandValue[i];

            familyZoneProducedResourceDemand.Add(new ValueTuple<ZoneName, ResourceName, ResourceName>(zoneName, producedResource, consumedResource), demandValue);
        }
        // The supply schedule and passive income chosen in Spawn are restored here rather than
        // rolled again.
        supplySeason = (SeasonName)organizationSaveData.supplySeason;
        supplyDay = organizationSaveData.supplyDay;
        supplyPassiveIncome = organizationSaveData.supplyPassiveIncome;
        lastFamilyTargetedCriminalAct = (CriminalActName)organizationSaveData.lastFamilyTargetedCriminalAct;
        lastFamilyTargetCriminalActTimestamp = organizationSaveData.lastFamilyTargetCriminalActTimestamp;
        butcheryStandardAnimalUnityDemand = organizationSaveData.butcheryStandardAnimalUnityDemand;
        // familyStockData is written by index, so it must already have at least
        // familyStockDataCurrent.Length slots, and the sold amounts array must be at least as
        // long.
        if (organizationSaveData.familyStockDataSoldAmounts != null && organizationSaveData.familyStockDataCurrent != null)
        {
            for (int i = 0; i < organizationSaveData.familyStockDataCurrent.Length; i++)
            {
                familyStockData[i] = new ActiveOrganization.FamilyStockData() { soldAmount = organizationSaveData.familyStockDataSoldAmounts[i], currentMaxAmount = organizationSaveData.familyStockDataCurrent[i] };
            }
        }
        // Corpse stock is kept in a single record rather than per index.
        corpseStockData.currentMaxAmount = organizationSaveData.corpseStockDataCurrent;
        corpseStockData.soldAmount = organizationSaveData.corpseStockDataAmount;
        openedStoreLastDay = organizationSaveData.openedStoreLastDay;
        adoptionDeliveryPassedHours = organizationSaveData.adoptionDeliveryPassedHours;
        // Finance entries are keyed by a (year, season) tuple built from two parallel lists;
        // BindSaveData rebuilds the same keys to find each entry again.
        for (int i = 0; i < organizationSaveData.seasonedFinanceDataData.Count; i++)
        {
            uint year = organizationSaveData.seasonFinanceDataYears[i];
            SeasonName seasonName = (SeasonName)organizationSaveData.seasonFinanceDataSeasons[i];
            SeasonFinanceData seasonFinanceData = new SeasonFinanceData();
            seasonFinanceData.LoadSaveData(organizationSaveData.seasonedFinanceDataData[i]).MoveNext();
            this.seasonedFinanceData.Add(new ValueTuple<uint, SeasonName>(year, seasonName), seasonFinanceData);
        }
        // The current season's finance record is loaded in place.
        currentSeasonFinanceData.LoadSaveData(organizationSaveData.currentSeasonFinanceData).MoveNext();



        // Money totals for the last day and the day before it are restored as plain values.
        totalLastDayMoney = organizationSaveData.totalLastDayMoney;
        totalLastLastDayMoney = organizationSaveData.totalLastLastDayMoney;

        totalAvoidedCrimes = organizationSaveData.totalAvoidedCrimes;
        // The attendance list is copied into a new list, so later changes do not touch the save
        // object.
        if (organizationSaveData.previousSundayServiceAttendence != null)
        {
            previousSundayServiceAttendence = new List<float>(organizationSaveData.previousSundayServiceAttendence);
        }

        maxAllowedMoneyCarryAmount = organizationSaveData.maxAllowedMoneyCarryAmount;
        // The report object is created only when one was saved; AfterLoadingFinished uses a
        // null-conditional call for it.
        if (organizationSaveData.lastOrganizationIntelligenceReport != null)
        {
            lastOrganizationIntelligenceReport = new OrganizationIntelligenceReport();
            lastOrganizationIntelligenceReport.LoadSaveData(organizationSaveData.lastOrganizationIntelligenceReport).MoveNext();
        }

        // Meal targets and the supplementing flag are restored as they were saved.
        mealTargetsAreAutomated = organizationSaveData.mealTargetsAreAutomated;
        excellentMealsTarget = organizationSaveData.excellentMealsTarget;
        goodMealsTarget = organizationSaveData.goodMealsTarget;
        normalMealsTarget = organizationSaveData.normalMealsTarget;
        simpleMealsTarget = organizationSaveData.simpleMealsTarget;
        allowSupplementingMeals = organizationSaveData.allowSupplementingMeals;
        // debuffModule must already exist; only its data is optional in the save.
        if (organizationSaveData.debuffModule != null)
        {
            debuffModule.LoadSaveData(organizationSaveData.debuffModule).MoveNext();
        }
        lastSellTimestamp = organizationSaveData.lastSellTimestamp;
        // Planned purchases from the sell dictionary are restored into the existing dictionary.
        ResourceDictSaveData.LoadSaveData(organizationSaveData.plannedPurchaseFromSellDict, this.plannedPurchaseFromSellDict).MoveNext();
        // The AI orchestrator's data is loaded last in this pass, after all market, tax and
        // finance data.
        OrganizationAIOrchestrator.LoadSaveData(organizationSaveData.organizationAIOrchestratorSaveData).MoveNext();
        // The method has no yield return, so one MoveNext by the caller runs it to the end.
        yield break;
    }

    /// <summary>
    /// Must run after LoadSaveData on this object and after the referenced NPCs, animals, zones,
    /// structures and organizations exist in their databases, since every link is resolved by ID
    /// here.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        OrganizationSaveData organizationSaveData = (OrganizationSaveData)saveData;
        //Bind
        foreach (int activeMemberID in organizationSaveData.activeMemberIDs)
        {
            // Member IDs that no longer resolve are skipped without logging.
            ActiveNPC activeNPC = NPCManager.instance.activeNPCDB.GetItemByID(activeMemberID);
            if(activeNPC != null)
            {
                activeFamilyMembers.Add(activeNPC);
            }
        }
        foreach (int animalMemberID in organizationSaveData.animalMembersIDs)
        {
            ActiveAnimal animal = AnimalManager.instance.activeAnimalDB.GetItemByID(animalMemberID);
            if(animal != null)
            {
                // Animals go through AddAnimalToActiveDict rather than straight into a list.
                AddAnimalToActiveDict(animal);
            }
        }
        // Zones are not null-checked after lookup. A duplicate is logged and skipped so it is
        // neither subscribed twice nor listed twice. Each kept zone forwards tracker changes
        // through OnTrackerChanged and is also grouped by zone name for GetOwnedZones(ZoneName).
        for (int i = 0; i < organizationSaveData.ownedZonesIDs.Length; i++)
        {
            Zone zone = BuildManager.instance.zoneDB.GetItemByID(organizationSaveData.ownedZonesIDs[i]);
            if (this.allOwnedZones.Contains(zone))
            {
                Logger.LogAllError("Added duplicate zone");
                continue;
            }

            zone.OnTrackerChangedEvent.AddListener(OnTrackerChanged);
            this.allOwnedZones.Add(zone);
            // The first zone of a given name creates that name's list.
            if (!allOwnedZonesAsDict.ContainsKey(zone.GetZoneAsset().zoneName))
            {
                allOwnedZonesAsDict.Add(zone.GetZoneAsset().zoneName, new List<Zone>());
            }
            allOwnedZonesAsDict[zone.GetZoneAsset().zoneName].Add(zone);
        }
        for (int i = 0; i < organizationSaveData.nonZoneTargetables.Length; i++)
        {
            // A targetable that cannot be resolved is logged and skipped; the others go into
            // nonZoneTargetables and then into a type-specific collection.
            IAITargetable targetable = Utils.GetTargetableByID(organizationSaveData.nonZoneTargetables[i]);
            if (targetable == null)
            {
                Logger.LogAllError("Target is null for " + organizationSaveData.nonZoneTargetables[i]);
                continue;
            }

            this.nonZoneTargetables.Add(targetable);
            IAIAgentType targetableAgent = targetable as IAIAgentType;
            // Only ActiveNPC agents join the NPC inventory collection and have their ticket added
            // and removed events wired; other agent types fall through to the checks below.
            if (targetableAgent != null && targetableAgent is ActiveNPC)
            {
                this.npcInventoryCollection.AddTargetable(targetable);
                targetableAgent.GetAgent().executionTicketAddedEvent.AddListener(OnAgentTicketAdded);
                targetableAgent.GetAgent().executionTicketRemovedEvent.AddListener(OnAgentTicketRemoved);
            }
            else if (targetable is Trashpile)
            {
                this.trashInventoryCollection.AddTargetable(targetable);
            }
            else if (targetable is Corpse)
            {
                Corpse targetCorpse = targetable as Corpse;
                // Animal corpses are parked and added to animalCorpsesDict in
                // AfterLoadingFinished. Corpses of other agent types remain only in
                // nonZoneTargetables.
                if (targetCorpse.agentType == AgentType.Animal)
                {
                    this.loadedTargetableAnimalCorpsesToAdd.Add(targetCorpse);
                }
                else if (targetCorpse.agentType == AgentType.NPC)
                {
                    this.npcCorpses.Add(targetCorpse);
                }
            }
            else if (targetable is Structure)
            {
                var structure = targetable as Structure;
                // A structure is added to the storage collection only when its behavior is a
                // CaravanStorageBehavior.
                if (structure.GetStructureBehavior() is StructureBehavior.CaravanStorageBehavior)
                {
                    storageInventoryCollection.AddTargetable(targetable);
                }
            }
        }
        
        // Goals are bound using the same name match as in LoadSaveData.
        for (int i = 0; i < organizationSaveData.familyGoalSaveData.Length; i++)
        {
            for (int j = 0; j < familyGoals.Count; j++)
            {
                if (organizationSaveData.familyGoalSaveData[i].goalName == familyGoals[j].GetGoalName())
                {
                    familyGoals[j].BindSaveData(organizationSaveData.familyGoalSaveData[i]).MoveNext();
                    break;
                }
            }
        }
        for (int i = 0; i < organizationSaveData.availableContracts.Length; i++)
        {
            // tempContractList[i] relies on LoadSaveData having added exactly one contract per
            // saved entry, in the same order.
            tempContractList[i].BindSaveData(organizationSaveData.availableContracts[i]).MoveNext();
            // After binding, a contract lacking a target or a ticket is dropped. A ticket whose
            // reserverOwner is another object is reassigned to this organization and logged, and
            // kept contracts are keyed by their target.
            if (tempContractList[i].target != null && tempContractList[i].ticket != null)
            {
                if (tempContractList[i].ticket.reserverOwner != this)
                {
                    tempContractList[i].ticket.reserverOwner = this;
                    Logger.LogAllError("Contract Ticket Owner Was Wrong on Load");
                }
                availableContracts.Add(tempContractList[i].target, tempContractList[i]);
            }
           
        }
        // The temp list is cleared so a later load starts from nothing.
        tempContractList.Clear();

        if (organizationSaveData.deliveryContracts != null)
        {
            for (int i = 0; i < organizationSaveData.deliveryContracts.Count; i++)
            {
                tempDeliveryContractList[i].BindSaveData(organizationSaveData.deliveryContracts[i]).MoveNext();
                // Delivery contracts are keyed by the organization they deliver to, and collection
                // contracts below by the one they collect from.
                deliveryContracts.Add(tempDeliveryContractList[i].DeliverToActiveOrganization, tempDeliveryContractList[i]);
            }
            tempDeliveryContractList.Clear();
        }
        if(organizationSaveData.collectionContracts != null)
        {
            for (int i = 0; i < organizationSaveData.collectionContracts.Count; i++)
            {
                tempCollectionContractList[i].BindSaveData(organizationSaveData.collectionContracts[i]).MoveNext();
                collectionContracts.Add(tempCollectionContractList[i].collectFromActiveOrganization, tempCollectionContractList[i]);
            }
            tempCollectionContractList.Clear();
        }

        buyFoodInfo.BindSaveData(organizationSaveData.buyFoodSaveData).MoveNext();
        buyAnimalFoodInfo.BindSaveData(organizationSaveData.buyAnimalFoodSaveData).MoveNext();

        // Animals for sale are resolved without a null check and grouped by animal name, so
        // normalAnimalSellDict must already hold a list for every name used.
        for (int i = 0; i < organizationSaveData.normalAnimalSellIDs.Count; i++)
        {
            ActiveAnimal targetAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(organizationSaveData.normalAnimalSellIDs[i]);
            normalAnimalSellDict[targetAnimal.animalName].Add(targetAnimal);
        }

        for (int i = 0; i < organizationSaveData.butcherAnimalSellIDs.Count; i++)
        {
            ActiveAnimal targetAnimal = AnimalManager.instance.activeAnimalDB.GetItemByID(organizationSaveData.butcherAnimalSellIDs[i]);
            // Butcher sales follow the same rule: butcherAnimalSellDict needs a list for each
            // animal name.
            butcherAnimalSellDict[targetAnimal.animalName].Add(targetAnimal);
        }

        for (int i = 0; i < organizationSaveData.corpseAnimalSellIDs.Count; i++)
        {
            // Sale corpses are resolved now but filed into corpseAnimalSellDict in
            // AfterLoadingFinished.
            loadedSellAnimalCorpsesToAdd.Add(CorpseManager.instance.CorpseDB.GetItemByID(organizationSaveData.corpseAnimalSellIDs[i]));
        }

        for (int i = 0; i < organizationSaveData.seasonedTaxDataData.Count; i++)
        {
            // The index i matches the order in which LoadSaveData appended the tax entries.
            seasonedTaxData[i].BindSaveData(organizationSaveData.seasonedTaxDataData[i]).MoveNext();
        }
        if(organizationSaveData.debuffModule != null)
        {
            // The debuff module binds only when its data was saved, matching the check in
            // LoadSaveData.
            debuffModule.BindSaveData(organizationSaveData.debuffModule).MoveNext();
        }

        for (int i = 0; i < organizationSaveData.tomorrowAccumulatedServiceFeesIDs.Count; i++)
        {
            // Fee entries whose organization no longer resolves are dropped along with their
            // amounts.
            ActiveOrganization targetActiveOrg = NPCManager.instance.activeOrganizationDB.GetItemByID(organizationSaveData.tomorrowAccumulatedServiceFeesIDs[i]);
            if (targetActiveOrg != null)
            {
                tomorrowAccumulatedServiceFees.Add(targetActiveOrg, organizationSaveData.tomorrowAccumulatedServiceFeesAmounts[i]);
            }
        }
        for (int i = 0; i < organizationSaveData.currentServiceFeesIDs.Count; i++)
        {
            ActiveOrganization targetActiveOrg = NPCManager.instance.activeOrganizationDB.GetItemByID(organizationSaveData.currentServiceFeesIDs[i]); 
            if (targetActiveOrg != null)
            {
                // Current service fees use the same lookup and drop entries whose organization is
                // missing.
                currentServiceFees.Add(targetActiveOrg, organizationSaveData.currentServiceFeesAmounts[i]);
            }
        }
        for (int i = 0; i < organizationSaveData.seasonedFinanceDataData.Count; i++)
        {
            uint year = organizationSaveData.seasonFinanceDataYears[i];
            SeasonName seasonName = (SeasonName)organizationSaveData.seasonFinanceDataSeasons[i];
            // The (year, season) key is rebuilt from the same parallel lists, so it finds the
            // entry LoadSaveData added.
            seasonedFinanceData[new ValueTuple<uint, SeasonName>(year, seasonName)].BindSaveData(organizationSaveData.seasonedFinanceDataData[i]).MoveNext();
        }
        if(organizationSaveData.lastOrganizationIntelligenceReport != null)
        {
            // The report exists here only if LoadSaveData created it from the same non-null data.
            lastOrganizationIntelligenceReport.BindSaveData(organizationSaveData.lastOrganizationIntelligenceReport).MoveNext();
        }
        // loadingSites is replaced with a new list on every bind. A structure whose behavior is
        // not a LoadingSiteBehavior adds null through the as cast.
        this.loadingSites = new List<StructureBehavior.LoadingSiteBehavior>();
        if(organizationSaveData.loadingSitesIDs != null)
        {
            foreach (int sisteId in organizationSaveData.loadingSitesIDs)
            {
                loadingSites.Add(BuildManager.instance.structureDB.GetItemByID(sisteId).GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior);
            }
        }
        // The criminal is looked up in baseNPCDB, not the active NPC database used for members.
        this.lastFamilyTargetedCriminal = NPCManager.instance.baseNPCDB.GetItemByID(organizationSaveData.lastFamilyTargetedCriminal);
        // The current season's finance record binds in place, like the seasonal ones above.
        currentSeasonFinanceData.BindSaveData(organizationSaveData.currentSeasonFinanceData).MoveNext();
        if (organizationType == OrganizationType.Caravan)
        {
            // The caravan-specific bind runs only for caravans, matching CaravanLoadSaveData in
            // the first pass.
            CaravanBindSaveData(organizationSaveData.caravanSaveData);
        }
        // The AI orchestrator is bound last, after all contracts, zones and targetables are in
        // place.
        OrganizationAIOrchestrator.BindSaveData(organizationSaveData.organizationAIOrchestratorSaveData).MoveNext();
        yield break;
    }

    /// <summary>
    /// The hasExecutedAfterLoadingFinished flag makes later calls return at once, so tick listeners
    /// are attached only once per instance. The world organization finishes first, then deferred
    /// corpses and child objects, then event subscriptions, and the added event is raised last.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
        {
            yield break;
        }
        else
        {
            hasExecutedAfterLoadingFinished = true;
        }
        // The world organization's AfterLoadingFinished runs first, before any of this
        // organization's own finishing steps.
        worldOrganization.AfterLoadingFinished().MoveNext();
        foreach (var zone in allOwnedZones)
        {
            // Each owned animal zone is registered through OnAnimalZoneAdded with false passed as
            // its second argument.
            if (zone.GetZoneBehaviour() is ZoneBehaviors.IAnimalZone animalZone)
            {
                this.OnAnimalZoneAdded(animalZone, false);
            }
        }
        foreach (var animalCorpse in loadedTargetableAnimalCorpsesToAdd)
        {
            // Parked corpses are filed by the animal name of their mortalBase, cast to BaseAnimal;
            // animalCorpsesDict must already hold a list for each name.
            this.animalCorpsesDict[((BaseAnimal)animalCorpse.mortalBase).animalName].Add(animalCorpse);
        }
        foreach (var animalCorpse in loadedSellAnimalCorpsesToAdd)
        {
            // Parked sale corpses are filed by animal name into corpseAnimalSellDict under the
            // same rule.
            this.corpseAnimalSellDict[((BaseAnimal)animalCorpse.mortalBase).animalName].Add(animalCorpse);
        }
    
        for (int i = 0; i < familyGoals.Count; i++)
        {
            // Each family goal finishes its own loading after the zones and corpses above are
            // filed.
            familyGoals[i].AfterLoadingFinished().MoveNext();
        }
        foreach (var contract in availableContracts)
        {
            // Only contracts that survived binding, those in availableContracts, get this call.
            contract.Value.AfterLoadingFinished().MoveNext();
        }
        buyFoodInfo.AfterLoadingFinished().MoveNext();
        buyAnimalFoodInfo.AfterLoadingFinished().MoveNext();
        debuffModule.AfterLoadingFinished().MoveNext();
        // Listeners are added only here, so an organization that never reaches this method
        // receives no day, hour, minute or morning ticks.
        GameManager.instance.onDayTick.AddListener(SocialOnDayTick);
        
        GameManager.instance.onDayTick.AddListener(OnDayTickTaxes);
        GameManager.instance.onDayTick.AddListener(OnDayTickMarket);
        GameManager.instance.onLateDayTick.AddListener(OnLateDayTick);
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        GameManager.instance.onMorningStartTick.AddListener(OnMorningTick);
        // This organization also starts hearing about organizations that leave or die and about
        // world NPC deaths that affect a family.
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnNPCFamilyDiedOrLeftMap);
        NPCManager.instance.OnWorldNPCDeathWithFamily.AddListener(OnWorldNPCDeathWithFamily);
        foreach (var seasonFinanceData in this.seasonedFinanceData)
        {
            // Every seasonal finance record finishes loading, followed by the current season's
            // record.
            seasonFinanceData.Value.AfterLoadingFinished().MoveNext();
        }
        currentSeasonFinanceData.AfterLoadingFinished().MoveNext();
        // The null-conditional call covers saves that held no intelligence report.
        lastOrganizationIntelligenceReport?.AfterLoadingFinished().MoveNext();
        if (organizationType == OrganizationType.Caravan)
        {
            CaravanAfterLoadingFinished();
        }
        OrganizationAIOrchestrator.AfterLoadingFinished().MoveNext();
        // Raised last so listeners see a fully loaded and subscribed organization.
        NPCManager.instance.OnActiveOrganizationAdded.Invoke(this);
        yield break;
    }

    /// <summary>
    /// Non-NPC agents are ignored; only ActiveNPC members raise onActiveMemberFainted.
    /// </summary>
    public void OnMemberAgentFainted(AIAgent aiAgent)
    {
        ActiveNPC fainted = aiAgent.AIAgentType as ActiveNPC;
        if (fainted != null)
        {
            onActiveMemberFainted.Invoke(fainted);
        }
    }
    /// <summary>
    /// Mirrors the fainted handler and raises onActiveMemberUnfainted only for ActiveNPC agents.
    /// </summary>
    public void OnMemberAgentUnfainted(AIAgent aiAgent)
    {
        ActiveNPC fainted = aiAgent.AIAgentType as ActiveNPC;
        if (fainted != null)
        {
            onActiveMemberUnfainted.Invoke(fainted);
        }
    }

    /// <summary>
    /// A noble family hosted in a villa gets the villa's parent zone plus the ruling organization's
    /// Warehouse zones, regardless of filterAssignedVilla. With the filter, villas that have an
    /// invited organization are left out: from Farm, a villa with a guest and a villa without one,
    /// Farm and the empty villa remain. Every path returns a new list.
    /// </summary>
    public List<Zone> GetOwnedZones(bool filterAssignedVilla = false)
    {
        if (worldOrganization == null)
        {
            // Without a world organization there is nothing to own, and an empty list is returned.
            return new List<Zone>();
        }
        if (worldOrganization.IsNobleFamily() && worldOrganization.hostedInVilla != null)
        {
            List<Zone> output = new List<Zone>();
            output.Add(this.worldOrganization.hostedInVilla.GetParentZone());
            output.AddRange(PlayerManager.instance.rulingActiveOrganization.GetOwnedZones(ZoneName.Warehouse));
            return output;
        }
        if (filterAssignedVilla)
        {
            List<Zone> returnVal = new List<Zone>();
            foreach (Zone zone in allOwnedZones)
            {
                if(zone.GetZoneBehaviour() is ZoneBehaviors.VillaBehavior villa)
                {
                    if(villa.invitedOrganization == null)
                    {
                        returnVal.Add(zone);
                    }
                }
                else
                {
                    returnVal.Add(zone);
                }
            }
            return returnVal;
        }
        return new List<Zone>(allOwnedZones);
    }
    /// <summary>
    /// Returns a fresh list so callers cannot alter allOwnedZonesAsDict; a name with no zones
    /// yields an empty list.
    /// </summary>
    public List<Zone> GetOwnedZones(ZoneName zoneName)
    {
        List<Zone> returnVal = new List<Zone>(allOwnedZones.Count);
        if (allOwnedZonesAsDict.ContainsKey(zoneName))
        {
            foreach (var zone in allOwnedZonesAsDict[zoneName])
            {
                returnVal.Add(zone);
            }
        }               
        return returnVal;
    }

    /// <summary>
    /// Zone goals come first in owned-zone order, followed by the family goals.
    /// </summary>
    public List<AIGoal> GetFamilyOwnedGoals()
    {
        List<AIGoal> goals = new List<AIGoal>();

        for (int i = 0; i < allOwnedZones.Count; i++)
        {
            goals.AddRange(allOwnedZones[i].GetZoneGoals());
        }
        goals.AddRange(this.familyGoals);
        return goals;
    }

    /// <summary>
    /// The age group is not used; the live familyGoals list itself is returned, not a copy.
    /// </summary>
    public List<AIGoal> GetFamilyGoals(NPCAgeGroup npcAgeGroup)
    {
        return familyGoals;
    }

    /// <summary>
    /// Returns the live member list, so changes by the caller affect the organization.
    /// </summary>
    public List<ActiveNPC> GetActiveMembers()
    {
        return activeFamilyMembers;
    }
    public WorldNPC GetHeadOfOrganization()
    {
        return headOfOrganization;
    }
    public ActiveNPC GetActiveHeadOfOrganization()
    {
        // Returns null when there is no head or the head has no active NPC.
        return headOfOrganization?.activeNPC;
    }
    /// <summary>
    /// Without a head a random member's position is used, so repeated calls can differ; with no
    /// members Random.Range(0, 0) returns 0 and indexing the empty list throws.
    /// </summary>
    public Vector3Int GetFamilyMidpoint()
    {
        if (headOfOrganization == null)
        {
            return activeFamilyMembers[UnityEngine.Random.Range(0, activeFamilyMembers.Count)].GetPosInGrid();
        }
        return GetActiveHeadOfOrganization().GetPosInGrid();
    }
    public NPCProfessionName GetFamilyProfession()
    {
        return familyProfession;
    }
    /// <summary>
    /// Returns 0 when no member has the family profession, and otherwise the highest level among
    /// members who have it.
    /// </summary>
    public int GetHighestFamilyProfessionLvl()
    {
        int highestProfessionLvl = 0;
        foreach (ActiveNPC activeNPC in activeFamilyMembers)
        {
            if (activeNPC.professions.ContainsKey(familyProfession))
            {
                if (highestProfessionLvl < activeNPC.professions[familyProfession].GetProfessionLvl())
                {
                    highestProfessionLvl = activeNPC.professions[familyProfession].GetProfessionLvl();
                }
            }
                
        }
        return highestProfessionLvl;
    }
    public string GetOrganizationName()
    {
        return organizationName;
    }
    public OrganizationType GetOrganizationType()
    {
        return organizationType;
    }
    /// <summary>
    /// The ruling or clergy organization registers itself with its manager first. Artisan family
    /// businesses roll a random supply season, a supply day from 0 to daysInSeason minus 1 (the
    /// integer Random.Range excludes its maximum) and a passive income. The market is updated last,
    /// after members have refreshed their equipment priority.
    /// </summary>
    public void Spawn(Vector3Int spawnPoint)
    {
        if (IsRulingOrganization())
        {
            PlayerManager.instance.SetRulingOrganization(this);
        }
        else if (IsClergyOrganization())
        {
            ClergyManager.instance.SetClergyOrganization(this);
        }
        if (this.worldOrganization.IsArtisanFamilyBusiness())
        {
            List<SeasonName> seasons = Utils.GetSeasons();
            supplySeason = seasons[UnityEngine.Random.Range(0, seasons.Count)];
            supplyDay = UnityEngine.Random.Range(0, (int)WorldTime.daysInSeason);
            supplyPassiveIncome = UnityEngine.Random.Range(NPCManager.instance.npcData.minMaxRandomPassiveIncome.x,NPCManager.instance.npcData.minMaxRandomPassiveIncome.y);
        }       
        entryPosition = spawnPoint;
        spawned = true;
        foreach (var member in activeFamilyMembers)
        {
            member.UpdateEquipmentPriority();
        }
        MarketManager.instance.FamilySpawnMarketUpdate(this);
    }
    /// <summary>
    /// Relays any owned zone's tracker change through this organization's own
    /// OnTrackerChangedEvent; BindSaveData subscribes it on each zone.
    /// </summary>
    private void OnTrackerChanged()
    {
        this.OnTrackerChangedEvent.Invoke();
    }
}
