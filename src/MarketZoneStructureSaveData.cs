/*
 * Serializable save record linking a zone to its structures.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class MarketZoneStructureSaveData
{
    public int zoneID;
    /// <summary>
    /// Data saved under marketStoreIDs still loads into this field.
    /// </summary>
    [FormerlySerializedAs("marketStoreIDs")] public int[] marketStructureIDs;
}
