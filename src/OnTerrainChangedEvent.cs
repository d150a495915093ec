/*
 * A UnityEvent that passes listeners a Vector3Int cell and two TerrainTypeName values.
 */
using UnityEngine.Events;
using UnityEngine;

public class OnTerrainChangedEvent : UnityEvent<Vector3Int, TerrainTypeName, TerrainTypeName>
{
}
