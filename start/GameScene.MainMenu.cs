// The scene builder's part for the main menu's screens: new game, character selection, save, load, settings, key bindings, credits, changelog and privacy policy.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void MainMenuDialogues(UIDialogueLibrary library)
        {
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.StartNewGame, MainMenuKit.NewGame()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.CharacterSelection, MainMenuKit.CharacterSelection()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.SaveGame, MainMenuKit.SaveGame()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.LoadGame, MainMenuKit.LoadGame()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.Settings, MainMenuKit.Settings()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.KeyBindings, MainMenuKit.KeyBindings()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.CreditsDialogue, MainMenuKit.Credits()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.ChangelogDialogue, MainMenuKit.Changelog()));
            library.library.Add(new UIDialogueLibraryItem(UIDialogueName.PrivacyPolicy, Dialogue<UIPrivacyPolicyScreen>("Privacy Policy").gameObject));
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void MainMenuHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
            // The king and the queen beside the new game screen, which shows the ruler chosen.
            UIMainMenu mainMenu = overlayCanvas.GetComponentInChildren<UIMainMenu>(true);
            mainMenu.kingOrQueen = MainMenuKit.KingOrQueen(mainMenu);

            // The prompt shown while a key binding waits for a key, with its conflict panel.
            UIRebindOverlay rebindOverlay = UIChild<UIRebindOverlay>(overlayCanvas, "Rebind Overlay").WithControls();
            rebindOverlay.conflicting.SetActive(false);
            rebindOverlay.gameObject.SetActive(false);
            uiManager.rebindOverlay = rebindOverlay;

            // The colour of each terrain in the new game screen's map preview.
            WorldGenerator worldGenerator = Object.FindObjectOfType<WorldGenerator>();
            worldGenerator.previewColors = new List<WorldGenerator.TerrainPreviewColor>();
            foreach (var (terrain, color) in new[] { (TerrainTypeName.Bedrock, Color.black), (TerrainTypeName.Water, Color.blue), (TerrainTypeName.Clay, new Color(0.6f, 0.4f, 0.3f)),
                (TerrainTypeName.Sand, Color.yellow), (TerrainTypeName.Grass, Color.green), (TerrainTypeName.Forest, new Color(0f, 0.4f, 0f)), (TerrainTypeName.Mountain, Color.gray) })
                worldGenerator.previewColors.Add(new WorldGenerator.TerrainPreviewColor { terrainTypeName = terrain, color = color });
            worldGenerator.bridgeColor = new Color(0.5f, 0.3f, 0.1f);
        }

        /// <summary>The prefabs of the main menu's screens.</summary>
        static class MainMenuKit
        {
            /// <summary>The new game screen: its pages (settlement, map, modules, difficulty, starting families),
            /// each with the option, toggle or slider it copies, and the tab bar that walks them.</summary>
            public static GameObject NewGame() => Dialogue<UIMainMenuNewGame>("New Game", newGame =>
            {
                UINewGameDefaultTab standard = Part<UINewGameDefaultTab>(newGame, tab =>
                {
                    tab.gameModeParent = UIChild<ToggleGroup>(tab, "Game Modes").GetComponent<RectTransform>();
                    tab.royaltyParent = UIChild<ToggleGroup>(tab, "Rulers").GetComponent<RectTransform>();
                    // The option copied for each game mode and ruler; the copy keys its tooltip.
                    tab.optionToggle = Part<ExtendedToggle>(tab, option => option.onHoverTooltip = Part<UIOnHoverTooltip>(option).WithTooltips(), true);
                });
                UINewGameWorldEditorTab map = Part<UINewGameWorldEditorTab>(newGame, tab =>
                {
                    // A toggle for each map type, copied into one group.
                    ToggleGroup mapTypes = UIChild<ToggleGroup>(tab, "Map Types");
                    tab.gameMapToggleGroup = mapTypes.transform;
                    tab.gameMapToggle = Part<UIMapTypeToggle>(tab, toggle => toggle.newGameScript = newGame, true);
                    tab.gameMapToggle.toggle.group = mapTypes;
                });
                UINewGameModulesTab modules = Part<UINewGameModulesTab>(newGame, tab =>
                    tab.gameModuleToggle = Part<UIGameModuleToggle>(tab, null, true));
                UINewGameDifficultyTab difficulty = Part<UINewGameDifficultyTab>(newGame, tab =>
                    tab.gameSettingSlider = Part<GameSettingSlider>(tab, null, true));
                UINewGameStartingFamiliesTab families = Part<UINewGameStartingFamiliesTab>(newGame, tab =>
                    tab.professionToggle = Part<StartingFamilyProfessionToggle>(tab, null, true));
                // A family's sizes are one group: one size at a time.
                foreach (var (group, sizes) in new[] {
                    (families.familySizeToggleGroup1, new[] { families.familySizeSingle1, families.familySizePartner1, families.familySizeChildren1, families.familySizeGrandchildren1 }),
                    (families.familySizeToggleGroup2, new[] { families.familySizeSingle2, families.familySizePartner2, families.familySizeChildren2, families.familySizeGrandchildren2 }),
                    (families.familySizeToggleGroup3, new[] { families.familySizeSingle3, families.familySizePartner3, families.familySizeChildren3, families.familySizeGrandchildren3 }) })
                    foreach (Toggle size in sizes)
                        size.group = group;

                // The tab bar: a button per page, in the order that back and next walk.
                newGame.tabController = Part<UITabController>(newGame, controller =>
                {
                    controller.tabParent = UIChild(controller, "Tab Buttons").gameObject;
                    foreach (var (page, tab) in new (NewGamePageType, Component)[] { (NewGamePageType.StandardSettings, standard), (NewGamePageType.CreateMap, map),
                        (NewGamePageType.GameModuleSettings, modules), (NewGamePageType.DifficultySettings, difficulty), (NewGamePageType.StartingFamilies, families) })
                        Part<UINewGameTabItem>(controller.tabParent.transform, item =>
                        {
                            item.tabName = page;
                            item.newGameTabGO = tab.gameObject;
                        });
                });
                Set(newGame, "defaultTab", standard);
                Set(newGame, "worldEditorTab", map);
                Set(newGame, "modulesTab", modules);
                Set(newGame, "difficultiesTab", difficulty);
                Set(newGame, "startingFamiliesTab", families);
            }).gameObject;

            /// <summary>The character selection: a tab per member of the ruling family (copied from the
            /// tab item), the member's look and names, and the children's slider.</summary>
            public static GameObject CharacterSelection()
            {
                UICharacterSelectionScreen screen = Dialogue<UICharacterSelectionScreen>("Character Selection", selection =>
                    selection.tabController = Part<UITabController>(selection, controller =>
                        controller.tabItemPrefab = Part<UICharacterSelectionTabItem>(controller, null, true).gameObject));
                // Whole children only, up to those of the default ruling family.
                screen.numberOfChildrenSlider.wholeNumbers = true;
                screen.numberOfChildrenSlider.maxValue = 2;
                // The equipment type arrows are on rows that only the extras show.
                Row("Body Equipment", screen.bodyEquipmentDecrease, screen.bodyEquipmentIncrease, screen.bodyEquipmentLabel);
                Row("Head Equipment", screen.headEquipmentDecrease, screen.headEquipmentIncrease, screen.headEquipmentLabel);
                // The sigil's parts are in the part of the screen that shows only on the sigil's tab.
                foreach (Component part in new Component[] { screen.sigilImage, screen.houseMottoText, screen.houseMottoInput, screen.randomizeSigilButton,
                    screen.sigilShapeDecrease, screen.sigilShapeIncrease, screen.sigilShapeLabel, screen.sigilShapeColor, screen.sigilShapeColorPicker, screen.sigilShapeColorPickerParent,
                    screen.sigilPatternDecrease, screen.sigilPatternIncrease, screen.sigilPatternLabel, screen.sigilPatternColor, screen.sigilPatternColorPicker, screen.sigilPatternColorPickerParent,
                    screen.sigilSymbolDecrease, screen.sigilSymbolIncrease, screen.sigilSymbolLabel, screen.sigilSymbolColor, screen.sigilSymbolColorPicker, screen.sigilSymbolColorPickerParent,
                    screen.sigilShadeDecrease, screen.sigilShadeIncrease, screen.sigilShadeLabel })
                    part.transform.SetParent(screen.sigilCreationParent, false);
                return screen.gameObject;
            }

            /// <summary>The save screen: the name, and a row per save (copied from the item) in a scroll view.</summary>
            public static GameObject SaveGame() => Dialogue<UIMainMenuSaveGame>("Save Game", screen =>
            {
                ScrollRect saves = ScrollList(screen, "Saves");
                screen.saveGamesScrollview = saves.gameObject;
                screen.scrollRect = saves;
                screen.saveGamesScrollviewContent = saves.content;
                screen.saveGameItem = Part<UIMainMenuSaveGameItem>(screen, null, true).gameObject;
                // The name field's placeholder, a label of the UI texts.
                screen.placeholderText = UIChild<TextMeshProUGUI>(screen, "Placeholder").gameObject.AddComponent<UILabel>();
            }).gameObject;

            /// <summary>The load screen: a row per save (copied from the item) in a scroll view.</summary>
            public static GameObject LoadGame() => Dialogue<UIMainMenuLoadGame>("Load Game", screen =>
            {
                ScrollRect saves = ScrollList(screen, "Saves");
                screen.scrollview = saves.gameObject;
                screen.scrollRect = saves;
                screen.scrollviewContent = saves.content;
                screen.loadGameItem = Part<UIMainMenuLoadGameItem>(screen, null, true).gameObject;
            }).gameObject;

            /// <summary>The settings: sliders that show their value (volumes in 0-100, the interface scale in
            /// UIManager's range), toggles and dropdowns.</summary>
            public static GameObject Settings()
            {
                UIMainMenuSettings settings = Dialogue<UIMainMenuSettings>("Settings", screen =>
                {
                    screen.sfxVolume = ValueSlider(screen, "SFX Volume", 0, 100, true);
                    screen.musicVolume = ValueSlider(screen, "Music Volume", 0, 100, true);
                    screen.cameraSpeed = ValueSlider(screen, "Camera Speed", 0, 100, true);
                    screen.uiScale = ValueSlider(screen, "Interface Scale", 0.75f, 1.3f, false);
                });
                // The language (only in the main menu) and the upload of screenshots are rows that the screen hides.
                Row("Language", settings.languageDropdown);
                Row("Upload Screenshots", settings.uploadScreensToSteam);
                return settings.gameObject;
            }

            /// <summary>The key bindings: a header and a group per action map, a rebind item per binding
            /// (copied from the templates) in a scroll view.</summary>
            public static GameObject KeyBindings() => Dialogue<UIMainMenuKeybinding>("Key Bindings", screen =>
            {
                ScrollRect bindings = ScrollList(screen, "Bindings");
                screen.scrollRect = bindings;
                screen.contentTransform = bindings.content.gameObject;
                screen.headerTemplate = UIChild<TextMeshProUGUI>(screen, "Header").gameObject;
                screen.headerTemplate.SetActive(false);
                screen.groupWrapper = UIChild<VerticalLayoutGroup>(screen, "Group").gameObject;
                screen.groupWrapper.SetActive(false);
                // The item's button starts the rebind, as its click set in the inspector does.
                screen.rebindItemTemplate = Part<UIMainMenuRebindActionItem>(screen, item =>
                {
                    Button binding = UIChild<Button>(item, "Binding Button");
                    binding.gameObject.AddComponent<Image>();
                    InspectorCall.OnClick(binding, item, nameof(UIMainMenuRebindActionItem.StartInteractiveRebind));
                }, true).gameObject;
            }).gameObject;

            /// <summary>The credits: a row per name (copied from the item) in each section.</summary>
            public static GameObject Credits() => Dialogue<UICreditsScreen>("Credits", screen =>
                screen.creditsItem = Part<UICreditsItem>(screen, null, true).gameObject).gameObject;

            /// <summary>The changelog: a heading and a text copied for each entry into a scroll view.</summary>
            public static GameObject Changelog() => Dialogue<UIChangelogScreen>("Changelog", screen =>
            {
                ScrollRect entries = ScrollList(screen, "Entries");
                screen.scrollRect = entries;
                screen.content = entries.content;
                screen.titleText = UIChild<TextMeshProUGUI>(screen, "Title");
                screen.titleText.gameObject.SetActive(false);
                screen.changelogText = UIChild<TextMeshProUGUI>(screen, "Text");
                screen.changelogText.gameObject.SetActive(false);
            }).gameObject;

            /// <summary>The king and the queen: each portrait on a holder that the animation moves between
            /// the top and the bottom layer.</summary>
            public static UIKingOrQueen KingOrQueen(UIMainMenu mainMenu)
            {
                UIKingOrQueen kingOrQueen = UIChild<UIKingOrQueen>(mainMenu, "King Or Queen");
                kingOrQueen.toplayer = UIChild(kingOrQueen, "Top Layer");
                kingOrQueen.bottomLayer = UIChild(kingOrQueen, "Bottom Layer");
                kingOrQueen.queenImage = UIChild<Image>(UIChild(kingOrQueen.toplayer, "Queen"), "Portrait");
                kingOrQueen.queenAnimatedTransform = kingOrQueen.queenImage.GetComponent<RectTransform>();
                kingOrQueen.kingImage = UIChild<Image>(UIChild(kingOrQueen.bottomLayer, "King"), "Portrait");
                kingOrQueen.kingAnimatedTransform = kingOrQueen.kingImage.GetComponent<RectTransform>();
                return kingOrQueen.WithAssets();
            }

            /// <summary>A scroll view with its content.</summary>
            static ScrollRect ScrollList(Component parent, string name)
            {
                ScrollRect scrollRect = UIChild<ScrollRect>(parent, name);
                scrollRect.content = UIChild(scrollRect, "Content");
                return scrollRect;
            }

            /// <summary>A slider with the label of its value between min and max.</summary>
            static SliderValueDisplay ValueSlider(Component parent, string name, float min, float max, bool integer)
            {
                SliderValueDisplay display = UIChild<SliderValueDisplay>(parent, name);
                display.minVal = min;
                display.maxVal = max;
                display.integer = integer;
                return display.WithParts();
            }

            /// <summary>Puts the parts on a row of their own, that the screen shows or hides as one.</summary>
            static void Row(string name, params Component[] parts)
            {
                RectTransform row = UIChild(parts[0].transform.parent, name);
                foreach (Component part in parts)
                    part.transform.SetParent(row, false);
            }
        }
    }
}
