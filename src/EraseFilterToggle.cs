/*
 * Links one removal-tool filter toggle to PlayerManager. A mode toggle sets removalToolMode when
 * turned on and does nothing when turned off, while a layer toggle adds or clears its bit in
 * removalToolMask.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class EraseFilterToggle : MonoBehaviour
{
    public RemovalLayer affectedLayer;
    public RemovalToolMode affectedMode;
    public bool isModeType;

    public Toggle linkedToggle;

    void Awake()
    {
        linkedToggle.onValueChanged.AddListener(OnToggleChanged);
    }

    public void OnToggleChanged(bool val)
    {
        if(isModeType)
        {
            if (val)
            {
                PlayerManager.instance.removalToolMode = affectedMode;
            }
        }
        else
        {
            if(val)
            {
                PlayerManager.instance.removalToolMask |= affectedLayer;
            }
            else
            {
                // Only this toggle's own bits are cleared: a mask holding layers A and B keeps A
                // when B's toggle is turned off.
                PlayerManager.instance.removalToolMask &= ~affectedLayer;
            }
        }
    }
}
