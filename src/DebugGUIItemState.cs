/*
 * Debug item states: Open at 0 as the default, then Success and Failed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public enum DebugGUIItemState
{
    Open = 0,
    Success = 1,
    Failed = 2
}
