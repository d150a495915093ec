using System.Collections.Generic;
using StructureBehavior;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyVegetationTests
    {
        static CropAsset Wheat()
        {
            var wheat = ScriptableObject.CreateInstance<CropAsset>();
            wheat.cropName = CropName.Wheat;
            wheat.maxGrowthLvl = 3;
            wheat.daysToFullyGrow = 3;
            wheat.removeAfterHarvest = true;
            wheat.plantableSeasons = SeasonName.Spring | SeasonName.Summer;
            var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
            wheat.sprites = new[] { sprite, sprite, sprite, sprite };
            var grain = ScriptableObject.CreateInstance<ResourceDefinition>();
            grain.resourceName = ResourceName.Wheat;
            wheat.harvestRecipe = ScriptableObject.CreateInstance<ProductionRecipe>();
            wheat.harvestRecipe.production = new[] { new ResourceCostTupleSO(grain, 4) };
            return wheat;
        }

        /// <summary>A farming spot at (1, 1), as its structure makes it.</summary>
        static PlantBehavior FarmingSpot(SocietyTestScene scene)
        {
            var asset = ScriptableObject.CreateInstance<StructureAsset>();
            asset.structureName = StructureName.FarmingSpot;
            Structure structure = scene.Add<Structure>(s =>
            {
                SocietyTestScene.Set(s, "structureAsset", asset);
                SocietyTestScene.Set(s, "positionInGrid", new Vector3Int(1, 1, 0));
            });
            SocietyTestScene.Get<SpritesheetAnimator>(structure, "spritesheetAnimator").SetAnimationClips(new Dictionary<string, SpritesheetAnimation>(), 0);
            var plant = new PlantBehavior(structure, true, true, Vector2.zero);
            SocietyTestScene.Set(structure, "structureBehavior", plant);
            WorldManager.instance.mapData[1, 1].structure = structure;
            plant.InitData();
            plant.AfterLoadingFinished().MoveNext();
            return plant;
        }

        /// <summary>The game clock runs the given hours, an hour a minute tick, a frame each.</summary>
        static void Hours(int hours)
        {
            GameManager game = GameManager.instance;
            for (int i = 0; i < hours; i++)
            {
                game.SetWorldTime(game.GetWorldTime() + 3600);
                game.onMinuteTick.Invoke(WorldTime.GetMinutesOfHour(game.GetWorldTime()), 60);
                PlayerLoopDriver.RunFrame(0.02f);
            }
        }

        static WeatherManager Farm(SocietyTestScene scene, uint worldTime)
        {
            var weatherData = ScriptableObject.CreateInstance<WeatherData>();
            weatherData.minutesBetweenSimulations = int.MaxValue;
            WeatherManager weather = SocietyWeatherTests.World(scene, 4, weatherData);
            GameManager.instance.SetWorldTime(worldTime);
            weather.AfterLoadingFinished().MoveNext();
            scene.Add<VegetationManager>().AfterLoadingFinished().MoveNext();
            BuildManager.instance.cropsLibrary[CropName.Wheat] = Wheat();
            return weather;
        }

        [Fact]
        public void PlantedCropGrowsOverDaysAndIsHarvested()
        {
            using var scene = new SocietyTestScene();
            Farm(scene, SocietyWeatherTests.At(0, 1, 8));
            PlantBehavior plant = FarmingSpot(scene);

            plant.SetPlantTypeAndGrowthLevel(CropName.Wheat);
            Hours(28);
            Assert.Equal(1f / 3, plant.GetPercentageGrowthLevel(), 3);
            Assert.False(plant.CanBeHarvested());

            Hours(60);
            Assert.True(plant.CanBeHarvested());
            List<ResourceCostTuple> harvest = plant.Harvest();
            Assert.Equal(ResourceName.Wheat, harvest[0].first);
            Assert.Equal(4, harvest[0].second);
            Assert.True(plant.CanBePlanted());
        }
    }
}
