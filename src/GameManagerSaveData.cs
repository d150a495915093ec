/*
 * Holds GameManager's state as plain public fields under [Serializable], so a serializer can write
 * the object out and read it back. It implements ISerializableItem but has no logic of its own.
 * Most values are stored as numbers, arrays or lists, while the game over trigger and royalty type
 * are kept as their own types.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/**
 * Save-able data for GameManager, serialized from the GameManager class
 */
[Serializable]
public class GameManagerSaveData : ISerializableItem
{
    public uint gameTimeInSeconds;
    public uint[] goalGroupCompletedTimes;
    public bool[] goalGroupOnStartFamilySpawned;
    public List<string> markedCompletedGoalNames;
    public List<uint> markedCompletedGoalTimestamps;
    public int[] goalGroupNames; // no group => -1
    public int activeGoalGroupName;
    public int gameMode;
    public bool isMainMenuSaveFile;
    public float secondsDelta;
    public bool isGameOver;
    public GameOverTrigger gameOverTrigger;
    public string settlementName;

    public RoyaltyType selectedRoyaltyType;

    public int[] latestEmergencySupplyResourceName;
    public uint[] latestEmergencySupply;

    public int daysUntilAutosave;
    public List<int> familySuggestionsIDs;
    public int activeGameModules;

    public int[] difficultyOptionName;
    public float[] difficultyOptionValue;
    public bool lockedDifficulty;

    public float gameSpeedDividerBySetting;

    public uint customDaysInSeason;
}
