/*
 * Owns the world's cell grid. Each cell is a MapData holding terrain, built objects, blueprints,
 * walk friction and vegetation counters. The class also holds the seasonal terrain tilemaps, the
 * entry points on the map edges and the caches that other managers query. A new game fills the
 * grid in InitNewGameData under a fixed seed and passes it to the world generator; a loaded game
 * fills it in LoadSaveData and resolves object IDs in BindSaveData, and both paths then rely on
 * AfterLoadingFinished to build spread, blocking and entry-point state and subscribe to events.
 * Each minute tick updates the seasonal blend, may spawn a clay rock and rolls vegetation
 * spreading, while Update applies work deferred through dirty flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.Serialization;

/// <summary>
/// Scene singleton reached through instance. Most static helpers here read instance.worldColumns
/// and instance.worldRows, so they need a live instance whose grid size has already been set by
/// loading or new-game setup.
/// </summary>
public class WorldManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Assigned in Awake; when a second WorldManager wakes, the previous instance is passed to
    /// Destroy and the new one takes its place.
    /// </summary>
    public static WorldManager instance = null;
    /// <summary>
    /// Shader property IDs are looked up once. _Season receives the blended season value and
    /// _GameTimeSpeed the current game speed, both as global floats; _undergroundTexture is set on
    /// the richness material only.
    /// </summary>
    private static readonly int shaderSeasonID = Shader.PropertyToID("_Season");
    private static readonly int GameTimeSpeedID = Shader.PropertyToID("_GameTimeSpeed");
    private static readonly int undergroundTextureID = Shader.PropertyToID("_undergroundTexture");
    
    /// <summary>
    /// Grid width and height in cells, written only by LoadSaveData and InitNewGameData and 0
    /// before either runs. Flat save arrays index cell (x, y) as x + y * worldColumns.
    /// </summary>
    public int worldColumns { get; private set; } = 0;
    public int worldRows { get; private set; } = 0;

    public WorldData worldData;

    /// <summary>
    /// Growable cells, meaning cells whose terrain shares a bit with spreadVegetationMask.
    /// AfterLoadingFinished fills this list, OnTerrainChangedCalled keeps it in step, and
    /// RollForSpreadingOnMinuteTick samples spread attempts from it.
    /// </summary>
    private List<Vector3Int> spreadSpotList = new List<Vector3Int>();
    /// <summary>
    /// Per-terrain cap that normalises vegetation density in GetGrowthByDensityChance. Awake builds
    /// it from vegetationSpreadChances, so only terrains listed there have a key.
    /// </summary>
    private Dictionary<TerrainTypeName, double> vegetationMaxFilledAreaPercentageByTerrainDict;

    /// <summary>
    /// Indexed [x, y] with 0 &lt;= x &lt; worldColumns and 0 &lt;= y &lt; worldRows. Every cell is
    /// created up front during loading or new-game setup, so code here indexes it without null
    /// checks.
    /// </summary>
    public MapData[,] mapData;

    public WorldGenerator worldGenerator;

    [FormerlySerializedAs("vegetationSpreadData")] 
    public TerrainGenerationData terrainGenerationData;

    public PathingData pathingData;
    public PathFinderFast pathFinderScript;
    public Clouds clouds;
    /// <summary>
    /// Six terrain layers, each with one tilemap per season, all created in CreateTerrainTilemaps.
    /// Every season's tilemap holds the full map, and UpdateTerrainTilemapsBySeason decides which
    /// ones are visible and how opaque they are.
    /// </summary>
    public Dictionary<SeasonName, Tilemap> bedrockTilemap;
    public Dictionary<SeasonName, Tilemap> clayTilemap;
    public Dictionary<SeasonName, Tilemap> sandTilemap;
    public Dictionary<SeasonName, Tilemap> waterTilemap;
    public Dictionary<SeasonName, Tilemap> grassTilemap;
    public Dictionary<SeasonName, Tilemap> forestTilemap;

    /// <summary>
    /// Seed of the generated world. SetGenerateWorldSeed takes it from the loading manager,
    /// Serialize stores it and LoadSaveData restores it.
    /// </summary>
    public int seed;
    
    public UnityEvent<bool> pathfinderHasChanged;
    /// <summary>
    /// Raised by InvokeWorldHasChanged with the changed cells. After loading,
    /// RegenerateEntryPointsOnChange listens to it to detect changes on the map edge.
    /// </summary>
    public WorldChangedEvent worldHasChanged;
    /// <summary>
    /// Set when a changed cell lies on the outer border. Update then rebuilds entry points once and
    /// clears the flag, so several edge changes in one frame cost a single rebuild.
    /// </summary>
    private bool entryPointsDirty = false;
    public AITargetableChangedEvent targetConstructedEvent;
    public AITargetableChangedEvent targetHasBeenRemoved;
    public AITargetableChangedEvent treeSpawnedEvent;
    public AITargetableChangedEvent treeRemovedEvent;
    public AITargetableChangedEvent cropSpawnedEvent;
    public AITargetableChangedEvent cropRemovedEvent;
    
    /// <summary>
    /// Grid used for cell and world position conversion; the Terrain parent object and all terrain
    /// tilemaps hang under its transform.
    /// </summary>
    public UnityEngine.Grid worldGrid;
    [SerializeField]
    private Material terrainMaterial;
    [SerializeField]
    public Material debugMaterial;
    [SerializeField]
    public Tile debugTile;

    private Transform terrainTransform;
    /// <summary>
    /// Every cell whose terrain is Clay. MapData.SetTerrainType adds and removes entries, and
    /// OnMinuteTick picks clay rock spawn cells from this list.
    /// </summary>
    public List<MapData> cachedClayLocations;
    /// <summary>
    /// OnMinuteTick compares this count against 10% of the clay cells to decide whether rocks may
    /// still spawn; this class only reads it.
    /// </summary>
    public int cachedClayRocksAmount;
    public AvailableBlueprintsModule unownedBuildableBlueprints;
    /// <summary>
    /// One module per BuildableTierName. Awake fills both dictionaries with every enum value, so a
    /// lookup by any tier finds an entry.
    /// </summary>
    public Dictionary<BuildableTierName, AvailableBlueprintsModule> unownedNonBuildableUnrequestedBlueprints;
    public Dictionary<BuildableTierName, AvailableBlueprintsModule> unownedNonBuildableRequestedBlueprints;
    public List<IBuildableObject> unownedObjectsMarkedToBeRemoved;
    public List<IDeteriorable> unownedObjectsForRepair;
    public List<Structure> forestFeeders;

    #region Events
    
    public CropChangedEvent cropPlantedEvent;
    public ResourceAddedEvent allResourceProducedEvent;
    public ResourceAddedEvent zoneResourceProducedEvent;
    public ResourceAddedEvent resourceTaxedEvent;
    public ResourceAddedEvent resourceClergyTaxedEvent;
    public ActiveAnimalEvent animalTamedEvent;
    public SoilPercentageAdjustedEvent soilPercentageAdjustedEvent;

    #endregion
    
    /// <summary>
    /// Zones added and removed through RegisterWarehouseAdded and RegisterWarehouseRemoved.
    /// GetWarehouseZones hands out this list itself.
    /// </summary>
    private List<Zone> warehouseZones;

    /// <summary>
    /// Edge cells that GenerateEntryPoints uses as priority entry spots. When a save has none,
    /// LoadSaveData puts a single point at the map centre.
    /// </summary>
    public List<Vector3Int> spawnPoints;
    /// <summary>
    /// Walkable edge cells for each side, rebuilt from scratch by GenerateEntryPoints. A list holds
    /// either its priority spot alone or the walkable cells found by scanning outward from that
    /// spot, nearest first.
    /// </summary>
    public Dictionary<SideType, List<IAITargetable>> entryPoints;
    public Vector3Int campFirePoint;
    
    /// <summary>
    /// Radius of randomWalkListOfCircle. The circle lists below hold offsets from a centre cell,
    /// shuffled by CreateRandomListOfCircle in Awake.
    /// </summary>
    public int randomWalkListOfCircleRadius;
    public List<Vector3Int> randomWalkListOfCircle;
    public int nextRandomWalkListOfCircleIndex;
    public List<Vector3Int> randomFireplaceListOfCircle;
    public int nextRandomFireplaceListOfCircleIndex;
    public List<Vector3Int> randomExecutionListOfCircle;
    public int nextRandomExecutionListOfCircleIndex;
    public List<Vector3Int> randomIntelligenceListOfCircle;
    public int nextRandomIntelligenceListOfCircleIndex;
    public List<Vector3Int> randomBossAroundListOfCircle;
    public int nextRandomBossAroundListOfCircleIndex;

    /// <summary>
    /// Structures and decorations registered as public. Their getters return these lists as they
    /// are, and Serialize stores them by numeric ID.
    /// </summary>
    public List<Structure> sharedStructures;
    public List<Decoration> sharedDecorations;

    /**
     * Low resolution grids for animals spawning for finding the nearest spawning spot
     */
    public Dictionary<TerrainTypeName, LowResGrid> biomGrids;
    /// <summary>
    /// Low resolution grids built once per world by GenerateLowResGrids at the animal grid scale
    /// factor.
    /// </summary>
    public LowResGrid settlementGrid;
    public LowResGridWithTargets<ActiveAnimal> carnivoreGrid;
    public LowResGridWithTargets<ActiveAnimal> herbivoreGrid;
    public LowResGridWithTargets<ActiveNPC> allNPCGrid;

    public List<ActiveAnimal> herbivoreLeashMarkedAnimals;
    public List<ActiveAnimal> carnivoreLeashMarkedAnimals;
    public List<ActiveAnimal> deathMarkedAnimals;
    public OnTerrainChangedEvent terrainChangedEvent;

    //Caching
    public List<Zone> zonesWithPublicStructures;
    /// <summary>
    /// Per-terrain pathing values copied from pathingData in Awake and read by ReevaluateFriction.
    /// A terrain missing from these tables gets friction and speed 0, which makes the cell
    /// unwalkable.
    /// </summary>
    public Dictionary<TerrainTypeName, float> terrainTypeFrictionNPC;
    public Dictionary<TerrainTypeName, float> terrainTypeFrictionAnimal;
    public Dictionary<TerrainTypeName, float> terrainTypeSpeedNPC;
    public Dictionary<TerrainTypeName, float> terrainTypeSpeedAnimal;
    
    /// <summary>
    /// Maps each guard awareness intensity to a cell radius. Awake computes it as
    /// allowedRadiusValue times criminalGuardPostRadius, rounded to an int.
    /// </summary>
    public Dictionary<GuardAwarenessIntensity, int> criminalPathingGuardAwarenessValue;
    
    //Plant growth
    public List<Vector3Int> plantsInRelevantAreaListOfCircle;
    /// <summary>
    /// Bitwise OR of every terrain in vegetationSpreadChances. A cell whose terrain shares any bit
    /// with this mask counts as growable and goes into spreadSpotList.
    /// </summary>
    public TerrainTypeName spreadVegetationMask;

    #region UndergroundMiningVisuals

    [Header("Mining overview")]
    public Material undergroundMiningRichnessMaterial;
    /// <summary>
    /// Sprite stretched over the whole map to show underground mining richness. Awake creates it
    /// hidden, and SetUndergroundMiningRichnessOverlay shows or hides it.
    /// </summary>
    SpriteRenderer undergroundMiningRichnessRenderer;
    public UnityEngine.UI.Toggle undergroundMiningRichnessToggle;
    public Sprite whiteSquare;
    /// <summary>
    /// One RFloat pixel per cell, with richness in the red channel. Pixels are written with
    /// SetPixel and uploaded in Update only while undergroundMiningRichnessTextureDirty is set.
    /// </summary>
    Texture2D undergroundMiningRichnessTexture;

    private bool undergroundMiningRichnessTextureDirty = false;

    #endregion

    //Criminality
    public List<Vector3Int> criminalGuardPostCircleAreaList;

    /// <summary>
    /// Created in Awake from terrainGenerationData. It is saved, loaded, bound and finalised
    /// together with this manager.
    /// </summary>
    public TerrainAutogenerator terrainAutogenerator;

    /// <summary>
    /// Lookup tables filled in Awake from every asset of each type found under fixed Resources
    /// folders, keyed by the asset's own name field.
    /// </summary>
    public Dictionary<MountainTypeFilterTemplateName, MountainTypeFilterTemplate> mountainTypeFilterTemplates;

    public Dictionary<ClimateTemplateName, ClimateDefinition> climateTemplates;
    
    public Dictionary<MapTypeName, MapTypeDefinition> mapTypeDefinitions;

    /// <summary>
    /// Set by GenerateLowResGrids. AfterLoadingFinished builds the grids only when InitNewGameData
    /// has not already done so.
    /// </summary>
    private bool generatedLowResGrids = false;

    /// <summary>
    /// Builds every container and cached table the rest of the class uses, so later code can rely
    /// on non-null lists and dictionaries. It reads CriminalityManager, DemesneManager and
    /// NPCManager instances and the serialized pathingData and terrainGenerationData, so those
    /// singletons must already be set when this Awake runs.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // The older WorldManager is handed to Destroy, and the newest one becomes the
            // singleton.
            Destroy(instance);
            instance = this;
        }

        #region Event Init
        cropPlantedEvent = new CropChangedEvent();
        allResourceProducedEvent = new ResourceAddedEvent();
        zoneResourceProducedEvent = new ResourceAddedEvent();
        resourceTaxedEvent = new ResourceAddedEvent();
        resourceClergyTaxedEvent = new ResourceAddedEvent();

        #endregion

        animalTamedEvent = new ActiveAnimalEvent();
        soilPercentageAdjustedEvent = new SoilPercentageAdjustedEvent();
        terrainChangedEvent = new OnTerrainChangedEvent();
        forestFeeders = new List<Structure>();
        zonesWithPublicStructures = new List<Zone>();
        sharedStructures = new List<Structure>();
        sharedDecorations = new List<Decoration>();
        herbivoreLeashMarkedAnimals = new List<ActiveAnimal>();
        carnivoreLeashMarkedAnimals = new List<ActiveAnimal>();
        deathMarkedAnimals = new List<ActiveAnimal>();
        // Needs terrainGenerationData assigned in the inspector, because Awake runs before any
        // save or new-game data exists.
        terrainAutogenerator = new TerrainAutogenerator(terrainGenerationData);

        treeSpawnedEvent = new AITargetableChangedEvent();
        treeRemovedEvent = new AITargetableChangedEvent();
        cropSpawnedEvent = new AITargetableChangedEvent();
        cropRemovedEvent = new AITargetableChangedEvent();

        // Depends only on serialized worldGrid and terrainMaterial, so it can run before the map
        // size is known; the tilemaps stay empty until loading or generation.
        CreateTerrainTilemaps();

        // The overlay goes on the Content sorting layer at order 23. It is sized and positioned
        // later by InitializeUndergroundMiningVisuals, once the map size is known.
        undergroundMiningRichnessRenderer = new GameObject("Underground Mining Richness Renderer").AddComponent<SpriteRenderer>();
        undergroundMiningRichnessRenderer.sortingLayerName = "Content";
        undergroundMiningRichnessRenderer.sortingOrder = 23;
        undergroundMiningRichnessRenderer.material = undergroundMiningRichnessMaterial;
        undergroundMiningRichnessRenderer.sprite = whiteSquare;
        undergroundMiningRichnessRenderer.gameObject.SetActive(false);

        pathfinderHasChanged = new UnityEvent<bool>();
        worldHasChanged = new WorldChangedEvent();
        targetHasBeenRemoved = new AITargetableChangedEvent();
        targetConstructedEvent = new AITargetableChangedEvent();
        cachedClayLocations = new List<MapData>();
        warehouseZones = new List<Zone>();

        unownedBuildableBlueprints = new AvailableBlueprintsModule();
        unownedNonBuildableRequestedBlueprints = new Dictionary<BuildableTierName, AvailableBlueprintsModule>();
        unownedNonBuildableUnrequestedBlueprints = new Dictionary<BuildableTierName, AvailableBlueprintsModule>();
        // Every tier gets an empty requested module and an empty unrequested module, so callers
        // never need to check for a missing key.
        foreach (BuildableTierName buildType in Enum.GetValues(typeof(BuildableTierName)))
        {
            unownedNonBuildableRequestedBlueprints.Add(buildType, new AvailableBlueprintsModule());
            unownedNonBuildableUnrequestedBlueprints.Add(buildType, new AvailableBlueprintsModule());
        }

        unownedObjectsMarkedToBeRemoved = new List<IBuildableObject>();
        unownedObjectsForRepair = new List<IDeteriorable>();

        biomGrids = new Dictionary<TerrainTypeName, LowResGrid>();
        settlementGrid = new LowResGrid();
        carnivoreGrid = new LowResGridWithTargets<ActiveAnimal>();
        herbivoreGrid = new LowResGridWithTargets<ActiveAnimal>();
        allNPCGrid = new LowResGridWithTargets<ActiveNPC>();

        // Radius 5 keeps the offsets with x² + y² <= 25, which is 81 cells, in shuffled order.
        randomWalkListOfCircleRadius = 5;
        randomWalkListOfCircle = CreateRandomListOfCircle(randomWalkListOfCircleRadius);

        // Fireplace circle of radius 7: offsets with x² + y² <= 49, which is 149 cells.
        randomFireplaceListOfCircle = CreateRandomListOfCircle(7);

        randomExecutionListOfCircle = CreateRandomListOfCircle(CriminalityManager.instance.criminalityData.executionAttendanceRadius);

        // x is the minimum and y the maximum radius, so the intelligence list is a ring that
        // leaves out offsets closer than x.
        var minMaxIntelligenceRadius = DemesneManager.instance.demesneData.collectIntelligenceMinMaxRadius;

        randomIntelligenceListOfCircle = CreateRandomListOfCircle(
            minMaxIntelligenceRadius.y,
            minMaxIntelligenceRadius.x);
        
        randomBossAroundListOfCircle = CreateRandomListOfCircle(NPCManager.instance.relationshipData
            .bossingAroundExecutionStayWithinMaxDistance);
        
        // One offset list is shared by every Register and Unregister neighbourhood method.
        // Changing vegetationSpreadRadius therefore changes the area that every per-cell counter
        // covers.
        plantsInRelevantAreaListOfCircle =
            Utils.CreateCircleMaskList(terrainGenerationData.vegetationSpreadRadius);
        
        criminalGuardPostCircleAreaList =Utils.CreateCircleMaskList(pathingData.criminalGuardPostRadius, false);

        terrainTypeFrictionNPC = new Dictionary<TerrainTypeName, float>();
        terrainTypeSpeedNPC = new Dictionary<TerrainTypeName, float>();
        // Dictionary.Add throws if pathingData lists a terrain twice, so each terrain may appear
        // only once per list.
        foreach (var terrainTypeData in pathingData.npcTerrainPathingData)
        {
            terrainTypeFrictionNPC.Add(terrainTypeData.terrainName, terrainTypeData.pathingFinalFactor);
            terrainTypeSpeedNPC.Add(terrainTypeData.terrainName, terrainTypeData.pathingSpeed);
        }
        terrainTypeFrictionAnimal = new Dictionary<TerrainTypeName, float>();
        terrainTypeSpeedAnimal = new Dictionary<TerrainTypeName, float>();
        foreach (var terrainTypeData in pathingData.animalTerrainPathingData)
        {
            terrainTypeFrictionAnimal.Add(terrainTypeData.terrainName, terrainTypeData.pathingFinalFactor);
            terrainTypeSpeedAnimal.Add(terrainTypeData.terrainName, terrainTypeData.pathingSpeed);
        }
        //generate possible vegetation spread masks

        vegetationMaxFilledAreaPercentageByTerrainDict = new Dictionary<TerrainTypeName, double>();
        // Each listed terrain extends the growable mask and sets its density cap. As with the
        // pathing tables, a repeated terrain name makes Add throw.
        foreach (var terrainChance in terrainGenerationData.vegetationSpreadChances)
        {
            spreadVegetationMask = spreadVegetationMask | terrainChance.terrainName;
            vegetationMaxFilledAreaPercentageByTerrainDict.Add(terrainChance.terrainName,terrainChance.vegetationMaxFilledAreaPercentage);
        }
        
        //calculate danger values related to guard posts
        criminalPathingGuardAwarenessValue =
            new Dictionary<GuardAwarenessIntensity, int>();
        foreach (var criminalPathingData in pathingData.criminalPathingData)
        {
            // Example: allowedRadiusValue 0.4 with criminalGuardPostRadius 8 gives 3.2, which is
            // stored as 3.
            criminalPathingGuardAwarenessValue.Add(criminalPathingData.guardAwarenessIntensity
                ,Mathf.RoundToInt(criminalPathingData.allowedRadiusValue * pathingData.criminalGuardPostRadius));
        }

        mapTypeDefinitions = new Dictionary<MapTypeName, MapTypeDefinition>();
        
        // Every MapTypeDefinition asset under this Resources path is loaded. Two assets sharing a
        // mapTypeName make Add throw; the template loops below follow the same rule.
        foreach (var definition in Resources.LoadAll<MapTypeDefinition>("ScriptableObjects/MapTypeDefinitions"))
        {
            mapTypeDefinitions.Add(definition.mapTypeName,definition);
        }

        
        mountainTypeFilterTemplates = new Dictionary<MountainTypeFilterTemplateName, MountainTypeFilterTemplate>();
        
        foreach (var templates in Resources.LoadAll<MountainTypeFilterTemplate>("ScriptableObjects/MapTypeDefinitions/MountainTypeTemplates"))
        {
            mountainTypeFilterTemplates.Add(templates.templateName,templates);
        }
        
        climateTemplates = new Dictionary<ClimateTemplateName, ClimateDefinition>();
        
        foreach (var template in Resources.LoadAll<ClimateDefinition>("ScriptableObjects/MapTypeDefinitions/ClimateDefinitions"))
        {
            climateTemplates.Add(template.templateName,template);
        }
    }

    /// <summary>
    /// Creates, for each season, one tilemap per terrain layer under a new Terrain object on
    /// worldGrid. Base sorting orders step by 2, from bedrock at 0 up to forest at 10. This leaves
    /// the odd orders free for the incoming season, which SetTerrainTilemapsEnabledAndRenderedData
    /// draws one step above.
    /// </summary>
    private void CreateTerrainTilemaps()
    {
        terrainTransform = new GameObject("Terrain").transform;
        terrainTransform.parent = worldGrid.transform;
        bedrockTilemap = new Dictionary<SeasonName, Tilemap>();
        clayTilemap = new Dictionary<SeasonName, Tilemap>();
        sandTilemap = new Dictionary<SeasonName, Tilemap>();
        waterTilemap = new Dictionary<SeasonName, Tilemap>();
        grassTilemap = new Dictionary<SeasonName, Tilemap>();
        forestTilemap = new Dictionary<SeasonName, Tilemap>();

        List<SeasonName> seasons = Utils.GetSeasons();
        for (int i = 0; i < seasons.Count; i++)
        {
            SeasonName season = seasons[i];
            Tilemap bedrock = CreateSpecificTerrainTilemap("Bedrock Tilemap - " + season,
                0);
            bedrockTilemap.Add(season, bedrock);
            Tilemap clay = CreateSpecificTerrainTilemap("Clay Tilemap - " + season, 2);
            clayTilemap.Add(season, clay);
            Tilemap sand = CreateSpecificTerrainTilemap("Sand Tilemap - " + season, 4);
            sandTilemap.Add(season, sand);
            Tilemap water = CreateSpecificTerrainTilemap("Water Tilemap - " + season, 6);
            waterTilemap.Add(season, water);
            Tilemap grass = CreateSpecificTerrainTilemap("Grass Tilemap - " + season, 8);
            grassTilemap.Add(season, grass);
            Tilemap forest = CreateSpecificTerrainTilemap("Forest Tilemap - " + season,
                10);
            forestTilemap.Add(season, forest);
        }
    }

    /// <summary>
    /// Forwards the changed cells to worldHasChanged listeners. After loading, these include the
    /// edge check in RegenerateEntryPointsOnChange.
    /// </summary>
    public void InvokeWorldHasChanged(List<Vector3Int> positions, String debug)
    {
        worldHasChanged.Invoke(positions);
    }
    
    /// <summary>
    /// Rebuilds entryPoints from scratch. For each side it picks one priority spot, moves it to
    /// nearby clay where possible, then fills that side's list with walkable cells around it. Runs
    /// at the end of AfterLoadingFinished and again from Update after an edge cell changes.
    /// </summary>
    void GenerateEntryPoints()
    {
        entryPoints = new Dictionary<SideType, List<IAITargetable>>();
        entryPoints.Add(SideType.Bottom, new List<IAITargetable>());
        entryPoints.Add(SideType.Right, new List<IAITargetable>());
        entryPoints.Add(SideType.Top, new List<IAITargetable>());
        entryPoints.Add(SideType.Left, new List<IAITargetable>());

        //try get wanted starting spots
        Vector3Int prioritySpotLeft = new Vector3Int(0, Mathf.RoundToInt(worldRows / 2));
        // The defaults are the middle of each side. worldRows / 2 is integer division before
        // RoundToInt, so 81 rows give y = 40.
        Vector3Int prioritySpotTop = new Vector3Int(Mathf.RoundToInt(worldColumns / 2), worldRows - 1);
        Vector3Int prioritySpotRight = new Vector3Int(worldColumns - 1, Mathf.RoundToInt(worldRows / 2));
        Vector3Int prioritySpotBottom = new Vector3Int(Mathf.RoundToInt(worldColumns / 2), 0);

        // Each spawn point replaces the default for one side: x == 0 counts as Left, else y == 0
        // as Bottom, else the top row as Top, and anything else as Right. A later spawn point for
        // the same side wins.
        foreach (var spawnPoint in spawnPoints)
        {
            if (spawnPoint.x == 0)
            {
                prioritySpotLeft = spawnPoint;
            }
            else if (spawnPoint.y == 0)
            {
                prioritySpotBottom = spawnPoint;
            }
            else if (spawnPoint.y == worldRows - 1)
            {
                prioritySpotTop = spawnPoint;
            }
            else
            {
                prioritySpotRight = spawnPoint;
            }
        }

        //validate priority spots being clay, if not, find first clay on the side
        prioritySpotLeft = ValidateClayForPrioritySpot(SideType.Left, prioritySpotLeft);
        prioritySpotTop = ValidateClayForPrioritySpot(SideType.Top, prioritySpotTop);
        prioritySpotRight = ValidateClayForPrioritySpot(SideType.Right, prioritySpotRight);
        prioritySpotBottom = ValidateClayForPrioritySpot(SideType.Bottom, prioritySpotBottom);

        //search for additional entry points for each side
        SearchSecondaryEntryPointsForSide(SideType.Left, prioritySpotLeft);
        SearchSecondaryEntryPointsForSide(SideType.Top, prioritySpotTop);
        SearchSecondaryEntryPointsForSide(SideType.Right, prioritySpotRight);
        SearchSecondaryEntryPointsForSide(SideType.Bottom, prioritySpotBottom);
    }

    /// <summary>
    /// Edge cells of Left and Right run along y, and those of Top and Bottom along x. A negative
    /// distance steps the other way; for example, Top spot (50, 79) with distance -3 gives (47,
    /// 79).
    /// </summary>
    private Vector3Int GetNeighbourForSideSpot(SideType side, Vector3Int spot, int distance)
    {
        if (side == SideType.Left || side == SideType.Right)
        {
            return new Vector3Int(spot.x, spot.y + distance);
        }

        return new Vector3Int(spot.x + distance, spot.y);
    }

    /// <summary>
    /// If the priority spot is walkable for NPCs, it becomes the side's only entry point. Otherwise
    /// the scan moves out one step at a time in both directions along the edge and adds every
    /// walkable cell. It ends only when both directions have left the map (corners excluded), so a
    /// blocked spot can yield many entry points, nearest first.
    /// </summary>
    private void SearchSecondaryEntryPointsForSide(SideType side, Vector3Int prioritySpot)
    {
        if (mapData[prioritySpot.x, prioritySpot.y].IsNPCWalkable())
        {
            entryPoints[side].Add(mapData[prioritySpot.x, prioritySpot.y].locationTargetable);
            return;
        }
        int distance = 1;
        while (true)
        {
            Vector3Int above = GetNeighbourForSideSpot(side, prioritySpot, distance);
            Vector3Int below = GetNeighbourForSideSpot(side, prioritySpot, -distance);
            
            bool aboveIsWithin = IsWithinMapBoundariesWithoutCorners(above);
            bool belowIsWithin = IsWithinMapBoundariesWithoutCorners(below);
            // The scan stops only when neither direction is on the map; if one direction alone
            // runs off, the other keeps going.
            if (!aboveIsWithin && !belowIsWithin)
            {
                return;
            }
            
            if (aboveIsWithin)
            {
                if (mapData[above.x, above.y].IsNPCWalkable())
                {
                    entryPoints[side].Add(mapData[above.x, above.y].locationTargetable);
                }
            }

            if (belowIsWithin)
            {
                if (mapData[below.x, below.y].IsNPCWalkable())
                {
                    entryPoints[side].Add(mapData[below.x, below.y].locationTargetable);
                }
            }
            distance++;
        }
    }
    
    /// <summary>
    /// Keeps the spot if it is walkable clay. Otherwise it searches outward along the side, trying
    /// the positive direction before the negative one at each distance, and returns the first clay
    /// cell found, walkable or not. If the side has no clay, the original spot is returned.
    /// </summary>
    private Vector3Int ValidateClayForPrioritySpot(SideType side, Vector3Int prioritySpot)
    {
        //check prioritySpot
        if (mapData[prioritySpot.x, prioritySpot.y].terrainType == TerrainTypeName.Clay && mapData[prioritySpot.x, prioritySpot.y].IsNPCWalkable())
        {
            return prioritySpot;
        }

        //search along the way while you get
        int distance = 1;
        while (true)
        {
            Vector3Int above = GetNeighbourForSideSpot(side, prioritySpot, distance);
            Vector3Int below = GetNeighbourForSideSpot(side, prioritySpot, -distance);
            
            bool aboveIsWithin = IsWithinMapBoundariesWithoutCorners(above);
            bool belowIsWithin = IsWithinMapBoundariesWithoutCorners(below);

            // Both directions ran off the side without finding clay, so the unvalidated spot is
            // kept.
            if (!aboveIsWithin && !belowIsWithin)
            {
                return prioritySpot;
            }
            
            //if any is clay
            if (aboveIsWithin)
            {
                if (mapData[above.x, above.y].terrainType == TerrainTypeName.Clay)
                {
                    return above;
                }
            }

            if (belowIsWithin)
            {
                if (mapData[below.x, below.y].terrainType == TerrainTypeName.Clay)
                {
                    return below;
                }
            }
            distance++;
        }
    }


    /// <summary>
    /// Vector3Int.zero means no known origin, and a random first side is chosen from the ints 1 to
    /// 4 cast to SideType. Otherwise the side nearest the origin comes first. The result always
    /// contains the entry points of all four sides.
    /// </summary>
    public List<IAITargetable> GetMapDeparturePoint(Vector3Int originalSpawn)
    {
        if (originalSpawn == Vector3Int.zero)
        {
            //spawn in random
            return MergeMapEntryPoints((SideType)UnityEngine.Random.Range(1, 5));
        }
        return MergeMapEntryPoints(GetClosestSide(originalSpawn));
    }
    
    /// <summary>
    /// Returns the side whose edge is nearest, testing Right, then Top, then Left, with Bottom as
    /// the fallback, so ties go to the earlier side. Example on a 100 x 80 map at (10, 40): right
    /// 89, top 39, left 10, bottom 40, so the result is Left.
    /// </summary>
    private SideType GetClosestSide(Vector3Int position)
    {
        int positionDistanceFromRight = worldColumns - position.x-1;
        int positionDistanceFromTop = worldRows - position.y-1;
        int positionDistanceFromLeft = position.x;
        int positionDistanceFromBottom = position.y;
        if (positionDistanceFromRight <= positionDistanceFromTop
            && positionDistanceFromRight <= positionDistanceFromLeft
            && positionDistanceFromRight <= positionDistanceFromBottom)
        {
            return SideType.Right;
        }

        if (positionDistanceFromTop <= positionDistanceFromRight
            && positionDistanceFromTop <= positionDistanceFromLeft
            && positionDistanceFromTop <= positionDistanceFromBottom)
        {
            return SideType.Top;
        }

        if (positionDistanceFromLeft <= positionDistanceFromTop 
            && positionDistanceFromLeft <=positionDistanceFromTop
            && positionDistanceFromLeft <= positionDistanceFromBottom)
        {
            return SideType.Left;
        }

        return SideType.Bottom;
    }

    /// <summary>
    /// Picks a random spawn point, orders all entry points starting from the side nearest to it,
    /// and returns the first one. spawnPoints must not be empty, because spawnPoints[0] is read
    /// even when the count is 0.
    /// </summary>
    public bool GetMapEntryPoint(out Vector3Int entryPoint)
    {
        var entryPointsList = MergeMapEntryPoints(GetClosestSide(spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)]));
        if (entryPointsList.Count > 0)
        {
            entryPoint = entryPointsList[0].GetPosInGrid();
            return true;
        }
        else
        {
            entryPoint = Vector3Int.zero;
            // Every side's list was empty, so the out value is Vector3Int.zero and the method
            // returns false.
            Logger.LogAllWarning("There are no valid entry points");
            return false;
        }
    }

    /// <summary>
    /// Concatenates the four side lists: the first side, then its two neighbouring sides, then the
    /// opposite side last. For Left that is Left, Top, Bottom, Right. Any value other than Left,
    /// Top or Right is handled as Bottom.
    /// </summary>
    private List<IAITargetable> MergeMapEntryPoints(SideType firstSide)
    {
        var entryPointsList = new List<IAITargetable>();
        SideType secondSide;
        SideType thirdSide;
        SideType fourthSide;
        if (firstSide == SideType.Left)
        {
            secondSide = SideType.Top;
            thirdSide = SideType.Bottom;
            fourthSide = SideType.Right;
        }else if (firstSide == SideType.Top)
        {
            secondSide = SideType.Left;
            thirdSide = SideType.Right;
            fourthSide = SideType.Bottom;
        }else if (firstSide == SideType.Right)
        {
            secondSide = SideType.Bottom;
            thirdSide = SideType.Top;
            fourthSide = SideType.Left;
        }
        else
        {
            secondSide = SideType.Right;
            thirdSide = SideType.Left;
            fourthSide = SideType.Top;
        }

        entryPointsList.AddRange(entryPoints[firstSide]); 
        entryPointsList.AddRange(entryPoints[secondSide]); 
        entryPointsList.AddRange(entryPoints[thirdSide]); 
        entryPointsList.AddRange(entryPoints[fourthSide]); 
        return entryPointsList;
    }

    

    /// <summary>
    /// Create a special tilemap for the terrain
    /// </summary>
    private Tilemap CreateSpecificTerrainTilemap(string hierarchyName, int sortingOrder)
    {
        // Every terrain tilemap shares terrainMaterial and the Terrain sorting layer; only the
        // sorting order separates the layers.
        Tilemap tileMap = new GameObject(hierarchyName).AddComponent<Tilemap>();
        tileMap.gameObject.transform.parent = terrainTransform;
        TilemapRenderer tilemapRenderer = tileMap.gameObject.AddComponent<TilemapRenderer>();
        tilemapRenderer.sortingLayerName = "Terrain";
        tilemapRenderer.sortingOrder = sortingOrder;
        tilemapRenderer.material = terrainMaterial;
        return tileMap;
    }

    /// <summary>
    /// Subscribes to the minute tick, which drives the seasonal visuals, clay rock spawning and
    /// vegetation spreading through OnMinuteTick.
    /// </summary>
    private void Start()
    {
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);

        var radius = AnimalManager.instance.animalData.minMaxDistanceForRelocation.x;
        var optimalSize = (randomWalkListOfCircleRadius * 2);
    }
    
    /// <summary>
    /// Collects the integer offsets (dx, dy) with dx² + dy² &lt;= radius², optionally dropping
    /// those with dx² + dy² &lt; minRadius². Each offset is inserted at a random index, so the list
    /// comes out shuffled. Example: radius 1 keeps (0,0), (±1,0) and (0,±1), while the diagonals (1
    /// + 1 = 2 &gt; 1) are dropped; minRadius 1 also drops (0,0), leaving 4. The default -1 turns
    /// the inner bound off.
    /// </summary>
    private List<Vector3Int> CreateRandomListOfCircle(int radius, int minRadius = -1)
    {
        var outputList = new List<Vector3Int>();

        int completeRadius = radius * radius;

        bool hasMinRadius = minRadius != -1;
        int completeMinRadius = minRadius * minRadius;
        
        for (var x = 0; x <= radius*2; x++)    //go from top to bottom (x from 0 to radius * 2),
        {
            for (var y = 0; y <= radius*2; y++)//then test each group of x for y distance
            {
                Vector3Int center = new Vector3Int(x-radius, y-radius);
                if (center.sqrMagnitude <= completeRadius)
                {
                    if (hasMinRadius)
                    {
                        center = new Vector3Int(x-radius, y-radius);
                        if (center.sqrMagnitude < completeMinRadius)
                        {
                            continue;
                        }
                    }
                    
                    // Random.Range with int arguments excludes its upper bound. The first offset
                    // therefore goes to index 0, and each later one lands anywhere before the
                    // current last element.
                    outputList.Insert(UnityEngine.Random.Range(0, outputList.Count), new Vector3Int(x-radius, y-radius));
                }
            }
        }
        return outputList;
    }

    /// <summary>
    /// Flattens the grid into one array per layer, indexed x + y * worldColumns. Each slot holds
    /// the numeric ID of the referenced object, or -1 when empty, so BindSaveData can resolve them
    /// through the databases later. Example: with 100 columns, cell (3, 2) is index 203.
    /// </summary>
    public ISerializableItem Serialize()
    {
        var data = new WorldSaveData(worldColumns, worldRows);

        for (int i = 0; i < worldColumns; i++)
        {
            for (int j = 0; j < worldRows; j++)
            {
                if (mapData[i, j].structure != null)
                {
                    data.mapDataStructureID[i + j * worldColumns] = mapData[i, j].structure.GetNumID();
                }
                else
                {
                    data.mapDataStructureID[i + j * worldColumns] = -1;
                }

                if (mapData[i, j].floor != null)
                {
                    data.mapDataFloorID[i + j * worldColumns] = mapData[i, j].floor.GetNumID();
                }
                else
                {
                    data.mapDataFloorID[i + j * worldColumns] = -1;
                }

                if (mapData[i, j].wall != null)
                {
                    data.mapDataWallID[i + j * worldColumns] = mapData[i, j].wall.GetNumID();
                }
                else
                {
                    data.mapDataWallID[i + j * worldColumns] = -1;
                }

                if (mapData[i, j].zone != null)
                {
                    data.mapDataZoneID[i + j * worldColumns] = mapData[i, j].zone.GetNumID();
                }
                else
                {
                    data.mapDataZoneID[i + j * worldColumns] = -1;
                }
                
                if (mapData[i, j].trashpile != null)
                {
                    data.mapDataTrashpileID[i + j * worldColumns] = mapData[i, j].trashpile.GetNumID();
                }
                else
                {
                    data.mapDataTrashpileID[i + j * worldColumns] = -1;
                }
                
                if (mapData[i, j].roof != null)
                {
                    data.mapDataRoofID[i + j * worldColumns] = mapData[i, j].roof.GetNumID();
                }
                else
                {
                    data.mapDataRoofID[i + j * worldColumns] = -1;
                }

                // The five decoration slots of a cell are stored consecutively: slot l of flat
                // index c goes to l + c * 5, so slot 4 of cell 203 is 1019.
                for (int l = 0; l < 5; l++)
                {
                    if (mapData[i, j].decoration[l] != null)
                    {
                        data.mapDataDecorationID[l + (i + j * worldColumns) * 5] =
                            mapData[i, j].decoration[l].GetNumID();
                    }
                    else
                    {
                        data.mapDataDecorationID[l + (i + j * worldColumns) * 5] = -1;
                    }
                }
                

                data.mapDataTerrainType[i + j * worldColumns] = (int)mapData[i, j].terrainType;
                data.mapDataFogOfWar[i + j * worldColumns] = mapData[i, j].fogOfWar;
                data.randomizedFloorVal[i + j * worldColumns] = mapData[i, j].randomizedFloorVal;
                if (mapData[i, j].floorBlueprint != null)
                {
                    data.mapDataFloorBlueprintID[i + j * worldColumns] = mapData[i, j].floorBlueprint.GetNumID();
                }
                else
                {
                    data.mapDataFloorBlueprintID[i + j * worldColumns] = -1;
                }
                if (mapData[i, j].structureBlueprint != null)
                {
                    data.mapDataStructureBlueprintID[i + j * worldColumns] = mapData[i, j].structureBlueprint.GetNumID();
                }
                else
                {
                    data.mapDataStructureBlueprintID[i + j * worldColumns] = -1;
                }
                if (mapData[i, j].wallBlueprint != null)
                {
                    data.mapDataWallBlueprintID[i + j * worldColumns] = mapData[i, j].wallBlueprint.GetNumID();
                }
                else
                {
                    data.mapDataWallBlueprintID[i + j * worldColumns] = -1;
                }
                if (mapData[i, j].roofBlueprint != null)
                {
                    data.mapDataRoofBlueprintID[i + j * worldColumns] = mapData[i, j].roofBlueprint.GetNumID();
                }
                else
                {
                    data.mapDataRoofBlueprintID[i + j * worldColumns] = -1;
                }

                for (int k = 0; k < 5; k++)
                {
                    if (mapData[i, j].decorationBlueprint[k] != null)
                    {
                        data.mapDataDecorationBlueprintID[k + (i + j * worldColumns) * 5] =
                            mapData[i, j].decorationBlueprint[k].GetNumID();
                    }
                    else
                    {
                        data.mapDataDecorationBlueprintID[k + (i + j * worldColumns) * 5] = -1;
                    }
                }

                // Each targetable stores its own save data. The casts expect their Serialize
                // methods to return these concrete save types.
                data.locationTargetableSaveData[i + j * worldColumns] =
                    (LocationTargetableSaveData)mapData[i, j].locationTargetable.Serialize();
                data.groundTargetableSaveData[i + j * worldColumns] =
                    (GroundTargetableSaveData)mapData[i, j].groundTargetable.Serialize();

                data.mapDataTerrainGrowth[i + j * worldColumns] = mapData[i, j].terrainGrowth;
                data.mapDataTerrainWalkedOverPercentage[i + j * worldColumns] = mapData[i, j].terrainWalkedOverPercentage;
                data.mapDataTerrainForestThresholdAlpha[i + j * worldColumns] = mapData[i, j].terrainForestThresholdAlpha;
                data.terrainChangeAlpha[i + j * worldColumns] = mapData[i, j].terrainChangeAlpha;
            }
        }
        
        
        // Public objects are saved by ID only; BindSaveData registers them again once the
        // databases can resolve them.
        data.publicStructuresID = new List<int>();
        foreach (Structure structure in sharedStructures)
        {
            data.publicStructuresID.Add(structure.GetNumID());
        }
        
        data.publicDecorationID = new List<int>();
        foreach (Decoration decoration in sharedDecorations)
        {
            data.publicDecorationID.Add(decoration.GetNumID());
        }

        data.spawnPoints = new List<Vector3Int>(spawnPoints);
        data.campFirePoint = campFirePoint;

        data.terrainAutogeneratorSaveData = (TerrainAutogeneratorSaveData)terrainAutogenerator.Serialize();

        data.seed = seed;
        
        // Pathfinder maps are written only when the game manager asks for it. The registry's tuple
        // keys are split into two parallel int arrays, with the map data stored at the same index.
        if (GameManager.instance.serializePathfinding)
        {
            var registry = pathFinderScript.pathfindersRegistry;
        
            data.pathfinderSaveDataMapKeyFirst = new int[registry.Count];
            data.pathfinderSaveDataMapKeySecond = new int[registry.Count];
            data.pathfinderSaveDataMapData = new PathfinderMapSaveData[registry.Count];
            int index = 0;
            foreach (var item in registry)
            {
                data.pathfinderSaveDataMapKeyFirst[index] = (int)item.Key.first;
                data.pathfinderSaveDataMapKeySecond[index] = item.Key.second;
                data.pathfinderSaveDataMapData[index] = item.Value.Serialize() as PathfinderMapSaveData;
                index++;
            }
        }
        
        return data;
    }

    /// <summary>
    /// First load pass. It rebuilds the grid, terrain, targetables and tilemaps without touching
    /// other objects, whose references BindSaveData resolves later. Tiles for all seasons are
    /// collected into flat arrays and written with one SetTilesBlock per tilemap. Nested
    /// LoadSaveData enumerators are advanced with a single MoveNext, so only the part before their
    /// first yield runs.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        WorldSaveData saveDataT = (WorldSaveData) saveData;
        
        worldColumns = saveDataT.worldColumns;
        worldRows = saveDataT.worldRows;
        // Replaces the whole grid, so every MapData created here starts with no built objects or
        // blueprints.
        mapData = new MapData[worldColumns, worldRows];

        // True for saves that IsLoadedVersionBefore reports as earlier than the given version. For
        // those, each cell's autogeneration fields are initialised at the end of the cell loop.
        bool loadingPreTerrainAutogeneration = LoadingManager.instance.IsLoadedVersionBefore(0, 20, 1);

        // A single block covers every cell. SetTilesBlock reads the array with x varying fastest,
        // which matches the x + y * worldColumns index used for the tile arrays.
        BoundsInt bounds = new BoundsInt(0, 0, 0, worldColumns, worldRows, 1);

        Dictionary<SeasonName, TileBase[]> bedrockTilemapBlock = new Dictionary<SeasonName, TileBase[]>();
        Dictionary<SeasonName, TileBase[]> clayTilemapBlock = new Dictionary<SeasonName, TileBase[]>();
        Dictionary<SeasonName, TileBase[]> sandTilemapBlock = new Dictionary<SeasonName, TileBase[]>();
        Dictionary<SeasonName, TileBase[]> waterTilemapBlock = new Dictionary<SeasonName, TileBase[]>();
        Dictionary<SeasonName, TileBase[]> grassTilemapBlock = new Dictionary<SeasonName, TileBase[]>();
        Dictionary<SeasonName, TileBase[]> forestTilemapBlock = new Dictionary<SeasonName, TileBase[]>();

        foreach (SeasonName season in Utils.GetSeasons())
        {
            bedrockTilemapBlock.Add(season, new TileBase[worldColumns * worldRows]);
            clayTilemapBlock.Add(season, new TileBase[worldColumns * worldRows]);
            sandTilemapBlock.Add(season, new TileBase[worldColumns * worldRows]);
            waterTilemapBlock.Add(season, new TileBase[worldColumns * worldRows]);
            grassTilemapBlock.Add(season, new TileBase[worldColumns * worldRows]);
            forestTilemapBlock.Add(season, new TileBase[worldColumns * worldRows]);
            // Yields to the caller after allocating each season's six tile arrays.
            yield return 0;
        }
        
        Array cropTypeNames = Enum.GetValues(typeof(CropName));
        Array treeTypeNames = Enum.GetValues(typeof(TreeName));

        for (int i = 0; i < worldColumns; i++)
        {
            for (int j = 0; j < worldRows; j++)
            {
                var pos = new Vector3Int(i, j, 0);
                mapData[i, j] = new MapData();
                // SetTerrainType runs again below, once the targetables exist. For clay, the
                // second call removes the cell and adds it back, so cachedClayLocations still
                // holds it once.
                mapData[i, j].SetTerrainType((TerrainTypeName)saveDataT.mapDataTerrainType[i + j * worldColumns]);
                // Runs before BindSaveData sets floors, walls and structures, so the friction here
                // comes from terrain alone.
                ReevaluateFriction(new Vector3Int(i, j, 0));
                mapData[i, j].accessPoint = new AccessPoint(new Vector3Int(i, j, 0));
                mapData[i, j].locationTargetable = new LocationTargetable(new Vector3Int(i, j, 0), mapData[i, j].accessPoint);
                mapData[i, j].groundTargetable =
                    new GroundTargetable(new Vector3Int(i, j, 0), mapData[i, j].accessPoint);
                mapData[i, j].SetTerrainType((TerrainTypeName)saveDataT.mapDataTerrainType[i + j * worldColumns]);
                mapData[i, j].randomizedFloorVal = saveDataT.randomizedFloorVal[i + j * worldColumns];
                
                mapData[i, j].locationTargetable.LoadSaveData(saveDataT.locationTargetableSaveData[i + j * worldColumns])
                    .MoveNext();
                if (saveDataT.groundTargetableSaveData != null)
                {
                    mapData[i, j].groundTargetable.LoadSaveData(saveDataT.groundTargetableSaveData[i + j * worldColumns])
                        .MoveNext();
                }             

                TerrainTypeName terrainType = mapData[i, j].terrainType;
                
                //filter out undefined
                if (terrainType == TerrainTypeName.Undefined)
                {
                    // Undefined terrain is replaced by clay, both in the grid and for the tile
                    // lookup below.
                    mapData[i, j].SetTerrainType(TerrainTypeName.Clay);
                    terrainType = TerrainTypeName.Clay;
                }

                // The tile collection is indexed 0 to 5 as bedrock, clay, sand, water, grass and
                // forest, and each entry supplies one tile per season.
                var terrainCollection = worldGenerator.GetTerrainTiles(terrainType, pos);
                foreach (SeasonName season in Utils.GetSeasons())
                {
                    bedrockTilemapBlock[season][i + j * worldColumns] = terrainCollection[0].GetTileForSeason(season);
                    clayTilemapBlock[season][i + j * worldColumns] = terrainCollection[1].GetTileForSeason(season);
                    sandTilemapBlock[season][i + j * worldColumns] = terrainCollection[2].GetTileForSeason(season);
                    waterTilemapBlock[season][i + j * worldColumns] = terrainCollection[3].GetTileForSeason(season);
                    grassTilemapBlock[season][i + j * worldColumns] = terrainCollection[4].GetTileForSeason(season);
                    forestTilemapBlock[season][i + j * worldColumns] = terrainCollection[5].GetTileForSeason(season);
                }
                
                // Every crop and tree name except Undefined gets a zero seed counter, so the
                // indexers in the Register and UnregisterSpreading methods always find their key.
                foreach (CropName crop in cropTypeNames)
                {
                    if (crop != CropName.Undefined)
                    {
                        mapData[i, j].cropWithSeedInRange.Add(crop, 0);
                    }
                }

                foreach (TreeName tree in treeTypeNames)
                {
                    if (tree != TreeName.Undefined)
                    {
                        mapData[i, j].treeWithSeedInRange.Add(tree, 0);
                    }
                }

                // Applied only when the save contains the terrain growth array; the three
                // companion arrays are read under the same check.
                if (saveDataT.mapDataTerrainGrowth != null)
                {
                    mapData[i, j].terrainGrowth = saveDataT.mapDataTerrainGrowth[i + j * worldColumns];
                    mapData[i, j].terrainWalkedOverPercentage = saveDataT.mapDataTerrainWalkedOverPercentage[i + j * worldColumns];
                    mapData[i, j].terrainForestThresholdAlpha = saveDataT.mapDataTerrainForestThresholdAlpha[i + j * worldColumns];
                    mapData[i, j].terrainChangeAlpha = saveDataT.terrainChangeAlpha[i + j * worldColumns];
                }

                if (loadingPreTerrainAutogeneration)
                {
                    mapData[i, j].InitializeAutoterrainGenerationFields();
                }
            }
        }
        
        yield return 0;

        foreach (SeasonName season in Utils.GetSeasons())
        {
            bedrockTilemap[season].SetTilesBlock(bounds, bedrockTilemapBlock[season]);
            clayTilemap[season].SetTilesBlock(bounds, clayTilemapBlock[season]);
            sandTilemap[season].SetTilesBlock(bounds, sandTilemapBlock[season]);
            waterTilemap[season].SetTilesBlock(bounds, waterTilemapBlock[season]);
            grassTilemap[season].SetTilesBlock(bounds, grassTilemapBlock[season]);
            forestTilemap[season].SetTilesBlock(bounds, forestTilemapBlock[season]);
        }
        
        // Initialised only after all terrain is in place, sized to the grid.
        pathFinderScript.Init(GetWorldSize());
        
        // A save without spawn points gets one at the map centre, for example (50, 40) on a 100 x
        // 80 map.
        if(saveDataT.spawnPoints == null)
        {
            spawnPoints = new List<Vector3Int>();
            spawnPoints.Add(new Vector3Int(worldColumns/2, worldRows/2, 0));
        }
        else
        {
            spawnPoints = new List<Vector3Int>(saveDataT.spawnPoints);
        }
        campFirePoint = saveDataT.campFirePoint;
        
        terrainAutogenerator.LoadSaveData(saveDataT.terrainAutogeneratorSaveData).MoveNext();
        
        seed = saveDataT.seed;
        
        yield return 0;
    }

    /// <summary>
    /// Second load pass. It turns saved IDs back into references through the build, economy and
    /// blueprint databases, so it must run after those databases hold their items and after
    /// LoadSaveData has created the grid. An ID of -1 clears the slot, and a structure ID the
    /// database cannot resolve leaves the cell as it was.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        WorldSaveData saveDataT = (WorldSaveData) saveData;
        for (int i = 0; i < worldColumns; i++)
        {
            for (int j = 0; j < worldRows; j++)
            {
                if (saveDataT.mapDataStructureID[i + j * worldColumns] != -1)
                {
                    Structure structure =
                        BuildManager.instance.structureDB.GetItemByID(saveDataT.mapDataStructureID[i + j * worldColumns]);
                    if (structure != null)
                    {
                        mapData[i, j].structure = structure;
                        mapData[i, j].structureGO = mapData[i, j].structure.gameObject;
                    }
                }
                else
                {
                    mapData[i, j].structure = null;
                }

                //Add walls
                //Add Walls first, because buildings can have functionality based on the walls around them!
                if (saveDataT.mapDataWallID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].wall = BuildManager.instance.wallDB.GetItemByID(saveDataT.mapDataWallID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].wall = null;
                }

                //Add floors
                if (saveDataT.mapDataFloorID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].floor =
                        BuildManager.instance.floorDB.GetItemByID(saveDataT.mapDataFloorID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].floor = null;
                }

                //Add zone
                if (saveDataT.mapDataZoneID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].zone =
                        BuildManager.instance.zoneDB.GetItemByID(saveDataT.mapDataZoneID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].zone = null;
                }
                
                //Add trashpile
                if (saveDataT.mapDataTrashpileID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].trashpile =
                        EconomyManager.instance.trashpileDB.GetItemByID(saveDataT.mapDataTrashpileID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].trashpile = null;
                }
                
                //Add roof
                if (saveDataT.mapDataRoofID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].roof =
                        BuildManager.instance.roofDB.GetItemByID(saveDataT.mapDataRoofID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].roof = null;
                }
                
                //Add decorations
                if(saveDataT.mapDataDecorationID != null)
                {
                    for (int l = 0; l < 5; l++)
                    {
                        if (saveDataT.mapDataDecorationID[l + (i + j * worldColumns) * 5] !=
                            -1)
                        {
                            mapData[i, j].decoration[l] =
                                BuildManager.instance.decorationDB.GetItemByID(saveDataT.mapDataDecorationID[
                                    l + (i + j * worldColumns) * 5]);
                            // decorationGO mirrors decoration slot by slot, holding each
                            // decoration's GameObject.
                            mapData[i, j].decorationGO[l] = mapData[i, j].decoration[l].gameObject;
                        }
                        else
                        {
                            mapData[i, j].decoration[l] = null;
                        }
                    }
                }

                //Add blueprints
                if (saveDataT.mapDataFloorBlueprintID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].floorBlueprint =
                        BlueprintManager.instance.blueprintDB.GetItemByID(saveDataT.mapDataFloorBlueprintID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].floorBlueprint = null;
                }
                if (saveDataT.mapDataStructureBlueprintID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].structureBlueprint =
                        BlueprintManager.instance.blueprintDB.GetItemByID(saveDataT.mapDataStructureBlueprintID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].structureBlueprint = null;
                }
                if (saveDataT.mapDataWallBlueprintID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].wallBlueprint =
                        BlueprintManager.instance.blueprintDB.GetItemByID(saveDataT.mapDataWallBlueprintID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].wallBlueprint = null;
                }
                if (saveDataT.mapDataRoofBlueprintID[i + j * worldColumns] != -1)
                {
                    mapData[i, j].roofBlueprint =
                        BlueprintManager.instance.blueprintDB.GetItemByID(saveDataT.mapDataRoofBlueprintID[i + j * worldColumns]);
                }
                else
                {
                    mapData[i, j].roofBlueprint = null;
                }

                if (saveDataT.mapDataDecorationBlueprintID != null)
                {
                    for (int l = 0; l < 5; l++)
                    {
                        if (saveDataT.mapDataDecorationBlueprintID[l + (i + j * worldColumns) * 5] != -1)
                        {
                            mapData[i, j].decorationBlueprint[l] =
                                BlueprintManager.instance.blueprintDB.GetItemByID(saveDataT.mapDataDecorationBlueprintID[
                                    l + (i + j * worldColumns) * 5]);
                        }
                        else
                        {
                            mapData[i, j].decorationBlueprint[l] = null;
                        }
                    }
                }

                mapData[i, j].locationTargetable.BindSaveData(saveDataT.locationTargetableSaveData[i + j * worldColumns])
                    .MoveNext();
                if (saveDataT.groundTargetableSaveData != null)
                {
                    mapData[i, j].groundTargetable.BindSaveData(saveDataT.groundTargetableSaveData[i + j * worldColumns])
                        .MoveNext();
                }
            }
        }
        yield return 0;
        
        //Register Public Structures
        if (saveDataT.publicStructuresID != null)
        {
            // Only structures the database still resolves are registered again. Unlike
            // RegisterPublicStructure, this adds them to the list without offering them to NPCs.
            for (int i = 0; i < saveDataT.publicStructuresID.Count; i++)
            {
                Structure structure = BuildManager.instance.structureDB.GetItemByID(saveDataT.publicStructuresID[i]);
                if (structure != null)
                {
                    sharedStructures.Add(structure);
                }
            }
        }
        yield return 0;
        
        //Register Public Decoration
        if (saveDataT.publicDecorationID != null)
        {
            for (int i = 0; i < saveDataT.publicDecorationID.Count; i++)
            {
                Decoration decoration = BuildManager.instance.decorationDB.GetItemByID(saveDataT.publicDecorationID[i]);
                if (decoration != null)
                {
                    sharedDecorations.Add(decoration);
                }
            }
        }
        
        terrainAutogenerator.BindSaveData(saveDataT.terrainAutogeneratorSaveData).MoveNext();
        
        yield return 0;

        // Pathfinder data is applied only to keys that pathFinderScript.Init in LoadSaveData has
        // already registered; other saved entries are skipped.
        if (saveDataT.pathfinderSaveDataMapKeyFirst != null && saveDataT.pathfinderSaveDataMapKeySecond != null && saveDataT.pathfinderSaveDataMapData != null)
        {
            for (int i = 0; i < saveDataT.pathfinderSaveDataMapKeyFirst.Length; i++)
            {
                var key = new Tuple<PathfindingMapType, int>((PathfindingMapType)saveDataT.pathfinderSaveDataMapKeyFirst[i], saveDataT.pathfinderSaveDataMapKeySecond[i]);
                if (pathFinderScript.pathfindersRegistry.ContainsKey(key))
                {
                    pathFinderScript.pathfindersRegistry[key].LoadSaveData(saveDataT.pathfinderSaveDataMapData[i]);
                }
            }
        }
    }

    /// <summary>
    /// Builds a fresh grid from the new-game config and runs generation in a fixed order: cells,
    /// seeded world generation and spawning, low resolution grids, animals, starting scenario,
    /// pathfinder. The RNG is seeded with the world seed before generation, so the same seed and
    /// config give the same random results, and it is reseeded from the clock at the end.
    /// </summary>
    public void InitNewGameData(NewGameConfig config)
    {
        worldColumns = config.selectedMapSize.x;
        worldRows = config.selectedMapSize.y;
        mapData = new MapData[worldColumns, worldRows];
        
        Array cropTypeNames = Enum.GetValues(typeof(CropName));
        Array treeTypeNames = Enum.GetValues(typeof(TreeName));
        
        for (int i = 0; i < worldColumns; i++)
        {
            for (int j = 0; j < worldRows; j++)
            {
                mapData[i, j] = new MapData();
                mapData[i, j].fogOfWar = false;
                mapData[i, j].accessPoint = new AccessPoint(new Vector3Int(i, j, 0));
                mapData[i, j].locationTargetable = new LocationTargetable(new Vector3Int(i, j, 0), mapData[i, j].accessPoint);
                mapData[i, j].groundTargetable =
                    new GroundTargetable(new Vector3Int(i, j, 0), mapData[i, j].accessPoint);
                // Cells start as Undefined, and the generator assigns their real terrain.
                mapData[i, j].SetTerrainType(TerrainTypeName.Undefined);
                // About half the cells get 0, and the rest get a uniform value in [0, 1].
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    mapData[i, j].randomizedFloorVal = 0f;
                }
                else
                {
                    mapData[i, j].randomizedFloorVal = UnityEngine.Random.Range(0f, 1f);
                }
                
                foreach (CropName crop in cropTypeNames)
                {
                    if (crop != CropName.Undefined)
                    {
                        mapData[i, j].cropWithSeedInRange.Add(crop, 0);
                    }
                }

                foreach (TreeName tree in treeTypeNames)
                {
                    if (tree != TreeName.Undefined)
                    {
                        mapData[i, j].treeWithSeedInRange.Add(tree, 0);
                    }
                }
            }
        }

        // Uses instance, which Awake has already set to this object.
        instance.SetGenerateWorldSeed();
        worldGenerator.GenerateWorld(config.CreateGenerateWorldData(), out var outputTileLocations, out var outputTilemapsTileIndices);
        worldGenerator.SpawnWorld(outputTileLocations, outputTilemapsTileIndices);
        
        // Built before GenerateAnimals. The flag it sets stops AfterLoadingFinished from building
        // the grids a second time.
        GenerateLowResGrids();

        worldGenerator.GenerateAnimals(config.gameMode);

        GenerateStartingScenario();
        
        pathFinderScript.Init(GetWorldSize());

        instance.SetRandomSeed();
    }

    /// <summary>
    /// Stores the loading manager's seed and seeds UnityEngine.Random with it. Every later
    /// UnityEngine.Random call then repeats for the same seed until the state is reset.
    /// </summary>
    public void SetGenerateWorldSeed()
    {
        seed = LoadingManager.instance.worldGenerateSeed;
        UnityEngine.Random.InitState(LoadingManager.instance.worldGenerateSeed);
    }
    
    /// <summary>
    /// Reseeds from the current clock ticks cast to int, so play after generation no longer follows
    /// the world seed.
    /// </summary>
    public void SetRandomSeed()
    {
        UnityEngine.Random.InitState((int) DateTime.Now.Ticks);
    }

    /// <summary>
    /// Final setup shared by new and loaded games, run once the grid and all objects exist. It
    /// first fills the per-cell spread and blocking counters, then subscribes to terrain, zone
    /// tenure, game speed and world change events. It also sets the season and speed shader values
    /// and builds the mining visuals, low resolution grids and entry points. Entry-point
    /// regeneration is subscribed only after the initial GenerateEntryPoints call.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (clouds != null)
        {
            clouds.SetSize(GetWorldSize());
        }
        
        // Offsets out to sandRecoveryMaxWaterDistance, reused for every cell's water proximity
        // check below.
        List<Vector3Int> sandRecoveryWaterCheckCircle = CreateRandomListOfCircle(terrainGenerationData.terrainRegenerationData.sandRecoveryMaxWaterDistance);
        
        int radius = terrainGenerationData.vegetationSpreadRadius;
        for (int i = 0; i < worldColumns; i++)
        {
            for (int j = 0; j < worldRows; j++)
            {
                var pos = new Vector3Int(i, j, 0);
                // Each cell is either registered as growable or counted as blocking vegetation,
                // never both.
                if ((mapData[i, j].terrainType & spreadVegetationMask) != 0)
                {
                    RegisterGrowablePosition(pos);
                }
                else
                {
                    RegisterBlockingVegetationAtCell(pos);
                }

                if ((mapData[i, j].terrainType &
                     terrainGenerationData.terrainRegenerationData.densityConsideredTerrainForSpreadingMask) == 0)
                {
                    RegisterTerrainBlockingVegetationAtCell(pos);
                }

                // For cells within radius of the edge, each off-map offset of the spread circle
                // counts as blocking. Example: with radius 2 at (0, 10), the offsets with dx of -1
                // or -2 fall off the map, so the free spread area there is smaller.
                if (pos.x - radius < 0 || pos.y-radius < 0 ||
                    pos.x +radius >= instance.worldColumns ||
                    pos.y+radius >= instance.worldRows)
                {
                    foreach (var spreadCell in plantsInRelevantAreaListOfCircle)
                    {
                        var offsetPos = pos + spreadCell;
                        if (!IsWithinMapBoundaries(offsetPos))
                        {
                            mapData[pos.x, pos.y].otherBlockingTerrainAndVegetationWithinSpreadArea++;
                        }
                    }
                }
                
                mapData[i, j].groundTargetable.AfterLoadingFinished().MoveNext();
                mapData[i, j].locationTargetable.AfterLoadingFinished().MoveNext();

                mapData[i, j].terrainSandRecoverRateByWaterPercentage = CalculateSandRecoveryPercentageByNearbyWater(pos, sandRecoveryWaterCheckCircle);    //for proper balancing, the max value here should be 1
            }
        }

        yield return 0;
        
        // Subscribed after the initial pass, so terrain changes from here on update spread and
        // blocking state incrementally.
        terrainChangedEvent.AddListener(OnTerrainChangedCalled);
        
        //load current season tiles
        UpdateSeasonalProgress();
        
        //Listen to zone tenure changes
        BuildManager.instance.zoneTenureAssignedEvent.AddListener(OnZoneOwnerAdded);
        BuildManager.instance.zoneTenureRemovedEvent.AddListener(OnZoneOwnerRemoved);

        GameManager.instance.onGameSpeedChanged.AddListener(GameSpeedChangedAction);
        
        //call once to load values from save
        GameSpeedChangedAction(GameManager.instance.GetGameSpeedLvl());

        // Needs the grid size and the ground targetables, so it runs only after both are loaded.
        InitializeUndergroundMiningVisuals();

        if (!generatedLowResGrids)
        {
            GenerateLowResGrids();
        }

        terrainAutogenerator.AfterLoadingFinished().MoveNext();
        
        GenerateEntryPoints();
        worldHasChanged.AddListener(RegenerateEntryPointsOnChange);

        yield return 0;
    }

    /// <summary>
    /// Marks entry points dirty if any changed cell lies on the outer border; Update then rebuilds
    /// them at most once per frame. Example on a 100 x 80 map: (99, 12) qualifies and (98, 12) does
    /// not.
    /// </summary>
    public void RegenerateEntryPointsOnChange(List<Vector3Int> locations)
    {
        foreach (var location in locations)
        {
            if (location.x == 0 || location.y == 0 || location.y == worldRows -1 || location.x == worldColumns - 1)
            {
                entryPointsDirty = true;
                return;
            }
        }
    }

    /// <summary>
    /// Returns the largest 1 / distance to any water cell among the offsets. Water 1 cell away
    /// gives 1, 2 cells away gives 0.5, and a diagonal neighbour about 0.707. The result is 0 when
    /// no water is in range, and off-map offsets are skipped.
    /// </summary>
    private float CalculateSandRecoveryPercentageByNearbyWater(Vector3Int pos, List<Vector3Int> sandRecoveryWaterCheckCircle)
    {
        float maxPercentage = 0f;
        foreach (var offset  in sandRecoveryWaterCheckCircle)
        {
            var neighborPos = pos + offset;
            if (IsWithinMapBoundaries(neighborPos) && mapData[neighborPos.x, neighborPos.y].terrainType == TerrainTypeName.Water)
            {
                float distance = (neighborPos - pos).magnitude;
                //the distance is on a circular shape, so we don't take it to power of 2
                maxPercentage = Mathf.Max(maxPercentage, 1/distance);
            }
        }

        return maxPercentage;
    }

    /// <summary>
    /// Creates a texture with one float pixel per cell and hands it to the richness material. The
    /// overlay is stretched to the map size and centred at half the world size. All pixels are
    /// filled from each cell's current richness and uploaded on the next Update through the dirty
    /// flag.
    /// </summary>
    private void InitializeUndergroundMiningVisuals()
    {
        undergroundMiningRichnessTexture = new Texture2D(worldColumns, worldRows, TextureFormat.RFloat, false);
        undergroundMiningRichnessMaterial.SetTexture(undergroundTextureID, undergroundMiningRichnessTexture);

        undergroundMiningRichnessRenderer.transform.localPosition =
            new Vector3(worldColumns * 0.5f, worldRows * 0.5f, 1f);
        undergroundMiningRichnessRenderer.transform.localScale = new Vector3(worldColumns, worldRows, 1f);

        // set initial colors to texture
        for (int i = 0; i < worldColumns; i++)
        {
            for (int j = 0; j < worldRows; j++)
            {
                float richness = mapData[i, j].groundTargetable.GetUndergroundMiningRichnessPercentage();
                undergroundMiningRichnessTexture.SetPixel(i, j, new Color(richness, 0f, 0f));
            }
        }

        undergroundMiningRichnessTextureDirty = true;
    }
    
    /// <summary>
    /// Rewrites one pixel and leaves the upload to Update, so many changes in one frame cost a
    /// single Apply. Must be called only after InitializeUndergroundMiningVisuals has created the
    /// texture.
    /// </summary>
    public void UpdateUndergroundMiningVisuals(Vector3Int position)
    {
        int i = position.x;
        int j = position.y;

        float richness = mapData[i, j].groundTargetable.GetUndergroundMiningRichnessPercentage();
        Color textureColor = new Color(richness, 0f, 0f);
        undergroundMiningRichnessTexture.SetPixel(i, j, textureColor);
        undergroundMiningRichnessTextureDirty = true;
    }

    /// <summary>
    /// Builds one terrain mask grid per distinct preferred biome across all animal names, so
    /// animals sharing a biome share a grid. It also builds the settlement and target grids, all at
    /// the animal scale factor.
    /// </summary>
    private void GenerateLowResGrids()
    {
        int settlementGridScale = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
        {
            TerrainTypeName biom = AnimalManager.instance.GetAnimalAsset(animalName).preferredBiome;
            if (!biomGrids.ContainsKey(biom))
            {
                LowResGrid grid = new LowResGrid();
                grid.GenerateTerarinMaskGrid(biom, settlementGridScale);
                biomGrids.Add(biom, grid);
            }
        }

        settlementGrid.GenerateGrid(LowResGrid.LowResGridType.Structures, settlementGridScale);
        carnivoreGrid.GenerateGrid(LowResGrid.LowResGridType.Targets, settlementGridScale);
        herbivoreGrid.GenerateGrid(LowResGrid.LowResGridType.Targets, settlementGridScale);
        allNPCGrid.GenerateGrid(LowResGrid.LowResGridType.Targets, settlementGridScale);

        generatedLowResGrids = true;
    }

    /// <summary>
    /// Only flips the UI toggle; SetUndergroundMiningRichnessOverlay is what shows or hides the
    /// renderer.
    /// </summary>
    public void ToggleUndergroundMiningRichness()
    {
        undergroundMiningRichnessToggle.isOn = !undergroundMiningRichnessToggle.isOn;
    }

    public void SetUndergroundMiningRichnessOverlay(bool val)
    {
        undergroundMiningRichnessToggle.isOn = val;
        undergroundMiningRichnessRenderer.gameObject.SetActive(val);
    }

    /// <summary>
    /// Pushes the game speed to the global shader float. AfterLoadingFinished calls this once
    /// directly so the saved speed takes effect before any change event.
    /// </summary>
    public void GameSpeedChangedAction(float speed)
    {
        Shader.SetGlobalFloat(GameTimeSpeedID, speed);
    }

    public List<Structure> GetSharedStructures()
    {
        return sharedStructures;
    }

    /// <summary>
    /// Adds the structure to the list and offers it as a targetable to each active member of every
    /// organization; null is ignored. DeregisterPublicStructure undoes both steps in the same way.
    /// </summary>
    public void RegisterPublicStructure(Structure structure)
    {
        if (structure == null)
        {
            return;
        }
        sharedStructures.Add(structure);
        foreach (ActiveOrganization organization in NPCManager.instance.activeOrganizationDB.GetAllItems())
        {
            foreach (ActiveNPC npc in organization.GetActiveMembers())
            {
                npc.AddTargetable(structure, null);
            }
        }
    }

    public void DeregisterPublicStructure(Structure structure)
    {
        if (structure == null)
        {
            return;
        }
        sharedStructures.Remove(structure);
        foreach (ActiveOrganization organization in NPCManager.instance.activeOrganizationDB.GetAllItems())
        {
            foreach (ActiveNPC npc in organization.GetActiveMembers())
            {
                npc.RemoveTargetable(structure, null);
            }
        }
    }
    
    public List<Decoration> GetSharedDecorations()
    {
        return sharedDecorations;
    }

    /// <summary>
    /// Decorations are only added to the list; unlike public structures, no NPC is told about them.
    /// </summary>
    public void RegisterPublicDecoration(Decoration decoration)
    {
        if (decoration == null)
        {
            return;
        }
        sharedDecorations.Add(decoration);
    }

    public void DeregisterPublicDecoration(Decoration decoration)
    {
        if (decoration == null)
        {
            return;
        }
        sharedDecorations.Remove(decoration);
    }

    /// <summary>
    /// Returns null for game modes other than Tutorial and Standard.
    /// </summary>
    public StartingConditionsData GetStartConditionsData()
    {
        switch (GameManager.instance.gameMode)
        {
            case GameMode.Tutorial:
                return worldGenerator.tutorialStartingConditions;
            case GameMode.Standard:
                return worldGenerator.normalStartingConditions;
        }

        return null;
    }

    /// <summary>
    /// Game modes other than Tutorial and Standard load no starting scenario.
    /// </summary>
    public void GenerateStartingScenario()
    {
        switch (GameManager.instance.gameMode)
        {
            case GameMode.Tutorial:
                worldGenerator.LoadTutorial();
                break;
            case GameMode.Standard:
                worldGenerator.LoadStandard();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs on every minute tick. It refreshes the seasonal blend, may spawn one clay rock, then
    /// rolls vegetation spreading for the minutes that have passed.
    /// </summary>
    public void OnMinuteTick(uint minute, uint minutesPassed)
    {
        UpdateSeasonalProgress();
        if (cachedClayLocations.Count > 0)
        {
            // Rocks spawn only while their count is below 10% of the clay cells; 500 clay cells
            // allow up to 50.
            if (cachedClayRocksAmount < cachedClayLocations.Count * 0.1f)
            {
                // Per-tile chance for one minute, set so that a tile averages one success per
                // in-game year. With a 40-day year this is 1 / 57600.
                float singleMinuteSpawnRate = 1f / (WorldTime.GetYearLengthInDays() * 24u * 60u);
                
                //for spawning we are rolling for each tile, how to calculate over multiple minutes how likely it is that no rock gets spawned
                float noClayRockSpawnProbability = Mathf.Pow((1f-singleMinuteSpawnRate),minutesPassed * cachedClayLocations.Count);
                // Example: 500 clay tiles, 1 minute and p = 1/57600 give (1 - p)^500 ≈ 0.991, so
                // about one tick in 115 spawns a rock; a larger minutesPassed raises the exponent.
                // At most one rock spawns per tick, whatever the roll.
                float rollForClayRocks = UnityEngine.Random.value;
                if (rollForClayRocks >= noClayRockSpawnProbability)
                {
                    //Calls spawn
                    Vector3Int gridPoint = cachedClayLocations[UnityEngine.Random.Range(0, cachedClayLocations.Count)].locationTargetable
                        .GetPosInGrid();
                    //Check no blueprint or not anything else on the grid
                    if(!BuildManager.instance.HasAnyBuiltObject(gridPoint) && !BlueprintManager.instance.HasAnyBlueprint(gridPoint) &&!instance.IsAgentAtGridPos(gridPoint))
                        worldGenerator.clayRock.CreateInstanceOf(gridPoint, new List<Vector3Int> { gridPoint});
                }
            }
        }

        RollForSpreadingOnMinuteTick(minute, minutesPassed);
    }

    /// <summary>
    /// Get world size in grid tiles
    /// </summary>
    public Vector2Int GetWorldSize()
    {
        return new Vector2Int(worldColumns, worldRows);
    }

    public Vector3Int WorldToCell(Vector3 position)
    {
        Vector3Int result = worldGrid.WorldToCell(position);
        result.z = 0;
        return result;
    }

    /// <summary>
    /// Recomputes a cell's NPC and animal friction and speed from its contents and reports whether
    /// either friction changed. Terrain values come first, a floor replaces them, and a wall
    /// blocks. Failing a wall, a structure can block, act as a door (NPC door factor, animals
    /// blocked) or apply its friction override, and a structure or wall blueprint in progress can
    /// also block. Speeds come only from terrain or floor.
    /// </summary>
    public bool ReevaluateFriction(Vector3Int pos)
    {
        float originalNPCFriction = mapData[pos.x,pos.y].GetNPCFriction();
        float originalAnimalFriction = mapData[pos.x,pos.y].GetAnimalFriction();
        
        float frictionNPC = GetTerrainTypeNPCFriction(mapData[pos.x, pos.y].terrainType);
        float frictionAnimal = GetTerrainTypeAnimalFriction(mapData[pos.x, pos.y].terrainType);
        float speedNPC = GetTerrainTypeNPCSpeed(mapData[pos.x, pos.y].terrainType);
        float speedAnimal = GetTerrainTypeAnimalSpeed(mapData[pos.x, pos.y].terrainType);
        
        if (mapData[pos.x, pos.y].floor != null)
        {
            frictionNPC = GetFloorNPCFriction();
            frictionAnimal = GetFloorAnimalFriction();
            speedNPC = GetFloorNPCSpeed();
            speedAnimal = GetFloorAnimalSpeed();
        }
        // Walls and blocking structures set friction to zero but keep the terrain or floor speed.
        if (mapData[pos.x, pos.y].wall != null)
        {
            frictionNPC = 0f;
            frictionAnimal = 0f;
        }
        else if (mapData[pos.x, pos.y].structure != null)
        {
            Structure structure = mapData[pos.x, pos.y].structure;
            if (!structure.GetStructureAsset().isWalkable)
            {
                frictionNPC = 0f;
                frictionAnimal = 0f;
            }
            else if (structure.GetStructureBehavior() is StructureBehavior.DoorBehavior)
            {
                frictionNPC = GetDoorNPCFriction();
                frictionAnimal = 0f;  
            }
            else if (structure.GetStructureAsset().causeFriction)
            {
                frictionNPC = GetWalkableWithFrictionNPCFriction();
                frictionAnimal = GetWalkableWithFrictionAnimalFriction();
            }
        } else if (mapData[pos.x, pos.y].structureBlueprint != null && mapData[pos.x, pos.y].structureBlueprint.IsInProgress() && !((StructureAsset)mapData[pos.x, pos.y].structureBlueprint.GetBuildableObjectAsset()).isWalkable)
        {
            // A structure blueprint blocks only while IsInProgress is true and its asset is not
            // walkable.
            frictionNPC = 0f;
            frictionAnimal = 0f;
        } 
        else if (mapData[pos.x, pos.y].wallBlueprint != null && mapData[pos.x, pos.y].wallBlueprint.IsInProgress())
        {
            frictionNPC = 0f;
            frictionAnimal = 0f;
        }
        
        mapData[pos.x, pos.y].SetFriction(frictionNPC, frictionAnimal);
        mapData[pos.x, pos.y].SetSpeeds(speedNPC, speedAnimal);

        // A trashpile on a cell that has just become unwalkable for NPCs is relocated; a cell that
        // was already blocked does not trigger this.
        if (frictionNPC == 0f && originalNPCFriction != 0f && mapData[pos.x,pos.y].trashpile != null)
        {
            mapData[pos.x, pos.y].trashpile.Relocate();
        }

        // Returns false when only the speeds changed.
        return originalNPCFriction != frictionNPC || originalAnimalFriction != frictionAnimal;
    }

    private float GetFloorAnimalSpeed()
    {
        return pathingData.animalFloorPathingData.pathingSpeed;
    }

    private float GetFloorNPCSpeed()
    {
        return pathingData.npcFloorPathingData.pathingSpeed;
    }

    /// <summary>
    /// A terrain missing from the table gives 0; the three lookups below behave the same way.
    /// </summary>
    private float GetTerrainTypeAnimalSpeed(TerrainTypeName terrainType)
    {
        if (!terrainTypeSpeedAnimal.TryGetValue(terrainType, out var speed))
        {
            speed = 0f;
        }

        return speed;
    }

    private float GetTerrainTypeNPCSpeed(TerrainTypeName terrainType)
    {
        if (!terrainTypeSpeedNPC.TryGetValue(terrainType, out var speed))
        {
            speed = 0f;
        }

        return speed;
    }

    private float GetWalkableWithFrictionAnimalFriction()
    {
        return pathingData.animalWalkableWithFrictionOverrideFactor;
    }

    private float GetWalkableWithFrictionNPCFriction()
    {
        return pathingData.npcWalkableWithFrictionOverrideFactor;
    }

    private float GetDoorNPCFriction()
    {
        return pathingData.npcDoorOverrideFactor;
    }

    private float GetFloorNPCFriction()
    {
        return pathingData.npcFloorPathingData.pathingFinalFactor;
    }

    private float GetFloorAnimalFriction()
    {
        return pathingData.animalFloorPathingData.pathingFinalFactor;
    }

    private float GetTerrainTypeNPCFriction(TerrainTypeName terrainType)
    {
        if (!terrainTypeFrictionNPC.TryGetValue(terrainType, out var friction))
        {
            friction = 0f;
        }
        return friction;
    }

    private float GetTerrainTypeAnimalFriction(TerrainTypeName terrainType)
    {
        if (!terrainTypeFrictionAnimal.TryGetValue(terrainType, out var friction))
        {
            friction = 0f;
        }
        return friction;
    }

    /// <summary>
    /// Fixed byte weight per terrain, independent of pathingData. Water, mountain and any unlisted
    /// terrain get 0.
    /// </summary>
    public static byte GetTerrainTypeFriction(TerrainTypeName terrain) //the lower it is, the less likely it is to be chosen
    {
        switch (terrain)
        {
            case TerrainTypeName.Bedrock:
                return 4;
            case TerrainTypeName.Water:
                return 0;                   
            case TerrainTypeName.Mountain:
                return 0;                   
            case TerrainTypeName.Clay:      
                return 1;                   
            case TerrainTypeName.Grass:     
                return 2;                   
            case TerrainTypeName.Forest:    
                return 4;                   
            case TerrainTypeName.Sand:      
                return 4;                   
            default:                        
                return 0;                   
        }
    }

    /**
     * Test if given position is on the map
     */
    public static bool IsWithinMapBoundaries(Vector3Int pos)
    {
        // Upper bounds are exclusive: on a 100 x 80 map, (99, 79) is inside and (100, 0) is not.
        return pos.x >= 0 && pos.y >= 0 && pos.x < instance.worldColumns && pos.y < instance.worldRows;
    }
    
    /**
     * Test if given position is on the map
     */
    public static bool IsWithinHexMapBoundaries(Vector3Int pos)
    {
        // Same rectangle test as IsWithinMapBoundaries.
        return pos.x >= 0 && pos.y >= 0 && pos.x < instance.worldColumns && pos.y < instance.worldRows;
    }

    /**
     * Test if given position is on the map but not on the corners
     */
    public static bool IsWithinMapBoundariesWithoutCorners(Vector3Int pos)
    {
        // Only the four corner cells are rejected before the normal bounds test, for example (0,
        // 0) and (worldColumns - 1, worldRows - 1); edge cells between them pass.
        if (pos.x == 0 && pos.y == 0)
        {
            return false;
        }

        if (pos.x == 0 && pos.y == instance.worldRows-1)
        {
            return false;
        }
        if (pos.x == instance.worldColumns -1 && pos.y == 0)
        {
            return false;
        }

        if (pos.x == instance.worldColumns -1 && pos.y == instance.worldRows -1)
        {
            return false;
        }
        return IsWithinMapBoundaries(pos);
    }
    
    /**
     * test if given position is on the west/north/east/south map boundary
     */
    public static bool IsOnMapBoundary(Vector3Int pos)
    {
        // True for any cell in the outer ring, corners included.
        return pos.x == 0 || pos.y == 0 || pos.x == instance.worldColumns - 1 || pos.y == instance.worldRows - 1;
    }

    /// <summary>
    /// Tests whether any NPC or animal occupies the cell by the chosen checks, or any corpse
    /// overlaps it. By default only current transform positions are tested; testPosInGrid compares
    /// each agent's grid cell centre, and testWalkingToPos its walking target. excludeAgent is
    /// skipped for NPCs and animals, while corpses are always tested.
    /// </summary>
    public bool IsAgentAtGridPos(Vector3Int pos, AIAgent excludeAgent = null, bool testTransformPos = true, bool testPosInGrid = false, bool testWalkingToPos= false)
    {
        Vector3 cellCenterVector = worldGrid.GetCellCenterLocal(pos);
        foreach (var npc in NPCManager.instance.activeNPC)
        {
            if (testTransformPos)
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(npc.GetPosition(), cellCenterVector))
                {
                    if (npc.AIAgent != excludeAgent)
                    {
                        return true;
                    }
                }
            }

            if (testPosInGrid)
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(worldGrid.GetCellCenterLocal(npc.GetPosInGrid()), cellCenterVector))
                {
                    if (npc.AIAgent != excludeAgent)
                    {
                        return true;
                    }
                }
            }

            if (testWalkingToPos)
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(npc.AIAgent.targetWalkingToPosition, cellCenterVector))
                {
                    if (npc.AIAgent != excludeAgent)
                    {
                        return true;
                    }
                }
            }
            
        }
        
        
        foreach (var animal in AnimalManager.instance.activeAnimals)
        {
            if (testTransformPos)
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(animal.transform.position, cellCenterVector))
                {
                    if (animal.AIAgent != excludeAgent)
                    {
                        return true;
                    }
                }
            }

            if (testPosInGrid)
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(worldGrid.GetCellCenterLocal(animal.GetPosInGrid()), cellCenterVector))
                {
                    if (animal.AIAgent != excludeAgent)
                    {
                        return true;
                    }
                }
            }

            if (testWalkingToPos)
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(animal.AIAgent.targetWalkingToPosition, cellCenterVector))
                {
                    if (animal.AIAgent != excludeAgent)
                    {
                        return true;
                    }
                }
            }
        }

        foreach (var corpse in CorpseManager.instance.CorpseDB.GetAllItems())
        {
            if (GridObjectUtils.TestPositionCollisionInGrid(corpse.transform.position, cellCenterVector))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Only corpses with an execution display count.
    /// </summary>
    public bool IsCorpseAtGridPos(Vector3Int pos)
    {
        Vector3 cellCenterVector = worldGrid.GetCellCenterLocal(pos);
        foreach (var corpse in CorpseManager.instance.CorpseDB.GetAllItems())
        {
            if (corpse.HasExecutionDisplay())
            {
                if (GridObjectUtils.TestPositionCollisionInGrid(corpse.transform.position, cellCenterVector))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the square of side 2 * radius + 1 around center, not a circle, and skips off-map
    /// cells. For each cell whose structure asset name is in names, it adds an entry. Example:
    /// radius 1 checks 9 cells.
    /// </summary>
    public List<IAITargetable> GetStructureTargetablesInArea(Vector3Int center, int radius, List<StructureName> names)
    {
        List<IAITargetable> outputList = new List<IAITargetable>();

        for (int i = center.x - radius; i <= center.x + radius; i++)
        {
            for (int j = center.y - radius; j <= center.y + radius; j++)
            {
                if (IsWithinMapBoundaries(new Vector3Int(i, j, 0)) && mapData[i, j].structure != null)
                {
                    if (names.Contains(mapData[i, j].structure.GetStructureAsset().structureName))
                    {
                        outputList.Add(mapData[i, j].structure);
                    }
                }
            }
        }

        return outputList;
    }

    /// <summary>
    /// Same square scan, but it matches by behaviour type instead of name; the two-type and
    /// three-type overloads accept a match with any of the listed types.
    /// </summary>
    public List<IAITargetable> GetStructureTargetablesInArea<T1>(Vector3Int center, int radius) where T1 : IStructureBehavior
    {
        List<IAITargetable> outputList = new List<IAITargetable>();

        for (int i = center.x - radius; i <= center.x + radius; i++)
        {
            for (int j = center.y - radius; j <= center.y + radius; j++)
            {
                if (IsWithinMapBoundaries(new Vector3Int(i, j, 0)) && mapData[i, j].structure != null)
                {
                    if (mapData[i, j].structure.GetStructureBehavior() is T1)
                    {
                        outputList.Add(mapData[i, j].structure);
                    }
                }
            }
        }

        return outputList;
    }
    
    public List<IAITargetable> GetStructureTargetablesInArea<T1, T2>(Vector3Int center, int radius) where T1 : IStructureBehavior where T2 : IStructureBehavior
    {
        List<IAITargetable> outputList = new List<IAITargetable>();

        for (int i = center.x - radius; i <= center.x + radius; i++)
        {
            for (int j = center.y - radius; j <= center.y + radius; j++)
            {
                if (IsWithinMapBoundaries(new Vector3Int(i, j, 0)) && mapData[i, j].structure != null)
                {
                    if (mapData[i, j].structure.GetStructureBehavior() is T1 ||
                        mapData[i, j].structure.GetStructureBehavior() is T2)
                    {
                        outputList.Add(mapData[i, j].structure);
                    }
                }
            }
        }

        return outputList;
    }
    
    public List<IAITargetable> GetStructureTargetablesInArea<T1, T2, T3>(Vector3Int center, int radius) where T1 : IStructureBehavior where T2 : IStructureBehavior where T3 : IStructureBehavior
    {
        List<IAITargetable> outputList = new List<IAITargetable>();

        for (int i = center.x - radius; i <= center.x + radius; i++)
        {
            for (int j = center.y - radius; j <= center.y + radius; j++)
            {
                if (IsWithinMapBoundaries(new Vector3Int(i, j, 0)) && mapData[i, j].structure != null)
                {
                    if (mapData[i, j].structure.GetStructureBehavior() is T1 ||
                        mapData[i, j].structure.GetStructureBehavior() is T2||
                        mapData[i, j].structure.GetStructureBehavior() is T3)
                    {
                        outputList.Add(mapData[i, j].structure);
                    }
                }
            }
        }

        return outputList;
    }

    public List<IAITargetable> GetLocationTargetablesAsEmpltyPlus(Vector3Int pos)
    {
        List<IAITargetable> outputList = new List<IAITargetable>();
        List<IGridObject> surroundTargets = GridObjectUtils.GetSurroundingPositions(pos);
        surroundTargets = GridObjectUtils.FilterValidGridObjects(surroundTargets, false);
        for (int i = 0; i < surroundTargets.Count; i++)
        {
            var surroundPos = surroundTargets[i].GetPosInGrid();
            outputList.Add(instance.mapData[surroundPos.x, surroundPos.y].locationTargetable);
        }

        return outputList;
    }

    /// <summary>
    /// Returns the live list, so callers share it and their changes show up here.
    /// </summary>
    public List<IBuildableObject> GetObjetsMarkedToBeRemoved()
    {
        return unownedObjectsMarkedToBeRemoved;
    }
    
    public List<IDeteriorable> GetUnownedObjetsForRepair()
    {
        return unownedObjectsForRepair;
    }

    public void RegisterWarehouseAdded(Zone zone)
    {
        warehouseZones.Add(zone);
    }

    public void RegisterWarehouseRemoved(Zone zone)
    {
        warehouseZones.Remove(zone);
    }

    public List<Zone> GetWarehouseZones()
    {
        return warehouseZones;
    }
    
    public void OnZoneOwnerAdded(Zone zone, ActiveOrganization activeOrganization)
    {
    }
    
    public void OnZoneOwnerRemoved(Zone zone, ActiveOrganization activeOrganization)
    {
    }
    
    /// <summary>
    /// Visual-obstructing things - walls and doors
    /// </summary>
    private static bool IsBlockingSight(Vector3Int cell)
    {
        Wall wall = instance.mapData[cell.x, cell.y].wall;
        Structure structure = instance.mapData[cell.x, cell.y].structure;
        // && binds tighter than ||, so a cell blocks when it has a wall, or a structure whose
        // behaviour is a door. The cell must be on the map, since there is no bounds check.
        if (wall != null || structure != null && structure.GetStructureBehavior() is StructureBehavior.DoorBehavior)
        {
            return true; // If there is a wall on this cell then vision is blocked
        }

        return false; // Vision is not blocked on this cell
    }

    /// <summary>
    /// Walks from posA towards posB one cell at a time, stepping along x when the remaining x gap
    /// is larger and along y otherwise, so ties step y. It fails on the first cell with a wall or
    /// door, start and end included. Example from (0,0) to (3,1): (1,0), (2,0), then both gaps are
    /// 1 so (2,1), then (3,1).
    /// </summary>
    public static bool CanSeeOtherPoint(Vector3Int posA, Vector3Int posB)
    {
        Vector3Int currentPos = posA;

        if (IsBlockingSight(currentPos)) //Fast early exit current tile
            return false;

        while (currentPos != posB)
        {
            int xdif = posB.x - currentPos.x;
            int ydif = posB.y - currentPos.y;

            if (Mathf.Abs(xdif) > Mathf.Abs(ydif))
            {
                currentPos += new Vector3Int(Math.Sign(xdif), 0, 0);
            }
            else
            {
                currentPos += new Vector3Int(0, Math.Sign(ydif), 0);
            }
            
            if (IsBlockingSight(currentPos))
                return false;
        }
        return true;
    }
    
    /// <summary>
    /// Same walk, but it succeeds on reaching any cell in allowedEndPoints. That end cell is never
    /// tested for blocking because the test comes before each step, and a posA already in the list
    /// succeeds at once.
    /// </summary>
    public static bool CanSeeOtherPoint(Vector3Int posA, Vector3Int posB, List<Vector3Int> allowedEndPoints)
    {
        Vector3Int currentPos = posA;
        while (!allowedEndPoints.Contains(currentPos))
        {
            if (IsBlockingSight(currentPos))
                return false;

            int xdif = posB.x - currentPos.x;
            int ydif = posB.y - currentPos.y;

            if (Mathf.Abs(xdif) > Mathf.Abs(ydif))
            {
                currentPos += new Vector3Int(Math.Sign(xdif), 0, 0);
            }
            else
            {
                currentPos += new Vector3Int(0, Math.Sign(ydif), 0);
            }
        }
        return true;
    }

    /// <summary>
    /// Blocks if the cell is off the map, has a wall or a door, or is not walkable for the given
    /// agent type (NPC rules for NPC, animal rules otherwise).
    /// </summary>
    private static bool IsBlockingSightAndWalking(Vector3Int cell, AgentType agentType)
    {
        if (!IsWithinMapBoundaries(cell))
        {
            return true;
        }
        Wall wall = instance.mapData[cell.x, cell.y].wall;
        Structure structure = instance.mapData[cell.x, cell.y].structure;
        bool pathingFlag = agentType == AgentType.NPC
            ? instance.mapData[cell.x, cell.y].IsNPCWalkable()
            : instance.mapData[cell.x, cell.y].IsAnimalWalkable();
        if (wall != null ||
            (structure != null && structure.GetStructureBehavior() is StructureBehavior.DoorBehavior) ||
            !pathingFlag)
        {
            return true; // If there is a wall on this cell then vision is blocked
        }

        return false; // Vision is not blocked on this cell
    }

    /// <summary>
    /// Uses the same stepping as CanSeeOtherPoint and returns the last cell reached before the
    /// first blocking one. It returns fromPos when fromPos itself blocks, and toPos when nothing
    /// blocks.
    /// </summary>
    public static Vector3Int GetMaxSeeAndWalkOtherPoint(Vector3Int fromPos, Vector3Int toPos, AgentType agentType)
    {
        Vector3Int currentPos = fromPos;

        if (IsBlockingSightAndWalking(currentPos, agentType)) //Fast early exit current tile
            return currentPos;

        while (currentPos != toPos)
        {
            int xdif = toPos.x - currentPos.x;
            int ydif = toPos.y - currentPos.y;
            
            var previousPos = currentPos;
            if (Mathf.Abs(xdif) > Mathf.Abs(ydif))
            {
                currentPos += new Vector3Int(Math.Sign(xdif), 0, 0);
            }
            else
            {
                currentPos += new Vector3Int(0, Math.Sign(ydif), 0);
            }

            if (IsBlockingSightAndWalking(currentPos, agentType))
                return previousPos; //we actually stop
        }

        return toPos;
    }
    
    public float GetJumpableWallOverrideFriction()
    {
        return pathingData.animalJumpableWallOverrideFriction;
    }

    /// <summary>
    /// When a terrain change crosses spreadVegetationMask, moves the cell between the growable list
    /// and the blocking vegetation count. It then registers or unregisters terrain blocking
    /// according to the density-considered mask. Changes that stay on the same side of
    /// spreadVegetationMask leave the growable state untouched.
    /// </summary>
    private void OnTerrainChangedCalled(Vector3Int pos, TerrainTypeName oldTerrain, TerrainTypeName newTerrain)
    {
        if ((oldTerrain & spreadVegetationMask) != 0 && (newTerrain & spreadVegetationMask) == 0)
        {
            UnregisterGrowablePosition(pos);
            RegisterBlockingVegetationAtCell(pos);
        } else if ((oldTerrain & spreadVegetationMask) == 0 && (newTerrain & spreadVegetationMask) != 0)
        {
            UnregisterBlockingVegetationAtCell(pos);
            RegisterGrowablePosition(pos);
        }
        
        var densityConsideredTerrainMask =
            terrainGenerationData.terrainRegenerationData.densityConsideredTerrainForSpreadingMask;
        if ((oldTerrain & densityConsideredTerrainMask) != 0 && (newTerrain & spreadVegetationMask) == 0)
        {
            
            RegisterTerrainBlockingVegetationAtCell(pos);
        }
        else if ((oldTerrain & densityConsideredTerrainMask) == 0 && (newTerrain & spreadVegetationMask) != 0)
        {
            UnregisterTerrainBlockingVegetationAtCell(pos);
        } 
        
    }

    /// <summary>
    /// Removal from spreadSpotList is a linear search over all growable cells.
    /// </summary>
    private void RegisterGrowablePosition(Vector3Int pos)
    {
        spreadSpotList.Add(pos);
    }

    private void UnregisterGrowablePosition(Vector3Int pos)
    {
        spreadSpotList.Remove(pos);
    }

    /// <summary>
    /// Adds one seed source of treeName to every on-map cell in the spread circle around pos;
    /// GetVegetationToRoll weights species by these counts. Each call must be balanced by
    /// UnregisterSpreadingTree with the same arguments. treeName must not be Undefined, which has
    /// no key.
    /// </summary>
    public void RegisterSpreadingTree(Vector3Int pos, TreeName treeName)
    {
        //add to all seeds which can spread on it
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].treeWithSeedInRange[treeName]++;
            }
        }
    }

    public void UnregisterSpreadingTree(Vector3Int pos, TreeName treeName)
    {
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].treeWithSeedInRange[treeName]--;
            }
        }
    }
    
    /// <summary>
    /// Crop counterpart of RegisterSpreadingTree, with the same pairing rule; cropName must not be
    /// Undefined.
    /// </summary>
    public void RegisterSpreadingCrop(Vector3Int pos, CropName cropName)
    {
        //add to all seeds which can spread on it
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].cropWithSeedInRange[cropName]++;
            }
        }
    }

    public void UnregisterSpreadingCrop(Vector3Int pos, CropName cropName)
    {
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].cropWithSeedInRange[cropName]--;
            }
        }
    }

    /// <summary>
    /// Counts the tree in its own cell and as a neighbour in every on-map cell of the spread
    /// circle; UnregisterTree reverses both counts.
    /// </summary>
    public void RegisterTree(Vector3Int pos)
    {
        mapData[pos.x, pos.y].selfTreeInCell++; //register self
        
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].otherTreeWithinTerrainSpreadArea++;
            }
        }   
    }
    
    public void UnregisterTree(Vector3Int pos)
    {
        mapData[pos.x, pos.y].selfTreeInCell--; //unregister self
        
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].otherTreeWithinTerrainSpreadArea--;
            }
        }   
    }
    
    /// <summary>
    /// Raises the neighbour vegetation count that RollForSpreadingOnMinuteTick uses as the filled
    /// part of the density calculation.
    /// </summary>
    public void RegisterNonTreeVegetation(Vector3Int pos)
    {
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].otherVegetationWithinVegetationSpreadArea++;
            }
        }   
    }
    
    public void UnregisterVegetation(Vector3Int pos)
    {
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = pos + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].otherVegetationWithinVegetationSpreadArea--;
            }
        }   
    }
    
    /// <summary>
    /// Reference counted per cell. Only the first registration (count 0 to 1) adds the cell to its
    /// neighbours' blocking totals, and only the last unregistration (1 to 0) takes it off. Two
    /// blockers in one cell therefore count once for the neighbours.
    /// </summary>
    public void RegisterBlockingVegetationAtCell(Vector3Int position)
    {
        mapData[position.x, position.y].registeredBlockingVegetationAtCell++;
        
        if (mapData[position.x, position.y].registeredBlockingVegetationAtCell == 1)
        {
            foreach (var posOffset in plantsInRelevantAreaListOfCircle)
            {
                var offsetPos = position + posOffset;
                if (IsWithinMapBoundaries(offsetPos))
                {
                    mapData[offsetPos.x, offsetPos.y].otherBlockingTerrainAndVegetationWithinSpreadArea++;
                }
            }
        }
    }
    
    public void UnregisterBlockingVegetationAtCell(Vector3Int position)
    {
        mapData[position.x, position.y].registeredBlockingVegetationAtCell--;
        
        if (mapData[position.x, position.y].registeredBlockingVegetationAtCell == 0)
        {
            foreach (var posOffset in plantsInRelevantAreaListOfCircle)
            {
                var offsetPos = position + posOffset;
                if (IsWithinMapBoundaries(offsetPos))
                {
                    mapData[offsetPos.x, offsetPos.y].otherBlockingTerrainAndVegetationWithinSpreadArea--;
                }
            }
        }
    }
    
    /// <summary>
    /// Sets the cell flag to 1 rather than counting, yet adds to the neighbours on every call. A
    /// cell must therefore be unregistered before it is registered again.
    /// </summary>
    public void RegisterTerrainBlockingVegetationAtCell(Vector3Int position)
    {
        mapData[position.x, position.y].selfTerrainBlockingInCell = 1;
        
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = position + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].otherTerrainBlockingVegetationInRegenerateArea++;
            }
        }
    }
    
    public void UnregisterTerrainBlockingVegetationAtCell(Vector3Int position)
    {
        mapData[position.x, position.y].selfTerrainBlockingInCell = 0;
        
        foreach (var posOffset in plantsInRelevantAreaListOfCircle)
        {
            var offsetPos = position + posOffset;
            if (IsWithinMapBoundaries(offsetPos))
            {
                mapData[offsetPos.x, offsetPos.y].otherTerrainBlockingVegetationInRegenerateArea--;
            }
        }
    }
    
    /// <returns>1 is maximum chance of growth, 0 is no chance of growth by density</returns>
    private double GetGrowthByDensityChance(double evaluationTime, double vegetationMaxFilledArea)
    {
        //normlize - we never go over the optimal range

        evaluationTime /= vegetationMaxFilledArea;

        // The normalised value is clamped to [0, 1] and passed to cos((t - 0.5)π), which is 0 at t
        // = 0, 1 at t = 0.5 and 0 again at t = 1. Example: a max filled area of 0.6 with 0.15
        // filled gives t = 0.25 and a chance of about 0.71, while 0.3 filled gives t = 0.5 and the
        // full chance of 1.
        if (evaluationTime < 0)
        {
            evaluationTime = 0;
        }
        if (evaluationTime > 1)
        {
            evaluationTime = 1;
        }


        //cos to it
        var chance = Math.Cos((evaluationTime-0.5 ) * Math.PI);

        return chance;

    }

    /// <summary>
    /// Returns the chance of the first vegetationSpreadChances entry for this terrain, scaled by
    /// the vegetation spread difficulty multiplier, or 0 when the terrain has no entry.
    /// </summary>
    private double GetSpreadChanceByTerrain(TerrainTypeName terrainTypeName)
    {
        foreach (var vegetationSpreadChance in terrainGenerationData.vegetationSpreadChances)
        {
            if (vegetationSpreadChance.terrainName == terrainTypeName)
            {
                return vegetationSpreadChance.chance * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.VegetationSpread);
            }
        }

        return 0;
    }

    /// <summary>
    /// Roulette pick among trees and crops that spread in the current season and have at least one
    /// seed source in range. Each is weighted by relativeSpreadChance times that count. Example: a
    /// tree with chance 0.5 and 2 sources and a crop with 0.25 and 4 sources both weigh 1.0, so
    /// each is picked half the time. Returns null when nothing qualifies.
    /// </summary>
    private VegetationAssetRollItem GetVegetationToRoll(MapData mapData)
    {
        var season = GameManager.instance.GetCurrentSeasonName();
        
        var possibleRollItems = new List<VegetationAssetRollItem>();
        float maxWeightedValue = 0f;
        
        foreach (var item in mapData.treeWithSeedInRange)
        {
            var seasonalRoll = BuildManager.instance.GetTreeAsset(item.Key);
            if ((seasonalRoll.spreadSeasons & season) != 0 && item.Value != 0)
            {
                var weightedValue = seasonalRoll.relativeSpreadChance* item.Value;
                maxWeightedValue += weightedValue;
                possibleRollItems.Add(new VegetationAssetRollItem() {isTree = true, treeName = item.Key, chance = weightedValue, singleChance = seasonalRoll.relativeSpreadChance});
            }
        }
        
        foreach (var item in mapData.cropWithSeedInRange)
        {
            var seasonalRoll = BuildManager.instance.GetCropAsset(item.Key);
            if ((seasonalRoll.spreadSeasons & season) != 0  && item.Value != 0)
            {
                var weightedValue = seasonalRoll.relativeSpreadChance * item.Value;
                maxWeightedValue += weightedValue;
                possibleRollItems.Add(new VegetationAssetRollItem() {isTree = false, cropName = item.Key, chance = weightedValue, singleChance = seasonalRoll.relativeSpreadChance});
            }
        }

        //roll within range
        VegetationAssetRollItem result = null;
        float accumulatedSum = 0f;
        // Float Random.Range includes both ends, and the first item whose running sum exceeds the
        // roll wins.
        float rollChance = UnityEngine.Random.Range(0f, maxWeightedValue);
        foreach (var item in possibleRollItems)
        {
            accumulatedSum += item.chance;
            if (accumulatedSum > rollChance)
            {
                result = item;
                break;
            }
        }

        return result;
    }
    
    /// <summary>
    /// Same roulette, but it ignores seed counts: any species spreading this season can be picked,
    /// weighted by its relative chance alone. Used as the fallback spawn when the seeded roll gives
    /// nothing or fails.
    /// </summary>
    private VegetationAssetRollItem GetRandomVegetationToRoll(MapData mapData)
    {
        var season = GameManager.instance.GetCurrentSeasonName();
        
        var possibleRollItems = new List<VegetationAssetRollItem>();
        float maxWeightedValue = 0f;
        
        foreach (var item in mapData.treeWithSeedInRange)
        {
            var seasonalRoll = BuildManager.instance.GetTreeAsset(item.Key);
            if ((seasonalRoll.spreadSeasons & season) != 0)
            {
                var weightedValue = seasonalRoll.relativeSpreadChance;
                maxWeightedValue += weightedValue;
                possibleRollItems.Add(new VegetationAssetRollItem() {isTree = true, treeName = item.Key, chance = weightedValue, singleChance = seasonalRoll.relativeSpreadChance});
            }
        }
        
        foreach (var item in mapData.cropWithSeedInRange)
        {
            var seasonalRoll = BuildManager.instance.GetCropAsset(item.Key);
            if ((seasonalRoll.spreadSeasons & season) != 0)
            {
                var weightedValue = seasonalRoll.relativeSpreadChance;
                maxWeightedValue += weightedValue;
                possibleRollItems.Add(new VegetationAssetRollItem() {isTree = false, cropName = item.Key, chance = weightedValue, singleChance = seasonalRoll.relativeSpreadChance});
            }
        }

        //roll within range
        VegetationAssetRollItem result = null;
        float accumulatedSum = 0f;
        float rollChance = UnityEngine.Random.Range(0f, maxWeightedValue);
        foreach (var item in possibleRollItems)
        {
            accumulatedSum += item.chance;
            if (accumulatedSum > rollChance)
            {
                result = item;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Public entry to the density curve, so other code scores filled percentages the same way
    /// spreading does here.
    /// </summary>
    public double GetDensityChance(float percentageFilled, double vegetationMaxFilledArea)
    {
        return GetGrowthByDensityChance(percentageFilled, vegetationMaxFilledArea);
    }
    
    /// <summary>
    /// Rather than rolling every growable spot, splits spreadSpotList into chunks of
    /// chunkCalculationSize and rolls once per chunk. The chance used is that at least one spot in
    /// the chunk succeeds over deltaMinute: 1 - (1 - p)^(size * deltaMinute). The leftover spots
    /// get one roll of their own, and each success becomes one spread attempt at a random spot.
    /// </summary>
    private void RollForSpreadingOnMinuteTick(uint minute, uint deltaMinute)
    {
        //roll for first chunk
        var spotSize = spreadSpotList.Count;
        // Example: 1050 spots with chunk size 100 give 10 chunks and a remainder of 50. With p =
        // 0.0001 and one minute, each chunk succeeds with about 0.00995 and the remainder with
        // about 0.005.
        var chunks = spotSize / terrainGenerationData.chunkCalculationSize;
        var remainder = spotSize % terrainGenerationData.chunkCalculationSize;

        int eligibleChunks = 0;
        
        var chunkChance = 1d - Math.Pow(1d - terrainGenerationData.singleSpotVegetationNeighbourSpreadChancePerMinute,
            terrainGenerationData.chunkCalculationSize * deltaMinute);
        for (int i = 0; i < chunks; i++)
        {
            if (MathUtils.RollChance((float)chunkChance))
            {
                eligibleChunks++;
            }
        }

        
        var remainderChance = 
            1d - Math.Pow(1d - terrainGenerationData.singleSpotVegetationNeighbourSpreadChancePerMinute,
                remainder * deltaMinute);
        if (MathUtils.RollChance((float)remainderChance))
        {
            eligibleChunks += 1;
        }

        
        for (int i = 0; i < eligibleChunks; i++)
        {
            if (spreadSpotList.Count == 0)
            {
                return;
            }

            Vector3Int pos = spreadSpotList[UnityEngine.Random.Range(0, spotSize)];
            MapData spreadingMapSpot = mapData[pos.x, pos.y];
            
            //no growth if blocking terrain in area
            var freeVegSpace = terrainGenerationData.vegetationSpreadArea - spreadingMapSpot.otherBlockingTerrainAndVegetationWithinSpreadArea;
            // Free space is the spread area minus the blocking terrain, blocking vegetation and
            // off-map cells counted around the spot; when none is left, nothing spreads.
            if (freeVegSpace > 0)
            {
                TerrainTypeName terrainTypeName = spreadingMapSpot.terrainType;

                var chanceByTerrain = GetSpreadChanceByTerrain(terrainTypeName);
                if (MathUtils.RollChance((float)chanceByTerrain))
                {
                    // Share of the free space already holding vegetation; for example, 6 plants in
                    // 20 free cells gives 0.3. This is then scored against the terrain's max
                    // filled area.
                    float percentageFilled = spreadingMapSpot.otherVegetationWithinVegetationSpreadArea /
                                             (float)freeVegSpace;
                    var chanceByDensity =
                        GetDensityChance(percentageFilled,vegetationMaxFilledAreaPercentageByTerrainDict[terrainTypeName]);
                    
                    //roll for tree and crop from registered crops in area
                    VegetationAssetRollItem rolledAsset = GetVegetationToRoll(spreadingMapSpot);

                    // A seeded species must pass its weighted pick, its own chance and the density
                    // chance. If any of these fails, a random species gets a fallback chance gated
                    // by randomSpawnBasePerSeason.
                    if (rolledAsset != null && MathUtils.RollChance(rolledAsset.singleChance) && MathUtils.RollChance((float)chanceByDensity))
                    {
                        SpawnVegetationFromSpreading(spreadingMapSpot, rolledAsset, pos);
                    }
                    else
                    {
                        //random tree or crop
                        if (MathUtils.RollChance((float)terrainGenerationData.randomSpawnBasePerSeason))
                        {
                            var randomRolledAsset = GetRandomVegetationToRoll(spreadingMapSpot);
                            if (randomRolledAsset != null && MathUtils.RollChance(randomRolledAsset.singleChance))
                            {
                                SpawnVegetationFromSpreading(spreadingMapSpot, randomRolledAsset, pos);
                            }
                        }
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Places a tree or wild plant at growth level 0, but only if the cell has no structure, floor,
    /// wall, roof or any of their blueprints and its soil quality is above
    /// noSpreadSoilQualityThreshold. Decorations, zones and trashpiles do not prevent it.
    /// </summary>
    private void SpawnVegetationFromSpreading(MapData mapDataItem, VegetationAssetRollItem vegetationItem, Vector3Int pos)
    {
        if (!mapDataItem.HasAnyBuildable())
        {
           
            var sol = WeatherManager.instance.soilQualityData;
            if (WeatherManager.instance.GetSoilQualityAtPos(pos) <= sol.noSpreadSoilQualityThreshold) return;
            
            if (vegetationItem.isTree)
            {
                StructureBehavior.TreeBehavior createdTree = worldGenerator.treeAsset.CreateInstanceOf(pos, new List<Vector3Int> {pos}).GetStructureBehavior() as StructureBehavior.TreeBehavior;
                createdTree.SetTreeTypeAndGrowthLvl(vegetationItem.treeName, true, 0);
            }
            else
            {
                StructureBehavior.PlantBehavior plantBehavior = worldGenerator.wildPlant.CreateInstanceOf(pos, new List<Vector3Int> { pos }).GetStructureBehavior() as StructureBehavior.PlantBehavior;
                plantBehavior.SetPlantTypeAndGrowthLevel(vegetationItem.cropName, 0);
            }
        }
    }
    
    /// <summary>
    /// defaultMapSizeIndex must lie within allowedMapSizes.
    /// </summary>
    public Vector2Int GetDefaultMapSize()
    {
        return worldGenerator.allowedMapSizes[worldGenerator.defaultMapSizeIndex];
    }

    public bool IsAllowedMapSize(Vector2Int mapSize)
    {
        return worldGenerator.allowedMapSizes.Contains(mapSize);
    }

    /// <summary>
    /// Does nothing while loading. Otherwise it applies deferred work at most once per frame:
    /// rebuilding entry points after an edge change and uploading the richness texture after pixel
    /// writes.
    /// </summary>
    private void Update()
    {
        if (LoadingManager.instance.IsLoading())
        {
            return;
        }

        if (entryPointsDirty)
        {
            entryPointsDirty = false;
            GenerateEntryPoints();
        }
        
        if (this.undergroundMiningRichnessTextureDirty)
        {
            this.undergroundMiningRichnessTextureDirty = false;
            // Apply(false) skips mipmap recalculation; the texture was created without mipmaps.
            undergroundMiningRichnessTexture.Apply(false);
            undergroundMiningRichnessMaterial.SetTexture(undergroundTextureID, undergroundMiningRichnessTexture);
        }
    }

    /// <summary>
    /// Converts world time to a float whose integer part is the season index. The value stays at
    /// the index for the first 90% of a season and ramps linearly to the next index over the last
    /// 10%; for example, index 2 at progress 0.95 gives 2 + 0.05 / 0.1 = 2.5. Seasonal music is
    /// requested on every tick inside that final 10%.
    /// </summary>
    private void UpdateSeasonalProgress()
    {
        var seasonalProgress = WorldTime.GetSeasonProgress(GameManager.instance.GetWorldTime());
        uint realSeasonIndex = WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime());
        float lowestSeasonRatio = 0.9f;
        float progressFloat = 0f;
        if (seasonalProgress >= lowestSeasonRatio)
        {
            progressFloat = realSeasonIndex + ((seasonalProgress - lowestSeasonRatio) / (1f-lowestSeasonRatio));
            SoundManager.instance.PlaySeasonalMusic(WorldTime.GetSeasonOfYearAsName(GameManager.instance.GetWorldTime()));
        }
        else
        {
            progressFloat = realSeasonIndex;
        }
        Shader.SetGlobalFloat(shaderSeasonID, progressFloat);
        UpdateTerrainTilemapsBySeason(progressFloat);
    }

    /// <summary>
    /// Shows the current season's tilemaps fully opaque, fades in the next season's one sorting
    /// step above at the fractional progress, and disables the rest. At 2.5 the next season is
    /// drawn at alpha 0.5; at a whole number only the current season is visible.
    /// </summary>
    private void UpdateTerrainTilemapsBySeason(float seasonProgress)
    {
        float seasonalProgress = seasonProgress - (float) Math.Truncate(seasonProgress);
        SeasonName currentSeason = GameManager.instance.GetCurrentSeasonName();
        SeasonName nextSeason = Utils.GetNextSeasonName(currentSeason);
        foreach (var season in Utils.GetSeasons())
        {
            if (season == currentSeason)
            {
                SetTerrainTilemapsEnabledAndRenderedData(season, true, 1f, 0);
            } else if (season == nextSeason && seasonalProgress > 0f)
            {
                SetTerrainTilemapsEnabledAndRenderedData(season, true, seasonalProgress, 1);
            }
            else
            {
                SetTerrainTilemapsEnabledAndRenderedData(season, false, 0, 1);
            }
        }
    }

    /// <summary>
    /// Sorting order is the layer's base order (0, 2, ..., 10) plus sortingShift. The incoming
    /// season's bedrock at 1 sits above the current bedrock at 0 and below the current clay at 2,
    /// so each layer cross-fades within its own slot.
    /// </summary>
    private void SetTerrainTilemapsEnabledAndRenderedData(SeasonName seasonName, bool enabled, float alpha, int sortingShift)
    {
        SetTerrainTilemapRenderData(bedrockTilemap[seasonName], enabled, alpha, sortingShift);
        SetTerrainTilemapRenderData(clayTilemap[seasonName], enabled, alpha, sortingShift + 2);
        SetTerrainTilemapRenderData(sandTilemap[seasonName], enabled, alpha, sortingShift + 4);
        SetTerrainTilemapRenderData(waterTilemap[seasonName], enabled, alpha, sortingShift + 6);
        SetTerrainTilemapRenderData(grassTilemap[seasonName], enabled, alpha, sortingShift + 8);
        SetTerrainTilemapRenderData(forestTilemap[seasonName], enabled, alpha, sortingShift + 10);
    }

    private void SetTerrainTilemapRenderData(Tilemap tilemap, bool enabled, float alpha, int sortingOrder)
    {
        tilemap.gameObject.SetActive(enabled);
        TilemapRenderer renderer = tilemap.GetComponent<TilemapRenderer>();
        // Renderer.material returns this renderer's own material instance, so alpha is set per
        // tilemap without changing the shared terrainMaterial.
        renderer.material.color = new Color(1f, 1f, 1f, alpha);
        renderer.sortingOrder = sortingOrder;
    }
    
    /// <summary>
    /// Everything the world keeps about one cell: built objects and blueprints, friction and speed,
    /// targetables, and seed and neighbourhood counters maintained by the WorldManager Register and
    /// Unregister methods. It also holds the terrain regeneration values.
    /// </summary>
    public class MapData //contains data for both terrain and buildables
    {
        public GameObject structureGO;
        public Structure structure;
        public Floor floor;
        public Wall wall;
        public Zone zone;
        public Roof roof;
        public Trashpile trashpile;
        public int wallSupportIndex = 0; //used when loading and updating save variables
        public int blueprintWallSupportIndex = 0; //used when loading and updating save variables
        /// <summary>
        /// Five decoration slots per cell, matching the five per-cell entries in the decoration
        /// save arrays.
        /// </summary>
        public GameObject[] decorationGO = new GameObject[5];       
        public Decoration[] decoration = new Decoration[5];
        public Blueprint wallBlueprint;
        public Blueprint structureBlueprint;
        public Blueprint floorBlueprint;
        public Blueprint roofBlueprint;
        public Blueprint[] decorationBlueprint = new Blueprint[5];
        
        /// <summary>
        /// 0 means not walkable for that kind of agent; the value is set by ReevaluateFriction.
        /// </summary>
        private float npcFriction;
        private float animalFriction;

        private float npcSpeed;
        private float animalSpeed;
        
        public bool fogOfWar;
        public AccessPoint accessPoint;
        
        public LocationTargetable locationTargetable;
        public GroundTargetable groundTargetable;
        
        public float randomizedFloorVal;
        
        /// <summary>
        /// Number of seed sources of each species whose spread circle covers this cell. Keys exist
        /// for every non-Undefined name once the grid is created.
        /// </summary>
        public Dictionary<TreeName,int> treeWithSeedInRange = new Dictionary<TreeName, int>();
        public Dictionary<CropName, int> cropWithSeedInRange = new Dictionary<CropName, int>();
        public int otherVegetationWithinVegetationSpreadArea = 0;
        public int otherTreeWithinTerrainSpreadArea = 0;
        public int selfTreeInCell = 0;
        /// <summary>
        /// Count of spread-circle cells around this one that hold blocking terrain or vegetation,
        /// plus off-map cells for cells near the edge. It is subtracted from the spread area to get
        /// the free space.
        /// </summary>
        public int otherBlockingTerrainAndVegetationWithinSpreadArea = 0;
        /// <summary>
        /// Reference count of blockers in this cell itself; neighbours are updated only when it
        /// goes from 0 to 1 or from 1 to 0.
        /// </summary>
        public int registeredBlockingVegetationAtCell = 0;
        /// <summary>
        /// A 0 or 1 flag set by the terrain blocking methods, not a count.
        /// </summary>
        public int selfTerrainBlockingInCell = 0;
        public int otherTerrainBlockingVegetationInRegenerateArea = 0;

        public int guardDetectValue = 0;

        public float terrainGrowth = 0;

        public float terrainWalkedOverPercentage = 0;

        public float terrainForestThresholdAlpha = 0f;

        public float terrainChangeAlpha = 0;

        /// <summary>
        /// Largest 1 / distance to nearby water, computed in AfterLoadingFinished.
        /// </summary>
        public float terrainSandRecoverRateByWaterPercentage = 0;

        public float terrainRecoveringSandPercentage = 0;
        
        /// <summary>
        /// Changed only through SetTerrainType, so the clay cache stays in step.
        /// </summary>
        public TerrainTypeName terrainType { get; private set; }

        public float GetNPCFriction()
        {
            return npcFriction;
        }

        public float GetAnimalFriction()
        {
            return animalFriction;
        }

        public void SetFriction(float npcFriction, float animalFriction)
        {
            this.npcFriction = npcFriction;
            this.animalFriction = animalFriction;
        }

        /// <summary>
        /// Keeps cachedClayLocations in step: leaving Clay removes the cell and entering Clay adds
        /// it, so setting Clay on a clay cell removes it and adds it back. Needs
        /// WorldManager.instance with the cache created in Awake.
        /// </summary>
        public void SetTerrainType(TerrainTypeName terrainType)
        {
            if (this.terrainType == TerrainTypeName.Clay)
            {
                WorldManager.instance.cachedClayLocations.Remove(this);
            }

            this.terrainType = terrainType;
            
            if (this.terrainType == TerrainTypeName.Clay)
            {
                WorldManager.instance.cachedClayLocations.Add(this);
            }
        }

        public bool IsNPCWalkable()
        {
            return npcFriction != 0;
        }

        public bool IsAnimalWalkable()
        {
            return animalFriction != 0;
        }

        public void SetSpeeds(float npcSpeed, float animalSpeed)
        {
            this.npcSpeed = npcSpeed;
            this.animalSpeed = animalSpeed;
        }

        public float GetNPCWalkSpeed()
        {
            return npcSpeed;
        }

        public float GetAnimalWalkSpeed()
        {
            return animalSpeed;
        }

        /// <summary>
        /// Decorations, zone and trashpile are not counted.
        /// </summary>
        public bool HasAnyBuildable()
        {
            return structure != null 
                   || structureBlueprint != null 
                   || floor != null
                   || floorBlueprint != null
                   || wall != null
                   || wallBlueprint != null
                   || roof != null
                   || roofBlueprint != null;
        }

        /// <summary>
        /// Fills autogeneration values for a cell whose save lacked them. Forest gets full growth,
        /// clay gets its walk-over value by mode, and both alphas get a uniform random value in [0,
        /// 1].
        /// </summary>
        public void InitializeAutoterrainGenerationFields()
        {
            if (terrainType == TerrainTypeName.Forest)
            {
                terrainGrowth = 1;
            }

            if (terrainType == TerrainTypeName.Clay)
            {
                SetClayWalkOverPercentageByMode();
            }
            
            terrainForestThresholdAlpha = UnityEngine.Random.Range(0f, 1f);
            terrainChangeAlpha = UnityEngine.Random.Range(0f, 1f);
        }

        public void ResetWalkOverPercentage()
        {
            terrainWalkedOverPercentage = 0;
        }

        public void SetFullWalkOverPercentage()
        {
            terrainWalkedOverPercentage = 1;
        }

        public void ResetTerrainGrowth()
        {
            terrainGrowth = 0;
        }

        /// <summary>
        /// The result depends on whether the PermanentPaths game module is active at call time.
        /// </summary>
        public void SetClayWalkOverPercentageByMode()
        {
            if (GameManager.instance.IsGameModuleActive(GameModuleName.PermanentPaths))
            {
                terrainWalkedOverPercentage = -1;
            }
            else
            {
                terrainWalkedOverPercentage = 1;
            }
        }
    }
    
    /// <summary>
    /// One candidate in the vegetation roulette. chance is its weight in the pick, and singleChance
    /// is the species' own relative chance, rolled after it is picked. isTree tells which name
    /// field applies.
    /// </summary>
    private class VegetationAssetRollItem
    {
        public bool isTree;
        public TreeName treeName;
        public CropName cropName;
        public float chance;
        public float singleChance;
    }
}
