/*
 * Tests of the build tools on a fresh 32 by 32 grass world that a WorldScene sets up and disposes
 * at the end of each test. Each test selects an asset through the PlayerManager and drags over
 * cells with WorldScene.Drag. It then reads the results back from the map cells, the blueprint
 * database, the built-object databases and the tilemaps. Construct plays a builder's whole job on
 * one blueprint, so a test can check the state after construction without running any builders.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Every class in this collection works on the same WorldManager, BlueprintManager and
    /// BuildManager instances, and xUnit never runs tests of one collection in parallel, so the
    /// tests cannot disturb each other's world.
    /// </summary>
    [Collection("Game singletons")]
    public class WorldBuildTests
    {
        /// <summary>
        /// Reads the map of whichever world was built last, so it is only valid after
        /// NewGrassWorld. The x and y match the x and y of the Vector3Int positions passed to Drag.
        /// </summary>
        static WorldManager.MapData Cell(int x, int y) => WorldManager.instance.mapData[x, y];

        /// <summary>
        /// A builder's work on a blueprint: it starts, the resources of its cost are brought in,
        /// the work is done and the resources are used up.
        /// </summary>
        static void Construct(Blueprint blueprint)
        {
            // The cast needs the blueprint's inventory to be an Inventory; any other type throws
            // InvalidCastException here.
            var inventory = (Inventory)blueprint.GetInventory();
            blueprint.StartProgress();
            // Exactly the cost is added, so the reservation below can be met in full and nothing
            // is left over.
            inventory.AddResources(blueprint.GetResourceCost());
            blueprint.FinishedBuildProgress();
            // The cost is reserved and then spent, which leaves the inventory holding none of the
            // resources that were brought in.
            inventory.SpendResources(inventory.ReserveResources(blueprint.GetResourceCost(), null));
        }

        [Fact]
        public void WallDrawnWithTheWallToolIsBuiltWhenItsConstructionIsDone()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            WallAsset wallAsset = scene.Wall();

            player.SetBuildSelection(wallAsset);
            WorldScene.Drag(new Vector3Int(5, 5, 0), new Vector3Int(8, 7, 0));

            // The outline of the rectangle is planned; its inside and the cells around stay free.
            List<Blueprint> blueprints = BlueprintManager.instance.blueprintDB.GetAllItems();
            // The drag spans columns 5 to 8 and rows 5 to 7, which is 4 × 3 = 12 cells. The only
            // inner cells are (6,6) and (7,6), so the outline is 12 − 2 = 10 wall blueprints.
            Assert.Equal(10, blueprints.Count);
            Assert.NotNull(Cell(5, 5).wallBlueprint);
            Assert.NotNull(Cell(8, 6).wallBlueprint);
            Assert.Null(Cell(6, 6).wallBlueprint);
            // A cell holding only a planned wall can still be walked on.
            Assert.True(Cell(5, 5).IsNPCWalkable());

            Blueprint corner = Cell(5, 5).wallBlueprint;
            Assert.True(corner.ConstructionIsAllowed());
            corner.StartProgress();
            // Work in progress blocks the way.
            Assert.False(Cell(5, 5).IsNPCWalkable());
            // Construct calls StartProgress again, after the call above has already started the
            // work.
            Construct(corner);

            // Finishing the work removes the blueprint from the cell, puts a wall of the same
            // asset in its place and leaves the cell blocked.
            Assert.Null(Cell(5, 5).wallBlueprint);
            Assert.Equal(wallAsset, Cell(5, 5).wall.GetWallAsset());
            Assert.False(Cell(5, 5).IsNPCWalkable());
            Assert.Equal(wallAsset.wallTile, BuildManager.instance.wallsTilemap.GetTile(new Vector3Int(5, 5, 0)));
            // Only the corner was built, so 10 − 1 = 9 blueprints are still waiting and the wall
            // database holds the one new wall.
            Assert.Equal(9, BlueprintManager.instance.blueprintDB.GetAllItems().Count);
            Assert.Single(BuildManager.instance.wallDB.GetAllItems());
        }
    

        [Fact]
        public void FloorDraggedWithTheFloorToolCoversTheRectangleAndDeleteModeTakesACellBack()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            FloorAsset floorAsset = scene.Floor();

            player.SetBuildSelection(floorAsset);
            WorldScene.Drag(new Vector3Int(2, 2, 0), new Vector3Int(4, 3, 0));
            // Floors fill the whole dragged rectangle, not only its outline: columns 2 to 4 by
            // rows 2 to 3 is 3 × 2 = 6 blueprints.
            Assert.Equal(6, BlueprintManager.instance.blueprintDB.GetAllItems().Count);
            Assert.NotNull(Cell(3, 3).floorBlueprint);

            // Holding delete, a click takes the blueprint under the cursor away.
            player.mainInputActions.Building.DeleteMode.Trigger(1f);
            WorldScene.Drag(new Vector3Int(3, 3, 0), new Vector3Int(3, 3, 0));
            // Setting the value back to 0 releases delete mode, so the input is no longer held.
            player.mainInputActions.Building.DeleteMode.Trigger(0f);
            Assert.Null(Cell(3, 3).floorBlueprint);
            // Only the clicked cell's blueprint is taken away, leaving 6 − 1 = 5.
            Assert.Equal(5, BlueprintManager.instance.blueprintDB.GetAllItems().Count);

            Construct(Cell(2, 2).floorBlueprint);
            Assert.Equal(floorAsset, Cell(2, 2).floor.GetFloorAsset());
            // A cell with a built floor reports the NPC floor pathing factor as its friction.
            Assert.Equal(WorldManager.instance.pathingData.npcFloorPathingData.pathingFinalFactor, Cell(2, 2).GetNPCFriction());
            Assert.Equal(floorAsset.floorTile, BuildManager.instance.floorsTilemap.GetTile(new Vector3Int(2, 2, 0)));
        }
    

        [Fact]
        public void DirtPathBuiltOnGrassTurnsTheCellToClayWithClayTilesAndFriction()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            var changed = new List<Vector3Int>();
            // The listener records only the position; the from and to terrain arguments are
            // ignored.
            WorldManager.instance.terrainChangedEvent.AddListener((pos, from, to) => changed.Add(pos));

            player.SetBuildSelection(scene.Floor(FloorName.DirtPath));
            WorldScene.Drag(new Vector3Int(6, 6, 0), new Vector3Int(6, 6, 0));
            // A one-cell drag plans a single dirt-path blueprint, and Construct builds it at once.
            Construct(Cell(6, 6).floorBlueprint);

            var pos = new Vector3Int(6, 6, 0);
            Assert.Equal(TerrainTypeName.Clay, Cell(6, 6).terrainType);
            // Building a dirt path leaves no floor object on the cell; the test expects the
            // terrain type to change instead.
            Assert.Null(Cell(6, 6).floor);
            // Comparing with a one-item array shows that the event fired exactly once, for this
            // cell only.
            Assert.Equal(new[] { pos }, changed);
            Assert.Equal(0.8f, Cell(6, 6).GetNPCFriction());
            WorldManager world = WorldManager.instance;
            // The tile change is checked in every season's tilemap. The cell to the right still
            // shows grass, so the change stays inside the built cell.
            foreach (SeasonName season in Utils.GetSeasons())
            {
                Assert.Equal(scene.terrainTiles[TerrainTypeName.Clay], world.clayTilemap[season].GetTile(pos));
                Assert.Null(world.grassTilemap[season].GetTile(pos));
                Assert.Equal(scene.terrainTiles[TerrainTypeName.Grass], world.grassTilemap[season].GetTile(pos + Vector3Int.right));
            }
        }

        [Fact]
        public void FloorsAreRefusedWhereTheirTerrainOrAnEqualFloorForbidsThem()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            scene.Player();
            BlueprintManager blueprints = BlueprintManager.instance;
            FloorAsset oak = scene.Floor();
            FloorAsset dirtPath = scene.Floor(FloorName.DirtPath);
            FloorAsset bridge = scene.Floor(FloorName.WoodenBridge);
            // The bridge is accepted on water only once its asset's floorType is set to Bridge
            // here, before any blueprint is spawned.
            bridge.floorType = FloorType.Bridge;
            WorldGenerator.Terraform(TerrainTypeName.Water, new Vector3Int(1, 1, 0));
            WorldGenerator.Terraform(TerrainTypeName.Clay, new Vector3Int(2, 1, 0));

            // The two terraformed cells give a water cell at (1,1) and a clay cell at (2,1); (3,1)
            // stays grass.
            Assert.False(blueprints.TrySpawnBlueprints(oak, new List<Vector3Int> { new Vector3Int(1, 1, 0) }));
            Assert.True(blueprints.TrySpawnBlueprints(bridge, new List<Vector3Int> { new Vector3Int(1, 1, 0) }));
            Assert.False(blueprints.TrySpawnBlueprints(bridge, new List<Vector3Int> { new Vector3Int(3, 1, 0) }));
            Assert.False(blueprints.TrySpawnBlueprints(dirtPath, new List<Vector3Int> { new Vector3Int(2, 1, 0) }));
            Assert.True(blueprints.TrySpawnBlueprints(oak, new List<Vector3Int> { new Vector3Int(3, 1, 0) }));
            // A second blueprint of the same floor on a cell that already has it planned is
            // refused.
            Assert.False(blueprints.TrySpawnBlueprints(oak, new List<Vector3Int> { new Vector3Int(3, 1, 0) }));
            // Another floor replaces a planned one.
            Assert.True(blueprints.TrySpawnBlueprints(scene.Floor(FloorName.BirchWood), new List<Vector3Int> { new Vector3Int(3, 1, 0) }));
            // The bridge at (1,1) and the birch floor at (3,1) remain. The replacement took the
            // oak's place rather than adding a third blueprint.
            Assert.Equal(2, blueprints.blueprintDB.GetAllItems().Count);
        }
    

        [Fact]
        public void StructurePlacedWithTheStructureToolIsBuiltWithItsBehaviourOnItsCells()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            // The table is created with the arguments 2 and 1. The asserts below show a footprint
            // two cells wide and one tall, running right from the placed cell.
            StructureAsset table = scene.Structure(StructureName.WoodenTable, 2, 1);

            player.SetBuildSelection(table);
            WorldScene.Drag(new Vector3Int(10, 10, 0), new Vector3Int(10, 10, 0));
            Blueprint blueprint = Cell(10, 10).structureBlueprint;
            Assert.NotNull(blueprint);
            // One blueprint object covers both footprint cells, so Assert.Same is used instead of
            // an equality check.
            Assert.Same(blueprint, Cell(11, 10).structureBlueprint);
            Assert.Null(Cell(10, 11).structureBlueprint);

            Construct(blueprint);
            Structure structure = Cell(10, 10).structure;
            Assert.NotNull(structure);
            Assert.Same(structure, Cell(11, 10).structure);
            Assert.IsType<StructureBehavior.TableBehavior>(structure.GetStructureBehavior());
            // The second footprint cell is blocked as well, not only the cell the table was placed
            // on.
            Assert.False(Cell(11, 10).IsNPCWalkable());
            Assert.Single(BuildManager.instance.structureDB.GetAllItems());

            // Turned a quarter to the left it stands upward from the cell it is placed on.
            table.isRotatable = true;
            // One press and release is one rotate-left step, and the asserts below show it turns
            // the next placement by 90.
            player.mainInputActions.Building.RotateLeft.Trigger(1f);
            player.mainInputActions.Building.RotateLeft.Trigger(0f);
            WorldScene.Drag(new Vector3Int(20, 20, 0), new Vector3Int(20, 20, 0));
            Blueprint turned = Cell(20, 20).structureBlueprint;
            Assert.Equal(90, turned.GetRotation());
            Assert.Same(turned, Cell(20, 21).structureBlueprint);
            // After the turn the two-cell footprint runs upward, (20,20) to (20,21), instead of to
            // the right.
            Assert.Null(Cell(21, 20).structureBlueprint);
        }
    

        [Fact]
        public void RoofDraggedOverWallsIsPlannedWhereWallsHoldItAndItsOnlyWallCannotBeRemoved()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            WallAsset wall = scene.Wall();
            // This builds a row of five walls at (5,5) to (9,5), plus one lone wall far away at
            // (20,20).
            for (int x = 5; x <= 9; x++)
                wall.CreateInstanceOf(new Vector3Int(x, 5, 0));
            wall.CreateInstanceOf(new Vector3Int(20, 20, 0));
            RoofAsset roofAsset = scene.Roof();

            // Walls hold a roof one cell around them: rows 4 to 6, not row 7.
            player.SetBuildSelection(roofAsset);
            WorldScene.Drag(new Vector3Int(5, 5, 0), new Vector3Int(9, 7, 0));
            // The drag covers 5 × 3 = 15 cells in rows 5 to 7. Row 7 is two cells from the walls,
            // so its 5 cells are left out: 15 − 5 = 10 roof blueprints.
            Assert.Equal(10, BlueprintManager.instance.blueprintDB.GetAllItems().Count);
            Assert.NotNull(Cell(9, 6).roofBlueprint);
            Assert.Null(Cell(7, 7).roofBlueprint);

            Construct(Cell(7, 6).roofBlueprint);
            Assert.Equal(roofAsset, Cell(7, 6).roof.GetRoofAsset());
            Assert.NotNull(BuildManager.instance.roofsTilemap.GetTile(new Vector3Int(7, 6, 0)));

            // A roof on the lone wall: that wall may not be taken away, the walls of the row may.
            WorldScene.Drag(new Vector3Int(20, 21, 0), new Vector3Int(20, 21, 0));
            Construct(Cell(20, 21).roofBlueprint);
            player.removalToolMask = RemovalLayer.Walls;
            player.removalToolMode = RemovalToolMode.Constructions;
            player.SetBuildSelection(WorldScene.Tool(ToolName.RemovalTool));
            // The lone wall stays unmarked because the roof over (20,21) rests on it alone. The
            // row wall at (7,5) can be marked because its neighbours at (6,5) and (8,5) still hold
            // the roof at (7,6).
            WorldScene.Drag(new Vector3Int(20, 20, 0), new Vector3Int(20, 20, 0));
            WorldScene.Drag(new Vector3Int(7, 5, 0), new Vector3Int(7, 5, 0));
            Assert.False(Cell(20, 20).wall.IsMarkedForRemoval());
            Assert.True(Cell(7, 5).wall.IsMarkedForRemoval());
        }
    

        [Fact]
        public void PaintingHungOnAWallIsBuiltOnTheSideItFacesAndNoWallMayGoUpInFrontOfIt()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            WallAsset wall = scene.Wall();
            wall.CreateInstanceOf(new Vector3Int(10, 10, 0));
            DecorationAsset painting = scene.WallDecoration();

            // Unturned, it faces down: it takes the wall's first side.
            player.SetBuildSelection(painting);
            WorldScene.Drag(new Vector3Int(10, 10, 0), new Vector3Int(10, 10, 0));
            // Index 1 is the slot the unturned painting fills; the other asserts on this wall read
            // the same index.
            Blueprint blueprint = Cell(10, 10).decorationBlueprint[1];
            Assert.NotNull(blueprint);
            Construct(blueprint);
            Decoration decoration = Cell(10, 10).decoration[1];
            Assert.Equal(painting, decoration.GetDecorationAsset());
            Assert.Null(Cell(10, 10).decorationBlueprint[1]);
            // The decoration database holds exactly one item, the painting built here.
            Assert.Single(BuildManager.instance.decorationDB.GetAllItems());

            // A painting is not hung where there is no wall.
            Assert.False(BlueprintManager.instance.TrySpawnBlueprints(painting, new List<Vector3Int> { new Vector3Int(12, 10, 0) }));

            // A wall planned in front of the painting cannot be built, one behind it can.
            BlueprintManager.instance.TrySpawnBlueprints(wall, new List<Vector3Int> { new Vector3Int(10, 9, 0), new Vector3Int(10, 11, 0) });
            // The painting faces down, so the cell below the wall, (10,9), is in front of it and
            // (10,11) is behind it.
            Assert.False(Cell(10, 9).wallBlueprint.ConstructionIsAllowed());
            Assert.True(Cell(10, 11).wallBlueprint.ConstructionIsAllowed());
        }
    

        [Fact]
        public void StructurePlannedOverAWallMarksItForRemovalUntilTheBlueprintIsTakenBack()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            scene.Wall().CreateInstanceOf(new Vector3Int(8, 8, 0));
            // The asserts below use only cell (8,8) for this table.
            StructureAsset table = scene.Structure(StructureName.WoodenTable);
            BlueprintManager blueprints = BlueprintManager.instance;

            Assert.True(blueprints.TrySpawnBlueprints(table, new List<Vector3Int> { new Vector3Int(8, 8, 0) }));
            // Planning a structure on a wall's cell marks that wall for removal before anything is
            // built.
            Assert.True(Cell(8, 8).wall.IsMarkedForRemoval());
            // The same structure again on the same cell changes nothing and is refused.
            Assert.False(blueprints.TrySpawnBlueprints(table, new List<Vector3Int> { new Vector3Int(8, 8, 0) }));

            // Taken back in delete mode: the wall stays and is no longer marked.
            player.SetBuildSelection(table);
            player.mainInputActions.Building.DeleteMode.Trigger(1f);
            // In delete mode the click takes back the table's blueprint rather than planning a new
            // one.
            WorldScene.Drag(new Vector3Int(8, 8, 0), new Vector3Int(8, 8, 0));
            Assert.Null(Cell(8, 8).structureBlueprint);
            Assert.False(Cell(8, 8).wall.IsMarkedForRemoval());
        }
    }
}
