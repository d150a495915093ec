/*
 * Checks crop growth, harvest, season speed, roofs and sickness on farming spots in a small grass
 * world. Farm builds the weather world with simulations pushed out of reach, sets the clock, runs
 * the weather and vegetation managers' first loading steps and registers a three-day wheat crop.
 * FarmingSpot builds a structure with a PlantBehavior on a map cell, and Hours moves the clock an
 * hour at a time, firing the minute tick and one player-loop frame. Saved reads a plant's growth
 * through its serialized save data.
 */
using System.Collections.Generic;
using StructureBehavior;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyVegetationTests
    {
        /// <summary>
        /// Wheat grows 3 levels over 3 days, so one level a day in season, is removed after
        /// harvest, can be planted in spring and summer, and yields 4 wheat.
        /// </summary>
        static CropAsset Wheat()
        {
            var wheat = ScriptableObject.CreateInstance<CropAsset>();
            wheat.cropName = CropName.Wheat;
            wheat.maxGrowthLvl = 3;
            wheat.daysToFullyGrow = 3;
            wheat.removeAfterHarvest = true;
            wheat.plantableSeasons = SeasonName.Spring | SeasonName.Summer;
            var sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
            // Four sprites, one more than maxGrowthLvl.
            wheat.sprites = new[] { sprite, sprite, sprite, sprite };
            var grain = ScriptableObject.CreateInstance<ResourceDefinition>();
            grain.resourceName = ResourceName.Wheat;
            wheat.harvestRecipe = ScriptableObject.CreateInstance<ProductionRecipe>();
            wheat.harvestRecipe.production = new[] { new ResourceCostTupleSO(grain, 4) };
            return wheat;
        }

        /// <summary>A farming spot, as its structure makes it.</summary>
        static PlantBehavior FarmingSpot(SocietyTestScene scene, int x = 1, int y = 1)
        {
            var asset = ScriptableObject.CreateInstance<StructureAsset>();
            asset.structureName = StructureName.FarmingSpot;
            Structure structure = scene.Add<Structure>(s =>
            {
                SocietyTestScene.Set(s, "structureAsset", asset);
                SocietyTestScene.Set(s, "positionInGrid", new Vector3Int(x, y, 0));
            });
            // The animator gets an empty clip set.
            SocietyTestScene.Get<SpritesheetAnimator>(structure, "spritesheetAnimator").SetAnimationClips(new Dictionary<string, SpritesheetAnimation>(), 0);
            var plant = new PlantBehavior(structure, true, true, Vector2.zero);
            SocietyTestScene.Set(structure, "structureBehavior", plant);
            WorldManager.instance.mapData[x, y].structure = structure;
            // Only the first step of the AfterLoadingFinished enumerator runs, up to its first
            // yield.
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
                // The minute tick reports the minute of the hour and 60 elapsed minutes, so one
                // call covers the whole hour.
                game.onMinuteTick.Invoke(WorldTime.GetMinutesOfHour(game.GetWorldTime()), 60);
                PlayerLoopDriver.RunFrame(0.02f);
            }
        }

        static PlantBehaviorSaveData Saved(PlantBehavior plant) => JsonUtility.FromJson<PlantBehaviorSaveData>(((StructureBehaviorSaveData)plant.Serialize()).behaviorSaveDataAsJSON);

        static WeatherManager Farm(SocietyTestScene scene, uint worldTime)
        {
            var weatherData = ScriptableObject.CreateInstance<WeatherData>();
            // With int.MaxValue minutes between simulations, the weather never simulates during a
            // test.
            weatherData.minutesBetweenSimulations = int.MaxValue;
            WeatherManager weather = SocietyWeatherTests.World(scene, 4, weatherData);
            // The clock is set before the weather manager's loading step.
            GameManager.instance.SetWorldTime(worldTime);
            weather.AfterLoadingFinished().MoveNext();
            scene.Add<VegetationManager>().AfterLoadingFinished().MoveNext();
            // The registered crop replaces any wheat entry in cropsLibrary.
            BuildManager.instance.cropsLibrary[CropName.Wheat] = Wheat();
            return weather;
        }

        [Fact]
        public void PlantedCropGrowsOverDaysAndIsHarvested()
        {
            using var scene = new SocietyTestScene();
            // Season 0, spring by the climate's curves, in which wheat is in season.
            Farm(scene, SocietyWeatherTests.At(0, 1, 8));
            PlantBehavior plant = FarmingSpot(scene);

            plant.SetPlantTypeAndGrowthLevel(CropName.Wheat);
            Hours(28);
            // At one level a day, 28 hours give level 1 of 3, so a third, compared to three
            // decimals.
            Assert.Equal(1f / 3, plant.GetPercentageGrowthLevel(), 3);
            Assert.False(plant.CanBeHarvested());

            // 88 hours in total pass the 72 needed for level 3.
            Hours(60);
            Assert.True(plant.CanBeHarvested());
            List<ResourceCostTuple> harvest = plant.Harvest();
            Assert.Equal(ResourceName.Wheat, harvest[0].first);
            Assert.Equal(4, harvest[0].second);
            // The harvested wheat is removed, so the spot can be planted again.
            Assert.True(plant.CanBePlanted());
        }
    

        [Fact]
        public void OutOfSeasonCropGrowsAtHalfSpeedNoneGrowsUnderARoofAndASickCropDies()
        {
            using var scene = new SocietyTestScene();
            // Season 2 is autumn, outside wheat's seasons, so a level takes 48 hours instead of
            // 24.
            WeatherManager weather = Farm(scene, SocietyWeatherTests.At(2, 1, 8));
            // Huge winter death times stop winter from killing the crops during the test.
            weather.soilQualityData.averageDaysToDieDuringWinterBestQuality = 100000;
            weather.soilQualityData.averageDaysToDieDuringWinterWorstQuality = 100000;
            PlantBehavior open = FarmingSpot(scene, 1, 1);
            PlantBehavior roofed = FarmingSpot(scene, 2, 2);
            // Only the cell at 2, 2 gets a roof, so only the roofed plant is covered.
            WorldManager.instance.mapData[2, 2].roof = new Roof(ScriptableObject.CreateInstance<RoofAsset>(), new Vector3Int(2, 2, 0), 1);
            open.SetPlantTypeAndGrowthLevel(CropName.Wheat);
            roofed.SetPlantTypeAndGrowthLevel(CropName.Wheat);

            Hours(46);
            // At half speed, 46 hours are not yet a level; 56 hours are.
            Assert.Equal(0, Saved(open).growthLvl);
            Hours(10);
            Assert.Equal(1, Saved(open).growthLvl);
            Assert.Equal(0, Saved(roofed).growthLvl);
            // Under the roof no growing minutes are counted at all.
            Assert.Equal(0f, Saved(roofed).minutesGrowing);

            // A crop saved while sick is still sick when loaded, and dies after 1500 minutes.
            PlantBehaviorSaveData sick = Saved(roofed);
            sick.sick = true;
            // The edited save data goes back through LoadSaveData and the first step of its
            // enumerator.
            roofed.LoadSaveData(new StructureBehaviorSaveData { behaviorSaveDataAsJSON = JsonUtility.ToJson(sick) }).MoveNext();
            Assert.True(roofed.IsSick());
            // 26 hours are 1560 minutes, past the 1500 a sick crop lives.
            Hours(26);
            Assert.False(roofed.IsSick());
            Assert.True(roofed.CanBePlanted());
            // The open plant was never sick and still holds its crop.
            Assert.False(open.CanBePlanted());
        }
    }
}
