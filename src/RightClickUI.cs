/*
 * Raises onClick for right-button clicks on this UI element; left and middle clicks are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class RightClickUI : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent onClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right) {
            onClick.Invoke();
        }
    }
}
