/*
 * Checks that a constructed roof adds its beauty value to tiles within its radius, that the
 * terrain's beauty under it still counts, and that removing the roof takes its bonus away again.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyBeautyTests
    {
        [Fact]
        public void BuildingARoofRaisesTheBeautyAroundItAndRemovingItLowersItAgain()
        {
            using var scene = new SocietyTestScene();
            SocietyWeatherTests.World(scene, 9);
            var data = ScriptableObject.CreateInstance<BeautyData>();
            foreach (TerrainTypeName terrain in System.Enum.GetValues(typeof(TerrainTypeName)))
                data.terrainBeautyData.Add(new BeautyData.TerrainBeauty { terrainTypeName = terrain, beauty = terrain == TerrainTypeName.Sand ? -1 : 1 });
            BeautyManager beauty = scene.Add<BeautyManager>(b => b.beautyData = data);
            beauty.AfterLoadingFinished().MoveNext();
            Assert.Equal(1, beauty.GetBeautyAtPosition(new Vector3Int(4, 4, 0)));

            var asset = ScriptableObject.CreateInstance<RoofAsset>();
            asset.beautyValue = 3;
            asset.beautyRadius = 2;
            var roof = new Roof(asset, new Vector3Int(4, 4, 0), 1);
            WorldManager.instance.targetConstructedEvent.Invoke(roof);
            // With the roof's 3 added, the centre and (4, 6), two tiles straight up, reach 1 + 3 =
            // 4, while (6, 6), two tiles along each axis, stays at 1.
            Assert.Equal(4, beauty.GetBeautyAtPosition(new Vector3Int(4, 4, 0)));
            Assert.Equal(4, beauty.GetBeautyAtPosition(new Vector3Int(4, 6, 0)));
            Assert.Equal(1, beauty.GetBeautyAtPosition(new Vector3Int(6, 6, 0)));
            Assert.Equal(1, beauty.GetBeautyAtPosition(new Vector3Int(-5, 4, 0)));

            // The ground under it turns to sand, then the roof is taken down.
            beauty.OnTerrainTypeChange(new Vector3Int(4, 4, 0), TerrainTypeName.Grass, TerrainTypeName.Sand);
            // Sand's -1 plus the roof's 3 gives 2.
            Assert.Equal(2, beauty.GetBeautyAtPosition(new Vector3Int(4, 4, 0)));
            WorldManager.instance.targetHasBeenRemoved.Invoke(roof);
            // With the roof gone, only sand's -1 is left at the centre.
            Assert.Equal(-1, beauty.GetBeautyAtPosition(new Vector3Int(4, 4, 0)));
            Assert.Equal(1, beauty.GetBeautyAtPosition(new Vector3Int(4, 6, 0)));
        }
    }
}
