using UnityEngine;
using UnityEngine.UI;
using TheraBytes.BetterUi;
using TMPro;
using Sirenix.OdinInspector;

/// <summary>
/// Open is zero, so a new item starts neither passed nor failed.
/// </summary>
public enum DebugGUIItemState
{
    Open = 0,
    Success = 1,
    Failed = 2
}
