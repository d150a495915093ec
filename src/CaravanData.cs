/*
 * Holds tunable caravan settings as a Unity asset: how long until the next caravan and how long it
 * stays, each member's carry weight, gold and meal resources, random ranges for resource amounts
 * with a chance of luxury amounts, and the chance and count range for animals.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CaravanData", menuName = "Data/CaravanData")]
public class CaravanData : ScriptableObject
{
    [Header("Spawn time")]
    public int MinDaysToNextSpawn;
    public int MaxAddedHoursToNextSpawn;
    public int caravanStayDays;
    public int caravanStayPurchasingDays;
    [Header("Personal resources")]
    public int memberCarryWeight; // weight units
    public int goldPerPerson;
    public ResourceCostTuple mealResourcesPerPerson;
    [Header("For sale resources")]
    public int resourceMinRandomAmount;
    public int resourceMaxRandomAmount;
    public int resourceMaxRandomDemandAddition;
    [Range(0, 1)]
    public float chanceForLuxuryResources;
    public int resourceMinRandomAmountLuxury;
    public int resourceMaxRandomAmountLuxury;
    [Header("Animals")]
    [Range(0, 1)]
    public float animalSpawnChance;
    public int animalSpawnAmountMin;
    public int animalSpawnAmountMax;

}
