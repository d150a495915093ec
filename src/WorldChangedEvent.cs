/*
 * Declares a UnityEvent type that hands its listeners a list of Vector3Int positions.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;

public class WorldChangedEvent : UnityEvent<List<Vector3Int>>
{
}
