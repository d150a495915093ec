/*
 * Generates 48 by 32 worlds from a seed through WorldManager.InitNewGameData, with the sea on the
 * left side and a river toward the top. For every cell it checks that the terrain, the walls, the
 * walkability and the tiles agree. NewWorld copies the terrain types into an array before its
 * scene is disposed, so whole worlds can be compared by seed. A second test lays a clay overlay
 * and compares the clay cells with the world's cached clay locations.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class WorldGenerationTests
    {
        static TerrainTypeName[,] NewWorld(int seed)
        {
            using var scene = new WorldScene();
            // The arguments are the seed, the column count and the row count, as the world size
            // assert below confirms.
            NewGameConfig config = WorldScene.Config(seed, 48, 32);
            config.seaType = SideType.Left;
            config.riverType = LineType.Top;
            WorldManager.instance.InitNewGameData(config);
            WorldManager world = WorldManager.instance;
            Assert.Equal(new Vector2Int(48, 32), world.GetWorldSize());

            // The array is indexed [column, row], like mapData. Its enum values are copied out, so
            // it stays valid after the scene is disposed.
            var terrain = new TerrainTypeName[world.worldColumns, world.worldRows];
            for (int x = 0; x < world.worldColumns; x++)
            {
                for (int y = 0; y < world.worldRows; y++)
                {
                    WorldManager.MapData cell = world.mapData[x, y];
                    terrain[x, y] = cell.terrainType;
                    // Mountains are raised as walls; the rest of the land can be walked on.
                    Assert.Equal(cell.terrainType == TerrainTypeName.Mountain, cell.wall != null);
                    bool land = cell.terrainType != TerrainTypeName.Water && cell.terrainType != TerrainTypeName.Mountain;
                    // Water and mountain cells can be walked on only when a floor lies on them, as
                    // the bridge does over the river.
                    Assert.Equal(land || cell.floor != null, cell.IsNPCWalkable());
                    // Each terrain shows its own tile on its tilemap.
                    var pos = new Vector3Int(x, y, 0);
                    // Each equality holds both ways: a cell shows the water tile in the summer
                    // tilemap exactly when it is water. The next line checks forest in the same
                    // way, using the winter tilemap.
                    Assert.Equal(cell.terrainType == TerrainTypeName.Water, world.waterTilemap[SeasonName.Summer].GetTile(pos) == scene.terrainTiles[TerrainTypeName.Water]);
                    Assert.Equal(cell.terrainType == TerrainTypeName.Forest, world.forestTilemap[SeasonName.Winter].GetTile(pos) == scene.terrainTiles[TerrainTypeName.Forest]);
                }
            }

            // The sea lies along the left side, the river runs from the centre to the top, and a
            // wooden bridge crosses it.
            for (int y = 0; y < world.worldRows; y++)
                Assert.Equal(TerrainTypeName.Water, terrain[0, y]);
            // (24,16) is the centre of a 48 × 32 world.
            Assert.Equal(TerrainTypeName.Water, terrain[24, 16]);
            // On the top row (y = 31) only one of these odd columns around the middle needs to be
            // water, so the river's exact path at the edge is left open.
            Assert.Contains(TerrainTypeName.Water, new[] { 15, 17, 19, 21, 23, 25, 27, 29, 31, 33 }.Select(x => terrain[x, 31]));
            Assert.Contains(BuildManager.instance.floorDB.GetAllItems(), floor => floor.GetFloorAsset().floorName == FloorName.WoodenBridge);
            return terrain;
        }

        [Fact]
        public void NewWorldOfASeedHasTheTerrainOfItsSettingsAndComesBackTheSame()
        {
            TerrainTypeName[,] first = NewWorld(7);
            // Assert.Equal compares the two-dimensional arrays cell by cell: the same seed gives
            // the same world, and seed 8 must give a different one.
            Assert.Equal(first, NewWorld(7));
            Assert.NotEqual(first, NewWorld(8));
        }

        [Fact]
        public void ClayRocksOfANewWorldAreRolledOnItsClayCells()
        {
            using var scene = new WorldScene();
            NewGameConfig config = WorldScene.Config(7, 48, 32);
            // The new game's world editor lays clay over half the land.
            config.overlayTerrainType = TerrainTypeName.Clay;
            config.overlayTerrainIntensity = 0.5f;
            WorldManager.instance.InitNewGameData(config);
            // Cast flattens the two-dimensional mapData into one sequence of cells.
            var clay = WorldManager.instance.mapData.Cast<WorldManager.MapData>().Where(cell => cell.terrainType == TerrainTypeName.Clay).ToList();
            Assert.NotEmpty(clay);
            // Both sides are compared as sets, so the order of the cache does not matter.
            Assert.Equal(clay.ToHashSet(), WorldManager.instance.cachedClayLocations.ToHashSet());
        }
    }
}
