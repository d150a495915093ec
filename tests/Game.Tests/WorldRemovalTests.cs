/*
 * Tests of the removal tool on walls and paintings in a fresh 32 by 32 grass world.
 * RemovalToolMask chooses the layer that a drag affects, and removalToolMode chooses the action.
 * Constructions marks built objects, Commands withdraws those marks, and Blueprints takes back
 * planned work. With the creative-mode module turned on, a marking drag removes the object at
 * once. The tests check the marks on walls and on the paintings hung on them, the list of objects
 * marked for removal, and the databases and tilemaps afterward.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class WorldRemovalTests
    {
        /// <summary>
        /// Reads the map of the world built last, so it is only valid after NewGrassWorld.
        /// </summary>
        static WorldManager.MapData Cell(int x, int y) => WorldManager.instance.mapData[x, y];

        [Fact]
        public void RemovalToolMarksBuiltWallsWithdrawsTheMarksAndInCreativeModeRemovesThem()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            WallAsset wallAsset = scene.Wall();
            for (int x = 3; x <= 5; x++)
                wallAsset.CreateInstanceOf(new Vector3Int(x, 3, 0));

            player.removalToolMask = RemovalLayer.Walls;
            player.removalToolMode = RemovalToolMode.Constructions;
            player.SetBuildSelection(WorldScene.Tool(ToolName.RemovalTool));
            // The drag covers (3,3) and (4,3) only; the wall at (5,3) lies outside it.
            WorldScene.Drag(new Vector3Int(3, 3, 0), new Vector3Int(4, 3, 0));
            Assert.True(Cell(3, 3).wall.IsMarkedForRemoval());
            Assert.True(Cell(4, 3).wall.IsMarkedForRemoval());
            Assert.False(Cell(5, 3).wall.IsMarkedForRemoval());
            // Assert.Equal checks order as well as contents, so the marked list is expected in the
            // order (3,3), (4,3).
            Assert.Equal(new IBuildableObject[] { Cell(3, 3).wall, Cell(4, 3).wall }, WorldManager.instance.GetObjetsMarkedToBeRemoved());

            // Withdrawing the command takes the mark back.
            player.removalToolMode = RemovalToolMode.Commands;
            WorldScene.Drag(new Vector3Int(4, 3, 0), new Vector3Int(4, 3, 0));
            Assert.False(Cell(4, 3).wall.IsMarkedForRemoval());
            Assert.True(Cell(3, 3).wall.IsMarkedForRemoval());

            // In creative mode the marked wall goes at once and the cell can be walked again.
            GameManager.instance.activeGameModules |= GameModuleName.CreativeMode;
            player.removalToolMode = RemovalToolMode.Constructions;
            // The wall at (5,3) had no mark before this drag; in creative mode it is removed at
            // once, so 3 − 1 = 2 walls remain in the database.
            WorldScene.Drag(new Vector3Int(5, 3, 0), new Vector3Int(5, 3, 0));
            Assert.Null(Cell(5, 3).wall);
            Assert.True(Cell(5, 3).IsNPCWalkable());
            Assert.Null(BuildManager.instance.wallsTilemap.GetTile(new Vector3Int(5, 3, 0)));
            Assert.Equal(2, BuildManager.instance.wallDB.GetAllItems().Count);

            // Taking back decoration blueprints along a row, in creative mode the paintings hung
            // there go as well, whatever their side.
            scene.WallDecoration().ConstructObject(new Vector3Int(4, 3, 0), 0);
            Assert.NotNull(Cell(4, 3).decoration[1]);
            player.removalToolMask = RemovalLayer.Decorations;
            player.removalToolMode = RemovalToolMode.Blueprints;
            // The drag covers columns 0 to 7 of row 3, so it includes the painted wall at (4,3).
            WorldScene.Drag(new Vector3Int(0, 3, 0), new Vector3Int(7, 3, 0));
            Assert.Null(Cell(4, 3).decoration[1]);
            Assert.Empty(BuildManager.instance.decorationDB.GetAllItems());
        }

        [Fact]
        public void MarkingAWallMarksThePaintingOnTheNextWallThatFacesItAndWithdrawingTakesItBack()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            PlayerManager player = scene.Player();
            WallAsset wallAsset = scene.Wall();
            wallAsset.CreateInstanceOf(new Vector3Int(4, 4, 0));
            wallAsset.CreateInstanceOf(new Vector3Int(4, 5, 0));
            // Unturned, the painting hangs on the upper wall's side that faces the lower wall.
            scene.WallDecoration().ConstructObject(new Vector3Int(4, 5, 0), 0);
            Decoration painting = Cell(4, 5).decoration[1];
            Assert.False(Cell(4, 4).wall.CanBeRemoved());

            player.removalToolMask = RemovalLayer.Walls;
            player.removalToolMode = RemovalToolMode.Constructions;
            player.SetBuildSelection(WorldScene.Tool(ToolName.RemovalTool));
            // Even so, marking the wall at (4,4) is allowed, and it also marks the painting that
            // faces it.
            WorldScene.Drag(new Vector3Int(4, 4, 0), new Vector3Int(4, 4, 0));
            Assert.True(Cell(4, 4).wall.IsMarkedForRemoval());
            Assert.True(painting.IsMarkedForRemoval());

            player.removalToolMode = RemovalToolMode.Commands;
            // Withdrawing the wall's mark also takes back the mark on the painting.
            WorldScene.Drag(new Vector3Int(4, 4, 0), new Vector3Int(4, 4, 0));
            Assert.False(Cell(4, 4).wall.IsMarkedForRemoval());
            Assert.False(painting.IsMarkedForRemoval());
        }
    }
}
