/*
 * Holds MilitaryManager's saved state; references are stored as numeric IDs, 0 for none, and the
 * opposition group enum as an int.
 */
using Debuffs;
using static Inventory;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[System.Serializable]
public class MilitaryManagerSaveData : ISerializableItem {
    /// <summary>
    /// The attribute lets data stored under the old field name load into this field.
    /// </summary>
    [FormerlySerializedAs ("generatedEquipmentTemplatesDB")] public ObjectDBSaveData<RegimentEquipmentTemplateSaveData> equipmentTemplatesDB;
    public int assassinationTarget;
    public bool performedAssassinationTonight;
    public float assasinationThreatMeter;
    public int assassinationTargetedOrganization;
    public int assasinationTargetBaseNPC;
    public float demesneMilitaryRelationshipValue;
    public int assassinatedOppositionGroupType;
    public int assassinatedOppositionGroupLevel;
}
