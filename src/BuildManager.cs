/*
 * Sets up and runs the building layer of the world. At startup it creates empty object databases,
 * the zone and structure events, a stack of layered tilemaps and a set of wind-animated plant
 * materials, then loads every build-related ScriptableObject from Resources into lookup
 * dictionaries keyed by their name enums. Saving and loading run through Serialize, LoadSaveData,
 * BindSaveData and AfterLoadingFinished, which visit the wall, floor, structure, decoration, zone
 * and roof databases in that same order; the three coroutines yield a frame between databases.
 * Removal requests pass from mask-based entry points into per-type loops that read objects out of
 * world map cells through GetBuildableObject. A roof bit texture, one pixel per world cell, is
 * written by SetRoofBit and uploaded at most once per frame in Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;


/// <summary>
/// Scene singleton reached through the static instance field. Awake rebuilds the databases,
/// libraries, parent transforms and most of the tilemaps, so values set in the inspector for those
/// fields are replaced at startup; the materials, tiles and prefabs are only read.
/// </summary>
public class BuildManager : MonoBehaviour, ISerializable
{
    public BuildData buildData;
    
	/// <summary>
	/// Each database holds the placed objects of one kind. Awake creates them empty, and
	/// LoadSaveData and BindSaveData fill them from a save.
	/// </summary>
	public ZoneDB zoneDB;
	public StructureDB structureDB;
	public DecorationDB decorationDB;
	public FloorDB floorDB;
	public WallDB wallDB;
	public RoofDB roofDB;

    public GameObject structurePrefab;
    public GameObject decorationPrefab;
    public GameObject zoneUIIconPrefab;

    public Tilemap floorsTilemap;
    public Tilemap zonesTilemap;
    public Tilemap zonesBorderTilemap;
    public Tilemap wallsTilemap;
    public Tilemap wallsDeteriorationTilemap;
    public Tilemap roofsTilemap;
    public Tilemap roofsShadowTilemap;
    public Tilemap roofsWallsTilemap;
    /// <summary>
    /// Private overlay tilemap. After a load it holds overlayTile in every world cell, and it is
    /// shown, hidden and tinted only through ToggleOverlayTilemap and the two SetOverlayTilemap
    /// methods.
    /// </summary>
    Tilemap overlayTilemap;
    public Tilemap wallSupportTilemap;

    /// <summary>
    /// overlayTile and defaultZoneTile are copied into every world cell of the overlay and zone
    /// tilemaps by AfterLoadingFinished.
    /// </summary>
    public TileBase overlayTile;
    public TileBase defaultZoneTile;
    public TileBase wallSupportTile;
    public ZoneBorderTile zoneBorderTile;
    /// <summary>
    /// Placed by SetWallDummyTile on the walls tilemap.
    /// </summary>
    public WallTile wallDummyTile;

    /// <summary>
    /// Parent of every tilemap created in Awake and of zonesTransform. Start moves it under the
    /// world grid's transform.
    /// </summary>
    public Transform buildTilemaps;
    public Transform wallsTransform;
    public Transform structuresTransform;
    public Transform floorsTransform;
    public Transform zonesTransform;
   

    //Generic dictionary for quick acces to stuff
    public Dictionary<CropName, CropAsset> cropsLibrary;
    /// <summary>
    /// Keyed by the harvest recipe object. Only crops whose harvestRecipe is non-null get an entry,
    /// so a lookup by recipe can miss for a crop that exists in cropsLibrary.
    /// </summary>
    public Dictionary<ProductionRecipe, CropAsset> cropsByRecipieLibrary;
    public Dictionary<TreeName, TreeAsset> treesLibrary;
    /// <summary>
    /// Same rule as the crop recipe map: only trees with a non-null fruitHarvestRecipe appear.
    /// </summary>
    public Dictionary<ProductionRecipe, TreeAsset> treesByFruitRecipieLibrary;
    /// <summary>
    /// Every asset the build menu can offer: floors, walls, doors, decoration structures,
    /// decorations, furniture, production, storage and non-mountain roofs. Crops, trees, zones and
    /// mountain assets are not added.
    /// </summary>
    public HashSet<IBuildMenuAsset> buildableAssets;
    public Dictionary<WallName, WallAsset> wallAssetLibrary;
    /// <summary>
    /// Holds only mountain-folder walls whose isMountain flag is set. Every wall from that folder
    /// is also in wallAssetLibrary under its wallName.
    /// </summary>
    public Dictionary<MountainType, WallAsset> mountainAssetLibrary;
    public Dictionary<FloorName, FloorAsset> floorAssetLibrary;
    public Dictionary<StructureName, StructureAsset> structureAssetLibrary;
    /// <summary>
    /// One list per StructureSubCategoryName value except Undefined, filled from
    /// structureAssetLibrary at the end of InitLibraries.
    /// </summary>
    public Dictionary<StructureSubCategoryName, List<StructureAsset>> structureAssetSubCategoryLibrary;
    public Dictionary<DecorationName, DecorationAsset> decorationAssetLibrary;
    /// <summary>
    /// The door and decoration-structure sub-libraries mirror entries that InitLibraries also adds
    /// to structureAssetLibrary. The furniture, storage and production sub-libraries are filled
    /// only from their own folder loads.
    /// </summary>
    public Dictionary<StructureName, StructureAsset> furnitureSubAssetLibrary;
    public Dictionary<StructureName, StructureAsset> doorSubAssetLibrary;
    public Dictionary<StructureName, StructureAsset> structuresInDecorationsSubLibrary;
    public Dictionary<StructureName, StructureAsset> storageSubAssetLibrary;
    public Dictionary<StructureName, StructureAsset> productionSubAssetLibrary;
    public Dictionary<ZoneName, ZoneAsset> zoneAssetLibrary;
    public Dictionary<RoofName, RoofAsset> roofAssetLibrary;
    /// <summary>
    /// Tier definitions keyed by their buildableTierName. GetBuildableTierDefinitions returns this
    /// dictionary itself, not a copy.
    /// </summary>
    private Dictionary<BuildableTierName, BuildableTierDefinition> buildableTierDefinitions;
    /// <summary>
    /// Distinct zones referenced as builtByZone by at least one tier definition.
    /// </summary>
    private HashSet<ZoneAsset> builderZonesAssets;

   /// <summary>
   /// Zone names grouped by tier. Each list is rebuilt in InitLibraries from one subfolder of the
   /// Zones resources.
   /// </summary>
   public List<ZoneName> essentialZones;
   public List<ZoneName> peasantZones;
   public List<ZoneName> artisanZones;
   public List<ZoneName> clergyZones;
   
   /// <summary>
   /// Production structure names grouped by tier. Each list is rebuilt from one subfolder of the
   /// Production resources.
   /// </summary>
   public List<StructureName> essentialProductionStructures;
   public List<StructureName> peasantProductionStructures;
   /// <summary>
   /// The attribute lets Unity read serialized values stored under the name given in it into this
   /// field. InitLibraries then replaces the list with a fresh one at startup anyway.
   /// </summary>
   [FormerlySerializedAs("nobleProductionStructures")] public List<StructureName> artisanProductionStructures;
   public List<StructureName> clergyProductionStructures;

    #region singleton
    public static BuildManager instance = null;
    /// <summary>
    /// Runs once per component before Start. Everything created here exists before any Start method
    /// in the scene reads it.
    /// </summary>
    private void Awake()
    {
        // Singleton instanciation
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroys the earlier BuildManager component, not its GameObject, so the newest
            // component becomes the one the static field points to.
            Destroy(instance);
            instance = this;
        }

        // NEW GAME DATA INSTANTIATION
        zoneDB = new ZoneDB();
        structureDB = new StructureDB();
        decorationDB = new DecorationDB();
        wallDB = new WallDB();
        floorDB = new FloorDB();
        roofDB = new RoofDB();

        // Events are created here rather than serialized, so listeners must subscribe after this
        // Awake has run.
        zoneTenureAssignedEvent = new ZoneTenureEvent();
        zoneTenureRemovedEvent = new ZoneTenureEvent();
        familyLostTenureEvent = new ZoneTenureEvent();
        zoneTenureUpdatedEvent = new ZoneTenureEvent();
        zoneRemovedEvent = new ZoneEvent();
        structureAddedToZoneEvent = new StructureZoneEvent();
        structureRemovedFromZoneEvent = new StructureZoneEvent();
        wallAddedToZoneEvent = new WallZoneEvent();
        WallRemovedFromZoneEvent = new WallZoneEvent();
        roofAddedToZoneEvent = new RoofZoneEvent();
        roofRemovedFromZoneEvent = new RoofZoneEvent();
        structureRemovedByAgentEvent = new StructureEvent();
        
        // The libraries start empty here because InitLibraries fills them with Dictionary.Add,
        // which throws on a key that is already present.
        cropsLibrary = new Dictionary<CropName, CropAsset>();
        cropsByRecipieLibrary = new Dictionary<ProductionRecipe, CropAsset>();
        treesLibrary = new Dictionary<TreeName, TreeAsset>();
        treesByFruitRecipieLibrary = new Dictionary<ProductionRecipe, TreeAsset>();
        wallAssetLibrary = new Dictionary<WallName, WallAsset>();
        mountainAssetLibrary = new Dictionary<MountainType, WallAsset>();
        floorAssetLibrary = new Dictionary<FloorName, FloorAsset>();
        structureAssetLibrary = new Dictionary<StructureName, StructureAsset>();
        structureAssetSubCategoryLibrary = new Dictionary<StructureSubCategoryName, List<StructureAsset>>();
        decorationAssetLibrary = new Dictionary<DecorationName, DecorationAsset>();
        storageSubAssetLibrary = new Dictionary<StructureName, StructureAsset>();
        productionSubAssetLibrary = new Dictionary<StructureName, StructureAsset>();
        furnitureSubAssetLibrary = new Dictionary<StructureName, StructureAsset>();
        doorSubAssetLibrary = new Dictionary<StructureName, StructureAsset>();
        structuresInDecorationsSubLibrary = new Dictionary<StructureName, StructureAsset>();
        zoneAssetLibrary = new Dictionary<ZoneName, ZoneAsset>();
        roofAssetLibrary = new Dictionary<RoofName, RoofAsset>();
        buildableTierDefinitions = new Dictionary<BuildableTierName, BuildableTierDefinition>();
        builderZonesAssets = new HashSet<ZoneAsset>();


       // Root object for the build tilemaps. Start later reparents it under the world grid.
       buildTilemaps = new GameObject("Structures").transform;
       
       //Build tilemaps chile gameobject and componenets
       floorsTilemap = new GameObject("Floors Tilemap").AddComponent<Tilemap>();
       floorsTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapRenderer = floorsTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapRenderer.sortingLayerName = "Content";
       tilemapRenderer.sortingOrder = 0;
       // The material fields are read here, so they must be assigned in the inspector before Awake
       // runs.
       tilemapRenderer.material = floorsMaterial;

       wallsTilemap = new GameObject("Walls Tilemap").AddComponent<Tilemap>();
       wallsTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapWallRenderer = wallsTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapWallRenderer.sortingLayerName = "Content";
       tilemapWallRenderer.sortingOrder = 1;
       tilemapWallRenderer.material = wallsMaterial;
       
       // Deterioration uses the same walls material and draws one step above the walls, at order 2
       // against order 1.
       wallsDeteriorationTilemap = new GameObject("Walls Deterioration Tilemap").AddComponent<Tilemap>();
       wallsDeteriorationTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapWallDeteriorationRenderer = wallsDeteriorationTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapWallDeteriorationRenderer.sortingLayerName = "Content";
       tilemapWallDeteriorationRenderer.sortingOrder = 2;
       tilemapWallDeteriorationRenderer.material = wallsMaterial;
       
       roofsShadowTilemap = new GameObject("Roofs shadow Tilemap").AddComponent<Tilemap>();
       // Shifts the shadow layer 0.4 units down in world space. Assigning transform.parent keeps
       // the world position, so this offset survives the parenting on the next line.
       roofsShadowTilemap.transform.position = new Vector3(0, -0.4f, 0); //shadow placement
       roofsShadowTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapRoofsShadowTilemapRenderer = roofsShadowTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapRoofsShadowTilemapRenderer.sortingLayerName = "Content";
       // Order 19 places the shadows above the overlay at 16 and below the roof walls at 21 and
       // the roofs at 22.
       tilemapRoofsShadowTilemapRenderer.sortingOrder = 19;
       tilemapRoofsShadowTilemapRenderer.material = roofsShadowMaterial;

       roofsWallsTilemap = new GameObject("Roofs walls Tilemap").AddComponent<Tilemap>();
       roofsWallsTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapRoofsWallsTilemapRenderer = roofsWallsTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapRoofsWallsTilemapRenderer.sortingLayerName = "Content";
       tilemapRoofsWallsTilemapRenderer.sortingOrder = 21;
       tilemapRoofsWallsTilemapRenderer.material = roofsMaterial;
       
       roofsTilemap = new GameObject("Roofs Tilemap").AddComponent<Tilemap>();
       roofsTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapRoofsTilemapRenderer = roofsTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapRoofsTilemapRenderer.sortingLayerName = "Content";
       tilemapRoofsTilemapRenderer.sortingOrder = 22;
       tilemapRoofsTilemapRenderer.material = roofsMaterial;


       // These three transforms stay at the scene root; only zonesTransform is parented under
       // buildTilemaps.
       structuresTransform = new GameObject("Structures").transform;
       wallsTransform = new GameObject("Walls").transform;
       floorsTransform = new GameObject("Floors").transform;

       overlayTilemap = new GameObject("Overlay Tilemap").AddComponent<Tilemap>();
       overlayTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapOverlayRenderer = overlayTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapOverlayRenderer.sortingLayerName = "Content";
       tilemapOverlayRenderer.sortingOrder = 16;
       tilemapOverlayRenderer.material = overlayMaterial;

       zonesTilemap = new GameObject("Zones Tilemap").AddComponent<Tilemap>();
       zonesTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapZonesRenderer = zonesTilemap.gameObject.AddComponent<TilemapRenderer>();
       // Both zone tilemaps draw on the "UI" sorting layer, so they appear over all "Content"
       // layers whatever their order numbers.
       tilemapZonesRenderer.sortingLayerName = "UI";
       tilemapZonesRenderer.sortingOrder = 0;
       tilemapZonesRenderer.material = zonesMaterial;

       zonesBorderTilemap = new GameObject("Zones Borders Tilemap").AddComponent<Tilemap>();
       zonesBorderTilemap.gameObject.transform.parent = buildTilemaps;
       TilemapRenderer tilemapZonesBordersRenderer = zonesBorderTilemap.gameObject.AddComponent<TilemapRenderer>();
       tilemapZonesBordersRenderer.sortingLayerName = "UI";
       tilemapZonesBordersRenderer.sortingOrder = 1;
       // The zone border layer starts inactive. Nothing in this class turns it back on.
       zonesBorderTilemap.gameObject.SetActive(false);
       tilemapZonesBordersRenderer.material = zonesMaterial;

       zonesTransform = new GameObject("Zones").transform;
       zonesTransform.parent = buildTilemaps;

       
       
       // Fills the asset libraries. Plant materials come next: the base speed and amplitude are
       // read from plantMaterial's shader properties, and the first variant set is stored under
       // exactly that pair, which GetPlantMaterial depends on.
       InitLibraries();
       plantMaterialVariantsDict = new Dictionary<(float, float), List<Material>>();
       baseSpeed = plantMaterial.GetFloat(AnimationSpeed);
       baseAmplitude = plantMaterial.GetFloat(Amplitude);
       AddPlantMaterialVariant(baseSpeed, baseAmplitude);
    }

    /// <summary>
    /// Number of time-offset copies made for each distinct (speed, amplitude) pair.
    /// </summary>
    private int numPlantMaterialVariants = 10;
    private float baseAmplitude;
    private float baseSpeed;
    /// <summary>
    /// Keyed by the exact float pair. Two stats that differ by any amount produce separate sets of
    /// ten materials.
    /// </summary>
    private Dictionary<(float,float), List<Material>> plantMaterialVariantsDict;
    
    /// <summary>
    /// Builds numPlantMaterialVariants copies of plantMaterial that share the given speed and
    /// amplitude and differ only in TimeOffset, so plants using different copies sway out of phase.
    /// </summary>
    private void AddPlantMaterialVariant(float speed, float amplitude)
    {
        List<Material> materialVariants = new List<Material>();
        for (int i = 0; i < numPlantMaterialVariants; i++)
        {
            Material plantMaterialVariant = new Material(plantMaterial);
            // TimeOffset is 4π·i/n. With n = 10, i = 5 gives 2π, and the full set runs from 0 to
            // 3.6π in steps of 0.4π.
            plantMaterialVariant.SetFloat(TimeOffset, 4 * Mathf.PI * ((float)i / numPlantMaterialVariants));
            plantMaterialVariant.SetFloat(AnimationSpeed, speed);
            plantMaterialVariant.SetFloat(Amplitude, amplitude);
            materialVariants.Add(plantMaterialVariant);
        }
        // Dictionary.Add throws if the pair already exists, so callers check for the key first.
        // GetPlantMaterialWithStats does this, and Awake adds the base pair only once.
        plantMaterialVariantsDict.Add((speed, amplitude), materialVariants);
    }

    void Start()
    {
        // Moves the tilemap root under the world grid so the tilemaps use that grid's cell layout
        // and transform.
        buildTilemaps.parent = WorldManager.instance.worldGrid.transform;
    }
    #endregion


    #region RESOURCES REFERENCES AND SCRIPABLE OBJ REF
    /// <summary>
    /// Loads each asset category with Resources.LoadAll and distributes the results into the tier
    /// name lists, the buildable set and the keyed libraries. Dictionary.Add throws
    /// ArgumentException on any duplicate name, which stops the rest of this method and so the rest
    /// of Awake.
    /// </summary>
    void InitLibraries()
    {
        // Load all scriptable objects
        CropAsset[] crops = Resources.LoadAll<CropAsset>("ScriptableObjects/Crops/");
        TreeAsset[] trees = Resources.LoadAll<TreeAsset>("ScriptableObjects/Trees/");
        WallAsset[] walls = Resources.LoadAll<WallAsset>("ScriptableObjects/Walls/");
        WallAsset[] mountains = Resources.LoadAll<WallAsset>("ScriptableObjects/Mountains/");
        FloorAsset[] floors = Resources.LoadAll<FloorAsset>("ScriptableObjects/Floors/");
        StructureAsset[] Structures = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/");
        DecorationAsset[] decorations = Resources.LoadAll<DecorationAsset>("ScriptableObjects/Decorations/");
        // Furniture, storage and production structures are loaded again from their own subfolders
        // so they can be placed in separate sub-libraries.
        StructureAsset[] Furnitures = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Furniture/");
        StructureAsset[] Storages = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Storage/");
        StructureAsset[] Productions = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Production/");
        // LoadAll<StructureAsset> returns only StructureAsset objects, so this call picks the door
        // structures out of the same Walls folder that supplies the WallAssets above.
        StructureAsset[] Doors = Resources.LoadAll<StructureAsset>("ScriptableObjects/Walls/");
        StructureAsset[] structuresInDecorations = Resources.LoadAll<StructureAsset>("ScriptableObjects/Decorations/");
        ZoneAsset[] zones = Resources.LoadAll<ZoneAsset>("ScriptableObjects/Zones/");
        RoofAsset[] roofs = Resources.LoadAll<RoofAsset>("ScriptableObjects/Roofs/");
        // Roofs stored with the mountain assets are loaded separately. They go into
        // roofAssetLibrary but not into buildableAssets.
        RoofAsset[] mountainRoofs  = Resources.LoadAll<RoofAsset>("ScriptableObjects/Mountains/");
        BuildableTierDefinition[] tierDefinitions = Resources.LoadAll<BuildableTierDefinition>("ScriptableObjects/BuildableTierDefinitions");

        // Assign the right tiers to the right zones and structires 
        ZoneAsset[] essentialZonesDic = Resources.LoadAll<ZoneAsset>("ScriptableObjects/Zones/Essentials");
        essentialZones =  new List<ZoneName>();
        foreach (var zone in essentialZonesDic)
        {
            essentialZones.Add(zone.zoneName);
        }
        
        ZoneAsset[] peasantZonesDic = Resources.LoadAll<ZoneAsset>("ScriptableObjects/Zones/Peasantry");
        peasantZones =  new List<ZoneName>();
        foreach (var zone in peasantZonesDic)
        {
            peasantZones.Add(zone.zoneName);
        }
        
        ZoneAsset[] artisanZonesDic = Resources.LoadAll<ZoneAsset>("ScriptableObjects/Zones/Manor");
        artisanZones =  new List<ZoneName>();
        foreach (var zone in artisanZonesDic)
        {
            artisanZones.Add(zone.zoneName);
        }
        
        ZoneAsset[] clergyZonesDic = Resources.LoadAll<ZoneAsset>("ScriptableObjects/Zones/Clergy");
        clergyZones =  new List<ZoneName>();
        foreach (var zone in clergyZonesDic)
        {
            clergyZones.Add(zone.zoneName);
        }
        
        // Production structures are sorted into tiers by subfolder in the same way as zones.
        StructureAsset[] productionStructureDic = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Production/Essentials");
        essentialProductionStructures =  new List<StructureName>();
        foreach (var structure in productionStructureDic)
        {
            essentialProductionStructures.Add(structure.structureName);
        }
        
        StructureAsset[] productionStructurePeasantDic = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Production/Peasants");
        peasantProductionStructures =  new List<StructureName>();
        foreach (var structure in productionStructurePeasantDic)
        {
            peasantProductionStructures.Add(structure.structureName);
        }
        
        StructureAsset[] productionStructureArtisanDic = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Production/Artisans");
        artisanProductionStructures =  new List<StructureName>();
        foreach (var structure in productionStructureArtisanDic)
        {
            artisanProductionStructures.Add(structure.structureName);
        }
        
        StructureAsset[] productionStructureClergyDic = Resources.LoadAll<StructureAsset>("ScriptableObjects/Structures/Production/Clergy");
        clergyProductionStructures =  new List<StructureName>();
        foreach (var structure in productionStructureClergyDic)
        {
            clergyProductionStructures.Add(structure.structureName);
        }
        
        // Create a hashSet for all scriptable objects that can be built
        buildableAssets = new HashSet<IBuildMenuAsset>();
        buildableAssets.UnionWith(floors);
        buildableAssets.UnionWith(walls);
        buildableAssets.UnionWith(Doors);
        buildableAssets.UnionWith(structuresInDecorations);
        buildableAssets.UnionWith(decorations);
        buildableAssets.UnionWith(Furnitures);
        buildableAssets.UnionWith(Productions);
        buildableAssets.UnionWith(Storages);
        buildableAssets.UnionWith(roofs);
        
        // Add all scriptable objects in dictionaries for easy use by player and agents
        
        foreach (CropAsset asset in crops)
        {
            // A repeated cropName throws here. Two crops sharing the same non-null harvestRecipe
            // object also throw on the next line.
            cropsLibrary.Add(asset.cropName, asset);
            if (asset.harvestRecipe != null)
                cropsByRecipieLibrary.Add(asset.harvestRecipe, asset);
        }

        foreach (TreeAsset asset in trees)
        {
            treesLibrary.Add(asset.treeName, asset);
            if (asset.fruitHarvestRecipe != null)
                treesByFruitRecipieLibrary.Add(asset.fruitHarvestRecipe, asset);
        }

        foreach (WallAsset asset in walls)
        {
            wallAssetLibrary.Add(asset.wallName, asset);
        }
        
        // Mountain walls share wallAssetLibrary with regular walls, so a mountain wallName that
        // matches a regular wall's name throws.
        foreach (WallAsset asset in mountains)
        {
            wallAssetLibrary.Add(asset.wallName, asset);
            if (asset.isMountain)
                mountainAssetLibrary.Add(asset.mountainType, asset);
        }

        foreach (FloorAsset asset in floors)
        {
            floorAssetLibrary.Add(asset.floorName, asset);
        }

        foreach (StructureAsset asset in Structures)
        {
            structureAssetLibrary.Add(asset.structureName, asset);
        }

        // Decoration-folder structures are registered both in the general structure library and in
        // their own sub-library.
        foreach (StructureAsset asset in structuresInDecorations)
        {
            structureAssetLibrary.Add(asset.structureName, asset);
            structuresInDecorationsSubLibrary.Add(asset.structureName, asset);
        }
        
        foreach (DecorationAsset asset in decorations)
        {
            decorationAssetLibrary.Add(asset.decorationName, asset);
        }
        
        // Doors are likewise registered both in the general structure library and in their own
        // sub-library.
        foreach (StructureAsset asset in Doors)
        {
            structureAssetLibrary.Add(asset.structureName, asset);
            doorSubAssetLibrary.Add(asset.structureName, asset);
        }
        
        // Storage, production and furniture assets are added only to their sub-libraries in this
        // method.
        foreach (StructureAsset asset in Storages)
        {
            storageSubAssetLibrary.Add(asset.structureName, asset);
        }
        
        foreach (StructureAsset asset in Productions)
        {
            productionSubAssetLibrary.Add(asset.structureName, asset);
        }
        
        foreach (StructureAsset asset in Furnitures)
        {
            furnitureSubAssetLibrary.Add(asset.structureName, asset);
        }
        
        foreach (ZoneAsset asset in zones)
        {
            zoneAssetLibrary.Add(asset.zoneName, asset);
        }

        foreach (RoofAsset asset in roofs)
        {
            roofAssetLibrary.Add(asset.roofName, asset);
        }
        
        foreach (RoofAsset asset in mountainRoofs)
        {
            roofAssetLibrary.Add(asset.roofName, asset);
        }

        // Creates an empty list for every subcategory except Undefined, so the indexer below never
        // misses for any other value.
        foreach (StructureSubCategoryName subCat in System.Enum.GetValues(typeof(StructureSubCategoryName)))
        {
            if (subCat != StructureSubCategoryName.Undefined)
                structureAssetSubCategoryLibrary.Add(subCat, new List<StructureAsset>());
        }

        // Every structure with a defined subcategory is appended to that subcategory's list, in
        // the dictionary's enumeration order.
        foreach (KeyValuePair<StructureName,StructureAsset> pair in structureAssetLibrary)
        {
            if (pair.Value.subCategoryName != StructureSubCategoryName.Undefined)
            {
                structureAssetSubCategoryLibrary[pair.Value.subCategoryName].Add(pair.Value);
            }
        }
        

        foreach (BuildableTierDefinition def in tierDefinitions) {
            buildableTierDefinitions.Add(def.buildableTierName, def);
            // Tiers with no builder zone are skipped, and a zone shared by several tiers is stored
            // once because this is a HashSet.
            if (def.builtByZone != null) {
                builderZonesAssets.Add(def.builtByZone);
            }
        }
        
       
        
    }

    /// <summary>
    /// Returns non-restricted zones that a family business can run. For each candidate it checks a
    /// profession match and a social class match, and both must hold. includeNoProfessionZones also
    /// admits zones that list no required professions. With an empty zone library the result is an
    /// empty list.
    /// </summary>
    public List<ZoneAsset> GetZonesRequiringProfessions(WorldOrganization worldOrganization, bool includeNoProfessionZones)
    {
        List<ZoneAsset> res = new List<ZoneAsset>();
        foreach (KeyValuePair<ZoneName,ZoneAsset> kvp in zoneAssetLibrary)
        {
            // Zones restricted to the player or the clergy are never returned.
            if (!kvp.Value.isPlayerRestrictedZone && !kvp.Value.isClergyRestrictedZone)
            {
                var professionMatch = false;
                foreach (var profession in kvp.Value.requiredProfessions)
                {
                    // The organization's associated profession is recomputed for every required
                    // profession of every zone; the first match ends the inner loop.
                    if (profession.professionName == worldOrganization.baseOrganization.GetAssociatedProfession())
                    {
                        professionMatch = true;
                        break;
                    }
                }
                // classTypeRequirement is a flag set. A zone flagged both Artisan and Peasant
                // qualifies for either kind of family business.
                var isArtisanClassType = ((kvp.Value.classTypeRequirement & SocialClassType.Artisan) != 0);
                var isPeasantClassType = ((kvp.Value.classTypeRequirement & SocialClassType.Peasant) != 0);
                
                if ((isArtisanClassType && worldOrganization.IsArtisanFamilyBusiness()) ||
                    (isPeasantClassType && worldOrganization.IsPeasantFamilyBusiness()))
                {
                    // Worked case: a peasant family business, a Peasant-flagged zone with no
                    // required professions and includeNoProfessionZones true gives professionMatch
                    // false but Count == 0, so the zone is added. With the flag false it is
                    // skipped.
                    if (professionMatch || (includeNoProfessionZones && kvp.Value.requiredProfessions.Count == 0))
                    {
                        res.Add(kvp.Value);
                    }
                }
            }
        }

        return res;
    }

    public Zone RestoreZone(ZoneSaveData zoneSaveData) {
        // The saved zoneType is converted through VersionPatchUtilities before the lookup. An
        // unknown zone name throws KeyNotFoundException instead of returning null.
        return zoneAssetLibrary[VersionPatchUtilities.LoadZoneNameValue(zoneSaveData.zoneType)].RestoreZone(zoneSaveData);
    }
    
    #endregion

    #region DATA SAVING/LOADING
    /// <summary> 
    /// save current step of the build manager
    /// </summary>
    public ISerializableItem Serialize()
	{
		// Each database's Serialize result is cast to its concrete save data type. A database that
		// returned another type would throw InvalidCastException here.
		BuildManagerSaveData saveData = new BuildManagerSaveData();

		saveData.wallDB = (ObjectDBSaveData<WallSaveData>)wallDB.Serialize();
		saveData.floorDB = (ObjectDBSaveData<FloorSaveData>)floorDB.Serialize();
		saveData.structureDB = (ObjectDBSaveData<StructureSaveData>)structureDB.Serialize();
		saveData.decorationDB = (ObjectDBSaveData<DecorationSaveData>)decorationDB.Serialize();
		saveData.zoneDB = (ObjectDBSaveData<ZoneSaveData>)zoneDB.Serialize();
		saveData.roofDB = (ObjectDBSaveData<RoofSaveData>)roofDB.Serialize();
		// The roof visibility enum is stored as its int value and cast back in LoadSaveData.
		saveData.roofVisibilityStateID = (int)roofVisibilityState;

		return saveData;
	}

    /// <summary> 
    /// load current step of the build manager
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		// The roof bit texture must exist before any restored roof writes to it through
		// SetRoofBit, so it is built before any database loads.
		InitRoofBitTexture();
		
		yield return 0;

		BuildManagerSaveData saveDataT = (BuildManagerSaveData)saveData;
		
		// MoveNext advances each database's enumerator a single step, running its body up to its
		// first yield. The yield return 0 that follows spreads the databases over successive
		// frames when this runs as a coroutine.
		wallDB.LoadSaveData(saveDataT.wallDB).MoveNext();
		yield return 0;
		floorDB.LoadSaveData(saveDataT.floorDB).MoveNext();
		yield return 0;
		structureDB.LoadSaveData(saveDataT.structureDB).MoveNext();
		yield return 0;
		decorationDB.LoadSaveData(saveDataT.decorationDB).MoveNext();
		yield return 0;
		zoneDB.LoadSaveData(saveDataT.zoneDB).MoveNext();
		yield return 0;
		roofDB.LoadSaveData(saveDataT.roofDB).MoveNext();
		yield return 0;
		
		// Restored after every database, so this value is in place when AfterLoadingFinished
		// passes it to the toggle button.
		roofVisibilityState = (RoofVisibilityState)saveDataT.roofVisibilityStateID;

		yield return 0;
	}

	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		// Second pass over the same save data, in the same database order as LoadSaveData, again
		// advancing each enumerator one step with a frame between databases.
		BuildManagerSaveData saveDataT = (BuildManagerSaveData)saveData;
		
		wallDB.BindSaveData(saveDataT.wallDB).MoveNext();
		yield return 0;
		floorDB.BindSaveData(saveDataT.floorDB).MoveNext();
		yield return 0;
		structureDB.BindSaveData(saveDataT.structureDB).MoveNext();
		yield return 0;
		decorationDB.BindSaveData(saveDataT.decorationDB).MoveNext();
		yield return 0;
		zoneDB.BindSaveData(saveDataT.zoneDB).MoveNext();
		yield return 0;
		roofDB.BindSaveData(saveDataT.roofDB).MoveNext();
		yield return 0;
	}

    /// <summary> 
    /// Called when the save file has been fulle loaded
    /// Will add tilemap items when needed
    /// </summary>
    public IEnumerator AfterLoadingFinished()
	{
		// Final load step. It fills the overlay and zone tilemaps across the whole world, sets
		// default visibility, gives each database its after-load step, then redraws zones and
		// syncs the roof toggle.
		Vector2Int worldsize = WorldManager.instance.GetWorldSize();
		// Bounds cover cells (0,0) to (width-1, height-1) on a single z layer, so each tile array
		// needs width·height entries. A 100×80 world needs 8000 tiles per array.
		var bounds = new BoundsInt(new Vector3Int(0, 0, 0), new Vector3Int(worldsize.x,worldsize.y, 1));
		var tileArray = new TileBase[worldsize.x * worldsize.y];
		var defaultZoneTileArray = new TileBase[worldsize.x * worldsize.y];
		var wallSupportTileArray = new TileBase[worldsize.x * worldsize.y];
		
		for (int i = 0; i < tileArray.Length; i++)
		{
			tileArray[i] = overlayTile;
			defaultZoneTileArray[i] = defaultZoneTile;
			wallSupportTileArray[i] = wallSupportTile;
		}
		// SetTilesBlock writes the whole block in one call instead of 8000 separate SetTile calls
		// in the example above.
		overlayTilemap.SetTilesBlock(bounds, tileArray);
        yield return 0;
		zonesTilemap.SetTilesBlock(bounds, defaultZoneTileArray);
		yield return 0;
		
		// Default tint for the overlay. It is hidden right after, together with the zones and
		// roofs, while the roof walls stay visible.
		SetOverlayTilemapForDefault();
		overlayTilemap.gameObject.SetActive(false);
		zonesTilemap.gameObject.SetActive(false);
		roofsTilemap.gameObject.SetActive(false);
		roofsWallsTilemap.gameObject.SetActive(true);
		yield return 0;
		
		// Database after-load steps run in the same order as loading, with a frame between each.
		wallDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		floorDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		structureDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		decorationDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		zoneDB.AfterLoadingFinished().MoveNext();
		yield return 0;
		roofDB.AfterLoadingFinished().MoveNext();
		yield return 0;

		// This is done once all data has been restored to repaint all zone objects for priority sake
		foreach (var zone in zoneDB.GetAllItems())
		{
		    zone.RefreshRendering();
		}
		
		// The button is given the loaded state, so the roof view on screen matches the saved
		// roofVisibilityState.
		roofVisibleToggleButton.SetRoofVisibilityState(roofVisibilityState);
		yield return 0;
	}

    /// <summary> 
    /// Called when a new game is started.
    /// Perform updates that only need to be done once per world
    /// </summary>
    public void InitNewGameData()
    {
		// New worlds need the roof bit texture too; a loaded game builds it in LoadSaveData
		// instead.
		InitRoofBitTexture();
    }

    /// <summary>
    /// Creates one RGBA32 pixel per world cell, with no mipmaps, and fills every pixel with opaque
    /// white, then uploads it with Apply. SetRoofBit later overwrites single pixels.
    /// </summary>
    private void InitRoofBitTexture()
    {
		// Called once per world
		
		var cols = WorldManager.instance.worldColumns;
		var rows = WorldManager.instance.worldRows;
		
        // The texture size comes from worldColumns and worldRows, so it must be rebuilt if the
        // world size changes.
        roofBitTexture = new Texture2D(cols, rows, TextureFormat.RGBA32, false, false);
        Color[] a = new Color[cols * rows];
        for (int i = 0; i < (cols * rows); i++)
        {
	        a[i] = new Color(1, 1, 1, 1);
        }
        roofBitTexture.SetPixels(a);
        roofBitTexture.Apply();
    }


    #endregion
    /// <summary> 
    /// Remove Structures at pos then walls at pos
    /// </summary>
	public static void RemoveAtPosLIst(List<Vector3Int> posList)
    {
	    // Static, so it needs no BuildManager instance. Structures are removed from the listed
	    // cells before walls.
	    StructureAsset.RemoveFromList(posList);
		WallAsset.RemoveFromList(posList, false);
    }

    public void SetWallDummyTile(Vector3Int pos)
    {
        if(wallsTilemap != null){
            // The z coordinate is forced to 0 whatever the position passed in.
            wallsTilemap.SetTile(new Vector3Int(pos.x, pos.y, 0), wallDummyTile);
        }
    }

    #region CATEGORY RELATED

    /// <summary>
    /// Gets the requested build asset object.
    /// </summary>
    /// <param name="type"> The build object type. </param>
    /// <param name="buildAssetNameID"> cast to the right name type (floor, wall, etc) to get the requested object from associated library. </param>
    public IBuildableObjectAsset GetBuildableObjectAsset(BuildableObjectType type, int buildAssetNameID)
    {
	    // The int ID is cast to the name enum of the requested category. Missing keys throw
	    // KeyNotFoundException for floors, walls, structures and roofs; decorations return null
	    // instead.
	    switch (type)
	    {
		    case BuildableObjectType.Floor:
			    return floorAssetLibrary[(FloorName) buildAssetNameID];
		    case BuildableObjectType.Wall:
			    return wallAssetLibrary[(WallName) buildAssetNameID];
		    case BuildableObjectType.Structure:
			    return structureAssetLibrary[(StructureName) buildAssetNameID];
		    case BuildableObjectType.Decoration:
			    // An unknown decoration ID returns null before the indexer could throw.
			    DecorationName bla = (DecorationName) buildAssetNameID;
			    if (!decorationAssetLibrary.ContainsKey(bla))
				    return null;
			    return decorationAssetLibrary[(DecorationName) buildAssetNameID];
		    case BuildableObjectType.Roof:
			    return roofAssetLibrary[(RoofName) buildAssetNameID];
		    // Any type outside the five handled categories yields null.
		    default:
			    return null;
	    }
    }

    public List<StructureAsset> GetStructureAssetsOfSubCategory(StructureSubCategoryName category)
    {
	    // Undefined has no list in the subcategory library, so it returns null. Other values
	    // return the stored list itself, and changes to it change the library.
	    if (category == StructureSubCategoryName.Undefined)
		    return null;
	    return structureAssetSubCategoryLibrary[category];
    }
    #endregion

    #region MENU ACTION FONCTIONS

    public IBuildableObject GetBuildableObject(Vector3Int pos, BuildableObjectType buildMenuAssetType, int placementIndex)
    {
	    // Positions outside the map return null for every type.
	    if (WorldManager.IsWithinMapBoundaries(pos) == false)
		    return null;
	    IBuildableObject ret;
	    switch (buildMenuAssetType)
	    {
		    case BuildableObjectType.Floor:
			    ret = WorldManager.instance.mapData[pos.x, pos.y].floor;
			    break;
		    case BuildableObjectType.Wall:
			    ret = WorldManager.instance.mapData[pos.x, pos.y].wall;
			    break;
		    case BuildableObjectType.Structure:
			    ret = WorldManager.instance.mapData[pos.x, pos.y].structure;
			    break;
		    case BuildableObjectType.Decoration:
			    // Decorations sit in an indexed array per cell, so placementIndex selects which
			    // one. The other types hold one object per cell and ignore the index.
			    ret = WorldManager.instance.mapData[pos.x, pos.y].decoration[placementIndex];
			    break;
		    case BuildableObjectType.Roof:
			    ret = WorldManager.instance.mapData[pos.x, pos.y].roof;
			    break;
		    default:
			    // Unlike GetBuildableObjectAsset, an unknown type throws here instead of returning
			    // null.
			    throw new System.ArgumentOutOfRangeException(nameof(buildMenuAssetType), buildMenuAssetType, null);
	    }

	    return ret;
    }
    

    /// <summary>
    /// Mark objects at position for removal.
    /// </summary>
    /// <param name="buildObjectTypeMask"> A flagged byte containing the various build object types that are allowed to be removed. </param>
    /// <param name="positions"> The tilemap positions to remove. </param>
    /// <param name="removeStructureInitiatorName"> The initiator of the removal action. </param>
    /// <param name="placementIndex"> The cell placement index of the object to remove on tilemap. </param>
    public bool TryMarkObjectsForRemoval(int buildObjectTypeMask, List<Vector3Int> positions, RemoveStructureInitiatorName removeStructureInitiatorName, int placementIndex = 0)
    {
	    // Special structure handling runs first for blueprint requests, then each type present in
	    // the mask in the order floor, structure, wall, decoration, roof. The |= operator always
	    // evaluates its right side, so every flagged type is tried even after an earlier success.
	    bool success = false;

	    // Only the blueprint initiator clears structures and decorations that stand in the way of
	    // the planned build.
	    if (removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint)
		    success |= TryMarkObjectsForRemovalSpecialStructures(buildObjectTypeMask, positions, removeStructureInitiatorName, placementIndex);
	    
	    // The mask is compared with each BuildableObjectType value as a bit. A mask of Floor |
	    // Wall runs the floor and wall passes and skips the rest.
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Floor) != 0)
		    success |= TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Floor, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Structure) != 0)
		    success |= TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Structure, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Wall) != 0)
		    success |= TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Wall, positions, removeStructureInitiatorName, placementIndex);

	    if ((buildObjectTypeMask & (int) BuildableObjectType.Decoration) != 0)
		    success |= TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Decoration, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Roof) != 0)
		    success |= TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Roof, positions, removeStructureInitiatorName, placementIndex);

	    return success;
    }

    /// <summary>
    /// Remove objects of type at position.
    /// </summary>
    /// <param name="buildMenuAssetType"> Remove the object of specific build menu type. </param>
    /// <param name="positions"> The tilemap positions to remove. </param>
    /// <param name="initiatorName"> The initiator of the removal action. </param>
    /// <param name="placementIndex"> The cell placement index of the object to remove on tilemap. </param>
    /// <param name="exceptionSet"> A set of items structure names that should not be removed regardless. </param>
    /// <param name="matchSet"> A set of items structure names that should be removed only. </param>
    public bool TryMarkObjectsOfTypeForRemoval(BuildableObjectType buildMenuAssetType, List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex, HashSet<StructureName> exceptionSet = null, HashSet<StructureName> matchSet = null)
    {
	    // Returns true if at least one object at the positions accepted the mark. A tutorial tip
	    // fires once per call on success.
	    bool success = false;
	    
	    for (int i = 0; i < positions.Count; i++)
	    {
		    IBuildableObject cell = GetBuildableObject(positions[i], buildMenuAssetType, placementIndex);
		    Structure structureCell = cell as Structure;
		    // Objects that are not structures always pass this filter. A structure passes when its
		    // name is not in exceptionSet and, if matchSet is given, is in matchSet. For example,
		    // matchSet = treeSubStructureSet with no exceptionSet limits the pass to TreeSpot and
		    // the fallen trees.
		    if (structureCell == null || ((exceptionSet == null || !exceptionSet.Contains(structureCell.GetStructureAsset().structureName)) 
		                                  && (matchSet == null || matchSet.Contains(structureCell.GetStructureAsset().structureName))))
		    {
			    // A null cell is skipped before TryMarkForRemoval is called, and the object itself
			    // decides whether this initiator can mark it.
			    if (cell != null && cell.TryMarkForRemoval(initiatorName))
			    {
				    // In instant building or creative mode the marked object is removed at once
				    // through its asset type's static RemoveFromList, using a one-cell list.
				    if (GameManager.instance.instantBuildingMode || GameManager.instance.IsGameModuleActive(GameModuleName.CreativeMode))
				    {
					    if (cell is Structure)
					    {
						    List<Vector3Int> list = new List<Vector3Int>();
						    list.Add(positions[i]);
						    StructureAsset.RemoveFromList(list);
					    }
					    else if (cell is Wall)
					    {
						    List<Vector3Int> list = new List<Vector3Int>();
						    list.Add(positions[i]);
						    WallAsset.RemoveFromList(list, false);
					    }
					    else if (cell is Floor)
					    {
						    List<Vector3Int> list = new List<Vector3Int>();
						    list.Add(positions[i]);
						    FloorAsset.RemoveFromList(list);
					    }
					    else if (cell is Roof)
					    {
						    List<Vector3Int> list = new List<Vector3Int>();
						    list.Add(positions[i]);
						    RoofAsset.RemoveFromList(list, false);
					    }
					    else if (cell is Decoration)
					    {
						    // Decorations are removed by position and placementIndex, because one
						    // cell can hold several of them.
						    List<DecorationAsset.RemoveDecorationItem> list = new List<DecorationAsset.RemoveDecorationItem>();
						    list.Add(new DecorationAsset.RemoveDecorationItem
						    {
							    pos = positions[i],
							    index = placementIndex
						    });
						    DecorationAsset.RemoveFromList(list);
					    }
				    }

				    success = true;
			    }
		    }
	    }

	    // The tip fires only when something was marked, not for calls that found nothing.
	    if (success)
		    NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.DeleteMode);
	    return success;
    }

    /// <summary>
    /// Union of the four smaller sets below: three tree kinds, two rocks, the clay rock and the
    /// wild plant, seven names in all.
    /// </summary>
    public static HashSet<StructureName> allSubStructuresSet = new HashSet<StructureName>() {
	    StructureName.TreeSpot,
	    StructureName.SmallFallenTree,
	    StructureName.BigFallenTree,
	    StructureName.SmallRock,
		StructureName.BigRock,
		StructureName.ClayRock,
		StructureName.WildPlant
    };

    /// <summary>
    /// The four sets below can be passed as matchSet or exceptionSet to narrow a removal pass to
    /// one kind of natural structure.
    /// </summary>
    public static HashSet<StructureName> claySubStructureSet = new HashSet<StructureName>() {
	    StructureName.ClayRock
    };

    public static HashSet<StructureName> treeSubStructureSet = new HashSet<StructureName>() {
	    StructureName.TreeSpot,
	    StructureName.SmallFallenTree,
	    StructureName.BigFallenTree,
    };
    public static HashSet<StructureName> rockSubStructureSet = new HashSet<StructureName>() {
	    StructureName.SmallRock,
	    StructureName.BigRock,
    };
    public static HashSet<StructureName> herbsSubStructureSet = new HashSet<StructureName>() {
	    StructureName.WildPlant
    };


    /// <summary>
    /// Marks objects that would block a blueprint build of the types in the mask. The floor and
    /// wall branches are exclusive: if the mask has Floor, the wall branch is skipped. The roof
    /// branch is checked independently.
    /// </summary>
    private bool TryMarkObjectsForRemovalSpecialStructures(int buildObjectTypeMask, List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex)
    {
	    bool success = false;

	    // Floors can be built on top of these structures, but never on trees, need to mark founded structures for removal.
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Floor) != 0)
	    {
		    // Only structures whose asset has allowFloorReplacement are marked. Any other
		    // structure is left in place.
		    for (int i = 0; i < positions.Count; i++)
		    {
			    IBuildableObject structureCell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
			    if (structureCell != null && ((StructureAsset) structureCell.GetBuildableObjectAsset()).allowFloorReplacement)
			    {
				    if (structureCell.TryMarkForRemoval(initiatorName))
				    {
					    success = true;
				    }
			    }
		    }
	    }
	    
	    // Wall can be built on top of decoration structures, need to mark founded structures for removal.
	    else if ((buildObjectTypeMask & (int) BuildableObjectType.Wall) != 0)
	    {
		    // For each wall position, every decoration slot of the cell, indices 0 to 4, is tried,
		    // then the decoration on each of the four neighbouring walls.
		    foreach (Vector3Int pos in positions)
		    {
			    // Mark decoration at same cell position for removal.
			    for (int i = 0; i < 5; i++)
			    {
				    // Slots read past the end of the cell's decoration array would throw rather
				    // than return null, so every cell is assumed to have at least five decoration
				    // slots.
				    IBuildableObject decoration = GetBuildableObject(pos, BuildableObjectType.Decoration, i);
				    if (decoration != null)
				    {
					    if (decoration.TryMarkForRemoval(initiatorName))
					    {
						    success = true;
					    }
				    }
			    }

			    // Mark decoration of the various walls surrounding the same cell position for removal.
			    for (int i = 0; i < 4; i++)
			    {
				    // Dictionaries.directions gives the x and y offset for each of the four
				    // neighbours.
				    Vector3Int nextPos = new Vector3Int(pos.x + Dictionaries.directions[i, 0], pos.y + Dictionaries.directions[i, 1], 0);
				    // If this is a "wall spot", mark the decoration item of the surrounding wall for removal.
				    if (WorldManager.IsWithinMapBoundaries(nextPos) && WorldManager.instance.mapData[nextPos.x, nextPos.y].wall != null)
				    {
					    // Only neighbours holding a wall are checked. On each, only the decoration
					    // at the placement index that Dictionaries.placementIndicies pairs with
					    // that direction is targeted.
					    IBuildableObject item = GetBuildableObject(nextPos, BuildableObjectType.Decoration, Dictionaries.placementIndicies[i]);
					    if (item != null && item.TryMarkForRemoval(initiatorName))
						    success = true;
				    }
			    }
		    }
	    }
	    
	    // Is placing a tree over some tree spots.
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Roof) != 0)
	    {
		    // When the mask includes Roof, only TreeSpot structures at the positions are marked.
		    for (int i = 0; i < positions.Count; i++)
		    {
			    IBuildableObject structureCell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
			    if (structureCell != null && ((StructureAsset) structureCell.GetBuildableObjectAsset()).structureName == StructureName.TreeSpot)
			    {
				    if (structureCell.TryMarkForRemoval(initiatorName))
				    {
					    success = true;
				    }
			    }
		    }
	    }
	    
	    return success;
    }
    

   #endregion

    /// <summary>
    /// Marks only structures whose asset sets allowRemovalOnPrimaryAccessPoint. The &amp;&amp;
    /// short-circuits, so TryMarkForRemoval is never called on other structures.
    /// </summary>
    public bool TryMarkAccessPointObjectsForRemoval(List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex = 0)
    {
	    bool success = false;

	    for (int i = 0; i < positions.Count; i++)
	    {
		    IBuildableObject cell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
		    if (cell != null && ((StructureAsset) cell.GetBuildableObjectAsset()).allowRemovalOnPrimaryAccessPoint &&
		        cell.TryMarkForRemoval(initiatorName))
		    {
			    success = true;
		    }
	    }

	    return success;
    }

    /// <summary>
    /// Remove objects that are marked for removal at positions.
    /// </summary>
    /// <param name="buildObjectTypeMask"> A flagged byte containing the various build object types that are allowed to be removed. </param>
    /// <param name="positions"> The tilemap positions to remove. </param>
    /// <param name="removeStructureInitiatorName"> The initiator of the removal action. </param>
    /// <param name="placementIndex"> The cell placement index of the object to remove on tilemap. </param>
    public bool TryRemoveMarkedObjectsForRemoval(int buildObjectTypeMask, List<Vector3Int> positions, RemoveStructureInitiatorName removeStructureInitiatorName, int placementIndex = 0)
    {
	    // Mirror of TryMarkObjectsForRemoval that clears marks instead of setting them: same
	    // blueprint pre-pass, same type order, and the same non-short-circuit |= so every flagged
	    // type is tried.
	    bool success = false;
	    
	    // Must use the same mask and positions as the marking call so the special structures
	    // marked there are unmarked here.
	    if (removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint)
		    success |= TryRemoveMarkedObjectsForRemovalSpecialStructures(buildObjectTypeMask, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Floor) != 0)
		    success |= TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Floor, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Structure) != 0)
		    success |= TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Structure, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Wall) != 0)
		    success |= TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Wall, positions, removeStructureInitiatorName, placementIndex);

	    if ((buildObjectTypeMask & (int) BuildableObjectType.Decoration) != 0)
		    success |= TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Decoration, positions, removeStructureInitiatorName, placementIndex);
	    
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Roof) != 0)
		    success |= TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Roof, positions, removeStructureInitiatorName, placementIndex);

	    return success;
    }

    /// <summary>
    /// Remove the marked object of given type at pos.
    /// </summary>
    /// <param name="buildMenuAssetType"> Remove the object of specific build menu type. </param>
    /// <param name="positions"> The tilemap positions to remove. </param>
    /// <param name="initiatorName"> The initiator of the removal action. </param>
    /// <param name="placementIndex"> The cell placement index of the object to remove on tilemap. </param>
    /// <param name="exceptionSet"> A set of items structure names that should not be removed regardless. </param>
    /// <param name="matchSet"> A set of items structure names that should be removed only. </param>
    public bool TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType buildMenuAssetType, List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex, HashSet<StructureName> exceptionSet = null, HashSet<StructureName> matchSet = null)
    {
	    // Same structure filter as TryMarkObjectsOfTypeForRemoval, but it only clears marks. It
	    // has no instant-mode removal and fires no tutorial tip.
	    bool success = false;
	    for (int i = 0; i < positions.Count; i++)
	    {
		    IBuildableObject cell = GetBuildableObject(positions[i], buildMenuAssetType, placementIndex);
		    Structure structureCell = cell as Structure;
		    if (structureCell == null || ((exceptionSet == null || !exceptionSet.Contains(structureCell.GetStructureAsset().structureName)) 
		                                  && (matchSet == null || matchSet.Contains(structureCell.GetStructureAsset().structureName))))
		    {
			    // The object decides whether this initiator may clear its mark; only a true result
			    // counts as success.
			    if (cell != null && cell.TryRemoveMarkForRemoval(initiatorName))
				    success = true;
		    }
	    }

	    return success;
    }
    
    /// <summary>
    /// Unmarking counterpart of TryMarkObjectsForRemovalSpecialStructures, with the same exclusive
    /// floor and wall branches and the separate TreeSpot roof branch.
    /// </summary>
    private bool TryRemoveMarkedObjectsForRemovalSpecialStructures(int buildObjectTypeMask, List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex)
    {
	    bool success = false;

	    // Floors can be built on top of these structures, but never on trees, need to mark founded structures for removal.
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Floor) != 0)
	    {
		    for (int i = 0; i < positions.Count; i++)
		    {
			    IBuildableObject structureCell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
			    if (structureCell != null && ((StructureAsset) structureCell.GetBuildableObjectAsset()).allowFloorReplacement)
			    {
				    if (structureCell.TryRemoveMarkForRemoval(initiatorName))
				    {
					    success = true;
				    }
			    }
		    }
	    }
	    
	    // Wall can be built on top of decoration structures, need to mark founded structures for removal.
	    else if ((buildObjectTypeMask & (int) BuildableObjectType.Wall) != 0)
	    {
		    foreach (Vector3Int pos in positions)
		    {
			    // Mark decoration at same cell position for removal.
			    for (int i = 0; i < 5; i++)
			    {
				    IBuildableObject decoration = GetBuildableObject(pos, BuildableObjectType.Decoration, i);
				    if (decoration != null)
				    {
					    if (decoration.TryRemoveMarkForRemoval(initiatorName))
					    {
						    success = true;
					    }
				    }
			    }

			    // Mark decoration of the various walls surrounding the same cell position for removal.
			    for (int i = 0; i < 4; i++)
			    {
				    Vector3Int nextPos = new Vector3Int(pos.x + Dictionaries.directions[i, 0], pos.y + Dictionaries.directions[i, 1], 0);
				    // If this is a "wall spot", mark the decoration item of the surrounding wall for removal.
				    if (WorldManager.IsWithinMapBoundaries(nextPos) && WorldManager.instance.mapData[nextPos.x, nextPos.y].wall != null)
				    {
					    IBuildableObject item = GetBuildableObject(nextPos, BuildableObjectType.Decoration, Dictionaries.placementIndicies[i]);
					    if (item != null && item.TryRemoveMarkForRemoval(initiatorName))
						    success = true;
				    }
			    }
		    }
	    }
	    
	    // Is placing a tree over some tree spots.
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Roof) != 0)
	    {
		    for (int i = 0; i < positions.Count; i++)
		    {
			    IBuildableObject structureCell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
			    if (structureCell != null && ((StructureAsset) structureCell.GetBuildableObjectAsset()).structureName == StructureName.TreeSpot)
			    {
				    if (structureCell.TryRemoveMarkForRemoval(initiatorName))
				    {
					    success = true;
				    }
			    }
		    }
	    }

	    return success;
    }

    /// <summary>
    /// Unmarking counterpart of TryMarkAccessPointObjectsForRemoval, restricted to the same
    /// allowRemovalOnPrimaryAccessPoint structures.
    /// </summary>
    public bool TryRemoveMarkAccessPointObjectsForRemoval(List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex = 0)
    {
	    bool success = false;

	    for (int i = 0; i < positions.Count; i++)
	    {
		    IBuildableObject cell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
		    if (cell != null && ((StructureAsset) cell.GetBuildableObjectAsset()).allowRemovalOnPrimaryAccessPoint &&
		        cell.TryRemoveMarkForRemoval(initiatorName))
		    {
			    success = true;
		    }
	    }

	    return success;
    }

    /// <summary>
     /// Paint the removal mark tilemap at the position.
     /// </summary>
     /// <param name="buildMenuAssetType"> The object type of the removal mark tilemap that should be painted. </param>
     /// <param name="position"> The position to update on the removal mark tilemap. </param>
     /// <param name="placementIndex"> The cell placement index or sub type position of the related object in the grid system. </param>
     public void PaintRemovalMarkTilemapVisual(BuildMenuAssetType buildMenuAssetType, Vector3Int position, int placementIndex = 0)
    {
	    // Drawing is delegated to BlueprintManager. Note the parameter is BuildMenuAssetType, not
	    // BuildableObjectType.
	    BlueprintManager.instance.PaintTilemapRemovalMarkVisual(buildMenuAssetType, position, placementIndex);
    }

    /// <summary>
    /// Erase the removal mark tilemap at the position.
    /// </summary>
    /// <param name="buildMenuAssetType"> The object type of the removal mark tilemap that should be updated. </param>
    /// <param name="position"> The position to update on the removal mark tilemap. </param>
    /// <param name="placementIndex"> The cell placement index or sub type position of the related object in the grid system. </param>
    public void EraseRemovalMarkTilemapVisual(BuildMenuAssetType buildMenuAssetType, Vector3Int position, int placementIndex = 0)
    {
	    // Erasing is delegated to BlueprintManager in the same way as painting.
	    BlueprintManager.instance.EraseRemovalMarkTilemapVisual(buildMenuAssetType, position, placementIndex);
    }
    
	/// <summary>
	/// Check if some objects of allowed types are marked for removal.
	/// </summary>
	/// <returns> True if any object is marked for removal. </returns>
    public bool HasMarkedObjectsForRemoval(int buildObjectTypeMask, List<Vector3Int> positions, RemoveStructureInitiatorName initiator, int placementIndex)
    {
	    // Floors are tested first, then the blueprint special structures, then structures, walls,
	    // decorations and roofs. The first true result returns at once.
	    if (HasMarkedObjectsForRemoval(buildObjectTypeMask, BuildableObjectType.Floor, positions, initiator, placementIndex))
		    return true;
	    // The special-structure test applies only to blueprint requests, as in the mark and unmark
	    // methods.
	    if (initiator == RemoveStructureInitiatorName.Blueprint && HasMarkedObjectsForRemovalSpecialStructures(buildObjectTypeMask, positions, initiator, placementIndex))
		    return true;
	    if (HasMarkedObjectsForRemoval(buildObjectTypeMask, BuildableObjectType.Structure, positions, initiator, placementIndex))
		    return true;
	    if (HasMarkedObjectsForRemoval(buildObjectTypeMask, BuildableObjectType.Wall, positions, initiator, placementIndex))
		    return true;
	    if (HasMarkedObjectsForRemoval(buildObjectTypeMask, BuildableObjectType.Decoration, positions, initiator, placementIndex))
		    return true;
	    if (HasMarkedObjectsForRemoval(buildObjectTypeMask, BuildableObjectType.Roof, positions, initiator, placementIndex))
		    return true;

	    return false;
    }

    private bool HasMarkedObjectsForRemoval(int buildObjectTypeMask, BuildableObjectType buildMenuAssetType, List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex)
    {
	    bool found = false;
	    // A type missing from the mask returns false without scanning.
	    if ((buildObjectTypeMask & (int) buildMenuAssetType) != 0)
	    {
		    for (int i = 0; i < positions.Count; i++)
		    {
			    // found becomes true at the first position where GetBuildableObject returns an
			    // object of this type, and the scan stops there.
			    if (GetBuildableObject(positions[i], buildMenuAssetType, placementIndex) != null)
			    {
				    found = true;
				    break;
			    }
		    }
	    }

	    return found;
    }
    
    /// <summary>
    /// Covers the floor and roof cases of the blueprint special-structure rules. The roof scan runs
    /// only if the floor scan found nothing. Unlike the mark methods, it has no wall and decoration
    /// branch.
    /// </summary>
    private bool HasMarkedObjectsForRemovalSpecialStructures(int buildObjectTypeMask, List<Vector3Int> positions, RemoveStructureInitiatorName initiatorName, int placementIndex)
    {
	    bool found = false;
	    
	    // Floors can be built on top of these structures, but never on trees, need to mark founded structures for removal.
	    if ((buildObjectTypeMask & (int) BuildableObjectType.Floor) != 0)
	    {
		    for (int i = 0; i < positions.Count; i++)
		    {
			    IBuildableObject structureCell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
			    if (structureCell != null && ((StructureAsset) structureCell.GetBuildableObjectAsset()).allowFloorReplacement)
			    {
				    found = true;
				    break;
			    }
		    }
	    }
	    
	    // Is placing a tree over some tree spots.
	    if (!found && (buildObjectTypeMask & (int) BuildableObjectType.Roof) != 0)
	    {
		    // Looks for a TreeSpot structure at any position, the same target as the roof branch
		    // of the mark methods.
		    for (int i = 0; i < positions.Count; i++)
		    {
			    IBuildableObject structureCell = GetBuildableObject(positions[i], BuildableObjectType.Structure, placementIndex);
			    if (structureCell != null && ((StructureAsset) structureCell.GetBuildableObjectAsset()).structureName == StructureName.TreeSpot)
			    {
				    found = true;
				    break;
			    }
		    }
	    }

	    return found;
    }
	#region GET DATA

    public CropAsset GetCropAsset(CropName cropName)
    {
        // An unknown crop throws KeyNotFoundException, while GetTreeAsset below returns null
        // instead.
        return cropsLibrary[cropName];
    }
    public TreeAsset GetTreeAsset(TreeName treeName)
    {
        if (!treesLibrary.ContainsKey(treeName))
            return null;
        return treesLibrary[treeName];
    }

    public Sprite GetZoneMenuSprite(ZoneName zoneName)
    {
        // Both zone getters index the library directly, so an unknown zone name throws.
        return zoneAssetLibrary[zoneName].GetMenuGraphics();
    }

    public List<ZoneAsset.BuildableObjectInZone> GetBuildableObjectsInZone(ZoneName zoneName)
    {
        return zoneAssetLibrary[zoneName].GetBuildableObjectsInZone();
    }

    /// <summary>
    /// Check if there is any build object at pos
    /// </summary>
    /// <param name="pos"> The position to verify </param>
    public bool HasAnyBuiltObject(Vector3Int pos)
    {
	    // mapData is indexed without a bounds check, so pos must lie inside the map.
	    WorldManager.MapData cell = WorldManager.instance.mapData[pos.x, pos.y];
	    // Decorations are not counted, so a cell holding only decorations reports false.
	    return cell.floor != null || cell.wall != null || cell.structure != null || cell.roof != null;
    }
    #endregion


    #region ROOF STUFF

    /// <summary>
    /// Writes one cell of the roof bit texture and marks it dirty instead of uploading at once.
    /// Value 0 gives a transparent black pixel and 1 gives opaque white, the same as the initial
    /// fill.
    /// </summary>
    public void SetRoofBit(Vector3Int positionInGrid, byte value)
    {
	    Color c = new Color(value,value,value,value);
	    roofBitTexture.SetPixel(positionInGrid.x, positionInGrid.y, c);
	    roofBitMapDirt = true;
    }


    /// <summary>
    /// Uploads the roof bit texture once per frame at most, however many SetRoofBit calls were made
    /// that frame. While loading, uploads wait.
    /// </summary>
    void Update()
    {
        if (LoadingManager.instance.IsLoading())
            return;
        if (roofBitMapDirt)
        {
	        // The flag is cleared before Apply, so a write made after this frame's upload sets it
	        // again for the next frame.
	        roofBitMapDirt = false;
	        roofBitTexture.Apply();
        }
    }
    
    public Texture GetRoofBitTexture()
    {
	    // Returns the live texture, so readers see every later upload without asking again.
	    return roofBitTexture;
    }
    #endregion


    public Material structureMaterial;
    public Material structureDmg1Material;
    public Material structureDmg2Material;
    public Material structureDmg3Material;
    /// <summary>
    /// plantMaterial is the template that AddPlantMaterialVariant clones. Its speed and amplitude
    /// are read in Awake as the base pair.
    /// </summary>
    public Material plantMaterial;
    public Material wallsMaterial;
    public Material floorsMaterial;
    public Material zonesMaterial;
    public Material overlayMaterial;
    public Material roofsShadowMaterial;
    public Material roofsMaterial;
    public Material GetStructureMaterial()
    {
        return this.structureMaterial;
    }
    
    public Material GetPlantMaterial() {
        // Picks one of the ten base variants at random. Random.Range with int arguments excludes
        // the upper bound, so indices 0 to 9 are possible.
        return plantMaterialVariantsDict[(baseSpeed, baseAmplitude)][UnityEngine.Random.Range(0, numPlantMaterialVariants)];
    }

    /// <summary>
    /// Builds a new set of variants the first time a (speed, amplitude) pair is requested, then
    /// returns a random member. Later requests with the same exact floats reuse the cached set.
    /// </summary>
    public Material GetPlantMaterialWithStats(float cropAssetWindSpeed, float cropAssetWindAmplitude)
    {
        var key = (cropAssetWindSpeed, cropAssetWindAmplitude);
        if (!plantMaterialVariantsDict.ContainsKey(key)) {
            AddPlantMaterialVariant(cropAssetWindSpeed, cropAssetWindAmplitude);
        }
        return plantMaterialVariantsDict[key][UnityEngine.Random.Range(0, numPlantMaterialVariants)];
    }

    public Material GetStructureMaterialByDamageLevel(DamageLevel damageLevel)
    {
        switch (damageLevel)
        {
            case DamageLevel.Low:
             // Low, Medium and High map to the three damage materials in rising order.
             return structureDmg1Material;
            case DamageLevel.Medium:
								return structureDmg2Material;
            case DamageLevel.High:
			return structureDmg3Material;
            default:
                // Any other damage level falls back to the undamaged structure material.
                return structureMaterial;
        }
    }
    
    public GameObject smokeFX;
    public GameObject dustFX;
    public GameObject fallingTree;
    public WallAsset woodenWallAsset;

    /// <summary>
    /// Created in Awake rather than serialized, so they only carry listeners added at runtime after
    /// Awake.
    /// </summary>
    public ZoneTenureEvent zoneTenureAssignedEvent;
    public ZoneTenureEvent zoneTenureRemovedEvent;
    public ZoneTenureEvent familyLostTenureEvent;
    public ZoneTenureEvent zoneTenureUpdatedEvent;
    public ZoneEvent zoneRemovedEvent;
    public StructureZoneEvent structureAddedToZoneEvent;
    public StructureZoneEvent structureRemovedFromZoneEvent;
    public WallZoneEvent wallAddedToZoneEvent;
    public WallZoneEvent WallRemovedFromZoneEvent;
    public RoofZoneEvent roofAddedToZoneEvent;
    public RoofZoneEvent roofRemovedFromZoneEvent;

    public StructureEvent structureRemovedByAgentEvent;


    public RoofVisibleToggleButton roofVisibleToggleButton;
    /// <summary>
    /// Saved as an int by Serialize and handed to roofVisibleToggleButton at the end of
    /// AfterLoadingFinished.
    /// </summary>
    public RoofVisibilityState roofVisibilityState;

    public Tile[] wallCrackTiles;
    public Tile[] wallCrackTilesFence;

    /// <summary>
    /// Created by InitRoofBitTexture, written by SetRoofBit and uploaded in Update whenever
    /// roofBitMapDirt is set.
    /// </summary>
    private Texture2D roofBitTexture;
    private bool roofBitMapDirt;

    private bool useVegetationWindShader;
    /// <summary>
    /// Shader property IDs are computed once and shared by every plant material variant.
    /// </summary>
    private static readonly int AnimationSpeed = Shader.PropertyToID("_AnimationSpeed");
    private static readonly int Amplitude = Shader.PropertyToID("_Amplitude");
    private static readonly int TimeOffset = Shader.PropertyToID("_TimeOffset");

    /// <summary>
    /// Called only in worlds when the effect has not been introduced yet.
    /// </summary>
    public UnityEvent useVegetationWindShaderEvent;
    public bool GetUseVegetationWindShader()
    {
	    return useVegetationWindShader;
    }
    
    public void SetUseVegetationWindShader(bool useVegetationWindShader)
    {
	    // The event is invoked on every call, including when the value is unchanged.
	    this.useVegetationWindShader = useVegetationWindShader;
	    useVegetationWindShaderEvent.Invoke();
    }
    

    public Dictionary<BuildableTierName, BuildableTierDefinition> GetBuildableTierDefinitions()
    {
        return buildableTierDefinitions;
    }

    public HashSet<ZoneAsset> GetBuilderZoneAssets()
    {
	    // Returns the stored set itself; changes made through it affect later callers.
	    return builderZonesAssets;
    }

    public void SetOverlayTilemapForZoneEditing()
    {
	    // Blue tint at alpha 110 out of 255, about 43 percent opacity, for zone editing.
	    overlayTilemap.color = new Color32(0, 0, 170, 110);
    }

    public void SetOverlayTilemapForDefault()
    {
	    // Grey tint at alpha 50 out of 255, about 20 percent opacity, as the default look.
	    overlayTilemap.color = new Color32(120, 120, 120, 50);
    }

    public void ToggleOverlayTilemap(bool value)
    {
	    // Turns the whole overlay GameObject on or off; the tint set above is kept.
	    overlayTilemap.gameObject.SetActive(value);
    }
    
    
    
}


#region Events

// Zone Events

public class ZoneTenureEvent : UnityEvent<Zone, ActiveOrganization>
{
	
}
    
/// <summary>
/// Signals a zone together with no other argument; it is raised as zoneRemovedEvent.
/// </summary>
public class ZoneEvent : UnityEvent<Zone>
{
	
}

/// <summary>
/// Carries a structure and the zone it was added to or removed from.
/// </summary>
public class StructureZoneEvent : UnityEvent<Structure, Zone>
{
	
}
/// <summary>
/// Carries a wall and the zone it was added to or removed from.
/// </summary>
public class WallZoneEvent : UnityEvent<Wall, Zone>
{
	
}
/// <summary>
/// Carries a roof and the zone it was added to or removed from.
/// </summary>
public class RoofZoneEvent : UnityEvent<Roof, Zone>
{
	
}

/// <summary>
/// Carries a single structure; it is raised as structureRemovedByAgentEvent.
/// </summary>
public class StructureEvent : UnityEvent<Structure>
{
    
}

#endregion
