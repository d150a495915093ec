/*
 * Turns an organization's holdings into trade demand: clergy manuscript and paper costs, mineshaft
 * supply, repair material and blueprint costs, and animal purchase, butchery and sell figures.
 * CalculateAnimalSellAndPurchaseList is the animal entry point. It sorts owned zones into butchery
 * and other animal zones. It then fills the buy dictionaries, the butchery SAU buy order and the
 * normal, butcher and corpse sell dictionaries held on the organization, and only after that
 * raises the sell-dictionary events. Zone capacity is GetMaxInZone split into a female/male
 * target: zoned animals are bought to fill shortfalls and sold as surplus. The Ruler queries
 * repeat the surplus logic without writing shared state.
 */
using OdinSerializer;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using StructureBehavior;
using static UnityEngine.EventSystems.EventTrigger;
using static UnityEngine.GraphicsBuffer;

public partial class ActiveOrganization : ISerializable
{
    //COST CALCULATIONS
    private void CalculateManuscriptArtificialCosts(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> yesterdayProducedDict)
    {
        // Adds an artificial Manuscript cost for clergy organizations only; any other organization
        // returns without touching costDict. The amount is held plus contracted Manuscripts minus
        // the Manuscript cost already in costDict, clamped between the clergy data's first and
        // second bonus amounts. With limits 2 and 10, a difference of 5 gives 5, a difference of
        // 15 gives 10, and a difference of -3 still gives 2.
        if (!worldOrganization.IsClergyOrganization())
        {
            return;
        }

        List <ResourceCostTuple> artificialCosts = new List<ResourceCostTuple>();

        ResourceName resourceName = ResourceName.Manuscript;

        int lowerLimit = ClergyManager.instance.clergyData.firstBonusManuscriptAmount;
        int upperLimit = ClergyManager.instance.clergyData.secondBonusManuscriptAmount;

        int currentAmount;
        // TryGetValue leaves the out value at 0 when the key is absent, so a resource missing from
        // any of the dictionaries counts as zero instead of failing.
        familyInventory.TryGetValue(resourceName, out currentAmount);

        int contractAmount;
        contractResourceDict.TryGetValue(resourceName, out contractAmount);

        int calculatedCost = 0;
        int baseCost;
        // The existing cost is read before this method adds to costDict, so the subtraction sees
        // only what earlier steps already placed there.
        if (costDict.TryGetValue(resourceName, out baseCost))
        {
            calculatedCost = baseCost;
        }

        int yesterdayProducedAmount;
        yesterdayProducedDict.TryGetValue(resourceName, out yesterdayProducedAmount);

        // Because the clamp has a lower bound, a positive firstBonusManuscriptAmount means a cost
        // is still added even when the organization already holds more than its recorded cost.
        int fakeCost = Mathf.Clamp((currentAmount + contractAmount)- calculatedCost, lowerLimit, upperLimit);

        if (fakeCost > 0)
        {
            artificialCosts.Add(new ResourceCostTuple(resourceName, fakeCost)); ;
        }
        // The tuple list, empty or holding one entry, is handed to Utils.AccumulateResourcesToDict
        // together with the caller's costDict.
        Utils.AccumulateResourcesToDict(costDict, artificialCosts);
    }

    /// <summary>
    /// Clergy-only counterpart for PaperStack. It computes held plus contracted paper minus the
    /// paper cost already in costDict and caps that at clergyData.paperAmount, with no lower bound,
    /// so a zero or negative difference adds nothing. Example: inventory 5, contract 3 and existing
    /// cost 2 give 6, and with a paperAmount of 4 the artificial cost is 4.
    /// </summary>
    private void CalculatePaperArtificialCost(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> yesterdayProducedDict)
    {
        if (!worldOrganization.IsClergyOrganization())
        {
            return;
        }

        List<ResourceCostTuple> artificialCosts = new List<ResourceCostTuple>();

        ResourceName resourceName = ResourceName.PaperStack;

        int payload = ClergyManager.instance.clergyData.paperAmount;

        int currentAmount;
        familyInventory.TryGetValue(resourceName, out currentAmount);

        int contractAmount;
        contractResourceDict.TryGetValue(resourceName, out contractAmount);

        int calculatedCost = 0;
        int baseCost;
        if (costDict.TryGetValue(resourceName, out baseCost))
        {
            calculatedCost = baseCost;
        }

        int yesterdayProducedAmount;
        yesterdayProducedDict.TryGetValue(resourceName, out yesterdayProducedAmount);

        int fakeCost = (currentAmount + contractAmount) - calculatedCost;
        

        if (fakeCost > 0)
        {
            // The second check matters when paperAmount is zero or negative: Min then returns a
            // non-positive value and no tuple is added.
            int max = Mathf.Min(payload, fakeCost);
            if (max > 0)
            {
                artificialCosts.Add(new ResourceCostTuple(resourceName, max)); ;
            }
        }
           
        Utils.AccumulateResourcesToDict(costDict, artificialCosts);
    }

    /// <summary>
    /// Runs for every organization, with no clergy check. A mineshaft in an owned zone counts as
    /// active while it still has ground resources to mine. If any are active, each cost entry of
    /// the "SupplyMineshaft" recipe is multiplied by the active count and by
    /// worldData.supplyPerActiveMineshaftDemand. For example, a recipe cost of 2 with 3 active
    /// shafts and a multiplier of 1 gives 6.
    /// </summary>
    private void CalculateMineshaftSupplyArtificialCost(Dictionary<ResourceName, int> familyInventory, Dictionary<ResourceName, int> contractResourceDict, Dictionary<ResourceName, int> costDict, Dictionary<ResourceName, int> yesterdayProducedDict)
    {
        List<MineshaftBehavior> activeMineShaftBehaviourList = new List<MineshaftBehavior>();

        foreach (var zone in allOwnedZones)
        {
            foreach (MineshaftBehavior mineshaft in zone.mineshafts)
            {
                bool hasRemainingGroundresourcesToMine = mineshaft.HasRemainingGroundResourcesToMine();
                if (hasRemainingGroundresourcesToMine)
                {
                    activeMineShaftBehaviourList.Add(mineshaft);
                }
            }
        }

        List<ResourceCostTuple> artificialCosts = new List<ResourceCostTuple>();
        // With no active mineshafts the list stays empty and the recipe lookup is never made.
        if (activeMineShaftBehaviourList.Count > 0)
        {
            int mineShaftCount = activeMineShaftBehaviourList.Count;
            ProductionRecipe supplyMineshaftRecipe = EconomyManager.instance.productionRecipesLibrary["SupplyMineshaft"];
            foreach (ResourceCostTupleSO cost in supplyMineshaftRecipe.cost)
            {
                artificialCosts.Add(new ResourceCostTuple(cost.first.resourceName, cost.second * mineShaftCount * WorldManager.instance.worldData.supplyPerActiveMineshaftDemand));
            }
        }

        Utils.AccumulateResourcesToDict(costDict, artificialCosts);
    }

    /// <summary>
    /// Returns the repair materials the organization should keep, instead of writing into a
    /// dictionary. Deteriorable counts per buildable tier are summed over all owned zones, and
    /// fishing-net counters are summed alongside them. Each tier with a positive count asks for
    /// that tier's repair material, and any nets ask for Yarn.
    /// </summary>
    private List<ResourceCostTuple> GetRepairMaterialArtificialCost()
    {
        // Seeding every BuildableTierName with 0 lets the per-zone loop use += without first
        // checking whether the key exists.
        Dictionary<BuildableTierName, int> deterirableByBuildableTierCache = new Dictionary<BuildableTierName, int>();
        foreach (BuildableTierName buildableTierName in Enum.GetValues(typeof(BuildableTierName)))
        {
            deterirableByBuildableTierCache.Add(buildableTierName, 0);
        }

       

        int totalFishingNets = 0;
        foreach (Zone currentZone in allOwnedZones)
        {
            foreach (KeyValuePair<BuildableTierName, int> deterirableByBuildableTierPair in currentZone.deterirableByBuildableTierCache)
            {
                deterirableByBuildableTierCache[deterirableByBuildableTierPair.Key] += deterirableByBuildableTierPair.Value;
            }         
            totalFishingNets += currentZone.fishingNetCounter;
        }

        List<ResourceCostTuple> artificialCosts = new List<ResourceCostTuple>();
        foreach (KeyValuePair<BuildableTierName, int> deterirableByBuildableTierPair in deterirableByBuildableTierCache)
        {
            if (deterirableByBuildableTierPair.Value > 0)
            {
                float repairMaterialAmount = 2;
                // The int count is divided as an integer before being added to the float, so the
                // amount steps up once per full 20. For example, 45 deteriorable objects give 2 +
                // 2 = 4, while 19 give just the base 2.
                repairMaterialAmount += deterirableByBuildableTierPair.Value / 20;

                BuildableTierDefinition buildableTierDefinition = BuildManager.instance.GetBuildableTierDefinitions()[deterirableByBuildableTierPair.Key];
                // A tier whose definition has no repair material contributes nothing, however many
                // of its objects have deteriorated.
                if (buildableTierDefinition.repairMaterial != null)
                {
                    artificialCosts.Add(new ResourceCostTuple(buildableTierDefinition.repairMaterial.resourceName, (int)repairMaterialAmount));
                }
            }
        }

     
        if (totalFishingNets > 0)
        {
            float yarnAmount = 3;
            // The same integer stepping applies here: 7 nets give 3 + 2 = 5 Yarn, while 1 or 2
            // nets give the base 3.
            yarnAmount += totalFishingNets / 3;

            artificialCosts.Add(new ResourceCostTuple(ResourceName.Yarn, (int)yarnAmount));
        }

        return artificialCosts;
    }

    /// <summary>
    /// For every blueprint priority entry in every tier of buildableBlueprints, multiplies each
    /// resource cost of the entry's asset by the number of blueprints the entry holds. For example,
    /// 3 blueprints of an asset costing 4 of a resource add a tuple of 12. Tuples are appended per
    /// entry and resource without merging, so one resource can appear several times in the result.
    /// </summary>
    private List<ResourceCostTuple> GetBlueprintArtificialCosts()
    {
        List<ResourceCostTuple> artificialCosts = new List<ResourceCostTuple>();
        foreach (KeyValuePair<BuildableTierName, AvailableBlueprintsModule> blueprintTierEntry in buildableBlueprints)
        {
            foreach (var blueprintEntry in blueprintTierEntry.Value.blueprintPriorityList)
            {
                int blueprintsCount = blueprintEntry.blueprints.Count;
                foreach (ResourceCostTupleSO cost in blueprintEntry.buildableObjectAsset.GetResourceCost())
                {
                    artificialCosts.Add(new ResourceCostTuple(cost.first.resourceName, cost.second * blueprintsCount));
                }
            }
        }
        return artificialCosts;
    }

    //ANIMAL LISTS REFRESH
    public void CalculateAnimalSellAndPurchaseList()
    {
        // Gathers the market's current, previous and warehouse SAU profitability flags, then
        // classifies every owned zone whose behaviour implements IAnimalZone. There are three
        // lists: all butchery zones, butchery zones with priorities, and all other animal zones.
        // Those lists and flags drive the purchase, butchery purchase and sell calculations below.
        List<ZoneBehaviors.IAnimalZone> animalZones = new List<ZoneBehaviors.IAnimalZone>();
        List<ZoneBehaviors.IAnimalZone> butcherAnimalZones = new List<ZoneBehaviors.IAnimalZone>();
        List<ZoneBehaviors.IAnimalZone> activeButcherAnimalZones = new List<ZoneBehaviors.IAnimalZone>();

        bool butcheryIsProfitable = MarketManager.instance.IsSAUProfitable();
        bool butcheryWasProfitable = MarketManager.instance.WasSAUProfitable();
        bool butcheryIsProfitableViaWarehouse = MarketManager.instance.IsSAUProfitableViaWarehouse();
        bool butcheryUnprofitableResourceWasStewardry = false;
        bool butcheryIsPrioritized = false;

        for (int i = 0; i < allOwnedZones.Count; i++)
        {
            // ButcheryBehavior zones never enter animalZones, so purchase targets and surplus
            // counts are based only on non-butchery animal zones.
            if (allOwnedZones[i].GetZoneBehaviour() is ZoneBehaviors.IAnimalZone currentAnimalZone)
            {
                if (currentAnimalZone is ZoneBehaviors.ButcheryBehavior currentButcheryZone)
                {
                    butcherAnimalZones.Add(currentAnimalZone);
                    if (currentButcheryZone.HasPriorities())
                    {
                        activeButcherAnimalZones.Add(currentAnimalZone);
                        // The stewardry flag is raised only while butchery is unprofitable and a
                        // prioritized butchery zone is held under stewardry tenure.
                        // CalculateButcheryPurchaseList uses it to keep butchery prioritized in
                        // that case.
                        if (!butcheryIsProfitable && allOwnedZones[i].GetZoneTenure().GetTenureType() == ZoneTenure.TenureType.stewardry)
                        {
                            butcheryUnprofitableResourceWasStewardry = true;
                        }
                        // A single butchery zone with priorities is enough to make butchery count
                        // as prioritized for the whole organization.
                        butcheryIsPrioritized = true;
                    }
                }
                else
                {
                    animalZones.Add(currentAnimalZone);
                }
            }
        }

        // Each of these calls resets or clears its own outputs before filling them, so repeated
        // refreshes replace the previous figures instead of adding to them.
        CalculateAnimalPurchaseList(animalZones);
        CalculateButcheryPurchaseList(activeButcherAnimalZones, animalZones, butcheryIsProfitable, butcheryWasProfitable, butcheryIsProfitableViaWarehouse, butcheryUnprofitableResourceWasStewardry, butcheryIsPrioritized);
        CalculateAnimalSellList(animalZones, butcherAnimalZones, activeButcherAnimalZones);


        // Both events are raised only after all three calculations have rebuilt their data.
        OnAnimalSellDictChanged.Invoke();
        OnAnimalCorpseSellDictChanged.Invoke();
    }

    /// <summary>
    /// Total pet demand is one pet per npcPerPetAnimalDemand family members, rounded up; 10 members
    /// with a ratio of 4 give ceil(2.5) = 3. Only a pet-loving organization asking about Cat or Dog
    /// gets a non-zero answer. Cats take petDogCatPercentagePreference of the total, rounded, and
    /// dogs take the remainder, so the two always sum to the total. With a preference of 0.4, cats
    /// get round(1.2) = 1 and dogs get 2.
    /// </summary>
    private int GetPetAnimalDemand(AnimalName animalName)
    {
        // Casting to float keeps the division from truncating before CeilToInt rounds up.
        int totalPetDemand = Mathf.CeilToInt((float)activeFamilyMembers.Count / AnimalManager.instance.animalData.npcPerPetAnimalDemand);
        if (worldOrganization.isPetLover && (animalName == AnimalName.Cat || animalName == AnimalName.Dog))
        {
            int catDemand = Mathf.RoundToInt(worldOrganization.petDogCatPercentagePreference * totalPetDemand);

            if (animalName == AnimalName.Dog)
            {
                return (totalPetDemand - catDemand);
            }
            else
            {
                return catDemand;
            }
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Rebuilds how many male and female animals of each kind should be bought. All four buy
    /// dictionaries are zeroed for every AnimalName. Then each kind's shortfall against its target
    /// female/male split is added up, reduced by the expected offspring, and clamped at zero. The
    /// results are copied into the Base dictionaries.
    /// </summary>
    private void CalculateAnimalPurchaseList(List<ZoneBehaviors.IAnimalZone> nonButcherAnimalZones)
    {
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            // Zeroing in a separate first pass ensures every key exists before the += below,
            // whichever zones or pets are present.
            buyNormalAnimalMaleInfo[animalName] = 0;
            buyNormalAnimalMaleInfoBase[animalName] = 0;
            buyNormalAnimalFemaleInfo[animalName] = 0;
            buyNormalAnimalFemaleInfoBase[animalName] = 0;
        }

        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
            int pregnancyCount = 0;
            int adultFemalesCount = 0;
            int adultMalesCount = 0;
            int adultFemalesNotPregnant = 0;
            int adultMalesWithFemales = 0;

            // Pets are counted over all owned animals of that kind, regardless of zone, and only
            // pet-loving organizations buy them. Non-pets are counted zone by zone against each
            // zone's own capacity.
            if (animalAsset.isPet)
            {
                if (worldOrganization.isPetLover)
                {
                    int totalPetAnimalDemand = GetPetAnimalDemand(animalAsset.animalName);
                    Vector2Int targetFemaleToMaleDistribution = animalAsset.GetTargetFemaleToMaleDistribution(totalPetAnimalDemand);

                    int femalesCount = 0;
                    int malesCount = 0;
                    // A kind missing from activeAnimalMemberDict leaves every count at zero, so
                    // its whole target becomes the shortfall.
                    if (activeAnimalMemberDict.TryGetValue(animalName, out List<ActiveAnimal> activeAnimalsInList))
                    {
                        foreach (var animal in activeAnimalsInList)
                        {
                            if (animal.baseAnimal.gender == Gender.Female)
                            {
                                if (animal.IsPregnant())
                                {
                                    pregnancyCount++;
                                }
                                else
                                {
                                    if (animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
                                    {
                                        adultFemalesNotPregnant++;
                                    }
                                }
                                femalesCount++;
                            }
                            else
                            {
                                if (animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
                                {
                                    adultMalesWithFemales++;
                                }
                                malesCount++;
                            }
                        }
                    }

                    //allocate female to male difference
                    int femalesDifferenceInTarget = targetFemaleToMaleDistribution.x - femalesCount;
                    // Only shortfalls are recorded; a surplus of one sex does not offset a lack of
                    // the other, and surpluses are left to the sell list.
                    int malesDifferenceInTarget = targetFemaleToMaleDistribution.y - malesCount;
                    if (femalesDifferenceInTarget > 0)
                    {
                        buyNormalAnimalFemaleInfo[animalName] += femalesDifferenceInTarget;
                    }
                    if (malesDifferenceInTarget > 0)
                    {
                        buyNormalAnimalMaleInfo[animalName] += malesDifferenceInTarget;
                    }
                }
            }
            else
            {
                foreach (ZoneBehaviors.IAnimalZone animalZone in nonButcherAnimalZones)
                {
                    int totalAnimalDemand = animalZone.GetMaxInZone(animalName);
                    // The zone's maximum for this kind is the total being split; x of the returned
                    // vector is used as the female target and y as the male target.
                    Vector2Int targetFemaleToMaleDistribution = animalAsset.GetTargetFemaleToMaleDistribution(totalAnimalDemand);
                    // The pregnancy and adult counters are not reset per zone, so they add up over
                    // every non-butchery zone for this kind before the offspring correction.
                    List<ActiveAnimal> activeAnimalsInList = animalZone.GetAnimalsInZone(animalName);

                    int validFemalesCount = 0;
                    int validMalesCount = 0;
                    foreach (ActiveAnimal animal in activeAnimalsInList)
                    {
                        if (animal.baseAnimal.gender == Gender.Female)
                        {
                            if (animal.IsPregnant())
                            {
                                pregnancyCount++;
                            }
                            else
                            {
                                if (animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
                                {
                                    adultFemalesNotPregnant++;
                                }
                            }

                            // Animals available only for butchering are left out of the valid
                            // counts, so a zone holding them still asks for replacements. They are
                            // still included in the pregnancy and adult totals above.
                            if (!animal.AvailableOnlyForButchering())
                            {
                                validFemalesCount++;
                            }
                        }
                        else
                        {
                            if (animal.baseAnimal.animalAgeGroup == AnimalAgeGroup.Adult)
                            {
                                adultMalesWithFemales++;
                            }

                            if (!animal.AvailableOnlyForButchering())
                            {
                                validMalesCount++;
                            }
                        }
                    }

                    //allocate female to male difference
                    int femalesDifferenceInTarget = targetFemaleToMaleDistribution.x - validFemalesCount;
                    int malesDifferenceInTarget = targetFemaleToMaleDistribution.y - validMalesCount;
                    if (femalesDifferenceInTarget > 0)
                    {
                        buyNormalAnimalFemaleInfo[animalName] += femalesDifferenceInTarget;
                    }
                    if (malesDifferenceInTarget > 0)
                    {
                        buyNormalAnimalMaleInfo[animalName] += malesDifferenceInTarget;
                    }
                }
            }

            //existing pregnancies of female animals
            //expected new pregnancies of female animals based on existing males
          

            int pregnancyCalculated = CalculateExpectedPregnanciesBySex(animalAsset, adultFemalesNotPregnant, adultMalesWithFemales, pregnancyCount);
            // The same expected-offspring figure is subtracted from both the male and female
            // needs, and Max stops a large expectation from producing a negative purchase.
            buyNormalAnimalMaleInfo[animalName] = Mathf.Max(0,buyNormalAnimalMaleInfo[animalName] - pregnancyCalculated);
            buyNormalAnimalFemaleInfo[animalName] = Mathf.Max(0,buyNormalAnimalFemaleInfo[animalName] -  pregnancyCalculated);

            // The Base copies are taken after clamping, so both dictionary pairs hold identical
            // values when this method returns.
            buyNormalAnimalMaleInfoBase[animalName] = buyNormalAnimalMaleInfo[animalName];
            buyNormalAnimalFemaleInfoBase[animalName] = buyNormalAnimalFemaleInfo[animalName];
        }            
    }

    private int CalculateExpectedPregnanciesBySex(AnimalAsset asset, int adultFemales, int adultMales, int existingPregnancies)
    {

        //15 potential algorithm
        int days = 15;
        // Estimates offspring per sex over a fixed 15-day window. Daily possible pregnancies are
        // limited by the scarcer side: the male rate times adult males, or the female rate times
        // non-pregnant adult females. That figure is scaled by 15 days and a 0.5 chance. Existing
        // pregnancies are then added, the sum is halved, and the result is multiplied by the
        // average litter size.
        float pregnancyChance = 0.5f;
        float expectedPregnanciesInDays = Mathf.Min(asset.averageMaxBirthByMalePerspectivePerDay * adultMales, asset.averageMaxBirthsByFemalePerspectivePerYear * adultFemales) * days * pregnancyChance;
        //this is not exact, but enough for predictions, considering things are hardly ever 100% leveled

        float averageBirthCount = (asset.minMaxKidsWhenBirth.x + asset.minMaxKidsWhenBirth.y) * 0.5f;

        // Worked example: a male rate of 0.1 with 2 adult males gives 0.2, and the female side
        // gives 0.3, so min 0.2 × 15 × 0.5 = 1.5. With 1 existing pregnancy, 0.5 × 2.5 = 1.25.
        // Litters of 2 to 4 average 3, giving 3.75, which rounds to 4.
        return Mathf.RoundToInt((0.5f*(existingPregnancies+ expectedPregnanciesInDays)) * averageBirthCount);
    }

    /// <summary>
    /// Sets the organization's total butchery buy order in SAU. Both outputs start at zero and stay
    /// there unless butchery is still prioritized and at least one family member is not Young.
    /// Along the way it updates MarketManager's SAU profitability flag and sends a Meat
    /// notification when profitability changes.
    /// </summary>
    private void CalculateButcheryPurchaseList(List<ZoneBehaviors.IAnimalZone> activeButcherAnimalZones, List<ZoneBehaviors.IAnimalZone> nonButcherAnimalZones, bool butcheryIsProfitable, bool butcheryWasProfitable, bool butcheryWasProfitableViaWarehouse, bool butcheryUnprofitableResourceWasStewardry, bool butcheryIsPrioritized)
    {
        buyButcherableAnimalOrCorpseSAUInfo = 0;
        buyButcherableAnimalOrCorpseSAUInfoBase = 0;

        // notVisitorCount counts family members whose age group is not Young. It divides and
        // multiplies per-member demand below, which is why a zero count skips the whole demand
        // calculation.
        int notVisitorCount = 0;
        foreach(ActiveNPC activeNPC in activeFamilyMembers)
        {
            if (activeNPC.ageGroup != NPCAgeGroup.Young)
            {
                ++notVisitorCount;
            }
        }

        // A change from unprofitable to profitable sends a Meat ResourceProfitableAgain
        // notification and stores true through SetSAUProfitable.
        if (butcheryIsProfitable && !butcheryWasProfitable)
        {
            ResourceCollectionNotificationContextData resourceData = new ResourceCollectionNotificationContextData
            {
                affectedResources = new HashSet<ResourceName> { ResourceName.Meat },
                resourceType = EconomyManager.instance.GetResourceType(ResourceName.Meat)
            };

            NotificationManager.instance.TriggerNotification(NotificationName.ResourceProfitableAgain, NotificationContextTypeName.Default, resourceData);

            MarketManager.instance.SetSAUProfitable(true);
        }

        //unlikely outcome, but sometimes peoples can butcher after the butchery already got prioritized via stewardries, but business went negative and not profitable again
        //in case there is no warehouse, butchery is set to false, so the butchering is not prioritized
        if (!butcheryIsProfitable && butcheryIsPrioritized && !butcheryUnprofitableResourceWasStewardry)
        {
            // This applies when butchery is unprofitable and prioritized, and no prioritized zone
            // was a stewardry. If the warehouse route is not profitable either, the local
            // prioritization flag is cleared, so the demand block below is skipped and no buy
            // order is placed.
            if (!butcheryWasProfitableViaWarehouse)
            {
                butcheryIsPrioritized = false;
            }

            //only notify is was profitable
            if (butcheryWasProfitable)
            {
                ResourceCollectionNotificationContextData resourceData = new ResourceCollectionNotificationContextData
                {
                    affectedResources = new HashSet<ResourceName> { ResourceName.Meat },
                    resourceType = EconomyManager.instance.GetResourceType(ResourceName.Meat)
                };

                NotificationManager.instance.TriggerNotification(NotificationName.ResourceNotProfitable, NotificationContextTypeName.Default, resourceData);

                MarketManager.instance.SetSAUProfitable(false);             
            }

           
        }

        //priorities calculation
        //demand changes logic is last day animals allocated compared to yesterday + average of the actual animals in queue per day

        if (butcheryIsPrioritized && notVisitorCount > 0)
        {
            //average animals in queue per day
            float averageQueueAnimalsPerDay = 0;
            // This total collects SAU already waiting to be processed. It includes stored corpses,
            // animals in prioritized butchery zones that are available for butchering, and animals
            // in other zones available only for butchering. Each is weighted by its kind's
            // standard animal unit ratio.
            foreach (var corpse in animalCorpsesDict)
            {
                averageQueueAnimalsPerDay += (corpse.Value.Count * AnimalManager.instance.GetStandardAnimalUnitRatio(corpse.Key));
            }

            float totalAllocations = 0;
            foreach (var zone in activeButcherAnimalZones)
            {
                // The cast holds because activeButcherAnimalZones is filled only with
                // ButcheryBehavior zones by CalculateAnimalSellAndPurchaseList.
                totalAllocations += ((ZoneBehaviors.ButcheryBehavior)zone).GetProcessedStandardAnimalUnitsLastDay();

                foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
                {
                    List<ActiveAnimal> inSellAnimals = zone.GetAnimalsInZone(animalName);
                    int inSellCount = 0;
                    foreach (var animal in inSellAnimals)
                    {
                        if (animal.AvailableForButchering())
                        {
                            inSellCount++;
                        }
                    }
                    averageQueueAnimalsPerDay += inSellCount * AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
                }
            }

            foreach (ZoneBehaviors.IAnimalZone nonButcheryAnimalZone in nonButcherAnimalZones)
            {
                foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
                {
                    List<ActiveAnimal> inSellAnimals = nonButcheryAnimalZone.GetAnimalsInZone(animalName);
                    int inSellCount = 0;
                    foreach (var animal in inSellAnimals)
                    {
                        if (animal.AvailableOnlyForButchering())
                        {
                            inSellCount++;
                        }
                    }
                    averageQueueAnimalsPerDay += inSellCount * AnimalManager.instance.GetStandardAnimalUnitRatio(animalName);
                }
            }
            float standardAnimalUnityAverageDailyDemand = AnimalManager.instance.GetStandardAnimalUnitAverageDailyDemand();

            // A stored demand of zero is replaced by the average daily demand, so the division
            // below always has a non-zero denominator.
            if (butcheryStandardAnimalUnityDemand == 0)
                butcheryStandardAnimalUnityDemand = standardAnimalUnityAverageDailyDemand;

            // Last day's processed SAU per member, expressed as a fraction of the current
            // per-member demand. GetNewDemand turns it into the next demand, which is then floored
            // at the average daily demand.
            float previousUnpaidPerNpc = (totalAllocations / notVisitorCount) / butcheryStandardAnimalUnityDemand; // previous day demand

            float calculatedNewDemand = GetNewDemand(butcheryStandardAnimalUnityDemand, previousUnpaidPerNpc, MarketManager.instance.marketData);

            butcheryStandardAnimalUnityDemand = Mathf.Max(calculatedNewDemand, standardAnimalUnityAverageDailyDemand);
           
            // The buy order is per-member demand times member count minus what is already queued.
            // Demand 0.5 with 4 members wants 2 SAU, and a queue of 1.25 leaves an order of 0.75.
            // A queue at or above the want leaves both outputs at zero.
            float animalSAUTotalBuyOrders = (butcheryStandardAnimalUnityDemand *notVisitorCount ) - (averageQueueAnimalsPerDay);

      
            
            if (animalSAUTotalBuyOrders > 0)
            {                
                buyButcherableAnimalOrCorpseSAUInfo = animalSAUTotalBuyOrders;
                buyButcherableAnimalOrCorpseSAUInfoBase = animalSAUTotalBuyOrders;              
            }
           
        }

       
    }

    /// <summary>
    /// Rebuilds the normal and butcher sell dictionaries for every animal kind, then the corpse
    /// sell dictionary. Unzoned non-pets are offered as they stand. Pets and zoned non-pets are
    /// offered only as the surplus over their target female/male split. Butchery-zone animals are
    /// handled according to whether any butchery zone has priorities.
    /// </summary>
    private void CalculateAnimalSellList(List<ZoneBehaviors.IAnimalZone> nonButcherAnimalZones, List<ZoneBehaviors.IAnimalZone> butcherAnimalZones, List<ZoneBehaviors.IAnimalZone> activeButcherAnimalZones)
    {
        // The Add calls below index these dictionaries directly, so each must already hold a list
        // for every AnimalName that can occur.
        foreach (var sellList in normalAnimalSellDict)
        {
            sellList.Value.Clear();
        }
        foreach (var sellList in butcherAnimalSellDict)
        {
            sellList.Value.Clear();
        }

        foreach (var activeAnimalPair in activeAnimalMemberDict)
        {
            foreach (ActiveAnimal activeAnimal in activeAnimalPair.Value)
            {
                // An unzoned animal can land in both dictionaries. It goes in the butcher list if
                // it may be butchered, and in the normal list unless it may only be butchered.
                if (!activeAnimal.animalAsset.isPet && activeAnimal.zone == null)
                {
                    if (activeAnimal.AvailableForButchering())
                    {
                        butcherAnimalSellDict[activeAnimal.animalName].Add(activeAnimal);
                    }
                    if (!activeAnimal.AvailableOnlyForButchering())
                    {
                        normalAnimalSellDict[activeAnimal.animalName].Add(activeAnimal);
                    }
                }
            }
        }

        // The world time is read once, so every surplus pick in this refresh uses the same moment.
        uint currentWorldTime = GameManager.instance.GetWorldTime();
        //sell pet animals allocations
            //special processing needed considering the zone is not absolute when it comes to these animals
            //only sell the animals that are needed for the zone
            //do small calculation to include the animals that are in the zone
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            // Pet surplus is counted over all owned animals of that kind. A non-pet-loving
            // organization passes a demand of zero when asking for the target split.
            AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
            if (animalAsset.isPet)
            {
                int totalPetAnimalDemand = 0;
                if (worldOrganization.isPetLover)
                {
                    totalPetAnimalDemand = GetPetAnimalDemand(animalAsset.animalName);
                }                
                Vector2Int targetFemaleToMaleDistribution = animalAsset.GetTargetFemaleToMaleDistribution(totalPetAnimalDemand);
                int femaleAnimalCount = targetFemaleToMaleDistribution.x;
                int maleAnimalCount = targetFemaleToMaleDistribution.y;

                List<ActiveAnimal> femaleActiveAnimals = new List<ActiveAnimal>();
                List<ActiveAnimal> maleActiveAnimals = new List<ActiveAnimal>();
                if (activeAnimalMemberDict.TryGetValue(animalName, out List<ActiveAnimal> activeAnimalsInList))
                {
                    foreach (var animal in activeAnimalsInList)
                    {
                        if (animal.baseAnimal.gender == Gender.Female)
                        {
                            femaleActiveAnimals.Add(animal);
                        }
                        else
                        {
                            maleActiveAnimals.Add(animal);
                        }
                    }
                }

                List<ActiveAnimal> femaleList = new List<ActiveAnimal>();
                List<ActiveAnimal> maleList = new List<ActiveAnimal>();

                int femalesDifferenceInTarget = femaleActiveAnimals.Count - femaleAnimalCount;
                int malesDifferenceInTarget = maleActiveAnimals.Count - maleAnimalCount;

                if (femalesDifferenceInTarget > 0)
                {
                    // Surplus pets are picked through AnimalUtils.AddByYoungestOfAnimalList, while
                    // zoned non-pets below use AddByOldestOfAnimalList. Both receive the current
                    // world time and the surplus count.
                    AnimalUtils.AddByYoungestOfAnimalList(currentWorldTime, femaleActiveAnimals, femaleList, femalesDifferenceInTarget);
                }

                if (malesDifferenceInTarget > 0)
                {
                    AnimalUtils.AddByYoungestOfAnimalList(currentWorldTime, maleActiveAnimals, maleList, malesDifferenceInTarget);
                }

                normalAnimalSellDict[animalName].AddRange(femaleList);
                normalAnimalSellDict[animalName].AddRange(maleList);
            }
            else
            {
                foreach (ZoneBehaviors.IAnimalZone animalZone in nonButcherAnimalZones)
                {
                    int totalAnimalDemand = animalZone.GetMaxInZone(animalName);
                    Vector2Int targetFemaleToMaleDistribution = animalAsset.GetTargetFemaleToMaleDistribution(totalAnimalDemand);
                    int femaleAnimalCount = targetFemaleToMaleDistribution.x;
                    int maleAnimalCount = targetFemaleToMaleDistribution.y;

                    List<ActiveAnimal> femaleActiveAnimals = new List<ActiveAnimal>();
                    List<ActiveAnimal> maleActiveAnimals = new List<ActiveAnimal>();
                    List<ActiveAnimal> activeAnimalsInZone = animalZone.GetAnimalsInZone(animalName);
                    foreach (var animal in activeAnimalsInZone)
                    {
                        // Animals available only for butchering go straight to the butcher list
                        // and stay out of the sex lists, so they neither fill the zone's target
                        // nor count as surplus.
                        if (animal.AvailableOnlyForButchering())
                        {
                            butcherAnimalSellDict[animal.animalName].Add(animal);
                        }
                        else
                        {
                            if (animal.baseAnimal.gender == Gender.Female)
                            {
                                femaleActiveAnimals.Add(animal);
                            }
                            else
                            {
                                maleActiveAnimals.Add(animal);
                            }
                        }                      
                    }

                    List<ActiveAnimal> femaleList = new List<ActiveAnimal>();
                    List<ActiveAnimal> maleList = new List<ActiveAnimal>();

                    int femalesDifferenceInTarget = femaleActiveAnimals.Count - femaleAnimalCount;
                    int malesDifferenceInTarget = maleActiveAnimals.Count - maleAnimalCount;

                    if (femalesDifferenceInTarget > 0)
                    {
                        AnimalUtils.AddByOldestOfAnimalList(currentWorldTime, femaleActiveAnimals, femaleList, femalesDifferenceInTarget);
                    }

                    if (malesDifferenceInTarget > 0)
                    {
                        AnimalUtils.AddByOldestOfAnimalList(currentWorldTime, maleActiveAnimals, maleList, malesDifferenceInTarget);
                    }

                    normalAnimalSellDict[animalName].AddRange(femaleList);
                    normalAnimalSellDict[animalName].AddRange(maleList);


                    // Surplus animals that may also be butchered are listed both for normal sale
                    // and for butchering.
                    foreach (var animal in femaleList)
                    {
                        if (animal.AvailableForButchering())
                        {
                            butcherAnimalSellDict[animal.animalName].Add(animal);
                        }
                    }
                    foreach (var animal in maleList)
                    {
                        if (animal.AvailableForButchering())
                        {
                            butcherAnimalSellDict[animal.animalName].Add(animal);
                        }
                    }
                }

                //if there is no butcher zone, we still allow the player to sell their animals that are not in the correct butchering age           
                if (activeButcherAnimalZones.Count > 0)
                {
                    // With at least one prioritized butchery, animals in any butchery zone,
                    // prioritized or not, are offered for normal sale only when outside butchering
                    // age. None of them is added to the butcher list here.
                    foreach (ZoneBehaviors.IAnimalZone butcherZone in butcherAnimalZones)
                    {
                        List<ActiveAnimal> activeAnimalsInZone = butcherZone.GetAnimalsInZone(animalName);
                        foreach (var animal in activeAnimalsInZone)
                        {                          
                            if (!animal.WithinButcheringAge())
                            {
                                normalAnimalSellDict[animalName].Add(animal);
                            }                          
                        }                     
                    }
                }
                else
                {
                    // Without a prioritized butchery, butchery-zone animals are treated like
                    // unzoned ones, so they can still be sold for butchering or normally.
                    foreach (ZoneBehaviors.IAnimalZone butcherZone in butcherAnimalZones)
                    {
                        List<ActiveAnimal> activeAnimalsInZone = butcherZone.GetAnimalsInZone(animalName);
                        foreach (var animal in activeAnimalsInZone)
                        {
                            if (animal.AvailableForButchering())
                            {
                                butcherAnimalSellDict[animalName].Add(animal);
                            }
                            if (!animal.AvailableOnlyForButchering())
                            {
                                normalAnimalSellDict[animalName].Add(animal);
                            }
                        }
                    }
                }          
            }
        }

        //sell Corpse
        AddCorpsesToSellDict(activeButcherAnimalZones);
    }

    /// <summary>
    /// Clears the corpse sell lists and refills them only when no butchery zone has priorities.
    /// Each stored corpse qualifies if its decay percentage is below
    /// animalData.animalCorpseSellDecayAllowedPercentage. With a prioritized butchery the lists
    /// stay empty, and CalculateButcheryPurchaseList counts the corpses as queued instead.
    /// </summary>
    private void AddCorpsesToSellDict(List<ZoneBehaviors.IAnimalZone> activeButcherAnimalZones)
    {
        foreach (var sellList in corpseAnimalSellDict)
        {
            sellList.Value.Clear();
        }

        // lacking any butchery zone with a priority, we want to sell the corpses instead
        if (activeButcherAnimalZones.Count == 0)
        {
            foreach (var animalCorpsePair in animalCorpsesDict)
            {
                foreach(var corpse in animalCorpsePair.Value)
                {
                    if (corpse.GetDecayPercentage() < AnimalManager.instance.animalData.animalCorpseSellDecayAllowedPercentage)
                    {
                        // Corpses are keyed by the animalName of their mortalBase cast to
                        // BaseAnimal, so that name must already have a list in
                        // corpseAnimalSellDict.
                        corpseAnimalSellDict[((BaseAnimal)corpse.mortalBase).animalName].Add(corpse);
                    }
                }
                
            }
        }
    }

    /// <summary>
    /// Lists animals of one kind that exceed the non-butchery zones' limits and could be sold
    /// normally. It returns every unzoned animal not restricted to butchering, plus each zone's
    /// female and male surplus over its target split, picked via AddByOldestOfAnimalList. Pets
    /// return an empty list. Butchery zones are ignored and no shared state is written.
    /// </summary>
    public List<ActiveAnimal> GetRulerNormalAnimalsAboveZoneLimitations(AnimalName animalName)
    {
        List<ActiveAnimal> animalsList = new List<ActiveAnimal>();
        AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
        if(animalAsset.isPet)
        {
            return animalsList;
        }

        List<ZoneBehaviors.IAnimalZone> allOwnedAnimalZones = new List<ZoneBehaviors.IAnimalZone>();
        for (int i = 0; i < allOwnedZones.Count; i++)
        {
            if (allOwnedZones[i].GetZoneBehaviour() is ZoneBehaviors.IAnimalZone animalZone)
            {
                if (!(animalZone is ZoneBehaviors.ButcheryBehavior))
                {
                    allOwnedAnimalZones.Add(animalZone);
                }
            }
        }

        if (activeAnimalMemberDict.TryGetValue(animalName, out List<ActiveAnimal> activeAnimalsInList))
        {
            foreach (var animal in activeAnimalsInList)
            {
                // Unzoned animals count as above the limit in full, since no zone capacity covers
                // them.
                if (animal.zone == null)
                {
                    if (!animal.AvailableOnlyForButchering())
                    {
                        animalsList.Add(animal);
                    }
                }
            }
        }

        uint currentWorldTime = GameManager.instance.GetWorldTime();
        foreach (ZoneBehaviors.IAnimalZone animalZone in allOwnedAnimalZones)
        {
            int totalAnimalDemand = animalZone.GetMaxInZone(animalName);
            Vector2Int targetFemaleToMaleDistribution = animalAsset.GetTargetFemaleToMaleDistribution(totalAnimalDemand);
            int femaleAnimalCount = targetFemaleToMaleDistribution.x;
            int maleAnimalCount = targetFemaleToMaleDistribution.y;

            List<ActiveAnimal> femaleActiveAnimals = new List<ActiveAnimal>();
            List<ActiveAnimal> maleActiveAnimals = new List<ActiveAnimal>();
            List<ActiveAnimal> activeAnimalsInZone = animalZone.GetAnimalsInZone(animalName);
            foreach (var animal in activeAnimalsInZone)
            {
                // Animals restricted to butchering are excluded here;
                // GetRulerButcherableAnimalsAboveZoneLimitations returns them instead.
                if (!animal.AvailableOnlyForButchering())    //all those available for butchering are overflow
                {
                    if (animal.baseAnimal.gender == Gender.Female)
                    {
                        femaleActiveAnimals.Add(animal);
                    }
                    else
                    {
                        maleActiveAnimals.Add(animal);
                    }
                }
            }

            List<ActiveAnimal> overflowFemaleList = new List<ActiveAnimal>();
            List<ActiveAnimal> overflowMaleList = new List<ActiveAnimal>();

            int femalesDifferenceInTarget = femaleActiveAnimals.Count - femaleAnimalCount;
            int malesDifferenceInTarget = maleActiveAnimals.Count - maleAnimalCount;

            if (femalesDifferenceInTarget > 0)
            {
                AnimalUtils.AddByOldestOfAnimalList(currentWorldTime, femaleActiveAnimals, overflowFemaleList, femalesDifferenceInTarget);
            }

            if (malesDifferenceInTarget > 0)
            {
                AnimalUtils.AddByOldestOfAnimalList(currentWorldTime, maleActiveAnimals, overflowMaleList, malesDifferenceInTarget);
            }

            animalsList.AddRange(overflowFemaleList);
            animalsList.AddRange(overflowMaleList);
        }

        return animalsList;
    }

    /// <summary>
    /// Butchering counterpart of the normal-sale query. It returns unzoned animals available for
    /// butchering, every zoned animal available only for butchering, and each zone's female and
    /// male surplus that is available for butchering. Pets return an empty list, and no shared
    /// state is written.
    /// </summary>
    public List<ActiveAnimal> GetRulerButcherableAnimalsAboveZoneLimitations(AnimalName animalName)
    {
        List<ActiveAnimal> butcherableAnimalsAboveLimit = new List<ActiveAnimal>();
        AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
        if (animalAsset.isPet)
        {
            return butcherableAnimalsAboveLimit;
        }


        List<ZoneBehaviors.IAnimalZone> allOwnedAnimalZones = new List<ZoneBehaviors.IAnimalZone>();
        for (int i = 0; i < allOwnedZones.Count; i++)
        {
            if (allOwnedZones[i].GetZoneBehaviour() is ZoneBehaviors.IAnimalZone animalZone)
            {
                if (!(animalZone is ZoneBehaviors.ButcheryBehavior))
                {
                    allOwnedAnimalZones.Add(animalZone);
                }
            }
        }

        if (activeAnimalMemberDict.TryGetValue(animalName, out List<ActiveAnimal> activeAnimalsInList))
        {
            foreach (var animal in activeAnimalsInList)
            {
                if (animal.zone == null)
                {
                    if (animal.AvailableForButchering())
                    {
                        butcherableAnimalsAboveLimit.Add(animal);
                    }
                }
            }
        }

        uint currentWorldTime = GameManager.instance.GetWorldTime();
        foreach (ZoneBehaviors.IAnimalZone animalZone in allOwnedAnimalZones)
        {
            int totalAnimalDemand = animalZone.GetMaxInZone(animalName);
            Vector2Int targetFemaleToMaleDistribution = animalAsset.GetTargetFemaleToMaleDistribution(totalAnimalDemand);
            int femaleAnimalCount = targetFemaleToMaleDistribution.x;
            int maleAnimalCount = targetFemaleToMaleDistribution.y;

            List<ActiveAnimal> femaleActiveAnimals = new List<ActiveAnimal>();
            List<ActiveAnimal> maleActiveAnimals = new List<ActiveAnimal>();
            List<ActiveAnimal> activeAnimalsInZone = animalZone.GetAnimalsInZone(animalName);
            foreach (var animal in activeAnimalsInZone)
            {

                if (animal.AvailableOnlyForButchering())    //all those available for butchering are all butchered 
                {
                    butcherableAnimalsAboveLimit.Add(animal);
                }
                else
                {
                    if (animal.baseAnimal.gender == Gender.Female)
                    {
                        femaleActiveAnimals.Add(animal);
                    }
                    else
                    {
                        maleActiveAnimals.Add(animal);
                    }
                }
            }

            List<ActiveAnimal> overflowFemaleList = new List<ActiveAnimal>();
            List<ActiveAnimal> overflowMaleList = new List<ActiveAnimal>();

            int femalesDifferenceInTarget = femaleActiveAnimals.Count - femaleAnimalCount;
            int malesDifferenceInTarget = maleActiveAnimals.Count - maleAnimalCount;

            if (femalesDifferenceInTarget > 0)
            {
                AnimalUtils.AddByOldestOfAnimalList(currentWorldTime, femaleActiveAnimals, overflowFemaleList, femalesDifferenceInTarget);
            }

            if (malesDifferenceInTarget > 0)
            {
                AnimalUtils.AddByOldestOfAnimalList(currentWorldTime, maleActiveAnimals, overflowMaleList, malesDifferenceInTarget);
            }

            // Surplus animals that cannot be butchered are dropped, so this part of the list can
            // be shorter than the surplus itself.
            foreach (var animal in overflowFemaleList)
            {
                if (animal.AvailableForButchering())
                {
                    butcherableAnimalsAboveLimit.Add(animal);
                }
            }
            foreach (var animal in overflowMaleList)
            {
                if (animal.AvailableForButchering())
                {
                    butcherableAnimalsAboveLimit.Add(animal);
                }
            }
        }        

        return butcherableAnimalsAboveLimit;
    }

    /// <summary>
    /// Sums GetMaxInZone for this animal over every owned animal zone that is not a butchery. That
    /// total and the animal name are passed to GetRulerRequiredAnimalsToZoneLimitations, whose pair
    /// is returned unchanged. There is no pet check here, so pets are totalled like any other kind.
    /// </summary>
    public (int, int) GetRulerRequiredAnimalsToTotalZoneLimitations(AnimalName animalName)
    {
        List<ZoneBehaviors.IAnimalZone> allOwnedAnimalZones = new List<ZoneBehaviors.IAnimalZone>();
        int totalAnimalRequired = 0;
        for (int i = 0; i < allOwnedZones.Count; i++)
        {
            if (allOwnedZones[i].GetZoneBehaviour() is ZoneBehaviors.IAnimalZone animalZone)
            {
                if (!(animalZone is ZoneBehaviors.ButcheryBehavior))
                {
                    allOwnedAnimalZones.Add(animalZone);
                    totalAnimalRequired += animalZone.GetMaxInZone(animalName);
                }
            }
        }

        return GetRulerRequiredAnimalsToZoneLimitations(animalName, totalAnimalRequired);
    }
}
