// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (Unity is not on this machine): keeps the
// selected GameObject (sending deselect/select to the handlers), the pointer's hovered object, and
// the drag threshold. The last enabled EventSystem is the current one.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> eventSystems = new List<EventSystem>();

        [System.NonSerialized]
        GameObject selected;
        [System.NonSerialized]
        GameObject pointerOver;

        public static EventSystem current
        {
            get
            {
                eventSystems.RemoveAll(e => e == null);
                return eventSystems.Count > 0 ? eventSystems[eventSystems.Count - 1] : null;
            }
        }

        /// <summary>Pixels the pointer must move before a drag starts.</summary>
        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject => selected;

        /// <summary>True while SetSelectedGameObject is sending its deselect and select events.</summary>
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
                return;
            if (selected == this.selected)
                return;
            alreadySelecting = true;
            ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
            this.selected = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        /// <summary>True while the pointer is over a UI object (one that received a pointer-enter).</summary>
        public bool IsPointerOverGameObject() => pointerOver != null && pointerOver.activeInHierarchy;

        internal void PointerEntered(GameObject target) => pointerOver = target;

        internal void PointerExited(GameObject target)
        {
            if (pointerOver == target)
                pointerOver = null;
        }

        protected override void OnEnable()
        {
            eventSystems.Remove(this);
            eventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            eventSystems.Remove(this);
        }
    }
}
