/*
 * Keeps world animals in an ObjectDB, restoring each through AnimalManager.RestoreWorldAnimal.
 */
using UnityEngine;

public class WorldAnimalDB : ObjectDB<WorldAnimal, WorldAnimalSaveData>
{
    protected override WorldAnimal RestoreObject(WorldAnimalSaveData saveData)
    {
        return AnimalManager.instance.RestoreWorldAnimal(saveData);
    }
}
