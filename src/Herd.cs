/*
 * Groups wild animals into a herd that shares one target position and a set of AI targetables, and
 * moves that position over game time. Game tick events drive the herd. Each minute it checks
 * whether to leave the map or relocate, judging by season, hunger and biome value, and it counts
 * down a planned tactical hunt. Each hour it may plan such a hunt, and each morning it shortens
 * its stay on the map. Relocation and leaving run as coroutines on the world manager, guarded by
 * movementRoutine so only one runs at a time. Saving and loading split into reading scalars, then
 * resolving IDs, then one-time setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using UnityEngine.UI;
using System.Linq;
using static Utils;

/// <summary>
/// A database item that is saved by value and by ID references. Its tick listeners exist only after
/// AfterLoadingFinished and are removed in OnDestroyDBItem.
/// </summary>
public class Herd : IDBItem, ISerializable
{
    public int id;
    public AnimalName animalName;

    // Animal Members refer to all animals in the herd
    private List<WorldAnimal> animalMembers;
    // Active animal Members refer only to the animals not in the DB.
    private List<ActiveAnimal> activeAnimalMembers;

    /// <summary>
    /// Targetables shared by the whole herd. Each entry is pushed to every active member when added
    /// and pulled from them when removed, and it is saved by string ID.
    /// </summary>
    public List<IAITargetable> nonZoneTargetables;

    /// <summary>
    /// Guards AfterLoadingFinished so tick listeners are registered at most once per herd.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;

    /// <summary>
    /// Once true, TryRelocation refuses to start and each minute check calls TryLeaving instead. It
    /// stays true for the rest of the herd's life.
    /// </summary>
    private bool wantsToLeave;

    /// <summary>
    /// Set only after a reachable map-boundary position is chosen. It stops all further leave and
    /// relocation checks and is what ShouldLeaveMap reports.
    /// </summary>
    public bool herdPositionIsLeaving;

    /// <summary>
    /// World time in ticks, not minutes. Relocation timers compare it against minute settings
    /// multiplied by WorldTime.ticksPerMinute.
    /// </summary>
    private uint lastRelocationTimestamp;


    /// <summary>
    /// Grid tile the herd gathers around. It is used as the search origin for relocation, biome
    /// scoring and tactical target searches.
    /// </summary>
    public Vector3Int herdPosition;

    /// <summary>
    /// Decremented by whole days each morning. At zero or below, the herd starts leaving.
    /// </summary>
    private int remainOnMapDaysLeft;

    /// <summary>
    /// Feeder currently tied to this herd, if any. It is released before every feeder search, on
    /// leaving, and on destruction.
    /// </summary>
    private StructureBehavior.ForestFeederBehavior assignedForesFeeder;

    /// <summary>
    /// Countdown for a planned tactical hunt. A positive value means a hunt is pending, and
    /// crossing to zero or below triggers target assignment once.
    /// </summary>
    private int minutesToTacticalHuntBegins;

    /// <summary>
    /// Handle of the running relocate or leave coroutine. It is null when idle, and the routines
    /// clear it themselves when they finish.
    /// </summary>
    public Coroutine movementRoutine;

    /// <summary>
    /// When true, the path search uses the door- and fence-passing pattern straight away.
    /// SetHerdPosition also interrupts GLoseBoredom goals. A successful move clears it.
    /// </summary>
    private bool wasScaredAwayByVillager;
    /// <summary>
    /// World time of the last scare, used by CanScareAway to enforce a cooldown.
    /// </summary>
    private uint lastScaredAwayTimestamp;

    /// <summary>
    /// Result flag shared between the nested routines. Inner attempts set it, and outer routines
    /// read it to decide whether to try a looser pathfinding pattern or stop early.
    /// </summary>
    private bool foundNewHerdPosition;

    public Herd()
    {
        animalMembers = new List<WorldAnimal>();
        activeAnimalMembers = new List<ActiveAnimal>();
        nonZoneTargetables = new List<IAITargetable>();
    }

    /// <summary>
    /// Converts object references to numeric or string IDs so the save holds no live references.
    /// When no feeder is assigned, the feeder ID keeps its default value, which BindSaveData treats
    /// as none.
    /// </summary>
    public ISerializableItem Serialize()
    {
        HerdSaveData saveData = new HerdSaveData();

        saveData.id = id;
        saveData.herdAnimalType = (int)animalName;

        // save the animal members
        saveData.animalMemberIDs = new List<int>();
        foreach (WorldAnimal animalMember in animalMembers)
            saveData.animalMemberIDs.Add(animalMember.GetNumID());

        saveData.nonZoneTargetables = new string[nonZoneTargetables.Count];

        for (int i = 0; i < nonZoneTargetables.Count; i++)
            saveData.nonZoneTargetables[i] = nonZoneTargetables[i].GetID();

        saveData.wantsToLeave = wantsToLeave;
        saveData.herdPositionIsLeaving = herdPositionIsLeaving;
        saveData.lastRelocationTimestamp = lastRelocationTimestamp;

        saveData.herdPosition = herdPosition;

        if (assignedForesFeeder != null)
            saveData.assignedForesFeederStructureID = assignedForesFeeder.GetStructure().GetNumID();

        saveData.minutesToTacticalHuntBegins = minutesToTacticalHuntBegins;
        saveData.remainOnMapDaysLeft = remainOnMapDaysLeft;

        saveData.wasScaredAwayByVillager = wasScaredAwayByVillager;
        saveData.lastScaredAwayTimestamp = lastScaredAwayTimestamp;

        return saveData;
    }

    /// <summary>
    /// First load stage. It restores only plain values. References to animals, targetables and the
    /// feeder wait for BindSaveData, which can look them up by ID.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        HerdSaveData herdSaveData = (HerdSaveData)saveData;

        id = herdSaveData.id;
        // The saved animal type goes through VersionPatchUtilities instead of a direct cast to
        // AnimalName.
        animalName = VersionPatchUtilities.LoadAnimalNameValue(herdSaveData.herdAnimalType);

        wantsToLeave = herdSaveData.wantsToLeave;
        herdPositionIsLeaving = herdSaveData.herdPositionIsLeaving;
        lastRelocationTimestamp = herdSaveData.lastRelocationTimestamp;

        herdPosition = herdSaveData.herdPosition;

        minutesToTacticalHuntBegins = herdSaveData.minutesToTacticalHuntBegins;
        remainOnMapDaysLeft = herdSaveData.remainOnMapDaysLeft;

        wasScaredAwayByVillager = herdSaveData.wasScaredAwayByVillager;
        lastScaredAwayTimestamp = herdSaveData.lastScaredAwayTimestamp;

        yield break;
    }

    /// <summary>
    /// Second load stage. It turns saved IDs back into objects through the animal and structure
    /// databases, so those databases must already hold their items.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        HerdSaveData herdSaveData = (HerdSaveData)saveData;

        foreach (int animalMemberID in herdSaveData.animalMemberIDs)
        {
            WorldAnimal worldAnimal = AnimalManager.instance.worldAnimalDB.GetItemByID(animalMemberID);

            // Member IDs that no longer resolve are skipped silently, so the herd may load with
            // fewer members than were saved.
            if (worldAnimal != null)
            {
                animalMembers.Add(worldAnimal);

                // Only members that currently have an active animal join activeAnimalMembers, the
                // list that drives AI targetables and hunger checks.
                if (worldAnimal.HasActiveAnimal())
                    activeAnimalMembers.Add(worldAnimal.activeAnimal);
            }
        }

        for (int i = 0; i < herdSaveData.nonZoneTargetables.Length; i++)
        {
            nonZoneTargetables.Add(Utils.GetTargetableByID(herdSaveData.nonZoneTargetables[i]));
        }

        // An ID of zero or less means no feeder was saved. A stored ID that fails to resolve, or a
        // structure that is not a ForestFeederBehavior, leaves the herd without a feeder.
        if (herdSaveData.assignedForesFeederStructureID > 0)
        {
            var foresFeeder = BuildManager.instance.structureDB.GetItemByID(herdSaveData.assignedForesFeederStructureID);

            if (foresFeeder != null)
                assignedForesFeeder = foresFeeder.GetStructureBehavior() as StructureBehavior.ForestFeederBehavior;
        }

        yield break;
    }

    /// <summary>
    /// Third load stage, and the only place besides construction paths that subscribes to ticks.
    /// The flag makes repeated calls do nothing.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (hasExecutedAfterLoadingFinished)
            yield break;

        hasExecutedAfterLoadingFinished = true;

        GameManager.instance.onHourTick.AddListener(OnHourTick);
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        GameManager.instance.onMorningStartTick.AddListener(OnMorningTick);

        // Coroutines are not saved, so a herd that was mid-flight from villagers restarts its
        // leave or relocation search here. The scared flag is still set, so the door-passing
        // pattern is used.
        if (wasScaredAwayByVillager)
        {
            if (wantsToLeave)
                TryLeaving();
            else
                TryRelocation();
        }

        yield break;
    }

    public string GetID()
    {
        return "Herd_" + id;
    }

    public int GetNumID()
    {
        return id;
    }

    /// <summary>
    /// Keeps both sides of the link in step: the herd lists the animal and the animal points back
    /// to this herd.
    /// </summary>
    public void AddAnimal(WorldAnimal worldAnimal)
    {
        animalMembers.Add(worldAnimal);
        worldAnimal.SetHerd(this);
    }

    /// <summary>
    /// Removes only known members and clears their herd link. An unknown animal is logged and left
    /// alone.
    /// </summary>
    public void RemoveAnimal(WorldAnimal activeAnimal)
    {
        if (animalMembers.Contains(activeAnimal))
        {
            animalMembers.Remove(activeAnimal);
            activeAnimal.SetHerd(null);
        }
        else
            Logger.LogAllError("Trying to remove animal that does not exist in herd");
    }

    /// <summary>
    /// Order matters here. First, the existing shared targetables go to the new animal. Then the
    /// animal is registered as a targetable for the members already listed. It joins
    /// activeAnimalMembers last, so it is never handed itself.
    /// </summary>
    public void AddActiveAnimal(ActiveAnimal activeAnimal)
    {
        AddAITargetablesToAnimal(activeAnimal);
        AddNonZoneTargetable(activeAnimal);
        activeAnimalMembers.Add(activeAnimal);
        activeAnimal.AIAgent.ResetGoalAndActivities();
    }

    /// <summary>
    /// Mirrors AddActiveAnimal. Because the animal is still in activeAnimalMembers when
    /// RemoveNonZoneTargetable runs, it also receives the removal call for itself. After the list
    /// shrinks, the herd may be destroyed.
    /// </summary>
    public void RemoveActiveAnimal(ActiveAnimal activeAnimal)
    {
        RemoveAITargetablesToAgentType(activeAnimal);
        RemoveNonZoneTargetable(activeAnimal);
        activeAnimalMembers.Remove(activeAnimal);
        activeAnimal.AIAgent.ResetGoalAndActivities();
        
        // When the last active animal is gone and the herd is not still being spawned, the whole
        // herd is queued for destruction.
        if(activeAnimalMembers.Count <= 0 && !AnimalManager.instance.IsSpawningHerd(this))
            AnimalManager.instance.herdDB.MarkItemToBeDestroyed(this);
    }

    /// <summary>
    /// Sets the starting position and, unless the game is loading, starts an immediate relocation
    /// search from there.
    /// </summary>
    public void Spawn(Vector3Int spawnPoint)
    {
        herdPosition = spawnPoint;

        if (!LoadingManager.instance.IsLoading())
            TryRelocation();

        // Backdates the last relocation by a random amount up to the bad-biome stay time, clamped
        // at zero, so newly spawned herds hit their stay-time timer at different moments.
        lastRelocationTimestamp = (uint)Mathf.Max(0, (int)GameManager.instance.GetWorldTime() - UnityEngine.Random.Range(0, AnimalManager.instance.animalData.maxTimeToStayInBadBiomeMinutes * WorldTime.ticksPerMinute));

        Vector2Int minMaxDays = AnimalManager.instance.animalData.spawnData[(int)animalName].minMaxDaysToStayOnMap;
        // Unity's integer Random.Range excludes its upper bound, so the +1 makes the maximum
        // reachable. With min 3 and max 5, the stay is 3, 4 or 5 days.
        remainOnMapDaysLeft = UnityEngine.Random.Range(minMaxDays.x, minMaxDays.y + 1);
    }

    /// <summary>
    /// Runs before destruction. It removes the herd from the free-herd pool and queues every member
    /// animal for destruction as well.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
        AnimalManager.instance.freeHerds[animalName].Remove(this);

        // Iterates a copy, so the loop stays valid if marking a member changes animalMembers.
        foreach (var animalMember in new List<WorldAnimal>(animalMembers))
            AnimalManager.instance.worldAnimalDB.MarkItemToBeDestroyed(animalMember);
    }

    /// <summary>
    /// Final teardown. It releases the feeder, unsubscribes from all three tick events and notifies
    /// listeners that the herd is gone.
    /// </summary>
    public void OnDestroyDBItem()
    {
        if (assignedForesFeeder != null)
            assignedForesFeeder.LeaveFeeder();

        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);
        GameManager.instance.onMorningStartTick.RemoveListener(OnMorningTick);


        AnimalManager.instance.OnHerdRemoved.Invoke(this);
    }

    /// <summary>
    /// Returns the internal list itself, not a copy, so changes made by callers change the herd.
    /// </summary>
    public List<WorldAnimal> GetAnimals()
    {
        return animalMembers;
    }

    public List<ActiveAnimal> GetActiveAnimals()
    {
        return activeAnimalMembers;
    }

    /// <summary>
    /// Builds a new list containing the shared non-zone targetables, so callers can change the
    /// result without touching the herd.
    /// </summary>
    public List<IAITargetable> GetOwnedZonesTargetables()
    {
        List<IAITargetable> ownedTargetables = new List<IAITargetable>();
        ownedTargetables.AddRange(nonZoneTargetables);
        return ownedTargetables;
    }

    /// <summary>
    /// Adds the targetable only if it is not already present, and pushes it to every active member.
    /// It returns false for duplicates, so callers can tell whether anything changed.
    /// </summary>
    public bool AddNonZoneTargetable(IAITargetable targetable)
    {
        if (nonZoneTargetables.Contains(targetable) == false)
        {
            nonZoneTargetables.Add(targetable);

            foreach (var activeAnimal in activeAnimalMembers)
                activeAnimal.AddTargetable(targetable, null);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes the targetable and pulls it from every active member. It returns false when the
    /// targetable was never shared.
    /// </summary>
    public bool RemoveNonZoneTargetable(IAITargetable targetable)
    {
        if (nonZoneTargetables.Contains(targetable))
        {
            nonZoneTargetables.Remove(targetable);

            foreach (var activeAnimal in activeAnimalMembers)
                activeAnimal.RemoveTargetable(targetable, null);

            return true;
        }

        return false;
    }

    public void RemoveAITargetablesToAgentType(ActiveAnimal activeAnimal)
    {
        foreach (IAITargetable ownedTargetable in nonZoneTargetables)
            activeAnimal.RemoveTargetable(ownedTargetable, null);
    }

    public void AddAITargetablesToAnimal(ActiveAnimal activeAnimal)
    {
        foreach (IAITargetable ownedTargetable in nonZoneTargetables)
            activeAnimal.AddTargetable(ownedTargetable, null);
    }

    /// <summary>
    /// Leave and relocation checks run before the hunt countdown on every minute tick.
    /// </summary>
    private void OnMinuteTick(uint minute, uint deltaMinutes)
    {
        CheckForLeavingAndRelocation(deltaMinutes);
        TacticalHuntMinuteTick(minute, deltaMinutes);
    }

    /// <summary>
    /// Should the herd leave because they are leaving the map?
    /// </summary>
    /// <returns></returns>
    private bool WantsToLeaveBySeason(uint deltaMinutes)
    {
        uint worldTimeNow = GameManager.instance.GetWorldTime();

        SeasonName activeSeasons = AnimalManager.instance.GetAnimalAsset(animalName).GetActiveSeasons();
        SeasonName seasonNow = GameManager.instance.GetCurrentSeasonName();
        SeasonName nextSeason = Utils.GetNextSeasonName(seasonNow);

        // A fraction of season length. For example, 0.75 of a 20-day season gives 15 days.
        float daysToLeave = AnimalManager.instance.animalData.leaveDayPercentageOfSeason * WorldTime.daysInSeason;

        uint dayOfSeason = WorldTime.GetDayOfSeasonIndex(worldTimeNow);

        bool wantsToLeave = false;
        if ((seasonNow & activeSeasons) == 0) // we no longer are in a season where the herd is active
        {
            if(dayOfSeason >= daysToLeave)
            {
                wantsToLeave = true;
            }
            else
            {
                // Calculate the probability of leaving at least once in the remaining days a good idea
                float hourlyProbability = 1.0f / ((daysToLeave - dayOfSeason) * 24 * 60);

                // Adjust the probability for the minutes that have passed
                float adjustedProbability = Mathf.Pow(1 - hourlyProbability, deltaMinutes);

                float randomValue = UnityEngine.Random.value;

                // Use a random roll to determine if the herd should leave
                if (randomValue >= adjustedProbability)
                    wantsToLeave = true;
            }
        }
        else if((nextSeason & activeSeasons) == 0 && WorldTime.daysInSeason - dayOfSeason < daysToLeave) // we are in the last stages of this season and the next season animal is starting to spawn, increase chance to leave
        {
            // Past the point where (next season inactive) and (days left in season < daysToLeave),
            // this counts days until the deadline 2*daysToLeave - daysInSeason. Example:
            // daysInSeason 20, daysToLeave 15 gives deadline day 10; on day 7 that leaves 3 days,
            // so the chance is 1/3 per day.
            float daysLeftUntilLeaving = (daysToLeave + daysToLeave - WorldTime.daysInSeason) - dayOfSeason;

            // Calculate the probability of leaving at least once in the remaining days a good idea
            float hourlyProbability = daysLeftUntilLeaving > 0 ? 1.0f / (daysLeftUntilLeaving * 24 * 60) : 1.0f;

            // Adjust the probability for the minutes that have passed
            float adjustedProbability = Mathf.Pow(1 - hourlyProbability, deltaMinutes);

            float randomValue = UnityEngine.Random.value;

            // Use a random roll to determine if the herd should leave
            if (randomValue >= adjustedProbability)
                wantsToLeave = true;
        }

        return wantsToLeave;
    }

    /// <summary>
    /// Checks run in priority order: season first, then the share of starving members, then the
    /// relocation timers. Whatever the path, a leave decision ends in TryLeaving, which also
    /// retries on later ticks if no route was found before.
    /// </summary>
    private void CheckForLeavingAndRelocation(uint deltaMinutes)
    {
        // A herd already heading for the map edge makes no further decisions.
        if (herdPositionIsLeaving)
            return;

        // Check stateful conditions
        if (wantsToLeave == false)
        {
            if (WantsToLeaveBySeason(deltaMinutes))
                wantsToLeave = true;
            else
            {
                int animalsCrossedRelocationLevel = 0;
                int animalsCrossedLeaveLevel = 0;

                foreach (var activeAnimal in activeAnimalMembers)
                {
                    if (activeAnimal.AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() >= ((Needs.EatNeedAnimalDefinition)activeAnimal.AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition()).hungryRelocateThreshold.percentage)
                        animalsCrossedRelocationLevel++;

                    if (activeAnimal.AIAgent.needs[Needs.AgentNeedName.Eat].GetValue() >= ((Needs.EatNeedAnimalDefinition)activeAnimal.AIAgent.needs[Needs.AgentNeedName.Eat].GetNeedDefinition()).hungryLeaveThreshold.percentage)
                        animalsCrossedLeaveLevel++;
                }

                // With no active members this divides zero by zero, which gives NaN. Every
                // comparison with NaN is false, so only the stay-time timer can then cause a
                // relocation.
                float percentageOfHerdWantsToRelocate = (float)animalsCrossedRelocationLevel / activeAnimalMembers.Count;
                float percentageOfHerdWantsToLeave = (float)animalsCrossedLeaveLevel / activeAnimalMembers.Count;

                if (percentageOfHerdWantsToLeave >= AnimalManager.instance.animalData.minHerdPercentageAtHungerThresholdForAction)
                    wantsToLeave = true;
                else
                {
                    uint worldTimeNow = GameManager.instance.GetWorldTime();

                    // A biome value above 0.7 counts as good and allows the longer stay time.
                    int stayTime = GetCurrentBiomValue() > 0.7f ? AnimalManager.instance.animalData.maxTimeTOStayInGoodBiomeMinutes : AnimalManager.instance.animalData.maxTimeToStayInBadBiomeMinutes;

                    // Because && binds tighter than ||, this reads: (enough hungry members and the
                    // minimum gap since the last relocation) or the stay time has run out. The
                    // timestamp is updated before the search starts, even if that search later
                    // fails.
                    if (percentageOfHerdWantsToRelocate >= AnimalManager.instance.animalData.minHerdPercentageAtHungerThresholdForAction && worldTimeNow >= lastRelocationTimestamp + AnimalManager.instance.animalData.minTimeForRelocationMinutes * WorldTime.ticksPerMinute || worldTimeNow >= lastRelocationTimestamp + stayTime * WorldTime.ticksPerMinute)
                    {
                        lastRelocationTimestamp = worldTimeNow;
                        TryRelocation();
                    }
                }
            }
        }

        if (wantsToLeave)
            TryLeaving();
    }

    /// <summary>
    /// Scores the herd's current low-resolution cell with the same functions used to rank
    /// relocation cells, so the good-biome test matches relocation scoring.
    /// </summary>
    private float GetCurrentBiomValue()
    {
        AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
        TerrainTypeName preferredBiome = animalAsset.preferredBiome;
        LowResGrid biomGrid = WorldManager.instance.biomGrids[preferredBiome];
        LowResGrid settlementGrid = WorldManager.instance.settlementGrid;
        LowResGridWithTargets<ActiveAnimal> herbivoreGrid = WorldManager.instance.herbivoreGrid;
        LowResGridWithTargets<ActiveAnimal> carnivoreGrid = WorldManager.instance.carnivoreGrid;
        LowResGridWithTargets<ActiveNPC> npcGrid = WorldManager.instance.allNPCGrid;

        int resolution = AnimalManager.instance.animalData.animalLowResGridScaleFactor;

        Vector3Int checkPosition = herdPosition;

        // Integer division maps tiles to low-resolution cells. With resolution 8, tile (37,20)
        // falls in cell (4,2).
        Vector2Int cellID = new Vector2Int(checkPosition.x / resolution, checkPosition.y / resolution);

        if (animalAsset.carnivore)
            return AnimalManager.CalculateRelocationCellValueForCarnivore(cellID, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid);

        return AnimalManager.CalculateRelocationCellValueForHerbivore(cellID, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid);
    }

    public bool ShouldLeaveMap()
    {
        return herdPositionIsLeaving;
    }

    public void SetForestFeeder(StructureBehavior.ForestFeederBehavior forestFeederBehavior)
    {
        assignedForesFeeder = forestFeederBehavior;
    }

    /// <summary>
    /// Counts herbivores within the search radius of herdPosition. The cell range covers a bounding
    /// square clamped to the grid, and an exact squared-distance test against each animal's world
    /// position then filters it to a circle.
    /// </summary>
    private int GetTacticalTargetsAmount()
    {
        Vector3Int herdPos = herdPosition;
        LowResGridWithTargets<ActiveAnimal> grid = WorldManager.instance.herbivoreGrid;
        int resolution = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        float searchRadius = AnimalManager.instance.animalData.tacticalHuntingSearchDistance;
        float sqrSearchRadius = searchRadius * searchRadius;

        // Calculate the search area in grid cells
        int gridWidth = grid.grid.GetLength(0);
        int gridHeight = grid.grid.GetLength(1);

        Vector2Int minCell = new Vector2Int(
            x: (int)Mathf.Clamp((herdPos.x - searchRadius) / resolution, 0, gridWidth - 1),
            y: (int)Mathf.Clamp((herdPos.y - searchRadius) / resolution, 0, gridHeight - 1)
        );

        Vector2Int maxCell = new Vector2Int(
            x: (int)Mathf.Clamp((herdPos.x + searchRadius) / resolution, 0, gridWidth - 1),
            y: (int)Mathf.Clamp((herdPos.y + searchRadius) / resolution, 0, gridHeight - 1)
        );

        int count = 0;
        for (int x = minCell.x; x <= maxCell.x; x++)
            for (int y = minCell.y; y <= maxCell.y; y++)
            {
                Vector3Int cell = new Vector3Int(x, y, 0);
                foreach (var activeAnimal in grid.GetTargets(cell))
                {
                    if ((activeAnimal.AIAgent.transform.position - herdPos).sqrMagnitude < sqrSearchRadius)
                    {
                        count++;
                    }
                }
            }

        return count;
    }

    /// <summary>
    /// Collects the same animals that GetTacticalTargetsAmount counts, then orders them so wild
    /// animals come first and nearer ones come first within each group.
    /// </summary>
    private List<ActiveAnimal> GetTacticalTargets()
    {
        Vector3Int herdPos = herdPosition;
        LowResGridWithTargets<ActiveAnimal> grid = WorldManager.instance.herbivoreGrid;
        int resolution = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        float searchRadius = AnimalManager.instance.animalData.tacticalHuntingSearchDistance;
        float sqrSearchRadius = searchRadius * searchRadius;

        // Calculate the search area in grid cells
        int gridWidth = grid.grid.GetLength(0);
        int gridHeight = grid.grid.GetLength(1);

        Vector2Int minCell = new Vector2Int(
            x: (int)Mathf.Clamp((herdPos.x - searchRadius) / resolution, 0, gridWidth - 1),
            y: (int)Mathf.Clamp((herdPos.y - searchRadius) / resolution, 0, gridHeight - 1)
        );

        Vector2Int maxCell = new Vector2Int(
            x: (int)Mathf.Clamp((herdPos.x + searchRadius) / resolution, 0, gridWidth - 1),
            y: (int)Mathf.Clamp((herdPos.y + searchRadius) / resolution, 0, gridHeight - 1)
        );

        List<ActiveAnimal> targets = new List<ActiveAnimal>();
        for (int x = minCell.x; x <= maxCell.x; x++)
            for (int y = minCell.y; y <= maxCell.y; y++)
            {
                Vector3Int cell = new Vector3Int(x, y, 0);
                foreach (var activeAnimal in grid.GetTargets(cell))
                {
                    if ((activeAnimal.AIAgent.transform.position - herdPos).sqrMagnitude < sqrSearchRadius)
                    {
                        targets.Add(activeAnimal);
                    }
                }
            }

        targets.Sort((animalA, animalB) =>
        {
            bool animalA_IsWild = animalA.IsWild();
            bool animalB_IsWild = animalB.IsWild();

            if (animalA_IsWild!=animalB_IsWild)
            {
                return animalA_IsWild ? -1 : 1;
            }
            else
            {
                // This tie-break uses grid positions, whereas the radius filter above uses
                // transform positions.
                int distanceA = (animalA.GetPosInGrid() - herdPos).sqrMagnitude;
                int distanceB = (animalB.GetPosInGrid() - herdPos).sqrMagnitude;

                if (distanceA == distanceB)
                {
                    return 0;
                }

                return distanceA - distanceB;
            }
        });

        return targets;
    }

    /// <summary>
    /// Considers active members with the largest birthTime first and marks up to memberCount of
    /// them. A candidate is skipped, not replaced, if its health is not above the hunting minimum,
    /// so fewer hunters than requested may be marked.
    /// </summary>
    private void MarkTacticalHunters(int memberCount)
    {
        List<ActiveAnimal> sortedAnimals = new List<ActiveAnimal>(activeAnimalMembers);

        // Sort sortedAnimals by age
        sortedAnimals.Sort((animalA, animalB) =>
        {
            if (animalA.baseAnimal.birthTime == animalB.baseAnimal.birthTime)
            {
                return 0;
            }

            // Sort in reverse order
            return animalA.baseAnimal.birthTime > animalB.baseAnimal.birthTime ? -1 : 1;
        });

        for (int i = 0, count = Mathf.Min(sortedAnimals.Count, memberCount); i < count; i++)
        {
            if (sortedAnimals[i].AIAgent.GetCurrentHealthPercentage() > AnimalManager.instance.animalData.minimumHealthForHuntingIfNotDesperate)
                sortedAnimals[i].MarkAsTacticalHunter();
        }
    }

    /// <summary>
    /// The hunter list is shuffled, so the order in which hunters are paired with targets varies
    /// between hunts.
    /// </summary>
    private List<ActiveAnimal> GetTacticalHunters()
    {
        List<ActiveAnimal> tacticalHunters = new List<ActiveAnimal>();

        foreach (var activeAnimal in activeAnimalMembers)
        {
            if (activeAnimal.IsTacticalHunter())
                tacticalHunters.Add(activeAnimal);
        }

        Utils.RandomizeList(tacticalHunters);

        return tacticalHunters;
    }

    /// <summary>
    /// The hour-18 test also catches tick gaps that skip over 18. For hour 20 with 3 hours passed,
    /// 20 - 3 = 17 is below 18, so the check still fires once.
    /// </summary>
    private void OnHourTick(uint hour , uint hoursPassed)
    {
        // Should a tactical hunt start?
        // we are doing it this way since we want to check it around the hour 18. 
        // The time it actually runs is randomized in OnMinuteTick
        if (AnimalManager.instance.GetAnimalAsset(animalName).tacticalHunter && ((hour == 18) || (hour > 18 && (int)hour - (int)hoursPassed < 18)))
        {
            if (MathUtils.RollChance(AnimalManager.instance.animalData.herdTacticalHuntingDayChance))
            {
                int targetsAmount = GetTacticalTargetsAmount();


                if (targetsAmount == 0)
                    return;

                // mark tactical hunters
                MarkTacticalHunters(targetsAmount * 2);

                // set how long until the animals start their tactic
                minutesToTacticalHuntBegins = UnityEngine.Random.Range(5 * 60, 10 * 60);
            }
        }
    }

    /// <summary>
    /// Subtracts all days passed since the last tick, so a multi-day skip can end the stay in one
    /// step.
    /// </summary>
    private void OnMorningTick(uint day, uint deltaDays)
    {
        remainOnMapDaysLeft -= (int)deltaDays;

        if(remainOnMapDaysLeft <= 0)
        {
            wantsToLeave = true;
            TryLeaving();
        }
    }

    /// <summary>
    /// Only tactical-hunter species count down. Target assignment runs once, on the tick that
    /// brings the countdown to zero or below.
    /// </summary>
    private void TacticalHuntMinuteTick(uint minute, uint deltaMinutes)
    {
        if (AnimalManager.instance.GetAnimalAsset(animalName).tacticalHunter == false)
            return;

        if (minutesToTacticalHuntBegins > 0)
        {
            minutesToTacticalHuntBegins -= (int)deltaMinutes;

            if (minutesToTacticalHuntBegins <= 0)
            {
                List<ActiveAnimal> targets = GetTacticalTargets();
                List<ActiveAnimal> targetHunters = GetTacticalHunters();

                // Pairs hunters with targets in sorted target order, at most two per target,
                // taking each hunter from the front of the shuffled list. With 3 targets and 5
                // hunters, the first two targets get two hunters each and the third gets one.
                for (int i = 0; i < targets.Count; i++)
                {
                    for (int j = 0, count = Mathf.Min(2, targetHunters.Count); j < count; j++)
                    {
                        targetHunters[0].AIAgent.SetFightingTarget(targets[i].AIAgent, true);
                        targetHunters[0].MarkAsAssignedTacticalTarget();
                        targetHunters.RemoveAt(0);
                    }

                    if (targetHunters.Count == 0)
                        break;
                }

                // Hunters left over after every target is covered lose their tactical marking.
                for (int i = 0; i < targetHunters.Count; i++)
                    targetHunters[i].RemoveTactical();

            }
        }
    }

    /// <summary>
    /// Tries one pathfinding pattern when scared and two when calm. The looser fence-passing
    /// pattern runs only if the stricter one found nothing. Clearing movementRoutine at the end
    /// lets the next TryRelocation or TryLeaving start.
    /// </summary>
    private System.Collections.IEnumerator TryRelocationRoutine()
    {
        foundNewHerdPosition = false;

        // Scared by villagers: try for door travel
        if (wasScaredAwayByVillager)
        {
            yield return TryRelocateWithPathfindingType(PathfindingPattern.PassAllDoorsFencesAnimal);
        }
        // chill: try without doors first, then with doors
        else
        {
            yield return TryRelocateWithPathfindingType(PathfindingPattern.NoPassDoorsAnimal);

            if (foundNewHerdPosition == false)
                yield return TryRelocateWithPathfindingType(PathfindingPattern.PassAllFencesAnimal);
        }
        movementRoutine = null;
    }

    /// <summary>
    /// Same two-stage pattern choice as relocation, but it searches for map-edge exits.
    /// </summary>
    private System.Collections.IEnumerator TryLeaveRoutine()
    {
        foundNewHerdPosition = false;

        // Scared by villagers: try for door travel
        if (wasScaredAwayByVillager)
        {
            yield return TryLeaveWithPathfindingType(PathfindingPattern.PassAllDoorsFencesAnimal);
        }
        // chill: try without doors first, then with doors
        else
        {
            yield return TryLeaveWithPathfindingType(PathfindingPattern.NoPassDoorsAnimal);

            if (foundNewHerdPosition == false)
                yield return TryLeaveWithPathfindingType(PathfindingPattern.PassAllFencesAnimal);
        }
        movementRoutine = null;
    }

    /// <summary>
    /// A tile counts as valid only if it lies inside the map, is animal-walkable, and holds either
    /// no structure or one whose asset is animalNeutral.
    /// </summary>
    private bool IsValidHerdWalkToPosition(Vector3Int testPosition)
    {
        if (WorldManager.IsWithinMapBoundaries(testPosition) && WorldManager.instance.mapData[testPosition.x, testPosition.y].IsAnimalWalkable())
        {
            var structure = WorldManager.instance.mapData[testPosition.x, testPosition.y].structure;
            if (structure == null || structure.GetStructureAsset().animalNeutral)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Moving the herd target clears each member's failed-move state so members try again toward
    /// the new spot. Scared herds also break members out of GLoseBoredom plans.
    /// </summary>
    private void SetHerdPosition(Vector3Int newPosition)
    {
        herdPosition = newPosition;

        foreach (var animalMember in activeAnimalMembers)
        {
            animalMember.ClearFailedMoveToHerdPosition();

            if (wasScaredAwayByVillager && animalMember.AIAgent.currentGoal is GLoseBoredom)
                    animalMember.AIAgent.InterruptCurrentPlan();
        }
    }

    /// <summary>
    /// Releases the current feeder, then tries feeders in order of distance within the maximum
    /// range. It skips feeders that are reserved or empty. It reserves one before testing a path to
    /// it, and on failure releases whatever feeder assignedForesFeeder holds before moving on.
    /// </summary>
    private System.Collections.IEnumerator TryRelocateToForestFeeder(Vector3Int checkPosition, int maxDistanceForRelocation, PathfindingPattern pathfindingMap)
    {
        if (assignedForesFeeder != null)
            assignedForesFeeder.LeaveFeeder();

        List<IAITargetable> sortedFeeders = AIActivity.SortTargetsByDistance(new List<IAITargetable>(WorldManager.instance.forestFeeders), checkPosition, maxDistanceForRelocation);

        foreach (var feedersStructure in sortedFeeders)
        {
            var feeder = ((Structure)feedersStructure).GetStructureBehavior() as StructureBehavior.ForestFeederBehavior;
            if (feeder.ReservedByHerd() || feeder.HaveFood() == false)
                continue;

            feeder.ReserveFeeder(this);
            // Check if there is a path to the assigned position

            Vector3Int testPos = ((Structure)feedersStructure).GetPosInGrid();

            List<Vector3Int> path = null;
            // When FindPath returns no request set, the path is read at once. Otherwise the
            // routine waits one frame at a time until all of its requests have left the
            // pathfinder's queue.
            HashSet<FindPathRequest> requests = WorldManager.instance.pathFinderScript.FindPath(checkPosition, testPos, pathfindingMap, null, GuardAwarenessIntensity.None);

            if (requests == null)
            {
                path = WorldManager.instance.pathFinderScript.TryToGetPath(checkPosition, testPos, pathfindingMap, out Tuple<PathfindingMapType, int> mapAndLength1);
            }
            else
            {
                do
                {
                    yield return 0;
                } while (!WorldManager.instance.pathFinderScript.AllPathRequestsAreOutOfQueue(requests));

                path = WorldManager.instance.pathFinderScript.TryToGetPath(checkPosition, testPos, pathfindingMap, out Tuple<PathfindingMapType, int> mapAndLength1);
            }
            
            if (path != null)
            {
                SetHerdPosition(((Structure)feedersStructure).GetPosInGrid());

                foundNewHerdPosition = true;
                break;
            }
            else
            {
                if (assignedForesFeeder != null)
                    assignedForesFeeder.LeaveFeeder();
            }
        }
    }

    /// <summary>
    /// Picks one cell at random, weighted by cell value. It then tests a single random tile inside
    /// that cell and gives up on the first failure, so each call makes at most one path attempt.
    /// </summary>
    private System.Collections.IEnumerator TryRelocateToCell(Vector3Int checkPosition, List<AnimalManager.RelocationCell> relocationCells, int resolution, Vector2Int minMaxDistanceForRelocation, PathfindingPattern pathfindingMap)
    {
        float biomTotal = 0;

        foreach (var cell in relocationCells)
            biomTotal += cell.value;

        // This is a cumulative-weight draw. With cell values 1, 3 and 6 and r = 2.5, the running
        // totals are 1, then 4, so the second cell is picked.
        float r = UnityEngine.Random.Range(0, biomTotal);

        biomTotal = 0;
        foreach (var cell in relocationCells)
        {
            biomTotal += cell.value;

            if (r <= biomTotal)
            {
                var cellID = cell.cellID;
                // Picks a random tile within the chosen low-resolution cell.
                Vector3Int testPos = new Vector3Int(cellID.x * resolution + UnityEngine.Random.Range(0, resolution), cellID.y * resolution + UnityEngine.Random.Range(0, resolution), 0);
                float distanceToTestPos = (testPos - checkPosition).magnitude;

                // too close or too far
                if (distanceToTestPos < minMaxDistanceForRelocation.x || distanceToTestPos > minMaxDistanceForRelocation.y)
                    break;

                // Check that it's a valid spot for the herd to be in
                if (IsValidHerdWalkToPosition(testPos) == false)
                    break;

                List<Vector3Int> path = null;
                HashSet<FindPathRequest> requests = WorldManager.instance.pathFinderScript.FindPath(checkPosition, testPos, pathfindingMap, null, GuardAwarenessIntensity.None);

                if (requests == null)
                {
                    path = WorldManager.instance.pathFinderScript.TryToGetPath(checkPosition, testPos, pathfindingMap, out Tuple<PathfindingMapType, int> mapAndLength1);
                }
                else
                {
                    do
                    {
                        yield return 0;
                    } while (!WorldManager.instance.pathFinderScript.AllPathRequestsAreOutOfQueue(requests));

                    path = WorldManager.instance.pathFinderScript.TryToGetPath(checkPosition, testPos, pathfindingMap, out Tuple<PathfindingMapType, int> mapAndLength1);
                }

                if (path == null)
                {
                    break;
                }

                SetHerdPosition(testPos);
                foundNewHerdPosition = true;
                break;
            }
        }
    }

    /// <summary>
    /// Searches from herdPosition first, then from each active member's position in turn. Each
    /// origin gets a feeder attempt for herbivores and then several weighted cell draws, and the
    /// search stops trying once foundNewHerdPosition is set.
    /// </summary>
    private IEnumerator TryRelocateWithPathfindingType(PathfindingPattern pathfindingMap)
    {
        AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);

        Vector2Int minMaxDistanceForRelocation = AnimalManager.instance.animalData.minMaxDistanceForRelocation;

        var preferredBiome = animalAsset.preferredBiome;

        LowResGrid biomGrid = WorldManager.instance.biomGrids[preferredBiome];
        LowResGrid settlementGrid = WorldManager.instance.settlementGrid;
        LowResGridWithTargets<ActiveAnimal> herbivoreGrid = WorldManager.instance.herbivoreGrid;
        LowResGridWithTargets<ActiveAnimal> carnivoreGrid = WorldManager.instance.carnivoreGrid;
        LowResGridWithTargets<ActiveNPC> npcGrid = WorldManager.instance.allNPCGrid;

        int resolution = AnimalManager.instance.animalData.animalLowResGridScaleFactor;

        int maxValX = biomGrid.grid.GetLength(0);
        int maxValY = biomGrid.grid.GetLength(1);

        Vector3Int checkPosition = herdPosition;

        // Starting at -1 makes the first pass use herdPosition. Each later pass uses the next
        // member's grid position.
        int animalIndex = -1;

        while (animalIndex < activeAnimalMembers.Count)
        {
            if (animalIndex >= 0)
                checkPosition = activeAnimalMembers[animalIndex].GetPosInGrid();

            animalIndex++;

            if (animalAsset.carnivore == false)
            {
                yield return TryRelocateToForestFeeder(checkPosition, minMaxDistanceForRelocation.y, pathfindingMap);

                if (foundNewHerdPosition)
                    break;
            }

            List<AnimalManager.RelocationCell> relocationCells = new List<AnimalManager.RelocationCell>();

            if (animalAsset.carnivore)
            {
                GridUtils.GetAllCellsWithinDistance(checkPosition, minMaxDistanceForRelocation, resolution, maxValX, maxValY, (cellID) =>
                {
                    var relocationCell = new AnimalManager.RelocationCell() { cellID = cellID, value = AnimalManager.CalculateRelocationCellValueForCarnivore(cellID, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) };

                    relocationCells.Add(relocationCell);
                });
            }
            else
            {
                GridUtils.GetAllCellsWithinDistance(checkPosition, minMaxDistanceForRelocation, resolution, maxValX, maxValY, (cellID) =>
                {
                    var relocationCell = new AnimalManager.RelocationCell() { cellID = cellID, value = AnimalManager.CalculateRelocationCellValueForHerbivore(cellID, biomGrid, settlementGrid, herbivoreGrid, carnivoreGrid, npcGrid) };

                    relocationCells.Add(relocationCell);
                });
            }


            // Sorts cells by value, lowest first, using the sign of the difference, so fractional
            // differences are not lost to truncation.
            relocationCells.Sort((cellA, cellB) =>
            {
                return cellA.value != cellB.value ? Math.Sign(cellA.value - cellB.value) : 0;
            });

            // Try moving to each of the sorted list of relocationCells

            for (int i = 0; i < AnimalManager.instance.animalData.pathfinderAttemptsPerAnimalBeforeAllowingFences && !foundNewHerdPosition; i++)
            {
                yield return TryRelocateToCell(checkPosition, relocationCells, resolution, minMaxDistanceForRelocation, pathfindingMap);

            }
        }

        // Only a successful relocation clears the scared state. A failure leaves it set, so later
        // searches keep using the door-passing pattern.
        if(foundNewHerdPosition)
        {
            // We no longer are scared by the villagers
            wasScaredAwayByVillager = false;
        }
    }

    /// <summary>
    /// Tests one random map-edge candidate per active member, starting from the first member rather
    /// than herdPosition. If every member fails, it exits without changing anything and
    /// foundNewHerdPosition stays false, which lets the caller try the next pattern.
    /// </summary>
    private System.Collections.IEnumerator TryLeaveWithPathfindingType(PathfindingPattern pathfindingPattern)
    {
        int maxValX = WorldManager.instance.worldColumns;
        int maxValY = WorldManager.instance.worldRows;

        Vector3Int checkPosition = herdPosition;
        int animalIndex = 0;

        System.Collections.Generic.List<Vector3Int> positions;
        int index;

        // For each animal individually
        // taking the home positiona
        while (true)
        {
            if (animalIndex >= activeAnimalMembers.Count)
                yield break;

            checkPosition = activeAnimalMembers[animalIndex].GetPosInGrid();

            animalIndex++;

            // Generate potential leaving positions along the world boundary

            positions = new System.Collections.Generic.List<Vector3Int>();
            // Splits each map edge into 8-tile segments and picks one random tile per segment on
            // both opposite edges. A 64-by-48 map gives 8 segments per horizontal edge and 6 per
            // vertical edge, so 28 candidates.
            int gridResolution = 8;

            int numGridsX = maxValX / gridResolution;
            int numGridsY = maxValY / gridResolution;

            // grid height along the min-max in x dir
            for (int i = 0; i < numGridsX; i++)
            {
                var possibleMinPos = new Vector3Int(i * gridResolution + UnityEngine.Random.Range(0, gridResolution), 0, 0);
                var possibleMaxPos = new Vector3Int(i * gridResolution + UnityEngine.Random.Range(0, gridResolution), maxValY - 1, 0);

                positions.Add(possibleMinPos);
                positions.Add(possibleMaxPos);
            }

            // grid height along the min-max in y dir
            for (int j = 0; j < numGridsY; j++)
            {
                var possibleMinPos = new Vector3Int(0, j * gridResolution + UnityEngine.Random.Range(0, gridResolution), 0);
                var possibleMaxPos = new Vector3Int(maxValX - 1, j * gridResolution + UnityEngine.Random.Range(0, gridResolution), 0);

                positions.Add(possibleMinPos);
                positions.Add(possibleMaxPos);
            }

            // sorting by shortest dist: The list is long so these are close anyways.
            positions.Sort((posA, posB) =>
            {
                int distA = (checkPosition - posA).sqrMagnitude;
                int distB = (checkPosition - posB).sqrMagnitude;

                if (distA == distB)
                {
                    return 0;
                }

                return distA - distB;
            });

            // Squaring a uniform random value biases the pick toward the near end of the
            // distance-sorted list. With 100 candidates and a roll of 0.5, the index is round(0.25
            // × 99) = 25.
            index = Mathf.Clamp(Mathf.RoundToInt(Mathf.Pow(UnityEngine.Random.Range(0f, 1f), 2) * (positions.Count - 1)), 0, positions.Count - 1);

            // Chose a random possible leaving location from a list of positions sorted by distance
            Vector3Int testPosition = positions[index];

            if(IsValidHerdWalkToPosition(testPosition))
            {
                List<Vector3Int> path = null;
                HashSet<FindPathRequest> requests = WorldManager.instance.pathFinderScript.FindPath(checkPosition, testPosition, pathfindingPattern, null, GuardAwarenessIntensity.None);

                if (requests == null)
                {
                    path = WorldManager.instance.pathFinderScript.TryToGetPath(checkPosition, testPosition, pathfindingPattern, out Tuple<PathfindingMapType, int> mapAndLength1);
                }
                else
                {
                    do
                    {
                        yield return 0;
                    } while (!WorldManager.instance.pathFinderScript.AllPathRequestsAreOutOfQueue(requests));

                    path = WorldManager.instance.pathFinderScript.TryToGetPath(checkPosition, testPosition, pathfindingPattern, out Tuple<PathfindingMapType, int> mapAndLength1);
                }

                if (path != null)
                    break;
            }
        }

        // Reached only by breaking out of the loop with a valid path, so index points at a
        // reachable edge tile.
        SetHerdPosition(positions[index]);

        if (assignedForesFeeder != null)
            assignedForesFeeder.LeaveFeeder();

        // Marks the herd as leaving, which stops further minute checks. It also records success
        // and clears the scared state.
        herdPositionIsLeaving = true;
        foundNewHerdPosition = true;

        // We no longer are scared by the villagers
        wasScaredAwayByVillager = false;
    }

    /// <summary>
    /// Stopping goes through WorldManager because the coroutine was started there. The handle is
    /// cleared so a new routine can start.
    /// </summary>
    private void ForceStopMovementRoutine()
    {
        if (movementRoutine != null)
        {
            WorldManager.instance.StopCoroutine(movementRoutine);
            movementRoutine = null;
        }
    }

    /// <summary>
    /// Does nothing while leaving is wanted or another movement routine is running. The coroutine
    /// runs on WorldManager because Herd is not a MonoBehaviour.
    /// </summary>
    public void TryRelocation()
    {
        if (wantsToLeave || movementRoutine != null)
            return;

        movementRoutine = WorldManager.instance.StartCoroutine(TryRelocationRoutine());
    }

    /// <summary>
    /// Wants-to-leave is recorded only when no routine is already running. Otherwise the call
    /// returns before setting it, and the minute check retries later.
    /// </summary>
    public void TryLeaving()
    {
        if (movementRoutine != null)
            return;

        wantsToLeave = true;

        movementRoutine = WorldManager.instance.StartCoroutine(TryLeaveRoutine());
    }

    /// <summary>
    /// A herd can be scared only when it is not already fleeing and the scare cooldown has passed
    /// since the last scare.
    /// </summary>
    public bool CanScareAway()
    {
        return wasScaredAwayByVillager == false && WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastScaredAwayTimestamp, AnimalManager.instance.animalData.scareAwayCooldownMinutes * WorldTime.ticksPerMinute);
    }

    /// <summary>
    /// Stops any movement already in progress so the new search starts at once with the
    /// door-passing pattern. It keeps leaving if leaving was already wanted, and relocates
    /// otherwise.
    /// </summary>
    public void ScareAway()
    {
        wasScaredAwayByVillager = true;
        lastScaredAwayTimestamp = GameManager.instance.GetWorldTime();

        ForceStopMovementRoutine();

        if (wantsToLeave)
            TryLeaving();
        else
            TryRelocation();

    }
}
