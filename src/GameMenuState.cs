/*
 * Game menu visibility with lowercase members; hidden is 0 and therefore the default.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public enum GameMenuState
{
    hidden = 0,
    visible = 1,
}
