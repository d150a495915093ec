// The scene builder's part for the reports: the accounting report, the market price list and the cheat screen with what it opens, with their HUD openers.
using System;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void ReportDialogues(UIDialogueLibrary library)
        {
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.AccountingReport, ReportKit.AccountingReport()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.MarketPriceList, ReportKit.MarketPriceList()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.CheatScreen, ReportKit.CheatScreen()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.CombatSimulator, ReportKit.CombatSimulator()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.PriceList, ReportKit.PriceList()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.ProfessionStack, ReportKit.ProfessionStack()));
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void ReportHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
            UIChild<AccountingReportsButton>(cameraCanvas, "Accounting Reports Button").WithControls();
            UIChild<MarketPriceListButton>(cameraCanvas, "Market Price List Button").WithControls();
            // Nothing in the game's scripts opens the cheat screen: a plain button of the scene does,
            // with its click listener.
            Button cheatScreenButton = UIChild<Button>(cameraCanvas, "Cheat Screen Button");
            cheatScreenButton.gameObject.AddComponent<Image>();
            cheatScreenButton.onClick.AddListener(() =>
            {
                UICheatDialogue cheatScreen = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CheatScreen) as UICheatDialogue;
                cheatScreen.Init();
                cheatScreen.Open();
            });
        }

        /// <summary>The prefabs of the reports' dialogues, with their tabs and the templates of their rows.</summary>
        static class ReportKit
        {
            /// <summary>The resource types whose goods the market price list lists, a tab each.</summary>
            static readonly ResourceType[] MarketTabs =
                { ResourceType.Food, ResourceType.Drink, ResourceType.Material, ResourceType.Commodity, ResourceType.Equipment, ResourceType.Potions };

            /// <summary>The accounting report with a tab item and a tab for each of its reports.</summary>
            public static GameObject AccountingReport() => Dialogue<UIAccountingReport>("Accounting Report", report =>
            {
                UITabController tabController = report.tabController = UIChild<UITabController>(report, "Tabs");
                tabController.tabParent = UIChild(tabController, "Tab Buttons").gameObject;
                UIAccountingReportTabItem finances = Tab<UIAccountingReportFinancesTab>(report, AccountingReportTabName.Finances, tab =>
                    tab.reportItemPrefab = Part<UIAccountingReportCashflowItem>(tab, null, true).gameObject);
                UIAccountingReportTabItem products = Tab<UIAccountingReportProductsTab>(report, AccountingReportTabName.Products, tab =>
                    tab.reportItemPrefab = Part<UIAccountingResourcesReportItem>(tab, null, true).gameObject);
                // The two reports' sort switches cycle through off, descending and ascending: a blank sprite a state.
                foreach (UISwitch sortSwitch in report.GetComponentsInChildren<UISwitch>(true))
                    sortSwitch.switchSprites = new[] { BlankSprite(), BlankSprite(), BlankSprite() };
                Tab<UIAccountingReportTenuresTab>(report, AccountingReportTabName.Overview);
                // The tabs and controls that a guided sequence steps to glow: a row's increase for the row asked for.
                TutorialKit.Glow(Tab<UIAccountingReportPrioritiesTab>(report, AccountingReportTabName.Priorities, tab =>
                    PriorityList<UIAccountingReportResourcePriorityItem>(tab, row => row.increaseButton = GlowingButton(row, GlowElementID.PriorityUpButton))).button, GlowElementID.PriorityProductionTab);
                TutorialKit.Glow(Tab<UIAccountingReportAnimalsTab>(report, AccountingReportTabName.Animals, tab =>
                    PriorityList<UIAccountingReportAnimalPriorityItem>(tab, row => row.increaseButtonGlow = (row.increaseButton = GlowingButton(row, GlowElementID.AnimalsUpButton)).GetComponent<UITutorialElementGlow>())).button,
                    GlowElementID.AnimalsTab);
                UIAccountingReportTabItem soil = Tab<UIAccountingReportSoilTab>(report, AccountingReportTabName.Soil, tab =>
                    PriorityList<UIAccountingReportSoilPriorityItem>(tab, row => row.increaseButtonGlow = (row.increaseButton = GlowingButton(row, GlowElementID.PlantingUpButton)).GetComponent<UITutorialElementGlow>()));
                TutorialKit.Glow(soil.button, GlowElementID.PlantingTab);
                TutorialKit.Glow(soil.accountingReportTabGO.GetComponent<UIAccountingReportSoilTab>().percentageSoilSlider, GlowElementID.SoilPercentage);
                Tab<UIAccountingReportTreesTab>(report, AccountingReportTabName.Trees, tab => PriorityList<UIAccountingReportTreePriorityItem>(tab));
                Tab<UIAccountingReportStorageTab>(report, AccountingReportTabName.Storage, tab =>
                {
                    tab.mainContentWrapper = UIChild(tab, "Main Content").gameObject;
                    tab.priorityContent = UIChild(tab.mainContentWrapper.transform, "Categories").gameObject;
                    tab.categoryPrefab = Part<UIZoneStorageResourceCategory>(tab, category =>
                        category.resourceItemPrefab = Part<UIZoneStorageResourceItem>(category, item => item.storageTab = tab, true), true);
                });
                Tab<UIAccountingReportConstructionTab>(report, AccountingReportTabName.Construction, tab =>
                    tab.itemManager = Part<UIAccountingReportConstructionItemManager>(tab, list =>
                    {
                        // A scroll view of rows of 40.
                        list.loopScrollRect = list.GetComponent<LoopScrollRect>();
                        ((RectTransform)list.transform).sizeDelta = new Vector2(800, 600);
                        list.constructionItemPrefab = Part<UIAccountingReportConstructionItem>(list, row =>
                        {
                            row.constructionTab = tab;
                            ((RectTransform)row.transform).sizeDelta = new Vector2(800, 40);
                        }, true);
                    }));
                Tab<UIAccountingReportCookingTab>(report, AccountingReportTabName.Cooking);
                Tab<UIAccountingReportTradingTab>(report, AccountingReportTabName.Trading, tab =>
                    tab.marketListItem = Part<UIMarketListItem>(tab, null, true));
                // The zones of the chosen family, one chosen at a time, and the overview's rows.
                report.zoneContextItemContent = UIChild<ToggleGroup>(report, "Zones").GetComponent<RectTransform>();
                report.zoneContextItem = Part<UIAccountingReportZoneContextItem>(report, item =>
                {
                    item.toggle = UIChild<Toggle>(item, "toggle");
                    item.toggle.gameObject.AddComponent<Image>();
                    item.toggle.group = report.zoneContextItemContent.GetComponent<ToggleGroup>();
                }, true);
                report.zoneOverviewItem = Part<UIAccountingReportZoneOverviewItem>(report, item =>
                {
                    item.resourcesTab = products;
                    item.financeTab = finances;
                    item.openProductsButton = TooltipObject(item, "openProductsButton").AddComponent<Button>();
                    item.openMoneyButton = TooltipObject(item, "openMoneyButton").AddComponent<Button>();
                }, true);
                // The hovers of the animals', soil's and trees' rows on their icons, and of the construction rows' supplies and fee.
                HoverKit.Each<UIAccountingReportAnimalPriorityItem>(report, row => HoverKit.Tooltip(row.animalIcon, HoverKit.AnimalDetail));
                HoverKit.Each<UIAccountingReportSoilPriorityItem>(report, row => HoverKit.Tooltip(row.icon, HoverKit.CropDetail));
                HoverKit.Each<UIAccountingReportTreePriorityItem>(report, row => HoverKit.Tooltip(row.icon, HoverKit.TreeInfo));
                HoverKit.Each<UIAccountingReportConstructionItem>(report, row => (row.supplyHover.hoverItem, row.moneyDisplayHover.hoverItem) = (HoverKit.BlueprintSupply, HoverKit.BlueprintCost));
            }).WithTooltips().gameObject;

            /// <summary>A tab of the report, hidden until chosen, and its item among the tab buttons.</summary>
            static UIAccountingReportTabItem Tab<T>(UIAccountingReport report, AccountingReportTabName name, Action<T> setup = null) where T : Component
            {
                T tab = Part(report, setup);
                tab.gameObject.SetActive(false);
                return Part<UIAccountingReportTabItem>(report.tabController.tabParent.transform, item =>
                {
                    item.tabName = name;
                    item.accountingReportTabGO = tab.gameObject;
                });
            }

            /// <summary>A priority tab's content, whose list holds the template of its rows.</summary>
            static void PriorityList<TRow>(Component tab, Action<TRow> row = null) where TRow : Component
            {
                RectTransform content = UIChild(tab, "Main Content");
                RectTransform rows = UIChild(content, "Priorities");
                Set(tab, "mainContentWrapper", content.gameObject);
                Set(tab, "priorityContent", rows.gameObject);
                Set(tab, "priorityPrefab", Part(rows, row, true).gameObject);
            }

            /// <summary>A button that glows while the tutorial points at it.</summary>
            static Button GlowingButton(Component row, GlowElementID id)
            {
                Button button = UIChild<Button>(row, "increaseButton");
                button.gameObject.AddComponent<Image>();
                TutorialKit.Glow(button, id, button.gameObject.AddComponent<UITutorialElementGlow>());
                return button;
            }

            /// <summary>The market price list with a tab of goods for each resource type it lists, and the animals' tab.</summary>
            public static GameObject MarketPriceList() => Dialogue<UIMarketPriceList>("Market Price List", list =>
            {
                // Built once and kept; it makes its pool of rows when the UI manager starts.
                list.UIDeskScreenScript.isCached = true;
                UITabController tabController = list.tabController = UIChild<UITabController>(list, "Tabs");
                tabController.tabParent = UIChild(tabController, "Tab Buttons").gameObject;
                UIMarketPriceListAnimalTab animals = Part<UIMarketPriceListAnimalTab>(list, tab => tab.listItemGO = Part<UIMarketPriceListAnimalItem>(tab, row =>
                {
                    row.aliveTenderPriceDiffTooltip = TooltipObject(row, "aliveTenderPriceDiffTooltip");
                    row.butcherPriceDiffTooltip = TooltipObject(row, "butcherPriceDiffTooltip");
                }, true));
                animals.gameObject.SetActive(false);
                foreach (ResourceType type in MarketTabs)
                {
                    UIMarketPriceListTab goods = Part<UIMarketPriceListTab>(list, tab =>
                    {
                        // A scroll view of rows of 40.
                        tab.loopScrollRect = tab.GetComponent<LoopScrollRect>();
                        tab.resourceTypeContent = type;
                        ((RectTransform)tab.transform).sizeDelta = new Vector2(800, 600);
                    });
                    goods.gameObject.SetActive(false);
                    // (The link a tab item does not use points at the list's other tab, not at a blank part.)
                    UIMarketPriceListTabItem item = Part<UIMarketPriceListTabItem>(tabController.tabParent.transform, tabItem =>
                    {
                        tabItem.tabType = type;
                        tabItem.linkedTab = goods;
                        tabItem.linkedAnimalTab = animals;
                    });
                    if (list.startingTab == null)
                        list.startingTab = item;
                }
                Part<UIMarketPriceListTabItem>(tabController.tabParent.transform, tabItem =>
                {
                    tabItem.isAnimalType = true;
                    tabItem.linkedTab = list.startingTab.linkedTab;
                    tabItem.linkedAnimalTab = animals;
                });
                list.marketPriceListItemPrefab = Part<UIMarketPriceListItem>(list, row =>
                {
                    ((RectTransform)row.transform).sizeDelta = new Vector2(800, 40);
                    row.profitableTooltip = TooltipObject(row, "profitableTooltip");
                    row.priceDifferenceTooltip = TooltipObject(row, "priceDifferenceTooltip");
                    row.caravanTooltip = TooltipObject(row, "caravanTooltip");
                }, true);
            }).WithTooltips().gameObject;

            /// <summary>The cheat screen, a scroll dialogue.</summary>
            public static GameObject CheatScreen() => Dialogue<UICheatDialogue>("Cheat Screen", cheats =>
            {
                cheats.UIScrollDialogueScript = cheats.gameObject.AddComponent<UIScrollDialogue>().WithParts();
                cheats.machinimaAsset = Resources.Load<StructureAsset>("ScriptableObjects/Structures/Natural/MachinimaObject");
            }).gameObject;

            /// <summary>The combat simulator: a group of toggles for each choice of each side, and the template of a toggle.</summary>
            public static GameObject CombatSimulator() => Dialogue<UICombatSimulator>("Combat Simulator", simulator =>
            {
                simulator.togglePrefab = Part<UICombatSimulatorToggle>(simulator, null, true).gameObject;
                Transform Choices(string name) => UIChild<ToggleGroup>(simulator, name).transform;
                simulator.leftType = Choices("leftType");
                simulator.leftWeapon = Choices("leftWeapon");
                simulator.leftShield = Choices("leftShield");
                simulator.leftArmor = Choices("leftArmor");
                simulator.leftCape = Choices("leftCape");
                simulator.leftShoes = Choices("leftShoes");
                simulator.rightType = Choices("rightType");
                simulator.rightWeapon = Choices("rightWeapon");
                simulator.rightShield = Choices("rightShield");
                simulator.rightArmor = Choices("rightArmor");
                simulator.rightCape = Choices("rightCape");
                simulator.rightShoes = Choices("rightShoes");
            }).gameObject;

            /// <summary>The price list of every resource, with the template of its rows.</summary>
            public static GameObject PriceList() => Dialogue<UIPriceList>("Price List", prices =>
                prices.priceListItem = Part<UIPriceListItem>(prices, null, true)).gameObject;

            /// <summary>The profession stacks, with the template of their rows.</summary>
            public static GameObject ProfessionStack() => Dialogue<UIProfessionStack>("Profession Stack", stack =>
            {
                stack.professionStackItem = Part<UIProfessionStackItem>(stack, null, true).gameObject;
                // One stack is shown at a time.
                ToggleGroup stacks = stack.gameObject.AddComponent<ToggleGroup>();
                stack.peasantsToggle = UIChild<Toggle>(stack, "peasantsToggle");
                stack.artisansToggle = UIChild<Toggle>(stack, "artisansToggle");
                foreach (Toggle toggle in new[] { stack.peasantsToggle, stack.artisansToggle })
                {
                    toggle.gameObject.AddComponent<Image>();
                    toggle.group = stacks;
                }
                stack.peasantsToggle.SetIsOnWithoutNotify(true);
            }).gameObject;

            /// <summary>An icon with a tooltip.</summary>
            static GameObject TooltipObject(Component parent, string name)
            {
                GameObject tooltip = UIChild<Image>(parent, name).gameObject;
                tooltip.AddComponent<UIOnHoverTooltip>();
                return tooltip;
            }
        }
    }
}
