// Stand-in for Unity's UnityEngine.PlayerPrefs (Unity is not on this machine): string preferences kept
// in the JSON file PlayerPrefs.json under Application.persistentDataPath. The file is read on first use
// and written by Save and after every change, so nothing is lost when the program ends without a Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                                ?? new Dictionary<string, string>();
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: " + FilePath + " could not be read, starting empty: " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>The value stored under key, or "" if there is none.</summary>
        public static string GetString(string key) => Values.TryGetValue(key, out string value) ? value : "";

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void Save()
        {
            string path = FilePath;
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temporary, path, true);
        }
    }
}
