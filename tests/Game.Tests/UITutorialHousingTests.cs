using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tutorial's Housing chapter played through the screens of the program's scene, as its goals ask, up to the
    /// next chapter's first goals.</summary>
    [Collection("Game singletons")]
    public class UITutorialHousingTests : IClassFixture<TutorialGame>
    {
        readonly TutorialGame tutorialGame;

        public UITutorialHousingTests(TutorialGame tutorialGame) => this.tutorialGame = tutorialGame;

        static Vector3Int V(int x, int y) => new Vector3Int(x, y, 0);

        void Until(GoalGroupName group) => tutorialGame.FramesUntil(() => GameManager.instance.activeGoalGroupName == group, 3000);

        /// <summary>Free ground on screen, the view moved right with the keys until there is some.</summary>
        static Vector3Int Ground(int size)
        {
            for (int move = 0; ; move++)
                try { return WorldMenuGame.FreeGround(size, size, bare: false); }
                catch (Xunit.Sdk.XunitException) when (move < 20)
                {
                    for (int i = 0; i < 10; i++)
                        WorldMenuGame.Frame(() => PlayerManager.instance.mainInputActions.Global.MoveCamera.Trigger(Vector2.right));
                    WorldMenuGame.Frame(() => PlayerManager.instance.mainInputActions.Global.MoveCamera.Trigger(Vector2.zero));
                }
        }

        /// <summary>The view panned to a cell, once it is still.</summary>
        static void Show(Vector3Int cell)
        {
            CameraManager.instance.PanToPosition(cell);
            Vector3 view = Vector3.zero;
            for (int i = 0; i < 600 && view != Camera.main.transform.position; i++)
            {
                view = Camera.main.transform.position;
                WorldMenuGame.Frame();
            }
        }

        /// <summary>A zone drawn from the build menu's zones on free ground on screen.</summary>
        static Zone Zone(string tab, ZoneName name, int size = 3)
        {
            Vector3Int corner = Ground(size);
            ProductionGame.Build("Zones", tab, asset => asset is ZoneAsset zone && zone.zoneName == name, corner, corner + V(size - 1, size - 1));
            return ProductionGame.Cell(corner).zone;
        }

        [Fact]
        public void TheHousingChaptersGoalsAreDoneThroughTheScreensInOrderUpToTheNextChaptersFirstGoals()
        {
            StartGame game = tutorialGame.game;
            // The Intro chapter, as the glow tests play it.
            UITutorialGlowTests.PlayIntro(tutorialGame);
            UIClock clock = Object.FindObjectOfType<UIClock>();

            // The manor drawn, and a household given to each peasant family on its tenure scroll.
            Zone("Manor", ZoneName.Manor);
            var households = new[] { NPCProfessionName.Farming, NPCProfessionName.Foraging, NPCProfessionName.Fishing }.Select(profession =>
            {
                Zone household = Zone("Essentials", ZoneName.Household, 6);
                ProductionGame.GiveZone(household, ProductionGame.Family(profession));
                return household;
            }).ToList();
            Until(GoalGroupName.AssignWorkingZones);

            // The farmland, royal forest and fishing pool, each given to the family of its trade.
            foreach (var (zone, profession) in new[] { (ZoneName.Farmland, NPCProfessionName.Farming), (ZoneName.RoyalForest, NPCProfessionName.Foraging), (ZoneName.FishingPool, NPCProfessionName.Fishing) })
                ProductionGame.GiveZone(Zone("Essentials", zone), ProductionGame.Family(profession));
            Until(GoalGroupName.EnlistFirstServant);

            // A farmer who does not head his family made a servant in the population book.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<NPCListButton>().GetComponentInChildren<Button>());
            UIPopulationBook book = StartGame.Open<UIPopulationBook>();
            game.Frames(30);
            ActiveOrganization farmers = ProductionGame.Family(NPCProfessionName.Farming);
            book.familyList.GetActiveFamilyList().Single(item => item.FamilyListItemText.text == farmers.worldOrganization.GetOrganizationName()).button.onClick.Invoke();
            StartGame.Click(book.familytreeContent.GetComponentsInChildren<NPCTreeItem>().First(item => item.npc != null && item.npc != farmers.worldOrganization.GetHeadOfOrganization()
                && item.npc.activeNPC.NPCStateAllowsToJoinServantOrMilitary()).npcButton);
            StartGame.Click(book.forceToServantButton);
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
            StartGame.Click(book.closeButton);
            Until(GoalGroupName.SetupWarehouse);

            // A storefront in the camp's warehouse, built by the builders; wood, planks and straw offered there for
            // free on the finances book's trade tab.
            Zone warehouse = BuildManager.instance.zoneDB.GetZonesByType(ZoneName.Warehouse)[0];
            bool Bare(Vector3Int cell) => ProductionGame.Cell(cell) is var m && m.zone == warehouse && m.structure == null && m.structureBlueprint == null && m.trashpile == null;
            Vector3Int store = warehouse.GetZoneTiles().First(cell => Bare(cell) && Bare(cell + Vector3Int.up) && Bare(cell + Vector3Int.down));
            Show(store);
            ProductionGame.Build("Storage", null, asset => asset is StructureAsset structure && structure.structureName == StructureName.Storefront, store, store);
            StartGame.Click(clock.speedIV);
            tutorialGame.FramesUntil(() => ProductionGame.Cell(store).structure != null, 12000);
            StartGame.Click(SocietyTestScene.Get<Button>(UnityEngine.Object.FindObjectOfType<FinancesBookButton>(), "financesBookButton"));
            UIFinancesBook finances = StartGame.Open<UIFinancesBook>();
            game.Frames(30);
            StartGame.Click(finances.financeTabsController.tabItems.Cast<UIFinancesBookTabItem>().Single(item => item.tabName == FinancesTabName.Trade).button);
            UIWarehouseSellTab trade = finances.GetComponentInChildren<UIWarehouseSellTab>();
            foreach (var (resource, amount) in new[] { (ResourceName.Wood, 100), (ResourceName.WoodPlank, 200), (ResourceName.Straw, 500) })
            {
                UIWarehouseResourceCategoryOptionsItem category = trade.GetComponentsInChildren<UIWarehouseResourceCategoryOptionsItem>().First(item => item.items.Any(toggle => toggle.resource?.resourceName == resource));
                if (!category.isOpen)
                    StartGame.Click(category.categoryButton);
                StartGame.Click(category.items.Single(toggle => toggle.resource?.resourceName == resource).toggle);
                StartGame.Click(trade.sellMode);
                StartGame.Click(trade.sellSpecificToggle);
                trade.marketSettingsAmountInput.text = amount.ToString();
                StartGame.Click(trade.marketSettingsSetButton);
                StartGame.Click(trade.sellForFreeToggle);
            }
            Until(GoalGroupName.DonateResources);

            // Meals given on the book's giving tab to each peasant family, chosen in its list, once the book (which the
            // game may open again) has opened.
            tutorialGame.FramesUntil(() => finances.bookopened, 600);
            StartGame.Click(finances.financeTabsController.tabItems.Cast<UIFinancesBookTabItem>().Single(item => item.tabName == FinancesTabName.Donate).button);
            UIWarehouseGenericTab giving = finances.GetComponentInChildren<UIWarehouseGenericTab>();
            foreach (var (profession, amount) in new[] { (NPCProfessionName.Fishing, 150), (NPCProfessionName.Farming, 250), (NPCProfessionName.Foraging, 250) })
            {
                // The family by its profession's icon: two families may share a name.
                int family = giving.organizationSelectionDropdown.options.FindIndex(option => option.image == NPCManager.instance.GetProfessionIcon(profession));
                StartGame.Click(giving.organizationSelectionDropdown);
                StartGame.Click(UIMainMenuControlTests.Items(giving.organizationSelectionDropdown)[family]);
                UIWarehouseResourceCategoryItem meals = giving.categoryItemsPlayer.Values.First(category => category.categoryResourceItems.ContainsKey(ResourceName.NormalMeal));
                if (!meals.isOpen)
                    StartGame.Click(meals.categoryButton);
                UIWarehouseResourceListItem row = meals.categoryResourceItems[ResourceName.NormalMeal];
                row.amountInput.text = amount.ToString();
                StartGame.Click(row.actionButton);
            }
            Until(GoalGroupName.BuildHouseholds);
            StartGame.Click(finances.closeBookButton);

            // Each household walled round with hay, a wooden door in its front wall and a straw bed inside; the clock
            // run until its family has built them of the straw and planks it took at the storefront, and the next
            // chapter's first goals come.
            System.Func<IBuildMenuAsset, bool> hay = asset => asset is WallAsset wall && wall.wallName == WallName.HayWall;
            foreach (Zone household in households)
            {
                Vector3Int house = household.GetZoneTiles().OrderBy(cell => cell.x + cell.y).First();
                Show(house + V(2, 2));
                ProductionGame.Build("Walls", null, hay, house, house + V(0, 5));
                ProductionGame.Build("Walls", null, hay, house + V(1, 5), house + V(5, 5));
                ProductionGame.Build("Walls", null, hay, house + V(5, 0), house + V(5, 4));
                ProductionGame.Build("Walls", null, hay, house + V(1, 0), house + V(1, 0));
                ProductionGame.Build("Walls", null, hay, house + V(3, 0), house + V(4, 0));
                ProductionGame.Build("Walls", null, asset => asset is StructureAsset door && door.structureName == StructureName.WoodenDoor, house + V(2, 0), house + V(2, 0));
                ProductionGame.Build("Furniture", null, asset => asset is StructureAsset bed && bed.structureName == StructureName.StrawBed, house + V(2, 2), house + V(2, 2));
            }
            StartGame.Click(clock.speedIV);
            tutorialGame.FramesUntil(() => GameManager.instance.activeGoalGroupName == GoalGroupName.SetupFarm, 40000);
            game.AssertNoExceptionsLogged();
        }
    }
}
