/*
 * Serializable dropdown state with lowercase members; closed is 0 and therefore the default.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public enum DropdownState
{
    closed = 0,
    open = 1
}
