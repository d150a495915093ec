/*
 * Owns the animal databases and factory, and runs wild-animal circulation on the game's minute
 * tick. While the number of free herds is below a cap scaled by map area, each species rolls a
 * chance to send a herd in from the map border. An arriving herd is placed at a weighted border
 * cell, and its animals are queued in a delayed-spawn list that releases them one by one. Free
 * herds are grouped by species for counting and saving. Loading runs in three passes (load, bind,
 * after-loading), each going through the herd, base, world and active databases in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimalManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// One scored cell on the outer ring of the low-resolution grid; value is its weight in the
    /// weighted random pick in SpawnHerdAtBorder.
    /// </summary>
    public class RelocationCell
    {
        public Vector2Int cellID;
        public float value;
    }

    /// <summary>
    /// Set in Awake. AnimalDelayedSpawnData.BindSaveData and SpawnHerdAtBorder reach the databases
    /// through it.
    /// </summary>
    public static AnimalManager instance;

    /// <summary>
    /// Every species except Undefined; OnMinuteTick shuffles it in place each tick, so the order in
    /// which species roll changes from tick to tick.
    /// </summary>
    public List<AnimalName> randomAnimalNames;

    public AnimalLimitationsAdjusted animalLimitationsAdjustedEvent;
    public List<ActiveAnimal> activeAnimals;
    /// <summary>
    /// Herds outside any organization, grouped by species; used for the herd cap, the free-animal
    /// counts and the save data.
    /// </summary>
    public Dictionary<AnimalName, List<Herd>> freeHerds;
    public AnimalData animalData;
    public StandardAnimalUnit standardAnimalUnit;
    public HerdChangedEvent OnHerdRemoved;

    public GameObject animalPrefab;
    public BaseAnimalDB baseAnimalDB;
    public WorldAnimalDB worldAnimalDB;
    public ActiveAnimalDB activeAnimalDB;
    public HerdDB herdDB;
    public AnimalFactory animalFactory;

    public AnimalTextureLibrary animalTextureLibrary;
    /// <summary>
    /// Herds whose animals are still being released one at a time; an entry is removed when its
    /// remaining animals run out.
    /// </summary>
    private List<AnimalDelayedSpawnData> delayedSpawns;

    public ComputeShader visualComputeShader;

    /// <summary>
    /// Builds every database and collection before any load or tick can touch them; the factory
    /// takes the prefab and compute shader assigned on the component.
    /// </summary>
    private void Awake()
    {
        instance = this;
        baseAnimalDB = new BaseAnimalDB();
        worldAnimalDB = new WorldAnimalDB();
        activeAnimalDB = new ActiveAnimalDB();
        herdDB = new HerdDB();
        animalTextureLibrary = new AnimalTextureLibrary();

        animalFactory = new AnimalFactory(animalPrefab, visualComputeShader);
        activeAnimals = new List<ActiveAnimal>();
        freeHerds = new Dictionary<AnimalName, List<Herd>>();
        delayedSpawns = new List<AnimalDelayedSpawnData>();
        animalLimitationsAdjustedEvent = new AnimalLimitationsAdjusted();

        randomAnimalNames = new List<AnimalName>();
        OnHerdRemoved = new HerdChangedEvent();

        // Enum.GetValues yields each value once, so the name list has no duplicates.
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            if (animalName != AnimalName.Undefined)
            {
                randomAnimalNames.Add(animalName);
            }
        }
    }

    public void InitNewGameData()
    {

    }

    #region Animal Generation / Spawning

    /// <summary>
    /// Takes the herd's species from the first animal, so the list must not be empty; the herd gets
    /// the given position and leaving flag and is registered as free.
    /// </summary>
    public Herd CreateNewHerd(List<ActiveAnimal> animals, Vector3Int startPoint, bool isLeaving)
    {
        // Create Herd from creatures
        Herd herd = animalFactory.GenerateEmptyHerd(animals[0].animalName);
        for (int m = 0; m < animals.Count; m++)
        {
            herd.AddAnimal(animals[m].worldAnimal);
        }
        herd.herdPosition = startPoint;
        herd.herdPositionIsLeaving = isLeaving;
        
        // Refer Herd
        AddHerdToDict(herd);
        
        return herd;
    }
    
    /// <summary>
    /// The factory builds the herd from the species' spawn settings, and the new herd is registered
    /// as free before it is returned.
    /// </summary>
    public Herd GenerateHerd(AnimalData.Data spawnData)
    {
        Herd herd = animalFactory.GenerateHerd(spawnData);
        AddHerdToDict(herd);
        return herd;
    }

    /// <summary>
    /// Returns the generated ActiveAnimal.
    /// </summary>
    public ActiveAnimal TrySpawnAnimal(WorldAnimal animal, Vector3Int pos, bool callAfterLoadingFinished)
    {
        // Despite the name, nothing here can refuse the spawn: the active animal is always created
        // and placed at pos.
        ActiveAnimal activeAnimal = animalFactory.GenerateActiveAnimal(animal);
        activeAnimal.Spawn(pos);
        if (callAfterLoadingFinished)
        {
            // Advances the enumerator a single step, running only its first segment synchronously
            // without a coroutine runner.
            activeAnimal.AfterLoadingFinished().MoveNext();
        }

        return activeAnimal;
    }

    /// <summary>
    /// Only use this to initially spawn caravans or other Herds. 
    /// </summary>
    public void SpawnHerdImmediate(Herd herd, Vector3Int spawnPoint)
    {
        // Spawn tile objects
        herd.Spawn(spawnPoint);

        // Spawn NPC
        List<IDBItem> animals = new List<IDBItem>(herd.GetAnimals());
        // The herd's animals are passed to the NPC spawner as generic database items, all at the
        // same spawn point.
        NPCManager.GenericSpawnImmediate(spawnPoint, animals);
    }
   
    /// <summary>
    /// Creates a species list the first time that species is seen; a herd added twice is stored
    /// twice and counted twice.
    /// </summary>
    private void AddHerdToDict(Herd herd)
    {
        if (!freeHerds.TryGetValue(herd.animalName, out var herds))
        {
            herds = new List<Herd>();
            freeHerds.Add(herd.animalName, herds);
        }

        herds.Add(herd);
    }

    /// <summary>
    /// Passes straight to the factory; the optional flags default to false.
    /// </summary>
    public WorldAnimal GenerateAnimal(AnimalName animalType, bool withHumanEquipment, bool withTargetSexRatio = false, bool limitAgeBelowOnlyButchering = false)
    {
        return animalFactory.GenerateRandomAnimal(animalType, withHumanEquipment, withTargetSexRatio, limitAgeBelowOnlyButchering);
    }

    #endregion

    #region Save / Load / Init

    /// <summary>
    /// Each database writes its own records, then freeHerds is flattened into one ID array. On
    /// load, the species grouping is rebuilt from each herd's animalName.
    /// </summary>
    public ISerializableItem Serialize()
    {
        AnimalManagerSaveData saveData = new AnimalManagerSaveData();
        saveData.herdDBSaveData = (ObjectDBSaveData<HerdSaveData>)herdDB.Serialize();
        saveData.baseAnimalDBSaveData = (WeakReferenceDBSaveData<BaseAnimalSaveData>)baseAnimalDB.Serialize();
        saveData.worldAnimalDBSaveData = (ObjectDBSaveData<WorldAnimalSaveData>)worldAnimalDB.Serialize();
        saveData.activeAnimalDBSaveData = (ObjectDBSaveData<ActiveAnimalSaveData>)activeAnimalDB.Serialize();

        List<Herd> allFreeHerds = new List<Herd>();
        foreach (List<Herd> herds in freeHerds.Values)
        {
            allFreeHerds.AddRange(herds);
        }

        // When no free herds exist, freeHerdIDs is left unset and freeHerdsExist tells
        // BindSaveData not to read it.
        if (allFreeHerds.Count > 0)
        {
            saveData.freeHerdsExist = true;
            saveData.freeHerdIDs = new int[allFreeHerds.Count];
            for (int i = 0; i < allFreeHerds.Count; i++)
            {
                saveData.freeHerdIDs[i] = allFreeHerds[i].GetNumID();
            }
        }
        else
        {
            saveData.freeHerdsExist = false;
        }

        // Each pending spawn writes its own record, in list order.
        saveData.delayedSpawns = new List<AnimalDelayedSpawnDataSaveData>(delayedSpawns.Count);
        foreach (AnimalDelayedSpawnData spawnData in delayedSpawns)
        {
            saveData.delayedSpawns.Add((AnimalDelayedSpawnDataSaveData)spawnData.Serialize());
        }

        return saveData;
    }

    /// <summary>
    /// First pass: each database reads its own records; yield return 0 spreads the work across
    /// frames. Each nested enumerator gets one MoveNext, so only its first step runs.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        AnimalManagerSaveData saveDataT = (AnimalManagerSaveData)saveData;

        herdDB.LoadSaveData(saveDataT.herdDBSaveData).MoveNext();
        yield return 0;

        baseAnimalDB.LoadSaveData(saveDataT.baseAnimalDBSaveData).MoveNext();
        yield return 0;

        worldAnimalDB.LoadSaveData(saveDataT.worldAnimalDBSaveData).MoveNext();
        yield return 0;

        activeAnimalDB.LoadSaveData(saveDataT.activeAnimalDBSaveData).MoveNext();
        yield return 0;

        // A null list creates no delayed spawns.
        if (saveDataT.delayedSpawns != null)
        {
            for (int i = 0; i < saveDataT.delayedSpawns.Count; i++)
            {
                // Appended in save order; BindSaveData pairs these entries with the saved records
                // by index, so the two orders must match.
                AnimalDelayedSpawnData spawnData = new AnimalDelayedSpawnData();
                spawnData.LoadSaveData(saveDataT.delayedSpawns[i]).MoveNext();
                delayedSpawns.Add(spawnData);
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Second pass: turns saved IDs into object references. This needs every database to have
    /// finished LoadSaveData, because herds and animals are looked up by ID.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        AnimalManagerSaveData saveDataT = (AnimalManagerSaveData)saveData;

        herdDB.BindSaveData(saveDataT.herdDBSaveData).MoveNext();
        yield return 0;

        baseAnimalDB.BindSaveData(saveDataT.baseAnimalDBSaveData).MoveNext();
        yield return 0;

        worldAnimalDB.BindSaveData(saveDataT.worldAnimalDBSaveData).MoveNext();
        yield return 0;

        activeAnimalDB.BindSaveData(saveDataT.activeAnimalDBSaveData).MoveNext();
        yield return 0;

        if (saveDataT.freeHerdsExist)
        {
            for (int i = 0; i < saveDataT.freeHerdIDs.Length; i++)
            {
                // Each herd ID is resolved and regrouped under its species.
                AddHerdToDict(herdDB.GetItemByID(saveDataT.freeHerdIDs[i]));
            }
        }
        yield return 0;

        if (saveDataT.delayedSpawns != null)
        {
            for (int i = 0; i < saveDataT.delayedSpawns.Count; i++)
            {
                // Indexing from 0 assumes delayedSpawns was empty before LoadSaveData appended to
                // it.
                delayedSpawns[i].BindSaveData(saveDataT.delayedSpawns[i]).MoveNext();
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Third pass: circulation and delayed spawns cannot run before the minute listener is attached
    /// here, which happens after every bind has finished.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        herdDB.AfterLoadingFinished().MoveNext();
        baseAnimalDB.AfterLoadingFinished().MoveNext();
        worldAnimalDB.AfterLoadingFinished().MoveNext();
        activeAnimalDB.AfterLoadingFinished().MoveNext();

        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);

        foreach (AnimalDelayedSpawnData spawnData in delayedSpawns)
        {
            spawnData.AfterLoadingFinished().MoveNext();
        }

        yield return 0;
    }
    #endregion

    #region Restore animal elements if gameobject is null

    /// <summary>
    /// These restore helpers pass saved records to the factory, which rebuilds the matching
    /// objects.
    /// </summary>
    public BaseAnimal RestoreBaseAnimal(BaseAnimalSaveData saveData)
    {
        return animalFactory.RestoreBaseAnimal(saveData);
    }

    public WorldAnimal RestoreWorldAnimal(WorldAnimalSaveData saveData)
    {
        return animalFactory.RestoreWorldAnimal(saveData);
    }

    public ActiveAnimal RestoreActiveAnimal(ActiveAnimalSaveData saveData)
    {
        return animalFactory.RestoreActiveAnimal(saveData);
    }

    public Herd RestoreHerd(HerdSaveData saveData)
    {
        return animalFactory.RestoreHerd(saveData);
    }

    public void UpdateAnimalVisuals(BaseAnimal activeAnimal)
    {
        animalFactory.UpdateAnimalVisuals(activeAnimal);
    }
    #endregion

    #region HumanBehaviourActions
    /// <summary>
    /// Returns early only when both parents are null. Children join the organization if one is
    /// given, otherwise the herd. With neither, a new empty herd of the mother's species is made;
    /// it is not added to freeHerds here.
    /// </summary>
    public void SpawnChildForParents(BaseAnimal parentWoman, BaseAnimal parentFather, ActiveOrganization activeOrganization, Herd herd, Vector3Int spawnPos)
    {
        if(parentWoman == null && parentFather == null)
        {
            return;
        }
        
        List<WorldAnimal> childAnimals = animalFactory.GenerateKidsFromChildbirthAnimals(parentWoman, parentFather);

        // If no active organization is found and no herd is found, create a new herd
        if (activeOrganization == null && herd == null)
        {
            herd = animalFactory.GenerateEmptyHerd(parentWoman.animalName );
        }

        foreach (WorldAnimal childAnimal in childAnimals)
        {
            if(activeOrganization != null)
            {
                activeOrganization.worldOrganization.AddAnimalMember(childAnimal);
            }
            else if (herd != null)
            {
                herd.AddAnimal(childAnimal);
            }
            
            // The child's own after-loading step runs before TrySpawnAnimal runs the same step for
            // the new active animal.
            childAnimal.AfterLoadingFinished().MoveNext();
            TrySpawnAnimal(childAnimal, spawnPos, true);
        }
    }
    #endregion

    #region ButcheryActions
    /// <summary>
    /// Converts the species' linked butchery outputs into resource name and amount pairs, one per
    /// link, in asset order.
    /// </summary>
    public List<ResourceCostTuple> GetResourceProductionFromButchery(AnimalName animalName)
    {
        AnimalAsset animalAsset = animalFactory.GetAnimalAsset(animalName);
        List<ResourceCostTuple> butcheryProduction = new List<ResourceCostTuple>();
        foreach(ResourceLinkWithAmount resourceLinkWithAmount in animalAsset.butcheryProductionLinked)
        {
            butcheryProduction.Add(new ResourceCostTuple(resourceLinkWithAmount.resource.resourceName, resourceLinkWithAmount.amount));
        }

        return butcheryProduction;
    }
    #endregion
    #region getter
    /// <summary>
    /// An asset counts as tradeable when its species is not Undefined and it is not hunted by
    /// hunters.
    /// </summary>
    public List<AnimalAsset> GetAllTradeableAnimals()
    {
        List<AnimalAsset> tradeableAnimals = new List<AnimalAsset>();
        foreach (KeyValuePair<AnimalName, AnimalAsset> animalAsset in animalFactory.GetAnimalAssets())
        {
            if (animalAsset.Value.animalName == AnimalName.Undefined)
            {
                continue;
            }
            if (animalAsset.Value.isHuntedByHunters)
            {
                continue;
            }
            tradeableAnimals.Add(animalAsset.Value);
        }

        return tradeableAnimals;
    }

    public int GetAnimalEatWeightPerDay(AnimalName animalName)
    {
        return animalFactory.GetAnimalEatWeightPerDay(animalName);
    }

    public List<ResourceName> GetAnimalFeederResources(AnimalName animalName)
    {
        return animalFactory.GetAnimalFeederResources(animalName);
    }

    public Dictionary<AnimalName, HashSet<ResourceName>> GetAnimalFeederResourceSets()
    {
        return animalFactory.GetAnimalFeederResourceSets();
    }

    public int GetOffspringBasePrice(AnimalName animalName)
    {
        return animalFactory.GetNormalAnimalStartingPrice(animalName);
    }

    public AnimalAsset GetAnimalAsset(AnimalName animalName)
    {
        return animalFactory.GetAnimalAsset(animalName);
    }
    #endregion
    #region relocation
    /// <summary>
    /// Scores a border cell for carnivores: the biome counts half, herbivores attract, and
    /// carnivores, settlements and NPCs repel. The result is floored at 0.05, so every cell keeps a
    /// small weight. Example: biome 1, herbivores 0.4, carnivores 0.2, settlement 0, NPC 0 gives
    /// 0.5 + 0.4 - 0.1 = 0.8.
    /// </summary>
    public static float CalculateRelocationCellValueForCarnivore(Vector2Int cellID, LowResGrid biomGrid, LowResGrid settlementGrid, LowResGrid herbivoreGrid, LowResGrid carnivoreGrid, LowResGrid npcGrid)
    {
        float biomMultiplier = 0.5f;
        float sameRuleMultiplier = 1.0f;
        float enemyRuleMultiplier = -0.5f;
        float settlementMultiplier = -1.0f;
        float npcMultiplier = -0.5f;
        float cellValue = biomMultiplier * biomGrid.GetValue(cellID) + herbivoreGrid.GetValue(cellID) * sameRuleMultiplier + carnivoreGrid.GetValue(cellID) * enemyRuleMultiplier + settlementGrid.GetValue(cellID) * settlementMultiplier + npcGrid.GetValue(cellID) * npcMultiplier;
        return Mathf.Max(0.05f, cellValue);
    }

    /// <summary>
    /// Scores a border cell for herbivores: the biome counts fully, and herbivores, carnivores and
    /// settlements subtract. The NPC term is not added to the sum; it only takes part in the Max.
    /// </summary>
    public static float CalculateRelocationCellValueForHerbivore(Vector2Int cellID, LowResGrid biomGrid, LowResGrid settlementGrid, LowResGrid herbivoreGrid, LowResGrid carnivoreGrid, LowResGrid npcGrid)
    {
        float biomMultiplier = 1.0f;
        float enemyRuleMultiplier = -0.5f;
        float sameRuleMultiplier = -0.5f;
        float settlementMultiplier = -1.0f;
        float npcMultiplier = -0.1f;
        float cellValue = biomMultiplier * biomGrid.GetValue(cellID) + herbivoreGrid.GetValue(cellID) * sameRuleMultiplier + carnivoreGrid.GetValue(cellID) * enemyRuleMultiplier + settlementGrid.GetValue(cellID) * settlementMultiplier;
                // Example: biome 0.8, herbivores 0.2, carnivores 0.4, settlement 0.1 gives 0.8 -
                // 0.1 - 0.2 - 0.1 = 0.4, and with a non-negative NPC value the Max returns 0.4.
                cellValue = Mathf.Max(new[] { 0.05f, cellValue, npcGrid.GetValue(cellID) * npcMultiplier });
        return cellValue;
    }
    #endregion

    #region free animals
    /// <summary>
    /// Adds all herds currently owned in the free herds set up.
    /// </summary>
    /// <param name="animalName">AnimalID for thats species</param>
    public int GetFreeAnimalAmount(AnimalName animalName)
    {
        // Sums the animals over every free herd of the species; a species with no list gives 0.
        int count = 0;
        if (freeHerds.TryGetValue(animalName, out List<Herd> herds))
        {
            foreach (Herd herd in herds)
            {
                count += herd.GetAnimals().Count;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts herds, not animals, across all species; this is the number the circulation cap is
    /// compared against.
    /// </summary>
    private int GetFreeHerdAmount()
    {
        int count = 0;
        foreach (KeyValuePair<AnimalName, List<Herd>> animalHerd in freeHerds)
        {
            count += animalHerd.Value.Count;
        }

        return count;
    }

    /// <summary>
    /// Same sum as GetFreeAnimalAmount, but skips herds marked as leaving.
    /// </summary>
    public int GetNonLeavingFreeAnimalAmount(AnimalName animalName)
    {
        int count = 0;
        if (freeHerds.TryGetValue(animalName, out List<Herd> herds))
        {
            foreach (Herd herd in herds)
            {
                if(!herd.herdPositionIsLeaving)
                {
                    count += herd.GetAnimals().Count;
                }
            }
        }

        return count;
    }

    #endregion

    /// <summary>
    /// Lists every species except Undefined and those marked unobtainable.
    /// </summary>
    public List<AnimalName> GetAllActiveAnimalTypes()
    {
        List<AnimalName> animalNames = new List<AnimalName>();
        foreach (KeyValuePair<AnimalName, AnimalAsset> animalAsset in animalFactory.GetAnimalAssets())
        {
            if (animalAsset.Key == AnimalName.Undefined)
            {
                continue;
            }
            if (animalAsset.Value.unobtainable)
            {
                continue;
            }
            animalNames.Add(animalAsset.Key);
        }
        return animalNames;
    }
   
    #region Animal Spawning
    /// <summary>
    /// Runs circulation first and then advances pending spawns. New herds are rolled only while the
    /// free-herd count is below the cap scaled to map size.
    /// </summary>
    private void OnMinuteTick(uint minute, uint deltaMinutes)
    {
        // Animal circulation
        {
            int currentAnimalHerds = GetFreeHerdAmount();
            int maxAnimalHerds = GetMaxHerdsOnMapByMapSize();
            if (currentAnimalHerds < maxAnimalHerds)
            {
                Utils.RandomizeList(randomAnimalNames);
                foreach (AnimalName animalName in randomAnimalNames)
                {
                    // Skips ignored species, Undefined and species with a zero spawn interval; the
                    // zero check also keeps the division below from dividing by zero.
                    if (animalData.spawnData[animalName.GetHashCode()].temporaryIngore || animalName == AnimalName.Undefined || animalData.spawnData[animalName.GetHashCode()].GetSpawnOneHerdPerMinutes() == 0)
                    {
                        continue;
                    }

                    AnimalAsset animalAsset = animalFactory.GetAnimalAsset(animalName);
                    SeasonName curSeason = GameManager.instance.GetCurrentSeasonName();
                    SeasonName nextSeason = Utils.GetNextSeasonName(curSeason);
                    uint oldDay = WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
                    uint seasonLength = WorldTime.daysInSeason;
                    // Seasons are combined as bit flags; a species can arrive only when the
                    // current season is one of its active seasons.
                    if ((curSeason & animalAsset.GetActiveSeasons()) != 0)
                    {
                        // If the next season is not active, arrivals stop for the last part of the
                        // season. Example: with 30-day seasons and a fraction of 0.2, 30 - 6 = 24,
                        // so only days 0 to 23 can spawn.
                        if ((nextSeason & animalAsset.GetActiveSeasons()) != 0
                            || oldDay < (seasonLength - Mathf.RoundToInt(seasonLength * animalData.leaveDayPercentageOfSeason)))
                        {
                            // The per-minute chance is map scaling divided by the interval, and
                            // the chance of no spawn is compounded over deltaMinutes. Example:
                            // scaling 2 and interval 1000 give 0.002; over 10 minutes, 0.998^10 ≈
                            // 0.980, so about a 2% chance of a spawn.
                            float chance = GetMapSizeScaling() * (1.0f / animalData.spawnData[animalName.GetHashCode()].GetSpawnOneHerdPerMinutes());
                            float chanceForNoSpawn = Mathf.Pow(1.0f - chance, deltaMinutes);
                            if (UnityEngine.Random.value >= chanceForNoSpawn)
                            {
                                SpawnHerdAtBorder(animalName);
                                // Counted at once, because the herd is queued immediately, so the
                                // cap holds even within a single tick.
                                currentAnimalHerds++;
                                if (currentAnimalHerds >= maxAnimalHerds)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }


            }
        }
        // Pending spawns advance on every tick, even when the cap blocks new herds.
        DelayedSpawnOnMinuteTick(minute, deltaMinutes);
    }

    /// <summary>
    /// Scores each cell on the outer ring of the low-resolution grid and picks one at random,
    /// weighted by score. The cell becomes a random map tile inside it, and walkable tiles up to 10
    /// along the map edge become candidates. There are at most 30 tries; if all fail, no herd is
    /// created.
    /// </summary>
    private void SpawnHerdAtBorder(AnimalName animalName)
    {
        AnimalAsset animalAssets = instance.GetAnimalAsset(animalName);
        TerrainTypeName biomType = animalAssets.preferredBiome;
        LowResGrid biomGrid = WorldManager.instance.biomGrids[biomType];
        LowResGrid settlementGrid = WorldManager.instance.settlementGrid;
        LowResGridWithTargets<ActiveAnimal> herbivoreGrid = WorldManager.instance.herbivoreGrid;
        LowResGridWithTargets<ActiveAnimal> carnivoreGrid = WorldManager.instance.carnivoreGrid;
        LowResGridWithTargets<ActiveNPC> npcGrid = WorldManager.instance.allNPCGrid;
        // Number of map tiles per low-resolution cell along each axis; used below to turn a cell
        // index into tile coordinates.
        int assetScale = instance.animalData.animalLowResGridScaleFactor;

        List<RelocationCell> relocationCells = new List<RelocationCell>();
        // Dimension 0 serves as the x index and dimension 1 as the y index of the cellIDs built
        // below.
        int cols = biomGrid.grid.GetLength(0);
        int rows = biomGrid.grid.GetLength(1);
        float maxValue;
        int orthoLenght;
        int limit;
        List<Vector3Int> spawnPositions;
        bool posFound;
        // Evaluate entire outside part
        {
            if (animalAssets.carnivore)
            {
                // The top and bottom rows include the corners; the side loops run from 1 to rows -
                // 2, so no corner is scored twice.
                for (int y = 0; y < cols; y++)
                {
                    Vector2Int top = new Vector2Int(y, 0);
                    relocationCells.Add(new RelocationCell { cellID = top, value = AnimalManager.CalculateRelocationCellValueForCarnivore(top, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                    Vector2Int bottom = new Vector2Int(y, rows - 1);
                    relocationCells.Add(new RelocationCell { cellID = bottom, value = AnimalManager.CalculateRelocationCellValueForCarnivore(bottom, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                }

                for (int x = 1; x < rows - 1; x++)
                {
                    Vector2Int left = new Vector2Int(0, x);
                    relocationCells.Add(new RelocationCell { cellID = left, value = AnimalManager.CalculateRelocationCellValueForCarnivore(left, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                    Vector2Int right = new Vector2Int(cols - 1, x);
                    relocationCells.Add(new RelocationCell { cellID = right, value = AnimalManager.CalculateRelocationCellValueForCarnivore(right, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                }
            }
            else
            {
                for (int y = 0; y < cols; y++)
                {
                    Vector2Int top = new Vector2Int(y, 0);
                    relocationCells.Add(new RelocationCell { cellID = top, value = AnimalManager.CalculateRelocationCellValueForHerbivore(top, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                    Vector2Int bottom = new Vector2Int(y, rows - 1);
                    relocationCells.Add(new RelocationCell { cellID = bottom, value = AnimalManager.CalculateRelocationCellValueForHerbivore(bottom, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                }

                for (int x = 1; x < rows - 1; x++)
                {
                    Vector2Int left = new Vector2Int(0, x);
                    relocationCells.Add(new RelocationCell { cellID = left, value = AnimalManager.CalculateRelocationCellValueForHerbivore(left, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                    Vector2Int right = new Vector2Int(cols - 1, x);
                    relocationCells.Add(new RelocationCell { cellID = right, value = AnimalManager.CalculateRelocationCellValueForHerbivore(right, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) });
                }
            }

            // Total of all weights, used as the upper bound for the random draw.
            maxValue = 0.0f;
            foreach (RelocationCell cell in relocationCells)
            {
                maxValue += cell.value;
            }

            // Half-width, in tiles, of the strip along the edge that is searched for walkable
            // candidates.
            orthoLenght = 10;

            limit = 30;
            spawnPositions = new List<Vector3Int>();
            posFound = false;
            while (limit > 0 && !posFound)
            {
                limit--;
                // Cumulative pick. Example: weights 0.5, 1.0 and 0.5 give a total of 2.0; a draw
                // of 1.2 passes the first cell at 0.5 and stops at the second, where the running
                // sum reaches 1.5.
                float rval = UnityEngine.Random.Range(0.0f, maxValue);
                float sum = 0.0f;
                for (int i = 0; i < relocationCells.Count; i++)
                {
                    sum += relocationCells[i].value;
                    if (rval <= sum)
                    {
                        Vector2Int cellID = relocationCells[i].cellID;
                        // Randomize within cell
                        Vector3Int pos = new Vector3Int(cellID.x * assetScale + UnityEngine.Random.Range(0, assetScale), cellID.y * assetScale + UnityEngine.Random.Range(0, assetScale), 0);
                        spawnPositions.Clear();
                        // Only a tile that lies on the map edge yields candidates; an inner tile
                        // drawn from an edge cell leaves the list empty, and that try fails.
                        if (pos.x == 0 || pos.x == WorldManager.instance.worldColumns - 1)
                        {
                            for (int y = -orthoLenght; y <= orthoLenght; y++)
                            {
                                Vector3Int leftRight = new Vector3Int(pos.x, pos.y + y, 0);
                                if (WorldManager.IsWithinMapBoundaries(leftRight) && WorldManager.instance.mapData[leftRight.x, leftRight.y].IsAnimalWalkable())
                                {
                                    spawnPositions.Add(leftRight);
                                }
                            }
                        }

                        // A corner tile passes both checks and collects candidates along both
                        // edges.
                        if (pos.y == 0 || pos.y == WorldManager.instance.worldRows - 1)
                        {
                            for (int x = -orthoLenght; x <= orthoLenght; x++)
                            {
                                Vector3Int topBottom = new Vector3Int(pos.x + x, pos.y, 0);
                                if (WorldManager.IsWithinMapBoundaries(topBottom) && WorldManager.instance.mapData[topBottom.x, topBottom.y].IsAnimalWalkable())
                                {
                                    spawnPositions.Add(topBottom);
                                }
                            }
                        }

                        if (spawnPositions.Count > 0)
                        {
                            posFound = true;
                        }
                        // Stops scanning after the first matching cell whether or not a position
                        // was found; the while loop then draws again.
                        break;
                    }
                }
            }
        }

        if (posFound)
        {
            Herd herd = instance.GenerateHerd(animalData.spawnData[(int)animalName]);
            SpawnHerdAtBorderWithDelay(spawnPositions, herd);
        }

    }

    /// <summary>
    /// Places the herd at one random candidate but spawns none of its animals here;
    /// DelayedSpawnOnMinuteTick releases them later. A timer of 0 makes the first animal appear on
    /// the next tick.
    /// </summary>
    private void SpawnHerdAtBorderWithDelay(List<Vector3Int> spawnPositions, Herd herd)
    {
        Vector3Int spawnPos = spawnPositions[UnityEngine.Random.Range(0, spawnPositions.Count)];
        herd.Spawn(spawnPos);
        herd.AfterLoadingFinished().MoveNext();

        AnimalDelayedSpawnData spawnData = new AnimalDelayedSpawnData();
        spawnData.herd = herd;
        // A copy, so removing spawned animals leaves the herd's own list unchanged.
        spawnData.remainingAnimals = new List<WorldAnimal>(herd.GetAnimals());
        // The candidate list is stored as-is and reused to pick a spot for each animal.
        spawnData.spawnPositions = spawnPositions;
        spawnData.minuteTimerToNextSpawn = 0;
        foreach (WorldAnimal animal in herd.GetAnimals())
        {
            animal.SetSpawnNotifyPosition(spawnPos);
        }

        delayedSpawns.Add(spawnData);
    }

    /// <summary>
    /// Subtracts the elapsed minutes, then spawns animals while the timer is at or below zero,
    /// adding a random delay after each one. Example: timer 3, delta 10 gives -7; with delays of 4
    /// it spawns at -7 and at -3, then stops at 1.
    /// </summary>
    private void DelayedSpawnOnMinuteTick(uint minute, uint deltaMinutes)
    {
        for (int i = 0; i < delayedSpawns.Count; i++)
        {
            AnimalDelayedSpawnData spawn = delayedSpawns[i];
            spawn.minuteTimerToNextSpawn -= (int)deltaMinutes;
            while (spawn.minuteTimerToNextSpawn <= 0)
            {
                Vector3Int spawnPos = spawn.spawnPositions[UnityEngine.Random.Range(0, spawn.spawnPositions.Count)];
                // The callback overwrites spawnPos with the position the search hands it.
                GridObjectUtils.SearchWalkablePositionsInCircleAnimal(new Vector2Int(spawnPos.x, spawnPos.y), (Vector3Int pos) => { spawnPos = pos; return false; }, false, 0, 1, false);
                // Takes the last animal, so removing it does not shift the list.
                WorldAnimal animal = spawn.remainingAnimals[spawn.remainingAnimals.Count - 1];
                spawn.remainingAnimals.RemoveAt(spawn.remainingAnimals.Count - 1);

                TrySpawnAnimal(animal, spawnPos, true);
                spawn.minuteTimerToNextSpawn += UnityEngine.Random.Range(
                    animalData.minMaxRandomDelayBeteweenIndividualSpawn.x,
                    animalData.minMaxRandomDelayBeteweenIndividualSpawn.y);

                if (spawn.remainingAnimals.Count == 0)
                {
                    // Stepping i back after RemoveAt keeps the for loop from skipping the entry
                    // that moved into slot i.
                    delayedSpawns.RemoveAt(i);
                    i--;
                    break;
                }
            }
        }
    }
    #endregion

    #region Herd Logic / Feeding Domestic Animals
    public bool AnimalEatsFromDomesticFeeder(AnimalName animalName)
    {
        // True when the species has at least one feeder resource.
        return animalFactory.GetAnimalFeederResources(animalName).Count > 0 ? true : false;
    }
    #endregion

    #region Trade
    public bool IsAnimalObtainable(AnimalName animalName)
    {
        return !animalFactory.GetAnimalAsset(animalName).unobtainable;
    }

    /// <summary>
    /// Spreads a yearly figure evenly across the year: yearly produce times the desired sold share,
    /// divided by year length, written into every slot of a daysInYear array.
    /// </summary>
    public float[] GetAnimalEstimatedDailyDemand(AnimalName animalName)
    {
        float[] estimatedDailyDemand = new float[WorldTime.daysInYear];

        float estimatedDemandPerYear = animalFactory.GetNormalAnimalEstimatedProduceAmountPerYear(animalName) * MarketManager.instance.marketData.desiredSoldStockPercentage;

        float estimatedDemandPerDay = estimatedDemandPerYear / WorldTime.GetYearLengthInDays();
        for (int i = 0; i < estimatedDailyDemand.Length; i++)
        {
            estimatedDailyDemand[i] = estimatedDemandPerDay;
        }

        return estimatedDailyDemand;
    }

    public float[] GetNormalAnimalEstimatedDailySupply(AnimalName animalName)
    {
        // Same even spread as the demand method, without the sold-share factor.
        float[] estimatedDailySupply = new float[WorldTime.daysInYear];

        float estimatedDemandPerYear = animalFactory.GetNormalAnimalEstimatedProduceAmountPerYear(animalName);
        float estimatedDemandPerDay = estimatedDemandPerYear / WorldTime.GetYearLengthInDays();
        for (int i = 0; i < estimatedDailySupply.Length; i++)
        {
            estimatedDailySupply[i] = estimatedDemandPerDay;
        }

        return estimatedDailySupply;
    }

    public float[] GetNormalAnimalEstimatedDailyStock(AnimalName animalName)
    {
        return MarketManager.instance.GetBaseDailyStockReference();
    }

    public int GetStandardAnimalUnitStartingPrice()
    {
        return standardAnimalUnit.calculatedBasePrice;
    }

    public float GetStandardAnimalUnitAverageDailyDemand()
    {
        return standardAnimalUnit.averageDailyDemandPerButcher;
    }

    public float[] GetStandardAnimalUnitEstimatedDailyDemand()
    {
        float[] estimatedDailyDemand = new float[WorldTime.daysInYear];

        // Same calculation as the per-species demand, using the standard unit's yearly produce.
        float estimatedDemandPerYear = standardAnimalUnit.estimatedProduceAmountPerYear * MarketManager.instance.marketData.desiredSoldStockPercentage;

        float estimatedDemandPerDay = estimatedDemandPerYear / WorldTime.GetYearLengthInDays();
        for (int i = 0; i < estimatedDailyDemand.Length; i++)
        {
            estimatedDailyDemand[i] = estimatedDemandPerDay;
        }

        return estimatedDailyDemand;
    }

    public float[] GetStandardAnimalUnitEstimatedDailySupply()
    {
        float[] estimatedDailySupply = new float[WorldTime.daysInYear];

        float estimatedDemandPerYear = standardAnimalUnit.estimatedProduceAmountPerYear;
        float estimatedDemandPerDay = estimatedDemandPerYear / WorldTime.GetYearLengthInDays();
        for (int i = 0; i < estimatedDailySupply.Length; i++)
        {
            estimatedDailySupply[i] = estimatedDemandPerDay;
        }

        return estimatedDailySupply;
    }

    public float[] GetStandardAnimalUnitEstimatedDailyStock()
    {
        return MarketManager.instance.GetBaseDailyStockReference();
    }

    public float GetStandardAnimalUnitRatio(AnimalName animalName)
    {
        return animalFactory.GetStandardAnimalUnitRatio(animalName);
    }

    public float GetCorpseDailyBaseMaxSellAmountPerFamily()
    {
        return standardAnimalUnit.corpseDailyBaseMaxSellAmountPerFamily;
    }
    #endregion

    #region Cleanup
    /// <summary>
    /// Map area relative to 128 by 128 tiles: a 256 by 128 map gives 2.0 and a 64 by 64 map gives
    /// 0.25.
    /// </summary>
    private float GetMapSizeScaling()
    {
        return WorldManager.instance.worldColumns * WorldManager.instance.worldRows / (128.0f * 128.0f);
    }

    public int GetMaxHerdsOnMapByMapSize()
    {
        // Example: a cap of 10 on a 64 by 64 map gives 2.5, which Mathf.RoundToInt rounds to the
        // even value 2.
        return Mathf.RoundToInt(animalData.maxHeardsOnMap * GetMapSizeScaling());

    }
    public void LateUpdateCleanup()
    {
        // Destroys marked items in the active, world and herd databases, in that order.
        activeAnimalDB.DestroyMarkedItems();
        worldAnimalDB.DestroyMarkedItems();
        herdDB.DestroyMarkedItems();
    }

    private void OnDestroy()
    {
        animalFactory.OnDestroy();
        animalTextureLibrary.OnDestroy();
    }

    public bool IsSpawningHerd(Herd herd)
    {
        // Compares by reference; true while the herd still has animals waiting to appear.
        foreach(AnimalDelayedSpawnData spawnData in delayedSpawns)
        {
            if(spawnData.herd == herd)
            {
                return true;
            }
        }
        return false;
    }
    
    private void Update()
    {
        // Texture updates pause while loading is in progress.
        if (LoadingManager.instance.IsLoading())
        {
            return;
        }

        animalTextureLibrary.Update();
    }
    #endregion
}
