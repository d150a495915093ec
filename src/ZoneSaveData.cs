/*
 * Serializable save record for one zone: its ID, tiles, tenure and behavior sub-records, seasonal
 * tax history and per-zone storage settings, with resource totals stored as parallel ID and amount
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZoneSaveData : IDBItemSaveData, ISerializableItem
{
    public int zoneID;
    public string zoneRPName;
    public int zoneType;
    public ZoneTenureSaveData tenureSaveData;
    public ZoneBehaviorSaveData behaviorSaveData;

    public Vector3Int[] zoneTiles;

    public string[] targetables;

    public int lastDayWealth;

    public Vector3Int zonePivot;
    /// <summary>
    /// Each IDs list here and below pairs by index with its Amounts list.
    /// </summary>
    public List<int> consumedIDs;
    public List<int> consumedAmounts;

    public List<int> transactedIDs;
    public List<int> transactedAmounts;

    public List<int> unassignedTaxesToPayIDs;
    public List<int> unassignedTaxesToPayAmounts;

    public List<int> unassignedClergyTaxesToPayIDs;
    public List<int> unassignedClergyTaxesToPayAmounts;

    public List<int> seasonalConsumedResourcesIDs;
    public List<int> seasonalConsumedResourcesAmounts;

    /// <summary>
    /// One entry per saved SeasonedTaxData record, in the form its Serialize produces.
    /// </summary>
    public List<SeasonedTaxDataSaveData> seasonedTaxDataData;
    public int unassignedGoldToPickUp;
    public float currentSeasonGoldToBeReceived;
    public float currentSeasonGoldToPay;
    public float currentSeasonClergyGoldToPay;
    public bool ignoreBuilding;
    public bool prioritizeStorage;
    public bool hasBeenAssignedOnce;
    /// <summary>
    /// Pairs by index with prioritizedStorageResourceValue.
    /// </summary>
    public List<int> prioritizedStorageResourceName;
    public List<bool> prioritizedStorageResourceValue;
    public bool restrictProductionStoring;
    public int lastFurnitureTier;
    public int lastStorageTier;

    /// <summary>
    /// Returns zoneID as this record's numeric identifier.
    /// </summary>
    public int GetNumID()
    {
        return zoneID;
    }
}
