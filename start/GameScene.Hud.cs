// The scene builder's part for the HUD: the game menu panel and build menu, the player's resources, the overlay toggles and the HUD's buttons, with the screens they open.
using System;
using System.Collections.Generic;
using Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void HudDialogues(UIDialogueLibrary library)
        {
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.TutorialScreen, HudKit.TutorialScreen().gameObject));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.RequestFamilyWithFavor, HudKit.RequestFamilyWithFavor().gameObject));
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void Hud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
            GameObject underlayHUD = Get<GameObject>(uiManager, "underlayHUD");
            GameObject overlayHUD = Get<GameObject>(uiManager, "overlayHUD");
            // Hidden until the UI manager's Init shows it, once LoadingManager's Start has loaded the
            // texts that its pieces' Start reads (the player's resources name their categories).
            underlayHUD.SetActive(false);

            // The game menu panel is part of the HUD that hiding the interface hides.
            GameMenuPanel panel = uiManager.GetMenuPanel();
            panel.transform.SetParent(underlayHUD.transform, false);
            panel.toggleList = new List<GameMenuPanelToggle>();
            panel.scrollviewsList = new List<BuildMenuScrollview>();
            HudKit.BuildMenu(uiManager, panel);
            HudKit.EraseTools(panel);

            // The actions beside the build menu; the contrasted HUD moves them between its two places.
            uiManager.actionsMiddleParent = UIChild(panel, "Actions Middle");
            uiManager.actionsRightParent = UIChild(panel, "Actions Right");
            panel.actionButtonsParent.SetParent(uiManager.actionsRightParent, false);
            uiManager.actionMenuParent = panel.actionButtonsParent.gameObject;
            uiManager.actionMenuBackground = UIChild<Image>(panel.actionButtonsParent, "Background").gameObject;
            UIChild<HideUIButton>(panel.actionButtonsParent, "Hide UI").WithControls();
            HelpMenuToggle help = UIChild<HelpMenuToggle>(panel.actionButtonsParent, "Help Menu").WithControls();
            Set(uiManager, "helpMenuToggle", help);
            panel.toggleList.Add(HudKit.PanelToggle(panel, help.toggle, false));
            RequestFamilyToggle requestFamily = UIChild<RequestFamilyToggle>(panel.actionButtonsParent, "Request Family").WithControls();
            panel.toggleList.Add(HudKit.PanelToggle(panel, requestFamily.toggle, false));
            CustomUserReportToggle userReport = UIChild<CustomUserReportToggle>(panel.actionButtonsParent, "User Report").WithControls();
            userReport.userReportingScript = Get<UserReportingScript>(uiManager, "userReportingScript");

            // The overlay toggles (the roof button is the scene's, beside them); the managers built
            // after the UI get theirs in HudOverlays.
            uiManager.overlayMenuParent = panel.overlayToggles;
            uiManager.overlayMenuBackground = UIChild<Image>(panel.overlayToggles, "Background").gameObject;
            ZoneVisibleToggleButton zones = UIChild<ZoneVisibleToggleButton>(panel.overlayToggles, "Zone Visibility").WithControls();
            Set(uiManager, "zoneVisibleToggle", zones.zoneVisibleToggle);
            UIChild<ShowBlueprintsToggle>(panel.overlayToggles, "Show Blueprints").WithControls().toggle.SetIsOnWithoutNotify(true);
            UIChild<SoilQualityToggle>(panel.overlayToggles, "Soil Quality").WithControls();
            UIChild<TemperatureToggle>(panel.overlayToggles, "Temperature").WithControls();
            UIChild<BeautyToggle>(panel.overlayToggles, "Beauty").WithControls();
            UIChild<UndergroundMiningRichnessToggle>(panel.overlayToggles, "Underground Mining Richness").WithControls();
            UIOverlayLegend legend = UIChild<UIOverlayLegend>(overlayHUD.transform, "Overlay Legend");
            legend.rectTransform = (RectTransform)legend.transform;
            legend.legendItem = Part<UIOverlayLegendItem>(legend, null, true);
            legend.gameObject.SetActive(false);
            Set(uiManager, "overlayLegend", legend);

            // The player's resources, a panel that slides aside by its toggle (shown with the contrasted HUD).
            UIPlayerResources resources = UIChild<UIPlayerResources>(underlayHUD.transform, "Player Resources");
            Set(resources, "resourcesContent", UIChild(resources, "Content"));
            Set(resources, "resourceItem", Part<ResourceListItem>(resources, null, true).gameObject);
            Set(resources, "resourceTypeItem", Part<ResourceTypeListItem>(resources, null, true).gameObject);
            UIHudMenuAnimator slide = UIChild<UIHudMenuAnimator>(resources, "Slide Toggle");
            slide.rectTransform = (RectTransform)slide.transform;
            slide.animatedParent = (RectTransform)resources.transform;
            slide.animationVelocityCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            slide.WithControls();
            uiManager.contrastedHUDHideToggles.Add(slide);

            // The notifications' button, and the parent of the HUD's tooltips.
            UIChild<ClearAllNotificationsButton>(underlayHUD.transform, "Clear All Notifications").WithControls();
            uiManager.tooltipsParent = UIChild(underlayHUD.transform, "Tooltips");
        }

        /// <summary>The overlay toggles of the managers built after the UI: each shows its overlay's state.</summary>
        static void HudOverlays(UIManager uiManager)
        {
            RectTransform toggles = uiManager.overlayMenuParent;
            WeatherManager weatherManager = UnityEngine.Object.FindObjectOfType<WeatherManager>();
            weatherManager.soilQualityToggle = toggles.GetComponentInChildren<SoilQualityToggle>(true).toggle;
            weatherManager.temperatureToggle = toggles.GetComponentInChildren<TemperatureToggle>(true).toggle;
            UnityEngine.Object.FindObjectOfType<BeautyManager>().beautyToggle = toggles.GetComponentInChildren<BeautyToggle>(true).toggle;
            UnityEngine.Object.FindObjectOfType<WorldManager>().undergroundMiningRichnessToggle = toggles.GetComponentInChildren<UndergroundMiningRichnessToggle>(true).toggle;
        }

        static class HudKit
        {
            /// <summary>The categories of the build menu: a toggle each, that shows its lists; the lists
            /// of zones and production structures have a tab each.</summary>
            static readonly (string name, (string tab, string path, string uiToggle)[] lists)[] Categories =
            {
                ("Zones", new[] { ("Essentials", "Zones/Essentials", "essentialsToggle"), ("Peasantry", "Zones/Peasantry", "peasantsToggle"),
                    ("Manor", "Zones/Manor", "manorToggle"), ("Clergy", "Zones/Clergy", "clergyToggle") }),
                ("Production", new[] { ("Essentials", "Structures/Production/Essentials", "productionEssentialsToggle"), ("Peasants", "Structures/Production/Peasants", "productionPeasantsToggle"),
                    ("Artisans", "Structures/Production/Artisans", "productionManorToggle"), ("Clergy", "Structures/Production/Clergy", "productionClergyToggle") }),
                ("Storage", new[] { ((string)null, "Structures/Storage", (string)null) }),
                ("Furniture", new[] { ((string)null, "Structures/Furniture", (string)null) }),
                ("Walls", new[] { ((string)null, "Walls", (string)null) }),
                ("Floors", new[] { ((string)null, "Floors", (string)null) }),
                ("Roofs", new[] { ((string)null, "Roofs", (string)null) }),
                ("Decorations", new[] { ((string)null, "Decorations", (string)null) }),
                // The player's saved templates (BuildingTemplatesManager), not a folder of assets.
                ("Templates", new[] { ((string)null, "Templates", (string)null) }),
            };

            /// <summary>The build menu in the panel's content menus: a toggle per category, one open at a
            /// time, each showing its lists of the shipped buildables.</summary>
            public static void BuildMenu(UIManager uiManager, GameMenuPanel panel)
            {
                uiManager.buildMenuBackground = UIChild<Image>(panel.contentMenus, "Background").gameObject;
                foreach (var (name, lists) in Categories)
                {
                    Toggle toggle = UIChild<Toggle>(panel.contentMenus, name);
                    toggle.gameObject.AddComponent<Image>();
                    panel.toggleList.Add(PanelToggle(panel, toggle, true));
                    BuildMenuToggle category = toggle.gameObject.AddComponent<BuildMenuToggle>();
                    category.buildMenuToggle = toggle;
                    category.refreshScrollviewList = new List<BuildMenuScrollview>();
                    if (lists.Length == 1)
                    {
                        BuildMenuScrollview list = Scrollview(panel.contentMenus, lists[0].path, toggle);
                        list.isTemplateType = name == "Templates";
                        list.gameObject.SetActive(false);
                        category.buildMenuScrollview = list.gameObject;
                        category.refreshScrollviewList.Add(list);
                        panel.scrollviewsList.Add(list);
                        continue;
                    }
                    // The tabs, one on at a time (the first at first), each showing its list.
                    RectTransform menu = UIChild(panel.contentMenus, name + " Menu");
                    menu.gameObject.SetActive(false);
                    category.buildMenuScrollview = menu.gameObject;
                    ToggleGroup tabs = menu.gameObject.AddComponent<ToggleGroup>();
                    foreach (var (tabName, path, uiToggle) in lists)
                    {
                        GameMenuPanelCategoryToggle tab = UIChild<GameMenuPanelCategoryToggle>(menu, tabName);
                        tab.gameObject.AddComponent<Image>();
                        tab.toggle = tab.gameObject.AddComponent<Toggle>();
                        tab.toggle.group = tabs;
                        BuildMenuScrollview list = Scrollview(menu, path, tab.toggle);
                        tab.scrollview = list.gameObject;
                        bool first = tabName == lists[0].tab;
                        tab.toggle.SetIsOnWithoutNotify(first);
                        list.gameObject.SetActive(first);
                        Set(uiManager, uiToggle, tab.toggle);
                        category.refreshScrollviewList.Add(list);
                        panel.scrollviewsList.Add(list);
                    }
                }
            }

            /// <summary>A list of the buildables under ScriptableObjects/path, a button each, copied from its
            /// item template; activator is the toggle that shows it, hidden while nothing in it is unlocked.</summary>
            static BuildMenuScrollview Scrollview(Component parent, string path, Toggle activator)
            {
                return Part<BuildMenuScrollview>(parent, list =>
                {
                    list.name = path;
                    list.contentPath = path;
                    list.toggleActivator = activator;
                    list.gameObject.AddComponent<ScrollRect>().content = UIChild(list, "Content");
                    list.buttonPrefab = Part<BuildMenuItemButton>(list, button =>
                    {
                        button.gameObject.AddComponent<Image>();
                        button.gameObject.AddComponent<Button>();
                        button.text = UIChild<TextMeshProUGUI>(button, "Text").gameObject;
                        button.buildItemHover = HoverKit.Tooltip(button, path.StartsWith("Zones") ? HoverKit.BuildItemZone : HoverKit.BuildItem);
                        button.glow = UIChild<UITutorialElementGlow>(button, "Glow");
                        button.glow.glowImage = UIChild<Image>(button.glow, "Glow Image");
                    }, true).gameObject;
                });
            }

            /// <summary>The removal and zone erase tools beside the build menu, and the removal tool's modes
            /// and layer filters, shown while it is in use.</summary>
            public static void EraseTools(GameMenuPanel panel)
            {
                panel.eraseToolsWrapper.transform.SetParent(panel.contentMenus, false);
                UIChild<Image>(panel.eraseToolsWrapper.transform, "Background");
                foreach (var (name, tool, mode) in new[] { ("Removal Tool", ToolName.RemovalTool, RemovalToolMode.Constructions), ("Erase Zones Tool", ToolName.EraseZonesTool, RemovalToolMode.Constructions) })
                {
                    ToolButton button = UIChild<ToolButton>(panel.eraseToolsWrapper.transform, name);
                    button.gameObject.AddComponent<UIOnHoverTooltip>();
                    button.button = button.gameObject.AddComponent<Button>();
                    button.gameObject.AddComponent<Image>();
                    button.toolAsset = Data<ToolAsset>();
                    button.toolAsset.name = tool.ToString();
                    button.toolAsset.toolName = tool;
                    button.toolAsset.floorTile = Data<FloorTile>();
                    button.toolAsset.floorTile.sprite = BlankSprite();
                    button.toolAsset.floorTile.dynamicSprites = new[] { BlankSprite() };
                    button.defaultMode = mode;
                    button.gameMenuPanel = panel;
                    if (tool == ToolName.RemovalTool)
                        TutorialKit.Glow(button.button, GlowElementID.RemoveStructureTool);
                }

                Transform modes = panel.eraseToolModeWrapper.transform;
                panel.eraseToolModeWrapper.SetActive(false);
                ToggleGroup modeGroup = modes.gameObject.AddComponent<ToggleGroup>();
                foreach (var (toggle, mode) in new[] { (panel.eraseModeStructures, RemovalToolMode.Constructions), (panel.eraseModeBlueprints, RemovalToolMode.Blueprints), (panel.eraseModeCommands, RemovalToolMode.Commands) })
                {
                    toggle.transform.SetParent(modes, false);
                    toggle.group = modeGroup;
                    EraseFilter(toggle).affectedMode = mode;
                    toggle.GetComponent<EraseFilterToggle>().isModeType = true;
                }
                foreach (var (toggle, layer) in new[] { (panel.eraseFilterWalls, RemovalLayer.Walls), (panel.eraseFilterFloors, RemovalLayer.Floors), (panel.eraseFilterRoofs, RemovalLayer.Roofs),
                    (panel.eraseFilterStructures, RemovalLayer.Structures), (panel.eraseFilterDecorations, RemovalLayer.Decorations), (panel.eraseFilterClay, RemovalLayer.Clay),
                    (panel.eraseFilterRocks, RemovalLayer.Rock), (panel.eraseFilterTrees, RemovalLayer.Trees), (panel.eraseFilterHerbs, RemovalLayer.Herbs) })
                {
                    toggle.transform.SetParent(modes, false);
                    EraseFilter(toggle).affectedLayer = layer;
                }
                panel.eraseFilterNoLayer.transform.SetParent(modes, false);
                panel.eraseFilterAllLayers.transform.SetParent(modes, false);
            }

            static EraseFilterToggle EraseFilter(Toggle toggle)
            {
                EraseFilterToggle filter = toggle.gameObject.AddComponent<EraseFilterToggle>();
                filter.linkedToggle = toggle;
                return filter;
            }

            /// <summary>The panel's hold on a toggle of the HUD: locked while a screen is open; one toggle of
            /// the group is on at a time.</summary>
            public static GameMenuPanelToggle PanelToggle(GameMenuPanel panel, Toggle toggle, bool inToggleGroup)
            {
                GameMenuPanelToggle panelToggle = toggle.gameObject.AddComponent<GameMenuPanelToggle>();
                panelToggle.gameMenuPanel = panel;
                panelToggle.gameMenuPanelToggle = toggle;
                panelToggle.inToggleGroup = inToggleGroup;
                return panelToggle;
            }

            /// <summary>The tutorial book: a side tab per chapter, each chapter's pages blank (art and texts are
            /// not here), as many as the game opens (the tips open page 1 of Families and Clergy, 2 of Building,
            /// 3 of Resources) and as the lists of the tutorial part need (a page per kind of controls, the people's
            /// health).</summary>
            public static UITutorialScreen TutorialScreen() => Dialogue<UITutorialScreen>("Tutorial Screen", screen =>
            {
                screen.chapterButtonsParent = UIChild(screen, "Chapters");
                ToggleGroup tabs = screen.chapterButtonsParent.gameObject.AddComponent<ToggleGroup>();
                Transform content = screen.UIBookScreenScript.UIBookDialogueContent.transform;
                foreach (TutorialChapters chapter in Enum.GetValues(typeof(TutorialChapters)))
                {
                    if (chapter == TutorialChapters.Undefined)
                        continue;
                    int pageCount = chapter switch { TutorialChapters.Families => 2, TutorialChapters.Clergy => 2, TutorialChapters.Building => 3, TutorialChapters.Resources => 4,
                        TutorialChapters.Controls => 4, TutorialChapters.People => 2, _ => 1 };
                    UITutorialChapter pages = Part<UITutorialChapter>(content, pages => pages.chapter = chapter, true);
                    pages.name = chapter.ToString();
                    for (int page = 0; page < pageCount; page++)
                        UIChild(pages, "Page " + page).gameObject.SetActive(false);
                    Part<UITutorialChapterButton>(screen.chapterButtonsParent, button =>
                    {
                        button.name = chapter.ToString();
                        button.chapterName = chapter;
                        button.tutorial = screen;
                        button.chapterScript = pages;
                        button.itemRectTransform = (RectTransform)button.transform;
                        button.gameObject.AddComponent<Image>();
                        button.chapterToggle = button.gameObject.AddComponent<Toggle>();
                        button.chapterToggle.group = tabs;
                    });
                }
            });

            /// <summary>The request of a family for the king's favor: a toggle per profession (one on at a time)
            /// and an item per family that the king offers.</summary>
            public static UIRequestFamilyWithFavor RequestFamilyWithFavor() => Dialogue<UIRequestFamilyWithFavor>("Request Family With Favor", screen =>
            {
                ToggleGroup professions = screen.gameObject.AddComponent<ToggleGroup>();
                screen.favorToggle = Part<UIRequestFamilyWithFavorToggle>(screen, profession =>
                {
                    profession.gameObject.AddComponent<Image>();
                    profession.toggle = profession.gameObject.AddComponent<Toggle>();
                    profession.toggle.group = professions;
                }, true);
                screen.familyOptionPrefab = Part<UIKingTaxFamilyChoiceItem>(screen, null, true).gameObject;
            });
        }
    }
}
