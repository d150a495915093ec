/*
 * Reports its toggle to a CustomToggleGroup whenever it turns on, and Awake also reports a toggle
 * that starts on, so the group's active toggle matches the initial UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomToggleGroupToggle : MonoBehaviour
{
    public CustomToggleGroup toggleGroup;
    public Toggle toggle;

    private void Awake()
    {
        toggle.onValueChanged.AddListener((val) => OnValChange(val));

        if(toggle.isOn) toggleGroup.CustomToggleActivated(toggle);
    }

    public void OnValChange(bool val)
    {
        if (val)
        {
            toggleGroup.CustomToggleActivated(toggle);
        }
    }
}
