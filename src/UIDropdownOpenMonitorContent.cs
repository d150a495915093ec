/*
 * Marks the monitor open for as long as this content object exists, and marks it dragged from the
 * start to the end of a drag on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIDropdownOpenMonitorContent : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public UIDropdownOpenMonitor monitor;
    public void Awake()
    {
        monitor.isOpen = true;
    }

    public void OnDestroy()
    {
        monitor.isOpen = false;
    }

    /// <summary>
    /// Left empty, but implementing IDragHandler is what lets the event system deliver begin and
    /// end drag events to this object.
    /// </summary>
    public void OnDrag(PointerEventData data)
    {

    }

    public void OnBeginDrag(PointerEventData data)
    {
        monitor.isDragged = true;
    }

    public void OnEndDrag(PointerEventData data)
    {
        monitor.isDragged = false;
    }
}
