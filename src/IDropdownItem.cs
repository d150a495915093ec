/*
 * Dropdown entry that can switch its highlight on and off.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IDropdownItem
{
    void HighlightItemOn();
    void HighlightItemOff();
}
