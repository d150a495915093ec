/*
 * Delegate for a callback that receives a Unity Color and returns nothing.
 */
using UnityEngine;

public delegate void UpdateColorDelegate(Color color);
