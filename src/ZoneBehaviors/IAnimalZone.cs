/*
 * Sets out what a zone holding animals must provide. Animals are added or removed one at a time,
 * and counts and lists can be queried for the whole zone or for one animal name. The zone also
 * exposes a per-name maximum, events for when the maximum or current count changes, and its
 * underlying AnimalZone.
 */
using System.Collections.Generic;


namespace ZoneBehaviors
{
    public interface IAnimalZone
    {
        void AddAnimal(ActiveAnimal activeAnimal);
        void RemoveAnimal(ActiveAnimal activeAnimal);

        OnAnimalChangedEvent GetOnMaxChangedEvent();
        OnCurrentOrMaxChangedEvent OnCurrentOrMaxChangedEvent();

        List<ActiveAnimal> GetAnimalsInZone();
        List<ActiveAnimal> GetAnimalsInZone(AnimalName animalName);

        int GetNumAnimalsInZone(AnimalName animalName);
        int GetNumAnimalsInZone();
        int GetMaxInZone(AnimalName animalName);

        AnimalZone GetAnimalZone();
    }
}
