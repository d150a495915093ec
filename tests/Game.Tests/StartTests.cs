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
        public void ANewGameStartedFromTheMainMenuLoadsAndItsFamiliesLiveThroughADay()
        {
            using StartGame game = StartGame.First();
            game.FramesWhileLoading();

            // As the new game screen names the settlement and the character screen, confirmed,
            // hands on the ruling family and starts the game.
            game.loading.lastGameConfig.settlementName = "Oakvale";
            game.loading.SetRulingFamilyGenerationInputAndHouseSigil(game.loading.GetLastSavedRulingFamilySaveData(), game.loading.GetLastSavedHouseSigilData());
            game.loading.StartNewGame();
            Assert.True(game.loading.IsLoading());
            game.FramesWhileLoading();
            Assert.False(game.loading.IsInMainMenu());
            Assert.Equal("Oakvale", GameManager.instance.settlementName);
            var families = NPCManager.instance.activeNPCDB.GetAllItems().ToList();
            Assert.NotEmpty(families);

            // The player lets the time run: a day passes and everyone lives through it.
            GameManager.instance.PauseGamePlayer(false);
            GameManager.instance.SetGameSpeedLvl(5);
            uint day = WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime());
            for (int i = 0; i < 3000 && WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime()) == day; i++)
                Start.Program.RunFrame();
            Assert.Equal(day + 1, WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime()));
            Assert.All(families, npc => Assert.True(npc.baseNPC.IsAlive()));
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void SettingsSavedFromTheSettingsScreenAreTheNextStartsSettings()
        {
            using (StartGame game = StartGame.First())
            {
                SoundManager.instance.musicSoundGroup.mixerGroupController.SetVolumeNormalized(0.25f);
                SoundManager.instance.musicSoundGroup.mixerGroupController.ToggleMuted(true);
                CameraManager.instance.SetCameraSpeedNormalized(0.7f);
                game.loading.SetAutosaveFrequency(3);
                game.loading.importSettingsTemplates.AddDifficultyTemplate("Hard", "V1X90");
                Assert.True(game.loading.SerializeConfigData());
                game.loading.SerializeImportTemplates();
            }

            using (StartGame game = new StartGame())
            {
                Assert.Equal(0.25f, SoundManager.instance.musicSoundGroup.mixerGroupController.GetVolumeNormalized(), 4);
                Assert.True(SoundManager.instance.musicSoundGroup.mixerGroupController.IsMuted());
                Assert.Equal(0.7f, CameraManager.instance.GetCameraSpeedNormalized(), 4);
                Assert.Equal(3, game.loading.GetAutosaveFrequency());
                Assert.Equal("V1X90", game.loading.importSettingsTemplates.difficultyTemplates.Single(t => t.templateName == "Hard").importCode);
            }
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
