/*
 * Describes the starting state of a new game. It lists which families spawn, each with a
 * profession, a size range and optional animals, and which warehouse resources are given as fixed
 * amounts, per person and per family. It also sets gold ranges and per-person resources for
 * peasants, artisans and nobles spawned later, resources per animal, noble house generation
 * ranges, and fallback resources for a royal request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StartingConditionsData", menuName = "Data/StartingConditionsData")]
public class StartingConditionsData : ScriptableObject
{
    [Header("Starting settings")]
    public List<FamilySpawnInfo> startingFamilies;
    public List<ResourceLinkWithAmount> startingWarehouseResources;
    public List<ResourceLinkWithAmount> startingWarehouseResourcesPerPerson;
    public List<ResourceLinkWithAmount> startingWarehouseResourcesPerFamily;
    
    
    [Header("Spawned settings")]
    public Vector2Int peasantSpawnMinMaxGoldPerPerson;
    public Vector2Int artisanSpawnMinMaxGoldPerPerson;
    public Vector2Int nobleSpawnMinMaxGoldPerPerson;

    public List<ResourceLinkWithAmount> peasantSpawnResourcesPerPerson;
    public List<ResourceLinkWithAmount> artisanSpawnResourcesPerPerson;
    public List<ResourceLinkWithAmount> nobleSpawnResourcesPerPerson;
    public List<ResourceLinkWithAmount> spawnResourcePerAnimal;
    
    public Vector2Int minMaxRandomAmountOfNobleHousesGenerated;
    public Vector2Int minMaxRandomNobleHouseSize;
    public Vector2Int minMaxRandomStartingNobleProfession;

    [Header("Taxation Settings")]
    public List<ResourceLinkWithAmount> backupKingRequestInfo;
    
    
    [Serializable]
    public class FamilySpawnInfo
    {
        public ProfessionDefinition profession;
        /// <summary>
        /// x is the minimum and y the maximum.
        /// </summary>
        public Vector2Int minMaxRandomFamilySize;
        public bool withAnimalsIfApplicable;
    }
    
}
