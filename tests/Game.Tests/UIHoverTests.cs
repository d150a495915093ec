/*
 * Drives the game's hovers by sending pointer-enter and pointer-exit events straight to a
 * control's UIOnHoverTooltip through ExecuteEvents. After each event it lets a frame pass, then
 * reads the single hover component spawned under that control. The hover's labels are compared
 * with values recomputed from the same game data: assets, localization keys and the managers'
 * state. Enter and Leave always come in pairs, so every test closes each hover it opens. Category
 * opens a build menu category once its toggle can be used. logFrom marks where this test's part of
 * the shared game log begins, so AssertNoExceptionsLogged reports only what the test itself
 * caused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tooltips and hovers of the program's scene in a new game: the pointer entering a control (as the
    /// event system hands it on) shows what its code computes from the hovered thing, and leaving hides it.</summary>
    [Collection("Game singletons")]
    public partial class UIHoverTests : IClassFixture<HudGame>
    {
        /// <summary>
        /// The class fixture's game. xUnit makes one HudGame for all tests of this class, so a
        /// menu, speed or screen left open by one test is seen by the next; every test closes what
        /// it opens.
        /// </summary>
        readonly StartGame game;
        /// <summary>
        /// The log's length when this instance was made. xUnit makes a new instance for each test,
        /// so exceptions logged by earlier tests are skipped.
        /// </summary>
        readonly int logFrom;

        public UIHoverTests(HudGame hud)
        {
            game = hud.game;
            logFrom = game.Log.Length;
        }

        /// <summary>The pointer enters the tooltip's control: the hover it spawns, after a frame.</summary>
        static T Enter<T>(UIOnHoverTooltip tooltip) where T : Component
        {
            // The event goes to the tooltip's own GameObject, with no raycast, so the hover opens
            // although no real pointer is over the control. The event data is built with the
            // scene's current event system.
            ExecuteEvents.Execute(tooltip.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            // The search comes only after a frame, so a hover that appears during that frame is
            // found as well.
            WorldMenuGame.Frame();
            // GetComponentsInChildren without its flag skips inactive children. Assert.Single
            // fails when there is no active hover of type T under the control, and also when there
            // are two, for example one left open by an earlier Enter that was never closed.
            return Assert.Single(tooltip.rectTransform.GetComponentsInChildren<T>());
        }

        /// <summary>The pointer leaves the tooltip's control: its hover is gone.</summary>
        static void Leave(UIOnHoverTooltip tooltip, Component hover)
        {
            ExecuteEvents.Execute(tooltip.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            WorldMenuGame.Frame();
            // A destroyed Unity object converts to false, so this passes only if the hover was
            // destroyed; a hover that was only deactivated still converts to true and fails here.
            Assert.False(hover);
        }

        /// <summary>The build menu's category shown, its items in their lists (the first tab of zones), once the menu can
        /// be used again (a screen closed leaves it locked for a moment).</summary>
        BuildMenuToggle Category(string name)
        {
            // The category is found under the menu panel by its GameObject name, and exactly one
            // must match.
            BuildMenuToggle category = UIHudTests.Category(name);
            // Waits at most 600 frames. If the toggle never becomes interactable the loop simply
            // ends, and the click or the assert below reports it.
            for (int i = 0; i < 600 && !category.buildMenuToggle.interactable; i++)
                game.Frames(1);
            // Clicking a toggle that is already on would switch it off and hide its list, so it is
            // clicked only when off. The category is therefore always left open on return.
            if (!category.buildMenuToggle.isOn)
                StartGame.Click(category.buildMenuToggle);
            Assert.True(category.buildMenuScrollview.activeInHierarchy);
            return category;
        }

        /// <summary>
        /// The label texts of a hover table's rows, in hierarchy order. Callers compare them as
        /// sequences, so both order and content must match.
        /// </summary>
        static IEnumerable<string> Rows(Component table) => table.GetComponentsInChildren<BuildItemHoverTableItem>().Select(row => row.label.text);

        void AssertNoExceptionsLogged()
        {
            // An ordinal search that starts at logFrom, so only text logged after this test began
            // is searched. For example, a log 5000 characters long at construction is searched
            // from index 5000.
            int at = game.Log.IndexOf("Exception: ", logFrom, StringComparison.Ordinal);
            if (at >= 0)
                throw new Xunit.Sdk.XunitException("Logged: " + game.Log.Substring(at, Math.Min(1500, game.Log.Length - at)));
        }

        [Fact]
        public void TheBuildMenusItemsShowTheirCostAndWhatTheyStoreAndItsZonesWhatTheyNeedAndMake()
        {
            // A wall: its name and cost.
            BuildMenuToggle walls = Category("Walls");
            // Single needs exactly one bush fence button in the list. The wall is picked by its
            // WallName, not by its label.
            BuildMenuItemButton fence = walls.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => button.menuAsset is WallAsset wall && wall.wallName == WallName.BushFence);
            BuildItemHover hover = Enter<BuildItemHover>(fence.buildItemHover);
            Assert.Equal(fence.menuAsset.GetName(), hover.itemName.text);
            // Each cost row must read the amount, a space and the resource's display name, in the
            // order GetResourceCost returns. For example, a pair of wood and 4 must read 4, a
            // space, then wood's display name.
            Assert.Equal(fence.menuAsset.GetResourceCost().Select(cost => cost.second + " " + LocalizationManager.GetDisplayName(cost.first.resourceName)), Rows(hover.costsTable));
            Leave(fence.buildItemHover, hover);

            // A storage: what it stores (the goods of its inventory that this game has).
            BuildMenuToggle storage = Category("Storage");
            // First, unlike Single, allows several matches. It takes the earliest button whose
            // structure has an inventory and an entry in the build manager's storage sub-asset
            // library.
            BuildMenuItemButton store = storage.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>()
                .First(button => button.menuAsset is StructureAsset structure && structure.inventoryType != InventoryType.None && BuildManager.instance.storageSubAssetLibrary.ContainsKey(structure.structureName));
            hover = Enter<BuildItemHover>(store.buildItemHover);
            // Expected rows: the inventory definition's allowed resources, keeping only those the
            // game settings call obtainable, as display names, in the definition's order.
            var stored = EconomyManager.instance.GetInventoryDefinition(((StructureAsset)store.menuAsset).inventoryType).allowedResources
                .Where(resource => GameManager.instance.gameSettings.IsResourceObtainable(resource.resourceName)).Select(resource => LocalizationManager.GetDisplayName(resource.resourceName)).ToList();
            // Without this, an empty expected list and an empty stores table would pass the next
            // Equal with nothing shown.
            Assert.NotEmpty(stored);
            Assert.Equal(stored, Rows(hover.storesTable));
            Leave(store.buildItemHover, hover);

            // A zone: the professions it needs and what it makes.
            BuildMenuToggle zones = Category("Zones");
            BuildMenuItemButton farmland = zones.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => button.menuAsset is ZoneAsset zone && zone.zoneName == ZoneName.Farmland);
            // A zone's button keeps its hover in the same buildItemHover field as other items, so
            // the type passed to Enter decides which hover is looked for.
            BuildItemZoneHover zoneHover = Enter<BuildItemZoneHover>(farmland.buildItemHover);
            ZoneAsset farm = (ZoneAsset)farmland.menuAsset;
            Assert.Equal(farm.GetName(), zoneHover.itemName.text);
            Assert.Equal(farm.GetRequiredProfessions().Select(profession => LocalizationManager.GetDisplayName(profession.professionName)), Rows(zoneHover.professionsTable));
            // Products are compared by display name only, in the order GetResourceProduction
            // returns them.
            Assert.Equal(farm.GetResourceProduction().Select(made => LocalizationManager.GetDisplayName(made.resourceAsset.resourceName)), Rows(zoneHover.producesTable));
            Leave(farmland.buildItemHover, zoneHover);
            // Category always leaves a category on, so the zones toggle is clicked off here to
            // leave the menu closed for the next test.
            StartGame.Click(zones.buildMenuToggle);
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheClockShowsTheDateAndTheSpeedOfEachToggle()
        {
            // The clock's date, and a speed's multiplier.
            UIClock clock = UnityEngine.Object.FindObjectOfType<UIClock>();
            // Every test but one in this class clicks speedS first, before reading or building
            // anything.
            StartGame.Click(clock.speedS);
            UIOnHoverTooltip date = clock.GetComponent<UIOnHoverTooltip>();
            UIOnHoverTooltipContent box = Enter<UIOnHoverTooltipContent>(date);
            // StartsWith is used because the tooltip may put more text after the printed date. The
            // time is read after the hover's frame, so both must print the same value.
            Assert.StartsWith(WorldTime.PrintFullTime(GameManager.instance.GetWorldTime()), box.label.text);
            Leave(date, box);
            UIOnHoverTooltip fastest = clock.speedIV.GetComponent<UIOnHoverTooltip>();
            box = Enter<UIOnHoverTooltipContent>(fastest);
            // The speedIV toggle's tooltip: the localized speed prefix, a space, then 8x.
            Assert.Equal(LocalizationManager.GetUIText("UI_speedPrefix") + " 8x", box.label.text);
            Leave(fastest, box);
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void EachOverlaysLegendListsItsBands()
        {
            // Each overlay toggle is paired with the PlayerManager legend list it should display,
            // and the pairs are deconstructed by the foreach.
            foreach (var (overlay, legend) in new (Toggle, List<LegendTuple>)[] { (UnityEngine.Object.FindObjectOfType<TemperatureToggle>().toggle, PlayerManager.instance.temperatureLegend),
                (UnityEngine.Object.FindObjectOfType<SoilQualityToggle>().toggle, PlayerManager.instance.soilQualityLegend), (UnityEngine.Object.FindObjectOfType<BeautyToggle>().toggle, PlayerManager.instance.beautyLegend),
                (UnityEngine.Object.FindObjectOfType<UndergroundMiningRichnessToggle>().toggle, PlayerManager.instance.undergroundResourcesLegend) })
            {
                StartGame.Click(overlay);
                // A frame passes after switching the overlay on, so the legend is filled before it
                // is read.
                WorldMenuGame.Frame();
                // Guards against an empty legend matching an empty list of legend items.
                Assert.NotEmpty(legend);
                // Item labels must equal the bands' localized UI texts in order. FindObjectOfType
                // looks only at active objects, so the legend must be showing.
                Assert.Equal(legend.Select(band => LocalizationManager.GetUIText(band.itemLabel)),
                    UnityEngine.Object.FindObjectOfType<UIOverlayLegend>().GetComponentsInChildren<UIOverlayLegendItem>().Select(item => item.label.text));
                // A second click switches the overlay off before the next pair, so only one
                // overlay is on at a time.
                StartGame.Click(overlay);
            }
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void WhileAWallIsDrawnTheCursorShowsItsCostAndOverAWallThatNothingCanBeBuiltThere()
        {
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            BuildMenuToggle walls = Category("Walls");
            BuildMenuItemButton fence = walls.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => button.menuAsset is WallAsset wall && wall.wallName == WallName.BushFence);
            // built is three cells right of at, so the cells at, at plus one and at plus two,
            // dragged over later, stay clear of the fence.
            Vector3Int at = WorldMenuGame.FreeGround(4, 1), built = at + new Vector3Int(3, 0, 0);
            // The fence is placed from built to built, a single cell, before the tool is chosen in
            // the menu.
            WorldMenuGame.Build(fence.menuAsset, built, built);
            StartGame.Click(fence.GetComponent<Button>());
            var place = PlayerManager.instance.mainInputActions.Building.Place;
            // Over a wall already there nothing can be built.
            WorldMenuGame.PointAt(built);
            // Place pressed in one frame and released in the next: a click over the existing wall.
            WorldMenuGame.Frame(() => place.Trigger(1f));
            WorldMenuGame.Frame(() => place.Trigger(0f));
            Assert.Equal(LocalizationManager.GetUIText("CantBuildHereError"), UnityEngine.Object.FindObjectOfType<UISpendingLabel>().uiLabel.text);
            // Drawn over three cells: three times its cost (then dropped with a right click).
            WorldMenuGame.PointAt(at);
            // Place stays held from at while the pointer moves two cells right. The drag then
            // covers three cells, so each cost is shown times three; a cost of 2 reads 6.
            WorldMenuGame.Frame(() => place.Trigger(1f));
            WorldMenuGame.PointAt(at + new Vector3Int(2, 0, 0));
            WorldMenuGame.Frame();
            CursorTooltip cursor = UnityEngine.Object.FindObjectOfType<CursorTooltip>();
            Assert.NotNull(cursor);
            // Guards against an empty cost list matching an empty cursor.
            Assert.NotEmpty(fence.menuAsset.GetResourceCost());
            // Only the amounts are compared, as strings, in the order of the resource cost.
            Assert.Equal(fence.menuAsset.GetResourceCost().Select(cost => (cost.second * 3).ToString()), cursor.content.GetComponentsInChildren<UIResourceTupleItem>().Select(row => row.text.text));
            // The selection is cancelled while Place is still held, then released. The cell at
            // must hold no wall blueprint afterwards, so a release after the cancel builds
            // nothing.
            WorldMenuGame.CancelSelection();
            WorldMenuGame.Frame(() => place.Trigger(0f));
            Assert.Null(WorldManager.instance.mapData[at.x, at.y].wallBlueprint);
            Assert.False(cursor.gameObject.activeInHierarchy);
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void ABlueprintsMenuShowsWhatIsBuiltAndTheConstructionReportWhatItHasBeenSupplied()
        {
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            Vector3Int at = WorldMenuGame.FreeGround(1, 1);
            // With instant set to false, the cell is expected to hold a structure blueprint, which
            // the next line reads.
            WorldMenuGame.Build(Resources.Load<StructureAsset>("ScriptableObjects/Structures/Storage/Chest"), at, at, instant: false);
            Blueprint blueprint = WorldManager.instance.mapData[at.x, at.y].structureBlueprint;
            WorldMenuGame.ClickAt(at);
            var menu = WorldMenuGame.Menu<UIBlueprintContextMenu>();

            // Its fee and the funds for it (filled for a blueprint of a tier that its family cannot build; the shipped
            // buildables are all of the default tier).
            Leave(menu.constructionFeeTip, Enter<UIBlueprintCostHover>(menu.constructionFeeTip));
            // The fee and funds hovers are only checked to appear, each as the single hover of its
            // type, and to be destroyed on leaving; their contents are not compared.
            Leave(menu.requiredFundsTip, Enter<UIBlueprintFundsHover>(menu.requiredFundsTip));
            // What is built: the chest.
            BuildItemHover chest = Enter<BuildItemHover>(menu.blueprintDetailHover);
            Assert.Equal(blueprint.GetBuildableObjectAssetName(), chest.itemName.text);
            Leave(menu.blueprintDetailHover, chest);
            // The blueprint's context menu is cancelled before the report opens.
            WorldMenuGame.CancelSelection();

            // In the accounting report's construction tab, its row: what it has been supplied of what it needs.
            StartGame.Click(UnityEngine.Object.FindObjectOfType<AccountingReportsButton>().button);
            var report = StartGame.Open<UIAccountingReport>();
            // Cast throws if any tab item is of another type. Single needs exactly one
            // construction tab.
            UIAccountingReportTabItem tab = report.tabController.tabItems.Cast<UIAccountingReportTabItem>().Single(item => item.tabName == AccountingReportTabName.Construction);
            StartGame.Click(tab.button);
            WorldMenuGame.Frame();
            // The row is matched by the blueprint its supply hover refers to, so other
            // construction rows do not affect the test.
            UIAccountingReportConstructionItem row = tab.accountingReportTabGO.GetComponentsInChildren<UIAccountingReportConstructionItem>().Single(item => item.supplyHover.blueprint == blueprint);
            UIBlueprintSupplyHover supplies = Enter<UIBlueprintSupplyHover>(row.supplyHover);
            // Each row reads the display name, a space, then the pair's two amounts joined by " /
            // "; a pair of 3 and 10 reads 3 / 10.
            Assert.Equal(blueprint.GetSuppliedResources().Select(supply => LocalizationManager.GetDisplayName(supply.first) + " " + supply.second.first + " / " + supply.second.second),
                supplies.content.GetComponentsInChildren<UIResourceTupleItem>().Select(item => item.text.text));
            Leave(row.supplyHover, supplies);
            StartGame.Click(report.closeButton);
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheAccountingReportsRowsOfAFarmlandShowItsAnimalsCropsAndTrees()
        {
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            Vector3Int at = WorldMenuGame.FreeGround(4, 4, bare: false);
            // A farmland of 4 by 4 cells, from at to at plus (3, 3).
            WorldMenuGame.Build(Resources.Load<ZoneAsset>("ScriptableObjects/Zones/Essentials/Farmland"), at, at + new Vector3Int(3, 3, 0));
            Zone farmland = WorldManager.instance.mapData[at.x, at.y].zone;
            StartGame.Click(UnityEngine.Object.FindObjectOfType<AccountingReportsButton>().button);
            var report = StartGame.Open<UIAccountingReport>();
            // Clicks the named tab and returns component T on that tab's GameObject, which is null
            // if the object has none.
            T Tab<T>(AccountingReportTabName name) where T : Component
            {
                UIAccountingReportTabItem item = report.tabController.tabItems.Cast<UIAccountingReportTabItem>().Single(tab => tab.tabName == name);
                StartGame.Click(item.button);
                return item.accountingReportTabGO.GetComponent<T>();
            }

            // An animal's ages and what it eats (the zone is chosen on a tab of a zone).
            var animals = Tab<UIAccountingReportAnimalsTab>(AccountingReportTabName.Animals);
            // The zone list holds one toggle per zone; clicking the new farmland's toggle makes
            // the tabs show that zone.
            StartGame.Click(report.zoneContextItemContent.GetComponentsInChildren<UIAccountingReportZoneContextItem>().Single(item => item.zone == farmland).toggle);
            UIAccountingReportAnimalPriorityItem animalRow = animals.GetComponentsInChildren<UIAccountingReportAnimalPriorityItem>().First();
            UIOnHoverTooltip tooltip = animalRow.animalIcon.GetComponent<UIOnHoverTooltip>();
            AnimalDetailHover animal = Enter<AnimalDetailHover>(tooltip);
            AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalRow.animal);
            Assert.Equal(LocalizationManager.GetDisplayName(animalRow.animal), animal.label.text);
            Assert.Equal(LocalizationManager.GetUIText("UI_MaximumAge") + " " + animalAsset.maxAge, animal.maximumAge.text);
            // Only the count is compared: one icon item in the right column for each entry of the
            // animal's feeder consumption.
            Assert.Equal(animalAsset.feederFillConsumption.Count(), animal.rightColumn.GetComponentsInChildren<UIIconWithLabelItem>().Length);
            Leave(tooltip, animal);

            // A crop's growth and seasons.
            UIAccountingReportSoilPriorityItem cropRow = Tab<UIAccountingReportSoilTab>(AccountingReportTabName.Soil).GetComponentsInChildren<UIAccountingReportSoilPriorityItem>().First();
            tooltip = cropRow.icon.GetComponent<UIOnHoverTooltip>();
            CropDetailHover crop = Enter<CropDetailHover>(tooltip);
            Assert.Equal(LocalizationManager.GetDisplayName(cropRow.GetCropName()), crop.label.text);
            // Days to grow come from the crop asset found by the row's crop name.
            Assert.Equal(LocalizationManager.GetUIText("UI_DaysToGrow") + " " + BuildManager.instance.GetCropAsset(cropRow.GetCropName()).daysToFullyGrow, crop.daysToGrow.text);
            Leave(tooltip, crop);

            // A tree's growth and wood.
            UIAccountingReportTreePriorityItem treeRow = Tab<UIAccountingReportTreesTab>(AccountingReportTabName.Trees).GetComponentsInChildren<UIAccountingReportTreePriorityItem>().First();
            tooltip = treeRow.icon.GetComponent<UIOnHoverTooltip>();
            TreeInfoHover tree = Enter<TreeInfoHover>(tooltip);
            TreeAsset treeAsset = BuildManager.instance.GetTreeAsset(treeRow.GetTreeName());
            Assert.Equal(LocalizationManager.GetDisplayName(treeRow.GetTreeName()), tree.label.text);
            // Take keeps the comparison to as many resource items as the recipe produces, so any
            // further resource items in the hover are ignored. The items are matched by their res
            // field.
            Assert.Equal(treeAsset.woodCuttingRecipe.production.Select(wood => wood.first.resourceName), tree.GetComponentsInChildren<UIResourceTupleItem>().Take(treeAsset.woodCuttingRecipe.production.Length).Select(item => item.res));
            Leave(tooltip, tree);
            StartGame.Click(report.closeButton);
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheBooksShowAPersonsDetailsAndThePriceOfAnAmount()
        {
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            // A person of the family tree: the name with the title.
            StartGame.Click(SocietyTestScene.Get<Button>(UnityEngine.Object.FindObjectOfType<NPCListButton>(), "npcListButton"));
            var book = StartGame.Open<UIPopulationBook>();
            // Thirty frames for the book to fill its family tree.
            game.Frames(30);
            // The first tree item that holds an npc; items with none are skipped.
            NPCTreeItem member = book.familytreeContent.GetComponentsInChildren<NPCTreeItem>().First(item => item.npc != null);
            UIOnHoverTooltip tooltip = member.GetComponent<UIOnHoverTooltip>();
            NPCDetailHover person = Enter<NPCDetailHover>(tooltip);
            Assert.Equal(member.npc.baseNPC.GetFullNameWithTitle(), person.label.text);
            Leave(tooltip, person);

            // The person in the lineage tree: the name and gender.
            WorldNPC selected = book.selectedNPC;
            StartGame.Click(book.NPCNameAndActions.GetComponentInChildren<Start.InspectorCall>().button);
            UINPCLineageTree tree = StartGame.Open<UINPCLineageTree>();
            tooltip = tree.selectedNPC.GetComponent<UIOnHoverTooltip>();
            UILineageTreeDetailHover lineage = Enter<UILineageTreeDetailHover>(tooltip);
            Assert.Equal(selected.baseNPC.GetFullNameWithTitle(), lineage.npcName.text);
            // Only Gender.Female picks the female key; every other gender reads as male.
            Assert.Equal(LocalizationManager.GetUIText("NPCGenderLabel") + " " + LocalizationManager.GetUIText(selected.baseNPC.gender == Gender.Female ? "UI_Gender_Female" : "UI_Gender_Male"), lineage.genderTypeLabel.text);
            Leave(tooltip, lineage);
            StartGame.Click(tree.closeButton);
            game.Frames(30);
            StartGame.Click(book.closeButton);
            game.Frames(30);

            // Silver sent to a noble family: what the amount typed is worth.
            StartGame.Click(SocietyTestScene.Get<Button>(UnityEngine.Object.FindObjectOfType<FinancesBookButton>(), "financesBookButton"));
            var finances = StartGame.Open<UIFinancesBook>();
            var tab = finances.GetComponentInChildren<UIWarehouseGenericTab>(true);
            game.Frames(30);
            StartGame.Click(finances.financeTabsController.tabItems.Cast<UIFinancesBookTabItem>().Single(item => item.tabName == FinancesTabName.Send).button);
            // Waits up to 300 frames for the send tab's left page to become active.
            for (int i = 0; i < 300 && !tab.leftPageContentParentTransform.gameObject.activeInHierarchy; i++)
                game.Frames(1);
            UIWarehouseResourceListItem silver = tab.categoryItemsPlayer[ResourceType.Money].GetCategoryResourceItems()[ResourceName.SilverCoins];
            // The amount 2 is written straight into the input field's text, with no typing events.
            silver.amountInput.text = "2";
            MarketPriceHover price = Enter<MarketPriceHover>(silver.actionButtonTooltip);
            bool masterOfCoin = ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfCoin);
            // Two silver in copper, times the master of coin bonus only if that person exists,
            // rounded up, then split into gold, silver and copper. For example, 150 copper with a
            // bonus of 1.5 gives 225.
            MoneyDistribution worth = Utils.GetMoneyDistribution(Mathf.CeilToInt(Utils.GetSilverAsCopper(2) * (masterOfCoin ? RoyaltyManager.instance.royaltyData.masterOfCoinBonus : 1f)));
            Assert.Equal(LocalizationManager.GetUIText("UI_contributesValue"), price.priceLabel.text);
            // Tuple equality compares the gold, silver and copper labels all at once.
            Assert.Equal((worth.gold.ToString(), worth.silver.ToString(), worth.copper.ToString()), (price.goldPrice.text, price.silverPrice.text, price.copperPrice.text));
            Leave(silver.actionButtonTooltip, price);
            StartGame.Click(finances.closeBookButton);
            game.Frames(30);
            AssertNoExceptionsLogged();
        }

        [Fact]
        public void AFamilyAskingToSettleShowsTheZonesItIsUsefulForAndItsAnimals()
        {
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedS);
            // A farming family with animals (one in five of them has some) asks to settle, as the game asks it: the zones
            // it is useful for and its animals.
            WorldOrganization family = NPCManager.instance.GenerateFamilyBusiness(2, NPCProfessionName.Farming, true, 1, false);
            // Up to 100 redraws. A family with no animals is marked for destruction in the
            // organization database and replaced; if none has animals after that, the NotEmpty
            // below fails.
            for (int i = 0; i < 100 && family.GetFamilyAnimalsDict().Count == 0; i++)
            {
                NPCManager.instance.worldOrganizationDB.MarkItemToBeDestroyed(family);
                family = NPCManager.instance.GenerateFamilyBusiness(2, NPCProfessionName.Farming, true, 1, false);
            }
            var dialogue = (UIAcceptNewFamily)UIManager.instance.InstantiateUIDialogue(UIDialogueName.AcceptNewFamily);
            // Init takes the family before Open shows the dialogue.
            dialogue.Init(family);
            dialogue.Open();
            game.Frames(30);
            UITutorialZoneHoverImage zoneIcon = dialogue.usefulForParent.GetComponentsInChildren<UITutorialZoneHoverImage>().First();
            UIOnHoverTooltip tooltip = zoneIcon.GetComponent<UIOnHoverTooltip>();
            BuildItemZoneHover zone = Enter<BuildItemZoneHover>(tooltip);
            Assert.Equal(zoneIcon.zoneAsset.GetName(), zone.itemName.text);
            // For a recommended size of (6, 8): the localized label, ": ", then 6x8.
            Assert.Equal(LocalizationManager.GetUIText("ZoneRecommendedSize") + ": " + zoneIcon.zoneAsset.recommendedSize.x + "x" + zoneIcon.zoneAsset.recommendedSize.y, zone.recommendedSizeText.text);
            Leave(tooltip, zone);
            var animals = family.GetFamilyAnimalsDict();
            Assert.NotEmpty(animals);
            tooltip = dialogue.ownsAnimalsGO.GetComponent<UIOnHoverTooltip>();
            AnimalInfoHover animalInfo = Enter<AnimalInfoHover>(tooltip);
            // Each animal kind reads its count, "x ", then its display name, following the
            // dictionary's order.
            Assert.Equal(animals.Select(kind => kind.Value.Count + "x " + LocalizationManager.GetDisplayName(kind.Key)), animalInfo.GetComponentsInChildren<UIAnimalItem>().Select(item => item.animalName.text));
            Leave(tooltip, animalInfo);
            // Cancelled, so no dialogue stays open for the next test.
            StartGame.Click(dialogue.cancelButton);
            game.Frames(30);
            AssertNoExceptionsLogged();
        }
    }
}
