/*
 * Turns the player's options input map off while this input field is selected, and back on when it
 * is deselected or disabled, even if the field was never selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UIInputFieldInputLock : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        PlayerManager.instance.ToggleOptionsMap(false);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        PlayerManager.instance.ToggleOptionsMap(true);
    }

    private void OnDisable()
    {
        PlayerManager.instance.ToggleOptionsMap(true);
    }
}
