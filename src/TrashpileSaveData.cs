/*
 * Serializable save record for one trash pile, with its inventory, grid position, rotation and
 * ownership, identified by trashpileID, which GetNumID returns.
 */
using System;
using UnityEngine;

[Serializable]
public class TrashpileSaveData : IDBItemSaveData
{
    public int trashpileID;
    public InventorySaveData inventorySaveData;
    public Vector3Int posIngrid;
    public float timePassed;
    public int ownedFamilyID;
    public AgentPlanReservableModuleSaveData agentPlanReservableModule;
    public bool isCartTrashpile;
    public int rotation;
    public uint lastInaccessibleMarkTimestamp;
    
    public int GetNumID ()
    {
        return this.trashpileID;
    }
}
