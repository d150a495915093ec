/*
 * A button that steps through switchSprites on each click, wrapping back to the first, and reports
 * the new index through onSwitchChanged. A switch in a UISwitchGroup registers in Awake and
 * deregisters in OnDestroy. On each click it asks the group to reset the other switches to index 0
 * before its own event fires.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UISwitch : MonoBehaviour
{

    public Button buttonComponent;
    public Image graphics;

    public Sprite[] switchSprites;

    public UISwitchGroup switchGroup;

    public int currentVal = 0;

    public UISwitchEvent onSwitchChanged;

    /// <summary>
    /// Creates the event on first request, so listeners can be added before Awake runs.
    /// </summary>
    public UISwitchEvent GetOnSwitchChangedEvent()
    {
        if (onSwitchChanged == null)
        {
            onSwitchChanged = new UISwitchEvent();
        }
        return onSwitchChanged;
    }

    void Awake()
    {
        if (onSwitchChanged == null)
        {
            onSwitchChanged = new UISwitchEvent();
        }

        buttonComponent.onClick.AddListener(OnButtonClick);

        if (null != switchGroup)
        {
            switchGroup.RegisterSwitch(this);
        }
    }

    public void OnButtonClick()
    {
        // With three sprites the index goes 0, 1, 2 and then back to 0.
        currentVal++;
        if (currentVal >= switchSprites.Length)
        {
            currentVal = 0;
        }

        graphics.sprite = switchSprites[currentVal];

        if (null != switchGroup)
        {
            switchGroup.OnSwitchActivated(this);
        }

        // must be the last call. We need to update all of our settings
        onSwitchChanged.Invoke(currentVal);
    }

    /// <summary>
    /// The group calls this with withNotify false, so among the switches touched by a click, only
    /// the clicked one raises its event.
    /// </summary>
    public void Reset(bool withNotify)
    {
        currentVal = 0;
        graphics.sprite = switchSprites[currentVal];
        if (withNotify)
        {
            onSwitchChanged.Invoke(currentVal);
        }
    }

    public void OnDestroy()
    {
        if (null != switchGroup)
        {
            switchGroup.DeregisterSwitch(this);
        }
    }
}
