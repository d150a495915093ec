using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class UIButtonSwitchEvent : UnityEvent<bool>{};

/// <summary>
/// Two-button switch: left means off, right means on, and each side's graphic fades to show the
/// state.
/// </summary>
public class UIButtonSwitch : MonoBehaviour
{
    //The background images that shows the left and right side
    public Image buttonLeftGraphic;
    public Image buttonRightGraphic;
    //The clickable buttons
    public Button buttonLeft;
    public Button buttonRight;

    //Whether i allow users to click again on the button(off) it is already on
    public bool detectClickWhenOn;
    [SerializeField]
    private bool m_IsOn;
    public bool isOn { get { return m_IsOn; } set { Set(value); } }

    public UIButtonSwitchEvent onValueChanged = new UIButtonSwitchEvent();

    public void Awake() {
        buttonLeft.onClick.AddListener(OnButtonLeftClick);
        buttonRight.onClick.AddListener(OnButtonRightClick);

        // Instant so no fade plays when the object first appears.
        UpdateBackground(true);
    }

    public void OnEnable(){
        UpdateBackground(true);
    }

    public void SetIsOnWithoutNotify(bool val, bool instant = false) {
        Set(val, false, instant);
    }

    /// <summary>
    /// Setting the same value does nothing, so no event and no fade for a repeated value.
    /// </summary>
    private void Set(bool value, bool callback = true, bool instant = false){
        //   if nothing changed, return
        if (m_IsOn == value)
            return;
        else
        {
            this.m_IsOn = value;
            UpdateBackground(instant);

            // notify the callback (when not called on selected setting) that the switch has changed
            if (callback)
                onValueChanged.Invoke(m_IsOn);
        }
    }

    //Change the background based on the left or right colors
    public void UpdateBackground(bool instant){
        PlayLEffect(instant);
        PlayREffect(instant);
    }

    //clicked on the left icon
    public void OnButtonLeftClick(){
        // Left only turns the switch off; with detectClickWhenOn, pressing left while already off
        // turns it on.
        if(isOn || detectClickWhenOn){
            isOn = !isOn;
        }
    }

    //clicked on the right icon
    public void OnButtonRightClick(){
        // Right only turns the switch on; with detectClickWhenOn, pressing right while already on
        // turns it off.
        if(!isOn || detectClickWhenOn){
            isOn = !isOn;
        }
    }

    //On/off the left background
    private void PlayLEffect(bool instant)
    {
        if (buttonLeftGraphic == null)
            return;
        buttonLeftGraphic.CrossFadeAlpha(
            (m_IsOn == false) ? 1f : 0f,
            (instant) ? 0f : 0.1f, true);
    }

    //On/off the right background
    private void PlayREffect(bool instant)
    {
        if (buttonRightGraphic == null)
            return;
        buttonRightGraphic.CrossFadeAlpha(
            (m_IsOn == true) ? 1f : 0f,
            (instant) ? 0f : 0.1f, true);
    }

    /// <summary>
    /// Runs in the editor, so inspector changes to m_IsOn update the graphics right away.
    /// </summary>
    public void OnValidate(){
        UpdateBackground(true);
    }
}
