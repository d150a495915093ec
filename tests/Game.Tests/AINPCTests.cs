/*
 * Tests the NPC simulation end to end. Each test opens a WorldScene and an AIWorld loaded with NPC
 * data, then starts a 16x16 game with a farming family spawned around cell (8, 8). It either
 * inspects the spawned members or sets a need and calls PlayerLoopDriver.RunFrame until a
 * condition holds or a frame cap runs out. Loops exit early on success, so the assertions after
 * them check the state that ended the loop. Every test finishes by checking that nothing logged an
 * exception.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, which matters here
    /// because WorldManager.instance and the other managers are shared singletons.
    /// </summary>
    [Collection("Game singletons")]
    public class AINPCTests
    {
        /// <summary>A new game with a farming family of the given size class (0: one person, 1: a couple, ...).</summary>
        static ActiveOrganization NewGameWithFamily(AIWorld world, int size)
        {
            // The family is only set inside the callback given to NewGame, so this returns null
            // unless NewGame invokes the callback before it returns.
            ActiveOrganization family = null;
            world.NewGame(16, 16, w => family = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(size, NPCProfessionName.Farming, false, 0, false), new Vector3Int(8, 8, 0)));
            return family;
        }

        [Fact]
        public void AFamilyIsGeneratedAndSpawnedOnTheMapWithItsNeedsGoalsAndActivities()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = NewGameWithFamily(world, 2);

            // A couple with one or two children, some with partners.
            int members = family.worldOrganization.GetMembers().Count;
            // A size class of 2 gives a couple with one or two children, some of them with
            // partners, so the member count falls between 3 and 6.
            Assert.InRange(members, 3, 6);
            // Every member of the world organization must have been spawned as an active NPC.
            Assert.Equal(members, family.GetActiveMembers().Count);
            // The number of distinct grid cells equals the number of members, so no two members
            // were placed on the same cell.
            Assert.Equal(members, family.GetActiveMembers().Select(npc => npc.AIAgent.GetPosInGrid()).Distinct().Count());
            foreach (ActiveNPC npc in family.GetActiveMembers())
            {
                Vector3Int cell = npc.AIAgent.GetPosInGrid();
                // Each member lies within two cells of the spawn point on both axes, a 5x5 square
                // centred on (8, 8).
                Assert.True(Mathf.Abs(cell.x - 8) <= 2 && Mathf.Abs(cell.y - 8) <= 2, "spawned at " + cell);
                Assert.True(WorldManager.instance.mapData[cell.x, cell.y].IsNPCWalkable());
                Assert.Contains(npc, world.npcs.activeNPC);
                Assert.Same(family, npc.GetActiveOrganization());
                // Every agent gets the full set of 11 needs, plus the named goal and activity
                // checked next.
                Assert.Equal(11, npc.AIAgent.needs.Count);
                Assert.Contains("GRemoveHungerPatient", npc.AIAgent.availableGoals.Keys);
                Assert.Contains("ACEatNormalMeal", npc.AIAgent.availableActivities.Keys);
            }
            // The head of the family carries the profession the business was generated with.
            Assert.True(family.worldOrganization.GetHeadOfOrganization().professions.ContainsKey(NPCProfessionName.Farming));
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AHungryNPCWithMealsPlansEatingAndEatsWhatCoversItsHunger()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveNPC npc = NewGameWithFamily(world, 0).GetActiveMembers()[0];
            // Hunger of 0.95 is close to full, so the agent should pick a goal that removes it.
            npc.AIAgent.SetNeed(Needs.AgentNeedName.Eat, 0.95f);
            var inventory = (Inventory)npc.GetInventory();
            inventory.AddResource(ResourceName.NormalMeal, 4);

            world.game.SetGameSpeedLvl(3);
            bool planned = false;
            // The loop ends once eating has been seen and the agent has dropped its goal, or after
            // 300 frames of 0.1 s each.
            for (int frame = 0; frame < 300 && !(planned && npc.AIAgent.currentGoal == null); frame++)
            {
                PlayerLoopDriver.RunFrame(0.1f);
                // The |= latches the flag, because the current activity is no longer the meal by
                // the time the goal completes.
                planned |= npc.AIAgent.GetCurrentActivityFullName() == "ACEatNormalMeal";
            }

            Assert.True(planned);
            Assert.Equal("G_RemoveHunger", npc.AIAgent.lastGoalIfSuccessful?.GetGoalName());
            // A normal meal weighs a meal (NPCData's 250 per meal) and takes 1 / (0.8 * 2) = 0.625 of the hunger: one is
            // eaten against 0.95 (a second would overshoot it), and the hunger grows a little while it is eaten.
            float hunger = npc.AIAgent.needs[Needs.AgentNeedName.Eat].GetValue();
            // 0.95 - 0.625 = 0.325, and up to 0.05 more is allowed for hunger that builds up while
            // eating, giving a range of 0.325 to 0.375.
            Assert.InRange(hunger, 0.95f - 0.625f, 0.95f - 0.625f + 0.05f);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ThePlannerGivesTheCheapestPlanThatReachesTheGoalFromWhatTheNPCHas()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveNPC npc = NewGameWithFamily(world, 0).GetActiveMembers()[0];
            npc.AIAgent.SetNeed(Needs.AgentNeedName.Eat, 0.95f);
            var inventory = (Inventory)npc.GetInventory();
            // A planner of the NPC's own activities, as its agent keeps one.
            var planner = new GOAPPlanner(npc.AIAgent);
            foreach (AIActivity activity in npc.AIAgent.availableActivities.Values)
                planner.AddActivityToPlanner(activity);
            AIGoal hunger = npc.AIAgent.availableGoals["G_RemoveHunger"];
            // Returns the full name of the plan's final activity, or null when ConstructPlan finds
            // no plan.
            string Eats() => planner.ConstructPlan(hunger)?.Last().activity.GetActivityFullName();

            // With nothing to eat and nowhere to get it there is no plan; an idle NPC can always walk off its boredom.
            Assert.Null(Eats());
            Assert.Contains("Walk", planner.ConstructPlan(npc.AIAgent.availableGoals["G_LoseBoredom"]).Last().activity.GetActivityFullName());
            inventory.AddResource(ResourceName.SimpleMeal, 4);
            // With simple meals in the inventory, a plan exists and it ends in eating one.
            Assert.Equal("ACEatSimpleMeal", Eats());
            // With both meals the lighter eating activity wins; which meal that is depends on the NPC.
            inventory.AddResource(ResourceName.NormalMeal, 4);
            AIActivity normal = npc.AIAgent.availableActivities["ACEatNormalMeal"], simple = npc.AIAgent.availableActivities["ACEatSimpleMeal"];
            // The two weights must differ; if they were equal, the test could not tell which
            // activity the planner ought to prefer.
            Assert.NotEqual(normal.GetWeight(), simple.GetWeight());
            Assert.Equal((normal.GetWeight() < simple.GetWeight() ? normal : simple).GetActivityFullName(), Eats());
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AStarvingNPCDiesAndItsCorpseLiesWhereItFell()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = NewGameWithFamily(world, 0);
            ActiveNPC npc = family.GetActiveMembers()[0];
            WorldNPC person = npc.worldNPC;
            // Full hunger takes a full-health NPC's life in an hour; there is nothing to eat.
            var eat = (Needs.EatNeedNPCDefinition)npc.AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition();
            // Shortening the starvation time to 60 game minutes lets the death happen inside the
            // frame cap.
            eat.fullHPStarveDuration = new Duration { durationMinutes = 60 };
            npc.AIAgent.SetNeed(Needs.AgentNeedName.Eat, 1f);

            world.game.SetGameSpeedLvl(3);
            // Runs at most 600 frames of 1/30 s and stops as soon as the NPC leaves the active
            // list.
            for (int frame = 0; frame < 600 && world.npcs.activeNPC.Contains(npc); frame++)
                PlayerLoopDriver.RunFrame(1f / 30);

            Assert.DoesNotContain(npc, world.npcs.activeNPC);
            Assert.DoesNotContain(npc, family.GetActiveMembers());
            Assert.True(person.wasRemovedByDeath);
            Assert.Equal(AIAgentDamageType.Hunger, person.deathDamageType);
            Corpse corpse = Assert.Single(world.corpses.CorpseDB.GetAllItems());
            // The agent still reports the cell where it was last, and the corpse must be placed on
            // that same cell.
            Assert.Equal(npc.AIAgent.GetPosInGrid(), corpse.GetPosInGrid());
            Assert.Same(person.baseNPC, corpse.mortalBase);
            world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AChildComesOfAgeOnItsBirthdayAndGainsAnAdultsHealth()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveNPC child = NewGameWithFamily(world, 2).GetActiveMembers().First(npc => npc.ageGroup == NPCAgeGroup.Young);
            // With 20 years of life, adulthood starts at 4: the child turns 4 in half an hour.
            Assert.Equal(4u, world.npcs.GetAdulthoodStartAge());
            // Birth time set to 4 years minus 1800 seconds before now, so the fourth birthday
            // falls 1800 game seconds ahead.
            child.baseNPC.birthTime = world.game.GetWorldTime() - 4 * WorldTime.GetYearLengthInSeconds() + 1800;
            Assert.True(child.AIAgent.GetMaxHealth() < 1f);

            world.game.SetGameSpeedLvl(3);
            // 300 frames of 1/30 s make 10 real seconds. Speed level 3 runs 4 * 128 = 512 game
            // seconds per real second, so about 5120 game seconds pass, well beyond the 1800
            // needed.
            for (int frame = 0; frame < 300 && child.ageGroup == NPCAgeGroup.Young; frame++)
                PlayerLoopDriver.RunFrame(1f / 30);

            Assert.Equal(NPCAgeGroup.Adult, child.ageGroup);
            Assert.Equal(4u, child.baseNPC.GetAgeInYears());
            // Compared to three decimal places, because max health is a float.
            Assert.Equal(1f, child.AIAgent.GetMaxHealth(), 3);
            world.AssertNoExceptionsLogged();
        }
    }
}
