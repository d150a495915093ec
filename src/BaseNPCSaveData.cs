/*
 * Holds a base NPC's saved state as plain serializable fields, with type fields stored as ints and
 * family and relationship links stored as NPC ids. GetNumID exposes id as the record's numeric
 * key.
 */
using System.Collections.Generic;
[System.Serializable]
public class BaseNPCSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public string title;
    public string firstName;
    public string fixedLastName;
    public int originOrganizationID;
    public int marriedInOrganizationID;
    public uint birthTime;
    public uint deathTimestamp;
    public int personalityType;
    public int importantPersonType;
    public int socialClassType;
    public int socialPurposeHierarchyType;
    public int socialPurposeType;
    public uint socialPurposeSetTime;
    public bool likeMale;
    public bool likeFemale;
    public int gender;
    public int STR;
    public int INT;
    public int DEX;
    public string skinTone;
    public int hairStyleID;
    public int beardStyleID;
    public int hairColorID;
    public int decorationID;
    public int underwearID;
    public AncestrySaveData ancestry;
    public int momID;
    public int dadID;
    /// <summary>
    /// This field defaults to -1, while the other id fields default to 0.
    /// </summary>
    public int latestPartnerID = -1;
    public int latestRomanceID;
    public List<int> childrenID;
    public List<int> siblingsID;
    /// <summary>
    /// Unity's FormerlySerializedAs loads data saved under the name relationshipIDs into this
    /// field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("relationshipIDs")]
    public List<int> personalRelationshipIDs;
    public List<EquipmentSaveData> equipmentSaveData;

    public int GetNumID()
    {
        return id;
    }
}
