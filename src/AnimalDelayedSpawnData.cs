/*
 * Holds one herd's pending animal spawns, which appear one at a time, and converts them to and
 * from a flat save record. Serialize replaces the herd and animal references with numeric IDs.
 * LoadSaveData restores only the positions and the timer. BindSaveData then resolves the IDs
 * through the manager's herd and world-animal databases, so it must run after those databases have
 * loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class AnimalDelayedSpawnDataSaveData : ISerializableItem
{
    public int herdID;

    /// <summary>
    /// Kept in the same order as remainingAnimals, and the spawner takes from the end, so this
    /// order decides which animal appears next.
    /// </summary>
    public List<int> remainingAnimalsIDs;
    public List<Vector3Int> spawnPositions;

    /// <summary>
    /// Minutes left until the next individual spawn; zero or below makes the manager spawn an
    /// animal on its next tick.
    /// </summary>
    public int minuteTimerToNextSpawn;
}

public class AnimalDelayedSpawnData : ISerializable
{
    public Herd herd;
    /// <summary>
    /// Shrinks as animals are spawned; the owning manager drops this entry once the list is empty.
    /// </summary>
    public List<WorldAnimal> remainingAnimals; //A collection of animals to spawn within this herd
    public List<Vector3Int> spawnPositions; //A collection of spawn positions in the world

    public int minuteTimerToNextSpawn;

    public AnimalDelayedSpawnData()
    {
        remainingAnimals = new List<WorldAnimal>();
        spawnPositions = new List<Vector3Int>();
    }

    #region Save & Load
    public ISerializableItem Serialize()
    {
        AnimalDelayedSpawnDataSaveData animalDelayedSpawnDataSaveData = new AnimalDelayedSpawnDataSaveData();

        animalDelayedSpawnDataSaveData.herdID = herd.GetNumID();

        // Presized to the animal count, and each ID keeps the position of its animal.
        animalDelayedSpawnDataSaveData.remainingAnimalsIDs = new List<int>(remainingAnimals.Count);

        foreach(var animal in remainingAnimals)
        {
            animalDelayedSpawnDataSaveData.remainingAnimalsIDs.Add(animal.GetNumID());
        }

        // Copied, so later changes to the live list do not reach the saved record.
        animalDelayedSpawnDataSaveData.spawnPositions = new List<Vector3Int>(spawnPositions);
        animalDelayedSpawnDataSaveData.minuteTimerToNextSpawn = minuteTimerToNextSpawn;


        return animalDelayedSpawnDataSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        AnimalDelayedSpawnDataSaveData animalDelayedSpawnDataSaveData = (AnimalDelayedSpawnDataSaveData)saveData;

        // Copied here as well, so the loaded object does not share its list with the save record.
        spawnPositions = new List<Vector3Int>(animalDelayedSpawnDataSaveData.spawnPositions);
        minuteTimerToNextSpawn = animalDelayedSpawnDataSaveData.minuteTimerToNextSpawn;

        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        AnimalDelayedSpawnDataSaveData animalDelayedSpawnDataSaveData = (AnimalDelayedSpawnDataSaveData)saveData;

        herd = AnimalManager.instance.herdDB.GetItemByID(animalDelayedSpawnDataSaveData.herdID);

        foreach (int animalID in animalDelayedSpawnDataSaveData.remainingAnimalsIDs)
        {
            // Appends rather than replaces, so this relies on the list the constructor left empty.
            remainingAnimals.Add(AnimalManager.instance.worldAnimalDB.GetItemByID(animalID));
        }

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    #endregion
}
