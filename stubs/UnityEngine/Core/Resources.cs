// Stand-in for Unity's UnityEngine.Resources (Unity is not on this machine). Assets are read from the
// folder Resources under Application.dataPath (the Resources folder that ships beside the code, see
// Application); a path names a file there without its extension, or a folder.
// Kinds of asset read: TextAsset from text files (.txt .json .csv .xml .bytes .html .htm .yaml .md),
// Texture2D from .png and .jpg/.jpeg images (loaded or referred to as a Sprite, the image's sprite:
// the whole texture, pivot in the centre, 100 pixels per unit, as Unity imports a sprite), AudioClip from PCM .wav files
// (with the plain 44-byte header; the clip has the data's length, its samples are not read), and a data asset (a ScriptableObject) from a .json file
// that names its class in "m_Script" (the full name of the class, as Unity's asset files name their
// script) and holds the asset's serialized fields as JsonUtility writes them; a reference to another
// asset is written {"m_Asset": "path"}, with the path as Resources.Load takes it. A file of another kind is
// not an asset here. Each file gives one asset object, the same on every load. Nothing found: Load
// returns null and LoadAll an empty array.
// LoadAll takes the files of the folder and of its subfolders, in path order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".htm", ".yaml", ".md" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<Texture2D, Sprite> sprites = new Dictionary<Texture2D, Sprite>();

        static string Root => Path.Combine(Application.dataPath, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.GetDirectoryName(Path.Combine(Root, path.TrimEnd('/')));
            string fileName = Path.GetFileName(path.TrimEnd('/'));
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) == fileName && As(LoadFile(file), typeof(T)) is T asset)
                    return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAllFiles(path).Select(asset => As(asset, typeof(T))).OfType<T>().ToArray();

        /// <summary>The asset as the type asked for: an image's sprite when a Sprite is asked for.</summary>
        static Object As(Object asset, Type type)
        {
            if (!(asset is Texture2D texture) || !type.IsAssignableFrom(typeof(Sprite)) || type.IsAssignableFrom(typeof(Texture2D)))
                return asset;
            if (!sprites.TryGetValue(texture, out Sprite sprite))
            {
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
                sprite.name = texture.name;
                sprites[texture] = sprite;
            }
            return sprite;
        }

        public static Object[] LoadAll(string path) => LoadAllFiles(path).ToArray();

        static IEnumerable<Object> LoadAllFiles(string path)
        {
            string folder = Path.Combine(Root, path.TrimEnd('/'));
            if (!Directory.Exists(folder))
                return Enumerable.Empty<Object>();
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(LoadFile)
                .Where(asset => asset != null)
                .ToArray();
        }

        /// <summary>The asset of a file, read once and then kept; null if the file is no kind of asset here.</summary>
        static Object LoadFile(string file)
        {
            string fullPath = Path.GetFullPath(file);
            if (loaded.TryGetValue(fullPath, out Object cached))
                return cached;
            string extension = Path.GetExtension(file).ToLowerInvariant();
            Object asset = null;
            if (extension == ".json" && DataAssetClass(file) is Type dataClass)
            {
                string json = File.ReadAllText(file);
                asset = (Object)JsonUtility.FromJson(json, dataClass);
                SerializationRules.InitializeNullFields(asset);
                asset.name = Path.GetFileNameWithoutExtension(file);
                // Kept before its references are read, so that assets referring to each other load once.
                loaded[fullPath] = asset;
                using (JsonDocument document = JsonDocument.Parse(json))
                    ReadReferences(asset, document.RootElement, 0);
            }
            else if (textExtensions.Contains(extension))
                asset = new TextAsset(File.ReadAllText(file));
            else if (imageExtensions.Contains(extension))
            {
                var texture = new Texture2D(2, 2);
                if (texture.LoadImage(File.ReadAllBytes(file)))
                    asset = texture;
            }
            else if (extension == ".wav")
            {
                byte[] wav = File.ReadAllBytes(file);
                int channels = BitConverter.ToInt16(wav, 22), frequency = BitConverter.ToInt32(wav, 24), bytesPerSample = BitConverter.ToInt16(wav, 34) / 8;
                asset = AudioClip.Create(null, BitConverter.ToInt32(wav, 40) / (channels * bytesPerSample), channels, frequency, false);
            }
            if (asset != null)
                asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[fullPath] = asset;
            return asset;
        }

        /// <summary>Sets the asset references ({"m_Asset": path}) written in the JSON of an object's fields,
        /// in its [Serializable] members and in lists and arrays, down to Unity's depth limit of 10.</summary>
        static object ReadReferences(object target, JsonElement json, int depth)
        {
            if (target == null || depth > 10)
                return target;
            foreach (FieldInfo field in SerializationRules.SerializedFields(target.GetType()))
            {
                if (!json.TryGetProperty(field.Name, out JsonElement value))
                    continue;
                Type type = field.FieldType;
                Type elementType = type.IsArray ? type.GetElementType()
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (elementType != null && value.ValueKind == JsonValueKind.Array && field.GetValue(target) is System.Collections.IList items)
                {
                    int i = 0;
                    foreach (JsonElement item in value.EnumerateArray())
                    {
                        if (i < items.Count)
                            items[i] = ReadMember(items[i], item, elementType, depth);
                        i++;
                    }
                }
                else if (elementType == null)
                    field.SetValue(target, ReadMember(field.GetValue(target), value, type, depth));
            }
            return target;
        }

        static object ReadMember(object current, JsonElement json, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty("m_Asset", out JsonElement path))
                    return current;
                Object found = As(Load<Object>(path.GetString()), type);
                if (found == null || !type.IsInstanceOfType(found))
                    throw new InvalidDataException("No asset of type " + type.Name + " at " + path.GetString());
                return found;
            }
            if (json.ValueKind == JsonValueKind.Object && current != null && !type.IsPrimitive && type != typeof(string))
                return ReadReferences(current, json, depth + 1);
            return current;
        }

        /// <summary>The ScriptableObject class a .json file names in "m_Script", or null if it names none.</summary>
        static Type DataAssetClass(string file)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object
                    || !document.RootElement.TryGetProperty("m_Script", out JsonElement script) || script.ValueKind != JsonValueKind.String)
                    return null;
                string className = script.GetString();
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(className)).FirstOrDefault(t => t != null);
                if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
                    throw new InvalidDataException(file + ": m_Script names no ScriptableObject class: " + className);
                return type;
            }
        }
    }
}
