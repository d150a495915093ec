/*
 * Checks how WeatherManager sets the global temperature from the climate curves and starts, fades
 * and ends weather effects. World builds a grid of grass cells under the loading, UI, game and
 * build managers, with a step-curve climate and a default soil when none is given. Tests set the
 * clock with At, run the weather manager's first loading step, and then fire the day, hour and
 * minute ticks by hand. Minutes advances the clock and fires one minute tick covering the whole
 * span.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyWeatherTests
    {
        /// <summary>A curve holding each value from its time until the next key.</summary>
        static AnimationCurve Steps(params (float time, float value)[] keys)
        {
            var frames = new Keyframe[keys.Length];
            for (int i = 0; i < keys.Length; i++)
                frames[i] = new Keyframe(keys[i].time, keys[i].value, float.PositiveInfinity, float.PositiveInfinity);
            return new AnimationCurve(frames);
        }

        /// <summary>
        /// Starts two years in; At(0, 1, 8) is two years, one day and eight hours of seconds.
        /// </summary>
        public static uint At(uint season, uint day, uint hour) =>
            WorldTime.GetYearLengthInSeconds() * 2 + season * WorldTime.GetSeasonLengthInSeconds() + day * WorldTime.GetDayLengthInSeconds() + hour * 3600;

        /// <summary>A world of grass cells with the game, build and weather managers over it.</summary>
        internal static WeatherManager World(SocietyTestScene scene, int size, WeatherData weatherData = null, SoilQualityData soil = null)
        {
            scene.Loading();
            scene.UI();
            scene.Game();
            scene.Add<CriminalityManager>();
            scene.Add<DemesneManager>();
            scene.Add<NPCManager>();
            WorldManager world = scene.Add<WorldManager>();
            world.enabled = false;
            SocietyTestScene.Set(world, "<worldColumns>k__BackingField", size);
            SocietyTestScene.Set(world, "<worldRows>k__BackingField", size);
            // Every cell is grass.
            world.mapData = new WorldManager.MapData[size, size];
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                {
                    world.mapData[x, y] = new WorldManager.MapData();
                    world.mapData[x, y].SetTerrainType(TerrainTypeName.Grass);
                }
            scene.Add<BuildManager>().enabled = false;
            var climate = ScriptableObject.CreateInstance<ClimateDefinition>();
            climate.templateName = ClimateTemplateName.Meditorian;
            // Dark until 06:00, light until 20:00, dark again after.
            climate.dayNightChangeByHour = Steps((0, 0), (6, 1), (20, 0));
            // Spring, summer, autumn, winter by the year's progress.
            climate.dayTemperatureBySeason = Steps((0, 12), (0.25f, 28), (0.5f, 14), (0.75f, -4));
            climate.nightTemperatureBySeason = Steps((0, 4), (0.25f, 18), (0.5f, 6), (0.75f, -12));
            // A range of 1 lets the season test's snow start at the day tick itself; the second
            // test widens it to 24.
            climate.weatherEffectStartingHourRange = 1;
            if (soil == null)
            {
                soil = ScriptableObject.CreateInstance<SoilQualityData>();
                // The default soil gives every terrain type a base quality of 0.5.
                soil.targetCropRotationPercentage = 0.25f;
                soil.seasonsForCropToDepleteSoil = 1;
                foreach (TerrainTypeName terrain in System.Enum.GetValues(typeof(TerrainTypeName)))
                    soil.baseSoilQualities.Add(new SoilQualityData.BaseSoilQuality { terrainTypeName = terrain, baseValue = 0.5f });
            }
            return scene.Add<WeatherManager>(w =>
            {
                // Without weather data given, an empty WeatherData is used.
                w.weatherData = weatherData ?? ScriptableObject.CreateInstance<WeatherData>();
                w.soilQualityData = soil;
                w.activeClimate = climate;
                w.temperatureComputeShader = SocietyTestScene.Asset<ComputeShader>();
                w.soilQualityComputeShader = SocietyTestScene.Asset<ComputeShader>();
                w.temperatureMaterial = SocietyTestScene.Asset<Material>();
                w.soilQualityMaterial = SocietyTestScene.Asset<Material>();
                w.weatherEffectMaterial = SocietyTestScene.Asset<Material>();
            });
        }

        /// <summary>
        /// Snow has a chance of 1 in winter and 0 otherwise, lasts exactly 3 hours, lowers the
        /// temperature by 6, triples deterioration, halves NPC speed and fades over 30 minutes.
        /// </summary>
        static WeatherData SnowInWinter()
        {
            var snow = ScriptableObject.CreateInstance<WeatherEffect>();
            snow.seasonChances = new List<WeatherEffect.SeasonChance>();
            foreach (SeasonName season in System.Enum.GetValues(typeof(SeasonName)))
                snow.seasonChances.Add(new WeatherEffect.SeasonChance { seasonName = season, chance = season == SeasonName.Winter ? 1f : 0f });
            snow.activeDuringSeasons = SeasonName.Winter;
            snow.minMaxWeatherEffectLengthInHours = new Vector2Int(3, 3);
            snow.globalTemperatureChange = -6;
            snow.deteriorationMultiplier = 3;
            snow.weatherEffectNPCSpeedMultiplier = 0.5f;
            snow.weatherEffectMaterial = SocietyTestScene.Asset<Material>();
            snow.ambient = AmbientName.Wind;
            var data = ScriptableObject.CreateInstance<WeatherData>();
            data.weatherEffects = new List<WeatherEffect> { snow };
            data.weatherEffectsFadeInOutMinutes = 30;
            return data;
        }

        static void Minutes(uint minutes)
        {
            GameManager game = GameManager.instance;
            game.SetWorldTime(game.GetWorldTime() + minutes * 60);
            // The minute tick is given the minute of the hour and the number of minutes passed.
            game.onMinuteTick.Invoke(WorldTime.GetMinutesOfHour(game.GetWorldTime()), minutes);
        }

        [Fact]
        public void SeasonChangeChangesTemperatureAndWeatherPerTheClimate()
        {
            using var scene = new SocietyTestScene();
            WeatherManager weather = World(scene, 4, SnowInWinter());
            GameManager game = GameManager.instance;
            game.gameSettings.deterioriationPerMinute = 0.01f;

            game.SetWorldTime(At(0, 3, 12));
            weather.AfterLoadingFinished().MoveNext();
            // Spring at noon reads the day curve's first step, 12.
            Assert.Equal(12f, weather.globalTemperature);
            game.onDayTick.Invoke(4, 1);
            // The snow's spring chance is 0.
            Assert.False(weather.HasActiveWeatherEffect());

            // Night falls, then winter comes.
            game.SetWorldTime(At(0, 3, 22));
            Minutes(1);
            // 22:00 is past the 20:00 step, so the night curve's spring value, 4, is used.
            Assert.Equal(4f, weather.globalTemperature);
            game.SetWorldTime(At(3, 0, 12));
            Minutes(1);
            // Winter noon reads the day curve's last step, -4.
            Assert.Equal(-4f, weather.globalTemperature);

            // A winter day brings the snow, which fades in, cools and slows, and passes.
            game.onDayTick.Invoke(0, 1);
            Assert.True(weather.HasActiveWeatherEffect());
            Assert.Equal(0.5f, weather.GetWeatherEffectNPCSpeedMultiplier());
            Minutes(15);
            // Halfway through the 30-minute fade-in, half of -6 is applied: -4 - 3 = -7.
            Assert.Equal(-7f, weather.globalTemperature);
            // Half faded, the multiplier of 3 counts as 1 + (3 - 1) × 0.5 = 2, so deterioration is
            // 0.01 × 2.
            Assert.Equal(0.01f * 2f, weather.GetDeteriorationNoRoofSpeed(), 5);
            Minutes(45);
            // An hour in, the fade is complete: -4 - 6 = -10.
            Assert.Equal(-10f, weather.globalTemperature);
            Minutes(120);
            // 180 minutes in total reach the 3-hour length, so the snow has ended and NPC speed is
            // back to 1.
            Assert.False(weather.HasActiveWeatherEffect());
            Assert.Equal(1f, weather.GetWeatherEffectNPCSpeedMultiplier());
        }
    

        [Fact]
        public void WeatherWaitsForItsHourEndsWithItsSeasonAndSkipsTheTropics()
        {
            using var scene = new SocietyTestScene();
            WeatherData data = SnowInWinter();
            // Ten hours, so only the season's end can stop it early.
            data.weatherEffects[0].minMaxWeatherEffectLengthInHours = new Vector2Int(10, 10);
            WeatherManager weather = World(scene, 4, data);
            GameManager game = GameManager.instance;
            // 08:00 on the last day of winter.
            game.SetWorldTime(At(3, WorldTime.daysInSeason - 1, 8));
            weather.AfterLoadingFinished().MoveNext();
            // Widened after loading, so the starting hour is rolled over the whole day.
            weather.activeClimate.weatherEffectStartingHourRange = 24;

            // The snow is rolled for an hour of the next day; unless that is this hour, it starts when the clock passes it.
            game.onDayTick.Invoke(0, 1);
            ActiveWeatherEffect snow = weather.GetActiveWeatherEffect();
            Assert.Equal(snow.startingHour == 8, weather.HasActiveWeatherEffect());
            // Hours from 08:00 to the rolled hour; a starting hour of 5 gives (5 + 24 - 8) % 24 =
            // 21.
            uint hoursToStart = (uint)((snow.startingHour + 24 - 8) % 24);
            // One second before the rolled hour, with an hour tick for the hour before it.
            game.SetWorldTime(game.GetWorldTime() + hoursToStart * 3600 - 1);
            game.onHourTick.Invoke((uint)(snow.startingHour + 23) % 24, hoursToStart - 1);
            Assert.Equal(snow.startingHour == 8, weather.HasActiveWeatherEffect());
            game.SetWorldTime(game.GetWorldTime() + 1);
            // Passing into the rolled hour starts the snow.
            game.onHourTick.Invoke((uint)snow.startingHour, 1);
            Assert.True(weather.HasActiveWeatherEffect());

            // Spring comes while it snows: it fades out at once instead of lasting its ten hours.
            game.SetWorldTime(At(4, 0, 1));
            Minutes(1);
            // The remaining length becomes the 30 fade minutes.
            Assert.Equal(30, snow.lengthInMinutes);
            Minutes(30);
            Assert.Null(weather.GetActiveWeatherEffect());

            // Effects not available in the tropics are never rolled there.
            data.weatherEffects[0].availableInTropicalClimate = false;
            weather.activeClimate.templateName = ClimateTemplateName.Tropics;
            game.SetWorldTime(At(3, 1, 8));
            // A winter day tick, where the snow's chance is 1, still rolls no effect in the
            // tropics.
            game.onDayTick.Invoke(1, 1);
            Assert.Null(weather.GetActiveWeatherEffect());
        }
    }
}
