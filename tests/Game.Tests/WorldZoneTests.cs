/*
 * Tests zone drawing as the player does it, with real input actions. Each test builds a fresh
 * WorldScene in a using block, generates a 32 x 32 grass world, gets a player, picks a zone or
 * template and drags over cells. The checks then read each cell's zone from the world map, the
 * build manager's zones tilemap and zone list, and the world's warehouse zones. Tests in the same
 * xUnit collection do not run in parallel, which keeps the shared static manager instances apart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class WorldZoneTests
    {
        /// <summary>
        /// Returns null for a cell with no zone.
        /// </summary>
        static Zone ZoneAt(int x, int y) => WorldManager.instance.mapData[x, y].zone;

        [Fact]
        public void ZoneDrawnWithTheZoneToolIsSplitAndRemovedByErasingItsCells()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            ZoneAsset warehouse = WorldScene.Zone(ZoneName.Warehouse);

            player.SetBuildSelection(warehouse);
            WorldScene.Drag(new Vector3Int(3, 3, 0), new Vector3Int(7, 5, 0));
            Zone zone = ZoneAt(3, 3);
            Assert.NotNull(zone);
            // The drag from (3,3) to (7,5) covers a rectangle of 5 columns by 3 rows, which is 15
            // cells.
            Assert.Equal(15, zone.GetZoneTiles().Count);
            Assert.Same(zone, ZoneAt(7, 5));
            Assert.Equal(warehouse.zoneTile, BuildManager.instance.zonesTilemap.GetTile(new Vector3Int(5, 4, 0)));
            Assert.Single(BuildManager.instance.zoneDB.GetAllItems());
            Assert.Equal(new[] { zone }, WorldManager.instance.GetWarehouseZones());

            // Erasing the middle column leaves two zones.
            player.mainInputActions.Building.DeleteMode.Trigger(1f);
            // Erasing column 5 from row 3 to row 5 removes 3 cells and leaves columns 3..4 and
            // 6..7, each 2 x 3 = 6 cells.
            WorldScene.Drag(new Vector3Int(5, 3, 0), new Vector3Int(5, 5, 0));
            Assert.Null(ZoneAt(5, 4));
            Assert.Null(BuildManager.instance.zonesTilemap.GetTile(new Vector3Int(5, 4, 0)));
            Assert.Equal(2, BuildManager.instance.zoneDB.GetAllItems().Count);
            Assert.NotSame(ZoneAt(3, 3), ZoneAt(7, 5));
            Assert.Equal(6, ZoneAt(7, 5).GetZoneTiles().Count);
            Assert.Equal(2, WorldManager.instance.GetWarehouseZones().Count);

            // Erasing all of one removes it.
            var removed = new List<Zone>();
            BuildManager.instance.zoneRemovedEvent.AddListener(removed.Add);
            // Columns 6..7 over rows 3..5 are exactly the right-hand zone's 6 cells, so the zone
            // is removed and the event fires once.
            WorldScene.Drag(new Vector3Int(6, 3, 0), new Vector3Int(7, 5, 0));
            Assert.Null(ZoneAt(7, 5));
            Assert.Single(BuildManager.instance.zoneDB.GetAllItems());
            Assert.Single(removed);
            Assert.Equal(new[] { ZoneAt(3, 3) }, WorldManager.instance.GetWarehouseZones());
        }

        [Fact]
        public void ZoneDrawnNextToTheSelectedOneExtendsItAndOneDrawnOverAnotherTakesItsCells()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            player.SetBuildSelection(WorldScene.Zone(ZoneName.Warehouse));
            // A 2 x 2 zone, which becomes the selected zone.
            WorldScene.Drag(new Vector3Int(3, 3, 0), new Vector3Int(4, 4, 0));
            Zone warehouse = ZoneAt(3, 3);
            Assert.Same(warehouse, player.GetZoneSelection());

            // Beside the selected zone: its cells grow.
            WorldScene.Drag(new Vector3Int(5, 3, 0), new Vector3Int(5, 4, 0));
            Assert.Same(warehouse, ZoneAt(5, 4));
            Assert.Equal(6, warehouse.GetZoneTiles().Count);

            // Apart from it: a new zone, now the selected one.
            WorldScene.Drag(new Vector3Int(10, 3, 0), new Vector3Int(10, 3, 0));
            Zone second = ZoneAt(10, 3);
            Assert.NotSame(warehouse, second);
            Assert.Same(second, player.GetZoneSelection());

            // Another kind of zone drawn over the first takes the cells it covers.
            player.SetBuildSelection(WorldScene.Zone(ZoneName.Library));
            // The library takes 2 of the warehouse's 6 cells, leaving 4.
            WorldScene.Drag(new Vector3Int(3, 3, 0), new Vector3Int(3, 4, 0));
            Assert.Equal(ZoneName.Library, ZoneAt(3, 3).GetZoneAsset().zoneName);
            Assert.Same(warehouse, ZoneAt(4, 3));
            Assert.Equal(4, warehouse.GetZoneTiles().Count);
        }
    

        [Fact]
        public void TemplateSavedFromAZoneBuildsTheZoneAndItsBlueprintsWhereItIsPlaced()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            ZoneAsset warehouse = WorldScene.Zone(ZoneName.Warehouse);
            BuildManager.instance.zoneAssetLibrary[ZoneName.Warehouse] = warehouse;
            WallAsset wall = scene.Wall();
            BuildManager.instance.buildableAssets.Add(wall);
            player.SetBuildSelection(warehouse);
            // A 3 x 3 zone at (3..5, 3..5); the wall blueprint at (4,5) lies in its top row.
            WorldScene.Drag(new Vector3Int(3, 3, 0), new Vector3Int(5, 5, 0));
            BlueprintManager.instance.TrySpawnBlueprints(wall, new List<Vector3Int> { new Vector3Int(4, 5, 0) });

            var template = new BuildableTemplateAsset(ZoneAt(3, 3), "Store", true, false);
            player.SetBuildSelection(template);
            // Placed by its middle: the 3 x 3 zone covers 19..21.
            WorldScene.Drag(new Vector3Int(20, 20, 0), new Vector3Int(20, 20, 0));
            Zone copy = ZoneAt(19, 19);
            Assert.Equal(warehouse, copy.GetZoneAsset());
            Assert.Equal(9, copy.GetZoneTiles().Count);
            Assert.Same(copy, ZoneAt(21, 21));
            // The wall sits at offset (1,2) from the zone's corner (3,3), so with the copy's
            // corner at (19,19) it lands at (20,21).
            Assert.Equal(wall, WorldManager.instance.mapData[20, 21].wallBlueprint.GetBuildableObjectAsset());
            Assert.Contains(WorldManager.instance.mapData[20, 21].wallBlueprint, copy.GetTargetables());
        }
    }
}
