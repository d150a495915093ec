/*
 * Keeps active animals in an ObjectDB keyed by numeric id, rebuilding each saved entry through
 * AnimalManager during load.
 */
using UnityEngine;

public class ActiveAnimalDB : ObjectDB<ActiveAnimal, ActiveAnimalSaveData>
{
    protected override ActiveAnimal RestoreObject(ActiveAnimalSaveData saveData)
    {
        return AnimalManager.instance.RestoreActiveAnimal(saveData);
    }
}
