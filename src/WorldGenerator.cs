using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Builds a new world from GenerateWorldData: terrain per cell from Perlin-noise limits per terrain
/// layer, a sea along one side, a river line with bridges and typed mountains. SpawnWorld then puts
/// that world on WorldManager's tilemaps and map data, and the starting scenario and animals are
/// spawned on it.
/// </summary>
public class WorldGenerator : MonoBehaviour
{
    /// <summary>
    /// Colour of one terrain type in the new game map preview.
    /// </summary>
    [Serializable]
    public class TerrainPreviewColor
    {
        public TerrainTypeName terrainTypeName;
        public Color color;
    }

    /// <summary>
    /// The tile one terrain tilemap layer shows in each season. An empty set puts no tile on the
    /// layer.
    /// </summary>
    [Serializable]
    public class SeasonalTerrainTile
    {
        public TileBase springTile;
        public TileBase summerTile;
        public TileBase autumnTile;
        public TileBase winterTile;

        public TileBase GetTileForSeason(SeasonName season)
        {
            switch (season)
            {
                case SeasonName.Spring:
                    return springTile;
                case SeasonName.Summer:
                    return summerTile;
                case SeasonName.Autumn:
                    return autumnTile;
                case SeasonName.Winter:
                    return winterTile;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Smallest and largest perlin zoom (map scale) a new game may use.
    /// </summary>
    [Header("Map settings")]
    public Vector2 minMaxMapScale;
    public List<Vector2Int> allowedMapSizes;
    public int defaultMapSizeIndex;

    [Header("Starting conditions")]
    public StartingConditionsData normalStartingConditions;
    public StartingConditionsData tutorialStartingConditions;

    [Header("Preview")]
    public List<TerrainPreviewColor> previewColors;
    public Color bridgeColor;

    /// <summary>
    /// Water cells the last GenerateWorld planned bridges on; SpawnWorld builds them.
    /// </summary>
    [NonSerialized]
    public List<Vector3Int> toBeSpawnedBridgePositions = new List<Vector3Int>();

    [Header("Spawned on the terrain")]
    public StructureAsset clayRock;
    public StructureAsset treeAsset;
    public StructureAsset wildPlant;
    [Range(0f, 1f)] public float clayRockSpawnDensity = 0.05f;

    [Header("Terrain tiles")]
    public SeasonalTerrainTile bedrockTiles;
    /// <summary>
    /// Bedrock shown once the ground beneath a cell holds no more underground resources.
    /// </summary>
    public SeasonalTerrainTile exhaustedBedrockTiles;
    public SeasonalTerrainTile clayTiles;
    public SeasonalTerrainTile sandTiles;
    public SeasonalTerrainTile waterTiles;
    public SeasonalTerrainTile grassTiles;
    public SeasonalTerrainTile forestTiles;

    /// <summary>
    /// Share of the map, measured from the sea side, over which the land sinks into the sea.
    /// </summary>
    [Header("Sea and river")]
    [Range(0f, 1f)] public float seaWidthPercentage = 0.25f;
    public int riverWidth = 3;
    /// <summary>
    /// How far, in cells, the river may wander sideways from its straight line.
    /// </summary>
    public int riverMeander = 8;

    /// <summary>
    /// Unity's Perlin noise repeats its pattern, so noise origins are drawn within one period.
    /// </summary>
    private const float noisePeriod = 256f;

    /// <summary>
    /// The terrain types under which each terrain tilemap layer (0 bedrock, 1 clay, 2 sand,
    /// 3 water, 4 grass, 5 forest) holds a tile: the ground that the terrain lies on, as the
    /// FloorTile display rules hide each layer below the terrains listed here.
    /// </summary>
    private static readonly TerrainTypeName[] terrainLayerMasks =
    {
        TerrainTypeName.Bedrock | TerrainTypeName.Clay | TerrainTypeName.Grass | TerrainTypeName.Forest | TerrainTypeName.Mountain,
        TerrainTypeName.Clay | TerrainTypeName.Water | TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest,
        TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest,
        TerrainTypeName.Water,
        TerrainTypeName.Grass | TerrainTypeName.Forest,
        TerrainTypeName.Forest
    };

    private static readonly SeasonalTerrainTile noTerrainTile = new SeasonalTerrainTile();

    #region World generation

    /// <summary>
    /// Computes the world described by generateWorldData. terrain holds the TerrainTypeName of
    /// every cell; heightMap holds what rises above the ground there: the MountainType of a
    /// mountain cell, -1 for open ground. Both are indexed [x, y]; NewGameConfig fills rows from
    /// the map width and columns from the map height. The planned bridges are left in
    /// toBeSpawnedBridgePositions. All randomness comes from UnityEngine.Random, so a seeded
    /// generator gives the same world again.
    /// </summary>
    public void GenerateWorld(GenerateWorldData generateWorldData, out int[,] terrain, out int[,] heightMap)
    {
        int sizeX = generateWorldData.rows;
        int sizeY = generateWorldData.columns;
        int[,] terrainMap = new int[sizeX, sizeY];
        int[,] mountainMap = new int[sizeX, sizeY];

        // The map spans 1 / zoom noise units along its longer side, so a larger zoom gives larger
        // features. The shifts move that window over the noise by up to one map width.
        float zoom = Mathf.Clamp(generateWorldData.perlinZoom, minMaxMapScale.x, minMaxMapScale.y);
        float cellsPerNoiseUnit = Mathf.Max(Mathf.Max(sizeX, sizeY) * zoom, 1f);

        for (int layer = 0; layer < generateWorldData.terrainLayers.Count; layer++)
        {
            float[,] heights = GenerateNormalizedNoise(sizeX, sizeY, cellsPerNoiseUnit, generateWorldData.perlinShiftH, generateWorldData.perlinShiftV);
            List<Tuple<float, int>> limits = generateWorldData.GetLimitValues(layer);
            if (layer == 0)
            {
                ApplySea(heights, limits, generateWorldData.seaType);
            }

            int[] intersections = generateWorldData.GetIntersections(layer);
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    // A later layer leaves the terrain types it intersects with untouched.
                    if (intersections != null && Array.IndexOf(intersections, terrainMap[x, y]) >= 0)
                    {
                        continue;
                    }

                    int terrainValue = GetTerrainForHeight(limits, heights[x, y]);
                    // -1 is an undefined filter: the layers below keep the cell.
                    if (terrainValue != -1)
                    {
                        terrainMap[x, y] = terrainValue;
                    }
                }
            }
        }

        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                mountainMap[x, y] = terrainMap[x, y] == (int)TerrainTypeName.Mountain ? (int)generateWorldData.baseMountain : -1;
            }
        }

        // Bridges are planned once every branch is carved, so no later branch floods their ends.
        List<SideType> riverSides = GetRiverSides(generateWorldData.riverType);
        List<Vector2Int> bridgeCentres = new List<Vector2Int>();
        bool[,] riverCells = new bool[sizeX, sizeY];
        foreach (SideType side in riverSides)
        {
            bridgeCentres.Add(CarveRiverBranch(side, terrainMap, mountainMap, riverCells, cellsPerNoiseUnit));
        }
        toBeSpawnedBridgePositions = new List<Vector3Int>();
        for (int i = 0; i < riverSides.Count; i++)
        {
            bool vertical = riverSides[i] == SideType.Bottom || riverSides[i] == SideType.Top;
            PlanBridge(bridgeCentres[i], vertical ? 1 : 0, vertical ? 0 : 1, terrainMap, riverCells);
        }

        AssignMountainTypes(generateWorldData, terrainMap, mountainMap);

        terrain = terrainMap;
        heightMap = mountainMap;
    }

    /// <summary>
    /// Perlin noise over the map window, stretched so the lowest cell is 0 and the highest 1; the
    /// terrain limits are thus shares of the height range.
    /// </summary>
    private float[,] GenerateNormalizedNoise(int sizeX, int sizeY, float cellsPerNoiseUnit, float shiftH, float shiftV)
    {
        float windowX = sizeX / cellsPerNoiseUnit;
        float windowY = sizeY / cellsPerNoiseUnit;
        float originX = UnityEngine.Random.Range(0f, noisePeriod) + shiftH * windowX;
        float originY = UnityEngine.Random.Range(0f, noisePeriod) + shiftV * windowY;

        float[,] heights = new float[sizeX, sizeY];
        float min = float.MaxValue;
        float max = float.MinValue;
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                float value = Mathf.PerlinNoise(originX + x / cellsPerNoiseUnit, originY + y / cellsPerNoiseUnit);
                heights[x, y] = value;
                min = Mathf.Min(min, value);
                max = Mathf.Max(max, value);
            }
        }

        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                heights[x, y] = Mathf.InverseLerp(min, max, heights[x, y]);
            }
        }
        return heights;
    }

    /// <summary>
    /// The limits are in rising order; a cell takes the first one its height does not exceed.
    /// </summary>
    private static int GetTerrainForHeight(List<Tuple<float, int>> limits, float height)
    {
        foreach (Tuple<float, int> limit in limits)
        {
            if (height <= limit.first)
            {
                return limit.second;
            }
        }
        return -1;
    }

    /// <summary>
    /// Sinks the heights towards the sea side down to the middle of the first water band of the
    /// limits, so the sea edge is water and the water and sand limits draw its coast. Limits
    /// without a water band leave the heights as they are.
    /// </summary>
    private void ApplySea(float[,] heights, List<Tuple<float, int>> limits, SideType seaType)
    {
        if (seaType == SideType.None)
        {
            return;
        }

        float seaLevel = -1f;
        float lowerLimit = 0f;
        foreach (Tuple<float, int> limit in limits)
        {
            if (limit.second == (int)TerrainTypeName.Water && limit.first > lowerLimit)
            {
                seaLevel = (lowerLimit + limit.first) * 0.5f;
                break;
            }
            lowerLimit = Mathf.Max(lowerLimit, limit.first);
        }
        if (seaLevel < 0f)
        {
            return;
        }

        int sizeX = heights.GetLength(0);
        int sizeY = heights.GetLength(1);
        bool horizontal = seaType == SideType.Left || seaType == SideType.Right;
        float seaWidth = Mathf.Max((horizontal ? sizeX : sizeY) * seaWidthPercentage, 1f);
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                float distance = DistanceFromSide(seaType, x, y, sizeX, sizeY);
                // Eased share of land: 0 at the sea side, 1 from seaWidth inland.
                float t = Mathf.Clamp01(distance / seaWidth);
                float landShare = t * t * (3f - 2f * t);
                heights[x, y] = Mathf.Lerp(seaLevel, heights[x, y], landShare);
            }
        }
    }

    private static int DistanceFromSide(SideType side, int x, int y, int sizeX, int sizeY)
    {
        switch (side)
        {
            case SideType.Left:
                return x;
            case SideType.Right:
                return sizeX - 1 - x;
            case SideType.Bottom:
                return y;
            case SideType.Top:
                return sizeY - 1 - y;
            default:
                return int.MaxValue;
        }
    }

    /// <summary>
    /// A river line joins the map centre with the sides its LineType draws: a single side, two
    /// sides for corners and straight lines, three for the T shapes (named by the side the stem
    /// points to) and all four for All.
    /// </summary>
    private static List<SideType> GetRiverSides(LineType riverType)
    {
        switch (riverType)
        {
            case LineType.Left:
                return new List<SideType> { SideType.Left };
            case LineType.Right:
                return new List<SideType> { SideType.Right };
            case LineType.Bottom:
                return new List<SideType> { SideType.Bottom };
            case LineType.Top:
                return new List<SideType> { SideType.Top };
            case LineType.RBCorner:
                return new List<SideType> { SideType.Right, SideType.Bottom };
            case LineType.RTCorner:
                return new List<SideType> { SideType.Right, SideType.Top };
            case LineType.LBCorner:
                return new List<SideType> { SideType.Left, SideType.Bottom };
            case LineType.LTCorner:
                return new List<SideType> { SideType.Left, SideType.Top };
            case LineType.TR:
                return new List<SideType> { SideType.Top, SideType.Bottom, SideType.Right };
            case LineType.TB:
                return new List<SideType> { SideType.Left, SideType.Right, SideType.Bottom };
            case LineType.TL:
                return new List<SideType> { SideType.Top, SideType.Bottom, SideType.Left };
            case LineType.TT:
                return new List<SideType> { SideType.Left, SideType.Right, SideType.Top };
            case LineType.Vertical:
                return new List<SideType> { SideType.Top, SideType.Bottom };
            case LineType.Horizontal:
                return new List<SideType> { SideType.Left, SideType.Right };
            case LineType.All:
                return new List<SideType> { SideType.Left, SideType.Right, SideType.Bottom, SideType.Top };
            default:
                return new List<SideType>();
        }
    }

    /// <summary>
    /// Turns a band of riverWidth cells from the map centre to the middle of the side into water,
    /// wandering sideways along Perlin noise. Returns the river's middle cell halfway along,
    /// where a bridge crosses it.
    /// </summary>
    private Vector2Int CarveRiverBranch(SideType side, int[,] terrainMap, int[,] mountainMap, bool[,] riverCells, float cellsPerNoiseUnit)
    {
        int sizeX = terrainMap.GetLength(0);
        int sizeY = terrainMap.GetLength(1);
        int centreX = sizeX / 2;
        int centreY = sizeY / 2;
        // The river runs along (directionX, directionY); its width and drift go across it.
        int directionX = side == SideType.Left ? -1 : side == SideType.Right ? 1 : 0;
        int directionY = side == SideType.Bottom ? -1 : side == SideType.Top ? 1 : 0;
        int acrossX = -directionY;
        int acrossY = directionX;
        int length = directionX > 0 ? sizeX - 1 - centreX : directionX < 0 ? centreX : directionY > 0 ? sizeY - 1 - centreY : centreY;
        int width = Mathf.Max(riverWidth, 1);
        int halfWidth = width / 2;
        float noiseOrigin = UnityEngine.Random.Range(0f, noisePeriod);

        int previousOffset = 0;
        Vector2Int bridgeCentre = new Vector2Int(centreX, centreY);
        for (int step = 0; step <= length; step++)
        {
            // The drift grows from nothing at the centre, so every branch starts where the others
            // do.
            float drift = (Mathf.PerlinNoise(noiseOrigin + step / cellsPerNoiseUnit, noiseOrigin) - 0.5f) * 2f * riverMeander;
            int offset = Mathf.RoundToInt(drift * Mathf.Clamp01(step / (float)Mathf.Max(riverMeander, 1)));
            int alongX = centreX + directionX * step;
            int alongY = centreY + directionY * step;

            // Cells between the last and this offset are filled too, so the river stays joined.
            int from = Mathf.Min(previousOffset, offset) - halfWidth;
            int to = Mathf.Max(previousOffset, offset) + (width - 1 - halfWidth);
            for (int sideways = from; sideways <= to; sideways++)
            {
                Vector2Int cell = new Vector2Int(alongX + acrossX * sideways, alongY + acrossY * sideways);
                if (GridObjectUtils.IsWithinMapBoundaries(cell, sizeX, sizeY))
                {
                    terrainMap[cell.x, cell.y] = (int)TerrainTypeName.Water;
                    mountainMap[cell.x, cell.y] = -1;
                    riverCells[cell.x, cell.y] = true;
                }
            }
            previousOffset = offset;

            if (step == length / 2)
            {
                bridgeCentre = new Vector2Int(alongX + acrossX * offset, alongY + acrossY * offset);
            }
        }

        return bridgeCentre;
    }

    /// <summary>
    /// Plans a bridge over the river cells across the river at start, along (acrossX, acrossY),
    /// when walkable land lies on both ends inside the map. A river crossing a lake or the sea
    /// there gets no bridge.
    /// </summary>
    private void PlanBridge(Vector2Int start, int acrossX, int acrossY, int[,] terrainMap, bool[,] riverCells)
    {
        int sizeX = terrainMap.GetLength(0);
        int sizeY = terrainMap.GetLength(1);
        if (!GridObjectUtils.IsWithinMapBoundaries(start, sizeX, sizeY) || !riverCells[start.x, start.y])
        {
            return;
        }

        List<Vector3Int> bridge = new List<Vector3Int> { new Vector3Int(start.x, start.y, 0) };
        foreach (int sign in new[] { 1, -1 })
        {
            int x = start.x + acrossX * sign;
            int y = start.y + acrossY * sign;
            while (GridObjectUtils.IsWithinMapBoundaries(new Vector2Int(x, y), sizeX, sizeY) && riverCells[x, y])
            {
                bridge.Add(new Vector3Int(x, y, 0));
                x += acrossX * sign;
                y += acrossY * sign;
            }
            // No bridge when it would end beyond the map, in other water or on a mountain.
            if (!GridObjectUtils.IsWithinMapBoundaries(new Vector2Int(x, y), sizeX, sizeY) || terrainMap[x, y] == (int)TerrainTypeName.Water || terrainMap[x, y] == (int)TerrainTypeName.Mountain)
            {
                return;
            }
        }
        toBeSpawnedBridgePositions.AddRange(bridge);
    }

    /// <summary>
    /// Each mountain filter takes its percentage of the mountain cells from the base mountain, in
    /// ellipses of its size range placed on base mountain cells.
    /// </summary>
    private void AssignMountainTypes(GenerateWorldData generateWorldData, int[,] terrainMap, int[,] mountainMap)
    {
        int sizeX = terrainMap.GetLength(0);
        int sizeY = terrainMap.GetLength(1);
        int baseMountain = (int)generateWorldData.baseMountain;
        List<Vector2Int> mountainCells = new List<Vector2Int>();
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                if (terrainMap[x, y] == (int)TerrainTypeName.Mountain)
                {
                    mountainCells.Add(new Vector2Int(x, y));
                }
            }
        }
        if (mountainCells.Count == 0 || generateWorldData.mountains == null)
        {
            return;
        }

        foreach (MountainTypeFilter filter in generateWorldData.mountains)
        {
            int mountainType = (int)filter.mountainType;
            if (mountainType == baseMountain)
            {
                continue;
            }

            int target = Mathf.RoundToInt(filter.percentage * mountainCells.Count);
            int assigned = 0;
            // Every mountain cell may seed one ellipse; filters that cannot reach their share
            // stop there.
            for (int attempt = 0; attempt < mountainCells.Count && assigned < target; attempt++)
            {
                Vector2Int origin = mountainCells[UnityEngine.Random.Range(0, mountainCells.Count)];
                if (mountainMap[origin.x, origin.y] != baseMountain)
                {
                    continue;
                }

                int width = UnityEngine.Random.Range(filter.minMaxEllipseWidth.x, filter.minMaxEllipseWidth.y + 1);
                int height = UnityEngine.Random.Range(filter.minMaxEllipseHeight.x, filter.minMaxEllipseHeight.y + 1);
                GridObjectUtils.DrawEllipseFill(origin, width, height, delegate (Vector2Int cell)
                {
                    if (terrainMap[cell.x, cell.y] == (int)TerrainTypeName.Mountain && mountainMap[cell.x, cell.y] == baseMountain)
                    {
                        mountainMap[cell.x, cell.y] = mountainType;
                        assigned++;
                    }
                    return assigned < target;
                }, sizeX, sizeY);
            }
        }
    }

    #endregion

    #region Spawning

    /// <summary>
    /// Puts a generated world (see GenerateWorld) on WorldManager's map data and terrain tilemaps,
    /// raises its mountains, builds the planned bridges and spawns trees, wild plants and clay
    /// rocks, then sets friction and the map's spawn points.
    /// </summary>
    public void SpawnWorld(int[,] terrain, int[,] heightMap)
    {
        WorldManager worldManager = WorldManager.instance;
        int columns = worldManager.worldColumns;
        int rows = worldManager.worldRows;
        List<SeasonName> seasons = Utils.GetSeasons();

        Dictionary<SeasonName, TileBase[][]> tileBlocks = new Dictionary<SeasonName, TileBase[][]>();
        foreach (SeasonName season in seasons)
        {
            TileBase[][] layers = new TileBase[terrainLayerMasks.Length][];
            for (int layer = 0; layer < layers.Length; layer++)
            {
                layers[layer] = new TileBase[columns * rows];
            }
            tileBlocks.Add(season, layers);
        }

        for (int i = 0; i < columns; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                Vector3Int pos = new Vector3Int(i, j, 0);
                WorldManager.MapData cell = worldManager.mapData[i, j];
                TerrainTypeName terrainType = (TerrainTypeName)terrain[i, j];
                // Cells that no layer defined are clay, as in loaded worlds.
                if (terrainType == TerrainTypeName.Undefined)
                {
                    terrainType = TerrainTypeName.Clay;
                }
                cell.SetTerrainType(terrainType);
                // The mountain type is only read for mountain cells; open ground (-1) passes the
                // first type, which InitializeMiningResource ignores.
                cell.groundTargetable.InitializeMiningResource(terrainType, (MountainType)Mathf.Max(heightMap[i, j], 0));
                cell.InitializeAutoterrainGenerationFields();

                SeasonalTerrainTile[] terrainTiles = GetTerrainTiles(terrainType, pos);
                foreach (SeasonName season in seasons)
                {
                    for (int layer = 0; layer < terrainTiles.Length; layer++)
                    {
                        tileBlocks[season][layer][i + j * columns] = terrainTiles[layer].GetTileForSeason(season);
                    }
                }
            }
        }

        BoundsInt bounds = new BoundsInt(0, 0, 0, columns, rows, 1);
        foreach (SeasonName season in seasons)
        {
            Tilemap[] tilemaps = GetTerrainTilemaps(season);
            for (int layer = 0; layer < tilemaps.Length; layer++)
            {
                tilemaps[layer].SetTilesBlock(bounds, tileBlocks[season][layer]);
            }
        }

        for (int i = 0; i < columns; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                if (worldManager.mapData[i, j].terrainType == TerrainTypeName.Mountain)
                {
                    BuildManager.instance.mountainAssetLibrary[(MountainType)heightMap[i, j]].ConstructObject(new Vector3Int(i, j, 0), 0);
                }
            }
        }

        foreach (Vector3Int bridgePosition in toBeSpawnedBridgePositions)
        {
            if (WorldManager.IsWithinMapBoundaries(bridgePosition) && worldManager.mapData[bridgePosition.x, bridgePosition.y].terrainType == TerrainTypeName.Water)
            {
                BuildManager.instance.floorAssetLibrary[FloorName.WoodenBridge].CreateInstanceOf(bridgePosition);
            }
        }

        SpawnVegetation(columns, rows);
        SpawnClayRocks();

        for (int i = 0; i < columns; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                worldManager.ReevaluateFriction(new Vector3Int(i, j, 0));
            }
        }

        worldManager.spawnPoints = FindSpawnPoints(columns, rows);
    }

    /// <summary>
    /// Forest and grass (plains) cells get a tree by the terrain generation data's tree density,
    /// otherwise a wild plant by its non-tree vegetation density.
    /// </summary>
    private void SpawnVegetation(int columns, int rows)
    {
        TerrainGenerationData terrainGenerationData = WorldManager.instance.terrainGenerationData;
        for (int i = 0; i < columns; i++)
        {
            for (int j = 0; j < rows; j++)
            {
                WorldManager.MapData cell = WorldManager.instance.mapData[i, j];
                if (cell.HasAnyBuildable())
                {
                    continue;
                }

                float treeDensity;
                float plantDensity;
                if (cell.terrainType == TerrainTypeName.Forest)
                {
                    treeDensity = terrainGenerationData.forestTreeSpawnDensity;
                    plantDensity = terrainGenerationData.forestNonTreeVegetationDensity;
                }
                else if (cell.terrainType == TerrainTypeName.Grass)
                {
                    treeDensity = terrainGenerationData.plainsTreeSpawnDensity;
                    plantDensity = terrainGenerationData.plainsNonTreeVegetationDensity;
                }
                else
                {
                    continue;
                }

                Vector3Int pos = new Vector3Int(i, j, 0);
                if (MathUtils.RollChance(treeDensity))
                {
                    TreeAsset tree = PickTree();
                    if (tree != null)
                    {
                        StructureBehavior.TreeBehavior treeBehavior = treeAsset.CreateInstanceOf(pos, new List<Vector3Int> { pos }).GetStructureBehavior() as StructureBehavior.TreeBehavior;
                        treeBehavior.SetTreeTypeAndGrowthLvl(tree.treeName, true, UnityEngine.Random.Range(0, tree.fullGrownLvl + 1));
                    }
                }
                else if (MathUtils.RollChance(plantDensity))
                {
                    CropAsset crop = PickWildCrop();
                    if (crop != null)
                    {
                        StructureBehavior.PlantBehavior plantBehavior = wildPlant.CreateInstanceOf(pos, new List<Vector3Int> { pos }).GetStructureBehavior() as StructureBehavior.PlantBehavior;
                        plantBehavior.SetPlantTypeAndGrowthLevel(crop.cropName, UnityEngine.Random.Range(0, crop.maxGrowthLvl + 1));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tree types are picked with the weights they spread with.
    /// </summary>
    private static TreeAsset PickTree()
    {
        List<TreeAsset> trees = new List<TreeAsset>(BuildManager.instance.treesLibrary.Values);
        List<float> weights = trees.ConvertAll(tree => tree.relativeSpreadChance);
        int index = PickWeighted(weights);
        return index >= 0 ? trees[index] : null;
    }

    /// <summary>
    /// Wild crop types are picked with the weights they spread with.
    /// </summary>
    private static CropAsset PickWildCrop()
    {
        List<CropAsset> crops = new List<CropAsset>();
        foreach (CropAsset crop in BuildManager.instance.cropsLibrary.Values)
        {
            if (crop.isWild)
            {
                crops.Add(crop);
            }
        }
        List<float> weights = crops.ConvertAll(crop => crop.relativeSpreadChance);
        int index = PickWeighted(weights);
        return index >= 0 ? crops[index] : null;
    }

    /// <summary>
    /// Index picked with probability proportional to its weight, or -1 when no weight is above 0.
    /// </summary>
    private static int PickWeighted(List<float> weights)
    {
        float total = 0f;
        foreach (float weight in weights)
        {
            total += Mathf.Max(weight, 0f);
        }
        if (total <= 0f)
        {
            return -1;
        }

        float roll = UnityEngine.Random.Range(0f, total);
        float accumulated = 0f;
        for (int i = 0; i < weights.Count; i++)
        {
            accumulated += Mathf.Max(weights[i], 0f);
            if (accumulated > roll)
            {
                return i;
            }
        }
        return weights.Count - 1;
    }

    /// <summary>
    /// Clay rocks are rolled on the locations WorldManager later keeps spawning clay rocks on.
    /// </summary>
    private void SpawnClayRocks()
    {
        List<WorldManager.MapData> clayLocations = new List<WorldManager.MapData>(WorldManager.instance.cachedClayLocations);
        foreach (WorldManager.MapData cell in clayLocations)
        {
            if (cell.structure == null && !cell.HasAnyBuildable() && MathUtils.RollChance(clayRockSpawnDensity))
            {
                Vector3Int pos = cell.locationTargetable.GetPosInGrid();
                clayRock.CreateInstanceOf(pos, new List<Vector3Int> { pos });
            }
        }
    }

    /// <summary>
    /// One spawn point per side: the walkable edge cell nearest the middle of the side. A map
    /// without a walkable edge spawns in its centre.
    /// </summary>
    private List<Vector3Int> FindSpawnPoints(int columns, int rows)
    {
        List<Vector3Int> spawnPoints = new List<Vector3Int>();
        foreach (SideType side in new[] { SideType.Left, SideType.Right, SideType.Bottom, SideType.Top })
        {
            bool vertical = side == SideType.Left || side == SideType.Right;
            int sideLength = vertical ? rows : columns;
            int middle = sideLength / 2;
            for (int distance = 0; distance <= sideLength / 2; distance++)
            {
                Vector3Int? found = null;
                foreach (int along in new[] { middle + distance, middle - distance })
                {
                    Vector3Int pos = GetSideCell(side, along, columns, rows);
                    if (along >= 0 && along < sideLength && WorldManager.instance.mapData[pos.x, pos.y].IsNPCWalkable())
                    {
                        found = pos;
                        break;
                    }
                }
                if (found.HasValue)
                {
                    spawnPoints.Add(found.Value);
                    break;
                }
            }
        }

        if (spawnPoints.Count == 0)
        {
            spawnPoints.Add(new Vector3Int(columns / 2, rows / 2, 0));
        }
        return spawnPoints;
    }

    private static Vector3Int GetSideCell(SideType side, int along, int columns, int rows)
    {
        switch (side)
        {
            case SideType.Left:
                return new Vector3Int(0, along, 0);
            case SideType.Right:
                return new Vector3Int(columns - 1, along, 0);
            case SideType.Bottom:
                return new Vector3Int(along, 0, 0);
            default:
                return new Vector3Int(along, rows - 1, 0);
        }
    }

    /// <summary>
    /// Spawns the starting herds: the map-size herd cap shared among the wild species active this
    /// season as their average herds on the map share it, each herd in its preferred biome. The
    /// tutorial starts without carnivores.
    /// </summary>
    public void GenerateAnimals(GameMode gameMode)
    {
        AnimalManager animalManager = AnimalManager.instance;
        AnimalData animalData = animalManager.animalData;
        if (animalData.maxHeardsOnMap <= 0)
        {
            return;
        }

        int maxHerds = animalManager.GetMaxHerdsOnMapByMapSize();
        SeasonName season = GameManager.instance.GetCurrentSeasonName();
        foreach (AnimalName animalName in animalManager.GetAllActiveAnimalTypes())
        {
            AnimalData.Data spawnData = animalData.spawnData[(int)animalName];
            AnimalAsset animalAsset = animalManager.GetAnimalAsset(animalName);
            if (spawnData.temporaryIngore || spawnData.GetSpawnOneHerdPerMinutes() == 0 || (season & animalAsset.GetActiveSeasons()) == 0)
            {
                continue;
            }
            if (gameMode == GameMode.Tutorial && animalAsset.carnivore)
            {
                continue;
            }

            int herds = Mathf.RoundToInt(spawnData.averageHerdsOnMap * maxHerds / animalData.maxHeardsOnMap);
            if (herds <= 0)
            {
                continue;
            }

            List<Vector3Int> spawnCells = GetAnimalSpawnCells(animalAsset.preferredBiome);
            if (spawnCells.Count == 0)
            {
                continue;
            }
            for (int i = 0; i < herds; i++)
            {
                Herd herd = animalManager.GenerateHerd(spawnData);
                animalManager.SpawnHerdImmediate(herd, spawnCells[UnityEngine.Random.Range(0, spawnCells.Count)]);
            }
        }
    }

    /// <summary>
    /// Animal-walkable cells of the biome, or every animal-walkable cell when the map lacks it.
    /// </summary>
    private static List<Vector3Int> GetAnimalSpawnCells(TerrainTypeName biome)
    {
        WorldManager worldManager = WorldManager.instance;
        List<Vector3Int> biomeCells = new List<Vector3Int>();
        List<Vector3Int> walkableCells = new List<Vector3Int>();
        for (int i = 0; i < worldManager.worldColumns; i++)
        {
            for (int j = 0; j < worldManager.worldRows; j++)
            {
                WorldManager.MapData cell = worldManager.mapData[i, j];
                if (!cell.IsAnimalWalkable())
                {
                    continue;
                }
                walkableCells.Add(new Vector3Int(i, j, 0));
                if ((cell.terrainType & biome) != 0)
                {
                    biomeCells.Add(new Vector3Int(i, j, 0));
                }
            }
        }
        return biomeCells.Count > 0 ? biomeCells : walkableCells;
    }

    #endregion

    #region Starting scenario

    /// <summary>
    /// Tutorial start: the ruling family and the tutorial starting families at the camp.
    /// </summary>
    public void LoadTutorial()
    {
        List<WorldOrganization> startingFamilies = new List<WorldOrganization>();
        foreach (StartingConditionsData.FamilySpawnInfo familySpawnInfo in tutorialStartingConditions.startingFamilies)
        {
            int size = UnityEngine.Random.Range(familySpawnInfo.minMaxRandomFamilySize.x, familySpawnInfo.minMaxRandomFamilySize.y + 1);
            startingFamilies.Add(GenerateStartingFamily(size, familySpawnInfo.profession.professionName, familySpawnInfo.withAnimalsIfApplicable));
        }
        LoadStartingScenario(tutorialStartingConditions, startingFamilies);
    }

    /// <summary>
    /// Standard start: the ruling family and the families chosen for the new game, with the
    /// professions and sizes of the game config and the animals of the matching standard starting
    /// family.
    /// </summary>
    public void LoadStandard()
    {
        NewGameConfig config = LoadingManager.instance.lastGameConfig;
        List<WorldOrganization> startingFamilies = new List<WorldOrganization>();
        for (int i = 0; i < config.startingFamilyChosenProfession.Count; i++)
        {
            // The chosen size counts from 1 (single) to 4 (with grandchildren), 0 asks for no
            // family; the generic spawn size counts from 0 (single).
            if (config.startingFamilyChosenSize[i] == 0)
                continue;
            bool withAnimals = i < normalStartingConditions.startingFamilies.Count && normalStartingConditions.startingFamilies[i].withAnimalsIfApplicable;
            startingFamilies.Add(GenerateStartingFamily(config.startingFamilyChosenSize[i] - 1, config.startingFamilyChosenProfession[i], withAnimals));
        }
        LoadStartingScenario(normalStartingConditions, startingFamilies);
    }

    private static WorldOrganization GenerateStartingFamily(int size, NPCProfessionName profession, bool withAnimals)
    {
        OrganizationTemplateData organizationTemplateData = new OrganizationTemplateData();
        organizationTemplateData.RandomizeDefaultValuesForGenericSpawn(size, false);
        return NPCManager.instance.GenerateDefinedFamilyBusiness(organizationTemplateData, profession, withAnimals);
    }

    /// <summary>
    /// Makes camp at the walkable cell nearest the map centre, spawns the ruling family and the
    /// starting families there with their first supplies, generates the noble houses and drops
    /// the starting warehouse resources on the ruling family's warehouse at the camp.
    /// </summary>
    private void LoadStartingScenario(StartingConditionsData startingConditions, List<WorldOrganization> startingFamilies)
    {
        WorldManager worldManager = WorldManager.instance;
        Vector3Int campFirePoint = new Vector3Int(worldManager.worldColumns / 2, worldManager.worldRows / 2, 0);
        GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(campFirePoint.x, campFirePoint.y), delegate (Vector3Int pos)
        {
            campFirePoint = pos;
            return false;
        });
        worldManager.campFirePoint = campFirePoint;

        // The clergy family, empty until members are enlisted, is there before anyone spawns: a
        // family's first market update reads it.
        NPCManager.instance.SpawnFamilyImmediate(NPCManager.instance.GenerateClergyFamily(), campFirePoint);
        WorldOrganization rulingFamily = LoadingManager.instance.GenerateRulingFamily();
        ActiveOrganization rulingActiveOrganization = NPCManager.instance.SpawnFamilyImmediate(rulingFamily, campFirePoint);
        int people = rulingFamily.GetMembers().Count;

        foreach (WorldOrganization family in startingFamilies)
        {
            NPCManager.instance.SpawnFamilyImmediate(family, campFirePoint);
            NPCManager.instance.CreateFirstTimeSpawnResourcesForOrganization(family);
            family.SetOrganizationOwner(OrganizationOwner.Settlement);
            people += family.GetMembers().Count;
        }
        int families = startingFamilies.Count + 1;

        int nobleHouses = UnityEngine.Random.Range(startingConditions.minMaxRandomAmountOfNobleHousesGenerated.x, startingConditions.minMaxRandomAmountOfNobleHousesGenerated.y + 1);
        for (int i = 0; i < nobleHouses; i++)
        {
            NPCManager.instance.GenerateRandomNobleHouse(
                UnityEngine.Random.Range(startingConditions.minMaxRandomNobleHouseSize.x, startingConditions.minMaxRandomNobleHouseSize.y + 1),
                UnityEngine.Random.Range(startingConditions.minMaxRandomStartingNobleProfession.x, startingConditions.minMaxRandomStartingNobleProfession.y + 1));
        }

        // Fixed amounts plus amounts per person and per family of everyone starting here, scaled
        // by the starting supplies difficulty.
        float factor = GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.StartingSupplies);
        Dictionary<ResourceName, int> supplies = new Dictionary<ResourceName, int>();
        AddSupplies(supplies, startingConditions.startingWarehouseResources, factor);
        AddSupplies(supplies, startingConditions.startingWarehouseResourcesPerPerson, factor * people);
        AddSupplies(supplies, startingConditions.startingWarehouseResourcesPerFamily, factor * families);

        List<ResourceCostTuple> resourcesToDrop = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> supply in supplies)
        {
            if (supply.Value > 0)
            {
                resourcesToDrop.Add(new ResourceCostTuple(supply.Key, supply.Value));
            }
        }
        // The camp is the ruling family's warehouse (the tutorial's first steps show it, and the
        // game warns while no warehouse is left): its 25 walkable cells nearest the camp fire.
        List<Vector3Int> warehouseTiles = new List<Vector3Int>();
        GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(campFirePoint.x, campFirePoint.y), delegate (Vector3Int pos)
        {
            warehouseTiles.Add(pos);
            return warehouseTiles.Count < 25;
        });
        ZoneAsset warehouse = BuildManager.instance.zoneAssetLibrary[ZoneName.Warehouse];
        Zone warehouseZone = new Zone(BuildManager.instance.zoneDB.GetNewID(), warehouse.GetName(), warehouse, warehouseTiles);
        warehouseZone.InitData();
        warehouseZone.AfterLoadingFinished().MoveNext();
        BuildManager.instance.zoneDB.AddToDB(warehouseZone.GetNumID(), warehouseZone);
        EconomyManager.instance.DropTrashpile(resourcesToDrop, null, campFirePoint, rulingActiveOrganization);
    }

    private static void AddSupplies(Dictionary<ResourceName, int> supplies, List<ResourceLinkWithAmount> resources, float multiplier)
    {
        foreach (ResourceLinkWithAmount resource in resources)
        {
            supplies.TryGetValue(resource.resource.resourceName, out int amount);
            supplies[resource.resource.resourceName] = amount + Mathf.RoundToInt(resource.amount * multiplier);
        }
    }

    #endregion

    #region Terrain tiles

    /// <summary>
    /// The tile of each terrain tilemap layer (0 bedrock, 1 clay, 2 sand, 3 water, 4 grass,
    /// 5 forest) for a cell of terrainType at pos. Layers the terrain does not lie on get an empty
    /// set, and the bedrock of ground whose underground resources are used up shows as exhausted.
    /// </summary>
    public SeasonalTerrainTile[] GetTerrainTiles(TerrainTypeName terrainType, Vector3Int pos)
    {
        SeasonalTerrainTile[] layerTiles =
        {
            WorldManager.instance.mapData[pos.x, pos.y].groundTargetable.HasUndergroundResources() ? bedrockTiles : exhaustedBedrockTiles,
            clayTiles,
            sandTiles,
            waterTiles,
            grassTiles,
            forestTiles
        };

        SeasonalTerrainTile[] terrainTiles = new SeasonalTerrainTile[terrainLayerMasks.Length];
        for (int layer = 0; layer < terrainLayerMasks.Length; layer++)
        {
            terrainTiles[layer] = (terrainLayerMasks[layer] & terrainType) != 0 ? layerTiles[layer] : noTerrainTile;
        }
        return terrainTiles;
    }

    private static Tilemap[] GetTerrainTilemaps(SeasonName season)
    {
        WorldManager worldManager = WorldManager.instance;
        return new[]
        {
            worldManager.bedrockTilemap[season],
            worldManager.clayTilemap[season],
            worldManager.sandTilemap[season],
            worldManager.waterTilemap[season],
            worldManager.grassTilemap[season],
            worldManager.forestTilemap[season]
        };
    }

    /// <summary>
    /// Changes the terrain of one cell: its map data, its tiles in every season, its friction,
    /// and tells the terrain and world change listeners. Terraforming to the terrain a cell
    /// already has changes nothing.
    /// </summary>
    public static void Terraform(TerrainTypeName terrainType, Vector3Int pos)
    {
        WorldManager worldManager = WorldManager.instance;
        WorldManager.MapData cell = worldManager.mapData[pos.x, pos.y];
        TerrainTypeName oldTerrainType = cell.terrainType;
        if (oldTerrainType == terrainType)
        {
            return;
        }

        cell.SetTerrainType(terrainType);
        UpdateTerrainTilemaps(pos, terrainType);
        worldManager.terrainChangedEvent.Invoke(pos, oldTerrainType, terrainType);
        if (worldManager.ReevaluateFriction(pos))
        {
            worldManager.InvokeWorldHasChanged(new List<Vector3Int> { pos }, "Terraform changed friction");
        }
    }

    /// <summary>
    /// Puts the terrain tiles of terrainType at pos on the terrain tilemaps of every season; the
    /// tiles then refresh their neighbours.
    /// </summary>
    public static void UpdateTerrainTilemaps(Vector3Int pos, TerrainTypeName terrainType)
    {
        SeasonalTerrainTile[] terrainTiles = WorldManager.instance.worldGenerator.GetTerrainTiles(terrainType, pos);
        foreach (SeasonName season in Utils.GetSeasons())
        {
            Tilemap[] tilemaps = GetTerrainTilemaps(season);
            for (int layer = 0; layer < tilemaps.Length; layer++)
            {
                tilemaps[layer].SetTile(pos, terrainTiles[layer].GetTileForSeason(season));
            }
        }
    }

    #endregion
}
