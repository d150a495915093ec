/*
 * Empty save record for the role manager, with no fields stored.
 */
using UnityEngine;

[System.Serializable]
public class ImportantPersonManagerSaveData : ISerializableItem
{
}
