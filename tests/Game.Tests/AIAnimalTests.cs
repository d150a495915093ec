using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class AIAnimalTests
    {
        [Fact]
        public void AHungryHenOfAWildHerdPecksWormsOnTheGrassUntilSheIsFed()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            Herd herd = null;
            world.NewGame(16, 16, w =>
            {
                // The world's generation spawns wild herds as these are: three chickens, which eat worms.
                w.animals.GetAnimalAsset(AnimalName.Chicken).eatWorms = true;
                AnimalData.Data chickens = w.animals.animalData.spawnData[(int)AnimalName.Chicken];
                chickens.minMaxFamiliesInHerd = new Vector2Int(3, 3);
                herd = w.animals.GenerateHerd(chickens);
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(8, 8, 0));
            });
            Assert.Equal(3, herd.GetAnimals().Count);
            Assert.Equal(3, world.animals.activeAnimals.Count);
            ActiveAnimal hen = world.animals.activeAnimals[0];
            Assert.Same(herd, hen.GetHerd());
            hen.AIAgent.SetNeed(Needs.AgentNeedName.Eat, 0.8f);

            world.game.SetGameSpeedLvl(3);
            bool pecked = false;
            // A peck finds a worm one time in four while her hunger grows: 3000 frames (some 85 pecks) feed her all but
            // once in millions.
            for (int frame = 0; frame < 3000 && hen.AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() >= 0.5f; frame++)
            {
                PlayerLoopDriver.RunFrame(1f / 30);
                pecked |= hen.AIAgent.GetCurrentActivityFullName() == "ACAnimalHerbivoreEat";
            }

            // A worm (25 of a daily 100) takes a quarter of the hunger, the last one from 0.5 or more.
            Assert.True(pecked);
            Assert.InRange(hen.AIAgent.needs[Needs.AgentNeedName.Eat].GetValue(), 0.25f, 0.5f);
            Assert.All(world.animals.activeAnimals, animal => Assert.True(animal.IsWithinHerdPositionArea()));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AHerdHungryPastRelocatingButShortOfLeavingRelocatesAndStaysOnTheMap()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            Herd herd = null;
            world.NewGame(16, 16, w =>
            {
                // Chickens about in every season, which stay long wherever they are: only hunger moves them.
                AnimalAsset chicken = w.animals.GetAnimalAsset(AnimalName.Chicken);
                chicken.activeSeasons = chicken.activeSeasonsTropics = SeasonName.Spring | SeasonName.Summer | SeasonName.Autumn | SeasonName.Winter;
                w.animals.animalData.maxTimeToStayInBadBiomeMinutes = w.animals.animalData.maxTimeTOStayInGoodBiomeMinutes = 100000;
                AnimalData.Data chickens = w.animals.animalData.spawnData[(int)AnimalName.Chicken];
                chickens.minMaxFamiliesInHerd = new Vector2Int(3, 3);
                herd = w.animals.GenerateHerd(chickens);
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(8, 8, 0));
            });
            // Hungrier than the relocation threshold (0.7), short of the leaving one (1).
            foreach (ActiveAnimal hen in world.animals.activeAnimals)
                hen.AIAgent.SetNeed(Needs.AgentNeedName.Eat, 0.8f);

            uint start = world.game.GetWorldTime();
            world.game.SetGameSpeedLvl(3);
            while (world.game.GetWorldTime() < start + 10 * WorldTime.ticksPerMinute)
                PlayerLoopDriver.RunFrame(1f / 30);

            FieldInfo Field(string name) => typeof(Herd).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.False((bool)Field("wantsToLeave").GetValue(herd));
            Assert.False(herd.ShouldLeaveMap());
            Assert.True((uint)Field("lastRelocationTimestamp").GetValue(herd) > start);
            world.AssertNoExceptionsLogged();
        }
    }
}
