/*
 * Build menu animation directions; None is 0 and therefore the default value.
 */
using UnityEngine;

public enum BuildMenuAnimation
{
    None = 0,

    HiddenToVisible = 1,
    VisibleToHidden = 2,
}
