/*
 * Checks that the oven's build-menu hover shows its multi-step bakery chain as a single
 * dough-to-bread recipe, using the UIHoverTests helpers to open the category, enter and leave the
 * hover, and render recipe rows as text.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public partial class UIHoverTests
    {
        [Fact]
        public void TheOvensHoverListsTheBreadBakedThereFromItsDough()
        {
            // The oven bakes in steps (load the dough, bake, collect the bread): its hover shows the chain as one recipe.
            BuildMenuToggle production = Category("Production");
            StartGame.Click(production.buildMenuScrollview.GetComponentsInChildren<GameMenuPanelCategoryToggle>().Single(tab => tab.name == "Peasants").toggle);
            BuildMenuItemButton oven = production.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => button.menuAsset is StructureAsset structure && structure.structureName == StructureName.Oven);
            BuildItemHover hover = Enter<BuildItemHover>(oven.buildItemHover);
            // Each recipe row is rendered as text such as "1 Dough -> 1 Bread", built from
            // localized display names, so the check follows the active locale.
            Assert.Contains("1 " + LocalizationManager.GetDisplayName(ResourceName.Dough) + " -> 1 " + LocalizationManager.GetDisplayName(ResourceName.Bread),
                hover.recipesTable.GetComponentsInChildren<RecipeListItem>().Select(row => Recipe(Rows(row.costList), Rows(row.productList))));
            Leave(oven.buildItemHover, hover);
            StartGame.Click(production.buildMenuToggle);
            AssertNoExceptionsLogged();
        }
    }
}
