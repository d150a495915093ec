/*
 * Holds a flat serializable record of a world NPC's state: timestamps, partner and romance links,
 * professions, skills, work groups, inventory, debuffs, mount, delivery and important-person
 * equipment choices. Other objects are referenced by int IDs. GetNumID exposes its own id for
 * database lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// [Serializable] lets Unity's serializer include this class's public fields.
/// </summary>
[Serializable]
public class WorldNPCSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int baseID;
    public int worldOrganizationID;

    public uint lastInteractionTimestamp;
    public uint lastDateTimestamp;
    public uint lastFightTimestamp;
    public uint lastArgumentTimestamp;
    public uint lastArgumentGoalTryTimestamp;

    public int partnerID;
    public int romanceID;
    public bool engagedWithRomance;
    public bool marriageWasNeglected;

    public NPCProfessionSaveData[] professions;

    public List<int> aquiredSkills;

    public List<int> skillsInProgressIDs;

    public List<float> skillsInProgressValues;

    public int workGroupID;
    public int lastAssignedWorkGroupID;

    public InventorySaveData inventorySaveData;

    public int stayCloseToTargetID;
    public Debuffs.DebuffModuleSaveData debuffModuleSaveData;
    public Debuffs.DebuffModuleSaveData healthConditionDebuffModuleSaveData;

    public uint lastCheckAge;

    public Vector3Int spawnNotifyPosition;

    public bool wasBlessedOnDeparture;

    public bool isDeadOnReturn;

    public int mountID;

    public int importantPersonLinkedEquipmentTemplate;

    public List<int> importantPersonPreferredEquipmentsSlots;

    public List<int> importantPersonPreferredEquipmentsDefinitions;

    public bool useImportantPersonEquipment;

    public int holdingDeliveryID;

    public uint deliveryReturnTimestamp;

    public int GetNumID()
    {
        return id;
    }
}
