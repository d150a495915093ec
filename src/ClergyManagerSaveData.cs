/*
 * Plain serializable record with no behavior, made of ID lists, float values, a timestamp and
 * flags, all public fields so a serializer can write and restore them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Debuffs;

[System.Serializable]
public class ClergyManagerSaveData : ISerializableItem
{
    public int clergyFamilyID;
    public List<int> serviceAreaChairsIDs;
    public List<int> serviceAreaChairsZoneIDs;
    public List<int> serviceAreaSpeakerTablesIDs;
    public List<int> serviceAreaSpeakerTablesZoneIDs;
    /// <summary>
    /// Donation IDs and donation values sit in two separate lists; nothing in this type keeps their
    /// lengths equal.
    /// </summary>
    public List<int> familyDonationsIDs;
    public List<float> familyDonationValues;
    public List<int> hospitalBeds;
    public List<int> tendingStations;
    public List<int> libraryWritingTableIDs;
    public List<int> altarIDs;
    public float totalDonations;
    public float rulerClergyRelationshipValueOnPropagandaStart;
    public bool propagandaIsActive;
    public uint propagandaTriggerTimestamp;
    public bool lastPropagandaWasSuccess;
    public float lastPropagandaRelationshipChange;
}
