/*
 * Holds the saved state of one animal as plain serializable fields: timers and timestamps as
 * unsigned integers, links to other records as numeric or string IDs, and the agent's own state as
 * a nested AIAgentSaveData.
 */
using System;
using UnityEngine;


[Serializable]
public class ActiveAnimalSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int worldID;
    public float timePassed;
    public int zoneID;
    public int currentAnimationState;
    public bool shadowsOn;
    public float bodyTemperature;
    public int feederStructureID;
    public int eggBedStructureID;
    public int zoneAssignStateID;
    public Vector3Int zonePosition;
    public bool isPregnant;
    /// <summary>
    /// Whole hours left before birth; being unsigned, it cannot go negative.
    /// </summary>
    public uint hoursTillBirth;
    public int lastFatherID;
    public uint hoursTillNextEgg;
    public uint lastTameAttemptTimestamp;
    public uint milkMinuteTimer;
    public uint woolMinuteTimer;

    public AIAgentSaveData AIAgentSaveData;

    public bool dragged;

    /// <summary>
    /// Links to agents are kept as string IDs, not as references to live objects.
    /// </summary>
    public string leashPriorityAgentID;
    public uint leashReserveMinutesLeft;

    public uint lastHungerNotificationTimestamp;
    public uint lastTemperatureNotificationTimestamp;

    public bool markedToBeKilled;
    public bool markedToBeLeashed;

    public string draggingAgentID;

    public bool isTactical;
    public bool wasAssignedTacticalTarget;
    public int facingDirection;
    public bool isWalking;

    public int latestDamageDealerFamilyID;
    public int latestDamageDealerActiveOrganization;

    public bool isLeavingMap;
    public bool tryForceLeash;

    public float procreationThresholdRandomVal;

    public bool failedMoveToHerdPosition;
    public uint lastFailedMarkedHuntTimestamp;

    public bool hasBeenObtainedOnce;
    public bool hasBeenFullyEquipped;

    /// <summary>
    /// Exposes the id field as this record's numeric key.
    /// </summary>
    public int GetNumID()
    {
        return id;
    }
}
