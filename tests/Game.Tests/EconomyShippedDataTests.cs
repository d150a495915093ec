/*
 * Drives a standard new game through its own screens and checks the shipped data behind them:
 * market prices, price changes from offered goods, the king's autumn quests, regiments and their
 * equipment, the combat simulator, zone templates and the machinima object. All tests in the main
 * class share one game through the xUnit class fixture. Before each test, the constructor closes
 * the dialogues left open by earlier tests and records the log length, so each test counts only
 * the exceptions logged after its own start. Time is moved by setting the world clock just before
 * a moment, clicking a clock speed and stepping frames until a condition holds or a frame limit
 * runs out, then clicking speedS. The language test instead starts the program twice and checks
 * that the chosen locale survives the restart through the config file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The jobs that read the data the game ships (the goods' types, prices and flags, the market's data, the
    /// equipment, the regiment types, the build data, the machinima), in a standard new game played through the
    /// program's scene, with nothing set from outside.
    /// </summary>
    [Collection("Game singletons")]
    public class EconomyShippedDataTests : IClassFixture<StandardWorldMenuGame>
    {
        /// <summary>
        /// One instance is shared by every test in the class, so state left by one test is seen by
        /// the next; the constructor clears open screens for that reason.
        /// </summary>
        readonly WorldMenuGame world;
        /// <summary>
        /// Log length at the start of the current test; the assertions read only the entries after
        /// it.
        /// </summary>
        readonly int logFrom;

        /// <summary>
        /// xUnit constructs the class anew for each test, so this runs before every one of them.
        /// </summary>
        public EconomyShippedDataTests(StandardWorldMenuGame world)
        {
            this.world = world;
            // Screens are closed before the log position is taken, so anything logged while
            // closing them is not charged to the test.
            CloseScreens();
            logFrom = world.game.Log.Length;
        }

        /// <summary>Closes the screens an earlier test left open, as their close buttons do, and lets a frame pass.</summary>
        static void CloseScreens()
        {
            // Reads the private openUIDialogues list; ToList takes a copy, so the loop does not
            // enumerate a list that CloseUIDialogue may change.
            foreach (IUIDialogue dialogue in SocietyTestScene.Get<System.Collections.Generic.List<IUIDialogue>>(UIManager.instance, "openUIDialogues").ToList())
                UIManager.instance.CloseUIDialogue(dialogue, false);
            WorldMenuGame.Frame();
        }

        [Fact]
        public void MarketPriceListShowsGoodsOfEachTradedTypeAndTheAnimalsAtPricesAboveZero()
        {
            // Opened through the button in the HUD, as a player would open it.
            StartGame.Click(Object.FindObjectOfType<MarketPriceListButton>().GetComponentInChildren<Button>());
            var list = StartGame.Open<UIMarketPriceList>();
            foreach (UIMarketPriceListTabItem tab in list.tabController.tabItems.Cast<UIMarketPriceListTabItem>())
            {
                StartGame.Click(tab.button);
                // Animal tabs hold a different item type, and their prices are checked through the
                // offspring price of every active animal type rather than through the rows.
                if (tab.isAnimalType)
                {
                    var animals = tab.linkedAnimalTab.GetComponentsInChildren<UIMarketPriceListAnimalItem>();
                    Assert.NotEmpty(animals);
                    Assert.All(AnimalManager.instance.GetAllActiveAnimalTypes(), animal => Assert.True(MarketManager.instance.GetOffspringMarketPrice(animal) > 0, animal.ToString()));
                    continue;
                }
                var rows = tab.linkedTab.GetComponentsInChildren<UIMarketPriceListItem>();
                Assert.True(rows.Length > 0, tab.tabType.ToString());
                // A row passes if its silver part is shown or its copper text parses to more than
                // 0; a price of zero would show neither, and a copper text that is not a number
                // makes int.Parse throw.
                Assert.All(rows, row => Assert.True(row.priceItem.silverPrice.gameObject.activeSelf || int.Parse(row.priceItem.copperPrice.text) > 0, row.itemName.text));
            }
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        /// <summary>Runs the clock (its slowest speed clicked) from just before the next midnight into the new day.</summary>
        static void NextDay()
        {
            uint time = GameManager.instance.GetWorldTime();
            uint day = WorldTime.GetWorldTimeInDays(time);
            // For example, on day 5 the clock is set to 6 * SecondsPerDay - 2, two seconds before
            // the midnight that starts day 6.
            GameManager.instance.SetWorldTime((day + 1) * (uint)WorldTime.SecondsPerDay - 2);
            UIClock clock = Object.FindObjectOfType<UIClock>();
            StartGame.Click(clock.speedI);
            // Frames run until two seconds past that midnight, or 600 frames at most.
            for (int i = 0; i < 600 && GameManager.instance.GetWorldTime() < (day + 1) * (uint)WorldTime.SecondsPerDay + 2; i++)
                WorldMenuGame.Frame();
            StartGame.Click(clock.speedS);
        }

        [Fact]
        public void SwordsAFamilyMadeAreOfferedAtTheMarketAndTheirPriceFallsWithTheSupply()
        {
            // A family of the settlement holds the swords it made; spears nobody offers.
            ActiveOrganization family = NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness)[0];
            ((Inventory)family.GetActiveMembers()[0].GetInventory()).AddResource(ResourceName.Sword, 40);
            int sword = MarketManager.instance.GetMarketPrice(ResourceName.Sword), spear = MarketManager.instance.GetMarketPrice(ResourceName.Spear);
            // Before anything is offered, the sword's market price equals its base price; it is
            // kept to compare against after the offer.
            Assert.Equal(EconomyManager.instance.GetResourceBasePrice(ResourceName.Sword), sword);

            // At the day's market update the family puts them on offer; the next morning's prices count them.
            NextDay();
            // TryGetValue must find swords among the family's offers, with more than 0 of them.
            Assert.True(family.GetOfferedResources().TryGetValue(ResourceName.Sword, out int offered) && offered > 0);
            // A second day passes, because the offer made at one day's update only enters the next
            // morning's prices.
            NextDay();
            Assert.True(MarketManager.instance.GetMarketPrice(ResourceName.Sword) < sword);
            Assert.True(MarketManager.instance.GetPriceChange(ResourceName.Sword) < 0);
            // Spears nobody offered keep their price, so the fall is tied to the swords' supply.
            Assert.Equal(spear, MarketManager.instance.GetMarketPrice(ResourceName.Spear));
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void KingsAutumnQuestsOrderGoodsAndGiveRewards()
        {
            // At noon of autumn's first day the king asks the year's taxes, with quests for the royal family.
            uint time = GameManager.instance.GetWorldTime();
            // Start of the current year (time minus the seconds already into it) plus the autumn
            // season's index times the days of a season, in seconds: with index 2, autumn starts 2
            // * daysInSeason days into the year.
            uint autumn = time - WorldTime.GetSecondsOfYear(time) + (uint)WorldTime.GetSeasonIndexFromName(SeasonName.Autumn) * WorldTime.daysInSeason * (uint)WorldTime.SecondsPerDay;
            // If this year's autumn noon is already past, the next year's autumn is taken instead.
            if (autumn + 12 * 3600 <= time)
                autumn += WorldTime.daysInYear * (uint)WorldTime.SecondsPerDay;
            // One second before noon, so a few frames at the slowest speed reach the tick that
            // asks the taxes.
            GameManager.instance.SetWorldTime(autumn + 12 * 3600 - 1);
            UIClock clock = Object.FindObjectOfType<UIClock>();
            StartGame.Click(clock.speedI);
            // Frames until the year's tax data exists, or 600 at most.
            for (int i = 0; i < 600 && RoyaltyManager.instance.GetCurrentYearKingTaxData() == null; i++)
                WorldMenuGame.Frame();
            StartGame.Click(clock.speedS);
            // Only delivery quests are checked; other quest types are filtered out by OfType.
            var quests = RoyaltyManager.instance.royalFamily.availableQuests.Select(quest => quest.questType).OfType<QuestTypeDelivery>().ToList();
            Assert.NotEmpty(quests);
            foreach (QuestTypeDelivery quest in quests)
            {
                Assert.NotEmpty(quest.deliveryOrder);
                Assert.All(quest.deliveryOrder, order => Assert.True(order.Value > 0, order.Key.ToString()));
                Assert.True(quest.deliveryValue > 0 && quest.moneyReward > 0);
            }
            // The report lists each quest's goods with its reward.
            for (int i = 0; i < 60 && !Object.FindObjectOfType<UIKingsReportScreen>(); i++)
                WorldMenuGame.Frame();
            UIKingsReportScreen report = Object.FindObjectOfType<UIKingsReportScreen>() ?? OpenReport();
            // One more frame before the report's quest items are read.
            WorldMenuGame.Frame();
            var items = report.questManager.GetComponentsInChildren<QuestDeliveryItem>();
            Assert.Equal(quests.Count, items.Length);
            Assert.All(items, item => Assert.NotEmpty(item.resourceItemsContent.GetComponentsInChildren<QuestDeliveryResourceItem>()));
            // Reads each item's private storedMoneyValue, since the reward is checked as a number
            // rather than as shown text.
            Assert.All(items, item => Assert.True(SocietyTestScene.Get<uint>(item.moneyReward, "storedMoneyValue") > 0));
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        /// <summary>
        /// Opens the king's report through the taxes toggle when it did not open by itself.
        /// </summary>
        static UIKingsReportScreen OpenReport()
        {
            StartGame.Click(Object.FindObjectOfType<KingsTaxesToggle>().toggle);
            return StartGame.Open<UIKingsReportScreen>();
        }

        /// <summary>The population book opened on the demesne, a new regiment begun with its button.</summary>
        static UIPopulationBook NewRegiment()
        {
            // Reaches the population book through the private npcListButton field of the HUD
            // button.
            StartGame.Click(SocietyTestScene.Get<Button>(Object.FindObjectOfType<NPCListButton>(), "npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            // The demesne family type is chosen before the creation button is clicked.
            StartGame.Click(book.familyTypeToggleGroup.demesneToggle.button);
            StartGame.Click(book.initiateRegimentCreationButton);
            return book;
        }

        [Fact]
        public void PopulationBookCreatesANamedRegimentOfTheChosenType()
        {
            UIPopulationBook book = NewRegiment();
            var types = book.regimentTogglesParent.GetComponentsInChildren<RegimentItemToggle>();
            Assert.Contains(WorkGroupName.Soldiers, types.Select(type => type.definition.workGroupName));
            book.regimentNameInputField.text = "Royal Archers";
            // Exactly one Soldiers type is switched on; Single fails the test if there is none or
            // more than one.
            types.Single(type => type.definition.workGroupName == WorkGroupName.Soldiers).toggle.isOn = true;
            StartGame.Click(book.confirmCreation);
            WorldOrganization ruler = PlayerManager.instance.GetWorldRulingOrganization();
            // Single also fails if the name did not stick or if two regiments of that type carry
            // it.
            var regiment = ruler.GetWorkGroups()[WorkGroupName.Soldiers].Single(group => group.GetDisplayName() == "Royal Archers");
            // The book is left selecting the regiment just created.
            Assert.Same(regiment, book.selectedWorkGroup);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void ABowChosenOnTheEquipmentPageShowsTheCostOfItsRecipe()
        {
            UIPopulationBook book = NewRegiment();
            // Opens the right-hand slot's choices before the bow is looked for among them.
            StartGame.Click(book.modifyEquipmentSlotToggles.Single(slot => slot.usedForSlot == EquipmentSlot.RightHand).toggle);
            // The toggles include entries with no assigned equipment, which are skipped before the
            // bow is matched.
            EquipmentForSlotToggle bow = book.equipmentForSlotContent.GetComponentsInChildren<EquipmentForSlotToggle>()
                .Single(item => item.assignedEquipment != null && item.assignedEquipment.equipmentName == EquipmentName.Bow);
            StartGame.Click(bow.toggle);
            // The shipped recipe of a bow: a wooden rod and a rope.
            Assert.Equal(new[] { (ResourceName.WoodRod, 1), (ResourceName.Rope, 1) },
                book.selectedEquipmentRecipeContent.GetComponentsInChildren<ResourceListItem>().Select(item => (SocietyTestScene.Get<ResourceName>(item, "resourceName"), item.GetResourceAmount())).OrderBy(cost => cost));
            // Created, the regiment keeps the bow in its right hand.
            StartGame.Click(book.confirmCreation);
            // The right-hand slot now holds the same definition object the economy manager returns
            // for the bow.
            Assert.Same(EconomyManager.instance.GetEquipmentDefinition(EquipmentName.Bow), book.modifyEquipmentSlotToggles.Single(slot => slot.usedForSlot == EquipmentSlot.RightHand).assignedEquipment);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void InTheCombatSimulatorABowmanFightsAtRange()
        {
            // The simulator is reached through the cheat screen's button.
            StartGame.Click(GameObject.Find("Cheat Screen Button").GetComponent<Button>());
            StartGame.Click(StartGame.Open<UICheatDialogue>().combatSimulator);
            var simulator = StartGame.Open<UICombatSimulator>();
            // The left fighter takes the bow; the none toggle is excluded.
            StartGame.Click(simulator.leftWeapon.GetComponentsInChildren<UICombatSimulatorToggle>().Single(toggle => !toggle.isNone && toggle.equipmentName == EquipmentName.Bow).toggle);
            // A shot's damage grows with the archer's dexterity, not his strength, and it gets the bow's ranged bonus.
            string Damage(float strength, float dexterity)
            {
                simulator.leftSTR.value = strength;
                simulator.leftDEX.value = dexterity;
                StartGame.Click(simulator.leftHit);
                return simulator.leftOutcomeOfHit.text.Split(' ')[0];
            }
            string nimble = Damage(0f, 1f);
            // Raising strength with dexterity unchanged leaves the damage unchanged.
            Assert.Equal(nimble, Damage(1f, 1f));
            // Dexterity alone outweighs strength alone.
            Assert.True(float.Parse(nimble) > float.Parse(Damage(1f, 0f)));
            EquipmentDefinition bowDefinition = EconomyManager.instance.GetEquipmentDefinition(EquipmentName.Bow);
            Assert.True(bowDefinition.rangedDamageBonus > 0f);
            Assert.Equal(EquipmentType.RangedWeapon, bowDefinition.equipmentType);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void InTheCombatSimulatorAWeaponOrShieldPutDownCountsNoMore()
        {
            StartGame.Click(GameObject.Find("Cheat Screen Button").GetComponent<Button>());
            StartGame.Click(StartGame.Open<UICheatDialogue>().combatSimulator);
            var simulator = StartGame.Open<UICombatSimulator>();
            // Clicks the first toggle in the group that either is the none option or is a real
            // item, as none asks.
            void Pick(Transform group, bool none) => StartGame.Click(group.GetComponentsInChildren<UICombatSimulatorToggle>().First(toggle => toggle.isNone == none).toggle);
            string Hit()
            {
                StartGame.Click(simulator.leftHit);
                // The first line of the outcome stands for the whole blow when outcomes are
                // compared.
                return simulator.leftOutcomeOfHit.text.Split('\n')[0];
            }
            string bare = Hit();
            // The left man takes up a weapon and puts it down: he strikes bare-handed again.
            Pick(simulator.leftWeapon, false);
            // Any weapon must change the outcome, or putting it down below would prove nothing.
            Assert.NotEqual(bare, Hit());
            Pick(simulator.leftWeapon, true);
            Assert.Equal(bare, Hit());
            // The right man takes up a shield and puts it down: the left one's blow is as hard as before.
            Pick(simulator.rightShield, false);
            Assert.NotEqual(bare, Hit());
            Pick(simulator.rightShield, true);
            Assert.Equal(bare, Hit());
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void ATemplateCreatedOnAZoneIsListedInTheBuildMenu()
        {
            // A free 4 by 4 area that need not be bare ground.
            Vector3Int at = WorldMenuGame.FreeGround(4, 4, bare: false);
            // The inn zone covers at through at + 3 on both axes, which is the 4 by 4 area found.
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/Peasantry/Inn"), at, at + new Vector3Int(3, 3, 0));
            // Clicks one tile inside the corner so that the zone's context menu opens.
            WorldMenuGame.ClickAt(at + Vector3Int.one);
            var menu = WorldMenuGame.Menu<UIZoneContextMenu>();
            Assert.True(menu.createTemplate.interactable);
            StartGame.Click(menu.createTemplate);
            menu.templateNameInput.text = "Tavern";
            // The confirm button becomes usable only once a name has been typed.
            Assert.True(menu.confirmTemplate.interactable);
            StartGame.Click(menu.confirmTemplate);
            Assert.True(menu.templateCreatedLabel.activeSelf);
            // Creating the template writes at least one file to the template folder.
            Assert.NotEmpty(Directory.GetFiles(StartGame.TemplateFolder));

            // The templates category toggle of the build menu, as the HUD tests find it.
            Toggle templates = UIHudTests.Category("Templates").buildMenuToggle;
            StartGame.Click(templates);
            var buttons = UIManager.instance.GetMenuPanel().GetComponentsInChildren<BuildMenuItemButton>().Where(button => button.menuAsset is BuildableTemplateAsset).ToList();
            Assert.Contains("Tavern", buttons.Select(button => ((BuildableTemplateAsset)button.menuAsset).GetName()));
            // A second click closes the category again, so the next test does not start with it
            // open.
            StartGame.Click(templates);
            world.AssertNoExceptionsLoggedSince(logFrom);
        }

        [Fact]
        public void TheCheatScreensMachinimaIsPlacedAndItsMenuOpens()
        {
            // A single free tile for the machinima object.
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            StartGame.Click(GameObject.Find("Cheat Screen Button").GetComponent<Button>());
            StartGame.Click(StartGame.Open<UICheatDialogue>().machinimaButton);
            WorldMenuGame.PointAt(at);
            // One frame presses the place action and the next releases it, as a single click
            // would.
            WorldMenuGame.Frame(() => PlayerManager.instance.mainInputActions.Building.Place.Trigger(1f));
            WorldMenuGame.Frame(() => PlayerManager.instance.mainInputActions.Building.Place.Trigger(0f));
            // The selection is cancelled before the placed object is looked up.
            WorldMenuGame.CancelSelection();
            GameManager.instance.instantBuildingMode = false;
            // The object is found on the map tile it was placed on.
            Structure machinima = WorldManager.instance.mapData[at.x, at.y].structure;
            Assert.Equal(StructureName.MachinimaObject, machinima.GetStructureAsset().structureName);

            WorldMenuGame.ClickAt(at);
            Assert.NotNull(WorldMenuGame.Menu<UIMachinimaContextMenu>());
            // A click on another free tile after the menu check.
            WorldMenuGame.ClickAt(WorldMenuGame.FreeGround(1, 1));
            world.AssertNoExceptionsLoggedSince(logFrom);
        }
    }

    /// <summary>The languages the settings offer, each a text file the game ships.</summary>
    [Collection("Game singletons")]
    public class EconomyShippedLanguageTests
    {
        /// <summary>
        /// Chooses German in the main menu settings, checks the active locale and the config file,
        /// then starts the program again and checks that the locale was kept.
        /// </summary>
        [Fact]
        public void DeutschChosenInTheSettingsIsTheLocaleInTheConfigAndAtTheNextStart()
        {
            // The first start reaches the main menu; the second start below reads what this one
            // saved.
            using (StartGame game = StartGame.First())
            {
                game.FramesUntilMainMenu();
                StartGame.Click(StartGame.MenuButtons.settingsButton);
                UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
                // The languages in the order of their IDs, English first.
                settings.languageDropdown.value = 1;
                // Changing the language asks for confirmation, and the locale is checked only
                // after OK.
                StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
                Assert.Equal(LanguageID.de_DE, LocalizationManager.GetActiveLocale());
                StartGame.Click(settings.goBackButton);
                // The config stores the locale as the enum's integer value.
                Assert.Equal((int)LanguageID.de_DE, JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile)).locale);
                game.AssertNoExceptionsLogged();
            }
            // A fresh start, with no settings touched, must come up in German from the stored
            // config.
            using (StartGame game = new StartGame())
            {
                Assert.Equal(LanguageID.de_DE, LocalizationManager.GetActiveLocale());
                game.AssertNoExceptionsLogged();
            }
        }
    }
}
