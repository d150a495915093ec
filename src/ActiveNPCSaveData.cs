/*
 * Plain serializable record of one NPC's persisted state: pregnancy and adoption countdowns,
 * visual and animation state, notification timestamps, owned bed and chair structure IDs, art and
 * theatre visit tracking, and nested save records for its AI agent and its criminal, demesne and
 * opposition data. Every field is public and the class is marked [Serializable], so it holds data
 * with no logic beyond GetNumID, which returns id as the record's numeric identifier.
 * nextChildFatherID starts at -1 on a new instance, while the other int fields start at 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActiveNPCSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int worldID;

    // Mother
    public bool isPregnant;
    public uint hoursTillBirth;

    public bool shadowsOn;
    public bool visualOn;
    public Quaternion visualsRotation;
    public Quaternion npcRotation;
    public int currentAnimationState;
    public int currentAnimalAnimationState;
    public float timePassed;
    public int facingDirection;
    public bool isWalking;

    // Mother (next child info)
    public int nextChildFatherID = -1;

    public AIAgentSaveData AIAgentSaveData;
    public uint lastHourTimestampHungerNotification;
    public uint lastTemperatureNotificationTimestamp;
    public uint lastHourTimestampNotReachedNotification;
    public bool leavingMap;

    public bool marrigeRequestActive;

    // Adoption 
    public bool isAdopting;
    public uint hoursTillAdoption;

    public bool dragged;

    public int carriedCookedResource;
    public int carriedCookedResourceAmount;

    public string draggingAgentID;

    public bool attendedSundayService;
    /// <summary>
    /// Like the other list and string fields, this is null on a fresh instance until something
    /// assigns it.
    /// </summary>
    public List<int> deceasedToVisit;

    public int ownedBedStructureID;
    public int innOwnedBedStructureID;

    public int theatreOwnedChairID;
    public uint lastSeenTheatreTimestamp;

    public uint lastObservedArtTimestamp;

    public bool pickedUpMealsToday;
    public bool pickedUpMoneyToday;

    public List<string> recentlyObservedArtIDs;
    public List<uint> recentlyObservedArtTimestamp;

    // Criminal Related
    public NPCCriminalSaveData npcCriminalSaveData;

    // Demesne Related
    public NPCDemesneSaveData npcDemesneSaveData;

    // Opposition Related
    public NPCOppositionSaveData npcOppositionSaveData;

    public uint lastBossingAroundTargetTimestamp;
    public uint lastBossingAroundPerformedTimestamp;
    public float timeSpentOnBossingAroundNPCSeconds;
    public int bossAroundTargetNPCID;

    public uint lastDrinkAlcoholTimestamp;

    public float drinkCooldownAlpha;

    public int GetNumID()
    {
        return id;
    }
}
