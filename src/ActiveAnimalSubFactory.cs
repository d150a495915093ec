/*
 * Turns WorldAnimal records into live scene animals. Each call instantiates the animal prefab
 * under the single "Animals" GameObject made by the constructor, wraps its VisualAnimal component
 * in an AIAgent and an ActiveAnimal, and links the world and base animal data. Newly generated
 * animals get a fresh id and are registered in AnimalManager's activeAnimalDB, while restored ones
 * take their id from the save data.
 */
using UnityEngine;

public class ActiveAnimalSubFactory
{
    private GameObject groupingGO;
    private GameObject animalPrefab;

    public ActiveAnimalSubFactory(GameObject animalPrefab)
    {
        this.animalPrefab = animalPrefab;
        groupingGO = new GameObject("Animals");
    }

    public ActiveAnimal GenerateActiveAnimal(WorldAnimal worldAnimal)
    {
        // Passing true keeps the prefab's world position when it is parented under the grouping
        // object.
        VisualAnimal visualHorse = Object.Instantiate(animalPrefab, groupingGO.transform, true).GetComponent<VisualAnimal>();
        ActiveAnimal activeAnimal = new ActiveAnimal(new AIAgent(visualHorse, visualHorse.transform, visualHorse.audioPlayer, visualHorse.debugGUI, null, AgentType.Animal));
        activeAnimal.SetWorldAnimal(worldAnimal);
        activeAnimal.SetBaseAnimal(worldAnimal.baseAnimal);
        activeAnimal.SetVisualNPC(visualHorse);
        activeAnimal.id = AnimalManager.instance.activeAnimalDB.GetNewID();
        AnimalManager.instance.activeAnimalDB.AddToDB(activeAnimal.id, activeAnimal);
        return activeAnimal;
    }

    public ActiveAnimal RestoreActiveAnimal(ActiveAnimalSaveData saveData)
    {
        VisualAnimal visualHorse = Object.Instantiate(animalPrefab, groupingGO.transform, true).GetComponent<VisualAnimal>();
        ActiveAnimal activeAnimal = new ActiveAnimal(new AIAgent(visualHorse, visualHorse.transform, visualHorse.audioPlayer, visualHorse.debugGUI, null, AgentType.Animal));

        WorldAnimal worldAnimal = AnimalManager.instance.worldAnimalDB.GetItemByID(saveData.worldID);
        activeAnimal.SetWorldAnimal(worldAnimal);
        activeAnimal.SetBaseAnimal(worldAnimal.baseAnimal);
        activeAnimal.SetVisualNPC(visualHorse);

        // MoveNext runs LoadSaveData only up to its first yield. The id is set after that, and
        // nothing is added to activeAnimalDB here.
        activeAnimal.LoadSaveData(saveData).MoveNext();

        activeAnimal.id = saveData.id;

        return activeAnimal;
    }
}
