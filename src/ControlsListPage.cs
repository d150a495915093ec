/*
 * Four controls list pages numbered 0 to 3; StandardControls is the default.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public enum ControlsListPage
{
    StandardControls = 0,
    OverlayControls = 1,
    BuildingControls = 2,
    TimeControls = 3
}
