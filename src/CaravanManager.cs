/*
 * Decides when trade caravans arrive and what they carry. A countdown in game hours drops on each
 * hour tick. At zero a new interval is drawn first, and a caravan then spawns at a map entry point
 * only if a free store and caravan storage exist and the UnsafeMarketplace debuff is absent. Cargo
 * is picked by last-day market demand until about half the capacity is used, then from a random
 * mix of luxury and regular goods, and dealt to members round-robin. Listeners are attached only
 * in AfterLoadingFinished, so nothing counts down before loading ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debuffs;

[System.Serializable]
public class CaravanManagerSaveData : ISerializableItem
{
    /// <summary>
    /// Hours left until the next spawn attempt; this is the only value saved.
    /// </summary>
    public int caravanSpawnTimer;
}

public class CaravanManager : MonoBehaviour, ISerializable
{
    public static CaravanManager instance;

    public CaravanData caravanData;

    public int caravanSpawnTimer;

    /// <summary>
    /// Raised with the new ActiveOrganization once a caravan has been spawned and fully set up.
    /// </summary>
    public OnActiveOrganizationChange OnCaravanSpawned;

    private void Awake()
    {
        // Assigned unconditionally, so the last component to wake becomes the instance.
        instance = this;

        this.OnCaravanSpawned = new OnActiveOrganizationChange();
    }

    public ISerializableItem Serialize()
    {
        return new CaravanManagerSaveData
        {
            caravanSpawnTimer = caravanSpawnTimer
        };
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        CaravanManagerSaveData caravanManagerSaveData = (CaravanManagerSaveData)saveData;
        // A null item leaves the current timer untouched.
        if (caravanManagerSaveData == null) { yield break; }

        caravanSpawnTimer = caravanManagerSaveData.caravanSpawnTimer;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        NPCManager.instance.OnWorldNPCDeathWithFamily.AddListener(OnWorldNPCDeathWithFamily);
        yield return 0;
    }

    public void InitNewGameData()
    {
        this.GenerateNewSpawnTime();
    }

    /// <summary>
    /// The wait in hours is MinDaysToNextSpawn × 24 plus up to MaxAddedHoursToNextSpawn scaled by
    /// settlement size, then scaled by the caravan-rate difficulty factor. With 3 days, 48 added
    /// hours and a size multiplier of 1.5 the range is 72..143, since integer Random.Range excludes
    /// its upper end. A difficulty factor of 0.5 then turns 100 into 50.
    /// </summary>
    void GenerateNewSpawnTime()
    {
        float multiplier = PlayerManager.instance.GetSettlementSizeRatingMultiplier();

        this.caravanSpawnTimer = Random.Range(caravanData.MinDaysToNextSpawn * 24, (caravanData.MinDaysToNextSpawn * 24) + Mathf.RoundToInt(caravanData.MaxAddedHoursToNextSpawn * multiplier));
        this.caravanSpawnTimer = Mathf.RoundToInt(this.caravanSpawnTimer * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.CaravanRate));
    }

    void OnHourTick(uint hour, uint deltaHours)
    {
        // deltaHours can exceed one, so the timer can go below zero; any value at or under zero
        // triggers a spawn attempt.
        this.caravanSpawnTimer -= (int)deltaHours;

        if (this.caravanSpawnTimer <= 0)
        {
            // Redrawn before the checks below, so when no entry point, store or storage is found,
            // or the debuff is present, the caravan is skipped and a full new interval begins.
            this.GenerateNewSpawnTime();

            if (WorldManager.instance.GetMapEntryPoint(out Vector3Int spawnPoint))
            {
                var storeAndStorage = MarketManager.instance.GetClosestFreeStoreAndStorageForCaravan(spawnPoint);

                if (storeAndStorage.Item1 != null && storeAndStorage.Item2 != null && !PlayerManager.instance.settlementDebuffModule.HasDebuff(SettlementDebuffType.UnsafeMarketplace))
                {
                    this.SpawnNewCaravan(storeAndStorage.Item1, storeAndStorage.Item2, spawnPoint);
                }
            }
            else
            {
                Logger.LogAllWarning("Could not find a valid entry point when spawning a caravan!");
            }
        }
    }

    /// <summary>
    /// Builds the caravan's members and cargo, then hands the caravan to NPCManager to spawn at the
    /// border with a delay and links it to the chosen store and storage.
    /// </summary>
    void SpawnNewCaravan(StructureBehavior.StoreBehavior storeBehavior, StructureBehavior.CaravanStorageBehavior storageBehavior, Vector3Int spawnPoint)
    {
        //Generate npcs for the caravan, and handle goods
        WorldOrganization caravan = NPCManager.instance.GenerateCaravan();

        foreach (WorldNPC npc in caravan.GetMembers())
        {
            Inventory inventory = (Inventory)npc.GetInventory();
            int goldAmount = caravanData.goldPerPerson;

            // Each member's gold, and later its meal, is added and then blocked in the same
            // amount.
            if (goldAmount > 0)
            {
                inventory.AddResource(ResourceName.Money, goldAmount);
                inventory.BlockResources(ResourceName.Money, goldAmount);
            }

            ResourceCostTuple mealToAdd = caravanData.mealResourcesPerPerson;

            if (mealToAdd.second > 0)
            {
                inventory.AddResource(mealToAdd.first, mealToAdd.second);
                inventory.BlockResources(mealToAdd.first, mealToAdd.second);
            }
        }

        Dictionary<ResourceName, int> demandedThatDay = MarketManager.instance.GetLastDayDemanded();
        Dictionary<ResourceName, int> offeredThatDay = MarketManager.instance.GetLastDayOffered();

        //Get valid resource sell options, and sort them by supply/demand
        List<ResourceDemandSortElement> generatedResources = new List<ResourceDemandSortElement>();
        List<ResourceDemandSortElement> generatedLuxuryResources = new List<ResourceDemandSortElement>();

        foreach (ResourceName resourceName in System.Enum.GetValues(typeof(ResourceName)))
        {
            ResourceDefinition resourceDefinition = EconomyManager.instance.GetResourceDefinition(resourceName);

            // Only resources that are market-tradeable and obtainable in this game become
            // candidates; a missing dictionary entry reads as zero demand or supply.
            if (!resourceDefinition.isMarketTradeable || !GameManager.instance.gameSettings.IsResourceObtainable(resourceName)) { continue; }

            demandedThatDay.TryGetValue(resourceName, out int daysDemand);
            offeredThatDay.TryGetValue(resourceName, out int daysOffered);

            // Unmet demand: 12 demanded and 5 offered gives 7, while 5 demanded and 12 offered
            // gives 0.
            int combinedDemand = Mathf.Max(0, daysDemand - daysOffered);

            ResourceDemandSortElement element = new ResourceDemandSortElement
            {
                resource = resourceName,
                finalDemand = combinedDemand,
                pricePercentageDifference = MarketManager.instance.GetBasePricePercentageDifference(resourceName),
                randVal = Random.Range(0, int.MaxValue),
                price = MarketManager.instance.GetMarketPrice(resourceName),
                profit = Mathf.Max(0, MarketManager.instance.GetBasePriceDifference(resourceName)),
                demandedButNotOffered = daysDemand > 0 && daysOffered == 0 ? 1 : 0
            };

            // Precious and Luxurious goods go to a separate pool that is shuffled instead of
            // ranked.
            if (resourceDefinition.luxuryTier == LuxuryTier.Precious || resourceDefinition.luxuryTier == LuxuryTier.Luxurious)
            {
                generatedLuxuryResources.Add(element);
            }
            else
            {
                generatedResources.Add(element);
            }
        }

        //Sort by highest demand
        generatedResources.Sort((resourceA, resourceB) =>
        {
            // The comparer sorts ascending, so the best candidate ends up last, where the first
            // fill loop takes from. Demand 7 with profit 3 gives a margin of 21 and outranks
            // demand 10 with profit 0, which gives 0.
            int profitMarginA = resourceA.finalDemand * resourceA.profit;
            int profitMarginB = resourceB.finalDemand * resourceB.profit;

            //Sort by final demand and profit first. The higher results win
            if (profitMarginA != profitMarginB)
            {
                return profitMarginA - profitMarginB;
            }
            //If they are still equal, we sort by if they are demanded but not offered
            else if (resourceA.demandedButNotOffered != resourceB.demandedButNotOffered)
            {
                return resourceA.demandedButNotOffered - resourceB.demandedButNotOffered;
            }
            //If they're still equal, whatever exactly sorts first will just depend on a random value
            else
            {
                return resourceA.randVal - resourceB.randVal;
            }
        });

        //Shuffle the luxury resources
        Utils.RandomizeList(generatedLuxuryResources);

        //Put resources on the caravan, until we hit the weight limit
        float totalCaravanWeight = caravan.GetMembers().Count * this.caravanData.memberCarryWeight * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.CaravanGoodsAmount);
        // Example: 4 members × 50 carry weight × difficulty 1 gives 200. The effective load is a
        // random 150..200, say 180, so the demand loop runs while more than 90 remains. A regular
        // lot in the first loop is capped near 200 / 5 = 40 weight, and every lot in the second
        // loop near 200 / 10 = 20.
        int totalEffectiveWeight = Mathf.FloorToInt(Random.Range(0.75f, 1f) * totalCaravanWeight);

        int pushThreshold = totalEffectiveWeight / 2;

        float maxResourceAddition = totalCaravanWeight / 5f;
        float maxLuxuryAddition = totalCaravanWeight / 10f;

        List<ResourceCostTuple> caravanSellResources = new List<ResourceCostTuple>();

        // Takes the top-ranked remaining resource each pass. The amount range is raised to cover
        // unmet demand: demand 7 with a range of 2..5 and an addition of 3 gives 7..10, upper end
        // excluded. The amount is then capped by weight, e.g. ceil(40 / 3) = 14 units of weight 3,
        // which is 42. A lot can push the load past the threshold, since only the loop test checks
        // it.
        while (totalEffectiveWeight > pushThreshold && generatedResources.Count > 0)
        {
            ResourceDemandSortElement resourceInfo = generatedResources[generatedResources.Count - 1];
            generatedResources.RemoveAt(generatedResources.Count - 1);

            int caravanWeight = EconomyManager.instance.GetResourceWeight(resourceInfo.resource);
            int minRand = Mathf.Max(this.caravanData.resourceMinRandomAmount, resourceInfo.finalDemand);
            int maxRand = Mathf.Max(this.caravanData.resourceMaxRandomAmount, resourceInfo.finalDemand + this.caravanData.resourceMaxRandomDemandAddition);

            int amount = Random.Range(minRand, maxRand);
            amount = Mathf.Min(amount, Mathf.CeilToInt(maxResourceAddition / caravanWeight));

            caravanSellResources.Add(new ResourceCostTuple(resourceInfo.resource, amount));

            totalEffectiveWeight -= amount * caravanWeight;
        }

        // Fills the rest at random from the regular pool; a pass takes a random luxury instead
        // when the chance roll succeeds and any luxury remains. The loop stops once the regular
        // pool is empty, even if luxuries are left.
        while (generatedResources.Count > 0)
        {
            ResourceDemandSortElement resourceInfo;
            int amount;

            //We add both luxury and regular resources to the caravan. In this case, we randomly add a luxury, otherwise we just add the resources
            if (generatedLuxuryResources.Count > 0 && MathUtils.RollChance(this.caravanData.chanceForLuxuryResources))
            {
                int index = Random.Range(0, generatedLuxuryResources.Count);

                resourceInfo = generatedLuxuryResources[index];
                generatedLuxuryResources.RemoveAt(index);

                amount = Random.Range(this.caravanData.resourceMinRandomAmountLuxury, this.caravanData.resourceMaxRandomAmountLuxury);
            }
            else
            {
                int index = Random.Range(0, generatedResources.Count);

                resourceInfo = generatedResources[index];
                generatedResources.RemoveAt(index);

                amount = Random.Range(this.caravanData.resourceMinRandomAmount, this.caravanData.resourceMaxRandomAmount);
            }

            int caravanWeight = EconomyManager.instance.GetResourceWeight(resourceInfo.resource);

            // Worked case: with 10 weight left, weight 3 and an amount of 6, the fit cap is
            // ceil(10 / 3) = 4. So 4 units (12 weight) are added, capacity drops to −2, and the
            // loop breaks because the amount was cut.
            amount = Mathf.Min(amount, Mathf.CeilToInt(maxLuxuryAddition / caravanWeight));

            int preUpdateAmount = amount;

            amount = Mathf.Min(amount, Mathf.CeilToInt(totalEffectiveWeight / (float)caravanWeight));

            // With no capacity left the fit cap is zero or below, so nothing is added and the cut
            // amount ends the loop.
            if (amount > 0)
            {
                caravanSellResources.Add(new ResourceCostTuple(resourceInfo.resource, amount));
                totalEffectiveWeight -= amount * caravanWeight;
            }

            //We have run out of capacity, so we stop adding resources
            if (preUpdateAmount != amount) { break; }
        }

        List<WorldNPC> caravanMembers = caravan.GetMembers();
        int memberIndex = 0;
        // Lots are dealt round-robin: with 3 members and 5 lots, members 0, 1, 2, 0, 1 receive
        // them. The modulo needs at least one member.
        foreach (ResourceCostTuple sellResource in caravanSellResources)
        {
            WorldNPC npc = caravanMembers[memberIndex];
            memberIndex = (memberIndex + 1) % caravanMembers.Count;

            Inventory inventory = (Inventory)npc.GetInventory();
            inventory.AddResource(sellResource.first, sellResource.second);
            inventory.BlockResources(sellResource.first, sellResource.second);
        }

        //Put animals on the caravan
        if (Random.Range(0f, 1f) <= this.caravanData.animalSpawnChance)
        {
            // Gives a count from min to max inclusive: min 1 and max 3 yield Random.Range(0, 3),
            // i.e. 0..2, plus 1.
            int addAmount = this.caravanData.animalSpawnAmountMin + Random.Range(0, 1 + this.caravanData.animalSpawnAmountMax - this.caravanData.animalSpawnAmountMin);

            List<AnimalAsset> animalTypes = new List<AnimalAsset>();

            foreach (AnimalName animalName in System.Enum.GetValues(typeof(AnimalName)))
            {
                AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
                if (animalAsset.soldByCaravan)
                {
                    animalTypes.Add(animalAsset);
                }
            }

            for (int i = 0; i < addAmount; i++)
            {
                // Each animal is drawn independently from the types flagged soldByCaravan, so a
                // type can repeat.
                AnimalAsset randAsset = animalTypes[Random.Range(0, animalTypes.Count)];
                WorldAnimal generatedAnimal = AnimalManager.instance.GenerateAnimal(randAsset.animalName, false, true);

                caravan.AddAnimalMember(generatedAnimal);
            }
        }

        //Spawn the family and set it up
        ActiveOrganization newCaravan = NPCManager.instance.SpawnFamilyAtBorderWithDelay(caravan, spawnPoint, true);
        // Store, storage, sell list and animal trade lists are all set before OnCaravanSpawned
        // fires, so listeners see a complete caravan.
        newCaravan.SetCaravanStore(storeBehavior);
        newCaravan.SetCaravanStorage(storageBehavior);
        newCaravan.SetCaravanSellResources(caravanSellResources);
        newCaravan.CalculateAnimalSellAndPurchaseList();

        this.OnCaravanSpawned.Invoke(newCaravan);
    }

    public CaravanData GetCaravanData()
    {
        return this.caravanData;
    }

    void OnWorldNPCDeathWithFamily(WorldNPC npc, AIAgentDamageType aiAgentDamageType)
    {
        // Only hunger, hyperthermia, hypothermia and fight deaths of NPCs whose base organization
        // is a caravan count. The notification fires only while the debuff is absent, but
        // AddDebuff runs on every such death. While present, the debuff blocks spawns in
        // OnHourTick.
        if (aiAgentDamageType == AIAgentDamageType.Hunger || aiAgentDamageType == AIAgentDamageType.Hyperthermia || aiAgentDamageType == AIAgentDamageType.Hypothermia || aiAgentDamageType == AIAgentDamageType.Fight)
        {
            if (npc.GetBaseOrganization().GetOrganizationType() == OrganizationType.Caravan)
            {
                if (!PlayerManager.instance.settlementDebuffModule.HasDebuff(SettlementDebuffType.UnsafeMarketplace))
                {
                    NotificationManager.instance.TriggerNotification(NotificationName.UnsafeMarketplace, NotificationContextTypeName.Default, null, new List<INotificationTarget> { npc });
                }

                PlayerManager.instance.settlementDebuffModule.AddDebuff(DebuffManager.instance.CreateDebuff<SettlementDebuffType>(SettlementDebuffType.UnsafeMarketplace));
            }
        }
    }

    /// <summary>
    /// Ranking record for one candidate resource; the sort reads finalDemand, profit,
    /// demandedButNotOffered and randVal.
    /// </summary>
    public struct ResourceDemandSortElement
    {
        public ResourceName resource;
        public int finalDemand;
        public float pricePercentageDifference;
        /// <summary>
        /// Breaks ties between otherwise equal candidates at random.
        /// </summary>
        public int randVal;
        public int price;
        public int profit;
        public int demandedButNotOffered;
    }
}
