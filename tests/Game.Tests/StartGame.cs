using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using OdinSerializer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game started as the program starts it (start/Program.cs): the scene builder's game scene,
    /// loaded and run for some frames. The player's folders start empty. Dispose destroys every object
    /// made, those kept through scene loads too, and gives back the console (the game's log is
    /// kept from both of its streams).
    /// </summary>
    sealed class StartGame : IDisposable
    {
        /// <summary>The version the program ships with (start/Start.csproj).</summary>
        [ModuleInitializer]
        internal static void SetVersion() => Environment.SetEnvironmentVariable("GAME_VERSION", "1.3.0");

        public static string SaveFolder => Path.Combine(Application.persistentDataPath, "SaveData", "Shared");
        public static string ConfigFile => Path.Combine(Application.persistentDataPath, "ConfigData", "Shared", "config.ini");
        public static string TemplateFolder => Path.Combine(Application.persistentDataPath, "BuildableTemplates", "Shared");

        readonly HashSet<GameObject> before = new HashSet<GameObject>(GameObjectsAlive());
        readonly TextWriter console = Console.Error;
        readonly TextWriter consoleOut = Console.Out;
        readonly StringWriter log = new StringWriter();

        public LoadingManager loading => LoadingManager.instance;

        /// <summary>A first start: no config, saves, templates nor rebinds.</summary>
        public static StartGame First(int frames = 3)
        {
            foreach (string folder in new[] { "SaveData", "ConfigData", "BuildableTemplates" })
            {
                string path = Path.Combine(Application.persistentDataPath, folder);
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            PlayerPrefs.DeleteKey("rebinds");
            return new StartGame(frames);
        }

        /// <summary>A start that finds what the earlier ones left in the player's folders.</summary>
        public StartGame(int frames = 3)
        {
            Console.SetError(new LogTee(console, log));
            Console.SetOut(new LogTee(consoleOut, log));
            // The singletons where the first instance wins start empty, as in a new process.
            LoadingManager.instance = null;
            SoundManager.instance = null;
            FontManger.instance = null;
            BuildingTemplatesManager.instance = null;
            Achievements.AchievementConnectionManager.instance = null;
            Start.Program.Boot();
            Frames(frames);
        }

        /// <summary>The seed of the map of a new game that the tests start.</summary>
        public const int Seed = 4242;

        /// <summary>A first start, then a new game started from the main menu and loaded: New Game clicked,
        /// the settlement named Oakvale, the standard game chosen where asked, the map's seed entered, the other choices as a first
        /// start leaves them (a tutorial), started, and the ruling family of the character selection confirmed;
        /// inMainMenu is done in the main menu first.</summary>
        public static StartGame NewGame(bool standard = false, Action<StartGame> inMainMenu = null)
        {
            StartGame game = First();
            game.FramesUntilMainMenu();
            inMainMenu?.Invoke(game);
            Click(MenuButtons.newGameButton);
            UIMainMenuNewGame newGame = Open<UIMainMenuNewGame>();
            UINewGameDefaultTab settlement = newGame.GetComponentInChildren<UINewGameDefaultTab>(true);
            settlement.settlementNameField.text = "Oakvale";
            if (standard)
                Click(settlement.gameModeParent.GetComponentsInChildren<ExtendedToggle>()
                    .Single(mode => mode.label.text == LocalizationManager.GetUIText("MainMenu_standard")).toggleToExtend);
            // The same map each time: the seed entered on the map's page (the screen draws a new one).
            Click(newGame.nextButton);
            TMPro.TMP_InputField seed = newGame.GetComponentInChildren<UINewGameWorldEditorTab>().seedField;
            seed.text = Seed.ToString();
            seed.onSubmit.Invoke(seed.text);
            Click(newGame.startGameButton);
            ConfirmRulingFamily(Open<UICharacterSelectionScreen>());
            game.FramesWhileLoading();
            return game;
        }

        /// <summary>On the character selection: titles the ruler and the ruler's partner (a first start leaves
        /// them untitled, and the screen takes a family once all its members are named) and confirms.</summary>
        public static void ConfirmRulingFamily(UICharacterSelectionScreen selection)
        {
            selection.title.text = "Lord";
            Click(selection.tabController.tabParent.GetComponentsInChildren<UICharacterSelectionTabItem>().Single(tab => tab.level == 0 && tab.isPartner).button);
            selection.title.text = "Lady";
            Click(selection.acceptButton);
        }

        /// <summary>The main menu's buttons; in a game, the pause menu's (the same menu).</summary>
        public static UIMainMenuMainButtons MenuButtons => ((UIMainMenu)typeof(UIManager)
            .GetField("mainMenuScript", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(UIManager.instance)).mainButtons;

        /// <summary>Runs frames until the main menu shows with its buttons started.</summary>
        public void FramesUntilMainMenu()
        {
            FramesWhileLoading();
            // The menu's buttons take their listeners in their Start, on the frame after the menu shows.
            Frames(1);
        }

        /// <summary>A left click on a button or toggle, as the event system hands it on.</summary>
        public static void Click(UnityEngine.EventSystems.IPointerClickHandler control) => control.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        /// <summary>The newest open dialogue with the script T.</summary>
        public static T Open<T>() where T : Component => UIManager.instance.GetOpenedDialoguesTransform().Cast<Transform>()
            .Select(dialogue => dialogue.GetComponent<T>()).Last(dialogue => dialogue != null && dialogue.gameObject.activeSelf);

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Start.Program.RunFrame();
        }

        public string Log => log.ToString();

        /// <summary>Runs frames until the loading in progress is over (at most the given number).</summary>
        public void FramesWhileLoading(int most = 2000)
        {
            for (int i = 0; i < most && loading.IsLoading(); i++)
                Start.Program.RunFrame();
            Assert.False(loading.IsLoading());
        }

        /// <summary>Fails with the first exception the game logged since this start.</summary>
        public void AssertNoExceptionsLogged()
        {
            int at = Log.IndexOf("Exception: ", StringComparison.Ordinal);
            if (at >= 0)
                throw new Xunit.Sdk.XunitException("Logged: " + Log.Substring(at, Math.Min(1500, Log.Length - at)));
        }

        /// <summary>The open confirm dialogues' messages, in the order they opened.</summary>
        public static List<string> ConfirmMessages() => GameObjectsAlive()
            .Select(go => go.GetComponent<UIConfirmMessageDialogue>())
            .Where(dialogue => dialogue != null && dialogue.gameObject.activeInHierarchy)
            .Select(dialogue => dialogue.messageLabel.text).ToList();

        /// <summary>A save file as LoadingManager.SaveGame writes it: the format marker, then the
        /// LZ4-compressed binary of the save data.</summary>
        public static void WriteSave(string fileName, SaveData saveData, byte marker = 0x01)
        {
            Directory.CreateDirectory(SaveFolder);
            byte[] compressed = LZ4.compressBuffer(SerializationUtility.SerializeValue(saveData, DataFormat.Binary));
            using (var file = new FileStream(Path.Combine(SaveFolder, fileName), FileMode.Create))
            {
                file.WriteByte(marker);
                file.Write(compressed, 0, compressed.Length);
            }
        }

        public void Dispose()
        {
            foreach (GameObject gameObject in GameObjectsAlive())
                if (!before.Contains(gameObject))
                    UnityEngine.Object.Destroy(gameObject);
            PlayerLoopDriver.SceneBuilder = null;
            Console.SetError(console);
            Console.SetOut(consoleOut);
        }

        static IEnumerable<GameObject> GameObjectsAlive() =>
            (IEnumerable<GameObject>)typeof(GameObject).Assembly.GetType("UnityEngine.GameObjectLifecycle")
                .GetMethod("AllGameObjects", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Invoke(null, null);

        sealed class LogTee : TextWriter
        {
            readonly TextWriter first, second;
            public LogTee(TextWriter first, TextWriter second) { this.first = first; this.second = second; }
            public override System.Text.Encoding Encoding => first.Encoding;
            public override void Write(char value) { first.Write(value); lock (second) second.Write(value); }
            public override void Write(string value) { first.Write(value); lock (second) second.Write(value); }
            public override void WriteLine(string value) { first.WriteLine(value); lock (second) second.WriteLine(value); }
        }
    }
}
