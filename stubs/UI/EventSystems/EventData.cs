// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData and PointerEventData (Unity is not on
// this machine): the data that an event carries to its handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        /// <summary>The EventSystem that sends this event.</summary>
        internal EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>The mouse button that raised this event.</summary>
        public InputButton button { get; set; }

        /// <summary>Screen position of the pointer.</summary>
        public Vector2 position { get; set; }

        /// <summary>The object that the pointer is over; set when a pointer-enter is delivered.</summary>
        public GameObject pointerEnter { get; set; }

        /// <summary>Whether a drag waits until the pointer has moved the EventSystem's pixelDragThreshold.</summary>
        public bool useDragThreshold { get; set; } = true;
    }
}
