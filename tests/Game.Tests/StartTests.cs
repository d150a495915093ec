using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The program's start and what the game reads and writes around it: the config, the
    /// settings templates and the rebinds.</summary>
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
            var config = JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile));
            Assert.Equal(new Vector3(1, 3, 0), config.configVersion);
            Assert.Equal((int)LanguageID.en_US, config.locale);
            Assert.Equal(config.cameraSpeed, CameraManager.instance.GetCameraSpeedNormalized(), 4);
            Assert.Equal(config.uiScale, UIManager.instance.GetUIScaleNormalized(), 4);

            // The splash screen stays while the main menu's save streams from StreamingAssets.
            Assert.True(game.loading.IsLoading());
            Assert.True(game.loading.IsInMainMenu());
            Assert.True(GameObject.Find("Loading Splash Screen").activeInHierarchy);
            string menuSave = Path.Combine(Application.streamingAssetsPath, "MainMenu", "Menugame.sgz");
            Assert.Contains(menuSave, game.Log);

            // Once it is loaded the main menu shows over it.
            game.FramesWhileLoading();
            Assert.True(game.loading.IsInMainMenu());
            Assert.NotNull(GameObject.Find("Main Menu"));
            Assert.Null(GameObject.Find("Loading Splash Screen"));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ANewGameSetUpOnItsScreenAndTheCharacterSelectionLoadsAndRuns()
        {
            using StartGame game = StartGame.First();
            game.FramesUntilMainMenu();
            StartGame.Click(StartGame.MenuButtons.newGameButton);
            UIMainMenuNewGame newGame = StartGame.Open<UIMainMenuNewGame>();

            // A settlement without a name does not start.
            UINewGameDefaultTab settlement = newGame.GetComponentInChildren<UINewGameDefaultTab>();
            StartGame.Click(newGame.startGameButton);
            Assert.True(settlement.settlementNameError.activeSelf);
            Assert.Null(UIManager.instance.GetOpenedDialoguesTransform().GetComponentInChildren<UICharacterSelectionScreen>());
            settlement.settlementNameField.text = "Oakvale";
            StartGame.Click(settlement.gameModeParent.GetComponentsInChildren<ExtendedToggle>()
                .Single(mode => mode.label.text == LocalizationManager.GetUIText("MainMenu_standard")).toggleToExtend);

            // The map: a seed (entered), the next size and the forest type.
            StartGame.Click(newGame.nextButton);
            UINewGameWorldEditorTab map = newGame.GetComponentInChildren<UINewGameWorldEditorTab>();
            map.seedField.text = "4242";
            map.seedField.onSubmit.Invoke(map.seedField.text);
            map.mapSizeDropdown.value = 1;
            StartGame.Click(map.gameMapToggleGroup.GetComponentsInChildren<UIMapTypeToggle>().Single(type => type.mapTypeName == MapTypeName.Forest).toggle);

            // The modules: plagues too.
            StartGame.Click(newGame.nextButton);
            StartGame.Click(newGame.GetComponentsInChildren<UIGameModuleToggle>().Single(module => module.module == GameModuleName.Plagues).toggle);

            // The difficulty: hard, its import code kept as a template.
            StartGame.Click(newGame.nextButton);
            UINewGameDifficultyTab difficulty = newGame.GetComponentInChildren<UINewGameDifficultyTab>();
            StartGame.Click(difficulty.hardDifficulty);
            var hard = difficulty.GetComponentsInChildren<GameSettingSlider>().ToDictionary(slider => slider.type.difficultyOption, slider => slider.slider.value);
            StartGame.Click(difficulty.difficultySettingsImportStoreTemplate);
            difficulty.difficultySettingsImportTemplateNameInputField.text = "Hard";
            StartGame.Click(difficulty.difficultySettingsImportConfirmTemplateName);
            var templates = JsonUtility.FromJson<ImportSettingsTemplates>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(StartGame.ConfigFile), "importTemplates.ini")));
            Assert.Equal(difficulty.difficultySettingsImportCodeInputField.text, templates.difficultyTemplates.Single(template => template.templateName == "Hard").importCode);

            // Started: the character selection names the ruling family and starts the game.
            StartGame.Click(newGame.startGameButton);
            UICharacterSelectionScreen selection = StartGame.Open<UICharacterSelectionScreen>();
            selection.lastName.text = "Oakheart";
            StartGame.ConfirmRulingFamily(selection);
            Assert.True(game.loading.IsLoading());
            game.FramesWhileLoading();
            Assert.False(game.loading.IsInMainMenu());
            Assert.Equal("Oakvale", GameManager.instance.settlementName);
            Assert.Equal(GameMode.Standard, GameManager.instance.gameMode);
            Assert.Equal(4242, WorldManager.instance.seed);
            Assert.Equal(new Vector2Int(160, 160), WorldManager.instance.GetWorldSize());
            Assert.Equal(MapTypeName.Forest, game.loading.lastGameConfig.mapTypeName);
            Assert.Equal(GameModuleName.Plagues, GameManager.instance.activeGameModules & GameModuleName.Plagues);
            Assert.Equal(hard, GameManager.instance.activeDifficulty);
            Assert.Equal("Oakheart", PlayerManager.instance.GetActiveRulingOrganization().GetOrganizationName());

            // The intro letter greets the ruler; once it is read, the player lets the time run.
            UIIntroScreen intro = Object.FindObjectOfType<UIIntroScreen>();
            Assert.StartsWith("Lord ", intro.playerNameText.text);
            game.Frames(1);
            StartGame.Click(intro.confirmName);
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedIV);
            uint minutes = WorldTime.GetWorldTimeInMinutes(GameManager.instance.GetWorldTime());
            for (int i = 0; i < 300 && WorldTime.GetWorldTimeInMinutes(GameManager.instance.GetWorldTime()) < minutes + 10; i++)
                Start.Program.RunFrame();
            Assert.True(WorldTime.GetWorldTimeInMinutes(GameManager.instance.GetWorldTime()) >= minutes + 10);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AnUnreadableOrOldConfigIsRepairedAtStart()
        {
            // Not JSON: replaced by the defaults, which are written back.
            using (StartGame.First()) { }
            File.WriteAllText(StartGame.ConfigFile, "not a config");
            using (new StartGame())
                Assert.Equal(1, JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile)).autosaveFrequency);

            // A locale that names no language starts in English.
            var config = JsonUtility.FromJson<ConfigData>(File.ReadAllText(StartGame.ConfigFile));
            config.locale = 3;
            File.WriteAllText(StartGame.ConfigFile, JsonUtility.ToJson(config));
            using (new StartGame())
                Assert.Equal(LanguageID.en_US, LocalizationManager.GetActiveLocale());

            // The config of the old location moves into the shared folder, or becomes the obsolete
            // copy when a shared one is there already.
            string oldConfig = Path.Combine(Application.persistentDataPath, "ConfigData", "config.ini");
            config.autosaveFrequency = 5;
            File.WriteAllText(oldConfig, JsonUtility.ToJson(config));
            File.Delete(StartGame.ConfigFile);
            using (StartGame game = new StartGame())
                Assert.Equal(5, game.loading.GetAutosaveFrequency());
            Assert.False(File.Exists(oldConfig));
            File.WriteAllText(oldConfig, "older");
            using (StartGame game = new StartGame())
                Assert.Equal(5, game.loading.GetAutosaveFrequency());
            Assert.Equal("older", File.ReadAllText(Path.Combine(Application.persistentDataPath, "ConfigData", "config_obsolete.ini")));
        }

        [Fact]
        public void RebindsSavedByTheKeybindingScreenAreTheNextStartsBindings()
        {
            using (StartGame game = StartGame.First())
            {
                PlayerManager.instance.mainInputActions.Global.Pause.ApplyBindingOverride(0, "<Keyboard>/p");
                game.loading.SaveRebinds();
            }

            using (new StartGame())
                Assert.Equal("<Keyboard>/p", PlayerManager.instance.mainInputActions.Global.Pause.bindings[0].effectivePath);
        }
    }
}
