using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Highlight calls come in pairs: each on should be matched by an off.
/// </summary>
public interface IDropdownItem
{
    void HighlightItemOn();
    void HighlightItemOff();
}
