using System.Linq;
using StructureBehavior;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The temperature and soil quality kernels, as WeatherManager dispatches them every
    /// minute of a new game, and the houses, NPCs and crops that read them.</summary>
    [Collection("Game singletons")]
    public class WorldKernelTests
    {
        static float Temperature(Vector3Int pos) => WeatherManager.instance.GetTemperatureAtPosition(pos);

        /// <summary>The clock put two hours before the given hour of the day (the next time it comes)
        /// and the game run at its highest speed until that hour.</summary>
        static void RunUntilHour(StartGame game, uint hour)
        {
            GameManager clock = GameManager.instance;
            uint now = clock.GetWorldTime();
            uint day = WorldTime.GetDayLengthInSeconds();
            uint at = now - now % day + hour * 3600;
            if (at <= now + 2 * 3600)
                at += day;
            clock.SetWorldTime(at - 2 * 3600);
            clock.PauseGamePlayer(false);
            clock.SetGameSpeedLvl(5);
            for (int i = 0; i < 1000 && clock.GetWorldTime() < at; i++)
                game.Frames(1);
            Assert.True(clock.GetWorldTime() >= at);
        }

        /// <summary>The corner of a square of land of the given size, cleared of its trees, plants and
        /// rocks as the player clears it: land that can be built on (no water or mountain, no walls or
        /// zone), away from the settlement.</summary>
        static Vector3Int ClearedLand(int size)
        {
            WorldManager world = WorldManager.instance;
            var people = NPCManager.instance.activeNPCDB.GetAllItems().Select(npc => npc.GetPosInGrid()).ToList();
            for (int x = 5; x + size < world.worldColumns - 5; x += size)
                for (int y = 5; y + size < world.worldRows - 5; y += size)
                {
                    bool buildable = people.All(p => Mathf.Abs(p.x - x) > 20 || Mathf.Abs(p.y - y) > 20);
                    for (int i = -1; i <= size && buildable; i++)
                        for (int j = -1; j <= size && buildable; j++)
                        {
                            WorldManager.MapData cell = world.mapData[x + i, y + j];
                            buildable = (cell.terrainType & (TerrainTypeName.Water | TerrainTypeName.Mountain | TerrainTypeName.Bedrock)) == 0
                                && cell.wall == null && cell.roof == null && cell.zone == null;
                        }
                    if (!buildable)
                        continue;
                    for (int i = 0; i < size; i++)
                        for (int j = 0; j < size; j++)
                            world.mapData[x + i, y + j].structure?.Remove();
                    return new Vector3Int(x, y, 0);
                }
            throw new Xunit.Sdk.XunitException("No land to build on");
        }

        /// <summary>A house of wooden walls around a floor of 5 by 5, roofed with straw, and a fireplace
        /// in it, refilled and lit as an NPC lights it; gives the fireplace.</summary>
        static FireplaceBehavior HeatedHouse(Vector3Int corner)
        {
            BuildManager build = BuildManager.instance;
            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 7; y++)
                {
                    Vector3Int pos = corner + new Vector3Int(x, y, 0);
                    if (x == 0 || y == 0 || x == 6 || y == 6)
                        build.wallAssetLibrary[WallName.WoodenWall].ConstructObject(pos, 0, 0, false);
                    build.roofAssetLibrary[RoofName.StrawRoof].ConstructObject(pos, 0, 0, false);
                }
            var fireplace = (Structure)build.structureAssetLibrary[StructureName.Fireplace].ConstructObject(corner + new Vector3Int(2, 4, 0), 0, 0, false);
            var fire = (FireplaceBehavior)fireplace.GetStructureBehavior();
            fire.Refill();
            fire.TurnOn();
            Assert.True(fire.IsHeatSourceActive());
            return fire;
        }

        [Fact]
        public void TheTemperatureOfAnOpenTileFollowsTheDaysGlobalTemperature()
        {
            using StartGame game = StartGame.NewGame();
            WeatherManager weather = WeatherManager.instance;
            Vector3Int open = ClearedLand(1);

            // Warm at noon, cool at midnight, as the climate's day goes.
            RunUntilHour(game, 12);
            float noon = Temperature(open);
            Assert.Equal(weather.globalTemperature, noon, 0.5f);

            RunUntilHour(game, 0);
            float midnight = Temperature(open);
            Assert.Equal(weather.globalTemperature, midnight, 0.5f);
            Assert.True(midnight < noon - 4);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ARoofedAndWalledTileByALitFireStaysWarmerThanTheOpenAtNight()
        {
            using StartGame game = StartGame.NewGame();
            Vector3Int site = ClearedLand(9);
            Vector3Int house = site + new Vector3Int(1, 1, 0);
            FireplaceBehavior fire = HeatedHouse(house);

            // At midnight the fire's tile and the one in front of it, where one warms oneself, are
            // warmer than the open land beside the house.
            RunUntilHour(game, 0);
            float open = Temperature(site);
            Assert.True(Temperature(fire.GetPosInGrid()) > open + 1);
            Assert.True(Temperature(fire.GetPosInGrid() + Vector3Int.down) > open);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AnNPCInsideAHeatedHouseDoesNotGrowColdAtNight()
        {
            using StartGame game = StartGame.NewGame();
            Vector3Int site = ClearedLand(9);
            Vector3Int house = site + new Vector3Int(1, 1, 0);
            FireplaceBehavior fire = HeatedHouse(house);
            // An NPC is brought in before the fire (as the game moves an NPC to a bed); the house has no
            // door, so it stays in for the night.
            ActiveNPC npc = NPCManager.instance.activeNPCDB.GetAllItems().First();
            npc.AIAgent.InterruptCurrentPlan();
            npc.AIAgent.SetPositionByGrid(fire.GetPosInGrid() + Vector3Int.down);
            float tolerance = NPCManager.instance.npcData.defaultMinMaxTemperatureTolerance.x + npc.GetTemperatureToleranceChangeByEquipmentAndOccupation().x;

            RunUntilHour(game, 0);
            Vector3Int at = npc.GetPosInGrid();
            Assert.InRange(at.x, house.x + 1, house.x + 5);
            Assert.InRange(at.y, house.y + 1, house.y + 5);
            // Where it stands it feels the house's warmth, above what it tolerates.
            Assert.True(Temperature(at) > Temperature(site));
            Assert.True(Temperature(at) > tolerance);
            Assert.True(npc.AIAgent.bodyTemperature >= 0);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AFieldsSoilQualityFallsWhileACropGrowsAndRecoversWhenFallow()
        {
            using StartGame game = StartGame.NewGame();
            Vector3Int field = ClearedLand(1);
            var spot = (Structure)BuildManager.instance.structureAssetLibrary[StructureName.FarmingSpot].ConstructObject(field, 0, 0, false);
            var crop = (PlantBehavior)spot.GetStructureBehavior();
            float fallow = WeatherManager.instance.GetSoilQualityAtPos(field);

            // A farmer sows wheat; it grows over the night while the soil gives.
            crop.SetPlantTypeAndGrowthLevel(CropName.Wheat);
            RunUntilHour(game, 0);
            float grown = WeatherManager.instance.GetSoilQualityAtPos(field);
            float minutesGrowing = JsonUtility.FromJson<PlantBehaviorSaveData>(((StructureBehaviorSaveData)crop.Serialize()).behaviorSaveDataAsJSON).minutesGrowing;
            Assert.True(minutesGrowing > 0);
            Assert.True(grown < fallow);

            // The crop is taken off; the field lies fallow and its soil recovers.
            crop.RemovePlant();
            RunUntilHour(game, 4);
            float rested = WeatherManager.instance.GetSoilQualityAtPos(field);
            Assert.True(rested > grown);
            game.AssertNoExceptionsLogged();
        }
    }
}
