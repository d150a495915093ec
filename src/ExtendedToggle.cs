/*
 * Wraps a Unity Toggle, relays its on and off changes to two separate UnityEvents, and provides
 * setters for its TMP label and toggle group.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
 
public class ExtendedToggle : MonoBehaviour
{
    public UnityEvent ExtendedToggleIsOn;
    public UnityEvent ExtendedToggleIsOff;
    public Toggle toggleToExtend;
    public TMP_Text label;
    public UIOnHoverTooltip onHoverTooltip;

    public void Awake(){
        toggleToExtend.onValueChanged.AddListener(OnToggleValueChanged);
    }

    public void SetLabel(string text) {
        label.text = text;
    }

    public void SetToggleGroup(ToggleGroup toggleGroup){
        toggleToExtend.group = toggleGroup;
    }

     public void OnToggleValueChanged(bool val){
        // Each value change fires exactly one of the two events, so listeners never need to
        // inspect the bool.
        if(val){
            ExtendedToggleIsOn.Invoke();
        } else {
            ExtendedToggleIsOff.Invoke();
        }
     }
}
