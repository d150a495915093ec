/*
 * Holds one structure behavior's saved state as a single JSON string.
 */
using UnityEngine;
[System.Serializable]
public class StructureBehaviorSaveData : ISerializableItem
{
	public string behaviorSaveDataAsJSON;
}
