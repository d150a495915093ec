/*
 * Stores a resource dictionary as two parallel int lists so it can be serialized: Serialize writes
 * each key's enum value and its count at matching indexes, and LoadSaveData adds them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ResourceDictSaveData : ISerializableItem
{
    public List<int> nameIDs;
    public List<int> values;

    public static ResourceDictSaveData Serialize(Dictionary<ResourceName, int> resourceName)
    {
        ResourceDictSaveData saveData = new ResourceDictSaveData();
        saveData.nameIDs = new List<int>(resourceName.Count);
        saveData.values = new List<int>(resourceName.Count);
        foreach (var kvp in resourceName)
        {
            saveData.nameIDs.Add((int)kvp.Key);
            saveData.values.Add(kvp.Value);
        }
        return saveData;
    }

    /// <summary>
    /// Adds entries to the given dictionary without clearing it, so Dictionary.Add throws if a key
    /// is already present. A null save leaves the dictionary untouched. As an iterator it does
    /// nothing until enumerated.
    /// </summary>
    public static IEnumerator LoadSaveData(ResourceDictSaveData saveData, Dictionary<ResourceName, int> resourceName)
    {
        if (saveData == null)
        {
            yield break;
        }
        for (int i = 0; i < saveData.nameIDs.Count; i++)
        {
            resourceName.Add((ResourceName)saveData.nameIDs[i], saveData.values[i]);
        }
        yield break;
    }
}
