// Stand-in for Unity's UnityEngine.Resources (Unity is not on this machine). Assets are read from the
// folder Resources under Application.dataPath (the Resources folder that ships beside the code, see
// Application); a path names a file there without its extension, or a folder.
// Kinds of asset read: TextAsset from text files (.txt .json .csv .xml .bytes .html .htm .yaml .md),
// Texture2D from .png and .jpg/.jpeg images, and a data asset (a ScriptableObject of a class of the
// game) from a .json file when that class is asked for: the file holds the asset's serialized fields
// as JsonUtility writes them. A file of another kind is not an asset here. Each file gives one asset
// object of a kind, the same on every load. Nothing found: Load returns null and LoadAll an empty array.
// LoadAll takes the files of the folder and of its subfolders, in path order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".htm", ".yaml", ".md" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(Application.dataPath, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.GetDirectoryName(Path.Combine(Root, path.TrimEnd('/')));
            string fileName = Path.GetFileName(path.TrimEnd('/'));
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) == fileName && LoadFile(file, typeof(T)) is T asset)
                    return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAllFiles(path, typeof(T)).OfType<T>().ToArray();

        public static Object[] LoadAll(string path) => LoadAllFiles(path, typeof(Object)).ToArray();

        static IEnumerable<Object> LoadAllFiles(string path, Type requested)
        {
            string folder = Path.Combine(Root, path.TrimEnd('/'));
            if (!Directory.Exists(folder))
                return Enumerable.Empty<Object>();
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(file => LoadFile(file, requested))
                .Where(asset => asset != null)
                .ToArray();
        }

        /// <summary>The asset of a file, read once and then kept; null if the file is no kind of asset here.
        /// A .json file is read as a data asset of the requested class when that is a ScriptableObject class.</summary>
        static Object LoadFile(string file, Type requested)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            bool dataAsset = extension == ".json" && typeof(ScriptableObject).IsAssignableFrom(requested)
                && requested != typeof(ScriptableObject) && !requested.IsAbstract;
            string fullPath = Path.GetFullPath(file);
            string key = dataAsset ? fullPath + "|" + requested.FullName : fullPath;
            if (loaded.TryGetValue(key, out Object cached))
                return cached;
            Object asset = null;
            if (dataAsset)
            {
                asset = (Object)JsonUtility.FromJson(File.ReadAllText(file), requested);
                SerializationRules.InitializeNullFields(asset);
            }
            else if (textExtensions.Contains(extension))
                asset = new TextAsset(File.ReadAllText(file));
            else if (imageExtensions.Contains(extension))
            {
                var texture = new Texture2D(2, 2);
                if (texture.LoadImage(File.ReadAllBytes(file)))
                    asset = texture;
            }
            if (asset != null)
                asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[key] = asset;
            return asset;
        }
    }
}
