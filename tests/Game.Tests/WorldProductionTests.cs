using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A standard new game in which the player sets the settlement to work through the build menu, the accounting
    /// report and the tenure screen: a farmland with two farming spots, a royal forest where the trees stand
    /// thickest with a saw horse, given to the foragers once it stands, and a marketplace with a storefront; once the
    /// spots stand, the farmland given to the farmers, potatoes chosen for it and half of it left fallow, then the
    /// ruler's manor (a house of hay walls with a door, a straw roof and a fireplace), a floor, a bar and a campfire. It runs at speed IV, a frame a third of a second long (as on a slow machine), and watches what passes
    /// within a frame.
    /// </summary>
    public sealed class ProductionGame : IDisposable
    {
        internal readonly StartGame game = StartGame.NewGame(standard: true);
        internal readonly Vector3Int farm;
        internal Vector3Int house, forest, sawHorse, blueprints;
        internal readonly Vector3Int[] spots;
        /// <summary>Seen in a frame: a tree falling in the forest; the fire lit while the open was colder than fires
        /// are lit at, and the most the house was warmer than the open then; the most potatoes the farmers and the
        /// most wood the foragers held.</summary>
        internal bool treeFell, litOnColdNight;
        internal float warmerInside = float.MinValue;
        internal int potatoesStored, woodStored;
        /// <summary>Seen in a frame: the most planks and money the foragers held (they start with foragersMoneyAtStart);
        /// the market's price of a good that they offered below its base price.</summary>
        internal int planksStored, foragersMoneyMost;
        internal bool offerCheapened;
        internal readonly int foragersMoneyAtStart;
        internal readonly int planksAtStart;
        /// <summary>Seen in a frame: the farmers or the fishers, who gather none, held mushrooms (the foragers gather them).</summary>
        internal bool mushroomsBought;
        /// <summary>For each spot: its soil quality when first sown, the least under that crop, when it was harvested
        /// and the most since while it lay fallow.</summary>
        internal readonly float[] soilAtSowing = { -1, -1 }, soilUnderCrop = { 2, 2 }, soilAtHarvest = { -1, -1 }, soilFallow = { -1, -1 };

        public ProductionGame()
        {
            // The game seeds its random numbers by the clock once the world is made.
            UnityEngine.Random.InitState(StartGame.Seed);
            PlayerManager.instance.mainInputActions.Global.MousePosition.Trigger(new Vector2(Screen.width / 2, Screen.height / 2));
            game.Frames(1);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIIntroScreen>().confirmName);
            farm = FreeGround(5, 3, V(1, 1), V(3, 1));
            spots = new[] { farm + V(1, 1), farm + V(3, 1) };
            Build("Zones", "Essentials", asset => asset is ZoneAsset zone && zone.zoneName == ZoneName.Farmland, farm, farm + V(4, 2));
            foreach (Vector3Int spot in spots)
                Build("Production", "Essentials", asset => asset is StructureAsset structure && structure.structureName == StructureName.FarmingSpot, spot, spot);
            // The foragers' royal forest where the trees stand thickest, with its saw horse, and the marketplace: they
            // gather and sell there before their first meals run out.
            Vector3Int ruler = Ruler();
            forest = Enumerable.Range(-25, 44).SelectMany(x => Enumerable.Range(-14, 22).Select(y => ruler + V(x, y)))
                .Where(cell => Area(cell - V(1, 1), 8, 8).All(c => Cell(c).zone == null && Cell(c).terrainType != TerrainTypeName.Water))
                .OrderByDescending(cell => Area(cell, 6, 6).Count(c => IsTree(Cell(c).structure))).First();
            Build("Zones", "Essentials", asset => asset is ZoneAsset zone && zone.zoneName == ZoneName.RoyalForest, forest, forest + V(5, 5));
            sawHorse = Area(forest + V(0, 1), 5, 5).First(cell => new[] { cell, cell + V(1, 0), cell - V(0, 1) }.All(c => Cell(c).structure == null && Cell(c).terrainType == TerrainTypeName.Grass));
            Build("Production", "Essentials", asset => asset is StructureAsset structure && structure.structureName == StructureName.SawHorse, sawHorse, sawHorse);
            // The storefront's seller stands behind it, its buyers in front.
            Vector3Int market = FreeGround(4, 3);
            Build("Zones", "Essentials", asset => asset is ZoneAsset zone && zone.zoneName == ZoneName.Marketplace, market, market + V(3, 2));
            Build("Storage", null, asset => asset is StructureAsset store && store.structureName == StructureName.Storefront, market + V(1, 1), market + V(1, 1));
            foragersMoneyAtStart = Family(NPCProfessionName.Foraging).GetInventory().GetResourceAmount(ResourceName.Money);
            planksAtStart = PlayerManager.instance.playerInventory.GetInventory().GetResourceAmount(ResourceName.WoodPlank);
            StartGame.Click(UnityEngine.Object.FindObjectOfType<UIClock>().speedIV);
        }

        public void Dispose() => game.Dispose();

        static Vector3Int V(int x, int y) => new Vector3Int(x, y, 0);
        internal static WorldManager.MapData Cell(Vector3Int cell) => WorldManager.instance.mapData[cell.x, cell.y];
        static IEnumerable<Vector3Int> Area(Vector3Int corner, int width, int height) => Enumerable.Range(0, width).SelectMany(x => Enumerable.Range(0, height).Select(y => corner + V(x, y)));
        internal static bool IsTree(Structure structure) => structure != null && structure.GetStructureAsset().structureName == StructureName.TreeSpot;
        static Vector3Int Ruler() => PlayerManager.instance.GetActiveRulingOrganization().worldOrganization.GetHeadOfOrganization().GetNotificationPosition();
        internal Structure Fireplace => Cell(house + V(1, 2)).structure;

        /// <summary>The player's family of peasants of the profession, if there is one.</summary>
        internal static ActiveOrganization Family(NPCProfessionName profession) => NPCManager.instance.activeOrganizationDB.GetAllItems()
            .FirstOrDefault(organization => organization.IsControlledByPlayer() && organization.worldOrganization.IsPeasantFamilyBusiness() && organization.GetFamilyProfession() == profession);

        /// <summary>The lower left cell of a stretch of grass on screen, nearest the ruler, with nothing built, drawn or
        /// lying on it or about it; wild plants may grow there, but not on the bare cells given from the corner.</summary>
        static Vector3Int FreeGround(int width, int height, params Vector3Int[] bare)
        {
            Camera camera = Camera.main;
            bool OnScreen(Vector3Int cell) => camera.ScreenToViewportPoint(camera.WorldToScreenPoint(WorldManager.instance.worldGrid.GetCellCenterLocal(cell))) is var view
                && view.x > 0.05f && view.x < 0.95f && view.y > 0.05f && view.y < 0.95f;
            bool Free(Vector3Int cell) => Cell(cell) is var m && m.terrainType == TerrainTypeName.Grass && (m.structure == null || m.structure.GetStructureAsset().structureName == StructureName.WildPlant)
                && m.wall == null && m.floor == null && m.roof == null && m.zone == null && m.trashpile == null
                && m.structureBlueprint == null && m.wallBlueprint == null && m.floorBlueprint == null && m.roofBlueprint == null;
            Vector3Int ruler = Ruler();
            return Enumerable.Range(-40, 80).SelectMany(x => Enumerable.Range(-25, 50).Select(y => ruler + V(x, y))).OrderBy(cell => (cell - ruler).sqrMagnitude)
                .First(cell => OnScreen(cell) && OnScreen(cell + V(width, height)) && Area(cell - V(1, 1), width + 2, height + 2).All(Free)
                    && bare.All(offset => Cell(cell + offset).structure == null));
        }

        /// <summary>Picks a buildable in the build menu (its category, then its tab), drags it from one cell to another
        /// and lets it go with Escape.</summary>
        internal static void Build(string category, string tab, Func<IBuildMenuAsset, bool> asset, Vector3Int from, Vector3Int to)
        {
            BuildMenuToggle toggle = UIHudTests.Category(category);
            // After a screen closes, the panel slides back in before its toggles can be used.
            for (int i = 0; i < 600 && !toggle.buildMenuToggle.interactable; i++)
                WorldMenuGame.Frame();
            if (!toggle.buildMenuToggle.isOn)
                StartGame.Click(toggle.buildMenuToggle);
            if (tab != null)
                StartGame.Click(toggle.buildMenuScrollview.GetComponentsInChildren<GameMenuPanelCategoryToggle>().Single(t => t.name == tab).toggle);
            StartGame.Click(toggle.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>().Single(button => asset(button.menuAsset)).GetComponent<Button>());
            InputAction place = PlayerManager.instance.mainInputActions.Building.Place, cancel = PlayerManager.instance.mainInputActions.UI.Cancel;
            WorldMenuGame.Frame(() => WorldScene.PointAt(from));
            WorldMenuGame.Frame(() => WorldScene.PointAt(from));
            WorldMenuGame.Frame(() => { WorldScene.PointAt(from); place.Trigger(1f); });
            WorldMenuGame.Frame(() => WorldScene.PointAt(to));
            WorldMenuGame.Frame(() => { WorldScene.PointAt(to); place.Trigger(0f); });
            WorldMenuGame.Frame(() => cancel.Trigger(1f));
            WorldMenuGame.Frame(() => cancel.Trigger(0f));
        }

        /// <summary>With the game paused and the view over the zone, a click on a free cell of it opens its menu, its
        /// detail button the tenure scroll, where the family is chosen and approved.</summary>
        internal static void GiveZone(Zone zone, ActiveOrganization family)
        {
            // A cell with nothing on it and no villager on it or beside it (who may be passing), on screen if one is.
            bool OnScreen(Vector3Int cell) => Camera.main.ScreenToViewportPoint(Camera.main.WorldToScreenPoint(WorldManager.instance.worldGrid.GetCellCenterLocal(cell))) is var view
                && view.x > 0.05f && view.x < 0.95f && view.y > 0.05f && view.y < 0.95f;
            Vector3Int Free() => zone.GetZoneTiles().Where(cell => Cell(cell).structure == null && Cell(cell).structureBlueprint == null
                && NPCManager.instance.activeNPC.All(npc => (npc.GetPosInGrid() - cell).sqrMagnitude > 2)).OrderByDescending(OnScreen).FirstOrDefault(V(-1, -1));
            for (int i = 0; i < 600 && Free().x < 0; i++)
                WorldMenuGame.Frame();
            UIClock clock = UnityEngine.Object.FindObjectOfType<UIClock>();
            StartGame.Click(clock.speedS);
            // The game pans the view away to what it notifies of, even while it pans to the zone.
            for (int pan = 0; pan < 5 && !OnScreen(Free()); pan++)
            {
                CameraManager.instance.PanToPosition(Free());
                Vector3 view = Vector3.zero;
                for (int i = 0; i < 600 && view != Camera.main.transform.position; i++)
                {
                    view = Camera.main.transform.position;
                    WorldMenuGame.Frame();
                }
            }
            // A click on the zone while it is selected (as after building in it) lets it go; the next opens its menu.
            WorldMenuGame.ClickAt(Free());
            if (WorldMenuGame.Menu<UIZoneContextMenu>() == null)
                WorldMenuGame.ClickAt(Free());
            StartGame.Click(WorldMenuGame.Menu<UIZoneContextMenu>().zoneDetailButton);
            WorldMenuGame.Frame();
            var tenure = StartGame.Open<UIZoneTenure>();
            // The family by its head: two families may share a name.
            tenure.familyDropdown.value = Enumerable.Range(0, tenure.familyDropdown.options.Count).First(option =>
            {
                tenure.familyDropdown.value = option;
                return tenure.familyPreview.nameLabel.text == family.worldOrganization.GetFamilyHeadFullName();
            });
            StartGame.Click(tenure.approveButton);
            Assert.Same(family, zone.GetZoneTenure().GetOwner());
            StartGame.Click(tenure.closeScrollButton);
            for (int i = 0; i < 120 && tenure; i++)
                WorldMenuGame.Frame();
            StartGame.Click(clock.speedIV);
        }

        /// <summary>Potatoes sown on the farmland and half of it left fallow, as the accounting report's soil tab sets
        /// them for the zone.</summary>
        static void SowPotatoes(ActiveOrganization family, Zone farmland)
        {
            AccountingReportsButton reports = UnityEngine.Object.FindObjectOfType<AccountingReportsButton>();
            for (int i = 0; i < 300 && !reports.button.interactable; i++)
                WorldMenuGame.Frame();
            StartGame.Click(reports.button);
            var report = StartGame.Open<UIAccountingReport>();
            report.familyDropdown.value = Enumerable.Range(0, report.familyDropdown.options.Count).First(option =>
            {
                report.familyDropdown.value = option;
                return report.selectedOrganization == family;
            });
            UIAccountingReportTabItem soil = report.tabController.tabItems.Cast<UIAccountingReportTabItem>().Single(tab => tab.tabName == AccountingReportTabName.Soil);
            StartGame.Click(soil.button);
            StartGame.Click(report.zoneContextItemContent.GetComponentsInChildren<UIAccountingReportZoneContextItem>().Single(item => item.zone == farmland).toggle);
            StartGame.Click(soil.accountingReportTabGO.GetComponentsInChildren<UIAccountingReportSoilPriorityItem>()
                .Single(row => row.label.text == LocalizationManager.GetDisplayName(CropName.Potato)).increaseButton);
            soil.accountingReportTabGO.GetComponent<UIAccountingReportSoilTab>().percentageSoilSlider.value = 0.5f;
            // Closed on its Products tab, whose listeners on the family's and the farmland's goods stay behind.
            StartGame.Click(report.tabController.tabItems.Cast<UIAccountingReportTabItem>().Single(tab => tab.tabName == AccountingReportTabName.Products).button);
            StartGame.Click(report.closeButton);
            for (int i = 0; i < 300 && !reports.button.interactable; i++)
                WorldMenuGame.Frame();
        }

        /// <summary>Once the farming spots stand (the builders build them first): the manor, and the floor, bar and
        /// campfire.</summary>
        void BuildTheRest()
        {
            // The manor: hay walls around two by two cells, the door in the bottom wall, the fireplace at the back.
            house = FreeGround(4, 4, V(1, 2), V(2, 2), V(2, 0));
            Func<IBuildMenuAsset, bool> hay = asset => asset is WallAsset wall && wall.wallName == WallName.HayWall;
            Build("Walls", null, hay, house, house + V(0, 3));
            Build("Walls", null, hay, house + V(1, 3), house + V(3, 3));
            Build("Walls", null, hay, house + V(3, 0), house + V(3, 2));
            Build("Walls", null, hay, house + V(1, 0), house + V(1, 0));
            Build("Walls", null, asset => asset is StructureAsset door && door.structureName == StructureName.WoodenDoor, house + V(2, 0), house + V(2, 0));
            Build("Zones", "Manor", asset => asset is ZoneAsset zone && zone.zoneName == ZoneName.Manor, house + V(1, 1), house + V(2, 2));
            Build("Furniture", null, asset => asset is StructureAsset fireplace && fireplace.structureName == StructureName.Fireplace, house + V(1, 2), house + V(1, 2));
            Build("Roofs", null, asset => asset is RoofAsset roof && roof.roofName == RoofName.StrawRoof, house + V(1, 1), house + V(2, 2));
            blueprints = FreeGround(7, 1);
            Build("Floors", null, asset => asset is FloorAsset floor && floor.floorName == FloorName.BirchWood, blueprints, blueprints);
            Build("Storage", null, asset => asset is StructureAsset bar && bar.structureName == StructureName.Bar, blueprints + V(2, 0), blueprints + V(2, 0));
            Build("Production", "Essentials", asset => asset is StructureAsset campfire && campfire.structureName == StructureName.Campfire, blueprints + V(5, 0), blueprints + V(5, 0));
        }

        /// <summary>Runs frames at speed until done, for at most the given game days, handing out each zone once what
        /// it needs stands and watching each frame; whether it is done.</summary>
        public bool Run(Func<bool> done, float days)
        {
            uint end = GameManager.instance.GetWorldTime() + (uint)(days * WorldTime.GetDayLengthInSeconds());
            while (!done() && GameManager.instance.GetWorldTime() < end)
            {
                InputSystem.Update();
                PlayerLoopDriver.RunFrame(1f / 3);
                Watch();
            }
            return done();
        }

        /// <summary>The market's price of a good, before it is rounded for the price list.</summary>
        static float Price(ResourceName resource) => SocietyTestScene.Get<List<PriceMarketData>>(MarketManager.instance, "resourceMarketData")[(int)resource].currentPrice;

        void Watch()
        {
            Zone farmland = Cell(farm).zone;
            if (farmland.GetZoneTenure() == null && spots.All(spot => Cell(spot).structure != null))
            {
                GiveZone(farmland, Family(NPCProfessionName.Farming));
                SowPotatoes(Family(NPCProfessionName.Farming), farmland);
                BuildTheRest();
            }
            Zone royalForest = Cell(forest).zone;
            if (royalForest.GetZoneTenure() == null && Cell(sawHorse).structure != null)
                GiveZone(royalForest, Family(NPCProfessionName.Foraging));
            if (farmland.GetZoneTenure() == null)
                return;
            ActiveOrganization foragers = Family(NPCProfessionName.Foraging);
            // The families go hungry after some days, and may die out.
            foragersMoneyMost = Math.Max(foragersMoneyMost, foragers?.GetInventory().GetResourceAmount(ResourceName.Money) ?? 0);
            planksStored = Math.Max(planksStored, foragers?.GetInventory().GetResourceAmount(ResourceName.WoodPlank) ?? 0);
            offerCheapened |= foragers != null && foragers.GetOfferedResources().Keys.Any(resource => Price(resource) < EconomyManager.instance.GetResourceBasePrice(resource));

            treeFell |= royalForest.GetZoneTiles().Any(cell => IsTree(Cell(cell).structure) && Cell(cell).structure.GetComponentInChildren<FallingTree>() != null);
            woodStored = Math.Max(woodStored, foragers?.GetInventory().GetResourceAmount(ResourceName.Wood) ?? 0);
            mushroomsBought |= new[] { NPCProfessionName.Farming, NPCProfessionName.Fishing }.Any(profession => Family(profession)?.GetInventory().GetResourceAmount(ResourceName.Mushrooms) > 0);
            potatoesStored = Math.Max(potatoesStored, Family(NPCProfessionName.Farming)?.GetInventory().GetResourceAmount(ResourceName.Potato) ?? 0);
            if (Fireplace?.GetStructureBehavior() is IHeatSource fire && fire.IsHeatSourceActive()
                && WeatherManager.instance.globalTemperature < WeatherManager.instance.weatherData.heatSourceTurnOnOffThreshold.x)
            {
                litOnColdNight = true;
                warmerInside = Math.Max(warmerInside, WeatherManager.instance.GetTemperatureAtPosition(house + V(1, 1)) - WeatherManager.instance.GetTemperatureAtPosition(house + V(-3, 1)));
            }
            for (int i = 0; i < spots.Length; i++)
            {
                float soil = WeatherManager.instance.GetSoilQualityAtPos(spots[i]);
                if (((StructureBehavior.PlantBehavior)Cell(spots[i]).structure?.GetStructureBehavior())?.GetCropAsset() == null)
                {
                    if (soilAtSowing[i] >= 0 && soilAtHarvest[i] < 0)
                        soilAtHarvest[i] = soil;
                    if (soilAtHarvest[i] >= 0)
                        soilFallow[i] = Math.Max(soilFallow[i], soil);
                }
                else if (soilAtHarvest[i] < 0)
                {
                    if (soilAtSowing[i] < 0)
                        soilAtSowing[i] = soil;
                    soilUnderCrop[i] = Math.Min(soilUnderCrop[i], soil);
                }
            }
        }
    }

    /// <summary>The settlement's production in play (see ProductionGame), a job a test, each run on until its end.</summary>
    [Collection("Game singletons")]
    public partial class WorldProductionTests : IClassFixture<ProductionGame>
    {
        readonly ProductionGame world;

        public WorldProductionTests(ProductionGame world) => this.world = world;

        [Fact]
        public void TheFarmersSowTheirFieldAndHarvestItIntoTheirStorageTheSoilFallingUnderTheCropAndRecoveringFallow()
        {
            int Harvested() => Enumerable.Range(0, 2).FirstOrDefault(i => world.soilFallow[i] > world.soilAtHarvest[i], -1);
            Assert.True(world.Run(() => world.potatoesStored > 0 && Harvested() >= 0, 11));
            int spot = Harvested();
            Assert.True(world.soilUnderCrop[spot] < world.soilAtSowing[spot]);
            world.game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheForagersMakePlanksFromTheirWoodAtTheirSawHorse()
        {
            Assert.True(world.Run(() => world.planksStored > 0, 6));
            world.game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheRulerLightsTheManorsFireplaceOnAColdNightAndTheHouseIsWarmerThanTheOpen()
        {
            Assert.True(world.Run(() => world.litOnColdNight && world.warmerInside > 0, 7));
            world.game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheFloorBarAndCampfireBlueprintsAreBuiltFromThePlayersPlanks()
        {
            Assert.True(world.Run(() => ProductionGame.Cell(world.blueprints).floor != null && ProductionGame.Cell(world.blueprints + Vector3Int.right * 2).structure?.GetStructureAsset().structureName == StructureName.Bar
                && ProductionGame.Cell(world.blueprints + Vector3Int.right * 5).structure?.GetStructureAsset().structureName == StructureName.Campfire, 5));
            Vector3Int at = world.blueprints;
            Assert.Equal((StructureName.Bar, StructureName.Campfire), (ProductionGame.Cell(at + Vector3Int.right * 2).structure.GetStructureAsset().structureName, ProductionGame.Cell(at + Vector3Int.right * 5).structure.GetStructureAsset().structureName));
            Assert.True(PlayerManager.instance.playerInventory.GetInventory().GetResourceAmount(ResourceName.WoodPlank) < world.planksAtStart);
            world.game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheForagersSellAtTheirStorefrontTheirMoneyGrowsAndThePriceOfWhatTheyOfferFalls()
        {
            Assert.True(world.Run(() => world.foragersMoneyMost > world.foragersMoneyAtStart && world.offerCheapened, 6));
            world.game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AFamilyBuysTheMushroomsTheForagersGatheredAtTheMarket()
        {
            Assert.True(world.Run(() => world.mushroomsBought, 6));
            world.game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheForagersFellATreeThatFallsAndStoreItsWood()
        {
            Assert.True(world.Run(() => world.treeFell && world.woodStored > 0, 5));
            world.game.AssertNoExceptionsLogged();
        }
    }
}
