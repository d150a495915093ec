/*
 * Tracks the animals of an animal zone, per animal type. AnimalZone keeps a ZoneAnimalItemData for
 * each AnimalName value, holding the animal list, a maximum, a prioritized flag and a count event.
 * Adding or removing an animal updates the list, fires the count event and assigns or unassigns a
 * feeder, then raises the zone-wide current/max event and rearranges marked eggs for egg layers.
 * Saving writes parallel arrays of type IDs and per-type data; loading restores the maximums, and
 * binding resolves the stored animal IDs to live animals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using StructureBehavior;

using UnityEngine;
using UnityEngine.Events;

namespace ZoneBehaviors
{
    public class OnAnimalCountValueChanged : UnityEvent<int, int, int, int> { }; //Current, maleCount, femaleCount, Butchear animal count
    public class OnAnimalChangedEvent : UnityEvent<AnimalName> { };

    [System.Serializable]
    public class ZoneAnimalItemSavelData : ISerializableItem //Struct containing save data reference
    {
        public int maxAnimalsInZone;
        /// <summary>
        /// Tells BindSaveData whether animalIDs was filled; with no animals, Serialize leaves
        /// animalIDs unassigned.
        /// </summary>
        public bool hasAnimals;
        public int[] animalIDs;
    }

    public class ZoneAnimalItemData : ISerializable
    {
        public AnimalName animalName;
        public AnimalAsset animalAsset;
        public List<ActiveAnimal> animals;
        public OnAnimalCountValueChanged OnCurrentValueChanged;
        /// <summary>
        /// Changed by the constructor, LoadSaveData and SetMaxAnimalsInZone; only
        /// SetMaxAnimalsInZone raises change events.
        /// </summary>
        public int maxAnimalsInZone { get; private set; }
        private AnimalZone animalZone;
        /// <summary>
        /// Set at construction from whether this type appears in the zone's animal list.
        /// </summary>
        public bool prioritized;

        public ZoneAnimalItemData(AnimalName animalName, int maxInZone, AnimalZone animalZone, bool prioritized)
        {
            this.animalName = animalName;
            this.animalZone = animalZone;
            this.prioritized = prioritized;

            this.maxAnimalsInZone = maxInZone;
            animals = new List<ActiveAnimal>();
            OnCurrentValueChanged = new OnAnimalCountValueChanged();
            animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
        }

        public ISerializableItem Serialize()
        {
            ZoneAnimalItemSavelData data = new ZoneAnimalItemSavelData();
            data.maxAnimalsInZone = maxAnimalsInZone;
            if (animals.Count != 0)
            {
                data.hasAnimals = true;
                data.animalIDs = new int[animals.Count];
                for (int i = 0; i < data.animalIDs.Length; i++)
                {
                    // IDs are saved in list order via GetNumID, so BindSaveData can look the same
                    // animals up again.
                    data.animalIDs[i] = animals[i].GetNumID();
                }
            }
            else
            {
                data.hasAnimals = false;
            }

            return data;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            ZoneAnimalItemSavelData data = (ZoneAnimalItemSavelData)saveData;
            // Only the maximum is restored here and no events fire; the animals are rebuilt in
            // BindSaveData.
            maxAnimalsInZone = data.maxAnimalsInZone;
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            // Resolves each saved ID through activeAnimalDB, which must already hold those
            // animals. Animals are appended without clearing the list, so binding twice adds each
            // one twice.
            ZoneAnimalItemSavelData data = (ZoneAnimalItemSavelData)saveData;
            if (data.hasAnimals)
            {
                for (int i = 0; i < data.animalIDs.Length; i++)
                {
                    animals.Add(AnimalManager.instance.activeAnimalDB.GetItemByID(data.animalIDs[i]));
                }
            }
            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        /// <summary>
        /// Unlike LoadSaveData, this notifies listeners: first the zone's OnMaxValueChanged, then
        /// OnCurrentOrMaxChange (egg rearranging and the current/max event), then the manager's
        /// animalLimitationsAdjustedEvent with the new maximum.
        /// </summary>
        public void SetMaxAnimalsInZone(int newMax)
        {
            maxAnimalsInZone = newMax;
            animalZone.OnMaxValueChanged.Invoke(animalName);
            animalZone.OnCurrentOrMaxChange(animalName);
            AnimalManager.instance.animalLimitationsAdjustedEvent.Invoke(animalName, newMax);
        }
    }

    [System.Serializable]
    public class AnimalZoneSaveData : ISerializableItem
    {
        /// <summary>
        /// animalTypeIDs[i] is the AnimalName, as an int, for zoneSaveData[i]; the two arrays share
        /// indices.
        /// </summary>
        public int[] animalTypeIDs;
        public ZoneAnimalItemSavelData[] zoneSaveData;
    }
    public class OnCurrentOrMaxChangedEvent : UnityEvent<AnimalName, int, int> { }; //AnimalType name, current, max
    public class AnimalZone : ISerializable
    {
        /// <summary>
        /// Filled by the constructor with one entry per AnimalName value, each starting at a
        /// maximum of 0.
        /// </summary>
        public Dictionary<AnimalName, ZoneAnimalItemData> zoneAnimalData;

        public OnAnimalChangedEvent OnMaxValueChanged;
        public OnCurrentOrMaxChangedEvent OnCurrentOrMaxChangedEvent;
        Zone parent;

        public AnimalZone(List<AnimalName> animalNames, Zone parent)
        {
            this.parent = parent;

            zoneAnimalData = new Dictionary<AnimalName, ZoneAnimalItemData>();

            foreach(AnimalName anmName in Enum.GetValues(typeof(AnimalName)))
            {
                // prioritized is true only for types listed in animalNames. The events are created
                // after this loop, which works because the item constructor stores this zone but
                // fires nothing.
                zoneAnimalData.Add(anmName, new ZoneAnimalItemData(anmName, 0, this, animalNames.Contains(anmName)));
            }

            OnMaxValueChanged = new OnAnimalChangedEvent();
            OnCurrentOrMaxChangedEvent = new OnCurrentOrMaxChangedEvent();
        }

        public ISerializableItem Serialize()
        {
            AnimalZoneSaveData data = new AnimalZoneSaveData();

            data.animalTypeIDs = new int[zoneAnimalData.Count];
            data.zoneSaveData = new ZoneAnimalItemSavelData[zoneAnimalData.Count];
            int counter = 0;
            foreach (KeyValuePair<AnimalName, ZoneAnimalItemData> kvp in zoneAnimalData)
            {
                data.animalTypeIDs[counter] = (int)kvp.Key;
                data.zoneSaveData[counter] = (ZoneAnimalItemSavelData)kvp.Value.Serialize();
                counter++;
            }

            return data;
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            AnimalZoneSaveData data = (AnimalZoneSaveData)saveData;

            for (int i = 0; i < data.zoneSaveData.Length; i++)
            {


                // Each stored int goes through VersionPatchUtilities.LoadAnimalNameValue before
                // the lookup; entries whose result has no key are skipped instead of failing the
                // load.
                if (zoneAnimalData.TryGetValue(VersionPatchUtilities.LoadAnimalNameValue(data.animalTypeIDs[i]), out ZoneAnimalItemData animalItem))
                {
                    animalItem.LoadSaveData(data.zoneSaveData[i]).MoveNext();
                }
            }
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            AnimalZoneSaveData data = (AnimalZoneSaveData)saveData;

            for (int i = 0; i < data.zoneSaveData.Length; i++)
            {
                if (zoneAnimalData.TryGetValue(VersionPatchUtilities.LoadAnimalNameValue(data.animalTypeIDs[i]), out ZoneAnimalItemData animalItem))
                {
                    // Uses the same index pairing as LoadSaveData; one MoveNext is enough because
                    // the item's bind coroutine does all its work before yield break.
                    animalItem.BindSaveData(data.zoneSaveData[i]).MoveNext();
                }
            }

            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        /// <summary>
        /// Pets and types without an entry are ignored. The zone passed in, not the stored parent,
        /// is set on the animal and searched for feeders, while OnCurrentOrMaxChange uses the
        /// stored parent.
        /// </summary>
        public void AddAnimal(ActiveAnimal activeAnimal, Zone parent)
        {
            AnimalName animalName = activeAnimal.animalName;

            if (zoneAnimalData.TryGetValue(animalName, out ZoneAnimalItemData animalItem))
            {
                if (!activeAnimal.animalAsset.isPet)
                {
                    animalItem.animals.Add(activeAnimal);
                    activeAnimal.SetZone(parent);
                    // Counts are recomputed from the whole list after the add, so the event
                    // carries totals: a list of 5 animals sends 5, then its male, female and
                    // butcherable counts.
                    AnimalUtils.GetAnimalMaleFemaleList(animalItem.animals, out List<ActiveAnimal> males, out List<ActiveAnimal> females);
                    int numButcherable = AnimalUtils.CalculateAmountOfButcherableAnimals(animalItem.animals);
                    animalItem.OnCurrentValueChanged.Invoke(animalItem.animals.Count, males.Count, females.Count, numButcherable);

                    TryAssignAnimalToFeeder(activeAnimal, parent);
                    OnCurrentOrMaxChange(activeAnimal.animalName);
                }
            }
        }

        /// <summary>
        /// A feeder qualifies if it is not at maximum capacity and is already assigned to this
        /// type, or if IsAtZeroCapacity is true and autoAssigning is on. A feeder of the second
        /// kind is switched to this type during the scan, even if another feeder gets the animal.
        /// </summary>
        private void TryAssignAnimalToFeeder(ActiveAnimal activeAnimal, Zone zone) //Used to recheck if there's a new feeder build or that the feeder hasn't taken the max of this animal
        {
            List<FeederBehavior> feedersWithSpace = new List<FeederBehavior>();
            foreach (IAITargetable potentialFeeder in zone.GetTargetables())
            {
                Structure structure = potentialFeeder as Structure;
                if (structure != null)
                {
                    FeederBehavior feederBehavior = structure.GetStructureBehavior() as FeederBehavior;

                    if (feederBehavior != null)
                    {
                        if (!feederBehavior.IsAtMaxAnimalCapacity() && feederBehavior.assignedAnimalName == activeAnimal.animalName)
                        {
                            feedersWithSpace.Add(feederBehavior);
                        }
                        else if (feederBehavior.IsAtZeroCapacity() && feederBehavior.autoAssigning)
                        {
                            feederBehavior.SetAssignedAnimal(activeAnimal.animalName);
                            feedersWithSpace.Add(feederBehavior);
                        }
                    }
                }
            }

            if (feedersWithSpace.Count != 0) //Sorts feeders based on current size of animals assigned so that the emptier feeders varies between using the same feeder all the time
            {
                // The comparer returns b minus a, so feeders are sorted by assigned count from
                // most to fewest. Example: counts 2, 5 and 0 sort to 5, 2, 0, and the animal goes
                // to the feeder holding 5.
                feedersWithSpace.Sort((behavior, feederBehavior) => feederBehavior.GetNumAssignedAnimals() - behavior.GetNumAssignedAnimals());
                feedersWithSpace[0].AddAnimal(activeAnimal);
            }
        }


        /// <summary>
        /// Unlike AddAnimal, pets are not filtered here, and SetZone(null) runs even if the animal
        /// was not in the list.
        /// </summary>
        public void RemoveAnimal(ActiveAnimal activeAnimal)
        {
            AnimalName animalName = activeAnimal.animalName;

            if (zoneAnimalData.TryGetValue(animalName, out ZoneAnimalItemData animalItem))
            {
                animalItem.animals.Remove(activeAnimal);
                activeAnimal.SetZone(null);
                AnimalUtils.GetAnimalMaleFemaleList(animalItem.animals, out List<ActiveAnimal> males, out List<ActiveAnimal> females);
                int numButcherable = AnimalUtils.CalculateAmountOfButcherableAnimals(animalItem.animals);

                animalItem.OnCurrentValueChanged.Invoke(animalItem.animals.Count, males.Count, females.Count, numButcherable);
                // Feeder removal runs after the count event; an animal with no assignedFeeder is
                // left as it is.
                TryRemoveAnimalFromFeeder(activeAnimal); //Remove animal from feeder
                OnCurrentOrMaxChange(animalName);
            }
        }

        private void TryRemoveAnimalFromFeeder(ActiveAnimal activeAnimal)
        {
            if (activeAnimal.assignedFeeder != null)
            {
                activeAnimal.assignedFeeder.RemoveAnimal(activeAnimal);
            }
        }

        public List<ActiveAnimal> GetAnimalsInZone()
        {
            // Builds a new list on each call, so callers may change it without affecting the zone.
            List<ActiveAnimal> activeAnimals = new List<ActiveAnimal>();
            foreach(KeyValuePair<AnimalName, ZoneAnimalItemData> kvp in zoneAnimalData)
            {
                activeAnimals.AddRange(kvp.Value.animals);
            }

            return activeAnimals;
        }

        public List<ActiveAnimal> GetAnimalsInZone(AnimalName animalName)
        {
            if(!zoneAnimalData.ContainsKey(animalName)) //to avoid error
            {
                return new List<ActiveAnimal>();
            }
            
            // Returns the zone's own list, not a copy; adding to or removing from it skips the
            // count events and feeder handling.
            return zoneAnimalData[animalName].animals;
        }


        public int GetNumAnimalsInZone()
        {
            int numAnimals = 0;
            foreach (KeyValuePair<AnimalName, ZoneAnimalItemData> kvp in zoneAnimalData)
            {
                numAnimals += kvp.Value.animals.Count;
            }

            return numAnimals;
        }

        public int GetMaxInZone(AnimalName animalName)
        {
            // Indexes directly, so an AnimalName with no entry throws KeyNotFoundException.
            return zoneAnimalData[animalName].maxAnimalsInZone;
        }

        public bool AnimalCanBePrioritizedInZone(AnimalName animalName)
        {
            return zoneAnimalData[animalName].prioritized;
        }

        public bool IsAnimalPrioritizedInZone(AnimalName animalName)
        {
            // Needs both the prioritized flag and a positive maximum: a type that may be
            // prioritized but has a maximum of 0 returns false here and true from
            // AnimalCanBePrioritizedInZone.
            return zoneAnimalData[animalName].prioritized && (zoneAnimalData[animalName].maxAnimalsInZone > 0);
        }

        /// <summary>
        /// Egg layers first have their marked eggs rearranged for the stored parent zone; then
        /// listeners get the type with its current count and maximum, for example (type, 4, 6).
        /// </summary>
        public void OnCurrentOrMaxChange(AnimalName animalName)
        {
            AnimalFactory animalFactory = AnimalManager.instance.animalFactory;
            AnimalAsset asset = animalFactory.GetAnimalAsset(animalName);
            if (asset.layEggs)
            {
                EggBedBehavior.RearrangeMarkedEggs(animalName, parent);
            }
            OnCurrentOrMaxChangedEvent.Invoke(animalName, zoneAnimalData[animalName].animals.Count, zoneAnimalData[animalName].maxAnimalsInZone);
        }
    }
}
