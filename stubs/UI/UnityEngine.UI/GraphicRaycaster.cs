// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster (Unity is not on this machine): the component
// that lets the pointer hit the graphics of a canvas. Nothing is drawn or hit-tested here; pointer
// events reach the UI through ExecuteEvents.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
