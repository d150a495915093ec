/*
 * Runs one timed intelligence-gathering job against a single organization and saves it.
 * CollectNewIntelligence clears old state through StopCollectIntelligence, then records the target
 * and a start time rounded down to the hour. Callers move through the target's members with
 * GetAndSetNextTargetIntelligenceNPC and add time with IncreaseCollectIntelligence. OnHourTick
 * delivers the report and ends the job once the configured days have passed inside the allowed
 * hour window. Listeners attached in AfterLoadingFinished cancel the job when staff, the
 * organization or its members are lost, or when the owner changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region Save Data
/// <summary>
/// Flat save record: the organization and NPC are stored as numeric IDs, with -1 written when there
/// is none.
/// </summary>
[System.Serializable]
public class DemesneManagerSaveData : ISerializableItem
{
    public bool isCollectIntelligence;
    public uint collectIntelligenceStartTimestmap;
    public int targetIntelligenceOrganization;
    public int targetIntelligenceNPC;
    public float timeSpentOnTargetIntelligenceNPCSeconds;
    public int nextTargetMemberIndex;
}
#endregion
/// <summary>
/// Only one job exists at a time. Every private field below describes the current job, and
/// StopCollectIntelligence resets them together.
/// </summary>
public class DemesneManager : MonoBehaviour, ISerializable
{
#region Class Objects
    private bool isCollectIntelligence;
    private uint collectIntelligenceStartTimestmap;
    private ActiveOrganization targetIntelligenceOrganization;
    private ActiveNPC targetIntelligenceNPC;
    private float timeSpentOnTargetIntelligenceNPCSeconds;
    /// <summary>
    /// Index, in the target's active member list, of the NPC chosen last. After a reset it is -1,
    /// so the next pick starts at index 0.
    /// </summary>
    private int nextTargetMemberIndex;
    public DemesneData demesneData;
#endregion

#region Singleton
    public static DemesneManager instance;

    private void Awake()
    {
        // Each Awake overwrites the static reference, so other code reaches whichever component
        // woke last.
        instance = this;
    }
#endregion

#region Serialize and Deserialize
    public ISerializableItem Serialize()
    {
        DemesneManagerSaveData saveData = new DemesneManagerSaveData();
        saveData.isCollectIntelligence = isCollectIntelligence;
        saveData.collectIntelligenceStartTimestmap = collectIntelligenceStartTimestmap;
        // A missing reference is written as -1 so BindSaveData can tell it apart from a real ID.
        saveData.targetIntelligenceOrganization = targetIntelligenceOrganization != null ? targetIntelligenceOrganization.GetNumID() : -1;
        saveData.targetIntelligenceNPC = targetIntelligenceNPC != null ? targetIntelligenceNPC.GetNumID() : -1;
        saveData.timeSpentOnTargetIntelligenceNPCSeconds = timeSpentOnTargetIntelligenceNPCSeconds;
        saveData.nextTargetMemberIndex = nextTargetMemberIndex;
        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        DemesneManagerSaveData demesneManagerSaveData = (DemesneManagerSaveData)saveData;
        // The explicit cast throws for an item of another type, so only a null item reaches this
        // early exit.
        if (demesneManagerSaveData == null)
            yield break;

        // Only plain values are copied here. The organization and NPC references stay untouched
        // until BindSaveData looks them up.
        isCollectIntelligence = demesneManagerSaveData.isCollectIntelligence;
        collectIntelligenceStartTimestmap = demesneManagerSaveData.collectIntelligenceStartTimestmap;
        timeSpentOnTargetIntelligenceNPCSeconds = demesneManagerSaveData.timeSpentOnTargetIntelligenceNPCSeconds;

        nextTargetMemberIndex = demesneManagerSaveData.nextTargetMemberIndex;

        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        DemesneManagerSaveData demesneManagerSaveData = (DemesneManagerSaveData)saveData;
        if (demesneManagerSaveData == null)
            yield break;

        // Only IDs above zero are looked up, so -1 (and 0) leave the reference null.
        targetIntelligenceOrganization = demesneManagerSaveData.targetIntelligenceOrganization > 0 ? NPCManager.instance.activeOrganizationDB.GetItemByID (demesneManagerSaveData.targetIntelligenceOrganization) : null;
        targetIntelligenceNPC = demesneManagerSaveData.targetIntelligenceNPC > 0 ? NPCManager.instance.activeNPCDB.GetItemByID(demesneManagerSaveData.targetIntelligenceNPC) : null;

        yield return 0;
    }

    public IEnumerator AfterLoadingFinished()
    {
        ImportantPersonManager.instance.onWorldImportantPersonRemoved.AddListener(OnWorldImportantPersonRemoved);

        NPCManager.instance.OnActiveOrganizationOwnerChanged.AddListener(OnOrganizationOwnerChanged);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnActiveOrganizationRemoved);

        NPCManager.instance.OnActiveNPCLeftMap.AddListener(OnActiveNPCLeftMap);
        GameManager.instance.onHourTick.AddListener(OnHourTick);

        // A saved job whose organization did not resolve in BindSaveData has no target, so it is
        // cancelled rather than left active.
        if (isCollectIntelligence && targetIntelligenceOrganization == null)
            StopCollectIntelligence();
        yield return 0;
    }

    public void InitNewGameData()
    {

    }
#endregion

    private void OnWorldImportantPersonRemoved(WorldNPC npc)
    {
        if(isCollectIntelligence)
        {
            // Losing either required role ends the job. The removed person is not itself
            // inspected.
            if(!HasPersonalToCollectIntelligence())
                StopCollectIntelligence();
        }
    }

    private void OnOrganizationOwnerChanged(ActiveOrganization organization, OrganizationOwner oldOwner, OrganizationOwner newOwner)
    {
        // This matches the owner rule in CanCollectIntelligenceFromOrganization: once the target
        // stops being settlement-owned, the job ends.
        if(isCollectIntelligence && targetIntelligenceOrganization == organization && newOwner != OrganizationOwner.Settlement)
        {
            StopCollectIntelligence();
        }
    }

    private void OnActiveOrganizationRemoved(ActiveOrganization organization)
    {
        if (isCollectIntelligence && targetIntelligenceOrganization == organization)
        {
            StopCollectIntelligence();
        }
    }

    private void OnActiveNPCLeftMap(ActiveNPC activeNpc)
    {
        // The job ends once the target has no active members left, whichever NPC left the map.
        if(isCollectIntelligence && targetIntelligenceOrganization.GetActiveMembers().Count == 0)
        {
            StopCollectIntelligence();
        }
    }

    public uint GetSecondsLeftToFinishCollectingIntelligence()
    {
        if (!IsCollectingIntelligence())
            return 0;

        uint secondsInDay = 60 * 60 * 24;
        uint intellegenceCollectTime = demesneData.collectIntelligenceDays * secondsInDay;
        // The raw finish is the start plus collectIntelligenceDays whole days, pushed to the
        // window's start hour if it lands outside the window. For example, with start hour 8, a
        // finish at 05:00 (18000 s into the day) gains 28800 − 18000 = 10800 s and becomes 08:00
        // that day. A finish at 20:00 (72000 s) gains 28800 + 86400 − 72000 = 43200 s and becomes
        // 08:00 the next day.
        uint intelligenceFinishTimestamp = collectIntelligenceStartTimestmap + intellegenceCollectTime;

		//Next the timestamp needs to advance until a legget collecting hour
		if (!IsIntelligenceCollectingHour(intelligenceFinishTimestamp))
        {
			uint secondsTodayUntilFinish = WorldTime.GetSecondsOfDay(intelligenceFinishTimestamp);
			uint secondsUntilLegalCollectTime = demesneData.intellegenceCollectHourStart * 60 * 60;
            if (secondsTodayUntilFinish < secondsUntilLegalCollectTime)
                intelligenceFinishTimestamp += (secondsUntilLegalCollectTime - secondsTodayUntilFinish);
            else
                intelligenceFinishTimestamp += (secondsUntilLegalCollectTime + secondsInDay - secondsTodayUntilFinish);
        }

        uint worldTime = GameManager.instance.GetWorldTime();

        // The values are unsigned, so the result is clamped: an overdue job reports 0 instead of
        // wrapping around.
        return intelligenceFinishTimestamp > worldTime ? intelligenceFinishTimestamp - worldTime : 0;
    }

    private void OnHourTick(uint hour, uint deltaHours)
    {
        // The report is generated before StopCollectIntelligence because stopping clears
        // targetIntelligenceOrganization, which GenerateIntelligenceReport dereferences. The
        // elapsed check uses the same collectIntelligenceDays span as the countdown.
        if (IsCollectingIntelligence() &&
            IsIntelligenceCollectingHour(GameManager.instance.GetWorldTime()) &&
            WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), collectIntelligenceStartTimestmap, demesneData.collectIntelligenceDays * 24 * 60 * 60))
        {
            //Deliver Report on the target
            GenerateIntelligenceReport();

            //Stop Collecting intelligence
            StopCollectIntelligence();
        }
    }

    public ActiveOrganization GetTargetIntelligenceOrganization()
    {
        return targetIntelligenceOrganization;
    }

    public ActiveNPC GetTargetIntelligenceNPC()
    {
        return targetIntelligenceNPC;
    }

    public bool IsCollectingIntelligence()
    {
        return isCollectIntelligence;
    }

    public bool IsIntelligenceCollectingHour(uint timestamp)
	{
		// The window is half-open: an hour equal to intellegenceCollectHourStart counts, one equal
		// to intellegenceCollectHourEnd does not. If start is not below end, no hour qualifies.
		uint hourOfDay = WorldTime.GetHourOfDay(timestamp);
		return hourOfDay >= demesneData.intellegenceCollectHourStart && hourOfDay < demesneData.intellegenceCollectHourEnd;
	}

	private bool HasPersonalToCollectIntelligence()
	{
        // Both roles must exist. If either is missing, new jobs are blocked and a running job is
        // cancelled.
        return 
            ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.MasterOfAffairs) && 
            ImportantPersonManager.instance.ImportantPersonExists(ImportantPersonType.IntelligenceOfficer);
	}

    public bool CanCollectNewIntelligence()
	{
        return HasPersonalToCollectIntelligence() && !IsCollectingIntelligence();
	}

    public bool CanCollectIntelligenceFromOrganization(ActiveOrganization testOrganization)
	{
        if (testOrganization == null)
            return false;

        // Only settlement-owned family businesses qualify. A null organization returns false
        // before either property is read.
        return testOrganization.baseOrganization.GetOrganizationType() == OrganizationType.FamilyBusiness && testOrganization.worldOrganization.GetOrganizationOwner() == OrganizationOwner.Settlement;
	}

    public void CollectNewIntelligence(ActiveOrganization targetIntelligenceOrganization)
    {
        if (targetIntelligenceOrganization == null)
            return;

        // Stopping first clears the previous NPC and its time and sets nextTargetMemberIndex to
        // -1, so member rotation restarts at the first member.
        StopCollectIntelligence();

        isCollectIntelligence = true;

        this.targetIntelligenceOrganization = targetIntelligenceOrganization;
        // Integer division drops minutes and seconds: a world time of 7325 gives hour 2 and a
        // start of 7200.
        uint worldHour = GameManager.instance.GetWorldTime() / 3600;
        collectIntelligenceStartTimestmap = worldHour * 60 * 60;
    }

    public void StopCollectIntelligence()
    {
        isCollectIntelligence = false;
        targetIntelligenceOrganization = null;
        targetIntelligenceNPC = null;
        timeSpentOnTargetIntelligenceNPCSeconds = 0;
        nextTargetMemberIndex = -1;
    }

    public ActiveNPC GetAndSetNextTargetIntelligenceNPC()
    {
        if (targetIntelligenceOrganization == null)
            return null;

        List<ActiveNPC> activeMembers = targetIntelligenceOrganization.GetActiveMembers();
        if (activeMembers.Count == 0)
            return null;

        // The index is advanced, then wrapped, so it stays valid even if the member list shrank.
        // With 3 members, index 2 becomes 3 % 3 = 0, and the reset value -1 becomes 0. Picking a
        // new NPC also zeroes the time spent on it.
        nextTargetMemberIndex++;
        nextTargetMemberIndex %= activeMembers.Count;
        targetIntelligenceNPC = activeMembers[nextTargetMemberIndex];
        timeSpentOnTargetIntelligenceNPCSeconds = 0;

        return targetIntelligenceNPC;
    }

    public void IncreaseCollectIntelligence(float collectTimeSeconds)
    {
        timeSpentOnTargetIntelligenceNPCSeconds += collectTimeSeconds;
    }

    public bool IsFinishedCollectingIntelligenceOnVillager()
    {
        // Seconds added by IncreaseCollectIntelligence are compared with
        // collectIntelligenceTimePerPersonMinutes scaled by WorldTime.ticksPerMinute.
        return timeSpentOnTargetIntelligenceNPCSeconds >= demesneData.collectIntelligenceTimePerPersonMinutes * WorldTime.ticksPerMinute;
    }

    public void FinishedCollectingIntelligenceOnVillager()
    {
        timeSpentOnTargetIntelligenceNPCSeconds = 0;
        // nextTargetMemberIndex is left alone, so the next GetAndSetNextTargetIntelligenceNPC call
        // moves on to the following member.
        targetIntelligenceNPC = null;
    }

    private void GenerateIntelligenceReport()
    {
        targetIntelligenceOrganization.GenerateIntelligenceReport();
    }

    public void JoinServant(ActiveNPC npc)
    {
        // Moves the NPC into the player's ruling organization as an initiated servant, then adds
        // one to the ServantsEnlisted achievement stat.
        NPCManager.instance.JoinOrganizationAndLeaveBelongings(npc, PlayerManager.instance.GetActiveRulingOrganization(), WorkGroupCategory.Servant, WorkGroupHierarchyType.Initiated, false);
        Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.ServantsEnlisted, 1);
    }
}
