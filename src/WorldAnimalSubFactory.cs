using UnityEngine;

/// <summary>
/// Creates world-side wrappers around existing BaseAnimals.
/// </summary>
public class WorldAnimalSubFactory {

    public WorldAnimal GenerateRandomWorldAnimal(BaseAnimal baseAnimal) {
        // create new instance of WorldAnimal
        WorldAnimal newWorldAnimal = new WorldAnimal();

        //set the reference to the basenpc
        newWorldAnimal.SetBaseAnimal(baseAnimal);

        // register as DB member
        newWorldAnimal.id = AnimalManager.instance.worldAnimalDB.GetNewID();
        AnimalManager.instance.worldAnimalDB.AddToDB(newWorldAnimal.id, newWorldAnimal);

        return newWorldAnimal;
    }

    public WorldAnimal RestoreWorldAnimal(WorldAnimalSaveData saveData) {

        WorldAnimal newWorldAnimal = new WorldAnimal();

        // The BaseAnimal must already be restored, so base animals must load before world animals.
        BaseAnimal baseAnimal = AnimalManager.instance.baseAnimalDB.GetItemByID(saveData.baseID);
        newWorldAnimal.SetBaseAnimal(baseAnimal);

        //ID is not registered on AnimalDB, as this is a RAM only WorldAnimal and uses the same ID as the BaseNPC for simplicity
        newWorldAnimal.id = saveData.id;


        // Only the first step of the load coroutine runs.
        newWorldAnimal.LoadSaveData(saveData).MoveNext();

        return newWorldAnimal;
    }
}
