/*
 * Defines a blueprint-and-zone UnityEvent type and the blueprint manager's serializable save data.
 */
using UnityEngine;
using UnityEngine.Events;

public class BlueprintZoneEvent : UnityEvent<Blueprint, Zone> { }

[System.Serializable]
public class BlueprintManagerSaveData : ISerializableItem
{
    public ObjectDBSaveData<BlueprintSaveData> blueprintDBSaveData;
}
