/*
 * Builds a persistable snapshot of an ActiveOrganization by copying its runtime state into a new
 * OrganizationSaveData. References to other live objects (family members, animals, corpses, zones,
 * structures, other organizations) become numeric IDs from GetNumID, or string IDs for non-zone
 * targetables. Dictionaries are split into parallel key and value arrays or lists. Nested objects
 * such as goals, contracts, tax and finance records, the debuff module and the AI orchestrator
 * write their own save data through their Serialize methods, and the result is cast to the
 * expected save type. Caravan-only state is added only when the organization type is Caravan.
 */
using System.Collections.Generic;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<Debuffs.FamilyDebuffType> {
    /// <summary>
    /// Fields are filled in a fixed order, and each collection is written in its own enumeration
    /// order. Any consumer must pair an ID with the value at the same index in its sibling array or
    /// list. The method writes nothing back to the organization; it only assigns fields on the new
    /// saveData object.
    /// </summary>
    public ISerializableItem Serialize() {
        OrganizationSaveData saveData = new OrganizationSaveData();
        saveData.id = id;
        // The organization is saved under its own id plus the numeric ID of its worldOrganization
        // counterpart.
        saveData.worldID = worldOrganization.GetNumID();

        saveData.activeMemberIDs = new List<int>();
        foreach (ActiveNPC member in activeFamilyMembers) {
            saveData.activeMemberIDs.Add(member.GetNumID());
        }

        // Animals from every species group go into one flat list. The AnimalName key of each group
        // is not written, only the animal IDs.
        saveData.animalMembersIDs = new List<int>();
        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalGroup in activeAnimalMemberDict) {
            foreach (ActiveAnimal animal in animalGroup.Value) {
                saveData.animalMembersIDs.Add(animal.GetNumID());
            }
        }

        // The arrays are sized to the exact Count, so an empty collection produces a zero-length
        // array rather than null.
        saveData.ownedZonesIDs = new int[allOwnedZones.Count];
        for (int i = 0; i < allOwnedZones.Count; i++) {
            saveData.ownedZonesIDs[i] = allOwnedZones[i].GetNumID();
        }

        // Non-zone targetables are stored through GetID as strings, unlike the integer GetNumID
        // used for zones and members.
        saveData.nonZoneTargetables = new string[nonZoneTargetables.Count];
        for (int i = 0; i < nonZoneTargetables.Count; i++) {
            saveData.nonZoneTargetables[i] = nonZoneTargetables[i].GetID();
        }

        saveData.familyGoalSaveData = new AIGoalSaveData[familyGoals.Count];
        for (int i = 0; i < familyGoals.Count; i++) {
            // Each goal serializes itself. The cast throws InvalidCastException if a goal returns
            // anything other than an AIGoalSaveData.
            saveData.familyGoalSaveData[i] = (AIGoalSaveData)familyGoals[i].Serialize();
        }

        // This counter is shared by the dictionary loops below and reset to 0 before each one,
        // because foreach over a dictionary gives no position to write at.
        int index;

        // The key and value of each entry land at the same index of two arrays, with the
        // ResourceName enum stored as its int value. For example, the third entry enumerated goes
        // to IDs[2] and Amounts[2].
        saveData.groundResourceSellListIDs = new int[remainingSellDict.Count];
        saveData.groundResourceSellListAmounts = new int[remainingSellDict.Count];
        index = 0;
        foreach (KeyValuePair<ResourceName, int> entry in remainingSellDict) {
            saveData.groundResourceSellListIDs[index] = (int)entry.Key;
            saveData.groundResourceSellListAmounts[index] = entry.Value;
            index++;
        }

        saveData.allowedTaxedResourcesToSellIDs = new int[allowedTaxedResourcesToSell.Count];
        saveData.allowedTaxedResourcesToSellValues = new int[allowedTaxedResourcesToSell.Count];
        index = 0;
        foreach (KeyValuePair<ResourceName, int> entry in allowedTaxedResourcesToSell) {
            saveData.allowedTaxedResourcesToSellIDs[index] = (int)entry.Key;
            saveData.allowedTaxedResourcesToSellValues[index] = entry.Value;
            index++;
        }

        saveData.totalDailySellDictIDs = new int[remainingCurrentDaySellDict.Count];
        saveData.totalDailySellDictAmounts = new int[remainingCurrentDaySellDict.Count];
        index = 0;
        foreach (KeyValuePair<ResourceName, int> entry in remainingCurrentDaySellDict) {
            saveData.totalDailySellDictIDs[index] = (int)entry.Key;
            saveData.totalDailySellDictAmounts[index] = entry.Value;
            index++;
        }

        // The buy lists hold pairs: first is a resource enum saved as int, and second is the
        // amount. Unlike the dictionaries, these keep their list order exactly, so index i in both
        // arrays describes buyPotionsList[i].
        saveData.buyPotionsListIDs = new int[buyPotionsList.Count];
        saveData.buyPotionsListAmounts = new int[buyPotionsList.Count];
        for (int i = 0; i < buyPotionsList.Count; i++) {
            saveData.buyPotionsListIDs[i] = (int)buyPotionsList[i].first;
            saveData.buyPotionsListAmounts[i] = buyPotionsList[i].second;
        }

        saveData.buyCommodityListIDs = new int[buyCommodityList.Count];
        saveData.buyCommodityListAmounts = new int[buyCommodityList.Count];
        for (int i = 0; i < buyCommodityList.Count; i++) {
            saveData.buyCommodityListIDs[i] = (int)buyCommodityList[i].first;
            saveData.buyCommodityListAmounts[i] = buyCommodityList[i].second;
        }

        saveData.buyMaterialsListIDs = new int[buyMaterialsList.Count];
        saveData.buyMaterialsListAmounts = new int[buyMaterialsList.Count];
        for (int i = 0; i < buyMaterialsList.Count; i++) {
            saveData.buyMaterialsListIDs[i] = (int)buyMaterialsList[i].first;
            saveData.buyMaterialsListAmounts[i] = buyMaterialsList[i].second;
        }

        saveData.buyDrinksListIDs = new int[buyDrinksList.Count];
        saveData.buyDrinksListAmounts = new int[buyDrinksList.Count];
        for (int i = 0; i < buyDrinksList.Count; i++) {
            saveData.buyDrinksListIDs[i] = (int)buyDrinksList[i].first;
            saveData.buyDrinksListAmounts[i] = buyDrinksList[i].second;
        }

        // Each equipment purchase entry flattens its priorityOrder into two parallel arrays of the
        // same length. The inner order is kept, so priority j stays at position j.
        saveData.buyEquipmentListsData = new ConditionedPurchaseEquipmentSaveData[buyEquipmentList.Count];
        for (int i = 0; i < buyEquipmentList.Count; i++) {
            List<ResourceCostTuple> priorityOrder = buyEquipmentList[i].priorityOrder;
            ConditionedPurchaseEquipmentSaveData equipmentData = new ConditionedPurchaseEquipmentSaveData();
            equipmentData.resourceNames = new int[priorityOrder.Count];
            equipmentData.resourceAmounts = new int[priorityOrder.Count];
            for (int j = 0; j < priorityOrder.Count; j++) {
                equipmentData.resourceNames[j] = (int)priorityOrder[j].first;
                equipmentData.resourceAmounts[j] = priorityOrder[j].second;
            }
            saveData.buyEquipmentListsData[i] = equipmentData;
        }

        // The food and animal-food purchase settings each serialize themselves, and the casts
        // require the specific conditioned-purchase save types.
        saveData.buyFoodSaveData = (ConditionedPurchaseFoodSaveData)buyFoodInfo.Serialize();
        saveData.buyAnimalFoodSaveData = (ConditionedPurchaseAnimalFoodSaveData)buyAnimalFoodInfo.Serialize();

        // Only the contract values are saved. The IAITargetable keys are not written here, so the
        // array holds the contracts in dictionary enumeration order.
        saveData.availableContracts = new GroundResourceContractSaveData[availableContracts.Count];
        index = 0;
        foreach (KeyValuePair<IAITargetable, GroundResourceContract> contract in availableContracts) {
            saveData.availableContracts[index] = (GroundResourceContractSaveData)contract.Value.Serialize();
            index++;
        }

        // Delivery and collection contracts are keyed by partner organization, but only the
        // contract objects' own save data is stored.
        saveData.deliveryContracts = new List<DeliveryContractSaveData>();
        foreach (KeyValuePair<ActiveOrganization, DeliveryContract> contract in deliveryContracts) {
            saveData.deliveryContracts.Add((DeliveryContractSaveData)contract.Value.Serialize());
        }

        saveData.collectionContracts = new List<CollectionContractSaveData>();
        foreach (KeyValuePair<ActiveOrganization, CollectionContract> contract in collectionContracts) {
            saveData.collectionContracts.Add((CollectionContractSaveData)contract.Value.Serialize());
        }

        // Only the amounts are written, never the AnimalName keys. A value's position in the list
        // is its only link to its species, and that position comes from the enumeration order of
        // buyNormalAnimalMaleInfo and of buyNormalAnimalMaleInfoBase respectively.
        saveData.buyAnimalsMaleAmounts = new List<int>();
        saveData.buyAnimalsMaleBaseAmounts = new List<int>();
        foreach (KeyValuePair<AnimalName, int> entry in buyNormalAnimalMaleInfo) {
            saveData.buyAnimalsMaleAmounts.Add(entry.Value);
        }
        foreach (KeyValuePair<AnimalName, int> entry in buyNormalAnimalMaleInfoBase) {
            saveData.buyAnimalsMaleBaseAmounts.Add(entry.Value);
        }

        // Female amounts follow the same value-only layout as the male ones, with current and base
        // amounts in separate lists.
        saveData.buyAnimalsFemaleAmounts = new List<int>();
        saveData.buyAnimalsFemaleBaseAmounts = new List<int>();
        foreach (KeyValuePair<AnimalName, int> entry in buyNormalAnimalFemaleInfo) {
            saveData.buyAnimalsFemaleAmounts.Add(entry.Value);
        }
        foreach (KeyValuePair<AnimalName, int> entry in buyNormalAnimalFemaleInfoBase) {
            saveData.buyAnimalsFemaleBaseAmounts.Add(entry.Value);
        }

        // The butcherable-animal-or-corpse purchase target is a single current value and a single
        // base value, copied directly.
        saveData.buyAnyCorpseOrAnimalAmount = buyButcherableAnimalOrCorpseSAUInfo;
        saveData.buyAnyCorpseOrAnimalBaseAmount = buyButcherableAnimalOrCorpseSAUInfoBase;

        // Animals queued for sale are flattened across species into ID lists, in the same way as
        // the member animals above.
        saveData.normalAnimalSellIDs = new List<int>();
        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalGroup in normalAnimalSellDict) {
            foreach (ActiveAnimal animal in animalGroup.Value) {
                saveData.normalAnimalSellIDs.Add(animal.GetNumID());
            }
        }

        saveData.butcherAnimalSellIDs = new List<int>();
        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalGroup in butcherAnimalSellDict) {
            foreach (ActiveAnimal animal in animalGroup.Value) {
                saveData.butcherAnimalSellIDs.Add(animal.GetNumID());
            }
        }

        // Corpses for sale are stored by their own numeric IDs, again without the AnimalName
        // grouping.
        saveData.corpseAnimalSellIDs = new List<int>();
        foreach (KeyValuePair<AnimalName, List<Corpse>> corpseGroup in corpseAnimalSellDict) {
            foreach (Corpse corpse in corpseGroup.Value) {
                saveData.corpseAnimalSellIDs.Add(corpse.GetNumID());
            }
        }

        // Each seasonal tax record serializes itself, and list order is preserved.
        saveData.seasonedTaxDataData = new List<SeasonedTaxDataSaveData>();
        foreach (SeasonedTaxData taxData in seasonedTaxData) {
            saveData.seasonedTaxDataData.Add((SeasonedTaxDataSaveData)taxData.Serialize());
        }

        saveData.taxesToPayThisSeasonIDs = new List<int>();
        saveData.taxesToPayThisSeasonAmounts = new List<int>();
        // Tax dictionaries use growable lists rather than pre-sized arrays but follow the same
        // rule: the ID at index i pairs with the amount at index i.
        foreach (KeyValuePair<ResourceName, int> entry in taxesToPayThisSeason) {
            saveData.taxesToPayThisSeasonIDs.Add((int)entry.Key);
            saveData.taxesToPayThisSeasonAmounts.Add(entry.Value);
        }

        saveData.clergyTaxesToPayThisSeasonIDs = new List<int>();
        saveData.clergyTaxesToPayThisSeasonAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> entry in clergyTaxesToPayThisSeason) {
            saveData.clergyTaxesToPayThisSeasonIDs.Add((int)entry.Key);
            saveData.clergyTaxesToPayThisSeasonAmounts.Add(entry.Value);
        }

        saveData.taxReturnsThisSeason = taxReturnsThisSeason;

        saveData.totalyReceivedDonationsIDs = new List<int>();
        saveData.totalyReceivedDonationsAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> entry in totalyReceivedDonations) {
            saveData.totalyReceivedDonationsIDs.Add((int)entry.Key);
            saveData.totalyReceivedDonationsAmounts.Add(entry.Value);
        }

        // The save field shouldSpendMoneyInInn takes its value from hasMoneyToSpendInInn. The
        // names differ, but the value is the same flag.
        saveData.shouldSpendMoneyInInn = hasMoneyToSpendInInn;
        saveData.decidedToLeaveVillage = decidedToLeaveVillage;
        saveData.leaveVillageTimer = leaveVillageTimer;
        saveData.spawned = spawned;
        saveData.entryPosition = entryPosition;

        // The finance history is keyed by a (year, season) tuple, split into three parallel lists.
        // For example, an entry keyed (3, someSeason) appends 3 to the years list, the season's
        // int value to the seasons list, and its serialized data to the data list, all at the same
        // index.
        saveData.seasonFinanceDataYears = new List<uint>();
        saveData.seasonFinanceDataSeasons = new List<int>();
        saveData.seasonedFinanceDataData = new List<SeasonFinanceDataSaveData>();
        foreach (KeyValuePair<(uint, SeasonName), SeasonFinanceData> entry in seasonedFinanceData) {
            saveData.seasonFinanceDataYears.Add(entry.Key.Item1);
            saveData.seasonFinanceDataSeasons.Add((int)entry.Key.Item2);
            saveData.seasonedFinanceDataData.Add((SeasonFinanceDataSaveData)entry.Value.Serialize());
        }
        // The current season's finance data is serialized separately from the history and is
        // dereferenced without a null check.
        saveData.currentSeasonFinanceData = (SeasonFinanceDataSaveData)currentSeasonFinanceData.Serialize();
        saveData.totalLastDayMoney = totalLastDayMoney;
        saveData.totalLastLastDayMoney = totalLastLastDayMoney;

        // For any other organization type, caravanSaveData is left unassigned and keeps its
        // default.
        if (organizationType == OrganizationType.Caravan) {
            saveData.caravanSaveData = CaravanSerialize();
        }

        saveData.totalyReceivedSeizuresIDs = new List<int>();
        saveData.totalyReceivedSeizuresAmounts = new List<int>();
        foreach (KeyValuePair<ResourceName, int> entry in totalyReceivedSeizures) {
            saveData.totalyReceivedSeizuresIDs.Add((int)entry.Key);
            saveData.totalyReceivedSeizuresAmounts.Add(entry.Value);
        }

        // From here on, resource-keyed dictionaries go through the ResourceDictSaveData.Serialize
        // helper instead of the hand-written parallel-array loops used above.
        saveData.currentDaySellDict = ResourceDictSaveData.Serialize(fixedCurrentDaySellDict);
        saveData.lastDaySellDict = ResourceDictSaveData.Serialize(fixedLastDaySellDict);
        saveData.lastDayRemainingDict = ResourceDictSaveData.Serialize(remainingLastDaySellDict);
        saveData.currentDayPurchasedDict = ResourceDictSaveData.Serialize(currentDayPurchasedDict);
        saveData.currentDayPurchasedAdhocDict = ResourceDictSaveData.Serialize(currentDayPurchasedAdhocDict);
        saveData.lastDayPurchasedDict = ResourceDictSaveData.Serialize(lastDayPurchasedDict);
        saveData.lastDayPurchasedAdhocDict = ResourceDictSaveData.Serialize(lastDayPurchasedAdhocDict);
        saveData.currentDaySpentPerResourceDict = ResourceDictSaveData.Serialize(currentDaySpentPerResourceDict);
        saveData.lastDaySpentPerResourceDict = ResourceDictSaveData.Serialize(lastDaySpentPerResourceDict);
        saveData.nonZoneGoalTransactedResources = ResourceDictSaveData.Serialize(nonZoneGoalTransactedResources);
        saveData.nonZoneGoalConsumedResources = ResourceDictSaveData.Serialize(nonZoneGoalConsumedResources);
        saveData.nonZoneGoalSeasonalConsumedResources = ResourceDictSaveData.Serialize(nonZoneGoalSeasonalConsumedResources);
        saveData.nonZoneGoalProducedResources = ResourceDictSaveData.Serialize(nonZoneGoalProducedResources);
        saveData.nonZoneGoalSeasonalProducedResources = ResourceDictSaveData.Serialize(nonZoneGoalSeasonalProducedResources);

        saveData.familyZoneProducedResourceDemandZoneID = new List<int>();
        saveData.familyZoneProducedResourceDemandProducedResourecID = new List<int>();
        saveData.familyZoneProducedResourceDemandConsumedResourceID = new List<int>();
        saveData.familyZoneProducedResourceDemandDemandValue = new List<float>();
        // The three-part key (zone, produced resource, consumed resource) and its float demand
        // become four parallel lists that share one index per entry.
        foreach (KeyValuePair<(ZoneName, ResourceName, ResourceName), float> entry in familyZoneProducedResourceDemand) {
            saveData.familyZoneProducedResourceDemandZoneID.Add((int)entry.Key.Item1);
            saveData.familyZoneProducedResourceDemandProducedResourecID.Add((int)entry.Key.Item2);
            saveData.familyZoneProducedResourceDemandConsumedResourceID.Add((int)entry.Key.Item3);
            saveData.familyZoneProducedResourceDemandDemandValue.Add(entry.Value);
        }
        saveData.butcheryStandardAnimalUnityDemand = butcheryStandardAnimalUnityDemand;

        // Only currentMaxAmount and soldAmount of each stock entry are saved. Their position in
        // the arrays comes from the enumeration order of familyStockData.
        saveData.familyStockDataCurrent = new float[familyStockData.Count];
        saveData.familyStockDataSoldAmounts = new float[familyStockData.Count];
        index = 0;
        foreach (ActiveOrganization.FamilyStockData stock in familyStockData) {
            saveData.familyStockDataCurrent[index] = stock.currentMaxAmount;
            saveData.familyStockDataSoldAmounts[index] = stock.soldAmount;
            index++;
        }
        // Corpse stock is a single FamilyStockData-like record, saved as two scalars.
        saveData.corpseStockDataCurrent = corpseStockData.currentMaxAmount;
        saveData.corpseStockDataAmount = corpseStockData.soldAmount;

        saveData.forestFeedersCount = forestFeedersCount;
        saveData.supplySeason = (int)supplySeason;
        saveData.supplyDay = supplyDay;
        saveData.supplyPassiveIncome = supplyPassiveIncome;
        saveData.lastFamilyTargetedCriminalAct = (int)lastFamilyTargetedCriminalAct;
        // With no recorded criminal, the null-conditional and null-coalescing operators store 0
        // instead of throwing.
        saveData.lastFamilyTargetedCriminal = lastFamilyTargetedCriminal?.id ?? 0;
        saveData.lastFamilyTargetCriminalActTimestamp = lastFamilyTargetCriminalActTimestamp;
        saveData.openedStoreLastDay = openedStoreLastDay;
        saveData.adoptionDeliveryPassedHours = adoptionDeliveryPassedHours;
        saveData.debuffModule = (Debuffs.DebuffModuleSaveData)debuffModule.Serialize();

        saveData.tomorrowAccumulatedServiceFeesIDs = new List<int>();
        saveData.tomorrowAccumulatedServiceFeesAmounts = new List<int>();
        // Service fees are keyed by the paying or receiving organization, saved as that
        // organization's numeric ID next to the fee amount.
        foreach (KeyValuePair<ActiveOrganization, int> fee in tomorrowAccumulatedServiceFees) {
            saveData.tomorrowAccumulatedServiceFeesIDs.Add(fee.Key.GetNumID());
            saveData.tomorrowAccumulatedServiceFeesAmounts.Add(fee.Value);
        }

        saveData.currentServiceFeesIDs = new List<int>();
        saveData.currentServiceFeesAmounts = new List<int>();
        foreach (KeyValuePair<ActiveOrganization, int> fee in currentServiceFees) {
            saveData.currentServiceFeesIDs.Add(fee.Key.GetNumID());
            saveData.currentServiceFeesAmounts.Add(fee.Value);
        }

        saveData.totalAvoidedCrimes = totalAvoidedCrimes;
        // A new list is built from the live one, so later changes to
        // previousSundayServiceAttendence do not alter the saved data.
        saveData.previousSundayServiceAttendence = new List<float>(previousSundayServiceAttendence);
        saveData.maxAllowedMoneyCarryAmount = maxAllowedMoneyCarryAmount;

        // The intelligence report is optional. When it is null, the save field is left at its
        // default.
        if (lastOrganizationIntelligenceReport != null) {
            saveData.lastOrganizationIntelligenceReport = (OrganizationIntelligenceReportSaveData)lastOrganizationIntelligenceReport.Serialize();
        }

        // The AI orchestrator writes its own save data, and the cast requires
        // OrganizationAIOrchestratorSaveData.
        saveData.organizationAIOrchestratorSaveData = (OrganizationAIOrchestratorSaveData)this.OrganizationAIOrchestrator.Serialize();
        saveData.lastSellTimestamp = lastSellTimestamp;
        saveData.plannedPurchaseFromSellDict = ResourceDictSaveData.Serialize(plannedPurchaseFromSellDict);

        // A loading site is saved as the numeric ID of the structure it belongs to, not as an ID
        // of its own. A separate counter is needed because loadingSites is walked with foreach.
        saveData.loadingSitesIDs = new int[loadingSites.Count];
        int siteIndex = 0;
        foreach (StructureBehavior.LoadingSiteBehavior loadingSite in loadingSites) {
            saveData.loadingSitesIDs[siteIndex] = loadingSite.GetStructure().GetNumID();
            siteIndex++;
        }

        // The meal settings are plain values: the automation flag, the four quality targets and
        // whether supplementing meals is allowed.
        saveData.mealTargetsAreAutomated = mealTargetsAreAutomated;
        saveData.excellentMealsTarget = excellentMealsTarget;
        saveData.goodMealsTarget = goodMealsTarget;
        saveData.normalMealsTarget = normalMealsTarget;
        saveData.simpleMealsTarget = simpleMealsTarget;
        saveData.allowSupplementingMeals = allowSupplementingMeals;
        // The caller receives the filled object through the ISerializableItem interface.
        return saveData;
    }
}
