/*
 * Holds tuning values for animal spawning, feeding, relocation, hunting, leashing, market pricing,
 * butchery and pet demand in one ScriptableObject asset. spawnData carries one Data entry per
 * AnimalName value. OnValidate runs whenever the asset is edited in the inspector. It resizes and
 * relabels that list, raises zero lower bounds to 1, and derives per-species and map-wide averages
 * for herd and family sizes. Runtime code looks up a species' entry through GetAnimalSpawnData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AnimalData", menuName = "Data/AnimalData")]
public class AnimalData : ScriptableObject
{
    /// <summary>
    /// OnValidate keeps this list at exactly one entry per AnimalName, so entry i always describes
    /// (AnimalName)i.
    /// </summary>
    public List<Data> spawnData = new List<Data>();
    [Header("Spawning")]
    public int maxHeardsOnMap;
    /// <summary>
    /// This field and the two below are recomputed by OnValidate as sums over all entries. Edits to
    /// them are overwritten.
    /// </summary>
    [MReadOnly] public float averageAmountOfAnimalsOnMap;
    [MReadOnly] public float uncappedAverageAmountOfHerdsOnMap;
    [MReadOnly] public float uncappedAverageAmountOfAnimalsOnMap;
    public Vector2Int minMaxRandomDelayBeteweenIndividualSpawn;



    [Header("Eating")]
    public float forestFeederSeekRadius;
    public int carnivoreFoodSearchDistance = 20;
    public int herbivoreFoodSearchDistance = 20;



    public int tacticalHuntingSearchDistance = 40;
    public float herdTacticalHuntingDayChance = 0.1f;



    [Header("Relocation")]
    public int animalLowResGridScaleFactor;
    public int minTimeForRelocationMinutes;
    public int maxTimeToStayInBadBiomeMinutes;
    public int maxTimeTOStayInGoodBiomeMinutes;
    public Vector2Int minMaxDistanceForRelocation;
    [Range(0,1)] public float leaveDayPercentageOfSeason;
    public int domesticatedRelocateMaxDistance = 10;



    [Header("Marked hunting")]
    public uint failedMarkedAnimalHuntCooldownMinutes;
    public float minimumHealthForHuntingIfNotDesperate = 0.7f;



    public float minHerdPercentageAtHungerThresholdForAction = 0.25f;
    public int pathfinderAttemptsPerAnimalBeforeAllowingFences = 10;
    public uint scareAwayCooldownMinutes = 12 * 60;


    [Header("Leashing")]
    [Range(0, 1)] public float leashingCarnivoreChance = 0.25f;
    public uint leashingWildAnimalCooldownSeconds = 21600u;


    [Header("Market")]
    public float animalCorpseMINSellDecayPercentage = 0.3f;

    /// <summary>
    /// Adds a % of animal price depending on given age, so younger animals are more expensive
    /// </summary>
    public float animalAgePriceSellPercentage = 0.75f;

    public float animalPregnantPricePercentage = 1.5f;

    public float animalCorpseSellDecayAllowedPercentage = 0.7f;


    [Header("Butchery")]
    [Range(0, 1)] public float childButcheryProductionPercentage;


    [Header("Pet demand")]
    [Range(0, 1)] public float organizationPetLoverChance;
    public int npcPerPetAnimalDemand;

    /// <summary>
    /// A linear search that returns the first entry with a matching name, or null if none matches.
    /// After OnValidate has run, each name appears exactly once.
    /// </summary>
    public Data GetAnimalSpawnData(AnimalName animalName)
    {
        foreach (Data data in spawnData)
        {
            if(data.animalName == animalName)
            {
                return data;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Per-species spawn settings. The MReadOnly fields are derived values written by the owning
    /// asset's OnValidate.
    /// </summary>
    [Serializable]
    public class Data
    {
        [MReadOnly]public AnimalName animalName;
        public bool temporaryIngore = false;
        public int spawnOneHerdPerMinutes;
        public Vector2Int minMaxDaysToStayOnMap;
        public Vector2Int minMaxFamiliesInHerd;
        public Vector2Int minMaxKidsWhenSpawn;
        [Range(0, 1)] public float chanceToSpawnWithPartner;
        [Range(0, 1)] public float chanceToSpawnWithKids;
        [MReadOnly] public float chanceToSpawnWithPartnerAndKids;
        [MReadOnly] public float averageFamilySize;
        [MReadOnly] public float averageHerdSize;
        [MReadOnly] public float averageHerdsOnMap;
        [MReadOnly] public float averageAnimalsOnMap;
        [MReadOnly] public float averageHerdsOnMapUncapped;
        [MReadOnly] public float averageAnimalsOnMapUncapped;

        public int GetSpawnOneHerdPerMinutes()
        {
            return spawnOneHerdPerMinutes;
        }
    }

    /// <summary>
    /// Grows the list with new entries labelled by their index, or trims the extra entries from the
    /// end, until its count equals the number of AnimalName names.
    /// </summary>
    private void OnValidate()
    {
        int animalNameCount = Enum.GetNames(typeof(AnimalName)).Length;
        if (spawnData.Count < animalNameCount)
        {
            for (int i = spawnData.Count; i < animalNameCount; i++)
            {
                spawnData.Add(new Data() { animalName = (AnimalName)i });
            }
        }
        else if (spawnData.Count > animalNameCount)
        {
            spawnData.RemoveRange(animalNameCount, spawnData.Count - animalNameCount);
        }

        // Relabels every entry by position, so a reordered or renamed enum is reflected in
        // existing entries.
        for (int i = 0; i < animalNameCount; i++)
        {
            spawnData[i].animalName = (AnimalName)i;
        }

        uncappedAverageAmountOfHerdsOnMap = 0;
        uncappedAverageAmountOfAnimalsOnMap = 0;
        averageAmountOfAnimalsOnMap = 0;
        
        // Sums herds-per-minute over the species that count. Zero intervals and ignored species
        // are skipped here, so they take no share of the capped herd total.
        float totalSpawnSpeed = 0;
        foreach (Data data in spawnData)
        {
            if (data.spawnOneHerdPerMinutes == 0) continue;
            if (data.temporaryIngore) continue;
            totalSpawnSpeed += (1f / data.spawnOneHerdPerMinutes);
        }
        
        foreach (Data data in spawnData)
        {
            // A zero lower bound for days, families or kids is raised to 1. The upper bound is
            // left as it is.
            if (data.minMaxDaysToStayOnMap.x == 0)
            {
                data.minMaxDaysToStayOnMap = new Vector2Int(1, data.minMaxDaysToStayOnMap.y);
            }

            if (data.minMaxFamiliesInHerd.x == 0)
            {
                data.minMaxFamiliesInHerd = new Vector2Int(1, data.minMaxFamiliesInHerd.y);
            }

            if (data.minMaxKidsWhenSpawn.x == 0)
            {
                data.minMaxKidsWhenSpawn = new Vector2Int(1, data.minMaxKidsWhenSpawn.y);
            }
            

            // Ignored species still get their derived fields reset to zero, so they add nothing to
            // the map-wide totals below.
            if (data.temporaryIngore)
            {
                data.chanceToSpawnWithPartnerAndKids = 0;
                data.averageFamilySize = 0;
                data.averageHerdSize = 0;
                data.averageHerdsOnMapUncapped = 0;
                data.averageAnimalsOnMapUncapped = 0;
                data.averageHerdsOnMap = 0;
                data.averageAnimalsOnMap = 0;
            }
            else
            {
                data.chanceToSpawnWithPartnerAndKids = data.chanceToSpawnWithPartner * data.chanceToSpawnWithKids;
                // (x + y) / 2 is integer division. With partner chance 0.5, kids chance 0.4 and
                // kids 1..4, partner-and-kids is 0.2, the kid midpoint is 2, and the family size
                // is 1 + 0.5 + 0.2 * 2 = 1.9. Each result is rounded to two decimals by
                // multiplying by 100, rounding and dividing by 100.
                data.averageFamilySize = Mathf.Round((1 + data.chanceToSpawnWithPartner + data.chanceToSpawnWithPartnerAndKids * ((data.minMaxKidsWhenSpawn.x + data.minMaxKidsWhenSpawn.y) / 2)) * 100) / 100;
                data.averageHerdSize = Mathf.Round(((data.minMaxFamiliesInHerd.x + data.minMaxFamiliesInHerd.y) / 2) * data.averageFamilySize * 100) / 100;
                // Average stay in minutes divided by the spawn interval. Staying 1..3 days gives
                // midpoint 2, which is 2880 minutes, and one herd per 720 minutes gives 4 herds on
                // the map.
                data.averageHerdsOnMapUncapped = Mathf.Round((((data.minMaxDaysToStayOnMap.x + data.minMaxDaysToStayOnMap.y) / 2) * 24f * 60f) / data.spawnOneHerdPerMinutes * 100) / 100;
                data.averageAnimalsOnMapUncapped = Mathf.Round(data.averageHerdsOnMapUncapped * data.averageHerdSize * 100) / 100;
                // Each species gets a share of maxHeardsOnMap in proportion to its spawn rate, but
                // never more than its uncapped count. With a cap of 10, an interval of 720, and a
                // total rate of 3/720, the share is 10 * 1/3 = 3.33, and the smaller of 3.33 and 4
                // is 3.33.
                data.averageHerdsOnMap = Mathf.Round(Math.Min(maxHeardsOnMap * ((1f/ data.spawnOneHerdPerMinutes) / totalSpawnSpeed), data.averageHerdsOnMapUncapped) * 100) / 100;
                data.averageAnimalsOnMap = Mathf.Round(data.averageHerdsOnMap * data.averageHerdSize * 100) / 100;
                
            }
            
            uncappedAverageAmountOfHerdsOnMap += data.averageHerdsOnMapUncapped;
            uncappedAverageAmountOfAnimalsOnMap += data.averageAnimalsOnMapUncapped;
            averageAmountOfAnimalsOnMap += data.averageAnimalsOnMap;
        }
        
        // Snaps the grid scale to the nearest power of two, so 5 becomes 4 and 7 becomes 8.
        animalLowResGridScaleFactor = Mathf.ClosestPowerOfTwo(animalLowResGridScaleFactor);
    }
}
