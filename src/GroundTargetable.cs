/*
 * Represents one ground tile as something an AI agent can target, reserve and work on. It tracks
 * sand and clay stock for surface harvesting and a mined fraction for underground salvage.
 * Harvesting changes the tile's terrain through WorldGenerator as its stock runs down: sand gives
 * way to clay, and clay gives way to bedrock. Reservations come in two kinds: agents holding the
 * tile now are kept in a local list, and agents planning to use it are kept in an
 * AgentPlanReservableModule. Save data covers the stock, the mined fraction, the mountain info and
 * the plan reservations. Position and access point come from the constructor.
 */
using static Logger;
using OdinSerializer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GroundTargetable : IAITargetable
{
    private Vector3Int positionInGrid;
    private AccessPoint accessPoint;
    /// <summary>
    /// Agents currently holding the tile as a target. This list is not written to save data.
    /// </summary>
    private List<AIAgent> reservers;
    /// <summary>
    /// Stored and returned through the accessors; this class never changes it on its own.
    /// </summary>
    float timePassed;
    int clayAmount;
    int sandAmount;
    bool wasGeneratedMountain;
    /// <summary>
    /// Picks the mountainAssetLibrary entry whose salvage production sets the underground yield.
    /// </summary>
    MountainType mountainType;
    /// <summary>
    /// Fraction of underground resources already taken, from 0 to 1. At 1 nothing is left.
    /// </summary>
    float minedPercentage;

    /// <summary>
    /// Tracks agents whose plans will target this tile, kept apart from current reservers.
    /// </summary>
    AgentPlanReservableModule agentPlanReservableModule;

    /// <summary>
    /// Sand and clay start at the terrain-wide base amounts. The mining fields keep their defaults
    /// until InitializeMiningResource is called.
    /// </summary>
    public GroundTargetable(Vector3Int positionInGrid, AccessPoint accessPoint)
    {
        this.positionInGrid = positionInGrid;
        this.accessPoint = accessPoint;
        this.timePassed = 0;
        this.clayAmount = WorldManager.instance.terrainGenerationData.baseClayAmountPerTile;
        this.sandAmount = WorldManager.instance.terrainGenerationData.baseSandAmountPerTile;
        agentPlanReservableModule = new AgentPlanReservableModule();
        reservers = new List<AIAgent>();
    }

    public ISerializableItem Serialize()
    {
        GroundTargetableSaveData groundTargetableSaveData = new GroundTargetableSaveData();
        groundTargetableSaveData.clayAmount = clayAmount;
        groundTargetableSaveData.sandAmount = sandAmount;
        groundTargetableSaveData.agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize();
        groundTargetableSaveData.timePassed = timePassed;
        groundTargetableSaveData.wasGeneratedMountain = wasGeneratedMountain;
        // The enum is stored as an int and cast back to MountainType on load.
        groundTargetableSaveData.mountainType = (int)mountainType;
        groundTargetableSaveData.minedPercentage = minedPercentage;
        return groundTargetableSaveData;
    }

    /// <summary>
    /// Loading overwrites values on an instance already built for the tile, which is why position
    /// and access point are not in the save data.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        GroundTargetableSaveData locationTargetableSaveData = (GroundTargetableSaveData)saveData;
        this.clayAmount = locationTargetableSaveData.clayAmount;
        this.sandAmount = locationTargetableSaveData.sandAmount;
        agentPlanReservableModule.LoadSaveData(locationTargetableSaveData.agentPlanReservableModule).MoveNext();
        timePassed = locationTargetableSaveData.timePassed;
        wasGeneratedMountain = locationTargetableSaveData.wasGeneratedMountain;
        mountainType = (MountainType)locationTargetableSaveData.mountainType;
        minedPercentage = locationTargetableSaveData.minedPercentage;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        GroundTargetableSaveData locationTargetableSaveData = (GroundTargetableSaveData)saveData;
        agentPlanReservableModule.BindSaveData(locationTargetableSaveData.agentPlanReservableModule).MoveNext();
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        agentPlanReservableModule.AfterLoadingFinished().MoveNext();

        // For saves LoadingManager reports as older than the checked version, the mining fields
        // are rebuilt from the tile's terrain and wall. A tile with no wall is treated as a stone
        // mountain.
        if (LoadingManager.instance.IsLoadedVersionBefore(0, 19, 0))
        {
            var mapData = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y];
            InitializeMiningResource(mapData.terrainType, mapData.wall != null ? mapData.wall.GetWallAsset().mountainType : MountainType.StoneMountain);
        }

        yield break;
    }

    public string GetTargetableDisplayName()
    {
        return LocalizationManager.GetUIText("GroundLocation");
    }

    /// <summary>
    /// A tile has a single fixed access point, whatever the agent or starting position.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int startingPos, AIAgent aiAgent)
    {
        List<AccessPoint> list = new List<AccessPoint>();
        list.Add(accessPoint);
        return list;
    }

    public Vector3Int GetPosInGrid()
    {
        return positionInGrid;
    }

    public List<Vector3Int> GetRotateToPosInGrid()
    {
        List<Vector3Int> list = new List<Vector3Int>();
        list.Add(positionInGrid);
        return list;
    }

    public bool IsReservingAccessPoints()
    {
        return true;
    }

    /// <summary>
    /// Returns a copy, so callers can change it without affecting the reservations.
    /// </summary>
    public List<AIAgent> GetReservers()
    {
        return new List<AIAgent>(reservers);
    }

    public void ReserveAsTarget(AIAgent aiAgent)
    {
        reservers.Add(aiAgent);
    }

    public void FreeAsTarget(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }

    /// <summary>
    /// Counts only current reservers; planned ones are asked about through IsOrHasPlannedReservers.
    /// </summary>
    public bool IsReserved()
    {
        return reservers.Count > 0;
    }

    public bool CanReserve()
    {
        return true;
    }

    /// <summary>
    /// The tile's ID is built from its grid position, so two targetables for one tile share an ID.
    /// The numeric ID is always -1.
    /// </summary>
    public string GetID()
    {
        return "GROUND_" + positionInGrid;
    }

    public int GetNumID()
    {
        return -1;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    public Vector3Int GetNotificationPosition()
    {
        return GetPosInGrid();
    }

    public ISelectable GetSelectableFromTarget()
    {
        return null;
    }

    public float GetTimePassed()
    {
        return timePassed;
    }

    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    bool CanHarvestSand()
    {
        // Bitwise test on the terrain flags: the tile must carry the Sand flag and still have sand
        // left.
        return (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].terrainType & TerrainTypeName.Sand) != TerrainTypeName.Undefined && this.sandAmount > 0;
    }

    bool CanHarvestClay()
    {
        return (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].terrainType & (TerrainTypeName.Clay | TerrainTypeName.Grass)) != TerrainTypeName.Undefined && this.clayAmount > 0;
    }

    /// <summary>
    /// Sand tiles count too, because HarvestSand turns a tile into clay once its sand runs out.
    /// </summary>
    bool CanHarvestClayEventually()
    {
        return (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].terrainType & (TerrainTypeName.Clay | TerrainTypeName.Sand | TerrainTypeName.Grass)) != TerrainTypeName.Undefined && this.clayAmount > 0;
    }

    /// <summary>
    /// Only Sand and Clay are supported; any other resource returns false.
    /// </summary>
    public bool CanHarvest(ResourceName resourceName)
    {
        if (resourceName == ResourceName.Sand)
        {
            return CanHarvestSand();
        }
        else if (resourceName == ResourceName.Clay)
        {
            return CanHarvestClay();
        }

        return false;
    }

    public bool CanHarvestEventually(ResourceName resourceName)
    {
        if (resourceName == ResourceName.Sand)
        {
            return CanHarvestSand();
        }
        else if (resourceName == ResourceName.Clay)
        {
            return CanHarvestClayEventually();
        }

        return false;
    }

    public int GetClayAmount()
    {
        return clayAmount;
    }

    /// <summary>
    /// Takes clay and may terraform: the tile becomes bedrock when its clay is gone. A tile that
    /// still has clay but lacks the Clay flag, such as grass, is turned into clay.
    /// </summary>
    public List<ResourceCostTuple> HarvestClay()
    {
        // Unity's integer Random.Range excludes its upper bound, so 3 or 4 is taken, capped by
        // what is left. With 2 clay left, 2 is taken and the tile becomes bedrock.
        int harvestedClayAmount = Math.Min(UnityEngine.Random.Range(3, 5), clayAmount);
        clayAmount -= harvestedClayAmount;

        WorldManager.MapData mapData = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y];
        if (clayAmount == 0)
        {
            WorldGenerator.Terraform(TerrainTypeName.Bedrock, positionInGrid);
        }
        else if ((mapData.terrainType & TerrainTypeName.Clay) == TerrainTypeName.Undefined)
        {
            WorldGenerator.Terraform(TerrainTypeName.Clay, positionInGrid);
        }

        List<ResourceCostTuple> supplies = new List<ResourceCostTuple>();
        supplies.Add(new ResourceCostTuple(ResourceName.Clay, harvestedClayAmount));
        return supplies;
    }

    public List<ResourceCostTuple> HarvestSand()
    {
        // Same 3-or-4 draw as clay. When sand hits zero, the tile turns into clay, and its own
        // clay stock can then be harvested.
        int harvestedSandAmount = Math.Min(UnityEngine.Random.Range(3, 5), sandAmount);
        sandAmount -= harvestedSandAmount;

        if (sandAmount == 0)
        {
            WorldGenerator.Terraform(TerrainTypeName.Clay, positionInGrid);
        }

        List<ResourceCostTuple> supplies = new List<ResourceCostTuple>();
        supplies.Add(new ResourceCostTuple(ResourceName.Sand, harvestedSandAmount));
        return supplies;
    }

    /// <summary>
    /// Sand is harvested first. Clay is used only once sand is gone or absent, and a tile with
    /// neither yields an empty list.
    /// </summary>
    public List<ResourceCostTuple> HarvestGround()
    {
        if (CanHarvestSand())
        {
            return HarvestSand();
        }
        if (CanHarvestClay())
        {
            return HarvestClay();
        }
        return new List<ResourceCostTuple>();
    }

    public IInventoryView GetInventory()
    {
        return null;
    }

    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
    }

    /// <summary>
    /// True as soon as any current reserver other than ignoreAgent exists. Otherwise the answer
    /// comes from the planned reservations.
    /// </summary>
    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        foreach (var agent in reservers)
        {
            if (agent != ignoreAgent)
            {
                return true;
            }
        }

        return agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
    }

    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        // This is very ugly, but we need another list for serialization where agents are always refs,
        // I could return list of IAITargetable and check contains, but this will be faster and simpler.
        var retList = agentPlanReservableModule.GetReservers();
        retList.AddRange(reservers);

        return retList;
    }

    /// <summary>
    /// Current reservers are paired with the activity of their current plan step, or null if they
    /// have none.
    /// </summary>
    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        List<ReserverWithActivity> retList = agentPlanReservableModule.GetReserversWithActivity();
        foreach (var r in reservers)
        {
            retList.Add(new ReserverWithActivity(r, r.CAPlanStep?.activity));
        }

        return retList;
    }

    /// <summary>
    /// int.MaxValue means any number of agents may reserve the tile at once.
    /// </summary>
    public int GetMaxReservers()
    {
        return int.MaxValue;
    }

    public int GetWealthValue()
    {
        return 0;
    }

    public void MarkInaccessible()
    {
    }

    public bool IsMarkedInaccessible(uint worldTime)
    {
        return false;
    }

    public bool TriggersNotificationNotReached()
    {
        return false;
    }

    /// <summary>
    /// Mountain tiles record their type and keep their mined fraction. Other terrain starts half
    /// mined with the stone type, so only half the underground yield is left.
    /// </summary>
    public void InitializeMiningResource(TerrainTypeName terrainType, MountainType mountainType)
    {
        if(terrainType == TerrainTypeName.Mountain)
        {
            wasGeneratedMountain = true;
            this.mountainType = mountainType;
        }
        else
        {
            minedPercentage = 0.5f; // It is a regular terrain that reveal some resources after mining/digging. These cannot be dismantled
            this.mountainType = MountainType.StoneMountain;
        }
    }

    /// <summary>
    /// Full underground yield: the sum of the mountain type's salvage production counts times the
    /// world's underground multiplier.
    /// </summary>
    int GetUndergroundMaxAmount()
    {
        int maxResourceCount = 0;
        foreach(var r in BuildManager.instance.mountainAssetLibrary[mountainType].salvageProduction.production)
        {
            maxResourceCount += r.second;
        }
        return maxResourceCount * WorldManager.instance.worldData.undergroundGeneratedMountainResourceMultiplyAmount; 
    }

    /// <summary>
    /// Remaining yield per resource is its total minus the truncated mined share.
    /// </summary>
    int GetUndergroundCurrentAmount()
    {
        var currentResourceCount = 0;
        var multiplyNum = WorldManager.instance.worldData.undergroundGeneratedMountainResourceMultiplyAmount;
        foreach (var r in BuildManager.instance.mountainAssetLibrary[mountainType].salvageProduction.production)
        {
            var totalAmount = multiplyNum * r.second;
            // Example: multiplier 2 and a production count of 5 give 10. At 0.35 mined, 10 -
            // (int)3.5 = 7 remain, since truncation rounds the mined share down.
            var newValue = totalAmount - (int)(totalAmount * minedPercentage);
            currentResourceCount += newValue;
        }
        return currentResourceCount;
    }

    List<ResourceCostTuple> GetUndergroundCurrentResources()
    {
        List<ResourceCostTuple> resources = new List<ResourceCostTuple>();
        var multiplyNum = WorldManager.instance.worldData.undergroundGeneratedMountainResourceMultiplyAmount;
        foreach (var r in BuildManager.instance.mountainAssetLibrary[mountainType].salvageProduction.production)
        {
            var totalAmount = multiplyNum * r.second;
            var newValue = totalAmount - (int)(totalAmount * minedPercentage);
            if (newValue > 0)
            {
                resources.Add(new ResourceCostTuple(r.first.resourceName, newValue));
            }
        }

        return resources;
    }

    /// <summary>
    /// Remaining over maximum, clamped to 0..1. A half-mined plain tile gives about 0.5.
    /// </summary>
    public float GetUndergroundMiningRichnessPercentage()
    {
        return Mathf.Clamp01(GetUndergroundCurrentAmount() / (float)GetUndergroundMaxAmount());
    }

    /// <summary>
    /// Returns what one mining action yields: the drop in each remaining resource after adding
    /// amount to the mined fraction, plus random bonus drops from the game settings.
    /// </summary>
    public List<ResourceCostTuple> SalvageUnderground(float amount)
    {
        List<ResourceCostTuple> addedResourceDiff = new List<ResourceCostTuple>();

        // Taking a snapshot before and after the change turns the mined fraction into whole
        // resource counts. Example: 10 total going from 0.35 to 0.6 mined drops from 7 to 4,
        // giving 3.
        var oldResourceLists = GetUndergroundCurrentResources();
        minedPercentage += amount;
        minedPercentage = Mathf.Clamp01(minedPercentage);
        var newResourcelists = GetUndergroundCurrentResources();

        Dictionary<ResourceName, int> newResourceDict = new Dictionary<ResourceName, int>();
        Utils.AccumulateResourcesToDict(newResourceDict, newResourcelists);

        // A resource missing from the new dictionary reads as 0 from TryGetValue, so its whole
        // remaining amount is paid out.
        foreach (var oldResource in oldResourceLists)
        {
            newResourceDict.TryGetValue(oldResource.first, out int value);
            var diff = oldResource.second - value;
            if(diff > 0)
            {
                addedResourceDiff.Add(new ResourceCostTuple(oldResource.first, diff));
            }
        }

        // Each bonus entry is rolled on its own against its chance. The integer Range gets y + 1
        // so the upper bound of minMaxRandomAmount can also be drawn.
        foreach (var chanceOnResource in GameManager.instance.gameSettings.chanceOnMininingResources)
        {
            if (UnityEngine.Random.Range(0f, 1f) <= chanceOnResource.chance)
            {
                addedResourceDiff.Add(new ResourceCostTuple(chanceOnResource.resource.resourceName, UnityEngine.Random.Range(chanceOnResource.minMaxRandomAmount.x, chanceOnResource.minMaxRandomAmount.y + 1)));
            }
        }

        // Clamp01 returns exactly 1 at the cap, so this exact comparison marks a fully mined tile
        // and redraws its terrain tilemaps.
        if(minedPercentage == 1)
        {
            WorldGenerator.UpdateTerrainTilemaps(positionInGrid, WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].terrainType);
        }

        WorldManager.instance.UpdateUndergroundMiningVisuals(positionInGrid);

        return addedResourceDiff;
    }

    /// <summary>
    /// Plain tiles start at 0.5, so they count as having resources until mined to 1.
    /// </summary>
    public bool HasUndergroundResources()
    {
        return minedPercentage < 1f;
    }

    /// <summary>
    /// True only for tiles created as mountain terrain that still have resources left.
    /// </summary>
    public bool GeneratedWithMountainWithRemainingResources()
    {
        return wasGeneratedMountain && minedPercentage < 1f;
    }

    public MountainType GetBedrockMountainType()
    {
        return mountainType;
    }

    /// <summary>
    /// Adds one sand up to the base amount per tile.
    /// </summary>
    public void RecoverSand()
    {
        sandAmount = Mathf.Min(sandAmount + 1, WorldManager.instance.terrainGenerationData.baseSandAmountPerTile);

        // This is an exact comparison, so a tile carrying Sand alongside another flag is also
        // terraformed to Sand.
        if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].terrainType != TerrainTypeName.Sand)
        {
            WorldGenerator.Terraform(TerrainTypeName.Sand, positionInGrid);
        }
    }
}
