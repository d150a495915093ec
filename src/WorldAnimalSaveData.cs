/*
 * Serializable form of WorldAnimal. Herd and family IDs use -1 for none, mounterID uses 0 or below
 * for none, and the nested debuff modules and inventory keep their own save data.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldAnimalSaveData : IDBItemSaveData, ISerializableItem
{
    public int id;
    public int baseID;

    public int herdID;
    public int familyID;
    public int mounterID;

    public Debuffs.DebuffModuleSaveData debuffModuleSaveData;
    public Debuffs.DebuffModuleSaveData animalSpecificDebuffModuleSaveData;
    public Debuffs.DebuffModuleSaveData healthConditionDebuffModuleSaveData;
    public InventorySaveData inventorySaveData;

    public bool isDeadOnReturn;
    
    public Vector3Int spawnNotifyPosition;

    public int GetNumID() { return id; }
}
