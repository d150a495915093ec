/*
 * Helpers over lists of ActiveAnimal: count the ones flagged for butchering, split a list by
 * gender, and append the oldest or youngest few of a list to another list.
 */
using System;
using System.Collections.Generic;

public static class AnimalUtils
{
    public static int CalculateAmountOfButcherableAnimals(List<ActiveAnimal> animals)
    {
        int count = 0;
        foreach (var animal in animals)
        {
            if (animal.AvailableOnlyForButchering())
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Both out lists are created new on each call, and every animal whose gender is anything other
    /// than Female goes into animalsM.
    /// </summary>
    public static void GetAnimalMaleFemaleList(List<ActiveAnimal> animals, out List<ActiveAnimal> animalsM,
        out List<ActiveAnimal> animalsF)
    {
        animalsM = new();
        animalsF = new();
        foreach (var animal in animals)
        {
            if (animal.baseAnimal.gender == Gender.Female)
            {
                animalsF.Add(animal);
            }
            else
            {
                animalsM.Add(animal);
            }
        }
    }

    public static void AddByOldestOfAnimalList(uint worldTime, List<ActiveAnimal> fromList,
        List<ActiveAnimal> toList, int amount)
    {
        // Sorts fromList in place, youngest first, so the caller sees the new order; the last
        // amount entries are then the oldest. For example, ages 3, 10 and 7 with amount 2 sort to
        // 3, 7, 10, and 7 and 10 are added.
        fromList.Sort((animalA, animalB) => (int)(WorldTime.GetAgeInDays(worldTime, animalA.baseAnimal.birthTime) 
                                                  - WorldTime.GetAgeInDays(worldTime, animalB.baseAnimal.birthTime)));
        // amount must be between 0 and fromList.Count, or GetRange throws.
        toList.AddRange(fromList.GetRange(fromList.Count - amount,amount));
    }
    public static void AddByYoungestOfAnimalList(uint worldTime, List<ActiveAnimal> fromList,
        List<ActiveAnimal> toList, int amount)
    {
        // Same as above with the comparison reversed, oldest first, so the last amount entries are
        // the youngest.
        fromList.Sort((animalA, animalB) => (int)(WorldTime.GetAgeInDays(worldTime, animalB.baseAnimal.birthTime) 
                                                  - WorldTime.GetAgeInDays(worldTime, animalA.baseAnimal.birthTime)));
        toList.AddRange(fromList.GetRange(fromList.Count - amount, amount));
    }
}
