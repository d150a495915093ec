using System;
using UnityEngine;
using UnityEngine.Tilemaps;
/// <summary>
/// Save record for a placed structure. structureName holds a StructureName enum as an int. GetNumID
/// returns structureID, which per its comment is set only for preset or manually placed structures.
/// </summary>
[System.Serializable]
public class StructureSaveData : IDBItemSaveData {
	public int structureName; //StructureName
	public int structureID; //only preset structures have an id or if placed manually on map
	public int setID; //if item is not preset, we need that also for storage if we were to load all assets at scene load
	public int variationID;
	public InventorySaveData inventorySaveData;
	
	public int rotation; //needed for structures with fixed rotation on cell
	public Vector2 graphicsOffset;
	public Vector3 worldPosition; //needed for world position as transform does not restore its parent
	//remember stuff like readers
	public StructureBehaviorSaveData behaviorSaveData;
	
	
	public float timePassed;
	public int removeStructureInitiatorName;
	public bool isMarkedToBeRemoved;
	public float hp;
	public AgentPlanReservableModuleSaveData agentPlanReservableModule;
	/// <summary>
	/// Stored in the same uint units as the worldTime passed to IsMarkedInaccessible.
	/// </summary>
	public uint lastInaccessibleMarkTimestamp;
	public ResourceDictSaveData movedTaxedResourcesToPay;
	public ResourceDictSaveData movedTaxesForCurrentSeason;
	public ResourceDictSaveData movedClergyTaxedResourcesToPay;
	public ResourceDictSaveData movedClergyTaxesForCurrentSeason;
	public int GetNumID()
	{
		return structureID;
	}
}
