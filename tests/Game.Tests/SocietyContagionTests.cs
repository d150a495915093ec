/*
 * Tests how health conditions spread and arise: a sick NPC or hen passes its sickness on the hour
 * to those within the spread radius, and hits, a return from war, a wolf's bite and heavy labor
 * give injuries. Each test builds a scene and an AI world and fetches a condition definition
 * through Condition. It raises that condition's chance to 1 so the outcome is certain, and adds
 * the condition to the lists that let agents take or deal it. It then sets off the event and
 * asserts the debuff is present and that nothing logged an exception.
 */
using System.Linq;
using Debuffs;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shares the "Game singletons" xUnit collection, so these tests do not run in parallel with
    /// other tests of that collection that change the same manager singletons.
    /// </summary>
    [Collection("Game singletons")]
    public class SocietyContagionTests
    {
        /// <summary>The shipped-kind definition of a health condition, as the test world holds it.</summary>
        internal static HealthConditionDebuffDefinition Condition(AgentHealthConditionDebuffType type, HealthConditionType kind)
        {
            // The definition comes from the DebuffManager singleton, and the tests set their
            // chances on the object returned here before the debuffs are created or triggered.
            var definition = DebuffManager.instance.debuffFactory.GetHealthConditionDebuffDefinition(type);
            definition.healthConditionType = kind;
            definition.durationType = DebuffDefinition.DurationType.Specified;
            // A fixed duration of 48 * 60 = 2880 minutes, two in-game days, so a condition taken
            // during a test has not run out when the assertions check it.
            definition.duration.durationMinutes = 48 * 60;
            return definition;
        }

        [Fact]
        public void ASickNPCPassesItsSicknessToTheNPCsNearItOnTheHour()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            HealthConditionDebuffDefinition flu = Condition(AgentHealthConditionDebuffType.Flu, HealthConditionType.Sickness);
            // A spread chance of 1 makes every NPC in range catch the flu, so a single hour tick
            // decides the outcome.
            flu.probabilityToSpread = 1f;
            // A family of three to six at the middle of a 32x32 map, the ruling family in its far corner.
            ActiveOrganization family = null;
            world.NewGame(32, 32, w => family = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(2, NPCProfessionName.Farming, false, 0, false), new Vector3Int(8, 8, 0)));
            // The modules a new game starts with (the menu's default), Sickness among them.
            world.game.activeGameModules = GameManager.DefaultGameModules;
            // The radius of 7 reaches the family gathered around (8, 8) but not the ruling family
            // in the map's far corner, which is checked below.
            DebuffManager.instance.healthConditionSpreadData.spreadRadius = 7;
            ActiveNPC sick = family.GetActiveMembers()[0];
            ((IDebuffModuleOwner<AgentHealthConditionDebuffType>)sick.worldNPC).GetDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AgentHealthConditionDebuffType.Flu));
            // A local function used both for the precondition and for the final assertions.
            bool Caught(ActiveNPC npc) => npc.worldNPC.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.Flu);
            // Before the tick only the NPC given the flu has it, so any later case of it comes
            // from spreading.
            Assert.DoesNotContain(family.GetActiveMembers(), npc => npc != sick && Caught(npc));

            // Only prints diagnostics each hour (the modules, how many NPCs stand near the sick
            // one's interaction cell, and the family's positions); no assertion depends on it.
            world.game.onHourTick.AddListener((h, d) => System.Console.WriteLine("HOUR " + h + " mods " + world.game.activeGameModules + " near " + world.npcs.GetNPCsInAreaForInteraction(sick.GetInteractionCellID()).Count + " " + string.Join(",", family.GetActiveMembers().Select(n => n.GetPosInGrid().ToString()))));
            SocietyTown.RunThroughHourTick(world);

            // Every member passes, the first one included, who has had the flu since before the
            // tick.
            Assert.All(family.GetActiveMembers(), npc => Assert.True(Caught(npc)));
            Assert.DoesNotContain(PlayerManager.instance.GetActiveRulingOrganization().GetActiveMembers(), Caught);
            world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void ASickHenPassesHerSicknessToHerHerdAndTheCarnivoresGridKeepsOnlyCarnivores()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            HealthConditionDebuffDefinition flu = Condition(AgentHealthConditionDebuffType.Flu, HealthConditionType.Sickness);
            flu.probabilityToSpread = 1f;
            Herd herd = null;
            world.NewGame(16, 16, w =>
            {
                AnimalData.Data chickens = w.animals.animalData.spawnData[(int)AnimalName.Chicken];
                // Fixing both the minimum and the maximum at 3 gives a herd with several hens, so
                // one of them can pass the flu to another.
                chickens.minMaxFamiliesInHerd = new Vector2Int(3, 3);
                herd = w.animals.GenerateHerd(chickens);
                w.animals.SpawnHerdImmediate(herd, new Vector3Int(8, 8, 0));
            });
            world.game.activeGameModules = GameManager.DefaultGameModules;
            DebuffManager.instance.healthConditionSpreadData.spreadRadius = 7;
            ActiveAnimal hen = herd.GetActiveAnimals()[0];
            ((IDebuffModuleOwner<AgentHealthConditionDebuffType>)hen.worldAnimal).GetDebuffModule().AddDebuff(DebuffManager.instance.CreateDebuff(AgentHealthConditionDebuffType.Flu));

            SocietyTown.RunThroughHourTick(world);

            Assert.Contains(herd.GetActiveAnimals(), other => other != hen && other.worldAnimal.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.Flu));
            // The hen's low-res cell holds no targets in the carnivores' grid, since only
            // carnivores are kept there.
            Assert.Empty(WorldManager.instance.carnivoreGrid.GetTargets(hen.GetLowResCellID()));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AHitWorkAndAReturnFromWarInjureAtTheConditionsDefinedChance()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            HealthConditionDebuffDefinition cut = Condition(AgentHealthConditionDebuffType.Cut, HealthConditionType.Injury);
            HealthConditionDebuffDefinition fracture = Condition(AgentHealthConditionDebuffType.ArmFracture, HealthConditionType.Fracture);
            HealthConditionDebuffDefinition swelling = Condition(AgentHealthConditionDebuffType.Swelling, HealthConditionType.Injury);
            // The chained assignment sets both chances to 1, so whether a hit cuts or breaks
            // depends only on the damage threshold.
            cut.probabilityPerTrigger = fracture.probabilityPerTrigger = 1f;
            // Heavy work swells a joint within the hour.
            swelling.developsInActivityLaborCategories = ActivityLaborCategory.Heavy;
            swelling.probabilityPerHour = 1f;
            // NPCs take and deal cuts and fractures; a hit above half the health can break a bone.
            world.npcs.npcData.receivableHealthConditionDebuffs.AddRange(new[] { cut, fracture, swelling });
            world.npcs.npcData.damageDealtHealthConditionDebuffs.AddRange(new[] { cut, fracture });
            // With the threshold at half the health, the hit of 0.1 below stays under it and cuts
            // without breaking a bone.
            world.ai.fightingData.fractureDamageThreshold = 0.5f;
            // A minimum and maximum of 1 gives each soldier back from war exactly one random
            // injury.
            MilitaryManager.instance.militaryData.warMinMaxRandomInjuries = Vector2Int.one;
            ActiveNPC[] couple = SocietyTown.NewGameWithFamily(world, 1).GetActiveMembers().ToArray();
            bool Has(ActiveNPC npc, AgentHealthConditionDebuffType type) => npc.worldNPC.healthConditionDebuffModule.HasDebuff(type);

            // A light blow cuts; it breaks nothing.
            couple[0].OnHit(couple[1].AIAgent, 0.1f);
            Assert.True(Has(couple[0], AgentHealthConditionDebuffType.Cut));
            Assert.False(Has(couple[0], AgentHealthConditionDebuffType.ArmFracture));

            // An hour of heavy work, as an activity of that kind reports it when done.
            DebuffManager.instance.TryApplyLaborDebuffs(couple[0].AIAgent, 3600f, ActivityLaborCategory.Heavy);
            Assert.True(Has(couple[0], AgentHealthConditionDebuffType.Swelling));

            // A soldier back from war brings his one injury and a fracture.
            couple[1].worldNPC.ApplyHealthConditionsAndMarkFromWar();
            Assert.True(Has(couple[1], AgentHealthConditionDebuffType.Cut));
            Assert.True(Has(couple[1], AgentHealthConditionDebuffType.ArmFracture));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AWolfsBiteBitesTheVillagerItHits()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            HealthConditionDebuffDefinition bite = Condition(AgentHealthConditionDebuffType.Bite, HealthConditionType.Injury);
            bite.probabilityPerTrigger = 1f;
            // Villagers can be bitten; wolves bite.
            world.npcs.npcData.receivableHealthConditionDebuffs.Add(bite);
            // Adding the bite to the wolf's asset makes any hit from a wolf able to bite.
            world.animals.GetAnimalAsset(AnimalName.Wolf).damageDealtHealthConditionDebuffs.Add(bite);
            ActiveOrganization family = null;
            Herd pack = null;
            world.NewGame(16, 16, w =>
            {
                family = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateFamilyBusiness(1, NPCProfessionName.Farming, false, 0, false), new Vector3Int(8, 8, 0));
                pack = w.animals.GenerateHerd(w.animals.animalData.spawnData[(int)AnimalName.Wolf]);
                w.animals.SpawnHerdImmediate(pack, new Vector3Int(4, 4, 0));
            });
            ActiveNPC villager = family.GetActiveMembers()[0];

            // The first wolf of the pack hits the villager for 0.1, which is enough to carry the
            // wolf's bite.
            villager.OnHit(pack.GetActiveAnimals()[0].AIAgent, 0.1f);

            Assert.True(villager.worldNPC.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.Bite));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void HeavyWorkDoneToItsEndSwellsAJointAtTheConditionsDefinedChance()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            HealthConditionDebuffDefinition swelling = Condition(AgentHealthConditionDebuffType.Swelling, HealthConditionType.Injury);
            swelling.developsInActivityLaborCategories = ActivityLaborCategory.Heavy;
            swelling.probabilityPerHour = 1f;
            world.npcs.npcData.receivableHealthConditionDebuffs.Add(swelling);
            ActiveNPC worker = SocietyTown.NewGameWithFamily(world, 1).GetActiveMembers()[0];
            // A minute of one of the worker's activities, done as heavy work and run to its end.
            AIActivity work = worker.AIAgent.availableActivities.Values.First(activity => activity != worker.AIAgent.CAPlanStep?.activity);
            // Sets the activity's labor category by reflection, so the activity counts as heavy
            // work when it reports its time.
            AIWorld.SetField(work, "activityLaborCategory", ActivityLaborCategory.Heavy);
            // Runs the activity as a coroutine for 60 seconds without its progress bar; the loop
            // below drives it by hand.
            System.Collections.IEnumerator run = work.ExecuteForTime(60f, showBar: false);
            // Each MoveNext is followed by one frame. The 1000-frame cap ends the loop even if the
            // coroutine never finishes, and the assertion then decides the test.
            for (int frame = 0; frame < 1000 && run.MoveNext(); frame++)
                WorldScene.Frame();

            // Though the work lasted only a minute, the chance per hour of 1 is expected to give
            // the swelling once the activity has run to its end.
            Assert.True(worker.worldNPC.healthConditionDebuffModule.HasDebuff(AgentHealthConditionDebuffType.Swelling));
            world.AssertNoExceptionsLogged();
        }
    }
}
