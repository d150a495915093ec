using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The interface a player uses in a game (the economy town's settlement with one family): the UI manager awake with
    /// its HUD and a dialogue library, each screen a prefab built as the start's scene builder builds one (its parts
    /// filled by SceneKit), opened by the HUD's own button or toggle.
    /// </summary>
    sealed class UIScreens : IDisposable
    {
        static readonly Type Kit = typeof(Start.GameScene).Assembly.GetType("Start.SceneKit");
        public readonly EconomyTown town = new EconomyTown();
        public readonly ActiveOrganization family;
        public readonly UIManager ui;
        /// <summary>The HUD's menu button and the pause menu it opens.</summary>
        public readonly MainMenuToggle menuButton;
        readonly UIDialogueLibrary library = ScriptableObject.CreateInstance<UIDialogueLibrary>();

        /// <summary>A new game with one farming family; dialogues kept in the cache are put in the library before the UI manager awakes.</summary>
        public UIScreens(Action<UIScreens> cachedDialogues = null)
        {
            ActiveOrganization made = null;
            // A family business starts with its owners' work group, as the game's data has it.
            town.world.OpenWorkGroup(WorkGroupName.BusinessOwner, WorkGroupCategory.Worker, OrganizationType.FamilyBusiness);
            // The clergy's family has its ministry (the book asks whether a monk may be promoted into it).
            town.world.OpenWorkGroup(WorkGroupName.Ministry, WorkGroupCategory.Clergy, OrganizationType.Clergy);
            town.NewGame(w => made = town.Family(NPCProfessionName.Farming, new Vector3Int(8, 8, 0)));
            family = made;
            library.library = new List<UIDialogueLibraryItem>();
            UIManager inert = UIManager.instance;
            var holder = new GameObject("UI Manager (screens)");
            holder.SetActive(false);
            ui = holder.AddComponent<UIManager>();
            // What the worlds set on theirs (fadeout labels, world space parent, HUD pieces) stays.
            for (Type type = typeof(UIManager); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsInitOnly && field.GetValue(inert) is UnityEngine.Object value && value)
                        field.SetValue(ui, value);
            WorldScene.Set(ui, "dialogueLibrary", library);
            WorldScene.Set(ui, "openedDialoguesTransform", Part<RectTransform>(holder, "Opened Dialogues"));
            WorldScene.Set(ui, "uiOverlayTransform", Part<RectTransform>(holder, "Overlay Dialogues"));
            WorldScene.Set(ui, "userReportingScript", holder.AddComponent<UserReportingScript>());
            Kit.GetMethod("WithControls").MakeGenericMethod(typeof(UIManager)).Invoke(null, new object[] { ui });
            var main = Parts(Part<UIMainMenu>(holder, "Main Menu"));
            main.mainButtons.mainMenu = main;
            main.onMenuClosed = new UnityEngine.Events.UnityEvent();
            main.gameObject.SetActive(false);
            WorldScene.Set(ui, "mainMenuScript", main);
            menuButton = Parts(Part<MainMenuToggle>(holder, "Main Menu Button"));
            menuButton.mainMenuScript = main;
            WorldScene.Set(ui, "mainMenuButton", menuButton);
            WorldScene.Set(ui, "selectedItemDetailText", Parts(Part<SelectedItemText>(holder, "Selected Item")));
            cachedDialogues?.Invoke(this);
            // The fonts the settings offer, as the scene's font manager loads them.
            FontManger.instance = null;
            Part<FontManger>(holder, "Font Manager");
            // The managers the loading manager's Start binds that the config it saves reads.
            WorldScene.Set(LoadingManager.instance, "notificationManager", NotificationManager.instance);
            WorldScene.Set(LoadingManager.instance, "buildManager", BuildManager.instance);
            WorldScene.Set(LoadingManager.instance, "weatherManager", WeatherManager.instance);
            WorldScene.Set(LoadingManager.instance, "splashScreenScaler", holder.AddComponent<CanvasScaler>());
            holder.SetActive(true);
            town.world.MakeClock();
            ui.BindInpuctActions(PlayerManager.instance.mainInputActions);
            CameraManager.instance.BindInputActions(PlayerManager.instance.mainInputActions);
            ui.Init(false);
        }

        /// <summary>
        /// The dialogue's prefab in the library, built as the start's scene builder builds one: the dialogue on its desk
        /// screen or book (on the same object, which the screen shows and hides), every other part filled.
        /// </summary>
        public T Dialogue<T>(UIDialogueName name, Action<T> setup = null) where T : Component
        {
            var prefab = (GameObject)Kit.GetMethod("Prefab", new[] { typeof(string), typeof(Type[]) }).Invoke(null, new object[] { name.ToString(), new[] { typeof(RectTransform), typeof(Canvas) } });
            T dialogue = prefab.AddComponent<T>();
            foreach (FieldInfo field in typeof(T).GetFields())
                if (field.FieldType == typeof(UIDeskScreen) || field.FieldType == typeof(UIBookDialogue))
                    field.SetValue(dialogue, Parts((Component)prefab.AddComponent(field.FieldType)));
            setup?.Invoke(dialogue);
            Parts(dialogue);
            // Each part in a row of its own in a section of the screen (the screens show and hide a part's row or section).
            foreach (Transform part in prefab.transform.Cast<Transform>().ToList())
            {
                RectTransform section = Part<RectTransform>(prefab, part.name + " section");
                part.SetParent(Part<RectTransform>(section.gameObject, part.name + " row"), false);
            }
            library.library.Add(new UIDialogueLibraryItem(name, prefab));
            WorldScene.Set(ui, "dialogueLibraryDict", library.GetDialogueLibraryDict());
            return dialogue;
        }

        /// <summary>The dialogue of the kind open on screen (the newest).</summary>
        public static T Open<T>() where T : Component => UIManager.instance.GetOpenedDialoguesTransform().Cast<Transform>()
            .Select(dialogue => dialogue.GetComponent<T>()).Last(dialogue => dialogue != null && dialogue.gameObject.activeSelf);

        /// <summary>A part of the screen that the test sets up itself (its other parts are filled with the screen's).</summary>
        public static T Template<T>(Component screen) where T : Component => Part<T>(screen.gameObject, typeof(T).Name);

        /// <summary>A tooltip's object as the screens' item prefabs have one: an icon with a tooltip of one text.</summary>
        public static void Tooltip(GameObject tooltip)
        {
            if (tooltip.GetComponent<Image>() == null)
                tooltip.AddComponent<Image>();
            Parts(tooltip.AddComponent<UIOnHoverTooltip>()).variants = new List<UIOnHoverTooltipVariant> { new UIOnHoverTooltipVariant(true, "", "") };
        }

        /// <summary>A prefab of an item a screen lists: the component with its parts, under the scene builder's inactive holder.</summary>
        public static GameObject Prefab<T>() where T : Component =>
            ((Component)Kit.GetMethods().First(m => m.Name == "Prefab" && m.IsGenericMethod).MakeGenericMethod(typeof(T)).Invoke(null, new object[] { typeof(T).Name })).gameObject;

        /// <summary>A button of the HUD, awake, with its parts.</summary>
        public T Hud<T>() where T : Component
        {
            var holder = new GameObject(typeof(T).Name);
            holder.SetActive(false);
            T hud = Parts(Part<T>(holder, "Control"));
            holder.transform.SetParent(ui.transform, false);
            holder.SetActive(true);
            return hud;
        }

        public static T Template<T>(Transform parent) where T : Component => Part<T>(parent.gameObject, typeof(T).Name);

        static T Part<T>(GameObject parent, string name) where T : Component
        {
            var part = new GameObject(name);
            RectTransform rect = part.AddComponent<RectTransform>();
            rect.SetParent(parent.transform, false);
            return rect as T ?? part.AddComponent<T>();
        }

        /// <summary>Each empty reference of the component to a part gets a child with that part (the scene builder's WithParts), and placeholder assets.</summary>
        public static T Parts<T>(T component) where T : Component
        {
            Kit.GetMethod("WithAssets").MakeGenericMethod(component.GetType()).Invoke(null, new object[] { component });
            return (T)Kit.GetMethod("WithParts").MakeGenericMethod(component.GetType()).Invoke(null, new object[] { component });
        }

        /// <summary>A left click on the button, as the event system hands it on.</summary>
        public static void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        public static void Frame() => PlayerLoopDriver.RunFrame(0.02f);

        public void Dispose() => town.Dispose();
    }

    [Collection("Game singletons")]
    public class UIScreenTests
    {
        [Fact]
        public void PauseMenuStopsTheClockAndContinueRestoresTheSpeed()
        {
            using var screens = new UIScreens();
            var game = GameManager.instance;
            UIManager.instance.ToggleUIClock(2);
            Assert.Equal(2, game.GetGameSpeedLvl());
            MainMenuToggle menuButton = screens.menuButton;
            UIScreens.Frame();
            UIScreens.Click(menuButton.menuButton);
            Assert.True(menuButton.mainMenuScript.IsOpen());
            Assert.Equal(0, game.GetGameSpeedLvl());
            UIScreens.Frame();
            UIScreens.Click(menuButton.mainMenuScript.mainButtons.continueButton);
            Assert.False(menuButton.mainMenuScript.IsOpen());
            Assert.Equal(2, game.GetGameSpeedLvl());
            screens.town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void SettingsScaleTheInterfaceAndSwitchTheHUDAndAreSavedOnClose()
        {
            using var screens = new UIScreens();
            screens.Dialogue<UIMainMenuSettings>(UIDialogueName.Settings);
            UIMainMenuMainButtons buttons = screens.menuButton.mainMenuScript.mainButtons;
            UIScreens.Frame();
            UIScreens.Click(screens.menuButton.menuButton);
            UIScreens.Frame();
            UIScreens.Click(buttons.settingsButton);
            var settings = UIScreens.Open<UIMainMenuSettings>();
            Assert.False(buttons.continueButton.interactable);
            settings.uiScale.slider.value = 1f;
            Assert.Equal(1f, UIManager.instance.GetUIScaleNormalized(), 3);
            settings.contrastedHUD.isOn = false;
            Assert.False(UIManager.instance.contrastedHUD);
            Assert.False(UIManager.instance.toolsBackground.activeSelf);
            UIScreens.Click(settings.goBackButton);
            Assert.True(buttons.continueButton.interactable);
            ConfigData saved = JsonUtility.FromJson<ConfigData>(System.IO.File.ReadAllText(StartGame.ConfigFile));
            Assert.Equal(1f, saved.uiScale, 3);
            Assert.False(saved.contrastedHUD);
            screens.town.world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void PopulationBookShowsTheFamilyAndRenamesIt()
        {
            using var screens = new UIScreens(s => s.Dialogue<UIPopulationBook>(UIDialogueName.FamilyDetail, book =>
            {
                book.UIBookDialogueScript.isCached = true;
                book.leftPageStandardContent = UIScreens.Template<VerticalLayoutGroup>(book).gameObject;
                // The list's items are made from a template inside the book, that knows the book.
                book.familyList = UIScreens.Parts(UIScreens.Template<UIPopulationBookNPCList>(book));
                UIPopulationBookNPCListItem item = UIScreens.Template<UIPopulationBookNPCListItem>(book);
                item.bookDialogueDetail = book;
                book.familyList.UIFamilyDetailListItem = UIScreens.Parts(item).gameObject;
                item.gameObject.SetActive(false);
                // The tabs of the kinds of families over the list.
                var tabs = book.familyTypeToggleGroup = UIScreens.Template<UIPopulationBookMainTypeToggleGroup>(book);
                tabs.populationBook = book;
                tabs.familyList = book.familyList;
                foreach (FamilyBookPageType type in new[] { FamilyBookPageType.Peasant, FamilyBookPageType.Artisan, FamilyBookPageType.Noble, FamilyBookPageType.Clergy, FamilyBookPageType.Demesne })
                {
                    var tab = UIScreens.Template<UIPopulationBookMainTypeToggle>(tabs);
                    tab.toggleGroup = tabs;
                    tab.type = type;
                    typeof(UIPopulationBookMainTypeToggleGroup).GetField(type == FamilyBookPageType.Peasant ? "peasantFamiliesToggle" : type == FamilyBookPageType.Artisan ? "artisanFamiliesToggle"
                        : type == FamilyBookPageType.Noble ? "nobleFamiliesToggle" : type == FamilyBookPageType.Clergy ? "clergyToggle" : "demesneToggle").SetValue(tabs, UIScreens.Parts(tab));
                }
                UIScreens.Parts(tabs);
                // The items of the family tree, relationships, needs, feedback, professions and skills.
                book.familyTreeItem = UIScreens.Prefab<NPCTreeItem>();
                book.relationshipPairItem = UIScreens.Prefab<UIRelationshipPairItem>();
                book.needItem = UIScreens.Prefab<UINeedItem>();
                book.feedbackItem = UIScreens.Prefab<FeedbackItem>();
                book.professionItem = UIScreens.Prefab<ProfessionItem>();
                book.skillItem = UIScreens.Prefab<SkillItem>();
                // The reputation's tooltip has its one text.
                UIScreens.Parts(book).reputationTooltip.variants = new List<UIOnHoverTooltipVariant> { new UIOnHoverTooltipVariant(true, "", "") };
            }));
            UIScreens.Click(SocietyTestScene.Get<Button>(screens.Hud<NPCListButton>(), "npcListButton"));
            var book = UIScreens.Open<UIPopulationBook>();
            WorldOrganization family = screens.family.worldOrganization;
            // The peasants' list holds the family, selected, its name over the left page and its head's on the right.
            Assert.Equal(new[] { family.GetOrganizationName() }, book.familyList.GetActiveFamilyList().Select(item => item.FamilyListItemText.text));
            Assert.Equal(family.GetOrganizationName(), book.familyName.text);
            Assert.Equal(family.GetHeadOfOrganization().baseNPC.firstName, book.villagerName.text);
            UIScreens.Click(book.changeFamilyNameButton);
            book.familyName.text = "Renamed";
            UIScreens.Click(book.changeFamilyNameConfirm);
            Assert.Equal("Renamed", family.GetOrganizationName());
            screens.town.world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void MarketPriceListShowsTheTradedGoodsAndItsSwitchesSetTheirPolicy()
        {
            using var screens = new UIScreens(s => s.Dialogue<UIMarketPriceList>(UIDialogueName.MarketPriceList, list =>
            {
                list.UIDeskScreenScript.isCached = true;
                // Wood and stone are traded at the market (of the materials).
                EconomyTown.Resource(ResourceName.Wood).isMarketTradeable = EconomyTown.Resource(ResourceName.Stone).isMarketTradeable = true;
                // One tab, of the materials, a long list with rows of 40.
                UITabController tabs = list.tabController = UIScreens.Template<UITabController>(list);
                tabs.tabParent = UIScreens.Template<RectTransform>(tabs).gameObject;
                var tabItem = list.startingTab = UIScreens.Template<UIMarketPriceListTabItem>(tabs.tabParent.transform);
                tabItem.tabType = ResourceType.Material;
                UIMarketPriceListTab tab = tabItem.linkedTab = UIScreens.Template<UIMarketPriceListTab>(list);
                tab.loopScrollRect = tab.gameObject.AddComponent<LoopScrollRect>();
                ((RectTransform)tab.transform).sizeDelta = new Vector2(400, 1000);
                tab.priceListScript = list;
                tab.resourceTypeContent = ResourceType.Material;
                // The tab's button could lead to the animals' tab of the same list instead.
                tabItem.linkedAnimalTab = UIScreens.Template<UIMarketPriceListAnimalTab>(list);
                tabItem.linkedAnimalTab.priceListScript = list;
                UIScreens.Parts(tabItem);
                UIMarketPriceListItem row = list.marketPriceListItemPrefab = UIScreens.Parts(UIScreens.Template<UIMarketPriceListItem>(list));
                row.gameObject.SetActive(false);
                ((RectTransform)row.transform).sizeDelta = new Vector2(400, 40);
                foreach (GameObject tooltip in new[] { row.profitableTooltip, row.priceDifferenceTooltip, row.caravanTooltip })
                    UIScreens.Tooltip(tooltip);
            }));
            UIScreens.Click(SocietyTestScene.Get<Button>(screens.Hud<MarketPriceListButton>(), "marketPriceListButton"));
            var rows = UIScreens.Open<UIMarketPriceList>().startingTab.linkedTab.GetComponentsInChildren<UIMarketPriceListItem>();
            // The goods traded at the market and the meals are listed, no other material.
            var names = rows.Select(row => row.itemName.text).ToList();
            Assert.Contains(LocalizationManager.GetDisplayName(ResourceName.Stone), names);
            Assert.Contains(LocalizationManager.GetDisplayName(ResourceName.NormalMeal), names);
            Assert.DoesNotContain(LocalizationManager.GetDisplayName(ResourceName.Clay), names);
            UIMarketPriceListItem wood = rows.Single(row => row.itemName.text == LocalizationManager.GetDisplayName(ResourceName.Wood));
            Assert.Equal(MarketManager.instance.GetMarketPrice(ResourceName.Wood).ToString(), wood.priceItem.copperPrice.text);
            // The row's switch stops caravans buying wood, and the switch over the list stops them buying any material.
            UIScreens.Click(wood.caravanBuyAllowed.buttonLeft);
            Assert.False(EconomyManager.instance.resourceMarketPolicies[ResourceName.Wood].caravansAllowedToBuy);
            Assert.True(EconomyManager.instance.resourceMarketPolicies[ResourceName.Stone].caravansAllowedToBuy);
            UIScreens.Click(UIScreens.Open<UIMarketPriceList>().toggleCaravanBuyOnAll.buttonLeft);
            Assert.False(EconomyManager.instance.resourceMarketPolicies[ResourceName.Stone].caravansAllowedToBuy);
            Assert.True(EconomyManager.instance.resourceMarketPolicies[ResourceName.Stone].caravansAllowedToSell);
            screens.town.world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void BuildMenuCategoryListsTheShippedWallsAndAClickSelectsOneToBuild()
        {
            BuildMenuToggle category = null;
            using var screens = new UIScreens(s =>
            {
                // The HUD's build menu with the category of walls, its buttons made from a template.
                GameMenuPanel panel = UIScreens.Parts(UIScreens.Template<GameMenuPanel>(s.ui));
                panel.toggleList = new List<GameMenuPanelToggle>();
                BuildMenuScrollview walls = UIScreens.Template<BuildMenuScrollview>(panel);
                walls.contentPath = "Walls";
                walls.gameObject.AddComponent<ScrollRect>().content = UIScreens.Template<RectTransform>(walls);
                BuildMenuItemButton button = UIScreens.Template<BuildMenuItemButton>(walls);
                button.gameObject.AddComponent<Button>();
                button.text = UIScreens.Template<TMPro.TextMeshProUGUI>(button).gameObject;
                walls.buttonPrefab = UIScreens.Parts(button).gameObject;
                button.gameObject.SetActive(false);
                panel.scrollviewsList = new List<BuildMenuScrollview> { UIScreens.Parts(walls) };
                category = UIScreens.Template<BuildMenuToggle>(panel);
                category.buildMenuScrollview = walls.gameObject;
                category.refreshScrollviewList = panel.scrollviewsList;
                UIScreens.Parts(category);
                walls.gameObject.SetActive(false);
                WorldScene.Set(s.ui, "gameMenuPanel", panel);
            });
            category.buildMenuToggle.isOn = true;
            var buttons = category.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>();
            Assert.Equal(Resources.LoadAll<ScriptableObject>("ScriptableObjects/Walls").Select(wall => ((IBuildMenuAsset)wall).GetName()).OrderBy(name => name),
                buttons.Select(button => button.text.GetComponent<TMPro.TMP_Text>().text.Replace(Environment.NewLine, "")).OrderBy(name => name));
            BuildMenuItemButton fence = buttons.First(button => button.menuAsset is WallAsset wall && wall.wallName == WallName.WattleFence);
            UIScreens.Click(fence.GetComponent<Button>());
            Assert.Same(fence.menuAsset, PlayerManager.instance.GetBuildSelection());
            Assert.Equal(PlayerManagerState.BuildWall, PlayerManager.instance.stateMachine.currentStateName);
            screens.town.world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void AccountingReportListsTheFamiliesAndShowsTheZonesAndFinancesOfTheOneChosen()
        {
            using var screens = new UIScreens();
            Zone cottage = screens.town.Zone(ZoneName.Cottage, new Vector3Int(2, 2, 0), new Vector3Int(4, 4, 0));
            EconomyTown.Grant(cottage, screens.family, ZoneTenure.TenureType.stewardry);
            screens.Dialogue<UIAccountingReport>(UIDialogueName.AccountingReport, report =>
            {
                // The tabs the report marks as open to the zone chosen or not (finances first), each with the template of
                // its rows, and the template of the list of zones, that know the report.
                UITabController tabs = report.tabController = UIScreens.Template<UITabController>(report);
                tabs.tabParent = UIScreens.Template<RectTransform>(tabs).gameObject;
                foreach (var (name, type, row) in new[] { (AccountingReportTabName.Finances, typeof(UIAccountingReportFinancesTab), null),
                    (AccountingReportTabName.Storage, typeof(UIAccountingReportStorageTab), null), (AccountingReportTabName.Priorities, typeof(UIAccountingReportPrioritiesTab), typeof(UIAccountingReportResourcePriorityItem)),
                    (AccountingReportTabName.Animals, typeof(UIAccountingReportAnimalsTab), typeof(UIAccountingReportAnimalPriorityItem)),
                    (AccountingReportTabName.Soil, typeof(UIAccountingReportSoilTab), typeof(UIAccountingReportSoilPriorityItem)), (AccountingReportTabName.Trees, typeof(UIAccountingReportTreesTab), typeof(UIAccountingReportTreePriorityItem)) })
                {
                    var tabItem = UIScreens.Template<UIAccountingReportTabItem>(tabs.tabParent.transform);
                    tabItem.tabName = name;
                    var tab = (Component)UIScreens.Template<RectTransform>(report).gameObject.AddComponent(type);
                    type.GetField(name == AccountingReportTabName.Finances ? "accountingReport" : "accountingReportScript").SetValue(tab, report);
                    if (tab is UIAccountingReportStorageTab storage)
                    {
                        UIZoneStorageResourceCategory category = storage.categoryPrefab = UIScreens.Template<UIZoneStorageResourceCategory>(storage);
                        category.storageTab = storage;
                        category.resourceItemPrefab = UIScreens.Template<UIZoneStorageResourceItem>(category);
                        category.resourceItemPrefab.storageTab = storage;
                        category.resourceItemPrefab.categoryScript = category;
                        UIScreens.Parts(category.resourceItemPrefab);
                        UIScreens.Parts(category);
                    }
                    if (row != null)
                        type.GetField("priorityPrefab").SetValue(tab, UIScreens.Parts((Component)UIScreens.Template<RectTransform>(tab).gameObject.AddComponent(row)).gameObject);
                    tabItem.accountingReportTabGO = UIScreens.Parts(tab).gameObject;
                    UIScreens.Parts(tabItem);
                }
                var zoneItem = report.zoneContextItem = UIScreens.Template<UIAccountingReportZoneContextItem>(report);
                zoneItem.accountingReport = report;
                UIScreens.Parts(zoneItem).gameObject.SetActive(false);
                var overviewItem = report.zoneOverviewItem = UIScreens.Template<UIAccountingReportZoneOverviewItem>(report);
                overviewItem.accountingReport = report;
                UIScreens.Parts(overviewItem).gameObject.SetActive(false);
                UIScreens.Tooltip(overviewItem.openProductsButton.gameObject);
                UIScreens.Tooltip(overviewItem.openMoneyButton.gameObject);
            });
            UIScreens.Click(screens.Hud<AccountingReportsButton>().button);
            var opened = UIScreens.Open<UIAccountingReport>();
            var tab = opened.GetComponentInChildren<UIAccountingReportFinancesTab>();
            // The finances ask for a family first; the list offers the zones without owner, the ruler's, the clergy's and the settlement's families.
            Assert.True(tab.mustSelectOrganization.activeSelf);
            Assert.Equal(new[] { LocalizationManager.GetUIText("UnownedZonesView"), PlayerManager.instance.GetActiveRulingOrganization().GetOrganizationName(),
                ClergyManager.instance.GetActiveClergyFamily().GetOrganizationName(), screens.family.GetOrganizationName() }, opened.familyDropdown.options.Select(option => option.text));
            opened.familyDropdown.value = 3;
            Assert.Same(screens.family, opened.selectedOrganization);
            Assert.Equal(new[] { LocalizationManager.GetUIText("AllZonesView"), cottage.GetZoneName() },
                opened.zoneContextItemContent.GetComponentsInChildren<UIAccountingReportZoneContextItem>().Select(item => item.text.text));
            Assert.False(tab.mustSelectOrganization.activeSelf);
            Assert.True(tab.mainReportContentParent.activeSelf);
            screens.town.world.AssertNoExceptionsLogged();
        }
    }
}
