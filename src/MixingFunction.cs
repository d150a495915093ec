/*
 * Delegate that combines a bottom color and a top color into one Color.
 */
using UnityEngine;

public delegate Color MixingFunction(Color bottom, Color top);
