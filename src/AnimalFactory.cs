/*
 * Builds animals at three levels: BaseAnimal through BaseAnimalSubFactory, the WorldAnimal that
 * wraps it through WorldAnimalSubFactory, and ActiveAnimal scene objects through
 * ActiveAnimalSubFactory. It also groups them into herds registered in AnimalManager's herdDB. The
 * constructor creates all three sub-factories from the prefab and compute shader, and each
 * generate or restore call forwards to one of them. Per-species queries read the animalAssets
 * dictionary held by the base sub-factory.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalFactory
{
    public BaseAnimalSubFactory baseAnimalSubFactory;
    private WorldAnimalSubFactory worldAnimalSubFactory;
    private ActiveAnimalSubFactory activeAnimalSubFactory;

    public AnimalFactory(GameObject animalPrefab, ComputeShader visualComputeShader)
    {
        baseAnimalSubFactory = new BaseAnimalSubFactory(visualComputeShader);
        worldAnimalSubFactory = new WorldAnimalSubFactory();
        activeAnimalSubFactory = new ActiveAnimalSubFactory(animalPrefab);
    }

    public Herd GenerateEmptyHerd(AnimalName animalName)
    {
        Herd herd = new Herd();
        herd.animalName = animalName;
        herd.id = AnimalManager.instance.herdDB.GetNewID();
        AnimalManager.instance.herdDB.AddToDB(herd.id, herd);
        return herd;
    }

    public Herd GenerateHerd(AnimalData.Data spawnData)
    {
        AnimalName animalName = spawnData.animalName;
        // The int overload of Random.Range excludes its upper bound, hence the +1. With
        // minMaxFamiliesInHerd of (1, 3) this yields 1, 2 or 3 families.
        int numberOfHerds = UnityEngine.Random.Range(spawnData.minMaxFamiliesInHerd.x, spawnData.minMaxFamiliesInHerd.y + 1);
        List<WorldAnimal> genAnimals = new List<WorldAnimal>();
        for (int i = 0; i < numberOfHerds; i++)
        {
            // Random.Range(0, 2) returns 0 or 1, which is cast straight to Gender and passed on as
            // the requested sex.
            Gender gender = (Gender)UnityEngine.Random.Range(0, 2);
            BaseAnimal firstAdultWithLimiter = baseAnimalSubFactory.GenerateRandomBaseAnimal(null, null, animalName,
                1, (int)gender,
                false, false, false
            );

            WorldAnimal first_world_1 = worldAnimalSubFactory.GenerateRandomWorldAnimal(firstAdultWithLimiter);
            genAnimals.Add(first_world_1);

            // Random.Range(0, 1f) includes both ends, so a chance of 0.3 spawns a partner about
            // 30% of the time. Kids are rolled only for families that got a partner.
            if (UnityEngine.Random.Range(0, 1f) <= spawnData.chanceToSpawnWithPartner)
            {
                BaseAnimal secondAdultWithLimiter = baseAnimalSubFactory.GenerateRandomBaseAnimal(null, null, animalName,
                1, gender == Gender.Female ? 0 : 1,
                false, false, false
                );

                WorldAnimal second_world_2 = worldAnimalSubFactory.GenerateRandomWorldAnimal(secondAdultWithLimiter);
                genAnimals.Add(second_world_2);

                BaseAnimal maleParent = (gender == Gender.Female) ? firstAdultWithLimiter : secondAdultWithLimiter;
                BaseAnimal femaleParent = (gender == Gender.Female) ? secondAdultWithLimiter : firstAdultWithLimiter;

                if (UnityEngine.Random.Range(0, 1f) <= spawnData.chanceToSpawnWithKids)
                {
                    // This uses the same inclusive +1 count as above, so (0, 2) gives 0 to 2 kids.
                    // Each kid is built from both adults, with -1 in the sex slot as
                    // GenerateRandomAnimal uses when no ratio is requested.
                    int noChild = UnityEngine.Random.Range(spawnData.minMaxKidsWhenSpawn.x, spawnData.minMaxKidsWhenSpawn.y + 1);
                    for (int j = 0; j < noChild; j++)
                    {
                        BaseAnimal kidAnimal = baseAnimalSubFactory.GenerateRandomBaseAnimal(
                            maleParent, femaleParent, animalName,
                            0, -1,
                            false, false, false
                            );

                        WorldAnimal kid_world = worldAnimalSubFactory.GenerateRandomWorldAnimal(kidAnimal);
                        genAnimals.Add(kid_world);
                    }
                }

            }
        }

        // The herd is assembled only after every animal exists, and then it gets a new herdDB id
        // and is registered. If the family count rolls 0, an empty herd is still registered.
        Herd herd = new Herd();
        herd.animalName = spawnData.animalName;
        for (int i = 0; i < genAnimals.Count; i++)
        {
            herd.AddAnimal(genAnimals[i]);
        }
        herd.id = AnimalManager.instance.herdDB.GetNewID();
        AnimalManager.instance.herdDB.AddToDB(herd.id, herd);

        return herd;
    }

    public WorldAnimal GenerateRandomAnimal(AnimalName animalName, bool withHumanEquipment,
        bool withTargetSexRatio, bool limitAgeBelowOnlyButchering)
    {
        // The value -1 is kept when no sex ratio is requested and is handed to the base
        // sub-factory unchanged.
        int targetSex = -1;

        if (withTargetSexRatio)
        {
            float femaleToMaleRatio = GetAnimalAsset(animalName).GetFemaleToMaleRatio();
            // The roll covers 0 to ratio + 1, so 0 comes out with odds of 1 in ratio + 1. A
            // femaleToMaleRatio of 3 gives 0 about 25% of the time and 1 about 75% of the time.
            targetSex = (UnityEngine.Random.Range(0.0f, femaleToMaleRatio + 1.0f) < 1) ? 0 : 1;
        }
        
        BaseAnimal baseAnimal = baseAnimalSubFactory.GenerateRandomBaseAnimal(null, null, animalName,
            -1, targetSex,
            false, withHumanEquipment, limitAgeBelowOnlyButchering
        );

        WorldAnimal worldAnimal = worldAnimalSubFactory.GenerateRandomWorldAnimal(baseAnimal);

        return worldAnimal;
    }

    public ActiveAnimal GenerateActiveAnimal(WorldAnimal worldAnimal)
    {
        return activeAnimalSubFactory.GenerateActiveAnimal(worldAnimal);
    }

    public List<WorldAnimal> GenerateKidsFromChildbirthAnimals(BaseAnimal parentWoman, BaseAnimal parentFather)
    {
        List<WorldAnimal> babyAnimalsWorld = new List<WorldAnimal>();
        // The species asset comes from the mother's animalName, and a name missing from
        // animalAssets throws KeyNotFoundException.
        AnimalAsset animalAsset = baseAnimalSubFactory.animalAssets[parentWoman.animalName];
        // There is no +1 here, so the int Random.Range gives from minMaxKidsWhenBirth.x up to y -
        // 1 kids. A range of (1, 3) gives 1 or 2, and equal bounds give x.
        int numberOfKids = UnityEngine.Random.Range(animalAsset.minMaxKidsWhenBirth.x, animalAsset.minMaxKidsWhenBirth.y);
        for (int i = 0; i < numberOfKids; i++)
        {
            BaseAnimal kidAnimal = baseAnimalSubFactory.GenerateRandomBaseAnimal(
                parentWoman, parentFather, parentWoman.animalName,
                0, -1,
                true, false, false
                );

            WorldAnimal kid_world = worldAnimalSubFactory.GenerateRandomWorldAnimal(kidAnimal);
            babyAnimalsWorld.Add(kid_world);
        }
        return babyAnimalsWorld;
    }

    public Herd RestoreHerd(HerdSaveData saveData)
    {
        Herd herd = new Herd();
        // MoveNext advances LoadSaveData to its first yield. Unlike the generate methods, this
        // does not add the herd to herdDB.
        herd.LoadSaveData(saveData).MoveNext();
        return herd;
    }

    public BaseAnimal RestoreBaseAnimal(BaseAnimalSaveData saveData)
    {
        return baseAnimalSubFactory.RestoreBaseAnimal(saveData);
    }

    public WorldAnimal RestoreWorldAnimal(WorldAnimalSaveData saveData)
    {
        return worldAnimalSubFactory.RestoreWorldAnimal(saveData);
    }

    public ActiveAnimal RestoreActiveAnimal(ActiveAnimalSaveData saveData)
    {
        return activeAnimalSubFactory.RestoreActiveAnimal(saveData);
    }

    public void UpdateAnimalVisuals(BaseAnimal baseAnimal)
    {
        baseAnimalSubFactory.CreateAnimalVisuals(baseAnimal);
    }

    public int GetAnimalEatWeightPerDay(AnimalName animalName)
    {
        // This getter and those below index animalAssets directly, so an AnimalName without an
        // asset throws KeyNotFoundException.
        return baseAnimalSubFactory.animalAssets[animalName].eatWeightPerDay;
    }

    public List<ResourceName> GetAnimalFeederResources(AnimalName animalName)
    {
        return baseAnimalSubFactory.animalAssets[animalName].feederFillConsumption;
    }

    public Dictionary<AnimalName, HashSet<ResourceName>> GetAnimalFeederResourceSets()
    {
        // Returns the dictionary object held by the sub-factory, so callers share it with every
        // other user.
        return baseAnimalSubFactory.animalFeederResourceSet;
    }

    public int GetNormalAnimalStartingPrice(AnimalName animalName)
    {
        return baseAnimalSubFactory.animalAssets[animalName].normalStartingPrice;
    }

    public AnimalAsset GetAnimalAsset(AnimalName animalName)
    {
        return baseAnimalSubFactory.animalAssets[animalName];
    }

    public Dictionary<AnimalName, AnimalAsset> GetAnimalAssets()
    {
        // Returns the sub-factory's own asset dictionary object, not a new one.
        return baseAnimalSubFactory.animalAssets;
    }

    public float GetNormalAnimalEstimatedProduceAmountPerYear(AnimalName animalName)
    {
        return baseAnimalSubFactory.animalAssets[animalName].normalEstimatedProduceAmountPerYear;
    }

    public float GetStandardAnimalUnitRatio(AnimalName animalName)
    {
        return baseAnimalSubFactory.animalAssets[animalName].standardAnimalUnitPart;
    }

    public void OnDestroy()
    {
        // Only the base sub-factory receives OnDestroy.
        baseAnimalSubFactory.OnDestroy();
    }
}
