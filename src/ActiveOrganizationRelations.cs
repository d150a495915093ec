/*
 * Keeps a family organization's relations with other organizations and the ruling organization,
 * and the resource bookkeeping behind them. Donations and seizures first cancel against opposite
 * debuffs already on the family: a seizure removes earlier granted entries and a donation removes
 * earlier seized ones. Only what is left over becomes a new debuff. The full market value then
 * changes the relationship. Per-tick non-zone-goal production, consumption and trade feed three
 * dictionaries, which OnDayTickMarket folds into seasonal totals and clears. SocialOnDayTick
 * nudges each relationship by small daily amounts, GetRelativeStatus caches a wealth comparison
 * per world time, and GetMarried moves a partner, and optionally money, between families.
 */
using System.Collections.Generic;
using System.Linq;

using static Logger;

using OdinSerializer;


using UnityEngine;

using static Constants;


public partial class ActiveOrganization : ISerializable, IHasInventory, IResourceReserver, IDBItem, INotificationTarget, Debuffs.IDebuffModuleOwner<Debuffs.FamilyDebuffType> {
    /// <summary>
    /// Adds into the per-tick accumulator; OnDayTickMarket moves these amounts into the seasonal
    /// produced totals and then clears the accumulator.
    /// </summary>
    public void OnNonZoneGoalResourcesProduced(List<ResourceCostTuple> reservedResources) {
        Utils.AccumulateResourcesToDict(nonZoneGoalProducedResources, reservedResources);
    }

    /// <summary>
    /// Consumed amounts are not final here: OnDayTickMarket subtracts whatever was also transacted
    /// for the same resource before counting any of it as seasonal consumption.
    /// </summary>
    public void OnNonZoneGoalResourcesConsumed(Dictionary<ResourceName, int> reservedResources) {
        Utils.AccumulateResourcesToDict(nonZoneGoalConsumedResources, reservedResources);
    }

    /// <summary>
    /// Transacted amounts only serve to reduce the consumed amounts of the same resource in
    /// OnDayTickMarket; they are never added to a seasonal total themselves.
    /// </summary>
    public void OnNonZoneGoalResourcesTransacted(Dictionary<ResourceName, int> transactionAmount) {
        Utils.AccumulateResourcesToDict(nonZoneGoalTransactedResources, transactionAmount);
    }

    /// <summary>
    /// Folds the tick accumulators into the seasonal dictionaries, so it should run after the On*
    /// callbacks of the period it covers.
    /// </summary>
    public void OnDayTickMarket(uint day, uint deltaDays) {
        foreach (KeyValuePair<ResourceName, int> consumedPair in nonZoneGoalConsumedResources) {
            int consumedAmount = consumedPair.Value;
            nonZoneGoalTransactedResources.TryGetValue(consumedPair.Key, out int transactedAmount);
            // Example: 10 consumed and 4 transacted of one resource adds 6 to seasonal
            // consumption; if transacted is 10 or more, nothing is added, so the seasonal value
            // never decreases here.
            int forConsumption = consumedAmount - transactedAmount;
            if (forConsumption > 0) {
                if (nonZoneGoalSeasonalConsumedResources.ContainsKey(consumedPair.Key))
                    nonZoneGoalSeasonalConsumedResources[consumedPair.Key] += forConsumption;
                else
                    nonZoneGoalSeasonalConsumedResources.Add(consumedPair.Key, forConsumption);
            }
        }
        // Production is added in full, with no deduction for transacted amounts.
        foreach (KeyValuePair<ResourceName, int> producedPair in nonZoneGoalProducedResources) {
            if (nonZoneGoalSeasonalProducedResources.ContainsKey(producedPair.Key))
                nonZoneGoalSeasonalProducedResources[producedPair.Key] += producedPair.Value;
            else
                nonZoneGoalSeasonalProducedResources.Add(producedPair.Key, producedPair.Value);
        }

        // All three accumulators are cleared, so a second call with no new callbacks in between
        // adds nothing.
        nonZoneGoalConsumedResources.Clear();
        nonZoneGoalTransactedResources.Clear();
        nonZoneGoalProducedResources.Clear();
    }

    /// <summary>
    /// Returns the raw float maximum, unlike GetWantedResourceStock, which rounds to an int.
    /// </summary>
    public float GetWantedCorpseStock() {
        return corpseStockData.currentMaxAmount;
    }
    public int GetWantedResourceStock(ResourceName resourceName) {
        // familyStockData is indexed by the enum's integer value, so it needs an entry for every
        // resource up to that value; Mathf.RoundToInt rounds halves to even, e.g. 12.5 gives 12.
        return Mathf.RoundToInt(familyStockData[(int) resourceName].currentMaxAmount);
    }

    /// <summary>
    /// Counts corpses across every animal kind; an empty dictionary gives 0.
    /// </summary>
    public int GetCurrentAnimalCorpses() {
        int total = 0;
        foreach (KeyValuePair<AnimalName, List<Corpse>> keyValuePair in animalCorpsesDict) {
            total += keyValuePair.Value.Count;
        }
        return total;
    }
    public uint GetLastSellTimestamp() {
        return lastSellTimestamp;
    }

    /// <summary>
    /// Adds to the running totals of purchases planned from sales; UnregisterPlannedPurchase takes
    /// them back off.
    /// </summary>
    public void RegisterPlannedPurchase(List<ResourceCostTuple> collectedItems) {
        Utils.AccumulateResourcesToDict(plannedPurchaseFromSellDict, collectedItems);
    }

    /// <summary>
    /// Subtracts planned amounts and drops any key that reaches zero or below, e.g. 5 planned minus
    /// 7 removes the key rather than storing -2. Keys that are not present are ignored.
    /// </summary>
    public void UnregisterPlannedPurchase(Dictionary<ResourceName, int> resources) {
        foreach (KeyValuePair<ResourceName, int> item in resources) {
            if (plannedPurchaseFromSellDict.ContainsKey(item.Key)) {
                plannedPurchaseFromSellDict[item.Key] -= item.Value;
                if (plannedPurchaseFromSellDict[item.Key] <= 0)
                    plannedPurchaseFromSellDict.Remove(item.Key);
            }
        }
    }

    /// <summary>
    /// Only deaths from hunger, hyperthermia or hypothermia change anything: a non-ruling family
    /// loses 0.05 relationship with the world ruling organization. Other damage types fall through
    /// with no effect.
    /// </summary>
    public void AddDeathDebuffs(ActiveNPC npc, AIAgentDamageType lastDamageType) {
        switch (lastDamageType) {
            case AIAgentDamageType.Hunger: 
            case AIAgentDamageType.Hyperthermia: 
            case AIAgentDamageType.Hypothermia:
                if (!IsRulingOrganization())
                    worldOrganization.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), -0.05f);
                break;
        }
    }
    /// <summary>
    /// Wraps a single resource into a one-entry list so the list overload handles netting and
    /// valuation.
    /// </summary>
    public void AddDonationBuff(ResourceName resName, int amount) {
        List<ResourceCostTuple> donatedResources = new List<ResourceCostTuple>();
        donatedResources.Add(new ResourceCostTuple(resName, amount));
        AddDonationBuff(donatedResources);
    }
    /// <summary>
    /// Donations made by the ruling organization itself are ignored entirely.
    /// </summary>
    public void AddDonationBuff(List<ResourceCostTuple> donatedResources) {
        if (IsRulingOrganization()) return;

        ActiveOrganization ruling = PlayerManager.instance.GetActiveRulingOrganization();
        // Netting works on a deep copy so the caller's list stays intact; the relationship value
        // below is computed from the original, un-netted list.
        List<ResourceCostTuple> donCalc = Utils.DeepCopyResourceList(donatedResources);
        // Granted-debuff bookkeeping only happens when the active ruling organization reports
        // itself as ruling; the relationship change further down happens either way.
        if (ruling.IsRulingOrganization()) {
            var debDict = debuffModule.GetDebuffDict();
            DeductDonationFromSeizedDebuffs(debDict, donCalc);
            // Whatever the seized debuffs did not absorb is recorded as a new GrantedResources
            // debuff.
            if (donCalc.Count > 0) {
                var newDebFamil = Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.FamilyDebuffType.GrantedResources) as Debuffs.DebuffWithResourceList<Debuffs.FamilyDebuffType>;
                newDebFamil.resourceList = donCalc;
                debuffModule.AddDebuff(newDebFamil);
            }
        }

        // Money counts at face value and every other resource at market price times amount.
        // Example: 3 units priced 20 plus 50 money gives 110.
        int donVal = 0;
        foreach (var donated in donatedResources) {
            int currAmount = donated.second;
            if (donated.first != ResourceName.Money)
                currAmount = MarketManager.instance.GetMarketPrice(donated.first) * donated.second;
            donVal += currAmount;
        }
        worldOrganization.AddDonationRelationshipChange(donVal);
    }
    /// <summary>
    /// An animal donation first tries to cancel one matching seized-animal debuff. Only if none
    /// matches is a granted-animal debuff added, with the animal kind stored as its int value.
    /// </summary>
    public void AddDonationBuff(BaseAnimal donatedAnimalBase) {
        if (IsRulingOrganization()) return;

        var debDict = debuffModule.GetDebuffDict();
        if (!DeductDonationFromSeizedDebuffs(debDict, donatedAnimalBase)) {
            // An animal counts as normal only when it has an active animal that is not within
            // butchering age; a null activeAnimal falls into the butcherable-or-corpse category.
            if (donatedAnimalBase.activeAnimal != null && !donatedAnimalBase.activeAnimal.WithinButcheringAge()) {
                var newDebFamil = Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.FamilyDebuffType>(Debuffs.FamilyDebuffType.GrantedNormalAnimal) as Debuffs.DebuffWithInt<Debuffs.FamilyDebuffType>;
                newDebFamil.value = (int) donatedAnimalBase.animalName;
                debuffModule.AddDebuff(newDebFamil);
            } else {
                var newDebFamil = Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.FamilyDebuffType>(Debuffs.FamilyDebuffType.GrantedButcherableOrCorpseAnimal) as Debuffs.DebuffWithInt<Debuffs.FamilyDebuffType>;
                newDebFamil.value = (int) donatedAnimalBase.animalName;
                debuffModule.AddDebuff(newDebFamil);
            }
        }
        
        // Uses the same normal/butcherable test as above to choose between the offspring price and
        // the butcherable price.
        int donVal = 0;
        if (donatedAnimalBase.activeAnimal != null && !donatedAnimalBase.activeAnimal.WithinButcheringAge())
            donVal = MarketManager.instance.GetOffspringMarketPrice(donatedAnimalBase.animalName);
        else
            donVal = MarketManager.instance.GetButcherableMarketPrice(donatedAnimalBase.animalName);
        worldOrganization.AddDonationRelationshipChange(donVal);
    }
    
    /// <summary>
    /// Cancels granted amounts against SeizedResources debuffs. It iterates a copy of the debuff
    /// list because RemoveDebuff may change the module's list during the loop. Example: a seized
    /// debuff holding wood 5 and a donation of wood 8 removes the wood entry (and the debuff if it
    /// becomes empty) and carries wood 3 on to the next seized debuff.
    /// </summary>
    private void DeductDonationFromSeizedDebuffs(Dictionary<Debuffs.FamilyDebuffType, List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>> debuffDict, List<ResourceCostTuple> grantedDebuffList) {
        if (debuffDict.TryGetValue(Debuffs.FamilyDebuffType.SeizedResources, out var seizedList)) {
            List<Debuffs.Debuff<Debuffs.FamilyDebuffType>> seizedDebuffCopy = new List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>(seizedList);
            for (int s = 0; s < seizedDebuffCopy.Count; ++s) {
                if (seizedDebuffCopy[s] is Debuffs.DebuffWithResourceList<Debuffs.FamilyDebuffType> seizedResourceDebuff) {
                    for (int g = 0; g < grantedDebuffList.Count; ++g) {
                        ResourceCostTuple granted = grantedDebuffList[g];
                        for (int r = 0; r < seizedResourceDebuff.resourceList.Count; ++r) {
                            ResourceCostTuple seizedRes = seizedResourceDebuff.resourceList[r];
                            // Each granted entry is matched against at most one resource entry per
                            // debuff, because both branches below break after the first match.
                            if (grantedDebuffList[g].first == seizedResourceDebuff.resourceList[r].first) {
                                int smallerAmount = Mathf.Min(granted.second, seizedRes.second);
                                seizedRes.second -= smallerAmount;
                                granted.second -= smallerAmount;
                                if (seizedRes.second == 0) {
                                    // RemoveAt(r) is safe here because the loop breaks right
                                    // after, so the index shift skips nothing.
                                    seizedResourceDebuff.resourceList.RemoveAt(r);
                                    if (seizedResourceDebuff.resourceList.Count == 0) {
                                        debuffModule.RemoveDebuff(seizedResourceDebuff);
                                    }
                                }
                                if (granted.second == 0) {
                                    // Decrementing g after removal keeps the next granted entry
                                    // from being skipped when the inner loop breaks.
                                    grantedDebuffList.RemoveAt(g);
                                    --g;
                                    break;
                                } else
                                    break;
                            }
                        }
                        // Stops early once the whole donation has been netted away; the caller
                        // then adds no granted debuff.
                        if (grantedDebuffList.Count == 0) {
                            break;
                        }
                    }
                }
                if (grantedDebuffList.Count == 0) {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Returns true when it removed one seized-animal debuff of the same category and animal kind.
    /// Only the first match is removed, so one donated animal cancels at most one seizure.
    /// </summary>
    private bool DeductDonationFromSeizedDebuffs(Dictionary<Debuffs.FamilyDebuffType, List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>> debuffDict, BaseAnimal donatedAnimalBase) {
        // The 0 start value is always replaced by one of the two branches below.
        Debuffs.FamilyDebuffType checkSeizedAnimalDebType = 0;
        if (donatedAnimalBase.activeAnimal != null && !donatedAnimalBase.activeAnimal.WithinButcheringAge()) {
            checkSeizedAnimalDebType = Debuffs.FamilyDebuffType.SeizedNormalAnimal;
        } else {
            checkSeizedAnimalDebType = Debuffs.FamilyDebuffType.SeizedButcherableOrCorpseAnimal;
        }
        int grantedAnimalIntEquiv = (int) donatedAnimalBase.animalName;
        if (debuffDict.TryGetValue(checkSeizedAnimalDebType, out var seizedAnimalList)) {
            List<Debuffs.Debuff<Debuffs.FamilyDebuffType>> seizedAnimalDebuffCopy = new List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>(seizedAnimalList);
            for (int s = 0; s < seizedAnimalDebuffCopy.Count; ++s) {
                if (seizedAnimalDebuffCopy[s] is Debuffs.DebuffWithInt<Debuffs.FamilyDebuffType> seizedNormalanimalDebuff) {
                    if (seizedNormalanimalDebuff.value == grantedAnimalIntEquiv) {
                        debuffModule.RemoveDebuff(seizedNormalanimalDebuff);
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Single-resource convenience wrapper around the list overload.
    /// </summary>
    public void AddSeizureBuff(ResourceName resName, int amount) {
        List<ResourceCostTuple> seizedResources = new List<ResourceCostTuple>();
        seizedResources.Add(new ResourceCostTuple(resName, amount));
        AddSeizureBuff(seizedResources);
    }

    /// <summary>
    /// Mirror of the donation path. Seizures by the ruling organization are ignored, and leftovers
    /// after cancelling granted debuffs become a SeizedResources debuff. Unlike donations, no check
    /// is made on the active ruling organization here.
    /// </summary>
    public void AddSeizureBuff(List<ResourceCostTuple> seizedResources) {
        if (IsRulingOrganization()) return;

        // A deep copy is netted so the original list still drives the relationship value below.
        List<ResourceCostTuple> seizeCalc = Utils.DeepCopyResourceList(seizedResources);
        var debDict = debuffModule.GetDebuffDict();
        DeductSeizingFromGrantedDebuffs(debDict, seizeCalc);
        if (seizeCalc.Count > 0) {
            var newDebFamil = Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.FamilyDebuffType>(Debuffs.FamilyDebuffType.SeizedResources) as Debuffs.DebuffWithResourceList<Debuffs.FamilyDebuffType>;
            newDebFamil.resourceList = seizeCalc;
            debuffModule.AddDebuff(newDebFamil);
        }

        // Valued the same way as donations: money at face value, other resources at market price
        // times amount.
        int seizeVal = 0;
        foreach (var donated in seizedResources) {
            int currAmount = donated.second;
            if (donated.first != ResourceName.Money)
                currAmount = MarketManager.instance.GetMarketPrice(donated.first) * donated.second;
            seizeVal += currAmount;
        }
        worldOrganization.AddSeizureRelationshipChange(seizeVal);
    }
    /// <summary>
    /// Animal seizure cancels at most one matching granted-animal debuff; otherwise it records a
    /// seized-animal debuff of the normal or butcherable-or-corpse category.
    /// </summary>
    public void AddSeizureBuff(BaseAnimal seizedBaseAnimal) {
        if (IsRulingOrganization()) return;

        var debDict = debuffModule.GetDebuffDict();
        if (!DeductSeizingFromGrantedDebuffs(debDict, seizedBaseAnimal)) {
            if (seizedBaseAnimal.activeAnimal != null && !seizedBaseAnimal.activeAnimal.WithinButcheringAge()) {
                var newDebFamil = Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.FamilyDebuffType>(Debuffs.FamilyDebuffType.SeizedNormalAnimal) as Debuffs.DebuffWithInt<Debuffs.FamilyDebuffType>;
                newDebFamil.value = (int) seizedBaseAnimal.animalName;
                debuffModule.AddDebuff(newDebFamil);
            } else {
                var newDebFamil = Debuffs.DebuffManager.instance.CreateDebuff<Debuffs.FamilyDebuffType>(Debuffs.FamilyDebuffType.SeizedButcherableOrCorpseAnimal) as Debuffs.DebuffWithInt<Debuffs.FamilyDebuffType>;

                newDebFamil.value = (int) seizedBaseAnimal.animalName;
                debuffModule.AddDebuff(newDebFamil);
            }
        }
        
        // Same category test picks the offspring or the butcherable market price for the
        // relationship change.
        int seizeVal = 0;
        if (seizedBaseAnimal.activeAnimal != null && !seizedBaseAnimal.activeAnimal.WithinButcheringAge())
            seizeVal = MarketManager.instance.GetOffspringMarketPrice(seizedBaseAnimal.animalName);
        else
            seizeVal = MarketManager.instance.GetButcherableMarketPrice(seizedBaseAnimal.animalName);
        worldOrganization.AddSeizureRelationshipChange(seizeVal);
    }
    
    /// <summary>
    /// Same cancelling algorithm as DeductDonationFromSeizedDebuffs with the roles swapped: seized
    /// amounts consume GrantedResources entries, and emptied granted debuffs are removed.
    /// </summary>
    private void DeductSeizingFromGrantedDebuffs(Dictionary<Debuffs.FamilyDebuffType, List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>> debuffDict, List<ResourceCostTuple> seizedDebuffList) {
        if (debuffDict.TryGetValue(Debuffs.FamilyDebuffType.GrantedResources, out var grantedList)) {
            List<Debuffs.Debuff<Debuffs.FamilyDebuffType>> grantedDebuffCopy = new List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>(grantedList);
            for (int g = 0; g < grantedDebuffCopy.Count; ++g) {
                if (grantedDebuffCopy[g] is Debuffs.DebuffWithResourceList<Debuffs.FamilyDebuffType> grantedResourceDebuff) {
                    for (int s = 0; s < seizedDebuffList.Count; ++s) {
                        ResourceCostTuple seized = seizedDebuffList[s];
                        for (int r = 0; r < grantedResourceDebuff.resourceList.Count; ++r) {
                            ResourceCostTuple grantedRes = grantedResourceDebuff.resourceList[r];
                            if (seizedDebuffList[s].first == grantedResourceDebuff.resourceList[r].first) {
                                int smallerAmount = Mathf.Min(seized.second, grantedRes.second);
                                grantedRes.second -= smallerAmount;
                                seized.second -= smallerAmount;
                                if (grantedRes.second == 0) {
                                    grantedResourceDebuff.resourceList.RemoveAt(r);
                                    if (grantedResourceDebuff.resourceList.Count == 0) {
                                        debuffModule.RemoveDebuff(grantedResourceDebuff);
                                    }
                                }
                                // Decrementing s after removal keeps the next seized entry in
                                // place for the following iteration.
                                if (seized.second == 0) {
                                    seizedDebuffList.RemoveAt(s);
                                    --s;
                                    break;
                                } else
                                    break;
                            }
                        }
                        if (seizedDebuffList.Count == 0) {
                            break;
                        }
                    }
                }
                if (seizedDebuffList.Count == 0) {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Returns true when one granted-animal debuff of the matching category and kind was removed;
    /// only the first match is touched.
    /// </summary>
    private bool DeductSeizingFromGrantedDebuffs(Dictionary<Debuffs.FamilyDebuffType, List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>> debuffDict, BaseAnimal seizedBaseAnimal) {
        Debuffs.FamilyDebuffType grantedAnimalDebType = 0;
        if (seizedBaseAnimal.activeAnimal != null && !seizedBaseAnimal.activeAnimal.WithinButcheringAge()) {
            grantedAnimalDebType = Debuffs.FamilyDebuffType.GrantedNormalAnimal;
        } else {
            grantedAnimalDebType = Debuffs.FamilyDebuffType.GrantedButcherableOrCorpseAnimal;
        }
        int grantedAnimalIntEquiv = (int) seizedBaseAnimal.animalName;
        if (debuffDict.TryGetValue(grantedAnimalDebType, out var grantedAnimalList)) {
            List<Debuffs.Debuff<Debuffs.FamilyDebuffType>> grantedAnimalDebuffCopy = new List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>(grantedAnimalList);
            for (int s = 0; s < grantedAnimalDebuffCopy.Count; ++s) {
                if (grantedAnimalDebuffCopy[s] is Debuffs.DebuffWithInt<Debuffs.FamilyDebuffType> grantedNormalanimalDebuff) {
                    if (grantedNormalanimalDebuff.value == grantedAnimalIntEquiv) {
                        debuffModule.RemoveDebuff(grantedNormalanimalDebuff);
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Adds a settlement-wide debuff scaled by the expelling-penalty difficulty multiplier, then
    /// lowers other organizations' relationship toward the player's ruling organization.
    /// </summary>
    public void AddFamilyLeftOrExpelledDebuff() {
        Debuffs.Debuff<Debuffs.SettlementDebuffType> fleeDebuff = Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.SettlementDebuffType.FamilyLeftOrGotExpelled);
        fleeDebuff.MarkAsMultipliedEffect();
        fleeDebuff.SetMultiplierOverrideByDebuffHolder(GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.ExpellingPenalty));
        PlayerManager.instance.settlementDebuffModule.AddDebuff(fleeDebuff);

        WorldOrganization playerActiveOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        // Each penalty is proportional to that organization's current relationship value with this
        // family. Example: relationship 0.4, penalty 0.5 and multiplier 1 give a change of -0.2.
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> otherOrgRelationshipPair in worldOrganization.organizationRelationships) {
            if (otherOrgRelationshipPair.Key == playerActiveOrganization) continue;
            // An artisan family affects only other artisan families, using the noble penalty; a
            // non-artisan family affects every other organization, using the peasant penalty.
            if (IsArtisanFamilyBusiness() && otherOrgRelationshipPair.Key.IsArtisanFamilyBusiness()) {
                otherOrgRelationshipPair.Key.ChangeRelationship(playerActiveOrganization, -otherOrgRelationshipPair.Value.GetRelationshipValue() *
                                                                NPCManager.instance.relationshipData.familyLeftOrExpelledPenaltyNoble * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.ExpellingPenalty));
            } else if (!IsArtisanFamilyBusiness()) {
                otherOrgRelationshipPair.Key.ChangeRelationship(playerActiveOrganization, -otherOrgRelationshipPair.Value.GetRelationshipValue() *
                                                                NPCManager.instance.relationshipData.familyLeftOrExpelledPenaltyPeasant * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.ExpellingPenalty));
            }
        }
    }

    /// <summary>
    /// Scans every member pair without an early exit. The thresholds are strict, so exactly 0.9 or
    /// -0.9 sets neither flag, and both flags can be true at once.
    /// </summary>
    private (bool, bool) GetExtremelyGoodAndBadPersonalRelationshipWithFamilyAmounts(WorldOrganization otherActiveOrganization) {
        bool hasInExtremelyGoodRelationsWith = false;
        bool hasInExtremelyBadRelationsWith = false;
        List<WorldNPC> otherMembers = otherActiveOrganization.GetMembers();
        foreach (WorldNPC member in familyMembers) {
            foreach (WorldNPC otherMember in otherMembers) {
                float personalRelationship = member.GetPersonalRelationshipValue(otherMember);
                if (personalRelationship > 0.9f)
                    hasInExtremelyGoodRelationsWith = true;
                if (personalRelationship < -0.9f)
                    hasInExtremelyBadRelationsWith = true;
            }
        }
        
        return (hasInExtremelyGoodRelationsWith, hasInExtremelyBadRelationsWith);
    }
    /// <summary>
    /// Sums happiness over activeFamilyMembers but divides by the familyMembers count. Example: two
    /// active members at 0.6 and 0.8 with four family members gives 0.35. With no family members
    /// the result is 0.
    /// </summary>
    private float GetAverageOrganizationHappiness() {
        float totalHappiness = 0f;
        if (familyMembers.Count == 0)
            return 0f;
        
        foreach (ActiveNPC member in activeFamilyMembers) {
            totalHappiness += member.GetHappiness();
        }
        
        totalHappiness /= familyMembers.Count;
        
        return totalHappiness;
    }
    /// <summary>
    /// Daily relationship drift for player-controlled or player-owned families other than clergy
    /// and nobles. The ruling organization first distributes active deliveries.
    /// </summary>
    private void SocialOnDayTick(uint minute, uint deltaMinutes) {
        if (!IsControlledOrOwnedByPlayer() || worldOrganization.IsClergyOrganization() || worldOrganization.IsNobleFamily()) return;

        if (IsRulingOrganization()) {
            DistributeActiveDeliveries();
        }
        bool isThisRulingOrArtisan = worldOrganization.IsRulingOrganizationOrArtisanFamily();
        WorldOrganization playerActiveOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        foreach(KeyValuePair<WorldOrganization, OrganizationRelationship> otherOrgRelationshipPair in worldOrganization.organizationRelationships) {
            WorldOrganization otherActiveOrganization = otherOrgRelationshipPair.Key;
            float amount = 0f;
            // Skips clergy, noble organizations and organizations without an active organization;
            // their relationship values are left unchanged.
            if (otherActiveOrganization.IsClergyOrganization() || !otherActiveOrganization.HasActiveOrganization() || otherActiveOrganization.IsNobleFamily()) continue;
            // A +0.01 bonus applies when the other organization contains a member of this family's
            // base organization.
            amount += otherActiveOrganization.HasMemberOfFamily(baseOrganization) ? 0.01f : 0f;
            var goodAndBadRelations = GetExtremelyGoodAndBadPersonalRelationshipWithFamilyAmounts(otherActiveOrganization);

            amount += goodAndBadRelations.Item1 ? 0.01f : 0f;
            amount += goodAndBadRelations.Item2 ? -0.01f : 0f;
            // The class mismatch (ruling-or-artisan versus not) and the wealth class mismatch
            // together give a single -0.01, not -0.02.
            amount += isThisRulingOrArtisan != otherActiveOrganization.IsRulingOrganizationOrArtisanFamily() ||
                      worldOrganization.GetWealthClass() != otherActiveOrganization.activeOrganization.GetWealthClass() ? -0.01f : 0f;
            // Toward the player's organization, average happiness is mapped through the configured
            // curve and class-specific terms are added.
            if (otherActiveOrganization == playerActiveOrganization) {
                amount += NPCManager.instance.relationshipData.happinessToReputationImpactGraph.Evaluate(GetAverageOrganizationHappiness());
                if (isThisRulingOrArtisan) {
                    switch (worldOrganization.GetWealthClass()) {
                        case WealthClass.Poor:
                            amount += -0.05f;
                            break;
                        case WealthClass.Rich:
                            amount += 0.05f;
                            break;
                    }
                    // Every adult or old member lacking either writing or reading subtracts the
                    // illiteracy penalty once, so two such members subtract it twice.
                    foreach (var adult in familyMembers) {
                        if (adult.ageGroup == NPCAgeGroup.Adult || adult.ageGroup == NPCAgeGroup.Old) {
                            if (!adult.HasSkill(Skills.SkillName.Writing) || !adult.HasSkill(Skills.SkillName.Reading)) {
                                amount += -NPCManager.instance.npcData.illiterateNobleReputationPenalty;
                            }
                        }
                    }
                } else {
                    // Only Poor, Wealthy and Rich are accepted; any other wealth class throws
                    // ArgumentOutOfRangeException. Wealthy and Rich add 0.05 only when the family
                    // also counts as subjectively wealthy.
                    switch (worldOrganization.GetWealthClass()) {
                        case WealthClass.Poor:
                            break;
                        case WealthClass.Wealthy:
                            amount += IsSubjectivelyWealthy() ? 0.05f : 0f;
                            break;
                        case WealthClass.Rich:
                            amount += IsSubjectivelyWealthy() ? 0.05f : 0f;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                }
            } else {
                // Every other eligible organization gets a +0.01 baseline. Example: a different
                // wealth class plus one extremely good personal tie gives 0.01 - 0.01 + 0.01 =
                // 0.01.
                amount += 0.01f;
            }
            otherOrgRelationshipPair.Value.ChangeValue(amount);
        }
    }

    /// <summary>
    /// Changes this organization's relationship toward the other: -2 when the fight ended in a
    /// death, otherwise -0.25.
    /// </summary>
    public void OnFightResolutionBetweenFamilies(ActiveOrganization otherActiveOrganization, bool died) {
        if (died) {
            worldOrganization.ChangeRelationship(otherActiveOrganization.worldOrganization, -2f);
        } else {
            worldOrganization.ChangeRelationship(otherActiveOrganization.worldOrganization, -0.25f);
        }
    }
    
    /// <summary>
    /// Clergy always get 1 without touching the cache. Others are recomputed only when worldTime
    /// differs from the previous call; repeated calls at the same time reuse lastRelativeStatus.
    /// </summary>
    public float GetRelativeStatus(uint worldTime) {
        if (worldOrganization.IsClergyOrganization())
            return 1f;

        if (worldTime != lastRelativeStatusWorldTime) {
            lastRelativeStatusWorldTime = worldTime;
            bool isThisRulingOrArtisan = worldOrganization.IsRulingOrganizationOrArtisanFamily();
            int wealthSum = 0;
            int count = 0;
            // The average covers player-controlled, non-clergy organizations in the same
            // ruling-or-artisan class, including this one when it qualifies.
            foreach (var org in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
                if (org.IsControlledByPlayer() && !org.worldOrganization.IsClergyOrganization() &&
                    isThisRulingOrArtisan == org.worldOrganization.IsRulingOrganizationOrArtisanFamily()) {
                    wealthSum += org.GetWealth();
                    count += 1;
                }
            }
            if (count > 0) {
                // Integer division happens before the 0.75 factor. Example: sum 1000 over 3
                // organizations gives 333, then 249.75, rounded to 250. Wealth below that gives
                // -1, otherwise 1.
                int avgWealth = Mathf.RoundToInt((wealthSum / count) * 0.75f);
                lastRelativeStatus = GetWealth() < avgWealth ? -1f : 1f;
            } else
                lastRelativeStatus = 1f;
            return lastRelativeStatus;
        } else {
            return lastRelativeStatus;
        }
    }

    /// <summary>
    /// Copper, silver and gold coins all map to Money, with no conversion of coin units here.
    /// </summary>
    public int GetDonateableAmount(ResourceName resName) {
        if (resName == ResourceName.CopperCoins) {
            resName = ResourceName.Money;
        } else if (resName == ResourceName.SilverCoins) {
            resName = ResourceName.Money;
        } else if (resName == ResourceName.GoldCoins) {
            resName = ResourceName.Money;
        }
        
        int alreadyRestricted = 0;
        // Totals what other organizations' collection contracts expect from this family for the
        // resource.
        foreach (ActiveOrganization activeOrg in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
            if (activeOrg != this && activeOrg.collectionContracts.TryGetValue(this, out CollectionContract collectContr)
                                  && collectContr.collectionResources.TryGetValue(resName, out int colAmount)) {
                alreadyRestricted += colAmount;
            }
        }

        int totalWithloss = inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(resName);
        // Free stock minus those commitments, floored at 0. Example: 30 free with 45 committed
        // gives 0.
        return Mathf.Max(0, totalWithloss - alreadyRestricted);
    }
    /// <summary>
    /// All-or-nothing check; an empty list returns true. Each entry is compared on its own against
    /// the full donateable amount, so duplicate resource entries are not summed.
    /// </summary>
    public bool CanDonateResources(List<ResourceCostTuple> contextTransaction) {
        foreach (var resCost in contextTransaction) {
            if (GetDonateableAmount(resCost.first) < resCost.second) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Silver and gold amounts are converted to copper-equivalent Money through Utils; copper
    /// passes through as is.
    /// </summary>
    public int DonateToOtherFamily(ResourceName resName, int amount, ActiveOrganization targetActiveOrganization, bool toStorages, bool restrictByExistingCollectionContracts) {
        if (resName == ResourceName.CopperCoins) {
            resName = ResourceName.Money;
        } else if (resName == ResourceName.SilverCoins) {
            resName = ResourceName.Money;
            amount = Utils.GetSilverAsCopper(amount);
        } else if (resName == ResourceName.GoldCoins) {
            resName = ResourceName.Money;
            amount = Utils.GetGoldAsCopper(amount);
        }

        int amountForOtherFamilies = 0;
        // The collection-contract deduction is optional here, unlike GetDonateableAmount, which
        // always applies it.
        if (restrictByExistingCollectionContracts) {
            foreach (ActiveOrganization activeOrg in NPCManager.instance.activeOrganizationDB.GetAllItems()) {
                if (activeOrg != this && activeOrg.collectionContracts.TryGetValue(this, out CollectionContract collectContr)
                                      && collectContr.collectionResources.TryGetValue(resName, out int colAmount)) {
                    amountForOtherFamilies += colAmount;
                }
            }
        }
        int totalWithloss = inanimateInventoryCollection.GetInventory().GetFreeResourceAmount(resName);
        // Example: 50 requested with 40 free and 15 committed gives 25. With 10 free and 15
        // committed the result is -5: no delivery is created and the negative value is returned.
        int usableAmount = Mathf.Min(amount, totalWithloss - amountForOtherFamilies);
        if (usableAmount > 0) {
            Dictionary<ResourceName, int> sendResource = new Dictionary<ResourceName, int>();
            sendResource.Add(resName, usableAmount);
            CreateDeliveryContract(targetActiveOrganization, sendResource, toStorages);
        }
        return usableAmount;
    }
    /// <summary>
    /// When the two organizations differ, the partner not already in B is the outsider who moves.
    /// </summary>
    public static void GetMarried(ActiveNPC partnerA, ActiveNPC partnerB, ActiveOrganization fromActiveOrganizationA, ActiveOrganization toActiveOrganizationB, bool inheritResources) {
        if (fromActiveOrganizationA != toActiveOrganizationB) {
            ActiveNPC outsider = partnerA.GetActiveOrganization() == toActiveOrganizationB ? partnerB : partnerA;
            ActiveNPC insider = outsider == partnerA ? partnerB : partnerA;
            
            if (inheritResources) {
                // Integer division: A's free money per member minus the money the outsider already
                // holds. Example: 600 over 4 members is 150; an outsider holding 40 leaves 110 to
                // transfer.
                int differenceToInsiderAvg = fromActiveOrganizationA.GetInventory().GetFreeResourceAmount(ResourceName.Money) / fromActiveOrganizationA.worldOrganization.GetMembers().Count - outsider.GetInventory().GetFreeResourceAmount(ResourceName.Money);
                
                if (differenceToInsiderAvg > 0) {
                    List<IAITargetable> availableTargets = fromActiveOrganizationA.inanimateInventoryCollection.GetTargets();
                    List<IAITargetable> availableTargetsCopy = new List<IAITargetable>();
                    foreach (var target in availableTargets) {
                        if (target.GetInventory().GetFreeResourceAmount(ResourceName.Money) > 0) {
                            availableTargetsCopy.Add(target);
                        }
                    }

                    // Money is taken from the nearest storage targets first, each reserved for B
                    // through a ground resource contract until the difference reaches 0.
                    availableTargetsCopy = AIActivity.SortTargetsByDistance(availableTargetsCopy, outsider.GetPosInGrid());
                    foreach (IAITargetable availableTarget in availableTargetsCopy) {
                        Inventory availableTargetInventory = (Inventory) availableTarget.GetInventory();
                        List<ResourceCostTuple> resources = new List<ResourceCostTuple>();
                        int tmpPossibleAmount = Mathf.Min(availableTargetInventory.GetFreeResourceAmount(ResourceName.Money), differenceToInsiderAvg);
                        if (tmpPossibleAmount > 0) {
                            resources.Add(new ResourceCostTuple(ResourceName.Money, tmpPossibleAmount));
                            ResourceTicket ticket = availableTargetInventory.ReserveResources(resources, toActiveOrganizationB);
                            GroundResourceContract contract = new GroundResourceContract() {
                                target = availableTarget,
                                ticket = ticket
                            };
                            toActiveOrganizationB.AddContract(contract);
                            differenceToInsiderAvg -= tmpPossibleAmount;
                            if (differenceToInsiderAvg == 0)
                                break;
                        }
                    }
                }
            }
            
            // Opposition status is read before the membership change and reapplied after joining
            // B, so the outsider stays in opposition after moving.
            bool wasInOpposition = OppositionManager.instance.IsInOpposition(outsider);
            fromActiveOrganizationA.worldOrganization.RemoveMember(outsider.worldNPC);
            // The outsider takes the insider's work group category and hierarchy before being
            // added to B.
            outsider.baseNPC.SetWorkGroupCategory(insider.baseNPC.GetWorkGroupCategory());
            outsider.baseNPC.SetWorkGroupHierarchyType(insider.baseNPC.GetWorkGroupHierarchyType());
            toActiveOrganizationB.worldOrganization.AddMember(outsider.worldNPC);
            outsider.baseNPC.SetMarriedInOrganization(toActiveOrganizationB.baseOrganization);
            if (wasInOpposition) {
                OppositionManager.instance.AddToOpposition(outsider, false);
            }
            
            // An important-person assignment that no longer validates in the new work group is
            // reset to Undefined.
            if (outsider.baseNPC.IsImportantPerson() && !ImportantPersonManager.instance.ValidateImportantPersonAssignment(outsider.worldNPC, outsider.baseNPC.GetImportantPersonType(), outsider.GetAssignedWorkGroup()))
                ImportantPersonManager.instance.AssignImportantPerson(outsider.worldNPC, ImportantPersonType.Undefined, null, true, true);

            // The outsider gains B's family profession.
            outsider.worldNPC.AddProfession(NPCManager.instance.CreateNPCProfession(toActiveOrganizationB.familyProfession));
        }

        // This step and the events below run even when both partners are already in the same
        // organization.
        partnerA.PersonalRelationships.GetDictionary()[partnerB.baseNPC].SetMarried();
        NPCManager.instance.OnWorldNPCEngaged.Invoke(partnerA.worldNPC);
        NPCManager.instance.OnWorldNPCEngaged.Invoke(partnerB.worldNPC);
        NPCManager.instance.OnNPCMarriedOut.Invoke(fromActiveOrganizationA.worldOrganization);
        NPCManager.instance.OnNPCMarriedIn.Invoke(toActiveOrganizationB.worldOrganization);
    }

    public SeasonFinanceData GetCurrentSeasonFinanceData() {
        return currentSeasonFinanceData;
    }
    /// <summary>
    /// Returns the default value when no entry exists for that year and season.
    /// </summary>
    public SeasonFinanceData GetSeasonedFinanceData(uint year, SeasonName seasonName) {
        seasonedFinanceData.TryGetValue((year, seasonName), out SeasonFinanceData seasonedData);
        return seasonedData;
    }
    
    /// <summary>
    /// Difference between the last two recorded daily money totals; a positive value means money
    /// grew.
    /// </summary>
    public int GetMoneyLastDayDifference() {
        return totalLastDayMoney - totalLastLastDayMoney;
    }
    public int GetTotalLastDayMoney() {
        return totalLastDayMoney;
    }
}
