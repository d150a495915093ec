/*
 * Forty activity gerunds whose implicit values count from 0 in declaration order, so Cooking is 0
 * and Purchasing is 39. Inserting or reordering members shifts every later number.
 */
using UnityEngine;

public enum GenericActivityGerund
{
    Cooking,
    Taming,
    Planting,
    Mining,
    Making,
    Collecting,
    Storing,
    Eating,
    Sleeping,
    Harvesting,
    Smithing,
    Cooling,
    Baking,
    HavingSex,
    GivingBirth,
    CollectingThings,
    StoringThings,
    EmptyingStore,
    Handling,
    Consuming,
    Flailing,
    Heating,
    Leaving,
    Hunting,
    Teaching,
    Learning,
    Tending,
    RemovingConstruction,
    Building,
    Burning,
    ApproachingCriminal,
    Digging,
    Relaxing,
    CommitingMurder,
    AttendPublicHearing,
    PartakingInRevolution,
    MoveToFight,
    CollectingResources,
    Guarding,
    Purchasing
}
