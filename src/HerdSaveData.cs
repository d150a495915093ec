/*
 * Flat, serializable snapshot of one herd's state, holding plain values and IDs in place of object
 * references, so it can be stored in an ID-keyed database.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HerdSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;

    public int herdAnimalType;

    public List<int> animalMemberIDs;

    public string[] nonZoneTargetables;

    public bool wantsToLeave;

    public bool herdPositionIsLeaving;

    public uint lastRelocationTimestamp;
    public Vector3Int herdPosition;

    public int remainOnMapDaysLeft;

    public int assignedForesFeederStructureID;

    public int minutesToTacticalHuntBegins;

    public bool wasScaredAwayByVillager;
    public uint lastScaredAwayTimestamp;

    #region Interfaces

    /// <summary>
    /// Exposes the stored id as the database key.
    /// </summary>
    public int GetNumID() => id;

    #endregion
}
