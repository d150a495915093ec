/*
 * Control binding part names whose implicit values count from 0 in declaration order, so
 * reordering the members changes them.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public enum ControlTypeName
{
    Basic,
    Alt,
    Up,
    Down,
    Left,
    Right,
    Negative,
    Positive,
    Modifier,
    Action,
    Button,
    Axis,
    Hold
}
