/*
 * Runs a visiting caravan family through its stay and gathers the family's economic and
 * intelligence figures. The day and hour ticks move caravanFamilyState through Arrival, Selling,
 * Purchasing, Collecting and Leaving. Every transition goes through ChangeCaravanState, which
 * releases or claims the store and storage and raises OnCaravanStateChanged. SetCaravanStore and
 * SetCaravanStorage keep a two-way owner link with those structures, and CaravanMarketUpdate
 * rebuilds the sell list from everything the family holds. The other methods build an intelligence
 * report, or sum production, consumption, taxes, purchase lists and animal sales across the owned
 * zones and the family's own dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;
using ZoneBehaviors;
using static Logger;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<Debuffs.FamilyDebuffType>
{
    /// <summary>
    /// Daily step of the caravan state machine. In Arrival or Selling it adds the elapsed days to
    /// caravanDaysStayed and moves to Purchasing on any of three triggers: too few free meals, no
    /// sale since the last check, or the stay limit from CaravanManager reached. In Purchasing it
    /// moves to Collecting once caravanDaysPurchasing reaches caravanStayPurchasingDays. Collecting
    /// and Leaving are left to the hour tick.
    /// </summary>
    private void CaravanOnDayTick(uint day, uint deltaDays)
    {
        // The whole step runs only on the day after a market-open day, and only once every member
        // of this family has spawned. On any other day neither counter moves.
        if (MarketManager.instance.WasMarketIsOpenDayYesterday())
        {
            if (NPCManager.instance.HasSpawningMembersLeft(this) == false)
            {
                if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Arrival || caravanFamilyState == ActiveOrganization.CaravanFamilyState.Selling)
                {
                    caravanDaysStayed += (int)deltaDays;
                    // The family wants two meals per member. For example, 4 members need 8 meals.
                    int totalFoodNeededToPurchase = this.familyMembers.Count * 2;
                    IInventoryView freeCaravanFamilyStorageInventory = allInventoryCollection.GetInventory();
                    // Free amounts of all four meal grades are summed from the combined family
                    // inventory view. With 4 members, 5 simple meals plus 2 good meals gives 7,
                    // which is below 8, so the family switches to Purchasing.
                    int freeCaravanFamilyStorageTotalFoodInventory =
                            freeCaravanFamilyStorageInventory.GetFreeResourceAmount(ResourceName.SimpleMeal) +
                            freeCaravanFamilyStorageInventory.GetFreeResourceAmount(ResourceName.NormalMeal) +
                            freeCaravanFamilyStorageInventory.GetFreeResourceAmount(ResourceName.GoodMeal) +
                            freeCaravanFamilyStorageInventory.GetFreeResourceAmount(ResourceName.ExcellentMeal);
                    // Any single condition is enough. A day with no sale ends selling even if food
                    // is short by nothing and days remain.
                    if (freeCaravanFamilyStorageTotalFoodInventory < totalFoodNeededToPurchase ||
                        soldAnyLastDay == false ||
                        caravanDaysStayed >= CaravanManager.instance.GetCaravanData().caravanStayDays)
                    {
                        ChangeCaravanState(ActiveOrganization.CaravanFamilyState.Purchasing);
                    }
                    // The flag is cleared after every check in these two states. The next check
                    // then reflects only sales reported through OnCaravanSoldAny since this one.
                    soldAnyLastDay = false;
                }
                else if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Purchasing)
                {
                    caravanDaysPurchasing += (int)deltaDays;
                    // The counter is compared with >=, so a multi-day deltaDays that overshoots
                    // the limit still triggers the switch.
                    if (caravanDaysPurchasing >= CaravanManager.instance.GetCaravanData().caravanStayPurchasingDays)
                    {
                        ChangeCaravanState(ActiveOrganization.CaravanFamilyState.Collecting);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any market-tradeable resource has a positive allowed amount in the
    /// NPC inventory collection. It returns false when the inventory is empty or holds only
    /// non-tradeable or zero entries.
    /// </summary>
    private bool HasAnyTradableItemOnNPC()
    {
        foreach (var resourceNameToAmount in npcInventoryCollection.GetInventory().GetAllowedResourceContentAmounts())
        {
            if (EconomyManager.instance.GetResourceIsMarketTradeable(resourceNameToAmount.Key))
            {
                if (resourceNameToAmount.Value > 0)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hourly step. An overheated member sends the family to Collecting unless it is already
    /// Collecting or Leaving. Arrival becomes Selling once members hold no tradeable goods and all
    /// have spawned. With no open ground contracts, Collecting and Leaving switch between each
    /// other depending on whether anything is still left to gather.
    /// </summary>
    private void CaravanOnHourTick(uint hour, uint deltaHours)
    {
        bool addresesSpotedOnNeeds = false;
        // The loop does not stop at the first match. The flag ends up true if at least one active
        // member's need value reaches the threshold.
        foreach (ActiveNPC member in activeFamilyMembers)
        {
            var temperatureNeed = member.AIAgent.needs[Needs.AgentNeedName.StableTemperature];
            // The need definition is cast to StableTemperatureAgentNeedDefinition. A definition of
            // any other type throws InvalidCastException here.
            if (temperatureNeed.GetValue() >= ((Needs.StableTemperatureAgentNeedDefinition)temperatureNeed.GetNeedDefinition()).bodyTempDebuffThreshold)
            {
                addresesSpotedOnNeeds = true;
            }
        }
        // The early return stops the arrival and collecting checks from also running in the same
        // hour as this forced switch.
        if ((caravanFamilyState != CaravanFamilyState.Leaving && caravanFamilyState != CaravanFamilyState.Collecting) && addresesSpotedOnNeeds)
        { 
            ChangeCaravanState(ActiveOrganization.CaravanFamilyState.Collecting);
            return;
        }

        if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Arrival)
        {
            // Members must first have unloaded every tradeable item from their own inventories, so
            // selling starts only after the goods are in family storage.
            if (HasAnyTradableItemOnNPC() == false && NPCManager.instance.HasSpawningMembersLeft(this) == false)
            {
                ChangeCaravanState(ActiveOrganization.CaravanFamilyState.Selling);
                return;
            }

        }
        else if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Collecting || caravanFamilyState == ActiveOrganization.CaravanFamilyState.Leaving)
        {
            // Collecting and Leaving are reconsidered only when availableContracts is empty. While
            // any ground pickup is still open, the current state stays.
            if (availableContracts.Count == 0)
            {
                // STEP 1. Do we have anything in the inanimate inventory
                bool resourcesLeftToCollect = false;
                IInventoryView freeCaravanFamilyStorageInventory = inanimateInventoryCollection.GetInventory();
                foreach (var resourceNameToAmount in freeCaravanFamilyStorageInventory.GetExistingResourceContent())
                {
                    // The inanimate storage counts its full amount. Step 2 below counts only
                    // unblocked amounts, so items that are blocked on NPCs do not keep the family
                    // collecting.
                    int amount = resourceNameToAmount.Value.GetAmount();
                    if (amount > 0)
                    {
                        resourcesLeftToCollect = true;
                        break;
                    }
                }
                // STEP 2. Do we have anything in NPC inventories
                if (resourcesLeftToCollect == false)
                {
                    foreach (var resourceNameToAmount in npcInventoryCollection.GetInventory().GetExistingResourceContent())
                    {
                        int amount = resourceNameToAmount.Value.GetUnblockedAmount();
                        if (amount > 0)
                        {
                            resourcesLeftToCollect = true;
                            break;
                        }
                    }
                }
                // STEP 3. Are NPCs still carrying their inventory somewhere
                if (resourcesLeftToCollect == false)
                {
                    foreach (var npc in activeFamilyMembers)
                    {
                        // A member whose current goal is GCarryAllInventory is still moving goods,
                        // so collection counts as unfinished even though no inventory shows them
                        // yet.
                        if (npc.AIAgent.currentGoal != null && npc.AIAgent.currentGoal is GCarryAllInventory)
                        {
                            resourcesLeftToCollect = true;
                            break;
                        }
                    }
                }

                // The two branches mirror each other. Collecting ends when nothing is left, and
                // Leaving goes back to Collecting if resources reappear, so the check can flip the
                // state on any hour.
                if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Collecting)
                {
                    if (resourcesLeftToCollect == false)
                    {
                        ChangeCaravanState(ActiveOrganization.CaravanFamilyState.Leaving);
                        return;
                    }
                }
                else if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Leaving)
                {
                    if (resourcesLeftToCollect == true)
                    {
                        ChangeCaravanState(ActiveOrganization.CaravanFamilyState.Collecting);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The flag set here is read and cleared by CaravanOnDayTick during Arrival and Selling.
    /// </summary>
    public void OnCaravanSoldAny()
    {
        soldAnyLastDay = true;
    }

    public StructureBehavior.StoreBehavior GetCaravanStore()
    {
        return caravanStore;
    }

    public StructureBehavior.CaravanStorageBehavior GetCaravanStorage()
    {
        return caravanStorage;
    }

    /// <summary>
    /// Stores the new state first, then applies its side effects, then raises OnCaravanStateChanged
    /// with this organization. Collecting detaches the store and storage through their setters,
    /// which clears their owner links, and resets decidedToLeaveVillage. Leaving sets
    /// decidedToLeaveVillage, and Selling recomputes the animal lists. Arrival and Purchasing only
    /// raise the event, and the event fires even if newState equals the current state.
    /// </summary>
    private void ChangeCaravanState(ActiveOrganization.CaravanFamilyState newState)
    {
        this.caravanFamilyState = newState;
        if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Collecting)
        {
            if (caravanStore != null)
            {
                SetCaravanStore(null);
            }
            if (caravanStorage != null)
            {
                SetCaravanStorage(null);
            }
            this.decidedToLeaveVillage = false;
        }
        else if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Leaving)
        {
            this.decidedToLeaveVillage = true;
        }
        else if (caravanFamilyState == ActiveOrganization.CaravanFamilyState.Selling)
        {
            CalculateAnimalSellAndPurchaseList();
        }
        OnCaravanStateChanged.Invoke(this);
    }

    /// <summary>
    /// Keeps the store and its caravan owner in step. Any previous store is released before the
    /// field is replaced, and a non-null new store then gets this organization as owner. Passing
    /// the store that is already set releases it and claims it again. Passing null only detaches.
    /// </summary>
    public void SetCaravanStore(StructureBehavior.StoreBehavior newStore)
    {
        if (newStore == null)
        {
            if (caravanStore != null)
            {
                caravanStore.SetCaravanOwner(null);
            }
            this.caravanStore = newStore;
        }
        else
        {
            if (caravanStore != null)
            {
                caravanStore.SetCaravanOwner(null);
            }
            this.caravanStore = newStore;
            caravanStore.SetCaravanOwner(this);
        }
    }

    /// <summary>
    /// Same ownership pattern as SetCaravanStore, plus the storage's structure is removed from or
    /// added to this organization's non-zone targetables together with the owner link. The
    /// structure is registered before SetCaravanOwner is called on the new storage.
    /// </summary>
    public void SetCaravanStorage(StructureBehavior.CaravanStorageBehavior newStorage)
    {
        if (newStorage == null)
        {
            if (caravanStorage != null)
            {
                caravanStorage.SetCaravanOwner(null);
                RemoveNonZoneTargetable(caravanStorage.GetStructure());
            }
            this.caravanStorage = null;
        }
        else
        {
            if (caravanStorage != null)
            {
                caravanStorage.SetCaravanOwner(null);
                RemoveNonZoneTargetable(caravanStorage.GetStructure());
            }
            this.caravanStorage = newStorage;
            AddNonZoneTargetable(newStorage.GetStructure());
            newStorage.SetCaravanOwner(this);
        }
    }

    /// <summary>
    /// Discards the previous remainingSellDict and fills a new dictionary from the given tuples
    /// through Utils.AccumulateResourcesToDict.
    /// </summary>
    public void SetCaravanSellResources(List<ResourceCostTuple> resourceCostTuples)
    {
        this.remainingSellDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(remainingSellDict, resourceCostTuples);
    }

    /// <summary>
    /// Reacts to a lost store or storage structure. In Arrival or Selling it looks for the closest
    /// free structure of the same kind near the lost one's grid position; if one is found, it binds
    /// that structure and restarts in Arrival. Any other state, any other behavior type, or no free
    /// replacement falls through to Collecting and sends a CaravanMarketChange notification
    /// targeting the lost structure.
    /// </summary>
    public void OnCaravanStructureZoneRemoved(Structure structure)
    {
        if (caravanFamilyState == CaravanFamilyState.Arrival || caravanFamilyState == CaravanFamilyState.Selling)
        {
            if (structure.GetStructureBehavior() is StructureBehavior.StoreBehavior)
            {
                StructureBehavior.StoreBehavior store = MarketManager.instance.GetClosestFreeStoreForCaravan(structure.GetPosInGrid());
                if (store != null)
                {
                    SetCaravanStore(store);
                    ChangeCaravanState(CaravanFamilyState.Arrival);
                    return;
                }
            }
            else if (structure.GetStructureBehavior() is StructureBehavior.CaravanStorageBehavior)
            {
                StructureBehavior.CaravanStorageBehavior store = MarketManager.instance.GetClosestFreeStorageForCaravan(structure.GetPosInGrid());
                if (store != null)
                {
                    SetCaravanStorage(store);
                    ChangeCaravanState(CaravanFamilyState.Arrival);
                    return;
                }
            }
        }
        // Collecting also detaches whatever store or storage is still bound, through
        // ChangeCaravanState.
        ChangeCaravanState(CaravanFamilyState.Collecting);
        // Trigger notification that the family should return home, because the caravan store was lost
        NotificationManager.instance.TriggerNotification(NotificationName.CaravanMarketChange, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { structure });
    }

    /// <summary>
    /// Rebuilds the sell list, but only in Arrival or Selling. It sums three sources per resource
    /// and then refreshes the animal lists and clears plannedPurchaseFromSellDict. The sources are
    /// tradeable positive amounts in family storage, tradeable stock carried by world members
    /// without an active NPC, and resources reserved by open ground contracts. Example: 10 Wood in
    /// storage, 4 on an unspawned member and 3 reserved by a contract give a sell entry of 17 Wood.
    /// </summary>
    public void CaravanMarketUpdate()
    {
        if (caravanFamilyState != CaravanFamilyState.Arrival && caravanFamilyState != CaravanFamilyState.Selling)
            return;

        Dictionary<ResourceName, int> resourceAmountsInFamilyStorage = new Dictionary<ResourceName, int>();
        IInventoryView freeCaravanFamilyStorageInventory = allInventoryCollection.GetInventory();

        foreach (var resourceNameToAmount in freeCaravanFamilyStorageInventory.GetExistingResourceContent())
        {
            if (EconomyManager.instance.GetResourceIsMarketTradeable(resourceNameToAmount.Key))
            {
                int amount = resourceNameToAmount.Value.GetAmount();
                if (amount > 0)
                {
                    resourceAmountsInFamilyStorage.Add(resourceNameToAmount.Key, amount);
                }
            }
        }

        foreach (WorldNPC member in worldOrganization.GetMembers())
        {
            // Members with an active NPC are skipped here. Their goods are already covered by the
            // combined family inventory read above, and members whose inventory is null are
            // skipped as well.
            if (!member.HasActiveNPC())
            {
                if (member.GetInventory() != null)
                {
                    foreach (var resourceNameToAmount in member.GetInventory().GetExistingResourceContent())
                    {
                        if (EconomyManager.instance.GetResourceIsMarketTradeable(resourceNameToAmount.Key))
                        {
                            // Unlike the storage pass, amounts here are not filtered for being
                            // positive, so a key may be added with 0.
                            int amount = resourceNameToAmount.Value.GetAmount();
                            if (resourceAmountsInFamilyStorage.ContainsKey(resourceNameToAmount.Key))
                            {
                                resourceAmountsInFamilyStorage[resourceNameToAmount.Key] += amount;
                            }
                            else
                            {
                                resourceAmountsInFamilyStorage.Add(resourceNameToAmount.Key, amount);
                            }
                        }
                    }
                }
            }
        }

        foreach (KeyValuePair<IAITargetable, GroundResourceContract> targetableToGroundContract in availableContracts)
        {
            // Reserved contract resources are added without the tradeability check that the two
            // passes above apply.
            foreach (KeyValuePair<ResourceName, int> resourceToAmount in targetableToGroundContract.Value.ticket.reservedResources)
            {
                if (resourceAmountsInFamilyStorage.ContainsKey(resourceToAmount.Key))
                {
                    resourceAmountsInFamilyStorage[resourceToAmount.Key] += resourceToAmount.Value;
                }
                else
                {
                    resourceAmountsInFamilyStorage.Add(resourceToAmount.Key, resourceToAmount.Value);
                }
            }
        }

        List<ResourceCostTuple> resourceAmountsInFamilyStorageList = Utils.ToList(resourceAmountsInFamilyStorage);

        SetCaravanSellResources(resourceAmountsInFamilyStorageList);
        CalculateAnimalSellAndPurchaseList();
        // Clearing the planned purchases after the rebuild means any purchase planned against the
        // old sell list is dropped.
        plannedPurchaseFromSellDict.Clear();
    }

    public OrganizationIntelligenceReport GetLastOrganizationIntelligenceReport()
    {
        return this.lastOrganizationIntelligenceReport;
    }

    public bool HasAnOrganizationIntelligenceReport()
    {
        return lastOrganizationIntelligenceReport != null;
    }

    /// <summary>
    /// Replaces any earlier report with a fresh snapshot stamped with the current world time. It
    /// then notifies listeners with CollectIntelligenceFinished, targeting this organization with
    /// its context data, and adds 1 to the IntelligenceReportGathered achievement stat. Each call
    /// also makes one call to OppositionManager.TryProgressAndGetOppositionOrganizationHint.
    /// </summary>
    public void GenerateIntelligenceReport()
    {
        lastOrganizationIntelligenceReport = new OrganizationIntelligenceReport()
        {
            generateTimestmap = GameManager.instance.GetWorldTime(),
            romanticRelationships = GetAllOrganizationNPCRomanticRelationships(),
            averageHappiness = GetAverageOrganizationHappiness(),
            deprivedNeedsSet = GetOrganizationDeprivedNeeds(),
            badRelationshipOrganizations = GetBadRelationshipOrganizations(),
            totalAvoidedCrimes = this.totalAvoidedCrimes,
            averageSundayServiceAttendence = GetAverageSundayServiceAttendance(),
            organizationWealth = worldOrganization.totalLastDayFamilyWealth,
            organizationMoney = totalLastDayMoney,
            highestOppositionInvolvementLevel = OppositionManager.instance.GetHighestOppositionInvolvementLevel(this),
            oppositionInvolvedNPCs = this.GetOppositionInvolvedMembers(),
            oppositionOrganizationHint = OppositionManager.instance.TryProgressAndGetOppositionOrganizationHint(this)
        };

        ActiveOrganizationNotificationContextData activeOrganizationNotificationContextData = new ActiveOrganizationNotificationContextData();
        activeOrganizationNotificationContextData.SetActiveOrganization(this);

        // Trigger notification
        NotificationManager.instance.TriggerNotification(NotificationName.CollectIntelligenceFinished, NotificationContextTypeName.ActiveOrganization, activeOrganizationNotificationContextData, new List<INotificationTarget>() { this });
        Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.IntelligenceReportGathered, 1);
    }

    /// <summary>
    /// Collects the relationship entry of every member who has a romance but no partner. The entry
    /// is read from that member's own relationship dictionary, keyed by the romance's baseNPC, and
    /// the hash set removes duplicate relationship objects.
    /// </summary>
    private HashSet<PersonalRelationship> GetAllOrganizationNPCRomanticRelationships()
    {
        HashSet<PersonalRelationship> romanticRelations = new HashSet<PersonalRelationship>();
        foreach (WorldNPC npc in worldOrganization.GetMembers())
        {
            if (npc.GetRomance() != null && npc.GetPartner() == null)
            {
                romanticRelations.Add(npc.baseNPC.personalRelationships.GetDictionary()[npc.GetRomance().baseNPC]);
            }
        }
        return romanticRelations;
    }

    /// <summary>
    /// A need is listed if any active member's deprivation value is strictly above 0.25. The set
    /// merges the results of all members, so each need name appears once.
    /// </summary>
    private HashSet<Needs.AgentNeedName> GetOrganizationDeprivedNeeds()
    {
        HashSet<Needs.AgentNeedName> deprivedNeeds = new HashSet<Needs.AgentNeedName>();
        foreach (ActiveNPC npc in GetActiveMembers())
        {
            foreach (KeyValuePair<Needs.AgentNeedName, Needs.AgentNeed> needToAgentNeed in npc.AIAgent.needs)
            {
                if (needToAgentNeed.Value.GetNeedDeprivationValue() > 0.25f)
                {
                    deprivedNeeds.Add(needToAgentNeed.Key);
                }
            }
        }
        return deprivedNeeds;
    }

    /// <summary>
    /// Lists other organizations whose relationship value is strictly negative, leaving out clergy
    /// and settlement-owned ones. A value of exactly 0 is not included.
    /// </summary>
    private List<BaseOrganization> GetBadRelationshipOrganizations()
    {
        List<BaseOrganization> organizations = new List<BaseOrganization>();
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> otherOrganizationToRelationship in worldOrganization.organizationRelationships)
        {
            if (otherOrganizationToRelationship.Key.IsClergyOrganization() == false && otherOrganizationToRelationship.Key.GetOrganizationOwner() != OrganizationOwner.Settlement && otherOrganizationToRelationship.Value.GetRelationshipValue() < 0.0f)
            {
                organizations.Add(otherOrganizationToRelationship.Key.baseOrganization);
            }
        }
        return organizations;
    }

    public void IncrementOrganizationAvoidedCrimes()
    {
        totalAvoidedCrimes++;
    }

    private List<BaseNPC> GetOppositionInvolvedMembers()
    {
        List<BaseNPC> oppositionInvolvedNPCs = new List<BaseNPC>();
        foreach (ActiveNPC npc in activeFamilyMembers)
        {
            if (OppositionManager.instance.IsInOpposition(npc))
            {
                oppositionInvolvedNPCs.Add(npc.baseNPC);
            }
        }
        return oppositionInvolvedNPCs;
    }

    /// <summary>
    /// Creates one stock entry per ResourceName value, in the order Enum.GetValues returns, with
    /// nothing sold yet and the daily base max sell amount as the cap. Corpses get their own
    /// separate entry, corpseStockData.
    /// </summary>
    private void InitFamilyStockData()
    {
        familyStockData = new List<FamilyStockData>();
        foreach (ResourceName resName in System.Enum.GetValues(typeof(ResourceName)))
        {
            familyStockData.Add(new FamilyStockData()
            {
                soldAmount = 0.0f,
                currentMaxAmount = EconomyManager.instance.GetDailyBaseMaxSellAmountPerFamily(resName),
            });
        }

        corpseStockData = new FamilyStockData()
        {
            soldAmount = 0.0f,
            currentMaxAmount = AnimalManager.instance.GetCorpseDailyBaseMaxSellAmountPerFamily(),
        };
    }

    /// <summary>
    /// Concatenates each zone's list without merging, so one resource may appear in several tuples.
    /// The next four methods follow the same pattern.
    /// </summary>
    private List<ResourceCostTuple> GetYesterdayZoneConsumption()
    {
        List<ResourceCostTuple> yesterdayZoneConsumption = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            yesterdayZoneConsumption.AddRange(zone.GetYesterdayConsumption());
        }
        return yesterdayZoneConsumption;
    }

    private List<ResourceCostTuple> GetYesterdayZoneTransactions()
    {
        List<ResourceCostTuple> yesterdayZoneConsumption = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            yesterdayZoneConsumption.AddRange(zone.GetYesterdayTransaction());
        }
        return yesterdayZoneConsumption;
    }

    public List<ResourceCostTuple> GetYesterdayZoneNonTaxedProduction()
    {
        List<ResourceCostTuple> yesterdayZoneProduction = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            yesterdayZoneProduction.AddRange(zone.GetYesterdayZoneNonTaxedProduction());
        }
        return yesterdayZoneProduction;
    }

    public List<ResourceCostTuple> GetYesterdayZoneProduction()
    {
        List<ResourceCostTuple> yesterdayZoneProduction = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            yesterdayZoneProduction.AddRange(zone.GetYesterdayZoneProduction());
        }
        return yesterdayZoneProduction;
    }

    public List<ResourceCostTuple> GetYesterdayZoneProductionStockMultiplied()
    {
        List<ResourceCostTuple> yesterdayZoneProduction = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            yesterdayZoneProduction.AddRange(zone.GetYesterdayZoneProductionStockMultiplied());
        }
        return yesterdayZoneProduction;
    }

    /// <summary>
    /// Each zone's amount is rounded up before summing. For example, 1.2 and 2.5 give 2 + 3 = 5,
    /// not ceil(3.7) = 4. The two methods after this one round the same way.
    /// </summary>
    public int GetZoneLandMoneyToPay()
    {
        int landMoneyToPay = 0;
        foreach (Zone zone in allOwnedZones)
        {
            landMoneyToPay += Mathf.CeilToInt(zone.currentSeasonGoldToPay);
        }
        return landMoneyToPay;
    }

    public int GetZoneLandMoneyToReceive()
    {
        int landMoneyToReceive = 0;
        foreach (Zone zone in allOwnedZones)
        {
            landMoneyToReceive += Mathf.CeilToInt(zone.currentSeasonGoldToBeReceived);
        }
        return landMoneyToReceive;
    }

    public int GetZoneClergyMoneyToPay()
    {
        int clergyMoneyToPay = 0;
        foreach (Zone zone in allOwnedZones)
        {
            clergyMoneyToPay += Mathf.CeilToInt(zone.currentSeasonClergyGoldToPay);
        }
        return clergyMoneyToPay;
    }

    /// <summary>
    /// Concatenates each zone's land-taxed resources without merging. GetZoneClergyTaxes does the
    /// same for clergy taxes.
    /// </summary>
    public List<ResourceCostTuple> GetZoneLandTaxes()
    {
        List<ResourceCostTuple> allTaxes = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            allTaxes.AddRange(zone.GetZoneLandTaxedResources());
        }
        return allTaxes;
    }

    public List<ResourceCostTuple> GetZoneClergyTaxes()
    {
        List<ResourceCostTuple> allTaxes = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            allTaxes.AddRange(zone.GetZoneClergyTaxedResources());
        }
        return allTaxes;
    }

    /// <summary>
    /// Produced resources from every zone are followed by the family's non-zone goal production,
    /// regular and seasonal, each as a separate tuple with no merging.
    /// </summary>
    public List<ResourceCostTuple> GetZoneAndFamilyProducedResources()
    {
        List<ResourceCostTuple> allProduced = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            allProduced.AddRange(zone.GetZoneProducedResources());
        }
        foreach (KeyValuePair<ResourceName, int> producedNonZoneResourceWithAmount in this.nonZoneGoalProducedResources)
        {
            allProduced.Add(new ResourceCostTuple(producedNonZoneResourceWithAmount.Key, producedNonZoneResourceWithAmount.Value));
        }
        foreach (KeyValuePair<ResourceName, int> producedNonZoneResourceWithAmount in this.nonZoneGoalSeasonalProducedResources)
        {
            allProduced.Add(new ResourceCostTuple(producedNonZoneResourceWithAmount.Key, producedNonZoneResourceWithAmount.Value));
        }
        return allProduced;
    }

    /// <summary>
    /// Merges the complete purchase list into totals per resource. For example, tuples (Wood, 3)
    /// and (Wood, 2) become Wood 5.
    /// </summary>
    public Dictionary<ResourceName, int> GetCompletePurchaseListAsDictionary()
    {
        var purchasesDict = new Dictionary<ResourceName, int>();
        foreach (ResourceCostTuple purchaseTuple in GetCompletePurchaseList())
        {
            if (purchasesDict.ContainsKey(purchaseTuple.first))
            {
                purchasesDict[purchaseTuple.first] += purchaseTuple.second;
            }
            else
            {
                purchasesDict.Add(purchaseTuple.first, purchaseTuple.second);
            }
        }
        return purchasesDict;
    }

    /// <summary>
    /// Returns true when every remaining amount is zero or below, and also when
    /// remainingCurrentDaySellDict is empty.
    /// </summary>
    public bool IsCurrentDailysellDictEmpty()
    {
        foreach (var resourceToAmount in remainingCurrentDaySellDict)
        {
            if (resourceToAmount.Value > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Joins the drink, commodity, material and potion lists unchanged. Equipment entries are added
    /// only if their amount is positive, taken in each priority's order. Food is not part of this
    /// list; the cooking methods below cover it.
    /// </summary>
    public List<ResourceCostTuple> GetCompletePurchaseList()
    {
        var completePurchaseList = new List<ResourceCostTuple>();
        completePurchaseList.AddRange(buyDrinksList);
        completePurchaseList.AddRange(buyCommodityList);
        completePurchaseList.AddRange(buyMaterialsList);
        completePurchaseList.AddRange(buyPotionsList);
        foreach (var priority in buyEquipmentList)
        {
            foreach (ResourceCostTuple amount in priority.priorityOrder)
            {
                if (amount.second > 0)
                {
                    completePurchaseList.Add(amount);
                }
            }
        }
        return completePurchaseList;
    }

    /// <summary>
    /// For normal meals, each ingredient's amount is the non-most weight still left, counted only
    /// if this ingredient is not the most-used one and that weight is positive, plus the min term.
    /// Example: anyWeight 10, 2 already bought, anyLeft 4, nonMostLeft 3 give 3 + min(5 − 2, 4) =
    /// 6. For excellent meals, only the positive remaining categories are copied.
    /// </summary>
    public Dictionary<CookingIngredient, int> GetCookingPurchaseListMaximized()
    {
        Dictionary<CookingIngredient, int> cookingPurchaseListMaximized = new Dictionary<CookingIngredient, int>();

        if (buyFoodInfo.normalMeal)
        {
            foreach (CookingIngredient ingredient in System.Enum.GetValues(typeof(CookingIngredient)))
            {
                // The enum member whose value is 0 is skipped and never gets an entry.
                if (ingredient != 0)
                {
                    int potentialAmount = 0;
                    if (ingredient != buyFoodInfo.normalMostIngridient && buyFoodInfo.normalNonMostIngredientWeightLeft > 0)
                    {
                        potentialAmount += buyFoodInfo.normalNonMostIngredientWeightLeft;
                    }

                    // Left side min removes Large remaining amount (AnyWeight/2 subtraction with the min). The right side assures that the amounts will not exceed the overall remaining amounts.
                    potentialAmount += Mathf.Min(buyFoodInfo.normalAnyIngredientWeight / 2 - buyFoodInfo.normalIngredientPurchaseCategories[ingredient], buyFoodInfo.normalAnyIngredientWeightLeft);

                    cookingPurchaseListMaximized.Add(ingredient, potentialAmount);
                }
            }
        }
        else
        {
            foreach (KeyValuePair<CookingIngredient, int> ingredientPurchaseCategory in buyFoodInfo.excellentIngredientPurchaseCategoriesLeft)
            {
                if (ingredientPurchaseCategory.Value > 0)
                {
                    cookingPurchaseListMaximized.Add(ingredientPurchaseCategory.Key, ingredientPurchaseCategory.Value);
                }
            }
        }
        return cookingPurchaseListMaximized;
    }

    /// <summary>
    /// Normal meals become a single Undefined entry holding the sum of both remaining weights. It
    /// is omitted when that sum is 0 or less. For excellent meals, the positive categories are
    /// listed exactly as in GetCookingPurchaseListMaximized.
    /// </summary>
    public Dictionary<CookingIngredient, int> GetCookingPurchaseListSimplified()
    {
        Dictionary<CookingIngredient, int> cookingPurchaseListSimplified = new Dictionary<CookingIngredient, int>();

        if (buyFoodInfo.normalMeal)
        {
            int allIngredientAmount = buyFoodInfo.normalAnyIngredientWeightLeft + buyFoodInfo.normalNonMostIngredientWeightLeft;
            if (allIngredientAmount > 0)
            {
                cookingPurchaseListSimplified.Add(CookingIngredient.Undefined, allIngredientAmount);
            }
        }
        else
        {
            foreach (KeyValuePair<CookingIngredient, int> ingredientPurchaseCategory in buyFoodInfo.excellentIngredientPurchaseCategoriesLeft)
            {
                if (ingredientPurchaseCategory.Value > 0)
                {
                    cookingPurchaseListSimplified.Add(ingredientPurchaseCategory.Key, ingredientPurchaseCategory.Value);
                }
            }
        }

        return cookingPurchaseListSimplified;
    }

    /// <summary>
    /// Returns zone consumption, non-zone goal consumption that was not covered by transactions,
    /// and positive seasonal non-zone consumption, each as its own tuple.
    /// </summary>
    public List<ResourceCostTuple> GetZoneAndFamilyConsumedResources()
    {
        List<ResourceCostTuple> allConsumed = new List<ResourceCostTuple>();
        foreach (Zone zone in allOwnedZones)
        {
            allConsumed.AddRange(zone.GetZoneConsumedResources());
        }
        foreach (KeyValuePair<ResourceName, int> consumedNonZoneResourceWithAmount in this.nonZoneGoalConsumedResources)
        {
            int amount = consumedNonZoneResourceWithAmount.Value;

            // Subtract what was covered by transactions
            this.nonZoneGoalTransactedResources.TryGetValue(consumedNonZoneResourceWithAmount.Key, out int transactedAmount);

            int overFlow = amount - transactedAmount;

            if (overFlow > 0)
            {
                allConsumed.Add(new ResourceCostTuple(consumedNonZoneResourceWithAmount.Key, overFlow));
            }
        }
        foreach (KeyValuePair<ResourceName, int> consumedSeasonalNonZoneResourceWithAmount in this.nonZoneGoalSeasonalConsumedResources)
        {
            if (consumedSeasonalNonZoneResourceWithAmount.Value > 0)
            {
                allConsumed.Add(new ResourceCostTuple(consumedSeasonalNonZoneResourceWithAmount.Key, consumedSeasonalNonZoneResourceWithAmount.Value));
            }
        }
        return allConsumed;
    }

    public bool HasAnimalOrCorpseToSell()
    {
        return HasAnimalToSell() || HasCorpseToSell();
    }

    /// <summary>
    /// Returns true if any list in the normal or butcher animal sell dictionaries is non-empty, and
    /// false when both are empty.
    /// </summary>
    public bool HasAnimalToSell()
    {
        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalSales in normalAnimalSellDict)
        {
            if (animalSales.Value.Count != 0)
            {
                return true;
            }
        }

        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalSales in butcherAnimalSellDict)
        {
            if (animalSales.Value.Count != 0)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasCorpseToSell()
    {
        foreach (KeyValuePair<AnimalName, List<Corpse>> animalCorpseSales in corpseAnimalSellDict)
        {
            if (animalCorpseSales.Value.Count != 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds one set per animal name from normalAnimalSellDict only. A duplicate animal in a list
    /// is counted once, and the butcher and corpse dictionaries are not included.
    /// </summary>
    public Dictionary<AnimalName, HashSet<ActiveAnimal>> GetAnimalsSoldSet()
    {
        Dictionary<AnimalName, HashSet<ActiveAnimal>> animalSalesDict = new Dictionary<AnimalName, HashSet<ActiveAnimal>>();

        foreach (KeyValuePair<AnimalName, List<ActiveAnimal>> animalSales in normalAnimalSellDict)
        {
            animalSalesDict.Add(animalSales.Key, new HashSet<ActiveAnimal>(animalSales.Value));
            animalSalesDict[animalSales.Key].UnionWith(new HashSet<ActiveAnimal>(animalSales.Value));
        }

        return animalSalesDict;
    }

    /// <summary>
    /// Counts distinct sold animals per name. Names whose list is empty still appear, with 0.
    /// </summary>
    public Dictionary<AnimalName, int> GetAnimalsSold()
    {
        Dictionary<AnimalName, int> animalSummedSalesDict = new Dictionary<AnimalName, int>();

        foreach (KeyValuePair<AnimalName, HashSet<ActiveAnimal>> animalSales in GetAnimalsSoldSet())
        {
            animalSummedSalesDict.Add(animalSales.Key, animalSales.Value.Count);
        }

        return animalSummedSalesDict;
    }

    /// <summary>
    /// Counts only animals of the given gender. Every name from the sold set is kept, even when its
    /// count is 0.
    /// </summary>
    public Dictionary<AnimalName, int> GetAnimalsSoldSpecific(Gender filteredGender)
    {
        Dictionary<AnimalName, int> animalSummedSalesDict = new Dictionary<AnimalName, int>();

        foreach (KeyValuePair<AnimalName, HashSet<ActiveAnimal>> animalSales in GetAnimalsSoldSet())
        {
            int count = 0;
            foreach (ActiveAnimal animal in animalSales.Value)
            {
                if (animal.baseAnimal.gender == filteredGender)
                {
                    ++count;
                }
            }
            animalSummedSalesDict.Add(animalSales.Key, count);
        }

        return animalSummedSalesDict;
    }

    /// <summary>
    /// Adds up the entries of every corpse list. Unlike the animal counts, duplicates are not
    /// removed.
    /// </summary>
    public int GetAmountOfCorpsesSold()
    {
        int count = 0;
        foreach (KeyValuePair<AnimalName, List<Corpse>> animalCorpseSales in corpseAnimalSellDict)
        {
            count += animalCorpseSales.Value.Count;
        }
        return count;
    }

    /// <summary>
    /// Groups the owned zones whose behaviour is an IResourceProductionZone by the zoneName of
    /// their asset. Other zones are skipped, and zone types with no production zone get no key.
    /// </summary>
    private Dictionary<ZoneName, List<Zone>> GetZoneTypesToZoneLists()
    {
        Dictionary<ZoneName, List<Zone>> zoneTypeToZonesDict = new Dictionary<ZoneName, List<Zone>>();

        foreach (Zone zone in allOwnedZones)
        {
            if (zone.GetZoneBehaviour() is IResourceProductionZone productionZone)
            {
                ZoneName zoneTypeName = zone.GetZoneAsset().zoneName;
                if (!zoneTypeToZonesDict.ContainsKey(zoneTypeName))
                {
                    zoneTypeToZonesDict.Add(zoneTypeName, new List<Zone>());
                }
                zoneTypeToZonesDict[zoneTypeName].Add(zone);
            }
        }

        return zoneTypeToZonesDict;
    }
}
