/*
 * These tests drive the game from its start through the shared StartGame harness, the way a player
 * would: it clicks buttons, fetches each opened screen with Open, advances frames and reads back
 * what the game wrote to disk. StartGame.First begins a run in which the test expects the default
 * config to be written, and new StartGame() starts again from whatever config and rebinds that run
 * left behind. NewGame begins a game that is already running. Each run is disposed by its using
 * block before the next one begins, and the "Game singletons" collection keeps these tests from
 * running alongside others that share GameManager.instance and the other managers. Most tests end
 * by asserting that no exceptions were logged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The program's start, the screens of its main menu clicked as a player clicks them (new
    /// game, character selection, pause menu, settings, key bindings, credits, changelog, privacy
    /// policy), and what the game reads and writes around them: the config, the settings templates and
    /// the rebinds.</summary>
    [Collection("Game singletons")]
    public class StartTests
    {
        [Fact]
        public void TheStartBuildsTheSceneAndStreamsTheMainMenuSave()
        {
            using StartGame game = StartGame.First();

            // A first start writes the default config, stamped with the program's version, and the
            // managers found by name get its settings.
            Assert.Equal("1.3.0", Application.version);
            // The config is read back from disk rather than from memory, so this check proves the
            // file was actually written.
            var config = JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile));
            // The version string "1.3.0" is stored as a Vector3 of major, minor and patch, which
            // here is (1, 3, 0).
            Assert.Equal(new Vector3(1, 3, 0), config.configVersion);
            Assert.Equal((int)LanguageID.en_US, config.locale);
            // The normalized camera speed is a float, so it is compared to 4 decimal places.
            Assert.Equal(config.cameraSpeed, CameraManager.instance.GetCameraSpeedNormalized(), 4);
            Assert.Equal(config.uiScale, UIManager.instance.GetUIScaleNormalized(), 4);

            // The splash screen stays while the main menu's save streams from StreamingAssets.
            Assert.True(game.loading.IsLoading());
            // Both states hold together: the game is loading and is also in the main menu while
            // the menu save streams in.
            Assert.True(game.loading.IsInMainMenu());
            Assert.True(GameObject.Find("Loading Splash Screen").activeInHierarchy);
            // The save's path is checked only through the log, built from StreamingAssets the same
            // way the game builds it.
            string menuSave = Path.Combine(Application.streamingAssetsPath, "MainMenu", "Menugame.sgz");
            Assert.Contains(menuSave, game.Log);

            // Once it is loaded the main menu shows over it.
            game.FramesWhileLoading();
            // The game is still in the main menu after loading, but the splash screen is now gone.
            Assert.True(game.loading.IsInMainMenu());
            Assert.NotNull(GameObject.Find("Main Menu"));
            // GameObject.Find returns null for inactive or destroyed objects, so a null result
            // here means the splash is no longer shown.
            Assert.Null(GameObject.Find("Loading Splash Screen"));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ANewGameSetUpOnItsScreenAndTheCharacterSelectionLoadsAndRuns()
        {
            using StartGame game = StartGame.First();
            game.FramesUntilMainMenu();
            StartGame.Click(StartGame.MenuButtons.newGameButton);
            // Open fetches the screen that the click created, so it has to come after the click.
            UIMainMenuNewGame newGame = StartGame.Open<UIMainMenuNewGame>();

            // A settlement without a name does not start.
            UINewGameDefaultTab settlement = newGame.GetComponentInChildren<UINewGameDefaultTab>();
            // The start button is pressed with the settlement name still empty, which should show
            // the name error.
            StartGame.Click(newGame.startGameButton);
            Assert.True(settlement.settlementNameError.activeSelf);
            // No character selection screen among the open dialogues proves the start was refused.
            Assert.Null(UIManager.instance.GetOpenedDialoguesTransform().GetComponentInChildren<UICharacterSelectionScreen>());
            settlement.settlementNameField.text = "Oakvale";
            // The mode is found by comparing against the same localized label the game uses, and
            // Single throws unless exactly one toggle matches.
            StartGame.Click(settlement.gameModeParent.GetComponentsInChildren<ExtendedToggle>()
                .Single(mode => mode.label.text == LocalizationManager.GetUIText("MainMenu_standard")).toggleToExtend);

            // The map: a seed (entered), the next size and the forest type.
            StartGame.Click(newGame.nextButton);
            // GetComponentInChildren finds only active components, so the map tab is found only
            // after Next has shown it.
            UINewGameWorldEditorTab map = newGame.GetComponentInChildren<UINewGameWorldEditorTab>();
            map.seedField.text = StartGame.Seed.ToString();
            // Setting the field's text does not fire onSubmit, so the submit is invoked by hand to
            // make the field's handler take the seed.
            map.seedField.onSubmit.Invoke(map.seedField.text);
            // Dropdown index 1 is the size that the check further down expects to be a 160 by 160
            // world.
            map.mapSizeDropdown.value = 1;
            StartGame.Click(map.gameMapToggleGroup.GetComponentsInChildren<UIMapTypeToggle>().Single(type => type.mapTypeName == MapTypeName.Forest).toggle);

            // The modules: plagues too.
            StartGame.Click(newGame.nextButton);
            // Single requires exactly one Plagues toggle among the module toggles.
            StartGame.Click(newGame.GetComponentsInChildren<UIGameModuleToggle>().Single(module => module.module == GameModuleName.Plagues).toggle);

            // The difficulty: hard, its import code kept as a template.
            StartGame.Click(newGame.nextButton);
            UINewGameDifficultyTab difficulty = newGame.GetComponentInChildren<UINewGameDifficultyTab>();
            StartGame.Click(difficulty.hardDifficulty);
            // The sliders' values after the hard preset are snapshotted per difficulty option;
            // ToDictionary throws if two sliders share an option. The running game's difficulty is
            // later compared with this snapshot.
            var hard = difficulty.GetComponentsInChildren<GameSettingSlider>().ToDictionary(slider => slider.type.difficultyOption, slider => slider.slider.value);
            StartGame.Click(difficulty.difficultySettingsImportStoreTemplate);
            difficulty.difficultySettingsImportTemplateNameInputField.text = "Hard";
            StartGame.Click(difficulty.difficultySettingsImportConfirmTemplateName);
            // The templates file sits in the same folder as the config file.
            var templates = JsonUtility.FromJson<ImportSettingsTemplates>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(StartGame.ConfigFile), "importTemplates.ini")));
            // Exactly one template may be named "Hard", and its stored import code must match the
            // code shown in the field.
            Assert.Equal(difficulty.difficultySettingsImportCodeInputField.text, templates.difficultyTemplates.Single(template => template.templateName == "Hard").importCode);

            // Started: the character selection names the ruling family and starts the game.
            StartGame.Click(newGame.startGameButton);
            UICharacterSelectionScreen selection = StartGame.Open<UICharacterSelectionScreen>();
            selection.lastName.text = "Oakheart";
            // The ruler's tab shows no sigil control (the sigil's tab comes with an expansion not bought).
            Assert.All(new Component[] { selection.houseMottoInput, selection.sigilShapeColorPicker, selection.sigilPatternColorPicker, selection.sigilSymbolColorPicker, selection.sigilShapeIncrease },
                control => Assert.False(control.gameObject.activeInHierarchy));
            // Confirming the ruling family is what starts the game loading.
            StartGame.ConfirmRulingFamily(selection);
            Assert.True(game.loading.IsLoading());
            game.FramesWhileLoading();
            Assert.False(game.loading.IsInMainMenu());
            Assert.Equal("Oakvale", GameManager.instance.settlementName);
            Assert.Equal(GameMode.Standard, GameManager.instance.gameMode);
            Assert.Equal(StartGame.Seed, WorldManager.instance.seed);
            Assert.Equal(new Vector2Int(160, 160), WorldManager.instance.GetWorldSize());
            Assert.Equal(MapTypeName.Forest, game.loading.lastGameConfig.mapTypeName);
            // The bitwise AND keeps only the Plagues bit, so the result equals Plagues only if
            // that module is active.
            Assert.Equal(GameModuleName.Plagues, GameManager.instance.activeGameModules & GameModuleName.Plagues);
            Assert.Equal(hard, GameManager.instance.activeDifficulty);
            Assert.Equal("Oakheart", PlayerManager.instance.GetActiveRulingOrganization().GetOrganizationName());

            // The intro letter greets the ruler; once it is read, the player lets the time run.
            UIIntroScreen intro = Object.FindObjectOfType<UIIntroScreen>();
            Assert.StartsWith("Lord ", intro.playerNameText.text);
            // One frame passes before the intro is confirmed.
            game.Frames(1);
            StartGame.Click(intro.confirmName);
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedIV);
            uint minutes = WorldTime.GetWorldTimeInMinutes(GameManager.instance.GetWorldTime());
            // The loop stops after 10 world minutes or at the 300-frame cap, whichever comes
            // first, so it cannot hang; the assert that follows shows it was time, not the cap,
            // that ended it.
            for (int i = 0; i < 300 && WorldTime.GetWorldTimeInMinutes(GameManager.instance.GetWorldTime()) < minutes + 10; i++)
                Start.Program.RunFrame();
            Assert.True(WorldTime.GetWorldTimeInMinutes(GameManager.instance.GetWorldTime()) >= minutes + 10);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AMapTypeChosenOnTheNewGameScreenShowsItsOwnMapImportCode()
        {
            using StartGame game = StartGame.First();
            game.FramesUntilMainMenu();
            StartGame.Click(StartGame.MenuButtons.newGameButton);
            UIMainMenuNewGame newGame = StartGame.Open<UIMainMenuNewGame>();
            UINewGameDefaultTab settlement = newGame.GetComponentInChildren<UINewGameDefaultTab>();
            settlement.settlementNameField.text = "Oakvale";
            StartGame.Click(settlement.gameModeParent.GetComponentsInChildren<ExtendedToggle>()
                .Single(mode => mode.label.text == LocalizationManager.GetUIText("MainMenu_standard")).toggleToExtend);
            StartGame.Click(newGame.nextButton);
            UINewGameWorldEditorTab map = newGame.GetComponentInChildren<UINewGameWorldEditorTab>();
            string before = map.mapSettingsImportCodeInputField.text;
            // The forest type's levels are the code to copy or keep as a template, not the previous type's.
            StartGame.Click(map.gameMapToggleGroup.GetComponentsInChildren<UIMapTypeToggle>().Single(type => type.mapTypeName == MapTypeName.Forest).toggle);
            // The code shown before the forest type was picked must differ from the forest type's
            // definition, otherwise the next check would pass without any change.
            Assert.NotEqual(before, game.loading.lastGameConfig.GetMapTypeDefinitionString());
            // The import field now shows the forest type's definition string.
            Assert.Equal(game.loading.lastGameConfig.GetMapTypeDefinitionString(), map.mapSettingsImportCodeInputField.text);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ThePauseMenuStopsTheClockAndContinueRestoresTheSpeed()
        {
            using StartGame game = StartGame.NewGame();
            game.Frames(1);
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedII);
            // The speed II button sets game speed level 2.
            Assert.Equal(2, GameManager.instance.GetGameSpeedLvl());
            StartGame.Click(Object.FindObjectOfType<MainMenuToggle>().menuButton);
            Assert.True(StartGame.MenuButtons.mainMenu.IsOpen());
            // Opening the pause menu sets the speed level to 0.
            Assert.Equal(0, GameManager.instance.GetGameSpeedLvl());
            game.Frames(1);
            StartGame.Click(StartGame.MenuButtons.continueButton);
            Assert.False(StartGame.MenuButtons.mainMenu.IsOpen());
            // Continue brings back the level that was active before the pause, which here is 2.
            Assert.Equal(2, GameManager.instance.GetGameSpeedLvl());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void DifficultyRandomizedFromThePauseMenuChangesTheRunningGamesDifficulty()
        {
            // A standard game leaves its difficulty unlocked (a tutorial locks it).
            using StartGame game = StartGame.NewGame(standard: true);
            game.Frames(1);
            StartGame.Click(Object.FindObjectOfType<MainMenuToggle>().menuButton);
            game.Frames(1);
            StartGame.Click(StartGame.MenuButtons.difficultyButton);
            UINewGameDifficultyTab difficulty = StartGame.Open<UIMainMenuNewGame>().GetComponentInChildren<UINewGameDifficultyTab>();
            // A copy is taken so the comparison further down still sees the old values even if the
            // dictionary is changed in place.
            var before = new System.Collections.Generic.Dictionary<DifficultyOption, float>(GameManager.instance.activeDifficulty);
            // The new-game config's difficulty code is kept to show that randomizing leaves it
            // alone.
            string newGameCode = game.loading.lastGameConfig.GetDifficultyOptionsString();
            // As the presets do, the random values go to the running game and its sliders show them; the new-game config keeps its own.
            StartGame.Click(difficulty.difficultySettingsImportRandomize);
            Assert.NotEqual(before, GameManager.instance.activeDifficulty);
            // Each slider shows the running game's value for its own option.
            Assert.All(difficulty.GetComponentsInChildren<GameSettingSlider>(), slider => Assert.Equal(GameManager.instance.activeDifficulty[slider.type.difficultyOption], slider.slider.value));
            Assert.Equal(newGameCode, game.loading.lastGameConfig.GetDifficultyOptionsString());
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void SettingsChangedOnTheSettingsScreenAreSavedOnItsCloseAndAreTheNextStartsSettings()
        {
            // The first run changes the settings, and the second run, which does not reset the
            // config, reads them back.
            using (StartGame game = StartGame.First())
            {
                game.FramesUntilMainMenu();
                StartGame.Click(StartGame.MenuButtons.settingsButton);
                UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
                // While settings are open, the main menu's buttons cannot be pressed.
                Assert.False(StartGame.MenuButtons.newGameButton.interactable);
                settings.musicVolume.slider.value = 0.25f;
                StartGame.Click(settings.musicToggle);
                settings.cameraSpeed.slider.value = 0.7f;
                // Dropdown index 3 is expected to be stored as an autosave frequency of 3.
                settings.autosaveFrequencyDropdown.value = 3;
                // The interface scales at once; the HUD switches to its plain variant.
                settings.uiScale.slider.value = 1f;
                // The UI scale is applied as soon as the slider moves, before anything is saved.
                Assert.Equal(1f, UIManager.instance.GetUIScaleNormalized(), 3);
                StartGame.Click(settings.contrastedHUD);
                // A single click turns the contrasted HUD off, so a first start has it on.
                Assert.False(UIManager.instance.contrastedHUD);
                Assert.False(UIManager.instance.toolsBackground.activeSelf);

                // Closed, the screen gives the main menu back and saves the config.
                StartGame.Click(settings.goBackButton);
                // Closing settings makes the main menu's buttons usable again.
                Assert.True(StartGame.MenuButtons.newGameButton.interactable);
                // The saved config holds each of the changes made on the screen.
                var saved = JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile));
                Assert.Equal(0.25f, saved.musicVolume, 4);
                Assert.True(saved.musicMuted);
                Assert.Equal(0.7f, saved.cameraSpeed, 4);
                Assert.Equal(3, saved.autosaveFrequency);
                Assert.Equal(1f, saved.uiScale, 3);
                Assert.False(saved.contrastedHUD);
                game.AssertNoExceptionsLogged();
            }

            // No config is written by this run, so each value below can only have come from the
            // file saved in the first block.
            using (StartGame game = new StartGame())
            {
                // Music volume and mute are read from the mixer group, not from the config.
                Assert.Equal(0.25f, SoundManager.instance.musicSoundGroup.mixerGroupController.GetVolumeNormalized(), 4);
                Assert.True(SoundManager.instance.musicSoundGroup.mixerGroupController.IsMuted());
                Assert.Equal(0.7f, CameraManager.instance.GetCameraSpeedNormalized(), 4);
                // The autosave frequency of 3 reaches the loading code at start.
                Assert.Equal(3, game.loading.GetAutosaveFrequency());
                Assert.Equal(1f, UIManager.instance.GetUIScaleNormalized(), 3);
                Assert.False(UIManager.instance.contrastedHUD);
            }
        }

        [Fact]
        public void CreditsChangelogAndPrivacyPolicyOpenAndClose()
        {
            using StartGame game = StartGame.First();
            game.FramesUntilMainMenu();
            // The check clicks the close button and then waits up to 100 frames for the screen to
            // be destroyed; a destroyed Unity object compares false, so the loop ends as soon as
            // that happens.
            void Closes(Component screen, Button close)
            {
                StartGame.Click(close);
                for (int i = 0; i < 100 && screen; i++)
                    game.Frames(1);
                Assert.False(screen);
            }

            StartGame.Click(StartGame.MenuButtons.creditsButton);
            UICreditsScreen credits = StartGame.Open<UICreditsScreen>();
            // The credits list is built from items, and at least one must exist.
            Assert.NotEmpty(credits.ixviVioContent.GetComponentsInChildren<UICreditsItem>());
            Closes(credits, credits.closeButton);

            StartGame.Click(StartGame.MenuButtons.openChangelog);
            UIChangelogScreen changelog = StartGame.Open<UIChangelogScreen>();
            // The changelog has at least one text element.
            Assert.NotEmpty(changelog.content.GetComponentsInChildren<TMPro.TMP_Text>());
            Closes(changelog, changelog.closeButton);

            StartGame.Click(StartGame.MenuButtons.settingsButton);
            UIMainMenuSettings settings = StartGame.Open<UIMainMenuSettings>();
            // The privacy policy opens from the settings screen, not from the main menu.
            StartGame.Click(settings.unityPrivacyPolicy);
            UIPrivacyPolicyScreen privacyPolicy = StartGame.Open<UIPrivacyPolicyScreen>();
            // The privacy policy is closed first, then settings, in the reverse order of opening.
            Closes(privacyPolicy, privacyPolicy.closeButton);
            Closes(settings, settings.goBackButton);
            // The credits button is usable again once every screen is closed.
            Assert.True(StartGame.MenuButtons.creditsButton.interactable);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AnUnreadableOrOldConfigIsRepairedAtStart()
        {
            // Not JSON: replaced by the defaults, which are written back.
            using (StartGame.First()) { }
            // A first run is made beforehand so the config file exists when it is overwritten.
            File.WriteAllText(StartGame.ConfigFile, "not a config");
            // The default autosave frequency of 1 shows the broken file was replaced and written
            // back.
            using (new StartGame())
                Assert.Equal(1, JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile)).autosaveFrequency);

            // A locale that names no language starts in English.
            var config = JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile));
            // The edited config is written back whole with ToJson, so only the locale is invalid.
            config.locale = 3;
            File.WriteAllText(StartGame.ConfigFile, JsonUtility.ToJson(config));
            using (new StartGame())
                Assert.Equal(LanguageID.en_US, LocalizationManager.GetActiveLocale());

            // The config of the old location moves into the shared folder, or becomes the obsolete
            // copy when a shared one is there already.
            string oldConfig = Path.Combine(Application.persistentDataPath, "ConfigData", "config.ini");
            // Frequency 5 marks the old file, so the test can tell which config was loaded.
            config.autosaveFrequency = 5;
            File.WriteAllText(oldConfig, JsonUtility.ToJson(config));
            // Removing the shared config makes the start look for the old location.
            File.Delete(StartGame.ConfigFile);
            using (StartGame game = new StartGame())
                Assert.Equal(5, game.loading.GetAutosaveFrequency());
            // The old file no longer exists afterwards, so it was moved rather than copied.
            Assert.False(File.Exists(oldConfig));
            // A new old-location file is created while a shared config already exists.
            File.WriteAllText(oldConfig, "older");
            using (StartGame game = new StartGame())
                Assert.Equal(5, game.loading.GetAutosaveFrequency());
            // The shared config keeps frequency 5, and the old file is renamed to
            // config_obsolete.ini with its contents kept.
            Assert.Equal("older", File.ReadAllText(Path.Combine(Application.persistentDataPath, "ConfigData", "config_obsolete.ini")));
        }

        [Fact]
        public void ARebindMadeOnTheKeyBindingsScreenIsTheNextStartsBinding()
        {
            using (StartGame game = StartGame.First())
            {
                game.FramesUntilMainMenu();
                StartGame.Click(StartGame.MenuButtons.settingsButton);
                StartGame.Click(StartGame.Open<UIMainMenuSettings>().rebindKeysButton);
                UIMainMenuKeybinding keyBindings = StartGame.Open<UIMainMenuKeybinding>();
                InputAction pause = PlayerManager.instance.mainInputActions.Global.Pause;
                // First picks the binding row whose action is the Pause action itself.
                UIMainMenuRebindActionItem pauseBinding = keyBindings.GetComponentsInChildren<UIMainMenuRebindActionItem>().First(item => item.GetAction() == pause);

                // The binding's button waits for a key; the key of another action asks first.
                StartGame.Click(pauseBinding.GetComponentInChildren<Button>());
                UIRebindOverlay overlay = UIManager.instance.rebindOverlay;
                Assert.True(overlay.gameObject.activeSelf);
                // A frame passes before a control is selected for the rebinding that the click
                // started.
                game.Frames(1);
                // Keyboard 1 is already SpeedI's key, as the check further down shows, so
                // selecting it raises the conflict.
                InputActionRebindingExtensions.RebindingOperation.current.SelectControl("<Keyboard>/1");
                Assert.True(overlay.conflicting.activeSelf);

                // Cancelled, it waits for a key again; confirmed, the other action loses the key.
                StartGame.Click(overlay.cancelConflictingButton);
                // After the cancel, the overlay stays open and waits for a key again.
                Assert.True(overlay.gameObject.activeSelf);
                InputActionRebindingExtensions.RebindingOperation.current.SelectControl("<Keyboard>/1");
                StartGame.Click(overlay.confirmConflictingButton);
                // A confirmed conflict ends the rebinding and closes the overlay.
                Assert.False(overlay.gameObject.activeSelf);
                Assert.Equal("<Keyboard>/1", pause.bindings[0].effectivePath);
                // An empty effective path means SpeedI no longer has any key.
                Assert.Equal("", PlayerManager.instance.mainInputActions.Global.SpeedI.bindings[0].effectivePath);
                StartGame.Click(keyBindings.goBackButton);
                game.AssertNoExceptionsLogged();
            }

            // A fresh start that shows the same bindings proves the rebinds were saved.
            using (new StartGame())
            {
                Assert.Equal("<Keyboard>/1", PlayerManager.instance.mainInputActions.Global.Pause.bindings[0].effectivePath);
                Assert.Equal("", PlayerManager.instance.mainInputActions.Global.SpeedI.bindings[0].effectivePath);
            }
        }
    }
}
