// Stand-in for Unity's UnityEngine.Canvas and RenderMode (Unity is not on this machine): the root of
// a UI, with its sorting, render mode and camera kept as state. ForceUpdateCanvases lays out every
// enabled canvas at once.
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
        public RenderMode renderMode { get; set; }

        /// <summary>The camera that a screen-space camera or world-space canvas is seen through.</summary>
        public Camera worldCamera { get; set; }

        public bool overrideSorting { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases()
        {
            foreach (GameObject gameObject in GameObjectLifecycle.AllGameObjects())
                foreach (Canvas canvas in gameObject.GetComponents<Canvas>())
                    if (canvas.isActiveAndEnabled && canvas.transform is RectTransform root)
                        LayoutRebuilder.ForceRebuildLayoutImmediate(root);
        }
    }
}
