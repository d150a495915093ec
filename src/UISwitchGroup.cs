/*
 * Keeps the switches of a group exclusive: when one is clicked, each other registered switch is
 * reset to index 0 without raising its event. UISwitchEvent is the int event a UISwitch fires with
 * its new index.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISwitchEvent : UnityEngine.Events.UnityEvent<int> {

}

public class UISwitchGroup : MonoBehaviour
{
    /// <summary>
    /// Created on the first registration, so calls made before any switch registers return early.
    /// </summary>
    List<UISwitch> switches;

    public void RegisterSwitch(UISwitch uiswitch)
    {
        if (null == switches)
        {
            switches = new List<UISwitch>();
        }
        // Duplicates are not checked, so a switch registered twice is listed twice and each Remove
        // takes out one entry.
        switches.Add(uiswitch);
    }

    public void DeregisterSwitch(UISwitch uiswitch)
    {
        if (null == switches)
        {
            return;
        }

        if (switches.Contains(uiswitch))
        {
            switches.Remove(uiswitch);
        }
    }

    public void OnSwitchActivated(UISwitch uiswitch)
    {
        if (null == switches)
        {
            return;
        }

        // A switch that is not registered with this group resets none of the others.
        if (switches.Contains(uiswitch))
        {
            foreach(var s in switches)
            {
                if (s != uiswitch)
                {
                    s.Reset(false);
                }
            }
        }
    }
}
