// Stand-in for Unity's UnityEngine.Application (Unity is not on this machine).
// - persistentDataPath: $GAME_DATA_PATH if set, else the folder "SettlementSim" under the user's local
//   application data folder (~/.local/share on Linux), or under the temp folder if there is no home;
//   it is created on first use, as Unity does.
// - dataPath: $GAME_ASSETS_PATH if set, else the nearest folder, from the program's folder upwards, that
//   holds a "Resources" or "StreamingAssets" folder (the repository root, where these ship with the code),
//   else the program's folder. streamingAssetsPath is dataPath/StreamingAssets; Resources.Load reads
//   dataPath/Resources.
// - version: $GAME_VERSION if set, else the informational version of the program's entry assembly
//   (the <Version> of its project), else "1.0.0".
// - Quit() only sets quitRequested, which the program's frame loop reads (see PlayerLoopDriver).
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        static string persistentPath;
        static string assetsPath;
        static string versionText;

        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                            Environment.SpecialFolderOption.DoNotVerify);
                        if (string.IsNullOrEmpty(baseFolder))
                            baseFolder = Path.GetTempPath();
                        path = Path.Combine(baseFolder, "SettlementSim");
                    }
                    Directory.CreateDirectory(path);
                    persistentPath = path;
                }
                return persistentPath;
            }
        }

        public static string dataPath
        {
            get
            {
                if (assetsPath == null)
                {
                    string path = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        path = AppContext.BaseDirectory;
                        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                        {
                            if (Directory.Exists(Path.Combine(dir.FullName, "Resources"))
                                || Directory.Exists(Path.Combine(dir.FullName, "StreamingAssets")))
                            {
                                path = dir.FullName;
                                break;
                            }
                        }
                    }
                    assetsPath = Path.GetFullPath(path);
                }
                return assetsPath;
            }
        }

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string version
        {
            get
            {
                if (versionText == null)
                {
                    string text = Environment.GetEnvironmentVariable("GAME_VERSION");
                    if (string.IsNullOrEmpty(text))
                    {
                        text = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                        int plus = text?.IndexOf('+') ?? -1;
                        if (plus >= 0)
                            text = text.Substring(0, plus);
                    }
                    versionText = string.IsNullOrEmpty(text) ? "1.0.0" : text;
                }
                return versionText;
            }
        }

        /// <summary>Always true: this program is a player, never the editor.</summary>
        public static bool isPlaying => true;

        /// <summary>The window of this program is taken as always having focus.</summary>
        public static bool isFocused => true;

        /// <summary>Set by Quit; the program's frame loop stops when it sees it.</summary>
        public static bool quitRequested { get; private set; }

        public static void Quit() => quitRequested = true;

        /// <summary>No browser or file viewer is opened here; the request is only logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }
}
