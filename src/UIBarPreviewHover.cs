/*
 * Shows a preview on the bar while the pointer is over this object, at the bar's current
 * percentage minus difference, for example 0.8 - 0.25 = 0.55, with no clamping here. Pointer
 * interface calls, BaseEventData callbacks and the OnMouseEnter and OnMouseExit messages all route
 * to the same two private methods. Disabling the object also stops the preview.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UIBarPreviewHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UIBar uiBar;
    public float difference;

    void OnPointerEnter()
    {
        uiBar.SetBarPreview01(uiBar.currentPercentage - difference);
    }

    void OnPointerExit()
    {
        uiBar.StopPreview();
    }

    /// <summary>
    /// The BaseEventData overloads let UnityEvent&lt;BaseEventData&gt; callbacks, such as
    /// EventTrigger entries, reach the same logic.
    /// </summary>
    public void OnPointerEnter(BaseEventData eventData)
    {
        OnPointerEnter();
    }

    public void OnPointerExit(BaseEventData eventData)
    {
        OnPointerExit();
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        OnPointerEnter();
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        OnPointerExit();
    }

    void OnMouseEnter()
    {
        OnPointerEnter();
    }

    void OnMouseExit()
    {
        OnPointerExit();
    }

    public void OnDisable()
    {
        uiBar.StopPreview();
    }
}
