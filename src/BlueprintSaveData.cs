/*
 * Serializable record of one blueprint's saved state: placement, asset, build progress, inventory,
 * reservations and notification timestamps. It only holds data, and GetNumID returns the id field
 * as its numeric identifier.
 */
using UnityEngine;

[System.Serializable]
public class BlueprintSaveData : IDBItemSaveData, ISerializableItem
{
	public int id;
	public int rotation;
	public Vector3Int position;
	public int buildAssetType;
	public int buildAssetNameID;
	public float timePassed;
	public bool isInProgress;
	public bool haveAllResources;
	public InventorySaveData inventorySaveData;
	public AgentPlanReservableModuleSaveData agentPlanReservableModule;
	public uint lastNoBuildNotificationTimestamp;
	public uint lastInaccessibleMarkTimestamp;
	public int placementIndex;
	public int visualVariationID;
	public int buildingOrganizationID;
	public int priceDeduction;
	public bool noFundsNotified;
    
	public int GetNumID()
	{
		return id;
	}
}
