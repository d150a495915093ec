using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class WorldBuildTests
    {
        static WorldManager.MapData Cell(int x, int y) => WorldManager.instance.mapData[x, y];

        /// <summary>
        /// A builder's work on a blueprint: it starts, the resources of its cost are brought in,
        /// the work is done and the resources are used up.
        /// </summary>
        static void Construct(Blueprint blueprint)
        {
            var inventory = (Inventory)blueprint.GetInventory();
            blueprint.StartProgress();
            inventory.AddResources(blueprint.GetResourceCost());
            blueprint.FinishedBuildProgress();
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
            Assert.Equal(10, blueprints.Count);
            Assert.NotNull(Cell(5, 5).wallBlueprint);
            Assert.NotNull(Cell(8, 6).wallBlueprint);
            Assert.Null(Cell(6, 6).wallBlueprint);
            Assert.True(Cell(5, 5).IsNPCWalkable());

            Blueprint corner = Cell(5, 5).wallBlueprint;
            Assert.True(corner.ConstructionIsAllowed());
            corner.StartProgress();
            // Work in progress blocks the way.
            Assert.False(Cell(5, 5).IsNPCWalkable());
            Construct(corner);

            Assert.Null(Cell(5, 5).wallBlueprint);
            Assert.Equal(wallAsset, Cell(5, 5).wall.GetWallAsset());
            Assert.False(Cell(5, 5).IsNPCWalkable());
            Assert.Equal(wallAsset.wallTile, BuildManager.instance.wallsTilemap.GetTile(new Vector3Int(5, 5, 0)));
            Assert.Equal(9, BlueprintManager.instance.blueprintDB.GetAllItems().Count);
            Assert.Single(BuildManager.instance.wallDB.GetAllItems());
        }
    }
}
