using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class WorldEditorTests
    {
        [Fact]
        public void WorldEditorPreviewShowsTheWorldTheNewGameGenerates()
        {
            using var scene = new WorldScene();
            NewGameConfig config = WorldScene.Config(11, 48, 32);
            LoadingManager.instance.importSettingsTemplates = new ImportSettingsTemplates();
            var tab = scene.Inert<UINewGameWorldEditorTab>();
            WorldScene.Controls(tab, typeof(UIButtonSwitch), typeof(UIMapTypeToggle));
            tab.Init();

            // The player moves the river slider to a river from the centre to the top.
            tab.riverTypeSlider.value = (int)LineType.Top;
            var preview = (Texture2D)tab.previewImage.texture;
            Assert.Equal(48, preview.width);
            Assert.Equal(32, preview.height);

            // The new game of the same settings and seed has the terrain the preview shows.
            WorldManager.instance.InitNewGameData(config);
            WorldManager world = WorldManager.instance;
            for (int x = 0; x < 48; x++)
            {
                for (int y = 0; y < 32; y++)
                {
                    WorldManager.MapData cell = world.mapData[x, y];
                    Color expected = cell.floor != null ? scene.generator.bridgeColor : scene.generator.previewColors.Find(c => c.terrainTypeName == cell.terrainType).color;
                    Assert.Equal(expected, preview.GetPixel(x, y));
                }
            }
        }
    }
}
