// Stand-in for Unity's UnityEngine.UI.CanvasScaler (Unity is not on this machine): the scale of the
// canvas's UI, kept as state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>The factor that the UI of the canvas is scaled by.</summary>
        public float scaleFactor { get; set; } = 1f;
    }
}
