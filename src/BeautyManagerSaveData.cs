/*
 * Marks an empty serializable type that implements ISerializableItem and holds no fields.
 */
using UnityEngine;

[System.Serializable]
public class BeautyManagerSaveData : ISerializableItem
{
}
