/*
 * Declares the record the animal manager writes when saving and reads back in its load and bind
 * passes, plus two UnityEvent types that pass a herd or a species with an int.
 */
using OdinSerializer;
using System.Collections.Generic;
using UnityEngine;

#region Save Stuff

[System.Serializable]
public class AnimalManagerSaveData : ISerializableItem
{
    public ObjectDBSaveData <HerdSaveData> herdDBSaveData;

    public WeakReferenceDBSaveData<BaseAnimalSaveData> baseAnimalDBSaveData;
    public ObjectDBSaveData<WorldAnimalSaveData> worldAnimalDBSaveData;
    public ObjectDBSaveData<ActiveAnimalSaveData> activeAnimalDBSaveData;

    /// <summary>
    /// When false, freeHerdIDs was not written.
    /// </summary>
    public bool freeHerdsExist;
    public int[] freeHerdIDs;

    public List<AnimalDelayedSpawnDataSaveData> delayedSpawns;
}
#endregion

public class AnimalLimitationsAdjusted : UnityEngine.Events.UnityEvent<AnimalName, int> { } //Animal name, animal limitation per region
public class HerdChangedEvent : UnityEngine.Events.UnityEvent<Herd> { }
