// Stand-in for Unity's UnityEngine.Material (Unity is not on this machine): nothing is drawn; a
// material keeps the property values set on it, by property id, and a copy starts with the same.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        static readonly int colorId = Shader.PropertyToID("_Color");
        static readonly int mainTexId = Shader.PropertyToID("_MainTex");

        /// <summary>An empty material, as an asset loader or Instantiate makes one before filling it.</summary>
        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.floats)
                floats[kv.Key] = kv.Value;
            foreach (var kv in source.colors)
                colors[kv.Key] = kv.Value;
            foreach (var kv in source.textures)
                textures[kv.Key] = kv.Value;
        }

        public Color color
        {
            get => colors.TryGetValue(colorId, out Color c) ? c : Color.white;
            set => colors[colorId] = value;
        }

        public Texture mainTexture
        {
            get => GetTexture(mainTexId);
            set => textures[mainTexId] = value;
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;

        /// <summary>0 for a property never set (the shader's defaults are not known here).</summary>
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float f) ? f : 0f;

        /// <summary>Unity keeps integer properties as floats.</summary>
        public void SetInt(int nameID, int value) => floats[nameID] = value;

        public void SetColor(int nameID, Color value) => colors[nameID] = value;

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;

        Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out Texture t) ? t : null;
    }

    /// <summary>Stand-in for Unity's UnityEngine.MaterialPropertyBlock: per-renderer values; src only makes one.</summary>
    public sealed class MaterialPropertyBlock
    {
    }
}
