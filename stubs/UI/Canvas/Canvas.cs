// Stand-in for Unity's UnityEngine.Canvas and RenderMode (Unity is not on this machine): the root of
// a UI, with its sorting, render mode and camera kept as state. ForceUpdateCanvases lays out every
// enabled canvas at once.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> enabledCanvases = new List<Canvas>();

        public RenderMode renderMode { get; set; }

        /// <summary>The camera that a screen-space camera or world-space canvas is seen through.</summary>
        public Camera worldCamera { get; set; }

        public bool overrideSorting { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases()
        {
            enabledCanvases.RemoveAll(c => c == null);
            foreach (Canvas canvas in enabledCanvases.ToArray())
                if (canvas.transform is RectTransform root)
                    LayoutRebuilder.ForceRebuildLayoutImmediate(root);
        }

        void OnEnable()
        {
            if (!enabledCanvases.Contains(this))
                enabledCanvases.Add(this);
        }

        void OnDisable() => enabledCanvases.Remove(this);
    }
}
