/*
 * Stores an NPC's prison and criminal-act state for saving: timestamps as uint, the acts and act
 * state as ints, plus the jail bench, the guard and the day counters.
 */
using System;

[Serializable]
public class NPCCriminalSaveData {
    public uint lastPrisonEnterTimestamp;
    public uint lastPrisonReleaseTimestamp;
    public int lastCriminalAct;
    public int criminalActState;
    public bool isPrisoner;
    public bool notifyNextBenchRelocation;
    public bool excludeFamilyGoalsByPrisoner;
    public int jailBenchStructureID;
    public bool requireJailBenchRelocation;
    public int priorityGuardLeasherID;
    public int daysLeftInJail;
    public int daysSpentInJail;
    public int currentCriminalAct;
    public int timesAddedToPrison;
}
