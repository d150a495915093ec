using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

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

        readonly HashSet<GameObject> before = new HashSet<GameObject>(GameObjectsAlive());
        public readonly Grid grid;
        public readonly WorldGenerator generator;
        public readonly Dictionary<TerrainTypeName, Tile> terrainTiles = new Dictionary<TerrainTypeName, Tile>();

        public WorldScene()
        {
            var gameManager = Live<GameManager>(g =>
            {
                g.gameSettings = ScriptableObject.CreateInstance<GameSettings>();
                g.gameSettings.wallSupportCellRange = 1;
                g.gameMode = NoScenario;
            });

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
            animalManager.animalFactory = new AnimalFactory(null, null);
            foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
            {
                var animal = ScriptableObject.CreateInstance<AnimalAsset>();
                animal.animalName = animalName;
                animal.preferredBiome = TerrainTypeName.Forest;
                animalManager.animalFactory.baseAnimalSubFactory.animalAssets[animalName] = animal;
            }

            grid = Live<Grid>(null);
            Live<BuildManager>(b => b.plantMaterial = NewMaterial());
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

            var bridge = ScriptableObject.CreateInstance<FloorAsset>();
            bridge.floorName = FloorName.WoodenBridge;
            bridge.floorType = FloorType.Bridge;
            bridge.floorTile = ScriptableObject.CreateInstance<FloorTile>();
            bridge.floorTile.dynamicSprites = new Sprite[1];
            BuildManager.instance.floorAssetLibrary[FloorName.WoodenBridge] = bridge;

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
            });

            Live<WorldManager>(w =>
            {
                w.worldGrid = grid;
                w.worldGenerator = generator;
                w.pathFinderScript = Live<PathFinderFast>(null);
                w.worldData = ScriptableObject.CreateInstance<WorldData>();
                w.terrainGenerationData = ScriptableObject.CreateInstance<TerrainGenerationData>();
                w.terrainGenerationData.forestNonTreeVegetationDensity = 0f;
                w.terrainGenerationData.plainsNonTreeVegetationDensity = 0f;
                w.pathingData = ScriptableObject.CreateInstance<PathingData>();
                foreach (TerrainTypeName terrain in new[] { TerrainTypeName.Clay, TerrainTypeName.Sand, TerrainTypeName.Grass, TerrainTypeName.Forest, TerrainTypeName.Bedrock })
                {
                    w.pathingData.npcTerrainPathingData.Add(new PathingData.TerrainPathingData { terrainName = terrain, pathingSpeed = 1f, pathingFinalFactor = 1f });
                    w.pathingData.animalTerrainPathingData.Add(new PathingData.TerrainPathingData { terrainName = terrain, pathingSpeed = 1f, pathingFinalFactor = 1f });
                }
                foreach (GuardAwarenessIntensity intensity in Enum.GetValues(typeof(GuardAwarenessIntensity)))
                    w.pathingData.criminalPathingData.Add(new PathingData.CriminalPathingData { guardAwarenessIntensity = intensity, allowedRadiusValue = 1f });
                w.pathingData.npcFloorPathingData.pathingSpeed = 2f;
                w.pathingData.npcFloorPathingData.pathingFinalFactor = 0.5f;
            });
            var template = ScriptableObject.CreateInstance<MountainTypeFilterTemplate>();
            template.baseMountain = MountainType.StoneMountain;
            WorldManager.instance.mountainTypeFilterTemplates[MountainTypeFilterTemplateName.Standard] = template;
        }

        /// <summary>The settings of a new game on a map of the given size, as the new game screens leave them.</summary>
        public static NewGameConfig Config(int seed, int columns, int rows)
        {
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
            NewGameConfig config = Config(1, columns, rows);
            config.waterLevel = config.sandLevel = 0f;
            config.grassLevel = config.forestLevel = 1f;
            WorldManager.instance.InitNewGameData(config);
        }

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

        static Material NewMaterial() => (Material)Activator.CreateInstance(typeof(Material), true);

        /// <summary>A component whose Awake runs after setup has filled its fields.</summary>
        public T Live<T>(Action<T> setup) where T : Component
        {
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
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            return gameObject.AddComponent<T>();
        }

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
