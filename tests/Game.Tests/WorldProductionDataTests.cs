/*
 * Adds tests to two partial test classes, using their shared world, game log and UI helpers. The
 * first runs a production world until the farm's zone reports potatoes, then checks the log for a
 * Farmland warning. The second opens the Production build menu, hovers over build items, and
 * compares the recipe and produce rows in the hover with the data on each item's StructureAsset.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public partial class WorldProductionTests
    {
        [Fact]
        public void TheFarmlandsHarvestIsCountedInItsZonesProductionWithNoWarning()
        {
            // The zone is looked up again on every call, so the condition polled by Run sees the
            // current state. If the zone behaviour is not a production zone, `as` gives null and
            // the call throws.
            ZoneBehaviors.IResourceProductionZone Farmland() => ProductionGame.Cell(world.farm).zone.GetZoneBehaviour() as ZoneBehaviors.IResourceProductionZone;
            Assert.True(world.Run(() => Farmland().GetProductionTracker().GetProducedResources().Any(produced => produced.first == ResourceName.Potato), 11));
            // TrimEnd removes any carriage return left by splitting on '\n', so the " Farmland"
            // suffix still matches at the end of each line.
            Assert.DoesNotContain(world.game.Log.Split('\n'), line => line.Contains("that is not tracked!") && line.TrimEnd().EndsWith(" Farmland"));
            world.game.AssertNoExceptionsLogged();
        }
    }

    public partial class UIHoverTests
    {
        /// <summary>
        /// Joins the rows into one line, for example inputs "1 A" and "2 B" with output "1 C" give
        /// "1 A, 2 B -&gt; 1 C".
        /// </summary>
        static string Recipe(System.Collections.Generic.IEnumerable<string> inputs, System.Collections.Generic.IEnumerable<string> outputs) => string.Join(", ", inputs) + " -> " + string.Join(", ", outputs);
        /// <summary>
        /// The amount comes first and the localized resource name second, for example amount 3
        /// gives "3 " followed by the display name.
        /// </summary>
        static string Row(ResourceCostTupleSO tuple) => tuple.second + " " + LocalizationManager.GetDisplayName(tuple.first.resourceName);

        [Fact]
        public void AProductionItemsHoverListsTheRecipesMadeThereAndAGatheringSpotsWhatItGathers()
        {
            BuildMenuToggle production = Category("Production");
            // Single throws unless there is exactly one tab named "Essentials".
            StartGame.Click(production.buildMenuScrollview.GetComponentsInChildren<GameMenuPanelCategoryToggle>().Single(tab => tab.name == "Essentials").toggle);
            BuildMenuItemButton Item(StructureName name) => production.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => button.menuAsset is StructureAsset structure && structure.structureName == name);

            // The cauldron: each recipe cooked there, its inputs beside its outputs, in two columns.
            BuildMenuItemButton cauldron = Item(StructureName.Cauldron);
            BuildItemHover hover = Enter<BuildItemHover>(cauldron.buildItemHover);
            ProductionRecipe[] recipes = ((StructureAsset)cauldron.menuAsset).productionRecipes;
            Assert.Contains(recipes, recipe => recipe.cost.Single().first.resourceName == ResourceName.Milk && recipe.production.Single().first.resourceName == ResourceName.CookedMilk);
            // The expected and shown recipes are compared as ordered sequences, so the hover must
            // list them in the asset's order.
            Assert.Equal(recipes.Select(recipe => Recipe(recipe.cost.Select(Row), recipe.production.Select(Row))),
                hover.recipesTable.GetComponentsInChildren<RecipeListItem>().Select(row => Recipe(Rows(row.costList), Rows(row.productList))));
            Assert.True(hover.recipesC2Table.GetComponentsInChildren<RecipeListItem>().Any());
            Leave(cauldron.buildItemHover, hover);

            // The farming spot: the crops harvested there.
            BuildMenuItemButton spot = Item(StructureName.FarmingSpot);
            hover = Enter<BuildItemHover>(spot.buildItemHover);
            Assert.Contains(LocalizationManager.GetDisplayName(ResourceName.Carrot), Rows(hover.producesTable));
            Assert.Equal(((StructureAsset)spot.menuAsset).rawProduction.Select(resource => LocalizationManager.GetDisplayName(resource.resourceName)), Rows(hover.producesTable));
            Leave(spot.buildItemHover, hover);
            // Clicking the category toggle a second time closes the build menu before the log is
            // checked.
            StartGame.Click(production.buildMenuToggle);
            AssertNoExceptionsLogged();
        }
    }
}
