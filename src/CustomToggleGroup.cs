/*
 * Keeps at most one toggle of a group on: activating a new toggle switches the previous one off
 * and, unless switch-off is allowed, locks the new one so it can't be clicked off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomToggleGroup : MonoBehaviour
{
    private Toggle activeToggle;
    public bool allowSwitchOff;
         
    public void CustomToggleActivated(Toggle newActiveTogglle)
    {
        if (activeToggle != null)
        {
            activeToggle.interactable = true;
            activeToggle.isOn = false;
        }
        activeToggle = newActiveTogglle;

        if (!allowSwitchOff)
        {
            activeToggle.interactable = false;
        }
    }
}
