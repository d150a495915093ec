/*
 * Makes each potential drag on this object wait for the event system's drag threshold, so a small
 * pointer movement over the tip does not start a drag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialTipScrollView : MonoBehaviour, IInitializePotentialDragHandler
{
    public void OnInitializePotentialDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        eventData.useDragThreshold = true;
    }
}
