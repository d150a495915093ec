/*
 * Runs the settlement's jail and execution schedule. It tracks jail benches, prisoners, prison
 * beds, execution displays, public stages, jail zones and NPCs marked for arrest. Arrests flow
 * from OnCriminalSpotted or MarkNPCForArresting to ArrestNPC and TryAddPrisoner. Prisoners are
 * then matched greedily to the nearest bench with a free spot, and any prisoner who gets none is
 * released. Each morning tick copies the execution schedule into today's list on an execution day
 * when both officials exist, and picks a stage. The Should… queries then gate the phases of the
 * execution by hour. Saving stores object references as numeric IDs; BindSaveData resolves them,
 * and AfterLoadingFinished then prunes benches, subscribes to the morning tick and reassigns
 * prisoners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Debuffs;

/// <summary>
/// Flat save form of the manager: every reference is stored as a numeric ID, and a missing best
/// stage is stored as -1.
/// </summary>
[System.Serializable]
public class CriminalityManagerSaveData : ISerializableItem
{
    public List<int> jailBenchIDs;
    public List<int> prisonBedIDs;
    public List<int> todayScheduledPrisonersIDs;
    public List<int> executionScheduledPrisonersIDs;
    public List<int> executionDisplays;
    public List<int> publicStages;
    public int bestPublicStageID;
    public uint nextExecutionHour;
    public int todayScheduledPrisonersStartCount;
    /// <summary>
    /// Older save data may lack this list, which is why BindSaveData checks it for null.
    /// </summary>
    public List<int> npcsMarkedForArresting;
}

public class CriminalityManager : MonoBehaviour, ISerializable
{
    public CriminalityData criminalityData;

    public static CriminalityManager instance;

    private List<StructureBehavior.ChairBehavior> jailBench;
    /// <summary>
    /// Prisoners currently held; this list is not written by Serialize, and AddPrisonerFromLoading
    /// is the entry that refills it.
    /// </summary>
    private List<ActiveNPC> prisoners;
    /// <summary>
    /// Holds the prisoners due to die on the current execution day. It is filled from
    /// executionScheduledPrisoners each morning and shrinks as prisoners are freed or unscheduled.
    /// </summary>
    private List<ActiveNPC> todayScheduledPrisoners;
    /// <summary>
    /// Size of today's list at the morning tick. It stays fixed while the list shrinks, and
    /// FulfillsExecutionDayRequirements uses it to tell whether an execution was planned today at
    /// all.
    /// </summary>
    public int todayScheduledPrisonersStartCount;

    private List<ActiveNPC> executionScheduledPrisoners;

    private List<Structure> prisonBeds;
    /// <summary>
    /// Hour of day at which the execution happens; the walking and leashing phases are measured
    /// back from it.
    /// </summary>
    public uint nextExecutionHour;

    public Structure bestPublicStage;

    private List<Structure> executionDisplays;
    private List<Structure> publicStages;

    public List<AIAgent> reservedExecutionAttenders;

    private List<Zone> jailZones;

    private List<ActiveNPC> npcsMarkedForArresting;

    /// <summary>
    /// World times of the last notification of each kind; they start at 0 and only change when that
    /// notification actually fires.
    /// </summary>
    public uint insufficientExecutionDisplaysNotificationTimestamp;
    public uint noPublicStageNotificationTimestamp;
    public uint executionStartingNotificationTimestamp;
    public uint contextNotificationCooldownSeconds = 43200u;

    private void Awake()
    {
        // Unlike CorpseManager, a later Awake simply overwrites the static reference without
        // touching the previous instance.
        instance = this;

        jailBench = new List<StructureBehavior.ChairBehavior>();
        prisoners = new List<ActiveNPC>();
        prisonBeds = new List<Structure>();
        todayScheduledPrisoners = new List<ActiveNPC>();
        executionScheduledPrisoners = new List<ActiveNPC>();
        reservedExecutionAttenders = new List<AIAgent>();
        executionDisplays = new List<Structure>();
        publicStages = new List<Structure>();
        jailZones = new List<Zone>();
        npcsMarkedForArresting = new List<ActiveNPC>();
    }
    public ISerializableItem Serialize()
    {
        CriminalityManagerSaveData data = new CriminalityManagerSaveData();

        // Each reference list becomes a list of numeric IDs, in the same order, so BindSaveData
        // can rebuild the lists against the structure and NPC databases.
        data.jailBenchIDs = new List<int>();
        foreach (StructureBehavior.ChairBehavior chair in jailBench)
        {
            data.jailBenchIDs.Add(chair.GetStructure().GetNumID());
        }

        data.prisonBedIDs = new List<int>();
        foreach (Structure bed in prisonBeds)
        {
            data.prisonBedIDs.Add(bed.GetNumID());

        }

        data.executionScheduledPrisonersIDs = new List<int>();
        foreach (ActiveNPC prisoner in executionScheduledPrisoners)
        {
            data.executionScheduledPrisonersIDs.Add(prisoner.GetNumID());
        }
        data.todayScheduledPrisonersIDs = new List<int>();
        foreach (ActiveNPC prisoner in todayScheduledPrisoners)
        {
            data.todayScheduledPrisonersIDs.Add(prisoner.GetNumID());
        }
        data.executionDisplays = new List<int>();
        foreach (Structure structure in executionDisplays)
        {
            data.executionDisplays.Add(structure.GetNumID());
        }
        data.publicStages = new List<int>();
        foreach (Structure structure in publicStages)
        {
            data.publicStages.Add(structure.GetNumID());
        }
        // -1 marks "no best stage"; BindSaveData only looks up positive IDs.
        data.bestPublicStageID = bestPublicStage != null ? bestPublicStage.GetNumID() : -1;

        data.nextExecutionHour = nextExecutionHour;
        data.todayScheduledPrisonersStartCount = todayScheduledPrisonersStartCount;

        data.npcsMarkedForArresting = new List<int>();
        foreach (ActiveNPC npc in npcsMarkedForArresting)
        {
            data.npcsMarkedForArresting.Add(npc.GetNumID());
        }

        return data;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // Only plain values are restored here. Object references wait for BindSaveData, which
        // looks them up by ID.
        CriminalityManagerSaveData data = (CriminalityManagerSaveData)saveData;
        nextExecutionHour = data.nextExecutionHour;
        todayScheduledPrisonersStartCount = data.todayScheduledPrisonersStartCount;
        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        CriminalityManagerSaveData saveDataT = (CriminalityManagerSaveData)saveData;
        // Each ID is resolved through BuildManager's structure DB or NPCManager's NPC DB, and IDs
        // that resolve to null are skipped without error. The yields between blocks spread the
        // work over several steps of the loader.
        foreach (int id in saveDataT.jailBenchIDs)
        {
            // The null-conditional and the 'as' cast drop both missing structures and structures
            // whose behavior is not a chair.
            StructureBehavior.ChairBehavior chairBehavior = BuildManager.instance.structureDB.GetItemByID(id)?.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            if (chairBehavior != null)
            {
                jailBench.Add(chairBehavior);
            }
        }
        yield return 0;

        foreach (int id in saveDataT.prisonBedIDs)
        {
            Structure bed = BuildManager.instance.structureDB.GetItemByID(id);
            if (bed != null)
            {
                prisonBeds.Add(bed);
            }
        }
        yield return 0;
        foreach (int id in saveDataT.executionScheduledPrisonersIDs)
        {
            ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(id);
            if (npc != null)
            {
                executionScheduledPrisoners.Add(npc);
            }
        }
        yield return 0;
        foreach (int id in saveDataT.todayScheduledPrisonersIDs)
        {
            ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(id);
            if (npc != null)
            {
                todayScheduledPrisoners.Add(npc);
            }
        }
        yield return 0;
        foreach (int id in saveDataT.executionDisplays)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(id);
            if (structure != null)
            {
                executionDisplays.Add(structure);
            }
        }
        yield return 0;
        foreach (int id in saveDataT.publicStages)
        {
            Structure structure = BuildManager.instance.structureDB.GetItemByID(id);
            if (structure != null)
            {
                publicStages.Add(structure);
            }
        }
        yield return 0;
        // A stored -1 is not looked up, which leaves bestPublicStage unchanged.
        if (saveDataT.bestPublicStageID > 0)
        {
            bestPublicStage = BuildManager.instance.structureDB.GetItemByID(saveDataT.bestPublicStageID);
        }
        yield return 0;
        // Save data without this list restores with no NPCs marked for arrest.
        if (saveDataT.npcsMarkedForArresting != null)
        {
            foreach (int id in saveDataT.npcsMarkedForArresting)
            {
                ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(id);
                if (npc != null)
                {
                    npcsMarkedForArresting.Add(npc);
                }
            }
        }
        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        // The loop walks a copy because RemoveJailBench removes from jailBench, and changing a
        // list during foreach would throw.
        foreach (StructureBehavior.ChairBehavior chair in new List<StructureBehavior.ChairBehavior>(jailBench))
        {
            if (!chair.IsForPrison())
            {
                RemoveJailBench(chair);
            }
        }
        // Subscribing here, after loading, means the morning tick only reaches this manager once
        // the saved state has been bound.
        GameManager.instance.onMorningStartTick.AddListener(OnMorningStartTick);
        AssignPrisonersToBenches();

        // Sets the execution hour to 13 whatever value LoadSaveData restored.
        nextExecutionHour = 13u;
        yield return 0;
    }

    public void InitNewGameData()
    {
    }

    public void AddJailBench(StructureBehavior.ChairBehavior chair)
    {
        jailBench.Add(chair);
        // Adding a bench triggers reassignment so that waiting prisoners can take the new spots.
        AssignPrisonersToBenches();
    }

    public void RemoveJailBench(StructureBehavior.ChairBehavior chair)
    {
        // The chair is emptied before it leaves jailBench, so the reassignment that follows only
        // considers the remaining benches.
        chair.RemoveAllPrisoners();
        jailBench.Remove(chair);
        AssignPrisonersToBenches();
    }

    public void AddPrisonerFromLoading(ActiveNPC prisoner)
    {
        // Adds without marking the NPC as a prisoner or seeking a bench, unlike TryAddPrisoner.
        prisoners.Add(prisoner);
    }

    public void ArrestNPC(ActiveNPC npc)
    {
        // Clears the arrest mark first, so an arrested NPC is never both marked and held.
        npcsMarkedForArresting.Remove(npc);
        TryAddPrisoner(npc);
    }

    public void TryAddPrisoner(ActiveNPC prisoner)
    {
        // Returns early for an NPC already in jail, so it is never added to prisoners twice.
        if (prisoner.IsInJail()) { return; }
        prisoner.MarkAsPrisoner(true);
        prisoners.Add(prisoner);
        AssignPrisonersToBenches();

        // AssignPrisonersToBenches unmarks and drops any prisoner it cannot seat, so this second
        // check only passes when a bench spot was actually found.
        if (prisoner.IsInJail())
        {
            prisoner.MarkWasAddedToPrisonSuccessfully();
        }
    }

    private void UnmarkAndRemovePrisonerFromCollections(ActiveNPC prisoner)
    {
        prisoner.MarkAsPrisoner(false);
        prisoners.Remove(prisoner);
        executionScheduledPrisoners.Remove(prisoner);
        todayScheduledPrisoners.Remove(prisoner);
    }

    public void FreeFromJail(ActiveNPC prisoner)
    {
        // The NPC leaves all lists and its bench before the reassignment, so the freed spot can go
        // to a waiting prisoner.
        UnmarkAndRemovePrisonerFromCollections(prisoner);
        prisoner.GetAssignedJailBench()?.RemovePrisoner(prisoner);
        AssignPrisonersToBenches();
    }

    public List<ActiveNPC> GetPrisoners()
    {
        // Returns the live list, so changes by the caller alter the manager's state.
        return prisoners;
    }

    /// <summary>
    /// Greedy nearest-first matching. Every pair of a benchless prisoner and a bench with space is
    /// built, the pairs are sorted by squared distance, and each pair is taken when its prisoner is
    /// still unseated and its bench still has room. For example, with prisoners A and B, one bench
    /// X with a single spot, A–X at 4 and B–X at 9: A gets X, and B is released and reported.
    /// </summary>
    private void AssignPrisonersToBenches()
    {
        List<ActiveNPC> prisonersWithoutBench = new List<ActiveNPC>();
        foreach (ActiveNPC prisoner in prisoners)
        {
            if (!prisoner.HasJailBench())
            {
                prisonersWithoutBench.Add(prisoner);
            }
        }

        List<StructureBehavior.ChairBehavior> availableBenches = new List<StructureBehavior.ChairBehavior>(jailBench.Count);
        foreach (StructureBehavior.ChairBehavior bench in jailBench)
        {
            if (bench.HasPrisonerSpotLeft())
            {
                availableBenches.Add(bench);
            }
        }

        // The capacity is sized from all prisoners, not only the benchless ones, so it is an upper
        // bound.
        List<JailBenchSortData> sortList = new List<JailBenchSortData>(prisoners.Count * availableBenches.Count);
        foreach (ActiveNPC prisoner in prisonersWithoutBench)
        {
            Vector3Int prisonerPos = prisoner.GetPosInGrid();
            foreach (StructureBehavior.ChairBehavior bench in availableBenches)
            {
                int sqrDist = (prisonerPos - bench.GetStructure().GetPosInGrid()).sqrMagnitude;
                sortList.Add(new JailBenchSortData()
                {
                    sqrDist = sqrDist,
                    bench = bench,
                    prisoner = prisoner,
                });
            }
        }

        HashSet<ActiveNPC> assignedToBenchPrisoners = new HashSet<ActiveNPC>();
        // List.Sort is not stable, so pairs at equal distance can be tried in any order.
        sortList.Sort((JailBenchSortData dataA, JailBenchSortData dataB) =>
        {
            return dataA.sqrDist - dataB.sqrDist;
        });
        foreach (JailBenchSortData data in sortList)
        {
            if (!assignedToBenchPrisoners.Contains(data.prisoner))
            {
                // The spot is checked again because earlier, closer pairs may have filled this
                // bench during the same pass.
                if (data.bench.HasPrisonerSpotLeft())
                {
                    data.bench.AddPrisoner(data.prisoner);
                    assignedToBenchPrisoners.Add(data.prisoner);
                }
            }
        }

        List<INotificationTarget> prisonersWithoutJailBench = new List<INotificationTarget>();
        foreach (ActiveNPC prisoner in prisonersWithoutBench)
        {
            if (!assignedToBenchPrisoners.Contains(prisoner))
            {
                prisonersWithoutJailBench.Add(prisoner);
                // A prisoner with no bench is fully released, losing the prisoner mark and any
                // execution schedule. All such prisoners are reported together in one
                // notification.
                UnmarkAndRemovePrisonerFromCollections(prisoner);
            }
        }
        if (prisonersWithoutJailBench.Count > 0)
        {
            NotificationManager.instance.TriggerNotification(NotificationName.NoJailAvailable, NotificationContextTypeName.Default, null, prisonersWithoutJailBench);
        }
    }

    /// <summary>
    /// One candidate pairing of a prisoner with a bench, ranked by squared grid distance.
    /// </summary>
    public struct JailBenchSortData
    {
        public ActiveNPC prisoner;
        public StructureBehavior.ChairBehavior bench;
        public int sqrDist;
    }

    public bool IsScheduledForExecution(ActiveNPC activeNpc)
    {
        return executionScheduledPrisoners.Contains(activeNpc);
    }

    public bool IsScheduledForExecutionToday(ActiveNPC npc)
    {
        return todayScheduledPrisoners.Contains(npc);
    }

    public void ScheduleForExecution(ActiveNPC activeNpc)
    {
        // Scheduling the same NPC twice is a no-op, and the NPC is told only when its state really
        // changes.
        if (!executionScheduledPrisoners.Contains(activeNpc))
        {
            executionScheduledPrisoners.Add(activeNpc);
            activeNpc.OnScheduledForExecutionChanged(true);
        }
    }

    public void SetNextExecutionHour(uint nextExecutionHour)
    {
        this.nextExecutionHour = nextExecutionHour;
    }

    public void RemoveScheduleForExecution(ActiveNPC activeNpc)
    {
        // Both lists are always updated: the NPC is removed from executionScheduledPrisoners and
        // from todayScheduledPrisoners.
        if (executionScheduledPrisoners.Remove(activeNpc) | todayScheduledPrisoners.Remove(activeNpc))
        {
            // The callback fires only if at least one of the lists held the NPC.
            activeNpc.OnScheduledForExecutionChanged(false);
        }
    }

    public List<Structure> GetPrisonBeds()
    {
        return prisonBeds;
    }

    public void AddJailBed(Structure bed)
    {
        prisonBeds.Add(bed);
    }

    public void RemoveJailBed(Structure bed)
    {
        prisonBeds.Remove(bed);
    }

    private bool IsExecutionDay(uint day)
    {
        // An execution day is either of the two configured day indices within the season.
        return day == criminalityData.executionDayIndexOne || day == criminalityData.executionDayIndexTwo;
    }

    public bool HasImportantPeopleForExecution()
    {
        // Both an Executioner and a Master of Law must exist; without either, no execution is
        // scheduled for the day.
        return ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.Executioner) && ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfLaw);
    }

    /// <summary>
    /// Counts days to the next configured execution day and assumes executionDayIndexOne comes
    /// before executionDayIndexTwo. With included true, an execution day itself returns 0. Example
    /// with days 3 and 10 in a 28-day season: day 5 gives 10-5=5, and day 12 gives 3+28-12=19.
    /// </summary>
    public int GetDaysUntilNextExecution(bool included)
    {
        int currentDayOfSeason = (int)WorldTime.GetDayOfSeasonIndex(GameManager.instance.GetWorldTime());
        if (currentDayOfSeason < criminalityData.executionDayIndexOne)
        {
            return criminalityData.executionDayIndexOne - currentDayOfSeason;
        }
        else if (!included && currentDayOfSeason == criminalityData.executionDayIndexOne)
        {
            return (1 + criminalityData.executionDayIndexTwo) - currentDayOfSeason;
        }
        else if (included && currentDayOfSeason == criminalityData.executionDayIndexOne)
        {
            return 0;
        }
        else if (currentDayOfSeason < criminalityData.executionDayIndexTwo)
        {
            return criminalityData.executionDayIndexTwo - currentDayOfSeason;
        }
        else if (!included && currentDayOfSeason == criminalityData.executionDayIndexTwo)
        {
            return (1 + criminalityData.executionDayIndexOne + (int)WorldTime.daysInSeason) - currentDayOfSeason;
        }
        else if (included && currentDayOfSeason == criminalityData.executionDayIndexTwo)
        {
            return 0;
        }
        // it is past this season's executions
        return (criminalityData.executionDayIndexOne + (int)WorldTime.daysInSeason) - currentDayOfSeason;
    }

    private void OnMorningStartTick(uint day, uint deltaDays)
    {
        // Today's list is cleared on every morning tick, so prisoners scheduled on one execution
        // day are not carried into the next day.
        todayScheduledPrisoners.Clear();
        if (IsExecutionDay(day) && HasImportantPeopleForExecution())
        {
            // Every currently scheduled prisoner is due today. The start count and the chosen
            // stage are fixed at this moment.
            todayScheduledPrisoners.AddRange(executionScheduledPrisoners);
            todayScheduledPrisonersStartCount = todayScheduledPrisoners.Count;
            FindBestPublicDisplayByScheduledPrisoners();
        }
    }

    public List<Structure> GetAllowedNearbyDisplaysOfStagePos(Vector3Int pos)
    {
        // The distance limit is squared so it can be compared with sqrMagnitude without a square
        // root. The test is inclusive: with a limit of 5, a display offset by (3,4,0) has 25 ≤ 25
        // and is allowed.
        int displayDistanceRequirement = criminalityData.execudionDisplayDistanceToStageRequirement;
        displayDistanceRequirement *= displayDistanceRequirement;

        List<Structure> allowedDisplays = new List<Structure>();
        foreach (Structure display in executionDisplays)
        {
            if ((pos - display.GetPosInGrid()).sqrMagnitude <= displayDistanceRequirement)
            {
                allowedDisplays.Add(display);
            }
        }
        return allowedDisplays;
    }

    /// <summary>
    /// Picks a stage at random among those with enough nearby displays for every prisoner due
    /// today. Failing that, it picks at random among those sharing the highest nonzero display
    /// count. A stage with no nearby display is never chosen. Example with 3 prisoners: stages with
    /// 2, 2 and 4 displays give the 4-display stage; without it, one of the two 2-display stages.
    /// </summary>
    private void FindBestPublicDisplayByScheduledPrisoners()
    {
        if (todayScheduledPrisoners.Count == 0)
        {
            bestPublicStage = null;
            return;
        }
        int numberOfPrisoners = todayScheduledPrisoners.Count;

        int bestDistanceDisplayCount = 0;
        List<Structure> bestPublicStageList = new List<Structure>();
        List<Structure> publicStageWithRequiredDisplayCountList = new List<Structure>();

        foreach (Structure publicStage in publicStages)
        {
            int numberOfDisplays = GetAllowedNearbyDisplaysOfStagePos(publicStage.GetPosInGrid()).Count;

            if (numberOfDisplays >= numberOfPrisoners)
            {
                publicStageWithRequiredDisplayCountList.Add(publicStage);
            }
            else if (numberOfDisplays > bestDistanceDisplayCount)
            {
                bestDistanceDisplayCount = numberOfDisplays;
                bestPublicStageList.Clear();
                bestPublicStageList.Add(publicStage);
            }
            else if (numberOfDisplays == bestDistanceDisplayCount && numberOfDisplays > 0)
            {
                bestPublicStageList.Add(publicStage);
            }
        }
        if (publicStageWithRequiredDisplayCountList.Count > 0)
        {
            // Random.Range with int bounds excludes the upper bound, so the index always falls
            // inside the list.
            bestPublicStage = publicStageWithRequiredDisplayCountList[Random.Range(0, publicStageWithRequiredDisplayCountList.Count)];
            return;
        }
        else if (bestPublicStageList.Count > 0)
        {
            bestPublicStage = bestPublicStageList[Random.Range(0, bestPublicStageList.Count)];
            return;
        }
        bestPublicStage = null;
    }

    private bool FulfillsExecutionDayRequirements(uint worldTime)
    {
        // Shared gate for the three Should… checks: the day must be an execution day, both
        // officials must exist, and prisoners must have been due this morning.
        uint dayIndex = WorldTime.GetDayOfSeasonIndex(worldTime);
        if (
        !IsExecutionDay(dayIndex) ||
        !HasImportantPeopleForExecution())
        {
            return false;
        }

        // this check brings no new information because it is checked in global schedule
        // if any prisoner has lived here in this world to be scheduled for execution
        // or to have been added to the prisoner queue (then scheduled)
        if (todayScheduledPrisonersStartCount == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Attenders start moving executionAttendersWalkHours before the execution hour. For example,
    /// with hour 13 and 2 walk hours, this is true from hour 11 until the day's checks fail.
    /// </summary>
    public bool ShouldStartMovingToExecution()
    {
        uint worldTime = GameManager.instance.GetWorldTime();
        if (!FulfillsExecutionDayRequirements(worldTime))
        {
            return false;
        }

        // the time has come
        if (WorldTime.GetHourOfDay(worldTime) < nextExecutionHour - criminalityData.executionAttendersWalkHours)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same gate as ShouldStartMovingToExecution, but it opens executionPrisonersLeashHours before
    /// the execution hour.
    /// </summary>
    public bool ShouldStartLeashingCriminalsToExecution()
    {
        uint worldTime = GameManager.instance.GetWorldTime();
        if (!FulfillsExecutionDayRequirements(worldTime))
        {
            return false;
        }

        if (WorldTime.GetHourOfDay(worldTime) < nextExecutionHour - criminalityData.executionPrisonersLeashHours)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike the two earlier phases, this one also needs prisoners still in today's list, so it
    /// turns false once all of them have left the list.
    /// </summary>
    public bool ShouldPerformExecution()
    {
        uint worldTime = GameManager.instance.GetWorldTime();
        if (!FulfillsExecutionDayRequirements(worldTime))
        {
            return false;
        }

        // if no one is to be killed today, do nothing
        if (todayScheduledPrisoners.Count == 0)
        {
            return false;
        }

        // the time has come
        if (WorldTime.GetHourOfDay(worldTime) < nextExecutionHour)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True while the best stage has at least one nearby display without hanging NPCs, meaning
    /// another prisoner can still be displayed there today.
    /// </summary>
    public bool PossibleCriminalsLeftToBeExecutionTodayExist()
    {
        if (bestPublicStage == null)
        {
            return false;
        }

        if (todayScheduledPrisoners.Count == 0)
        {
            return false;
        }

        foreach (Structure display in GetAllowedNearbyDisplaysOfStagePos(bestPublicStage.GetPosInGrid()))
        {
            StructureBehavior.ExecutionDisplayBehavior executionDisplayBehavior = display.GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior;
            if (!executionDisplayBehavior.HasHangingNPCs())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the latest start time among ExecutedCriminal settlement debuffs. With none present,
    /// lastEventTime stays 0 and the result equals worldTime. For example, debuffs started at 100
    /// and 250 with worldTime 400 give 150.
    /// </summary>
    public uint GetTimeSinceLastExecutionEventInSeconds(uint worldTime)
    {
        uint lastEventTime = 0;

        if (PlayerManager.instance.settlementDebuffModule.GetDebuffDict().TryGetValue(SettlementDebuffType.ExecutedCriminal, out var debuffs))
        {
            foreach (Debuff<SettlementDebuffType> debuff in debuffs)
            {
                uint debuffTime = debuff.GetStartTime();
                if (debuffTime > lastEventTime)
                {
                    lastEventTime = debuffTime;
                }
            }
        }
        return worldTime - lastEventTime;
    }

    /// <summary>
    /// Gathers the active members of the ruling organization's day and night jailor groups. Both
    /// keys are read with the dictionary indexer, so they must exist. Members are appended group by
    /// group, with no de-duplication.
    /// </summary>
    public List<ActiveNPC> GetDemesneJailors()
    {
        List<ActiveNPC> demesneJailors = new List<ActiveNPC>();

        WorldOrganization rulingOrg = PlayerManager.instance.GetWorldRulingOrganization();

        foreach (WorkGroup jailor in rulingOrg.GetWorkGroups()[WorkGroupName.DayJailors])
        {
            demesneJailors.AddRange(jailor.GetActiveMembers());
        }

        foreach (WorkGroup jailor in rulingOrg.GetWorkGroups()[WorkGroupName.NightJailors])
        {
            demesneJailors.AddRange(jailor.GetActiveMembers());
        }

        return demesneJailors;
    }

    /// <summary>
    /// Same as GetDemesneJailors, with the day and night guard groups appended after the jailors.
    /// </summary>
    public List<ActiveNPC> GetDemesneJailorsAndGuards()
    {
        List<ActiveNPC> demesneJailorsAndGuards = new List<ActiveNPC>();

        WorldOrganization rulingOrg = PlayerManager.instance.GetWorldRulingOrganization();

        foreach (WorkGroup jailor in rulingOrg.GetWorkGroups()[WorkGroupName.DayJailors])
        {
            demesneJailorsAndGuards.AddRange(jailor.GetActiveMembers());
        }

        foreach (WorkGroup jailor in rulingOrg.GetWorkGroups()[WorkGroupName.NightJailors])
        {
            demesneJailorsAndGuards.AddRange(jailor.GetActiveMembers());
        }

        foreach (WorkGroup guard in rulingOrg.GetWorkGroups()[WorkGroupName.DayGuard])
        {
            demesneJailorsAndGuards.AddRange(guard.GetActiveMembers());
        }

        foreach (WorkGroup guard in rulingOrg.GetWorkGroups()[WorkGroupName.NightGuard])
        {
            demesneJailorsAndGuards.AddRange(guard.GetActiveMembers());
        }

        return demesneJailorsAndGuards;
    }

    public List<Structure> GetExecutionDisplays()
    {
        return executionDisplays;
    }

    public void RegisterExecutionDisplay(Structure structure)
    {
        // Registering adds without a duplicate check, so the caller must register each structure
        // only once.
        executionDisplays.Add(structure);
    }
    public void UnregisterExecutionDisplay(Structure structure)
    {
        executionDisplays.Remove(structure);
    }

    public List<Structure> GetPublicStages()
    {
        return publicStages;
    }

    public void RegisterPublicStage(Structure structure)
    {
        publicStages.Add(structure);
    }

    public void UnregisterPublicStage(Structure structure)
    {
        publicStages.Remove(structure);
        // Clears the best stage when that stage is the one removed, so later checks such as
        // PossibleCriminalsLeftToBeExecutionTodayExist see null instead of a stage that is gone.
        if (bestPublicStage == structure)
        {
            bestPublicStage = null;
        }
    }

    /// <summary>
    /// Rate-limited notification: it fires only when TimestampIsDeltaTimeAgo reports that the
    /// cooldown has passed since the stored stamp. The stamp moves only on firing, so calls inside
    /// the cooldown are dropped. OnNoPublicStage and OnExecutionStarting follow the same pattern
    /// with their own stamps.
    /// </summary>
    public void OnInsufficientExecutionDisplays()
    {
        uint worldTime = GameManager.instance.GetWorldTime();

        if (WorldTime.TimestampIsDeltaTimeAgo(worldTime, insufficientExecutionDisplaysNotificationTimestamp, contextNotificationCooldownSeconds))
        {
            insufficientExecutionDisplaysNotificationTimestamp = worldTime;
            NotificationManager.instance.TriggerNotification(
                NotificationName.InsufficientExecutionDisplays, NotificationContextTypeName.Default, null
            );
        }
    }

    public void OnNoPublicStage()
    {
        uint worldTime = GameManager.instance.GetWorldTime();

        if (WorldTime.TimestampIsDeltaTimeAgo(worldTime, noPublicStageNotificationTimestamp, contextNotificationCooldownSeconds))
        {
            noPublicStageNotificationTimestamp = worldTime;
            NotificationManager.instance.TriggerNotification(
                NotificationName.NoPublicStage, NotificationContextTypeName.Default, null
            );
        }
    }

    public void OnExecutionStarting()
    {
        uint worldTime = GameManager.instance.GetWorldTime();

        if (WorldTime.TimestampIsDeltaTimeAgo(worldTime, executionStartingNotificationTimestamp, contextNotificationCooldownSeconds))
        {
            executionStartingNotificationTimestamp = worldTime;
            NotificationManager.instance.TriggerNotification(
                NotificationName.ExecutionStarting, NotificationContextTypeName.Default, null
            );
        }
    }

    public void AddJailZone(Zone zone)
    {
        jailZones.Add(zone);
    }

    public void RemoveJailZone(Zone zone)
    {
        jailZones.Remove(zone);
    }

    public List<Zone> GetJailZones()
    {
        return jailZones;
    }

    /// <summary>
    /// True as soon as any bench reports a free prisoner spot; false with no benches.
    /// </summary>
    public bool HasFreePrisonerSeat()
    {
        foreach (StructureBehavior.ChairBehavior chairBehavior in jailBench)
        {
            if (chairBehavior.HasPrisonerSpotLeft())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the live list; ArrestNPC and FreeFromMarkToJail are the methods that shrink it.
    /// </summary>
    public List<ActiveNPC> GetNPCsMarkedForArresting()
    {
        return npcsMarkedForArresting;
    }

    /// <summary>
    /// Marking is idempotent, so an NPC already marked is left untouched. The opponents are copied
    /// before RemoveNPCFightingTargetsAndUsTargets runs, because the arrester is picked from them
    /// afterwards. A spotter from the demesne military becomes the arrester. Otherwise the nearest
    /// military opponent by squared distance is chosen, or none if there is no such opponent.
    /// </summary>
    public void MarkNPCForArresting(ActiveNPC npc, ActiveNPC spotter = null)
    {
        if (!npcsMarkedForArresting.Contains(npc))
        {
            List<AIAgent> npcOpponents = new List<AIAgent>(npc.AIAgent.GetFightersFocusedUs());
            npc.AIAgent.RemoveNPCFightingTargetsAndUsTargets();
            ((Inventory)npc.GetInventory()).DropFullInventory(PlayerManager.instance.rulingActiveOrganization, npc.GetPosInGrid());
            npcsMarkedForArresting.Add(npc);
            if (spotter != null && spotter.worldNPC.IsMilitaryOfDemesne())
            {
                npc.MarkPrioritizedGuardLeasherAndArrester(spotter);
            }
            else
            {
                Vector3Int npcPos = npc.GetPosInGrid();
                npcOpponents.Sort((AIAgent agentA, AIAgent agentB) =>
                {
                    int sqrDistA = (npcPos - agentA.posInGrid).sqrMagnitude;
                    int sqrDistB = (npcPos - agentB.posInGrid).sqrMagnitude;
                    return sqrDistA - sqrDistB;
                });
                foreach (AIAgent opponentAgent in npcOpponents)
                {
                    if (opponentAgent.AIAgentType is ActiveNPC opponent && opponent.worldNPC.IsMilitaryOfDemesne())
                    {
                        npc.MarkPrioritizedGuardLeasherAndArrester(opponent);
                        break;
                    }
                }
            }
            
            // The achievement stat grows by 1 only for marks made without a spotter; marks made
            // through OnCriminalSpotted always pass one.
            if (spotter == null)
            {
                Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.SentVillagerToPrison, 1);                
            }
        }
    }

    public void FreeFromMarkToJail(ActiveNPC activeNpc)
    {
        // Only removes the arrest mark; it has no effect on prisoner state.
        npcsMarkedForArresting.Remove(activeNpc);
    }

    public void OnCriminalSpotted(ActiveNPC spotter, ActiveNPC criminal)
    {
        // A criminal already marked or jailed is ignored, so repeated sightings do not start
        // fights.
        if (npcsMarkedForArresting.Contains(criminal) || criminal.IsInJail())
        {
            return;
        }

        // A surrender roll happens only for a criminal not in combat. A criminal already fighting,
        // or one whose roll fails, becomes the spotter's fighting target.
        if (criminal.AIAgent.combatState == AIAgent.CombatState.None && MathUtils.RollChance(criminalityData.onCaughtInCriminalActSurrenderChance))
        {
            MarkNPCForArresting(criminal, spotter);
        }
        else
        {
            spotter.AIAgent.SetFightingTarget(criminal.AIAgent);
        }
    }
}
