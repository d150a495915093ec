/*
 * Builds a small test copy of the game scene from bare GameObjects, so that world generation,
 * building and zone drawing run against real managers. Live adds a component to an inactive
 * object, fills its fields and then activates it, so its Awake sees those values. Inert leaves the
 * object inactive, so the component only holds data and never awakes. The constructor sets up the
 * managers in the order their Awakes need, then calls Interface for the interface side. The static
 * helpers (NewGrassWorld, AfterLoadingFinished, PointAt, Frame, Drag) work through the managers'
 * static instances, so a scene, and for input a Player, must exist before they are called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The managers that a new world and building on it need, as the game scene holds them: the world
    /// area's managers run their Awake; the others are plain components (no Awake) holding only the
    /// data the world reads from them. Dispose destroys every object made.
    /// </summary>
    sealed class WorldScene : IDisposable
    {
        /// <summary>A game mode with no starting scenario (WorldManager.GenerateStartingScenario's default).</summary>
        public const GameMode NoScenario = (GameMode)2;

        /// <summary>
        /// A field initializer runs before the constructor body, so this snapshot is taken before
        /// this scene creates anything. Dispose destroys only objects missing from it, which leaves
        /// any objects that already existed alive.
        /// </summary>
        readonly HashSet<GameObject> before = new HashSet<GameObject>(GameObjectsAlive());
        public readonly Grid grid;
        public readonly WorldGenerator generator;
        public readonly ResourceDefinition wood;
        /// <summary>
        /// Filled by Seasonal with one Tile per terrain. Every season slot of a terrain, and both
        /// bedrock tile sets, share that one instance, so a tilemap cell can be compared against
        /// this dictionary.
        /// </summary>
        public readonly Dictionary<TerrainTypeName, Tile> terrainTiles = new Dictionary<TerrainTypeName, Tile>();

        public WorldScene()
        {
            // GameManager is created first and live, so its Awake already sees the settings object
            // and the scenario-less mode.
            var gameManager = Live<GameManager>(g =>
            {
                g.gameSettings = ScriptableObject.CreateInstance<GameSettings>();
                g.gameSettings.wallSupportCellRange = 1;
                g.gameMode = NoScenario;
            });
            // The clock stays still: no ticks run while the tests run frames.
            gameManager.enabled = false;

            // An inert object never runs Awake, so each of these static instances is assigned here
            // by hand, together with the data object that is read from it.
            LoadingManager.instance = Inert<LoadingManager>();
            CriminalityManager.instance = Inert<CriminalityManager>();
            CriminalityManager.instance.criminalityData = ScriptableObject.CreateInstance<CriminalityData>();
            DemesneManager.instance = Inert<DemesneManager>();
            DemesneManager.instance.demesneData = ScriptableObject.CreateInstance<DemesneData>();

            var npcManager = Inert<NPCManager>();
            NPCManager.instance = npcManager;
            npcManager.relationshipData = ScriptableObject.CreateInstance<RelationshipData>();
            npcManager.activeOrganizationDB = new ActiveOrganizationDB();
            npcManager.OnActiveOrganizationAdded = new OnActiveOrganizationChange();
            npcManager.OnActiveOrganizationRemoved = new OnActiveOrganizationChange();
            npcManager.OnActiveOrganizationOwnerChanged = new OnOrganizationControllerChange();

            var animalManager = Inert<AnimalManager>();
            AnimalManager.instance = animalManager;
            animalManager.animalData = ScriptableObject.CreateInstance<AnimalData>();
            animalManager.animalData.animalLowResGridScaleFactor = 4;
            // AnimalFactory gets null as its first argument and a ComputeShader made through its
            // non-public constructor.
            animalManager.animalFactory = new AnimalFactory(null, (ComputeShader)Activator.CreateInstance(typeof(ComputeShader), true));
            // Every AnimalName gets an asset, all preferring Forest, so a lookup by any animal
            // name finds an entry.
            foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
            {
                var animal = ScriptableObject.CreateInstance<AnimalAsset>();
                animal.animalName = animalName;
                animal.preferredBiome = TerrainTypeName.Forest;
                animalManager.animalFactory.baseAnimalSubFactory.animalAssets[animalName] = animal;
            }

            // The grid comes before the blueprint and world managers, because their setups below
            // store it in their fields.
            grid = Live<Grid>(null);
            // From here on BuildManager.instance is used without being assigned in this class, so
            // it relies on the component made here registering itself when Live activates it.
            Live<BuildManager>(b => b.plantMaterial = NewMaterial());
            var tier = ScriptableObject.CreateInstance<BuildableTierDefinition>();
            tier.buildableTierName = BuildableTierName.Default;
            BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Default] = tier;
            // Every MountainType gets a wall asset with one empty sprite slot, Single tile
            // behaviour, 100 HP and an empty salvage recipe.
            foreach (MountainType mountainType in Enum.GetValues(typeof(MountainType)))
            {
                var mountain = ScriptableObject.CreateInstance<WallAsset>();
                mountain.wallTile = ScriptableObject.CreateInstance<WallTile>();
                mountain.wallTile.sprites = new Sprite[1];
                mountain.wallTile.behavior = WallTileBehavior.Single;
                mountain.maxHP = 100;
                mountain.salvageProduction = ScriptableObject.CreateInstance<ProductionRecipe>();
                BuildManager.instance.mountainAssetLibrary[mountainType] = mountain;
            }

            // WoodenBridge is the only floor registered in the library; floors made by Floor are
            // not added to it.
            var bridge = ScriptableObject.CreateInstance<FloorAsset>();
            bridge.floorName = FloorName.WoodenBridge;
            bridge.floorType = FloorType.Bridge;
            bridge.floorTile = ScriptableObject.CreateInstance<FloorTile>();
            bridge.floorTile.dynamicSprites = new Sprite[1];
            BuildManager.instance.floorAssetLibrary[FloorName.WoodenBridge] = bridge;

            Live<BlueprintManager>(b =>
            {
                b.worldGrid = grid;
                b.baseEraseTile = ScriptableObject.CreateInstance<Tile>();
            });

            // The generator is configured before it awakes. Only a 32 x 32 map size is allowed,
            // which matches the tests' worlds, and the clay rock spawn density is zero.
            generator = Live<WorldGenerator>(g =>
            {
                g.minMaxMapScale = new Vector2(0.05f, 1f);
                g.clayRockSpawnDensity = 0f;
                g.allowedMapSizes = new List<Vector2Int> { new Vector2Int(32, 32) };
                g.bedrockTiles = Seasonal(TerrainTypeName.Bedrock);
                g.exhaustedBedrockTiles = Seasonal(TerrainTypeName.Bedrock);
                g.clayTiles = Seasonal(TerrainTypeName.Clay);
                g.sandTiles = Seasonal(TerrainTypeName.Sand);
                g.waterTiles = Seasonal(TerrainTypeName.Water);
                g.grassTiles = Seasonal(TerrainTypeName.Grass);
                g.forestTiles = Seasonal(TerrainTypeName.Forest);
                // The red channel carries the terrain's enum value divided by 255, so a terrain
                // whose value is 4 gets red 4/255. Listed terrains therefore get different preview
                // colours as long as their values stay within 0..255.
                foreach (TerrainTypeName terrain in new[] { TerrainTypeName.Clay, TerrainTypeName.Water, TerrainTypeName.Sand, TerrainTypeName.Grass, TerrainTypeName.Forest, TerrainTypeName.Mountain })
                    g.previewColors.Add(new WorldGenerator.TerrainPreviewColor { terrainTypeName = terrain, color = new Color((int)terrain / 255f, 0f, 0f) });
                g.bridgeColor = Color.white;
            });

            // The path finder is made live inside this setup, so it awakes before WorldManager
            // does.
            Live<WorldManager>(w =>
            {
                w.worldGrid = grid;
                w.worldGenerator = generator;
                w.pathFinderScript = Live<PathFinderFast>(null);
                w.worldData = ScriptableObject.CreateInstance<WorldData>();
                w.undergroundMiningRichnessMaterial = NewMaterial();
                // terrainMaterial is set by reflection because, unlike the fields around it, it is
                // not public.
                Set(w, "terrainMaterial", NewMaterial());
                w.terrainGenerationData = ScriptableObject.CreateInstance<TerrainGenerationData>();
                // Both vegetation densities are zero, so no extra plants are placed beside the
                // trees.
                w.terrainGenerationData.forestNonTreeVegetationDensity = 0f;
                w.terrainGenerationData.plainsNonTreeVegetationDensity = 0f;
                w.pathingData = ScriptableObject.CreateInstance<PathingData>();
                // NPCs get a final factor of 0.8 on clay and 1 on the other listed terrains, and
                // animals get 1 everywhere. Water and Mountain get no entry in either list.
                foreach (TerrainTypeName terrain in new[] { TerrainTypeName.Clay, TerrainTypeName.Sand, TerrainTypeName.Grass, TerrainTypeName.Forest, TerrainTypeName.Bedrock })
                {
                    float friction = terrain == TerrainTypeName.Clay ? 0.8f : 1f;
                    w.pathingData.npcTerrainPathingData.Add(new PathingData.TerrainPathingData { terrainName = terrain, pathingSpeed = 1f, pathingFinalFactor = friction });
                    w.pathingData.animalTerrainPathingData.Add(new PathingData.TerrainPathingData { terrainName = terrain, pathingSpeed = 1f, pathingFinalFactor = 1f });
                }
                // Every GuardAwarenessIntensity gets an allowed radius of 1, so no intensity is
                // missing from the list.
                foreach (GuardAwarenessIntensity intensity in Enum.GetValues(typeof(GuardAwarenessIntensity)))
                    w.pathingData.criminalPathingData.Add(new PathingData.CriminalPathingData { guardAwarenessIntensity = intensity, allowedRadiusValue = 1f });
                // Floors give NPCs speed 2 with final factor 0.5, against speed 1 on the listed
                // terrains.
                w.pathingData.npcFloorPathingData.pathingSpeed = 2f;
                w.pathingData.npcFloorPathingData.pathingFinalFactor = 0.5f;
            });
            // Every resource is known; inventories hold wood, which the test walls cost.
            var resources = new List<ResourceDefinition>();
            // Every ResourceName gets a definition weighing 1 per unit.
            foreach (ResourceName name in Enum.GetValues(typeof(ResourceName)))
            {
                var resource = ScriptableObject.CreateInstance<ResourceDefinition>();
                resource.resourceName = name;
                resource.weightPerUnit = 1;
                resources.Add(resource);
            }
            // This same definition is what Asset charges one unit of for every wall, floor, roof,
            // structure and decoration.
            wood = resources.Find(r => r.resourceName == ResourceName.Wood);
            var inventories = new List<InventoryDefinition>();
            // Every InventoryType accepts only wood, up to a capacity of 1000.
            foreach (InventoryType type in Enum.GetValues(typeof(InventoryType)))
            {
                var inventory = ScriptableObject.CreateInstance<InventoryDefinition>();
                inventory.inventoryType = type;
                inventory.allowedResources.Add(wood);
                inventory.maxCapacity = 1000;
                inventories.Add(inventory);
            }
            // The economy manager is made after the resource and inventory lists, because the
            // factory is built from both. Its first and last arguments are null.
            EconomyManager.instance = Inert<EconomyManager>();
            EconomyManager.instance.resourceFactory = new ResourceFactory(null, resources.ToArray(), inventories.ToArray(), null);
            EconomyManager.instance.resourceTicketDB = new ResourceTicketDB();

            // Config names the Standard preset, and this entry is what that name finds, with
            // StoneMountain as its base. WorldManager.instance was set when Live activated it.
            var template = ScriptableObject.CreateInstance<MountainTypeFilterTemplate>();
            template.baseMountain = MountainType.StoneMountain;
            WorldManager.instance.mountainTypeFilterTemplates[MountainTypeFilterTemplateName.Standard] = template;
            // Interface runs last because it writes BuildManager's prefabs and roof button into
            // the live build manager.
            Interface();
        }

        /// <summary>
        /// The interface side of the game scene that the world and the build tools talk to: camera,
        /// event system, texts, sounds, the managers they notify, and the interface manager with
        /// its controls (hidden, as its Awake never runs) and the build manager's prefabs.
        /// </summary>
        void Interface()
        {
            // The MainCamera tag is what lets Camera.main return this camera in Player and
            // PointAt. An orthographic size of 40 shows 80 units vertically, more than a 32-cell
            // map.
            Live<Camera>(c => c.orthographicSize = 40f).gameObject.tag = "MainCamera";
            Live<EventSystem>(null);
            // The text libraries the tools show; with no entries a text is its key.
            string libraries = string.Join(",", Array.ConvertAll(new[] { "UI", "ZoneName", "Walls", "Floors", "StructureName", "Decorations", "Tools", "ResourceName", "Roofs", "TerrainType", "MapTypeName", "MountainTypePresetName", "ClimatePresetName" },
                library => "{\"libraryName\":\"" + library + "\",\"items\":[]}"));
            LocalizationManager.Init(LanguageID.en_US, new List<LanguageData> { new LanguageData { languageID = LanguageID.en_US, textAsset = new TextAsset("{\"data\":[{\"languageID\":\"en_US\",\"library\":[" + libraries + "]}]}") } });

            SoundManager.instance = Inert<SoundManager>();
            // Each mixer group controller takes the first group matching its name, so both groups
            // must exist in the mixer made here.
            var mixer = new AudioMixer("Master/GlobalSFX", "Master/SpatialSFX");
            SoundManager.instance.sfxSoundGroup = new SoundGroup<SFXName>("Audio/SFX", 1, new MixerGroupController("GlobalSFX", mixer.FindMatchingGroups("GlobalSFX")[0]), SFXName.Undefined);
            SoundManager.instance.spatialSFXMixerGroup = new MixerGroupController("SpatialSFX", mixer.FindMatchingGroups("SpatialSFX")[0]);
            TutorialSequenceManager.instance = Inert<TutorialSequenceManager>();
            NotificationManager.instance = Inert<NotificationManager>();
            CorpseManager.instance = Inert<CorpseManager>();
            CorpseManager.instance.CorpseDB = new CorpseDB();
            // Stats are counted (a decoration built is one) but not stored: no frame runs it.
            if (Achievements.AchievementConnectionManager.instance == null)
                Live<Achievements.AchievementConnectionManager>(null).enabled = false;
            WeatherManager.instance = Inert<WeatherManager>();
            // The weather effect renderer is an inert sprite renderer with a material, set into
            // the weather manager's non-public field.
            var weatherRenderer = Inert<SpriteRenderer>();
            weatherRenderer.material = NewMaterial();
            Set(WeatherManager.instance, "weatherEffectRenderer", weatherRenderer);

            // UIManager stays inert. Controls fills its empty control fields with child objects
            // and also fills the controls of the five listed widget types.
            UIManager ui = Inert<UIManager>();
            UIManager.instance = ui;
            Controls(ui, typeof(CursorTooltip), typeof(UIResourceTupleItem), typeof(GameMenuPanel), typeof(RoofVisibleToggleButton), typeof(UIMainMenu));
            Set(ui, "openUIDialogues", new List<IUIDialogue>());
            ui.onZoneviewDisplayOn = new UnityEngine.Events.UnityEvent();
            ui.onZoneviewDisplayOff = new UnityEngine.Events.UnityEvent();
            ((UIMainMenu)Get(ui, "mainMenuScript")).gameObject.SetActive(false);
            var roofButton = (RoofVisibleToggleButton)Get(ui, "roofVisibleToggle");
            // The button's Image is added by hand, because Controls fills only the roof toggle's
            // own fields, not those of the Button inside it.
            roofButton.zoneVisibleButton.image = roofButton.zoneVisibleButton.gameObject.AddComponent<Image>();
            BuildManager.instance.roofVisibleToggleButton = roofButton;

            // The UIManager's object is inactive, so every child parented under it is inactive in
            // the hierarchy. The prefabs parked here therefore never awake themselves.
            GameObject hidden = ui.gameObject;
            GameObject zoneIcon = Child(hidden, "Zone icon");
            Controls(zoneIcon.AddComponent<ZoneIconOverlay>());
            BuildManager.instance.zoneUIIconPrefab = zoneIcon;
            BuildManager.instance.structurePrefab = BuildablePrefab<Structure>(hidden);
            BuildManager.instance.decorationPrefab = BuildablePrefab<Decoration>(hidden);
            // The selectable area of a structure or decoration blueprint.
            GameObject blueprintCollider = Child(hidden, "Blueprint collider");
            blueprintCollider.AddComponent<BoxCollider2D>();
            blueprintCollider.AddComponent<BlueprintSelectableProxy>();
            Controls(Child(blueprintCollider, "Highlight").AddComponent<SelectionHighlight>());
            Set(ui, "selectionHighlightColliderPrefab", blueprintCollider);
        }

        /// <summary>
        /// The player's side of the game scene: the input actions bound to the player manager and
        /// its states and the grid cursor, with the camera over the map. The state machine runs as
        /// the player manager's AfterLoadingFinished starts it. A player manager made elsewhere
        /// (the AI world's) may be given to be bound instead of a new one.
        /// </summary>
        public PlayerManager Player(PlayerManager existing = null)
        {
            // For a 32 x 32 map the camera sits at (16, 16, -10), over the middle of the map and
            // in front of the z = 0 plane.
            Vector2Int size = WorldManager.instance.GetWorldSize();
            Camera.main.transform.position = new Vector3(size.x / 2f, size.y / 2f, -10f);
            // The cursor's tilemap fields are non-public, so they are set by reflection before its
            // Awake runs.
            var cursor = Live<Cursor>(c =>
            {
                var tilemap = new GameObject("Cursor tilemap").AddComponent<Tilemap>();
                tilemap.gameObject.AddComponent<TilemapRenderer>();
                Set(c, "cursorTilemapPrefab", tilemap);
                Set(c, "accessPointTilemap", new GameObject("Access point tilemap").AddComponent<Tilemap>());
            });
            // A new player manager gets the cursor before its Awake. An existing one is given it
            // on the next line, so in both cases the player uses this cursor.
            PlayerManager player = existing ?? Live<PlayerManager>(p => p.cursorScript = cursor);
            player.cursorScript = cursor;
            // Fresh input actions are bound for each player; PointAt and Drag later trigger
            // actions on them through PlayerManager.instance.
            player.BindInputActions(new MainInputActions());
            player.ToggleGlobalMap(true);
            // The cursor as the game idle state leaves it.
            cursor.UpdateCursorTile();
            // The state machine runs as a coroutine on the player's own object, so it advances
            // only while Frame runs frames.
            player.StartCoroutine(player.stateMachine.RunState());
            return player;
        }

        /// <summary>
        /// The build manager's structure or decoration prefab: the object with its animators,
        /// selection highlight, collider, light and sound player.
        /// </summary>
        static GameObject BuildablePrefab<T>(GameObject hidden) where T : MonoBehaviour
        {
            // The prefab is named after the component type and parked under the hidden object.
            GameObject prefab = Child(hidden, typeof(T).Name);
            // Passing the widget types lets the highlight, audio player and animator fields get
            // their own controls as well.
            Controls(prefab.AddComponent<T>(), typeof(SelectionHighlight), typeof(AudioPlayer), typeof(SpritesheetAnimator));
            return prefab;
        }

        /// <summary>One sprite in every rotation, width x height cells large.</summary>
        static SpriteAnimationByVariationRotation[] Animations(int width, int height)
        {
            // At 32 pixels per unit the sprite spans width x height world units. A 2 x 1 structure
            // gets a 64 x 32 texture that is 2 x 1 units large.
            var frame = ScriptableObject.CreateInstance<SpritesheetAnimation>();
            frame.keyFrames = new[] { Sprite.Create(new Texture2D(32 * width, 32 * height), new Rect(0, 0, 32 * width, 32 * height), Vector2.zero, 32) };
            var rotations = new SpriteAnimationByRotation { animationR0 = frame, animationR90 = frame, animationR180 = frame, animationR270 = frame };
            // All four rotations share the single frame, and there is only one variation.
            return new[] { new SpriteAnimationByVariationRotation { spriteAnimationByVariationRotations = new List<SpriteAnimationByRotation> { rotations } } };
        }

        /// <summary>A decoration that hangs on a wall.</summary>
        public DecorationAsset WallDecoration(DecorationName name = DecorationName.Painting)
        {
            // Asset adds the one-wood cost to the decoration's building cost list.
            var asset = Asset<DecorationAsset>(a => a.buildingCost);
            asset.decorationName = name;
            asset.buildOnWall = true;
            asset.animations = Animations(1, 1);
            return asset;
        }

        /// <summary>A structure covering width x height cells from its pivot at the lower left.</summary>
        public StructureAsset Structure(StructureName name, int width = 1, int height = 1)
        {
            var asset = Asset<StructureAsset>(a => a.buildingCost);
            asset.structureName = name;
            // Offsets run from (0, 0) to (width-1, height-1) from the pivot, so a 2 x 3 structure
            // lists 6 positions. Each allows every floor type and the listed land terrains, and
            // Water and Mountain are not among them.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    asset.coveringPositions.Add(new CoveringPositionData(new Vector3Int(x, y, 0), FloorType.Indoor | FloorType.Outdoor | FloorType.Bridge, TerrainTypeName.Clay | TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest | TerrainTypeName.Bedrock));
            asset.animations = Animations(width, height);
            return asset;
        }

        /// <summary>
        /// Gives every empty control field of an interface component (public or serialized) a
        /// control of its type on a child object; the controls of the listed game widgets get
        /// their own controls in turn.
        /// </summary>
        public static void Controls(Component component, params Type[] widgets)
        {
            // The walk goes up from the runtime type to MonoBehaviour. DeclaredOnly makes each
            // field appear once, at the class that declares it, including private serialized
            // fields of base classes.
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A field is skipped when it is neither public nor marked SerializeField, or
                    // when it already holds a live Unity object, so controls set earlier are kept.
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || field.GetValue(component) as UnityEngine.Object != null)
                        continue;
                    GameObject child = Child(component.gameObject, field.Name);
                    if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, child);
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && (field.FieldType.Assembly == typeof(GameObject).Assembly || Array.IndexOf(widgets, field.FieldType) >= 0))
                    {
                        // The abstract TMP_Text becomes a TextMeshProUGUI, and a Transform field
                        // gets a RectTransform, which takes the child's place of its Transform.
                        Type controlType = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType == typeof(Transform) ? typeof(RectTransform) : field.FieldType;
                        Component control = child.AddComponent(controlType);
                        field.SetValue(component, control);
                        // Only widget types recurse, and they pass the same list on, so widgets
                        // nested in widgets are filled too.
                        if (Array.IndexOf(widgets, field.FieldType) >= 0)
                            Controls(control, widgets);
                    }
                }
            }
        }

        /// <summary>
        /// Child objects share their parent's active state in the hierarchy, so children of the
        /// hidden object stay asleep.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        /// <summary>A tool of the build menu's tools.</summary>
        public static ToolAsset Tool(ToolName name)
        {
            // The tool gets a floor tile with one empty sprite slot.
            var tool = ScriptableObject.CreateInstance<ToolAsset>();
            tool.toolName = name;
            tool.floorTile = ScriptableObject.CreateInstance<FloorTile>();
            tool.floorTile.dynamicSprites = new Sprite[1];
            return tool;
        }

        /// <summary>A zone of the kind.</summary>
        public static ZoneAsset Zone(ZoneName name)
        {
            // The zone gets a fresh ZoneTile, so the tests can find this zone's cells in the zones
            // tilemap by that tile.
            var zone = ScriptableObject.CreateInstance<ZoneAsset>();
            zone.zoneName = name;
            zone.zoneTile = ScriptableObject.CreateInstance<ZoneTile>();
            return zone;
        }

        /// <summary>Points the mouse at the centre of a cell.</summary>
        public static void PointAt(Vector3Int cell)
        {
            // The grid's object is made at the origin and never moved, so a cell centre in local
            // space is also its world position, which the main camera turns into a screen point.
            Vector3 screen = Camera.main.WorldToScreenPoint(WorldManager.instance.worldGrid.GetCellCenterLocal(cell));
            PlayerManager.instance.mainInputActions.Global.MousePosition.Trigger(new Vector2(screen.x, screen.y));
        }

        /// <summary>One frame of the game; input given before it counts as this frame's.</summary>
        public static void Frame()
        {
            // Each frame advances the game by 0.02 seconds and then updates the input system.
            PlayerLoopDriver.RunFrame(0.02f);
            InputSystem.Update();
        }

        /// <summary>Presses Place over one cell, drags to another and lets go there, a frame apart.</summary>
        public static void Drag(Vector3Int from, Vector3Int to)
        {
            // The drag takes four frames. The first points at the start cell, the second sees
            // Place pressed there, the third moves to the end cell, and the fourth sees Place
            // released there.
            InputAction place = PlayerManager.instance.mainInputActions.Building.Place;
            PointAt(from);
            Frame();
            place.Trigger(1f);
            Frame();
            PointAt(to);
            Frame();
            place.Trigger(0f);
            Frame();
        }

        /// <summary>Sets a field as the scene file does, serialized private fields included.</summary>
        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Reads a field with the same lookup rules as Set; the interface manager's control fields
        /// are read this way.
        /// </summary>
        static object Get(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        /// <summary>The settings of a new game on a map of the given size, as the new game screens leave them.</summary>
        public static NewGameConfig Config(int seed, int columns, int rows)
        {
            // The seed goes onto the loading manager and is not part of the config. The config is
            // also stored as the loading manager's last game config.
            LoadingManager.instance.worldGenerateSeed = seed;
            var config = new NewGameConfig
            {
                gameMode = NoScenario,
                mapTypeName = MapTypeName.Custom,
                selectedMapSize = new Vector2Int(columns, rows),
                islandsLevel = 0f,
                waterLevel = 0.2f,
                sandLevel = 0.3f,
                grassLevel = 0.6f,
                forestLevel = 0.85f,
                perlinZoom = 0.5f,
                perlinShiftH = 0.5f,
                perlinShiftV = 0.5f,
                mountainPreset = MountainTypeFilterTemplateName.Standard,
                startingFamilyChosenProfession = new List<NPCProfessionName>(),
                startingFamilyChosenSize = new List<int>(),
            };
            LoadingManager.instance.lastGameConfig = config;
            return config;
        }

        /// <summary>A new world that is grass everywhere.</summary>
        public static void NewGrassWorld(int columns, int rows)
        {
            // Seed 1 is used for every grass world.
            NewGameConfig config = Config(1, columns, rows);
            // Water and sand are set to 0 and grass and forest to 1, which leaves only the grass
            // band of the levels Config sets.
            config.waterLevel = config.sandLevel = 0f;
            config.grassLevel = config.forestLevel = 1f;
            // World data comes first, then the build manager's data, and then the loading-finished
            // steps.
            WorldManager.instance.InitNewGameData(config);
            BuildManager.instance.InitNewGameData();
            AfterLoadingFinished();
        }

        /// <summary>The world area's managers finish loading, in the loading manager's order.</summary>
        public static void AfterLoadingFinished()
        {
            // Each coroutine is run to its end synchronously and anything it yields is ignored, so
            // its waits pass at once. The order is world, then blueprints, then building.
            foreach (System.Collections.IEnumerator steps in new[] { WorldManager.instance.AfterLoadingFinished(), BlueprintManager.instance.AfterLoadingFinished(), BuildManager.instance.AfterLoadingFinished() })
                while (steps.MoveNext()) { }
        }

        /// <summary>The build assets of the tests; each costs one wood.</summary>
        public WallAsset Wall(WallName name = WallName.WoodenWall)
        {
            // A wall with 100 HP and a Single wall tile with one empty sprite slot.
            var wall = Asset<WallAsset>(a => a.buildingCost);
            wall.wallName = name;
            wall.maxHP = 100;
            wall.wallTile = ScriptableObject.CreateInstance<WallTile>();
            wall.wallTile.sprites = new Sprite[1];
            wall.wallTile.behavior = WallTileBehavior.Single;
            return wall;
        }

        /// <summary>
        /// A roof with a dynamic tile of 48 empty sprite slots.
        /// </summary>
        public RoofAsset Roof(RoofName name = RoofName.StrawRoof)
        {
            var roof = Asset<RoofAsset>(a => a.buildingCost);
            roof.roofName = name;
            roof.roofTile = ScriptableObject.CreateInstance<RoofTile>();
            roof.roofTile.dynamicSprites = new Sprite[48];
            return roof;
        }

        /// <summary>
        /// A floor with a dynamic tile of one empty sprite slot.
        /// </summary>
        public FloorAsset Floor(FloorName name = FloorName.OakWood)
        {
            var floor = Asset<FloorAsset>(a => a.buildingCost);
            floor.floorName = name;
            floor.floorTile = ScriptableObject.CreateInstance<FloorTile>();
            floor.floorTile.dynamicSprites = new Sprite[1];
            return floor;
        }

        /// <summary>
        /// The selector returns the asset's own cost list, which gets one wood. This reads the
        /// instance's wood, which is why the asset builders are not static.
        /// </summary>
        T Asset<T>(Func<T, List<ResourceCostTupleSO>> cost) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            cost(asset).Add(new ResourceCostTupleSO(wood, 1));
            return asset;
        }

        /// <summary>
        /// The tile is named after its terrain. Because of the cache, the two Bedrock calls in the
        /// generator setup return the same tile.
        /// </summary>
        WorldGenerator.SeasonalTerrainTile Seasonal(TerrainTypeName terrain)
        {
            if (!terrainTiles.TryGetValue(terrain, out Tile tile))
            {
                tile = ScriptableObject.CreateInstance<Tile>();
                tile.name = terrain.ToString();
                terrainTiles[terrain] = tile;
            }
            return new WorldGenerator.SeasonalTerrainTile { springTile = tile, summerTile = tile, autumnTile = tile, winterTile = tile };
        }

        /// <summary>
        /// Material is created through its non-public parameterless constructor.
        /// </summary>
        static Material NewMaterial() => (Material)Activator.CreateInstance(typeof(Material), true);

        /// <summary>A component whose Awake runs after setup has filled its fields.</summary>
        public T Live<T>(Action<T> setup) where T : Component
        {
            // The object starts inactive, so AddComponent does not run Awake yet. Activating it
            // after setup runs Awake with the filled fields. A null setup is allowed.
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            T component = gameObject.AddComponent<T>();
            setup?.Invoke(component);
            gameObject.SetActive(true);
            return component;
        }

        /// <summary>A component that never awakes: a holder of the fields set on it.</summary>
        public T Inert<T>() where T : Component
        {
            // The object is never activated here, so the component's Awake does not run.
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            return gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Only objects that are absent from the snapshot are destroyed.
        /// </summary>
        public void Dispose()
        {
            foreach (GameObject gameObject in GameObjectsAlive())
                if (!before.Contains(gameObject))
                    UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>Every live GameObject, as the stand-in's object list keeps them.</summary>
        static IEnumerable<GameObject> GameObjectsAlive() =>
            (IEnumerable<GameObject>)typeof(GameObject).Assembly.GetType("UnityEngine.GameObjectLifecycle")
                .GetMethod("AllGameObjects", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Invoke(null, null);
    }
}
