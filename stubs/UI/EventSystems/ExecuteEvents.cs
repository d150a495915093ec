// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents (Unity is not on this machine): sends
// an event to every enabled component of a GameObject that implements its handler interface. This is
// how the input side (or a test) delivers pointer and selection events to the UI.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        /// <summary>
        /// Calls functor on each enabled component of target that implements T; true when at least
        /// one handled it. A pointer-enter or pointer-exit also moves the pointer of the event's
        /// EventSystem onto or off target, which is what IsPointerOverGameObject reports.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
                return false;
            if (eventData is PointerEventData pointer)
            {
                if (typeof(T) == typeof(IPointerEnterHandler))
                {
                    pointer.pointerEnter = target;
                    pointer.eventSystem?.PointerEntered(target);
                }
                else if (typeof(T) == typeof(IPointerExitHandler))
                {
                    if (pointer.pointerEnter == target)
                        pointer.pointerEnter = null;
                    pointer.eventSystem?.PointerExited(target);
                }
            }
            T[] handlers = target.GetComponents<T>()
                .Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
            foreach (T handler in handlers)
                functor(handler, eventData);
            return handlers.Length > 0;
        }
    }
}
