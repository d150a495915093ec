/*
 * Serializable save record for one floor: ID, type code, grid position, timer, removal mark and
 * plan reservation data, keyed by floorID.
 */
using System;
using UnityEngine;

[Serializable]
public class FloorSaveData : IDBItemSaveData {
  public int floorID;
  public int floorType; //FloorAsset FloorType
  public Vector3Int positionInGrid;
  public float timePassed;
  //Removal
  public int removeStructureInitiatorName;
  public bool isMarkedToBeRemoved;

  public AgentPlanReservableModuleSaveData agentPlanReservableModule;

  public int GetNumID() {
    return floorID;
  }
}
