using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class AICooperationTests
    {
        /// <summary>Runs frames of a 30th of a second at speed III until done or the frames run out; notes each agent's activities.</summary>
        static Dictionary<AIAgent, HashSet<string>> Run(AIWorld world, int frames, System.Func<bool> done)
        {
            var seen = new Dictionary<AIAgent, HashSet<string>>();
            world.game.SetGameSpeedLvl(3);
            for (int frame = 0; frame < frames && !done(); frame++)
            {
                PlayerLoopDriver.RunFrame(1f / 30);
                foreach (AIAgent agent in world.npcs.activeNPC.Select(n => n.AIAgent).Concat(world.animals.activeAnimals.Select(a => a.AIAgent)))
                {
                    if (!seen.TryGetValue(agent, out HashSet<string> names))
                        seen[agent] = names = new HashSet<string>();
                    names.Add(agent.GetCurrentActivityFullName());
                }
            }
            return seen;
        }

        [Fact]
        public void ABoarAndASowOfAWildHerdMateAndTheSowGivesBirthToAPiglet()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            Herd herd = null;
            world.NewGame(16, 16, w =>
            {
                // A herd of one boar and one sow; a sow always conceives and gives birth to one piglet an hour later.
                AnimalAsset pig = w.animals.GetAnimalAsset(AnimalName.Pig);
                pig.pregnancyMaxRoll = 1;
                pig.minMaxHoursToGiveBirth = new Vector2Int(1, 1);
                pig.minMaxKidsWhenBirth = new Vector2Int(1, 1);
                AnimalData.Data pigs = w.animals.animalData.spawnData[(int)AnimalName.Pig];
                pigs.chanceToSpawnWithPartner = 1f;
                pigs.chanceToSpawnWithKids = -1f;
                herd = w.animals.GenerateHerd(pigs);
                // The herd spawns from the end of its list, so the sow comes first and has the lower id: a partner
                // with the higher id can start a frame after the other and lose it before it is done.
                herd.GetAnimals()[0].baseAnimal.gender = Gender.Male;
                herd.GetAnimals()[1].baseAnimal.gender = Gender.Female;
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(8, 8, 0));
            });
            List<ActiveAnimal> pair = world.animals.activeAnimals.ToList();
            ActiveAnimal sow = pair.Single(a => a.baseAnimal.gender == Gender.Female), boar = pair.Single(a => a.baseAnimal.gender == Gender.Male);
            // Both want to mate (above a threshold of 0.5).
            foreach (ActiveAnimal animal in pair)
            {
                var mate = (Needs.ProcreateNeedAnimalDefinition)animal.AIAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
                mate.procreationHaveSexThreshold.percentage = mate.procreationHaveSexMinThreshold.percentage = 0.5f;
                animal.AIAgent.SetNeed(Needs.AgentNeedName.Procreate, 0.9f);
            }

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => herd.GetAnimals().Count > 2);

            Assert.All(pair, a => Assert.Contains("ACAnimalHaveSex", seen[a.AIAgent]));
            Assert.Contains("ACAnimalGiveBirth", seen[sow.AIAgent]);
            Assert.Equal(3, herd.GetAnimals().Count);
            ActiveAnimal piglet = world.animals.activeAnimals.Single(a => !pair.Contains(a));
            Assert.Equal(AnimalAgeGroup.Kid, piglet.baseAnimal.animalAgeGroup);
            Assert.Same(herd, piglet.GetHerd());
            Assert.Equal(new[] { sow.baseAnimal, boar.baseAnimal }, piglet.baseAnimal.parents);
            Assert.False(sow.isFertalized);
            Assert.True(sow.AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() < 0.5f);
            world.AssertNoExceptionsLogged();
        }
    
        /// <summary>
        /// A new game whose ruling family's members, of the given kinds, are placed in the demesne's work group of
        /// that name (the family goals of a ruling member come with a work group).
        /// </summary>
        static ActiveOrganization NewGameWithRulingFamily(AIWorld world, WorkGroupName group, WorkGroupCategory members)
        {
            WorkGroupDefinition definition = world.npcs.workGroupFactory.GetWorkGroupDefinition(group);
            definition.workGroupCategory = members;
            definition.allowedClassType = (SocialClassType)7;
            definition.allowedWorkGroupHierarchyTypes = (WorkGroupHierarchyType)3;
            world.NewGame(16, 16);
            return world.player.GetActiveRulingOrganization();
        }

        [Fact]
        public void ARulersPregnantPartnerGivesBirthAndTheChildIsBornIntoTheFamily()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = NewGameWithRulingFamily(world, WorkGroupName.Ruler, WorkGroupCategory.Ruler);
            ActiveNPC ruler = family.GetHeadOfOrganization().activeNPC, mother = ruler.GetPartner().activeNPC;
            List<ActiveNPC> members = family.GetActiveMembers().ToList();
            mother.isPregnant = true;
            mother.hoursTillBirth = 1;
            mother.nextChildFather = ruler.baseNPC;

            Dictionary<AIAgent, HashSet<string>> seen = Run(world, 900, () => family.GetActiveMembers().Count > members.Count);

            Assert.Contains("ACNPCGiveBirth", seen[mother.AIAgent]);
            ActiveNPC child = family.GetActiveMembers().Single(n => !members.Contains(n));
            Assert.Equal(NPCAgeGroup.Young, child.ageGroup);
            Assert.Equal(0u, child.baseNPC.GetAgeInYears());
            Assert.Contains(child.baseNPC, mother.baseNPC.children);
            Assert.Contains(child.baseNPC, ruler.baseNPC.children);
            Assert.Same(family, child.GetActiveOrganization());
            Assert.False(mother.isPregnant);
            world.AssertNoExceptionsLogged();
        }
}
}
