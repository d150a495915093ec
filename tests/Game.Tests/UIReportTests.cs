using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The reports in a new game, opened by their openers on the HUD of the program's scene: the market
    /// price list, the accounting report and its tabs, and the cheat screen with what it opens.
    /// </summary>
    [Collection("Game singletons")]
    public class UIReportTests
    {
        static string Name(ResourceName resource) => LocalizationManager.GetDisplayName(resource);

        [Fact]
        public void MarketPriceListShowsTheTradedGoodsAndItsSwitchesSetTheirPolicy()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Object.FindObjectOfType<MarketPriceListButton>().GetComponentInChildren<Button>());
            var list = StartGame.Open<UIMarketPriceList>();

            // The first tab lists the food the market sells, the meals among it, the rows in view each at its market price.
            IEnumerable<string> Traded(ResourceType type) => EconomyManager.instance.GetTradeableResourceOfType(type).Select(good => Name(good.resourceName)).OrderBy(name => name);
            IEnumerable<string> Listed(UIMarketPriceListTab tab) => tab.itemsInView.Select(item => Name(item.resource)).OrderBy(name => name);
            UIMarketPriceListTab food = list.startingTab.linkedTab;
            Assert.Equal(Traded(ResourceType.Food), Listed(food));
            Assert.Contains(Name(ResourceName.NormalMeal), Listed(food));
            ResourceName first = food.itemsInView[0].resource, second = food.itemsInView[1].resource;
            UIMarketPriceListItem row = food.GetComponentsInChildren<UIMarketPriceListItem>()[0];
            Assert.Equal(Name(first), row.itemName.text);
            Assert.Equal(Utils.GetMoneyDistribution(MarketManager.instance.GetMarketPrice(first)).copper.ToString(), row.priceItem.copperPrice.text);

            // The row's switch stops caravans buying that good, the one over the list any good of the tab.
            var policies = EconomyManager.instance.resourceMarketPolicies;
            StartGame.Click(row.caravanBuyAllowed.buttonLeft);
            Assert.False(policies[first].caravansAllowedToBuy);
            Assert.True(policies[second].caravansAllowedToBuy);
            StartGame.Click(list.toggleCaravanBuyOnAll.buttonLeft);
            Assert.False(policies[second].caravansAllowedToBuy);
            Assert.True(policies[second].caravansAllowedToSell);

            // The drinks' tab lists the drinks, by the barrel and by the glass, the animals' tab the animals.
            var tabs = list.tabController.tabItems.Cast<UIMarketPriceListTabItem>().ToList();
            UIMarketPriceListTabItem drinks = tabs.Single(tab => !tab.isAnimalType && tab.tabType == ResourceType.Drink);
            StartGame.Click(drinks.button);
            Assert.Equal(Traded(ResourceType.Drink), Listed(drinks.linkedTab));
            UIMarketPriceListTabItem animals = tabs.Single(tab => tab.isAnimalType);
            StartGame.Click(animals.button);
            Assert.Equal(AnimalManager.instance.GetAllActiveAnimalTypes().Select(animal => LocalizationManager.GetDisplayName(animal)),
                animals.linkedAnimalTab.GetComponentsInChildren<UIMarketPriceListAnimalItem>().Select(row => row.animalName.text));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void MarketPriceListKeepsTheGoodsTabsSwitchesOverADay()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Object.FindObjectOfType<MarketPriceListButton>().GetComponentInChildren<Button>());
            var list = StartGame.Open<UIMarketPriceList>();
            Assert.True(list.toggleCaravanBuyOnAll.gameObject.activeSelf);

            // The hidden animals' tab hears the new day too; the goods tab stays the one shown, with its switches.
            UIMarketPriceListAnimalTab animals = list.tabController.tabItems.Cast<UIMarketPriceListTabItem>().Single(tab => tab.isAnimalType).linkedAnimalTab;
            typeof(UIMarketPriceListAnimalTab).GetMethod("OnDayTick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(animals, new object[] { 0u, 1u });
            Assert.True(list.toggleCaravanBuyOnAll.gameObject.activeSelf);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AccountingReportListsTheFamiliesAndEachTabReportsOnTheChosenFamilyAndZone()
        {
            using StartGame game = StartGame.NewGame();
            // A family of the settlement holds farmland in stewardry, as the tenure dialogue grants it,
            // and made three meals today; the ruler sold two from the warehouse for 30 copper.
            ActiveOrganization family = NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness)[0];
            Vector3Int corner = family.GetActiveMembers()[0].GetPosInGrid() + new Vector3Int(2, 2, 0);
            var cells = new List<Vector3Int>();
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    cells.Add(corner + new Vector3Int(x, y, 0));
            BuildManager.instance.zoneAssetLibrary[ZoneName.Farmland].InstantiateFromList(cells);
            Zone farmland = WorldManager.instance.mapData[corner.x, corner.y].zone;
            farmland.SetTenure(new ZoneTenure(new ZoneTenureSaveData { tenureType = (int)ZoneTenure.TenureType.stewardry }, family));
            family.OnNonZoneGoalResourcesProduced(new List<ResourceCostTuple> { new ResourceCostTuple(ResourceName.SimpleMeal, 3) });
            ActiveOrganization ruler = PlayerManager.instance.GetActiveRulingOrganization();
            ruler.OnRulerResourcesSold(ResourceName.NormalMeal, 30);

            StartGame.Click(Object.FindObjectOfType<AccountingReportsButton>().button);
            var report = StartGame.Open<UIAccountingReport>();
            T Tab<T>(AccountingReportTabName name) where T : Component
            {
                UIAccountingReportTabItem item = report.tabController.tabItems.Cast<UIAccountingReportTabItem>().Single(tab => tab.tabName == name);
                StartGame.Click(item.button);
                return item.accountingReportTabGO.GetComponent<T>();
            }
            void ChooseZone(Zone zone) => StartGame.Click(report.zoneContextItemContent.GetComponentsInChildren<UIAccountingReportZoneContextItem>().Single(item => item.zone == zone).toggle);
            IEnumerable<string> Shown<TRow>(Component tab, System.Func<TRow, TMPro.TMP_Text> label) where TRow : Component
                => tab.GetComponentsInChildren<TRow>().Select(row => label(row).text);

            // The finances open first and ask for a family: unowned zones, the ruler's, the clergy's or a
            // family of the settlement's. The ruling family chosen, they show its money and what it made
            // on each good; the other family made and spent nothing.
            var finances = report.GetComponentInChildren<UIAccountingReportFinancesTab>();
            Assert.True(finances.mustSelectOrganization.activeSelf);
            Assert.False(finances.mainReportContentParent.activeSelf);
            Assert.Equal(new[] { LocalizationManager.GetUIText("UnownedZonesView"), ruler.GetOrganizationName(), ClergyManager.instance.GetActiveClergyFamily().GetOrganizationName() }
                .Concat(NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness).Select(other => other.GetOrganizationName())),
                report.familyDropdown.options.Select(option => option.text));
            report.familyDropdown.value = 1;
            Assert.False(finances.mustSelectOrganization.activeSelf);
            Assert.Equal(Utils.GetMoneyDistribution(ruler.GetTotalLastDayMoney()).copper.ToString(), finances.amountMoney.copperAmount.text);
            UIAccountingReportCashflowItem sale = Assert.Single(finances.reportItemParent.GetComponentsInChildren<UIAccountingReportCashflowItem>());
            Assert.Equal((ResourceName.NormalMeal, 30), (sale.resource, sale.made));
            report.familyDropdown.value = 3;
            Assert.Same(family, report.selectedOrganization);
            Assert.True(finances.nothingToReportLabel.activeSelf);

            // The family's zones are listed; the products, the goods it made; the tenures, each zone
            // with its terms; the construction, that it has nothing to build; the cooking, its meal
            // targets; the trading, that it plans no purchase.
            Assert.Equal(new[] { LocalizationManager.GetUIText("AllZonesView"), farmland.GetZoneName() },
                report.zoneContextItemContent.GetComponentsInChildren<UIAccountingReportZoneContextItem>().Select(item => item.text.text));
            Assert.Equal(new[] { Name(ResourceName.SimpleMeal) }, Shown<UIAccountingResourcesReportItem>(Tab<UIAccountingReportProductsTab>(AccountingReportTabName.Products), row => row.nameLabel));
            var tenures = Tab<UIAccountingReportTenuresTab>(AccountingReportTabName.Overview);
            UIAccountingReportZoneOverviewItem tenure = tenures.zoneOverviewContent.GetComponentsInChildren<UIAccountingReportZoneOverviewItem>().Single(item => item.zone == farmland);
            Assert.Equal((farmland.GetZoneName(), true), (tenure.zoneName.text, tenure.landlordSalaryOrFee.gameObject.activeSelf));
            Assert.True(Tab<UIAccountingReportConstructionTab>(AccountingReportTabName.Construction).itemManager.noContentLabel.activeSelf);
            var cooking = Tab<UIAccountingReportCookingTab>(AccountingReportTabName.Cooking);
            Assert.Equal(family.normalMealsTarget.ToString(), cooking.normalMealTarget.text);
            Assert.True(Tab<UIAccountingReportTradingTab>(AccountingReportTabName.Trading).noPurchaseLabel.activeSelf);

            // The farmland chosen: the priorities list what it produces; the animals, the soil and the
            // trees what it keeps, sows and plants; the storage, the goods it may store, by kind.
            var priorities = Tab<UIAccountingReportPrioritiesTab>(AccountingReportTabName.Priorities);
            Assert.True(priorities.unsupportedTabLabel.activeSelf);
            ChooseZone(farmland);
            var production = ((ZoneBehaviors.IResourceProductionZone)farmland.GetZoneBehaviour()).GetProductionTracker().GetResourcePriorities().Keys;
            Assert.Equal(production.Select(Name).OrderBy(name => name), Shown<UIAccountingReportResourcePriorityItem>(priorities, row => row.label).OrderBy(name => name));
            Assert.Equal(new[] { AnimalName.Chicken, AnimalName.Cow, AnimalName.Sheep }.Select(animal => LocalizationManager.GetDisplayName(animal)),
                Shown<UIAccountingReportAnimalPriorityItem>(Tab<UIAccountingReportAnimalsTab>(AccountingReportTabName.Animals), row => row.animalName));
            Assert.Contains(LocalizationManager.GetDisplayName(CropName.Wheat), Shown<UIAccountingReportSoilPriorityItem>(Tab<UIAccountingReportSoilTab>(AccountingReportTabName.Soil), row => row.label));
            Assert.Equal(new[] { TreeName.AppleTree, TreeName.PearTree }.Select(tree => LocalizationManager.GetDisplayName(tree)),
                Shown<UIAccountingReportTreePriorityItem>(Tab<UIAccountingReportTreesTab>(AccountingReportTabName.Trees), row => row.label));
            var storage = Tab<UIAccountingReportStorageTab>(AccountingReportTabName.Storage);
            UIZoneStorageResourceCategory food = storage.GetComponentsInChildren<UIZoneStorageResourceCategory>().Single(category => category.categoryLabel.text == LocalizationManager.GetDisplayName(ResourceType.Food));
            Assert.Contains(ResourceName.NormalMeal, food.resourceItems.Select(item => item.resource.resourceName));
            game.Frames(3);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AccountingReportsFinancesSortedByMadeDescendingShowTheBiggestSaleFirst()
        {
            using StartGame game = StartGame.NewGame();
            ActiveOrganization ruler = PlayerManager.instance.GetActiveRulingOrganization();
            ruler.OnRulerResourcesSold(ResourceName.NormalMeal, 10);
            ruler.OnRulerResourcesSold(ResourceName.Bread, 20);
            ruler.OnRulerResourcesSold(ResourceName.Butter, 30);

            StartGame.Click(Object.FindObjectOfType<AccountingReportsButton>().button);
            var report = StartGame.Open<UIAccountingReport>();
            var finances = report.GetComponentInChildren<UIAccountingReportFinancesTab>();
            report.familyDropdown.value = 1;
            // The made switch's first click sorts descending.
            StartGame.Click(finances.madeSortSwitch.buttonComponent);
            Assert.Equal(new[] { 30, 20, 10 }, finances.reportItemParent.GetComponentsInChildren<UIAccountingReportCashflowItem>().Select(row => (int)row.made));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void CheatScreenOpensTheCombatSimulatorWhichRunsAFight()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(GameObject.Find("Cheat Screen Button").GetComponent<Button>());
            StartGame.Click(StartGame.Open<UICheatDialogue>().combatSimulator);
            var simulator = StartGame.Open<UICombatSimulator>();

            // Two men fight; the left one at his strongest and quickest strikes harder and more often.
            simulator.leftSTR.value = 1f;
            simulator.leftDEX.value = 1f;
            StartGame.Click(simulator.leftHit);
            StartGame.Click(simulator.rightHit);
            Assert.Contains("attacks to kill", simulator.leftOutcomeOfHit.text);
            Assert.Equal("LEFT WINS!!!", simulator.winnerText.text);
            game.Frames(30);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void CheatScreenOpensThePriceListAndTheProfessionStackWhichDrawsAProfession()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(GameObject.Find("Cheat Screen Button").GetComponent<Button>());
            var cheats = StartGame.Open<UICheatDialogue>();

            // The price list holds a row for each resource with its market price and change.
            StartGame.Click(cheats.priceListButton);
            var prices = StartGame.Open<UIPriceList>().priceList.GetComponentsInChildren<UIPriceListItem>();
            Assert.Equal(System.Enum.GetValues(typeof(ResourceName)).Length, prices.Length);
            Assert.Contains(MarketManager.instance.GetMarketPrice(ResourceName.NormalMeal) + "(" + MarketManager.instance.GetPriceChange(ResourceName.NormalMeal) + ")",
                prices.Where(row => row.resourceNameLabel.text == Name(ResourceName.NormalMeal)).Select(row => row.resourcePriceLabel.text));

            // The profession stack lists the peasants' stack; a draw takes its top profession.
            StartGame.Click(cheats.spawnProfessionStack);
            var stack = StartGame.Open<UIProfessionStack>();
            NPCProfessionName top = NPCManager.instance.peasantProfessionGroup.GetProfessionStack()[0].first;
            Assert.Equal(NPCManager.instance.peasantProfessionGroup.GetProfessionStack().Count, stack.stackList.GetComponentsInChildren<UIProfessionStackItem>().Length);
            StartGame.Click(stack.roll1);
            UIProfessionStackItem drawn = Assert.Single(stack.selectedList.GetComponentsInChildren<UIProfessionStackItem>());
            Assert.Equal(LocalizationManager.GetDisplayName(top), drawn.professionNameLabel.text);
            game.Frames(30);
            game.AssertNoExceptionsLogged();
        }
    }
}
