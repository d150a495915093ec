using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.UIScreens;

namespace Game.Tests
{
    /// <summary>
    /// The interface in a game of the economy town with one family: the UI manager awake with its HUD and a dialogue library
    /// of screens built as the start's scene builder builds prefabs, opened by the HUD's own buttons.
    /// </summary>
    sealed class UIScreens : IDisposable
    {
        static readonly Type Kit = typeof(Start.GameScene).Assembly.GetType("Start.SceneKit");
        public readonly EconomyTown town = new EconomyTown();
        public readonly ActiveOrganization family;
        public readonly UIManager ui;
        readonly MainMenuToggle menuButton;
        readonly UIDialogueLibrary library = ScriptableObject.CreateInstance<UIDialogueLibrary>();

        /// <summary>A new game with one farming family; cached dialogues go in the library before the UI manager awakes.</summary>
        public UIScreens(Action<UIScreens> cachedDialogues = null)
        {
            ActiveOrganization made = null;
            // A family business has its owners' work group.
            town.world.OpenWorkGroup(WorkGroupName.BusinessOwner, WorkGroupCategory.Worker, OrganizationType.FamilyBusiness);
            // The clergy's family has its ministry (the book asks it).
            town.world.OpenWorkGroup(WorkGroupName.Ministry, WorkGroupCategory.Clergy, OrganizationType.Clergy);
            town.NewGame(w => made = town.Family(NPCProfessionName.Farming, new Vector3Int(8, 8, 0)));
            family = made;
            library.library = new List<UIDialogueLibraryItem>();
            UIManager inert = UIManager.instance;
            var holder = new GameObject("UI Manager (screens)");
            holder.SetActive(false);
            ui = holder.AddComponent<UIManager>();
            // What the worlds set on theirs stays.
            for (Type type = typeof(UIManager); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsInitOnly && field.GetValue(inert) is UnityEngine.Object value && value)
                        field.SetValue(ui, value);
            WorldScene.Set(ui, "dialogueLibrary", library);
            WorldScene.Set(ui, "openedDialoguesTransform", Child<RectTransform>(holder, "Opened Dialogues"));
            WorldScene.Set(ui, "uiOverlayTransform", Child<RectTransform>(holder, "Overlay Dialogues"));
            WorldScene.Set(ui, "userReportingScript", holder.AddComponent<UserReportingScript>());
            Kit.GetMethod("WithControls").MakeGenericMethod(typeof(UIManager)).Invoke(null, new object[] { ui });
            var main = Parts(Child<UIMainMenu>(holder, "Main Menu"));
            main.mainButtons.mainMenu = main;
            main.onMenuClosed = new UnityEngine.Events.UnityEvent();
            main.gameObject.SetActive(false);
            WorldScene.Set(ui, "mainMenuScript", main);
            menuButton = Parts(Child<MainMenuToggle>(holder, "Main Menu Button"));
            menuButton.mainMenuScript = main;
            WorldScene.Set(ui, "mainMenuButton", menuButton);
            WorldScene.Set(ui, "selectedItemDetailText", Parts(Child<SelectedItemText>(holder, "Selected Item")));
            cachedDialogues?.Invoke(this);
            // The fonts the settings offer.
            FontManger.instance = null;
            Child<FontManger>(holder, "Font Manager");
            // What the loading manager's Start binds that the config reads.
            foreach (var (field, manager) in new (string, object)[] { ("notificationManager", NotificationManager.instance), ("buildManager", BuildManager.instance),
                ("weatherManager", WeatherManager.instance), ("splashScreenScaler", holder.AddComponent<CanvasScaler>()) })
                WorldScene.Set(LoadingManager.instance, field, manager);
            holder.SetActive(true);
            town.world.MakeClock();
            ui.BindInpuctActions(PlayerManager.instance.mainInputActions);
            CameraManager.instance.BindInputActions(PlayerManager.instance.mainInputActions);
            ui.Init(false);
        }

        /// <summary>The dialogue's prefab in the library, on its desk screen or book (which shows it), parts filled.</summary>
        public T Dialogue<T>(UIDialogueName name, Action<T> setup = null) where T : Component
        {
            var prefab = (GameObject)Kit.GetMethod("Prefab", new[] { typeof(string), typeof(Type[]) }).Invoke(null, new object[] { name.ToString(), new[] { typeof(RectTransform), typeof(Canvas) } });
            T dialogue = prefab.AddComponent<T>();
            foreach (FieldInfo field in typeof(T).GetFields())
                if (field.FieldType == typeof(UIDeskScreen) || field.FieldType == typeof(UIBookDialogue))
                    field.SetValue(dialogue, Parts((Component)prefab.AddComponent(field.FieldType)));
            setup?.Invoke(dialogue);
            Parts(dialogue);
            // Each part in a row in a section (screens show and hide a part's row or section).
            foreach (Transform part in prefab.transform.Cast<Transform>().ToList())
            {
                RectTransform section = Child<RectTransform>(prefab, part.name + " section");
                part.SetParent(Child<RectTransform>(section.gameObject, part.name + " row"), false);
            }
            library.library.Add(new UIDialogueLibraryItem(name, prefab));
            WorldScene.Set(ui, "dialogueLibraryDict", library.GetDialogueLibraryDict());
            return dialogue;
        }

        /// <summary>The dialogue of the kind open on screen (the newest).</summary>
        public static T Open<T>() where T : Component => UIManager.instance.GetOpenedDialoguesTransform().Cast<Transform>()
            .Select(dialogue => dialogue.GetComponent<T>()).Last(dialogue => dialogue != null && dialogue.gameObject.activeSelf);

        /// <summary>A part of the parent (a template the screen copies when inactive): owners set first, other parts filled.</summary>
        public static T Part<T>(Component parent, Action<T> owners = null, bool template = false) where T : Component
        {
            T part = Owned(Child<T>(parent.gameObject, typeof(T).Name), parent);
            owners?.Invoke(part);
            Parts(part).gameObject.SetActive(!template);
            return part;
        }

        /// <summary>An inactive template of the type in the parent, that the screen copies.</summary>
        public static GameObject Template(Component parent, Type type)
        {
            GameObject template = Parts(Owned(Child<RectTransform>(parent.gameObject, type.Name).gameObject.AddComponent(type), parent)).gameObject;
            template.SetActive(false);
            return template;
        }

        /// <summary>The part's references to an owner of the parent's type are the parent.</summary>
        static T Owned<T>(T part, Component parent) where T : Component
        {
            foreach (FieldInfo field in part.GetType().GetFields())
                if (field.FieldType.IsInstanceOfType(parent) && field.FieldType.Assembly == typeof(UIManager).Assembly)
                    field.SetValue(part, parent);
            return part;
        }

        /// <summary>An icon with a tooltip of one text.</summary>
        public static void Tooltip(GameObject tooltip)
        {
            if (tooltip.GetComponent<Image>() == null)
                tooltip.AddComponent<Image>();
            Parts(tooltip.AddComponent<UIOnHoverTooltip>()).variants = new List<UIOnHoverTooltipVariant> { new UIOnHoverTooltipVariant(true, "", "") };
        }

        /// <summary>A button of the HUD, awake, with its parts.</summary>
        public T Hud<T>() where T : Component
        {
            var holder = new GameObject(typeof(T).Name);
            holder.SetActive(false);
            T hud = Parts(Child<T>(holder, "Control"));
            holder.transform.SetParent(ui.transform, false);
            holder.SetActive(true);
            return hud;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            var part = new GameObject(name);
            RectTransform rect = part.AddComponent<RectTransform>();
            rect.SetParent(parent.transform, false);
            return rect as T ?? part.AddComponent<T>();
        }

        /// <summary>The scene builder's WithParts: each empty part reference gets a child with that part.</summary>
        public static T Parts<T>(T component) where T : Component
        {
            Kit.GetMethod("WithAssets").MakeGenericMethod(component.GetType()).Invoke(null, new object[] { component });
            return (T)Kit.GetMethod("WithParts").MakeGenericMethod(component.GetType()).Invoke(null, new object[] { component });
        }

        /// <summary>Clicks the HUD's menu button: the pause menu, started.</summary>
        public UIMainMenu Pause()
        {
            Frames();
            Click(menuButton.menuButton);
            Frames();
            return menuButton.mainMenuScript;
        }

        /// <summary>A left click, as the event system hands it on.</summary>
        public static void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        public static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++)
                PlayerLoopDriver.RunFrame(0.02f);
        }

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
            UIMainMenu menu = screens.Pause();
            Assert.True(menu.IsOpen());
            Assert.Equal(0, game.GetGameSpeedLvl());
            Click(menu.mainButtons.continueButton);
            Assert.False(menu.IsOpen());
            Assert.Equal(2, game.GetGameSpeedLvl());
            screens.town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void SettingsScaleTheInterfaceAndSwitchTheHUDAndAreSavedOnClose()
        {
            using var screens = new UIScreens();
            screens.Dialogue<UIMainMenuSettings>(UIDialogueName.Settings);
            UIMainMenuMainButtons buttons = screens.Pause().mainButtons;
            Click(buttons.settingsButton);
            var settings = Open<UIMainMenuSettings>();
            Assert.False(buttons.continueButton.interactable);
            settings.uiScale.slider.value = 1f;
            Assert.Equal(1f, UIManager.instance.GetUIScaleNormalized(), 3);
            settings.contrastedHUD.isOn = false;
            Assert.False(UIManager.instance.contrastedHUD);
            Assert.False(UIManager.instance.toolsBackground.activeSelf);
            Click(settings.goBackButton);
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
                book.leftPageStandardContent = Child<VerticalLayoutGroup>(book.gameObject, "Left page").gameObject;
                // The list's item template; the tabs of the kinds of families.
                book.familyList = Part<UIPopulationBookNPCList>(book);
                book.familyList.UIFamilyDetailListItem = Part<UIPopulationBookNPCListItem>(book, null, true).gameObject;
                var tabs = book.familyTypeToggleGroup = Child<UIPopulationBookMainTypeToggleGroup>(book.gameObject, "Tabs");
                tabs.populationBook = book;
                tabs.familyList = book.familyList;
                foreach (var (type, field) in new[] { (FamilyBookPageType.Peasant, "peasantFamiliesToggle"), (FamilyBookPageType.Artisan, "artisanFamiliesToggle"),
                    (FamilyBookPageType.Noble, "nobleFamiliesToggle"), (FamilyBookPageType.Clergy, "clergyToggle"), (FamilyBookPageType.Demesne, "demesneToggle") })
                    WorldScene.Set(tabs, field, Part<UIPopulationBookMainTypeToggle>(tabs, tab => tab.type = type));
                Parts(tabs);
                // The templates of the book's lists and pools.
                foreach (var (field, type) in new[] { ("familyTreeItem", typeof(NPCTreeItem)), ("relationshipPairItem", typeof(UIRelationshipPairItem)), ("needItem", typeof(UINeedItem)),
                    ("feedbackItem", typeof(FeedbackItem)), ("professionItem", typeof(ProfessionItem)), ("skillItem", typeof(SkillItem)), ("conditionItemPrefab", null),
                    ("questDeliveryItemPrefab", null), ("questDeliveryResourceItemPrefab", null), ("equipmentForSlotTogglePrefab", null), ("regimentItemToggle", null) })
                {
                    FieldInfo info = typeof(UIPopulationBook).GetField(field);
                    GameObject template = Template(book, type ?? info.FieldType);
                    info.SetValue(book, type == null ? template.GetComponent(info.FieldType) : template);
                }
                Parts(book).reputationTooltip.variants = new List<UIOnHoverTooltipVariant> { new UIOnHoverTooltipVariant(true, "", "") };
            }));
            Click(SocietyTestScene.Get<Button>(screens.Hud<NPCListButton>(), "npcListButton"));
            var book = Open<UIPopulationBook>();
            Frames(30);
            WorldOrganization family = screens.family.worldOrganization;
            // The peasants' list holds the family, shown with its head.
            Assert.Equal(new[] { family.GetOrganizationName() }, book.familyList.GetActiveFamilyList().Select(item => item.FamilyListItemText.text));
            Assert.Equal(family.GetOrganizationName(), book.familyName.text);
            Assert.Equal(family.GetHeadOfOrganization().baseNPC.firstName, book.villagerName.text);
            Click(book.changeFamilyNameButton);
            book.familyName.text = "Renamed";
            Click(book.changeFamilyNameConfirm);
            Assert.Equal("Renamed", family.GetOrganizationName());
            // The book and its pooled items go with the scene when a game is left.
            UnityEngine.Object.Destroy(book.gameObject);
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
                // One tab, of the materials, with rows of 40.
                UITabController tabs = list.tabController = Child<UITabController>(list.gameObject, "Tabs");
                tabs.tabParent = Child<RectTransform>(tabs.gameObject, "Tab buttons").gameObject;
                UIMarketPriceListTab tab = Part<UIMarketPriceListTab>(list, tab =>
                {
                    tab.loopScrollRect = tab.gameObject.AddComponent<LoopScrollRect>();
                    ((RectTransform)tab.transform).sizeDelta = new Vector2(400, 1000);
                    tab.resourceTypeContent = ResourceType.Material;
                });
                list.startingTab = Part<UIMarketPriceListTabItem>(tabs.tabParent.transform, item =>
                {
                    item.tabType = ResourceType.Material;
                    item.linkedTab = tab;
                    item.linkedAnimalTab = Part<UIMarketPriceListAnimalTab>(list);
                });
                UIMarketPriceListItem row = list.marketPriceListItemPrefab = Part<UIMarketPriceListItem>(list, row => ((RectTransform)row.transform).sizeDelta = new Vector2(400, 40), true);
                foreach (GameObject tooltip in new[] { row.profitableTooltip, row.priceDifferenceTooltip, row.caravanTooltip })
                    Tooltip(tooltip);
            }));
            Click(SocietyTestScene.Get<Button>(screens.Hud<MarketPriceListButton>(), "marketPriceListButton"));
            Frames(30);
            var policies = EconomyManager.instance.resourceMarketPolicies;
            string Name(ResourceName resource) => LocalizationManager.GetDisplayName(resource);
            var rows = Open<UIMarketPriceList>().startingTab.linkedTab.GetComponentsInChildren<UIMarketPriceListItem>();
            // The goods traded at the market and the meals are listed.
            var names = rows.Select(row => row.itemName.text).ToList();
            Assert.Contains(Name(ResourceName.Stone), names);
            Assert.Contains(Name(ResourceName.NormalMeal), names);
            Assert.DoesNotContain(Name(ResourceName.Clay), names);
            UIMarketPriceListItem wood = rows.Single(row => row.itemName.text == Name(ResourceName.Wood));
            Assert.Equal(MarketManager.instance.GetMarketPrice(ResourceName.Wood).ToString(), wood.priceItem.copperPrice.text);
            // The row's switch stops caravans buying wood, the one over the list any material.
            Click(wood.caravanBuyAllowed.buttonLeft);
            Assert.False(policies[ResourceName.Wood].caravansAllowedToBuy);
            Assert.True(policies[ResourceName.Stone].caravansAllowedToBuy);
            Click(Open<UIMarketPriceList>().toggleCaravanBuyOnAll.buttonLeft);
            Assert.False(policies[ResourceName.Stone].caravansAllowedToBuy);
            Assert.True(policies[ResourceName.Stone].caravansAllowedToSell);
            screens.town.world.AssertNoExceptionsLogged();
        }
    
        [Fact]
        public void BuildMenuCategoryListsTheShippedWallsAndAClickSelectsOneToBuild()
        {
            BuildMenuToggle category = null;
            using var screens = new UIScreens(s =>
            {
                // The build menu with the category of walls.
                GameMenuPanel panel = Part<GameMenuPanel>(s.ui, panel => panel.toggleList = new List<GameMenuPanelToggle>());
                BuildMenuScrollview walls = Part<BuildMenuScrollview>(panel, walls =>
                {
                    walls.contentPath = "Walls";
                    walls.gameObject.AddComponent<ScrollRect>().content = Child<RectTransform>(walls.gameObject, "Content");
                    walls.buttonPrefab = Part<BuildMenuItemButton>(walls, button =>
                    {
                        button.gameObject.AddComponent<Button>();
                        button.text = Child<TMPro.TextMeshProUGUI>(button.gameObject, "Text").gameObject;
                    }, true).gameObject;
                }, true);
                panel.scrollviewsList = new List<BuildMenuScrollview> { walls };
                category = Part<BuildMenuToggle>(panel, category =>
                {
                    category.buildMenuScrollview = walls.gameObject;
                    category.refreshScrollviewList = panel.scrollviewsList;
                });
                WorldScene.Set(s.ui, "gameMenuPanel", panel);
            });
            category.buildMenuToggle.isOn = true;
            var buttons = category.buildMenuScrollview.GetComponentsInChildren<BuildMenuItemButton>();
            Assert.Equal(Resources.LoadAll<ScriptableObject>("ScriptableObjects/Walls").Select(wall => ((IBuildMenuAsset)wall).GetName()).OrderBy(name => name),
                buttons.Select(button => button.text.GetComponent<TMPro.TMP_Text>().text.Replace(Environment.NewLine, "")).OrderBy(name => name));
            BuildMenuItemButton fence = buttons.First(button => button.menuAsset is WallAsset wall && wall.wallName == WallName.WattleFence);
            Click(fence.GetComponent<Button>());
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
                // The tabs the report marks as open to the zone or not (finances first), the templates of rows and zones.
                UITabController tabs = report.tabController = Child<UITabController>(report.gameObject, "Tabs");
                tabs.tabParent = Child<RectTransform>(tabs.gameObject, "Tab buttons").gameObject;
                foreach (var (name, row) in new[] { (AccountingReportTabName.Finances, null), (AccountingReportTabName.Storage, null), (AccountingReportTabName.Priorities, "Resource"),
                    (AccountingReportTabName.Animals, "Animal"), (AccountingReportTabName.Soil, "Soil"), (AccountingReportTabName.Trees, "Tree") })
                {
                    Type type = typeof(UIAccountingReport).Assembly.GetType("UIAccountingReport" + name + "Tab");
                    var tab = (Component)Child<RectTransform>(report.gameObject, name.ToString()).gameObject.AddComponent(type);
                    type.GetField(name == AccountingReportTabName.Finances ? "accountingReport" : "accountingReportScript").SetValue(tab, report);
                    if (tab is UIAccountingReportStorageTab storage)
                        storage.categoryPrefab = Part<UIZoneStorageResourceCategory>(storage, category =>
                        {
                            category.resourceItemPrefab = Part<UIZoneStorageResourceItem>(category, item => item.storageTab = storage);
                        });
                    if (row != null)
                        type.GetField("priorityPrefab").SetValue(tab, Template(tab, type.Assembly.GetType("UIAccountingReport" + row + "PriorityItem")));
                    Part<UIAccountingReportTabItem>(tabs.tabParent.transform, item => { item.tabName = name; item.accountingReportTabGO = Parts(tab).gameObject; });
                }
                report.zoneContextItem = Part<UIAccountingReportZoneContextItem>(report, null, true);
                var overviewItem = report.zoneOverviewItem = Part<UIAccountingReportZoneOverviewItem>(report, null, true);
                Tooltip(overviewItem.openProductsButton.gameObject);
                Tooltip(overviewItem.openMoneyButton.gameObject);
            });
            Click(screens.Hud<AccountingReportsButton>().button);
            var opened = Open<UIAccountingReport>();
            Frames(30);
            var tab = opened.GetComponentInChildren<UIAccountingReportFinancesTab>();
            // The finances ask for a family: unowned zones, the ruler's, the clergy's or the settlement's.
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
