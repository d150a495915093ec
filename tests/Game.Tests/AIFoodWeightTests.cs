using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>Food against hunger in play: each shipped food weighs a meal (README), so a unit eases its part of it.</summary>
    [Collection("Game singletons")]
    public class AIFoodWeightTests
    {
        [Fact]
        public void AVillagerEatsTheUnitsItsHungerNeedsAndEachUnitEasesItsPartOfTheHunger()
        {
            using StartGame game = StartGame.NewGame(standard: true);
            game.Frames(1);
            StartGame.Click(Object.FindObjectOfType<UIIntroScreen>().confirmName);
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedIV);
            // Each villager's eating step while it is watched: the food, the units planned, the hunger when the step was
            // first seen and in the last frame.
            var eating = new Dictionary<ActiveNPC, (ActivityPlanStep step, ResourceName food, int units, float atStart, float last)>();
            bool partlyEased = false;
            uint end = GameManager.instance.GetWorldTime() + 2 * WorldTime.GetDayLengthInSeconds();
            while (!partlyEased && GameManager.instance.GetWorldTime() < end)
            {
                InputSystem.Update();
                PlayerLoopDriver.RunFrame(1f / 3);
                foreach (ActiveNPC npc in NPCManager.instance.activeNPC)
                {
                    float hunger = npc.AIAgent.needs[Needs.AgentNeedName.Eat].GetValue();
                    ActivityPlanStep step = npc.AIAgent.CAPlanStep;
                    if (eating.TryGetValue(npc, out var seen) && hunger < seen.last)
                    {
                        // Eaten: as ACEat's comment counts, the units that the hunger needs (at least one), each easing
                        // 1 / (quality * 2 * weightPerMeal / weight) of it, a part below the whole (a frame's growth aside).
                        float perUnit = ACEat.CalculateFoodReplenishValue(seen.food);
                        Assert.InRange(perUnit, 0.5f, 0.72f);
                        Assert.Equal(Mathf.Max(1, Mathf.FloorToInt(seen.atStart / perUnit)), seen.units);
                        Assert.InRange(hunger, Mathf.Clamp01(seen.last - seen.units * perUnit), Mathf.Clamp01(seen.last - seen.units * perUnit) + 0.01f);
                        partlyEased |= hunger > 0;
                        eating.Remove(npc);
                    }
                    else if (seen.step != null && step == seen.step)
                        eating[npc] = (seen.step, seen.food, seen.units, seen.atStart, hunger);
                    else if (step?.activity is ACEat && step.consumption.Count > 0)
                        eating[npc] = (step, step.consumption.First().Key, step.consumption.First().Value, hunger, hunger);
                    else
                        eating.Remove(npc);
                }
            }
            // A hunger above a unit's part fell by that part and no more.
            Assert.True(partlyEased);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ACookWithMuchMeatAndSomeWheatPlansANormalMealOfHalfEach()
        {
            using var scene = new WorldScene();
            using var world = new AIWorld().WithNPCData();
            ActiveOrganization family = null;
            world.NewGame(16, 16, w => family = w.npcs.SpawnFamilyImmediate(w.npcs.GenerateFamilyBusiness(0, NPCProfessionName.Farming, false, 0, false), new Vector3Int(8, 8, 0)));
            ActiveNPC cook = family.GetActiveMembers()[0];
            EconomyManager.instance.resourceFactory.GetResourceDefinition(ResourceName.Meat).cookingIngredient = CookingIngredient.Meat;
            EconomyManager.instance.resourceFactory.GetResourceDefinition(ResourceName.Wheat).cookingIngredient = CookingIngredient.Grain;
            // The family's home with a cauldron, and a chest of theirs holding 600 meat and 200 wheat (a unit weighs 1, a meal 250).
            SocietyTown.DrawZone(ZoneName.Household, new Vector3Int(3, 3, 0), new Vector3Int(7, 7, 0), false, family);
            SocietyTown.Build(scene, StructureName.Cauldron, new Vector3Int(5, 5, 0), InventoryType.WorkStation);
            Structure chest = SocietyTown.Build(scene, StructureName.Chest, new Vector3Int(10, 5, 0), InventoryType.Chest);
            family.GetOrganizationInanimateCollection().AddTargetable(chest);
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Meat, 600);
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Wheat, 200);
            family.mealTargetsAreAutomated = false;
            family.normalMealsTarget = 3;

            GOAPPlanner.GOAPEdge edge = cook.AIAgent.availableActivities["ACStoreCookingIngredientInCauldronByFamily"].CalculateContext(new GOAPPlanner.GOAPNode(new GPrepareMeals(family), cook.AIAgent));

            // Three meals would need 375 besides the meat; the 200 wheat cover one meal, half meat and half wheat.
            Assert.Contains(edge.effects, effect => effect.first == "SCIC_" + (int)ResourceName.NormalMeal + "_1");
            Assert.Equal(new[] { "Meat=125", "Wheat=125" }, edge.consumption.Select(cost => cost.first + "=" + cost.second).OrderBy(cost => cost));
            world.AssertNoExceptionsLogged();
        }
    }
}
