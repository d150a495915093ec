/*
 * A serializable record of a corpse's saved state: its ID, owning agent and organization, grid and
 * world position, elapsed time, drag state, plan reservation with related structure IDs, HP and
 * facing. GetNumID returns its id for the item database.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using Unity.Mathematics;

[System.Serializable]
public class CorpseSaveData : IDBItemSaveData
{
    public int id;
    public int agentType;
    public int agentID;
    public int owningActiveOrganization;

    public Vector3Int posInGrid;
    public Vector3 position;
    public float timePassed;
    public bool dragged;

    //plan
    public AgentPlanReservableModuleSaveData agentPlanReservableModule;
    public int knackeryStructureID;
    public int executionDisplayStructureID;
    

    //health
    public float HP;
    public string draggingAgentID;

    //animator
    public Vector3 rotation;
    public int facingDirection;

    public int GetNumID()
    {
        return id;
    }
}
