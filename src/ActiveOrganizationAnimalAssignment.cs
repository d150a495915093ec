using System;
using System.Collections.Generic;
using System.Linq;
using Debuffs;
using Needs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.Rendering;
using UnityEngine.UI;
using StructureBehavior;
using ZoneBehaviors;

public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, IDebuffModuleOwner<FamilyDebuffType>
{
    #region RESOURCE PROVISIONING AND RESERVATION
    /// <summary>
    /// Returns the remainingCurrentDaySellDict object itself, not a copy, so a caller that changes
    /// the result changes this organization's remaining offer.
    /// </summary>
    public Dictionary<ResourceName, int> GetOfferedResources()
    {
        return remainingCurrentDaySellDict;
    }
    /// <summary>
    /// Removes every delivery contract, collection contract and current service fee keyed by the
    /// departed organization. Only a delivery contract is carried over: its resources and storage
    /// flag are used to create a new contract with the ruling family.
    /// </summary>
    private void OnNPCFamilyDiedOrLeftMap(ActiveOrganization activeOrganization)
    {
        if (deliveryContracts.ContainsKey(activeOrganization)) {
            DeliveryContract deliveryContract = deliveryContracts[activeOrganization];
            deliveryContracts.Remove(activeOrganization);
            
            //Redirect the remaining contracted deliveries to the ruling family.
            if (activeOrganization != PlayerManager.instance.rulingActiveOrganization && organizationType != OrganizationType.Delivery) {
                CreateDeliveryContract(
                    PlayerManager.instance.rulingActiveOrganization,
                    deliveryContract.deliveryResources,
                    deliveryContract.isDeliverdToStorages
                );
            }
        }
        // Collection contracts are only dropped; nothing is redirected for them.
        if (collectionContracts.ContainsKey(activeOrganization)) {
            CollectionContract collectionContract = collectionContracts[activeOrganization];
            collectionContracts.Remove(activeOrganization);
        }
        // Both sides are notified: listeners on this organization's fees and listeners on the
        // departed organization's debt.
        if (currentServiceFees.ContainsKey(activeOrganization)) {
            currentServiceFees.Remove(activeOrganization);
            OnServiceFeeUpdated.Invoke(this);
            activeOrganization.OnServiceDebtUpdated.Invoke(activeOrganization);
        }
    }
    /// <summary>
    /// This is the fixed offer for the current day, while GetOfferedResources returns the remaining
    /// amount.
    /// </summary>
    public Dictionary<ResourceName, int> GetCurrentDayOfferedResources()
    {
        return fixedCurrentDaySellDict;
    }
    #endregion RESOURCE PROVISIONING AND RESERVATION
    /// <summary>
    /// An Eat need value of 0.99 or more counts as starving. With no family members, this returns
    /// false.
    /// </summary>
    private bool AnyMemberStarving()
    {
        foreach (ActiveNPC activeNpc in activeFamilyMembers) {
            if (activeNpc.AIAgent.needs[AgentNeedName.Eat].GetValue() >= 0.99f) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Runs each morning. A player-controlled artisan family whose normalized relationship with the
    /// ruling organization has dropped to about zero (0.0001 or less) posts a notification and
    /// triggers leaving. Otherwise a self-owned family leaves if any member is starving. Fees
    /// accumulated since the last morning are then moved into the current fees.
    /// </summary>
    public void OnMorningTick(uint days, uint deltaDays)
    {
        
        if (IsControlledByPlayer() && worldOrganization.IsArtisanFamilyBusiness()) {
            WorldOrganization rulingOrg = PlayerManager.instance.GetWorldRulingOrganization();
            uint cachedWorldTime = GameManager.instance.GetWorldTime();
            float relationshipWithPlayerArtisanFamily = worldOrganization.GetFamilyRelationshipNormalized(rulingOrg);
            if (rulingOrg != null && relationshipWithPlayerArtisanFamily <= 0.0001f) {
                NotificationManager.instance.TriggerNotification(
                    NotificationName.ArtisanFamilyLeftVillage,
                    NotificationContextTypeName.Default,
                    null,
                    new List<INotificationTarget> {this}
                );
                NPCManager.instance.TriggerNobleFamilyDecideToLeave(this);
            }
        }
        else if (organizationOwner == OrganizationOwner.Self && AnyMemberStarving()){
            decidedToLeaveVillage = true;
        }

        //Accumulate the service fees collected for tomorrow
        foreach (KeyValuePair<ActiveOrganization, int> keyValuePair in tomorrowAccumulatedServiceFees) {
            if (!currentServiceFees.ContainsKey(keyValuePair.Key)) {
                currentServiceFees.Add(keyValuePair.Key, keyValuePair.Value);
            } else {
                currentServiceFees[keyValuePair.Key] += keyValuePair.Value;
            }
            keyValuePair.Key.OnServiceDebtUpdated.Invoke(keyValuePair.Key);
        }
        // Clearing after the merge stops the same fees from being added again the next morning.
        // OnServiceFeeUpdated fires every morning, even when nothing was merged.
        tomorrowAccumulatedServiceFees.Clear();
        OnServiceFeeUpdated.Invoke(this);
    }
    public bool IsClergyOrganization()
    {
        return worldOrganization.IsClergyOrganization();
    }
    
    /// <summary>
    /// A family counts as a construction family if it can build either the Woodworking tier or the
    /// Architect tier.
    /// </summary>
    public bool IsConstructionFamily()
    {
        return CanBuildBuildableTier(BuildableTierName.Woodworking) || CanBuildBuildableTier(BuildableTierName.Architect);
    }
    
    public bool IsArtisanFamilyBusiness()
    {
        return worldOrganization.IsArtisanFamilyBusiness();
    }
    
    /// <summary>
    /// Runs hourly and can only set decidedToLeaveVillage, never clear it. A delivery family with
    /// no contracts left leaves once no member is delivering. A self-owned family leaves when any
    /// member's StableTemperature need reaches the body-temperature debuff threshold. An adoption
    /// caretaker's stay is ended once it runs too long.
    /// </summary>
    private void OnHourTick(uint hour, uint deltaHours)
    {
        if (!decidedToLeaveVillage 
            && organizationType == OrganizationType.Delivery 
            && deliveryContracts.Count == 0)
        {
            // Both the current goal and the goal being planned are checked, so a member who is
            // still planning a delivery keeps the family from leaving.
            bool anyOfTheFamilyMemberIsWorkingOnIt = false;
            foreach (ActiveNPC familyMember in activeFamilyMembers) {
                if (familyMember.AIAgent.currentGoal is GDeliverDeliveryContracts
                    || (familyMember.AIAgent.planningGoal != null && familyMember.AIAgent.planningGoal.goal is GDeliverDeliveryContracts)) {
                    anyOfTheFamilyMemberIsWorkingOnIt = true;
                    break;
                }
            }
            if (anyOfTheFamilyMemberIsWorkingOnIt == false) {
                decidedToLeaveVillage = true;
            }
        }
        
        // This check is skipped once leaving is already decided, and the loop stops at the first
        // member over the threshold.
        if (organizationOwner == OrganizationOwner.Self && !decidedToLeaveVillage) {
            foreach (ActiveNPC activeNpc in activeFamilyMembers) {
                StableTemperatureAgentNeedDefinition temperatureAgentNeedDefinition = activeNpc.AIAgent.needs[AgentNeedName.StableTemperature].GetNeedDefinition() as StableTemperatureAgentNeedDefinition;
                if (activeNpc.AIAgent.needs[AgentNeedName.StableTemperature].GetValue() >= temperatureAgentNeedDefinition.bodyTempDebuffThreshold) {
                    decidedToLeaveVillage = true;
                    break;
                }
            }
        }
        
        //Handle adoption child caretaker behavior
        if (organizationType == OrganizationType.Adoption && worldOrganization.adoptionTargetNPC != null) {
            // deltaHours is added rather than 1, so ticks that cover several hours still count in
            // full.
            adoptionDeliveryPassedHours += deltaHours;

            //End the caretaker stay when the maximum amount of caretaker hours have passed
            if (adoptionDeliveryPassedHours >= NPCManager.instance.npcData.adoptionCaretakerMaxStayHoursLength) {
                //If someone is handing over the child, then don't interrupt them.
                bool someoneIsHandingOverTheChild = false;
                foreach (ActiveNPC familyMember in activeFamilyMembers) {
                    if (familyMember.AIAgent.currentGoal is GHandOverChild || 
                        (familyMember.AIAgent.planningGoal != null && familyMember.AIAgent.planningGoal.goal is GHandOverChild)) {
                        someoneIsHandingOverTheChild = true;
                        break;
                    }
                }
                //If no one is handing over the child at the moment, then interrupt all family members and forcefully end the child caretaker promise.
                if (someoneIsHandingOverTheChild == false) {
                    // Clearing adoptionTargetNPC is what stops this block from running on later
                    // ticks; the hour counter itself is not reset here.
                    foreach (ActiveNPC familyMember in activeFamilyMembers) {
                        familyMember.AIAgent.InterruptCurrentPlan();
                    }
                    worldOrganization.adoptionTargetNPC = null;
                }
            }
        }
    }
    /// <summary>
    /// Concatenates the active members of every work group stored under the given name. A member
    /// returned by two of those groups is added twice.
    /// </summary>
    public List<ActiveNPC> GetActiveMembersInAllWorkGroupsWithName(WorkGroupName workGroupName)
    {
        List<ActiveNPC> resultList = new List<ActiveNPC>();
        foreach (WorkGroup workGroup in worldOrganization.GetWorkGroups()[workGroupName]) {
            resultList.AddRange(workGroup.GetActiveMembers());
        }
        return resultList;
    }
    /// <summary>
    /// Sums the reserved resources of every ticket in availableContracts into a new dictionary.
    /// With no contracts, the result is empty.
    /// </summary>
    public Dictionary<ResourceName, int> GetContractedAvailableResources()
    {
        Dictionary<ResourceName, int> activeContractedResources = new Dictionary<ResourceName, int>();
        foreach (KeyValuePair<IAITargetable,GroundResourceContract> kvp in availableContracts)
        {
            Utils.AccumulateResourcesToDict(activeContractedResources, kvp.Value.ticket.reservedResources);
        }
        return activeContractedResources;
    }

    /// <summary>
    /// Looks the resource up in the total contracted dictionary and returns 0 when it is absent.
    /// </summary>
    public int GetContractedAmountOfResource(ResourceName res)
    {
        Dictionary<ResourceName, int> totalContracted = GetTotalContractedResourceDict();
        if (totalContracted.ContainsKey(res)) {
            return totalContracted[res];
        }
        return 0;
    }
    /// <summary>
    /// Keeps the back-reference in step with this field. Passing null clears the current base
    /// organization's activeOrganization before the field is dropped, and a non-null value is
    /// pointed at this organization.
    /// </summary>
    public void SetBaseOrganization(BaseOrganization baseOrganization)
    {
        if (baseOrganization == null) {
            this.baseOrganization.activeOrganization = null;
        }
        else {
            baseOrganization.activeOrganization = this;
        }
        this.baseOrganization = baseOrganization;
    }

    /// <summary>
    /// Mirrors SetBaseOrganization for the world organization: null detaches the current one, and a
    /// non-null value gets its activeOrganization set to this.
    /// </summary>
    public void SetWorldOrganization(WorldOrganization worldOrganization)
    {
        if (worldOrganization == null) {
            this.worldOrganization.activeOrganization = null;
        }
        else {
            worldOrganization.activeOrganization = this;            
        }
        this.worldOrganization = worldOrganization;

    }

    /// <summary>
    /// Records the last crime against the family, its criminal and the current world time. The
    /// debuff and the opposition check only follow for a player-controlled family business whose
    /// crime definition is found and marked as serious.
    /// </summary>
    public void SetLastCriminalActAgainstFamily(CriminalActDefinition lastTargetCriminalAct, BaseNPC criminal)
    {
        lastFamilyTargetedCriminalAct = lastTargetCriminalAct.criminalActName;
        lastFamilyTargetedCriminal = criminal;
        lastFamilyTargetCriminalActTimestamp = GameManager.instance.GetWorldTime();
        CriminalActDefinition cad;
        if (IsControlledByPlayer() && worldOrganization.IsFamilyBusiness() && NPCManager.instance.criminalActDefinitions.TryGetValue(lastFamilyTargetedCriminalAct, out cad) && cad.isSeriousCrime == true) {
            debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(FamilyDebuffType.FamilyExperiencedSeriousCrime));
            OppositionManager.instance.TryTriggerJoinOppositionByFamilyDebuffs(this);
        }
    }
    /// <summary>
    /// Returns false when no crime has ever been recorded (Undefined). Otherwise it returns the
    /// negation of WorldTime.TimestampIsDeltaTimeAgo for the stored timestamp and the given window.
    /// </summary>
    public bool HadCrimeAgainstFamilyWithinTime(uint timeToConsiderInSeconds)
    {
        uint worldTime = GameManager.instance.GetWorldTime();
        return lastFamilyTargetedCriminalAct != CriminalActName.Undefined
            && WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastFamilyTargetCriminalActTimestamp, timeToConsiderInSeconds) == false;
    }

    /// <summary>
    /// Returns true when the recorded criminal still has an active NPC whose last prison entry is
    /// earlier than the crime, meaning they have not been jailed since. The null-conditional
    /// returns false when no criminal was recorded.
    /// </summary>
    public bool CrimeAgainstFamilyCriminalIsActiveAndGotAway()
    {
        return lastFamilyTargetedCriminal?.activeNPC != null 
               && lastFamilyTargetedCriminal.activeNPC.GetLastPrisonEnterTimestamp() < lastFamilyTargetCriminalActTimestamp;
    }

    public BaseNPC GetLastCrimeAgainstFamilyCriminal()
    {
        return lastFamilyTargetedCriminal;
    }
    
    /// <summary>
    /// Only an execution of a member of this world organization counts, and only while the family
    /// business is player-controlled or player-owned. Each such death adds another debuff and
    /// another opposition check.
    /// </summary>
    private void OnWorldNPCDeathWithFamily(WorldNPC worldNPC,  AIAgentDamageType damageType)
    {
        if (worldNPC.GetWorldOrganization() == worldOrganization
            && damageType == AIAgentDamageType.Execution
            && IsControlledOrOwnedByPlayer()
            && worldOrganization.IsFamilyBusiness()) {
            debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(FamilyDebuffType.FamilyMemberWasExecuted));
            OppositionManager.instance.TryTriggerJoinOppositionByFamilyDebuffs(this);
        }
    }

    /// <summary>
    /// Returns the net amount: the collected amount minus the delivered amount for this partner and
    /// resource. For example, collecting 10 and delivering 4 gives 6. A missing contract or
    /// resource counts as 0, because TryGetValue leaves the out value at its default.
    /// </summary>
    public int GetAmountOfContractedWithOrganization(ActiveOrganization org, ResourceName res)
    {
        int amountDelivery = 0;
        int amountCollection = 0;
        deliveryContracts.TryGetValue(org, out DeliveryContract deliveryInformation);
        collectionContracts.TryGetValue(org, out CollectionContract collectionInformation);
            
        if (deliveryInformation != null) {
            deliveryInformation.deliveryResources.TryGetValue(res, out amountDelivery);
        }
        if (collectionInformation != null) {
            collectionInformation.collectionResources.TryGetValue(res, out amountCollection);
        }
        return amountCollection - amountDelivery;
    }

    /// <summary>
    /// Adds up the wealth values of non-zone targetables and owned zones. It then subtracts this
    /// season's regular and clergy taxes, valued at current market prices, and adds tax returns.
    /// For example, 100 in targetables plus 50 in zones, less 2 owed grain at price 5, plus returns
    /// of 10, gives 150. The variable wealth holds only the targetable part.
    /// </summary>
    public int CalculateActiveOrganizationWealth()
    {
        int wealth = 0;
        foreach (IAITargetable targetable in nonZoneTargetables) {
            wealth += targetable.GetWealthValue();
        }
        int wealthWithoutTaxes = wealth;
        foreach (Zone zone in allOwnedZones) {
            wealthWithoutTaxes += zone.GetWealth();
        }
        foreach(KeyValuePair<ResourceName, int> keyValuePair in taxesToPayThisSeason) {
            wealthWithoutTaxes -= MarketManager.instance.GetMarketPrice(keyValuePair.Key)*keyValuePair.Value;
        }
        foreach(KeyValuePair<ResourceName, int> keyValuePair in clergyTaxesToPayThisSeason) {
            wealthWithoutTaxes -= MarketManager.instance.GetMarketPrice(keyValuePair.Key)*keyValuePair.Value;
        }
        wealthWithoutTaxes += taxReturnsThisSeason;
        return wealthWithoutTaxes;
    }

    /// <summary>
    /// Sorts ascending by squared grid distance to the warehouse pivot, so the nearest loading site
    /// comes first. With zero warehouses or more than one, the list order is left as it is.
    /// </summary>
    public void SortLoadingSites()
    {
        List<Zone> zoneList = GetOwnedZones(ZoneName.Warehouse);
        if (zoneList.Count == 1) {
            Vector3Int checkPos = zoneList[0].zonePivot;
            loadingSites.Sort((LoadingSiteBehavior objA, LoadingSiteBehavior objB) =>
            {
                int distA = (checkPos - objA.GetStructure().GetPosInGrid()).sqrMagnitude;
                int distB = (checkPos - objB.GetStructure().GetPosInGrid()).sqrMagnitude;
                return distA - distB;
            });
        }
    }

    /// <summary>
    /// Only the ruling organization hands out deliveries. Each delivery without a site takes the
    /// first site in list order that can reserve one, which is nearest-first after
    /// SortLoadingSites. The method returns at the first delivery no site accepts, so later
    /// unreserved deliveries wait for another call.
    /// </summary>
    public void DistributeActiveDeliveries()
    {
        if (!IsRulingOrganization()) {
            return;
        }

        foreach (Delivery activeDelivery in worldOrganization.activeDeliveries) {
            if (activeDelivery.reservedSite == null) {
                bool deliveryReserved = false;
                foreach (LoadingSiteBehavior loadingSite in loadingSites) {
                    if (loadingSite.CanReserveDelivery()) {
                        loadingSite.ReserveDelivery(activeDelivery);
                        deliveryReserved = true;
                        break;
                    }
                }
                if (!deliveryReserved) {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Non-ruling organizations always report 0 free loading sites.
    /// </summary>
    public int GetAmountOfFreeLoadingSites()
    {
        if (!IsRulingOrganization()) {
            return 0;
        }
        int count = 0;
        foreach (LoadingSiteBehavior loadingSite in loadingSites) {
            if (loadingSite.CanReserveDelivery()) {
                count++;
            }
        }
        return count;
    }

    public void TryAssignAllAnimals()
    {
        // The loop runs over a copy of the keys, so changes to activeAnimalMemberDict during
        // assignment do not break it.
        foreach (AnimalName animalName in activeAnimalMemberDict.Keys.ToArray()) {
            TryAssignAnimals(animalName);
        }
    }
    public void TryAssignAnimals(AnimalName animalName)
    {
        List<Zone> zonesToAssignAnimalsTo = new List<Zone>();
        List<Zone> butcherZonesToAssignAnimalsTo = new List<Zone>();
        List<Zone> butcherZonesToAssignActiveAnimalsTo = new List<Zone>();
        // Zones without an IAnimalZone behavior are ignored. Every butchery is a fallback target,
        // but only butcheries with priorities receive butcherable animals directly.
        for (int i = 0; i < allOwnedZones.Count; i++) {
            IAnimalZone animalZone = allOwnedZones[i].GetZoneBehaviour() as IAnimalZone;
            if (animalZone != null) {
                if (animalZone is ButcheryBehavior) {
                    butcherZonesToAssignAnimalsTo.Add(allOwnedZones[i]);
                    if (((ButcheryBehavior) animalZone).HasPriorities()) {
                        butcherZonesToAssignActiveAnimalsTo.Add(allOwnedZones[i]);
                    }
                }
                else {
                    zonesToAssignAnimalsTo.Add(allOwnedZones[i]);
                }
            }
        }

        // If there are no animal zones of either kind, every animal keeps its current zone.
        if (zonesToAssignAnimalsTo.Count == 0 && butcherZonesToAssignAnimalsTo.Count == 0) {
            //All animal building have been destroyed
            return;
        }

        uint worldTime = GameManager.instance.GetWorldTime();

        if (activeAnimalMemberDict.ContainsKey(animalName)) {
            List<ActiveAnimal> allActiveAnimals = activeAnimalMemberDict[animalName];
            AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);

            List<ActiveAnimal> activeAnimalsWithoutZone = new List<ActiveAnimal>();
            // Only animals with no zone at all are placed in this first pass.
            foreach (ActiveAnimal activeAnimal in allActiveAnimals) {
                if (activeAnimal.GetZone() == null) {
                    activeAnimalsWithoutZone.Add(activeAnimal);
                }
            }

            AnimalUtils.GetAnimalMaleFemaleList(activeAnimalsWithoutZone, out List<ActiveAnimal> animalsToAssignM, out List<ActiveAnimal> animalsToAssignF);

            // The first call passes true, so animals that are only available for butchering
            // neither fill slots nor count toward a zone's current population.
            TryAssignAnimalsToLocationOrLeastZone(animalsToAssignM, animalsToAssignF, zonesToAssignAnimalsTo, animalName, true);
            
            //SELLING AND BUTCHERING
            TryAssignButcherableAnimalsToButcheryZone(animalsToAssignM, animalsToAssignF, butcherZonesToAssignActiveAnimalsTo);

            // When at least one normal zone exists, this call places every remaining animal. The
            // butchery call on the next line therefore only does work when there are no normal
            // zones.
            TryAssignAnimalsByClosestZone(animalsToAssignM, animalsToAssignF, zonesToAssignAnimalsTo, animalName, true);
            TryAssignAnimalsByClosestZone(animalsToAssignM, animalsToAssignF, butcherZonesToAssignAnimalsTo, animalName, false);

            // Vector2Int x is used as the female target and y as the male target. For example, a
            // target of (4,1) in a zone holding 6 females and 1 male marks 2 females as excess,
            // chosen by AnimalUtils.AddByOldestOfAnimalList.
            List<ActiveAnimal> animalsInExcessOfWantedDistributionM = new List<ActiveAnimal>();
            List<ActiveAnimal> animalsInExcessOfWantedDistributionF = new List<ActiveAnimal>();
            foreach (Zone zone in zonesToAssignAnimalsTo) {
                IAnimalZone animalZone = zone.GetZoneBehaviour() as IAnimalZone;
                Vector2Int wantedDistribution = animalAsset.GetTargetFemaleToMaleDistribution(animalZone.GetMaxInZone(animalName));
                AnimalUtils.GetAnimalMaleFemaleList(animalZone.GetAnimalsInZone(animalName), out List<ActiveAnimal> zoneAnimalsM, out List<ActiveAnimal> zoneAnimalsF);
                int animalFDiff = zoneAnimalsF.Count - wantedDistribution.x;
                if (animalFDiff > 0) {
                    AnimalUtils.AddByOldestOfAnimalList(worldTime, zoneAnimalsF, animalsInExcessOfWantedDistributionF, animalFDiff);
                }
                int animalMDiff = zoneAnimalsM.Count - wantedDistribution.y;
                if (animalMDiff > 0) {
                    AnimalUtils.AddByOldestOfAnimalList(worldTime, zoneAnimalsM, animalsInExcessOfWantedDistributionM, animalMDiff);
                }
            }

            // Excess animals stay in their current zones until they are moved, so they still count
            // toward those zones' populations while missing slots are worked out.
            TryAssignAnimalsToLocationOrLeastZone(animalsInExcessOfWantedDistributionM, animalsInExcessOfWantedDistributionF, zonesToAssignAnimalsTo, animalName, false);
            TryAssignButcherableAnimalsToButcheryZone(animalsInExcessOfWantedDistributionM, animalsInExcessOfWantedDistributionF, butcherZonesToAssignActiveAnimalsTo);

            TryAssignAnimalsByClosestZone(animalsInExcessOfWantedDistributionM, animalsInExcessOfWantedDistributionF, zonesToAssignAnimalsTo, animalName, true);
            TryAssignAnimalsByClosestZone(animalsInExcessOfWantedDistributionM, animalsInExcessOfWantedDistributionF, butcherZonesToAssignAnimalsTo, animalName, false);
            
            // In this last pass, every animal of this kind already in any butchery is
            // reconsidered.
            List<ActiveAnimal> allAnimalsInButcherAnimalZoneM = new List<ActiveAnimal>();
            foreach (Zone butcherZone in butcherZonesToAssignAnimalsTo) {
                IAnimalZone animalZone = butcherZone.GetZoneBehaviour() as IAnimalZone;
                allAnimalsInButcherAnimalZoneM.AddRange(animalZone.GetAnimalsInZone(animalName));
            }
            AnimalUtils.GetAnimalMaleFemaleList(allAnimalsInButcherAnimalZoneM, out List<ActiveAnimal> allAnimalsInButcherAnimalZoneM2, out List<ActiveAnimal> allAnimalsInButcherAnimalZoneF2);
            
            // With limit false, animals that are only available for butchering can also be moved
            // out of butcheries into normal zones that are short of animals.
            TryAssignAnimalsToLocationOrLeastZone(allAnimalsInButcherAnimalZoneM2, allAnimalsInButcherAnimalZoneF2, zonesToAssignAnimalsTo, animalName, false);
            TryAssignButcherableAnimalsToButcheryZone(allAnimalsInButcherAnimalZoneM2, allAnimalsInButcherAnimalZoneF2, butcherZonesToAssignActiveAnimalsTo);

            // When a normal zone exists, every animal not placed by the two calls above is moved
            // into one. Butcheries then keep only the animals of this kind that the butchery step
            // placed there.
            TryAssignAnimalsByClosestZone(allAnimalsInButcherAnimalZoneM2, allAnimalsInButcherAnimalZoneF2, zonesToAssignAnimalsTo, animalName, true);
        }
    }
    private void TryAssignAnimalsToLocationOrLeastZone(List<ActiveAnimal> animalsToAssignM, List<ActiveAnimal> animalsToAssignF, List<Zone> zonesToAssignTo, AnimalName animalName, bool limitToBelowOnlyButcherableSoldAge)
    {
        uint worldTime = GameManager.instance.GetWorldTime();
        // Both lists are sorted by ascending age in days, so the youngest animals fill missing
        // slots first.
        animalsToAssignM.Sort((ActiveAnimal animalA, ActiveAnimal animalB) => (int)(WorldTime.GetAgeInDays(worldTime, animalA.baseAnimal.birthTime) - WorldTime.GetAgeInDays(worldTime, animalB.baseAnimal.birthTime)));
        animalsToAssignF.Sort((ActiveAnimal animalA, ActiveAnimal animalB) => (int)(WorldTime.GetAgeInDays(worldTime, animalA.baseAnimal.birthTime) - WorldTime.GetAgeInDays(worldTime, animalB.baseAnimal.birthTime)));

        List<AnimalZoneDistributionData> mList = new List<AnimalZoneDistributionData>();
        List<AnimalZoneDistributionData> fList = new List<AnimalZoneDistributionData>();
            
        foreach (Zone zone in zonesToAssignTo) {
            IAnimalZone animalZone = zone.GetZoneBehaviour() as IAnimalZone; 
            int animalMax = animalZone.GetMaxInZone(animalName);
            Vector2Int targetDistribution = AnimalManager.instance.GetAnimalAsset(animalName).GetTargetFemaleToMaleDistribution(animalMax);
            int targetF = targetDistribution.x;
            int targetM = targetDistribution.y;
            int posF = 0;
            int posM = 0;
            
            // When the limit is on, animals that are only available for butchering are left out of
            // the count, so their zone looks short and can take a replacement.
            foreach (ActiveAnimal activeAnimal in animalZone.GetAnimalsInZone(animalName)) {
                if (!limitToBelowOnlyButcherableSoldAge || !activeAnimal.AvailableOnlyForButchering()) {
                    if (activeAnimal.baseAnimal.gender == Gender.Female) {
                        posF++;
                    }
                    else {
                        posM++;
                    }
                }
            }

            // Only zones below target get an entry. For example, a target of (4,1) with 2 females
            // and 1 male present adds a female entry with missing 2 and no male entry.
            if (posF < targetF) {
                fList.Add(new AnimalZoneDistributionData() {
                    zone = zone,
                    animalZone = animalZone,
                    centerPos = zone.zonePivot,
                    missing = targetF-posF,
                });
            }
            if (posM < targetM) {
                mList.Add(new AnimalZoneDistributionData() {
                    zone = zone,
                    animalZone = animalZone,
                    centerPos = zone.zonePivot,
                    missing = targetM - posM,
                });
            }
        }

        AssignAnimalsToLocationOrLeastZoneByDistributionData(animalsToAssignM, mList, limitToBelowOnlyButcherableSoldAge);
        AssignAnimalsToLocationOrLeastZoneByDistributionData(animalsToAssignF, fList, limitToBelowOnlyButcherableSoldAge);
    }
    /// <summary>
    /// The method hands out slots one animal at a time and stops as soon as no entry is left.
    /// Animals it does not reach stay in the list for the caller's next step.
    /// </summary>
    private void AssignAnimalsToLocationOrLeastZoneByDistributionData(List<ActiveAnimal> animalsToAssign, List<AnimalZoneDistributionData> animalZoneDistributionData, bool limitToBelowOnlyButcherableSoldAge)
    {
        for (int activeAnimalI = 0; activeAnimalI < animalsToAssign.Count; activeAnimalI++) {
            if (animalZoneDistributionData.Count == 0) {
                return;
            }
            ActiveAnimal activeAnimal = animalsToAssign[activeAnimalI];
            // These animals are skipped but left in the list, so later butchery or closest-zone
            // steps can still take them.
            if (limitToBelowOnlyButcherableSoldAge && activeAnimal.AvailableOnlyForButchering()) {
                continue;
            }
            // The index is stepped back after the removal so the next animal, which has shifted
            // into this index, is not skipped.
            animalsToAssign.RemoveAt(activeAnimalI);
            activeAnimalI--;
            Vector3Int pos = activeAnimal.GetPosInGrid();
            Zone activeAnimalZone = null;
            // The animal's zone is read from the map tile it stands on, not from GetZone, so a
            // zone it is merely standing inside can be kept.
            if (WorldManager.IsWithinMapBoundaries(pos)) {
                activeAnimalZone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            }

            // The pick follows this order: the zone the animal stands in, if it still has a slot;
            // otherwise the entry with the most missing; on a tie, the nearer pivot, with exact
            // distance ties going to the later entry.
            AnimalZoneDistributionData selectedData = animalZoneDistributionData[0];
            if (activeAnimalZone != selectedData.zone) {
                for (int zoneI = 1; zoneI < animalZoneDistributionData.Count; zoneI++) {
                    AnimalZoneDistributionData otherData = selectedData;
                    AnimalZoneDistributionData nextData = animalZoneDistributionData[zoneI];

                    if (nextData.zone == activeAnimalZone) {
                        selectedData = nextData;
                        break;
                    }
                    if (otherData.missing != nextData.missing) {
                        selectedData = otherData.missing - nextData.missing > 0 ? otherData : nextData;
                    }
                    else {
                        int dis = (otherData.centerPos - pos).sqrMagnitude;
                        selectedData = (nextData.centerPos - pos).sqrMagnitude - dis > 0 ? otherData : nextData;
                    }
                }
            }

            Zone lastZone = activeAnimal.GetZone();
            if (lastZone != null) {
                ((IAnimalZone)lastZone.GetZoneBehaviour()).RemoveAnimal(activeAnimal);
            }
            selectedData.animalZone.AddAnimal(activeAnimal);
            // The chosen entry's missing count drops by one, and the entry is removed once it
            // reads zero, so a full zone is never picked again.
            selectedData.missing--;

            if (selectedData.missing == 0) {
                animalZoneDistributionData.Remove(selectedData);
            }
        }
    }
        
    private void TryAssignButcherableAnimalsToButcheryZone(List<ActiveAnimal> animalsToAssignM, List<ActiveAnimal> animalsToAssignF, List<Zone> activeButcherAnimalZones)
    {
        // Males are placed before females, so the male placements already count when females
        // compare zone populations.
        TryAssignButcherableAnimalsToZone(animalsToAssignM, activeButcherAnimalZones);
        TryAssignButcherableAnimalsToZone(animalsToAssignF, activeButcherAnimalZones);
    }
    /// <summary>
    /// Each animal that AvailableForButchering accepts goes to the zone with the fewest animals of
    /// any kind, with ties going to the earliest zone. All other animals stay in the list.
    /// </summary>
    private void TryAssignButcherableAnimalsToZone(List<ActiveAnimal> animalsToAssign, List<Zone> activeButcherAnimalZones)
    {
        if (activeButcherAnimalZones.Count == 0) {
            return;
        }
        for (int i = 0; i < animalsToAssign.Count; i++) {
            ActiveAnimal activeAnimal = animalsToAssign[i];
            if (activeAnimal.AvailableForButchering()) {
                Zone selectedZone = activeButcherAnimalZones[0];
                // The count is read again for every animal, so animals added earlier in this loop
                // spread across the zones.
                int numAnimals = (selectedZone.GetZoneBehaviour() as IAnimalZone).GetNumAnimalsInZone();
                for (int j = 1; j < activeButcherAnimalZones.Count; j++) {
                    Zone newZone = activeButcherAnimalZones[j];
                    int newNumAnimals = (newZone.GetZoneBehaviour() as IAnimalZone).GetNumAnimalsInZone();
                    if (newNumAnimals < numAnimals) {
                        selectedZone = newZone;
                        numAnimals = newNumAnimals;
                    }
                }
                Zone lastZone = activeAnimal.GetZone();
                if (lastZone != null) {
                    ((IAnimalZone)lastZone.GetZoneBehaviour()).RemoveAnimal(activeAnimal);
                }
                (selectedZone.GetZoneBehaviour() as IAnimalZone).AddAnimal(activeAnimal);
                animalsToAssign.RemoveAt(i);
                i--;
            }
        }
    }
        
    private void TryAssignAnimalsByClosestZone(List<ActiveAnimal> animalsM, List<ActiveAnimal> animalsF, List<Zone> animalZones, AnimalName animalName, bool prioritizeZonePriority)
    {
        TryAssignAnimalsByClosestZone(animalsM, animalZones, animalName, prioritizeZonePriority);
        TryAssignAnimalsByClosestZone(animalsF, animalZones, animalName, prioritizeZonePriority);
    }

    private void TryAssignAnimalsByClosestZone(List<ActiveAnimal> animalsToAssign, List<Zone> animalZones, AnimalName animalName, bool prioritizeZonePriority)
    {
        if (animalZones.Count == 0) {
            return;
        }
        // The i-- and i++ cancel out, so i stays at 0 and every animal is removed in turn. When at
        // least one zone exists, the list always ends up empty.
        for (int i = 0; i < animalsToAssign.Count; i--, i++) {
            ActiveAnimal activeAnimal = animalsToAssign[i];
            Vector3Int pos = activeAnimal.GetPosInGrid();
            Zone activeAnimalZone = null;
            if (WorldManager.IsWithinMapBoundaries(pos)) {
                activeAnimalZone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            }
            Zone firstZone = animalZones[0];
            IAnimalZone animalZone = firstZone.GetZoneBehaviour() as IAnimalZone; 
            // When prioritizeZonePriority is false, both priority flags are false, so only
            // standing in the zone and distance decide.
            AnimalClosestZoneSortData bestData = new AnimalClosestZoneSortData {
                zone = firstZone,
                distance = (pos - firstZone.zonePivot).sqrMagnitude,
                isInZone = firstZone == activeAnimalZone,
                canBePrioritized = prioritizeZonePriority && animalZone.GetAnimalZone().AnimalCanBePrioritizedInZone(animalName),
                isPrioritized = prioritizeZonePriority && animalZone.GetAnimalZone().IsAnimalPrioritizedInZone(animalName),
            };

            // The scan is skipped only when the first zone both contains the animal's tile and
            // prioritizes this animal.
            if (bestData.isInZone == false || bestData.isPrioritized == false) {
                for (int j = 1; j < animalZones.Count; j++) {
                    Zone newZone = animalZones[j];
                    animalZone = newZone.GetZoneBehaviour() as IAnimalZone; 
                    AnimalClosestZoneSortData newData = new AnimalClosestZoneSortData {
                        zone = newZone,
                        distance = (pos - newZone.zonePivot).sqrMagnitude,
                        isInZone = newZone == activeAnimalZone,
                        canBePrioritized = prioritizeZonePriority && animalZone.GetAnimalZone().AnimalCanBePrioritizedInZone(animalName),
                        isPrioritized = prioritizeZonePriority && animalZone.GetAnimalZone().IsAnimalPrioritizedInZone(animalName),
                    };
                    if (IsBetterZoneOption(bestData, newData)) {
                        bestData = newData;
                    }
                }
            }

            Zone lastZone = activeAnimal.GetZone();
            if (lastZone != null) {
                ((IAnimalZone)lastZone.GetZoneBehaviour()).RemoveAnimal(activeAnimal);
            }
            (bestData.zone.GetZoneBehaviour() as IAnimalZone).AddAnimal(activeAnimal);
            animalsToAssign.RemoveAt(i);
        }
    }
    /// <summary>
    /// Ranks zones in this order: prioritized, then able to be prioritized, then containing the
    /// animal's tile, then strictly smaller squared distance. For example, a prioritized zone 100
    /// away beats an unprioritized zone the animal stands in. On a full tie, the earlier zone is
    /// kept.
    /// </summary>
    private bool IsBetterZoneOption(AnimalClosestZoneSortData bestData, AnimalClosestZoneSortData newData)
    {
        if (newData.isPrioritized != bestData.isPrioritized) {
            return newData.isPrioritized;
        }
        if (newData.canBePrioritized != bestData.canBePrioritized) {
            return newData.canBePrioritized;
        }
        if (newData.isInZone != bestData.isInZone) {
            return newData.isInZone;
        }
        return newData.distance < bestData.distance;
    }

    public ActiveNPC GetActiveBishop()
    {
        return GetActiveHeadOfOrganization();
    }

    /// <summary>
    /// Returns the mean of the stored attendance fractions, or 0 when none have been stored.
    /// </summary>
    private float GetAverageSundayServiceAttendance()
    {
        if (previousSundayServiceAttendence.Count == 0) {
            return 0f;
        }
        float average = 0f;
        foreach (float psa in previousSundayServiceAttendence) {
            average += psa;
        }
        return average / previousSundayServiceAttendence.Count;
    }

    /// <summary>
    /// Counting clears each member's attended flag, so a second call in the same week records 0.
    /// For example, 2 of 5 members gives 0.4. The history is trimmed to 3 entries before adding, so
    /// it holds at most 4. With no members the fraction is 0, which avoids a division by zero.
    /// </summary>
    public void UpdateSundayServiceAttendance()
    {
        int currentAttendeceAmount = 0;
        foreach (ActiveNPC activeNpc in activeFamilyMembers) {
            if (activeNpc.GetAndClearAttendedSundayService()) {
                currentAttendeceAmount++;
            }
        }
        float currentAttendancePercentage = currentAttendeceAmount > 0 ? currentAttendeceAmount / (float)activeFamilyMembers.Count : 0f;
        while (previousSundayServiceAttendence.Count > 3) {
            previousSundayServiceAttendence.RemoveAt(0);
        }
        previousSundayServiceAttendence.Add(currentAttendancePercentage);

        // This stores the raw headcount, not the fraction added to the history.
        tempLastSundayServiceAttendence = currentAttendeceAmount;
    }

    public int GetTempLastSundayServiceAttendance()
    {
        return tempLastSundayServiceAttendence;
    }

    #region Caravan Reasources
    /// <summary>
    /// A missing store or storage is written as ID -1.
    /// </summary>
    private NPCFamilyCaravanSaveData CaravanSerialize()
    {
        NPCFamilyCaravanSaveData nPCFamilyCaravanSaveData = new NPCFamilyCaravanSaveData();
        nPCFamilyCaravanSaveData.caravanFamilyState = (int)caravanFamilyState;

        if (caravanStore != null) {
            nPCFamilyCaravanSaveData.caravanStoreStructureID = caravanStore.GetStructure().GetNumID();
        }
        else {
            nPCFamilyCaravanSaveData.caravanStoreStructureID = -1;
        }
        if (caravanStorage != null) {
            nPCFamilyCaravanSaveData.caravanStorageStructureID = caravanStorage.GetStructure().GetNumID();
        }
        else {
            nPCFamilyCaravanSaveData.caravanStorageStructureID = -1;
        }
        
        nPCFamilyCaravanSaveData.soldAnyLastDay = soldAnyLastDay;
        nPCFamilyCaravanSaveData.caravanDaysStayed = caravanDaysStayed;
        nPCFamilyCaravanSaveData.caravanDaysPurchasing = caravanDaysPurchasing;
        return nPCFamilyCaravanSaveData;
    }
    /// <summary>
    /// Only plain values are restored here. Structure references are resolved later in
    /// CaravanBindSaveData.
    /// </summary>
    private void CaravanLoadSaveData(NPCFamilyCaravanSaveData saveData)
    {
        if (saveData == null) {
            return;
        }
        caravanFamilyState = (CaravanFamilyState)saveData.caravanFamilyState;
        soldAnyLastDay = saveData.soldAnyLastDay;
        caravanDaysStayed = saveData.caravanDaysStayed;
        caravanDaysPurchasing = saveData.caravanDaysPurchasing;
    }
    private void CaravanBindSaveData(NPCFamilyCaravanSaveData saveData)
    {
        if (saveData == null) {
            return;
        }
        // Only IDs above 0 are looked up, so -1 and 0 leave the field unset. A structure whose
        // behavior is not of the expected type also leaves the field null.
        if (saveData.caravanStorageStructureID > 0) {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(saveData.caravanStorageStructureID);
            if (structure != null) {
                caravanStorage = structure.GetStructureBehavior() as CaravanStorageBehavior;
            }
        }
        if (saveData.caravanStoreStructureID > 0) {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(saveData.caravanStoreStructureID);
            if (structure != null) {
                caravanStore = structure.GetStructureBehavior() as StoreBehavior;
            }
        }
        // If binding left the store or storage missing, this can move the caravan to Collecting
        // right after a load.
        CheckForLeaveCondition();
    }
    private void CaravanAfterLoadingFinished()
    {
        // Tick listeners are only added when the family has members.
        // OnCaravanFamilyLastMemberRemoved removes them again.
        if (familyMembers.Count > 0) {
            GameManager.instance.onDayTick.AddListener(CaravanOnDayTick);
            GameManager.instance.onHourTick.AddListener(CaravanOnHourTick);
        }
    }
    private void OnCaravanFamilyLastMemberRemoved()
    {
        GameManager.instance.onDayTick.RemoveListener(CaravanOnDayTick);
        GameManager.instance.onHourTick.RemoveListener(CaravanOnHourTick);
    }
    /// <summary>
    /// Switches to Collecting when either the storage or the store is missing, unless the caravan
    /// is already Leaving or Collecting.
    /// </summary>
    private void CheckForLeaveCondition()
    {
        if (caravanFamilyState != CaravanFamilyState.Leaving 
            && caravanFamilyState != CaravanFamilyState.Collecting) 
        {
            if (caravanStorage == null || caravanStore == null) {
                ChangeCaravanState(CaravanFamilyState.Collecting);
            }
        }
    }
    #endregion //Caravan Resources
}
