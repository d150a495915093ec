/*
 * A roof tile on one grid cell, stored in the build manager's roof database and handled by the
 * same reservation and removal-marking systems as floors. Init registers a freshly built roof in
 * its map cell and zone. On loading, LoadSaveData restores state values and BindSaveData relinks
 * the map cell. AfterLoadingFinished runs once to register vegetation, compute access points,
 * re-file a restored removal mark and paint the roof onto the roof, roof-wall and shadow tilemaps,
 * then sets the cell's roof bit. Mountain roofs can never be marked for removal, while
 * CanBeRemoved always reports true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
/// <summary>
/// Flat save record for one roof; roofType stores the asset's roofName as an int, and id doubles as
/// the save id.
/// </summary>
[System.Serializable]
public class RoofSaveData : IDBItemSaveData {
	public int id;
	public int roofType;
	public Vector3Int positionInGrid;
	
	public float timePassed;
	public int removeStructureInitiatorName;
	public bool isMarkedToBeRemoved;
	public AgentPlanReservableModuleSaveData agentPlanReservableModule;
	
	public int GetNumID()
	{
		return id;
	}
}

public class Roof : ISelectable, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IBuildableObject {
	private int id; //needed for saving
	private RoofAsset roofAsset;
	
	private Vector3Int positionInGrid;
	/// <summary>
	/// ReserveAsTarget and FreeAsTarget always set this together with reserver; writing it directly
	/// from outside leaves reserver unchanged.
	/// </summary>
	public bool reserved;
	private AIAgent reserver;

	private float timePassed;
	private RemoveStructureInitiatorName removeStructureInitiatorName;
	private bool isMarkedToBeRemoved;
	
	private bool highlighted;
	private SelectionHighlight selectionHighlight;
	private GameObject selectionHighlightPrefab;
	
	private AccessPoint accessPoint;
	private List<AccessPoint> accessPoints;
	private List<AccessPoint> secondaryAccessPoints;
	private AgentPlanReservableModule agentPlanReservableModule;
	/// <summary>
	/// Set on the first AfterLoadingFinished call, so repeated calls do not repaint tiles or
	/// re-file the removal mark.
	/// </summary>
	private bool hasExecutedAfterLoadingFinished;
	/// <summary>
	/// Creates only the plan module; both access point lists are first assigned in
	/// AfterLoadingFinished.
	/// </summary>
	public Roof(RoofAsset roofAsset, Vector3Int positionInGrid, int id)
	{
		this.roofAsset = roofAsset;
		this.positionInGrid = positionInGrid;
		this.id = id;
		agentPlanReservableModule = new AgentPlanReservableModule();
	}

	/// <summary>
	/// Saves the asset by roofName, the build timer, the removal mark with its initiator and the
	/// module's record; the direct reservation is not saved.
	/// </summary>
	public ISerializableItem Serialize()
	{
		return new RoofSaveData(){
			id = id,
			roofType = (int)roofAsset.roofName,
			positionInGrid = positionInGrid,
			timePassed = timePassed,
			removeStructureInitiatorName = (int)removeStructureInitiatorName,
			isMarkedToBeRemoved = isMarkedToBeRemoved,
			agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize()
		};
	}

	/// <summary>
	/// Restores timer and removal-mark values only; the module's enumerator is advanced once, so
	/// just its code before the first yield runs.
	/// </summary>
	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		RoofSaveData typedSaveData = (RoofSaveData)saveData;

		timePassed = typedSaveData.timePassed;
		removeStructureInitiatorName = (RemoveStructureInitiatorName)typedSaveData.removeStructureInitiatorName;
		isMarkedToBeRemoved = typedSaveData.isMarkedToBeRemoved;
		agentPlanReservableModule.LoadSaveData(typedSaveData.agentPlanReservableModule).MoveNext();
		yield break;
	}

	/// <summary>
	/// Relinks the map cell to this roof, then lets the module bind its saved references with a
	/// single MoveNext.
	/// </summary>
	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		RoofSaveData typedSaveData = (RoofSaveData)saveData;
		//needed for save load
		WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].roof = this;
		agentPlanReservableModule.BindSaveData(typedSaveData.agentPlanReservableModule).MoveNext();
		yield break;
	}
	
	public IEnumerator AfterLoadingFinished()
	{
		if (hasExecutedAfterLoadingFinished) { yield break;}
		hasExecutedAfterLoadingFinished = true;
		accessPoint = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].accessPoint;
		agentPlanReservableModule.AfterLoadingFinished().MoveNext();
		WorldManager.instance.RegisterBlockingVegetationAtCell(positionInGrid);

		if (UIManager.instance != null)
		{
			selectionHighlightPrefab = UIManager.instance.GetSelectionHighlight();
		}
		
		// A restored mark is filed with the zone tenure's owner, or otherwise with the world's
		// unowned list if it is not already there, and the removal tile is repainted.
		if (isMarkedToBeRemoved)
		{
			Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
			if (zone != null)
			{
				if (zone.GetZoneTenure() != null)
				{
					zone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
				}
				else if (!WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this))
				{
					WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
				}
			}
			else if (!WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this))
			{
				WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
			}
			
			BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Roof, positionInGrid);
		}
        
		accessPoints = roofAsset.CalculateAccessPoints(positionInGrid);
		secondaryAccessPoints = roofAsset.CalculateSecondaryAccessPoints(positionInGrid);
		
		//do this in afterloading as wall can also be loaded after the structures/roof
		if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].wall != null)
		{
			BuildManager.instance.roofsWallsTilemap.SetTile (positionInGrid, roofAsset.GetWallRoofTile(BuildManager.instance.roofsTilemap));
			BuildManager.instance.roofsTilemap.SetTile (positionInGrid, roofAsset.GetNonWallRoofTile(BuildManager.instance.roofsWallsTilemap));
		}
		else
		{
			BuildManager.instance.roofsTilemap.SetTile (positionInGrid, roofAsset.GetNonWallRoofTile(BuildManager.instance.roofsWallsTilemap));
		}
		// The shadow layer uses the asset's plain roofTile, and the cell's roof bit is set to 1
		// after all tiles are placed.
		BuildManager.instance.roofsShadowTilemap.SetTile(positionInGrid, roofAsset.roofTile);
		BuildManager.instance.SetRoofBit(positionInGrid, 1);
		yield break;
	}

	/// <summary>
	/// Resets the build timer, claims the map cell, joins the cell's zone when there is one, and
	/// always raises the constructed event.
	/// </summary>
	public void Init()
	{
		timePassed = 0;
		WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].roof = this;

		//if structure gets built on work zone, then it becomes ai targetable
		if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone != null)
		{
			WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone.AddIAITargetable(this);;
		}
		
		WorldManager.instance.targetConstructedEvent.Invoke(this);
	}

	/// <summary>
	/// Removes from the roof database, clears any mark with the Destruction initiator, announces
	/// the removal, releases vegetation and clears the player's highlight if it is this roof.
	/// </summary>
	public void Remove()
	{
		BuildManager.instance.roofDB.RemoveFromDB(id);
		if (isMarkedToBeRemoved)
		{
			TryRemoveMarkForRemoval(RemoveStructureInitiatorName.Destruction);
		}
		
		WorldManager.instance.targetHasBeenRemoved.Invoke(this);
		WorldManager.instance.UnregisterBlockingVegetationAtCell(positionInGrid);
		if (PlayerManager.instance.GetHighlightedObject() == this)
		{
			PlayerManager.instance.SetHighlightedObject(null);
		}
	}

	public string GetTargetableDisplayName()
	{
		return LocalizationManager.GetDisplayName(roofAsset.roofName);
	}
	
	public int GetNumID()
	{
		return id;
	}
	
	public void OnPrepareDestroyDBItem()
	{
		throw new System.NotImplementedException();
	}

	public void OnDestroyDBItem()
	{
		throw new System.NotImplementedException();
	}

	/// <summary>
	/// Changes nothing visible when the state is unchanged; turning on creates a new highlight
	/// instance at the cell centre from the prefab stored in AfterLoadingFinished.
	/// </summary>
	public void ToggleHighlight(bool val)
	{
		if (highlighted != val)
		{
			if (val && !IsHighlighted())
			{
				selectionHighlight = GameObject.Instantiate(selectionHighlightPrefab).GetComponent<SelectionHighlight>();
				selectionHighlight.transform.position = WorldManager.instance.worldGrid.GetCellCenterLocal(positionInGrid);
				selectionHighlight.HighlightOn();
			}
			else
			{
				selectionHighlight.HighlightOff();
			}
		}

		highlighted = val;
	}

	public string GetUIDetailText()
	{
		return LocalizationManager.GetDisplayName(roofAsset.roofName);
	}

	public bool IsHighlighted()
	{
		return highlighted;
	}

	public Vector3Int GetPosInGrid()
	{
		return positionInGrid;
	}

	public IInventoryView GetInventory()
	{
		return null;
	}

	/// <summary>
	/// For example, id 7 gives "RO_7", which keeps roof ids apart from floor ids such as "F_7".
	/// </summary>
	public string GetID()
	{
		return "RO_" + id;
	}

	/// <summary>
	/// Valid primary access points sorted by distance to targetPos come first, then valid secondary
	/// ones sorted the same way; a near secondary point never outranks a far primary one.
	/// </summary>
	public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
	{
		List<IGridObject> sortedAccessPoints = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(accessPoints));
		sortedAccessPoints = GridObjectUtils.SortGridObjectsByDistanceToTarget(sortedAccessPoints, targetPos);
		
		List<AccessPoint> availableGridObjects = new List<AccessPoint>();
		for (int i = 0; i < sortedAccessPoints.Count; i++)
		{
			availableGridObjects.Add((AccessPoint)sortedAccessPoints[i]);
		}
		
		sortedAccessPoints = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(secondaryAccessPoints));
		sortedAccessPoints = GridObjectUtils.SortGridObjectsByDistanceToTarget(sortedAccessPoints, targetPos);
		
		for (int i = 0; i < sortedAccessPoints.Count; i++)
		{
			availableGridObjects.Add((AccessPoint)sortedAccessPoints[i]);
		}

		return availableGridObjects;
	}

	public List<Vector3Int> GetRotateToPosInGrid()
	{
		List<Vector3Int> rotateToPosInGrid = new List<Vector3Int>();
		rotateToPosInGrid.Add(positionInGrid);
		return rotateToPosInGrid;
	}

	/// <summary>
	/// Returns a fresh list holding at most the one direct reserver.
	/// </summary>
	public List<AIAgent> GetReservers()
	{
		if (reserver == null) {return new List<AIAgent>();}
		List<AIAgent> reservers = new List<AIAgent>();
		reservers.Add(reserver);
		return reservers;
	}

	public void ReserveAsTarget(AIAgent aiAgent)
	{
		reserved = true;
		reserver = aiAgent;
	}

	public void FreeAsTarget(AIAgent aiAgent)
	{
		reserved = false;
		reserver = null;
	}

	public bool IsReserved()
	{
		return reserved;
	}
	
	public bool CanReserve()
	{
		return !reserved;
	}
	
	public float GetTimePassed()
	{
		return timePassed;
	}

	public void SetTimePassed(float timePassed)
	{
		this.timePassed = timePassed;
	}

	/// <summary>
	/// Rejects the request if a Blueprint mark exists, if the same initiator repeats its mark, or
	/// if the roof is a MountainRoof. A new non-Blueprint initiator overwrites the stored one and
	/// returns true again.
	/// </summary>
	public bool TryMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName)
	{
		if (isMarkedToBeRemoved && this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint)
		{
			return false;
		}
		if (isMarkedToBeRemoved && removeStructureInitiatorName == this.removeStructureInitiatorName)
		{
			return false;
		}
		if (roofAsset.roofName == RoofName.MountainRoof)
		{
			return false;
		}
		BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Roof, positionInGrid);
		this.removeStructureInitiatorName = removeStructureInitiatorName;
		isMarkedToBeRemoved = true;
		Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
		if (zone != null)
		{
			if (zone.GetZoneTenure() != null)
			{
				zone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
			}
			else if (!WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this))
			{
				WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
			}
		}
		else if (!WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this))
		{
			WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
		}
		return true;
	}

	/// <summary>
	/// Returns false if unmarked, or if a Blueprint mark meets the enum's default value. Otherwise
	/// it erases the mark tile, clears the flag, detaches from the zone owner when there is a
	/// tenure, and informs BlueprintManager.
	/// </summary>
	public bool TryRemoveMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName)
	{
		if (!isMarkedToBeRemoved || (this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint && removeStructureInitiatorName == default(RemoveStructureInitiatorName)))
		{
			return false;
		}
		BuildManager.instance.EraseRemovalMarkTilemapVisual(BuildMenuAssetType.Roof, positionInGrid);
		isMarkedToBeRemoved = false;
		Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
		//would be null if destroyed
		if (zone != null && zone.GetZoneTenure() != null)
		{
			zone.GetZoneTenure().GetOwner().RemoveObjectMarkedToBeRemoved(this);
		}
		BlueprintManager.instance.OnMarkForRemovalRemoved(this);
		return true;
	}

	public bool IsMarkedForRemoval()
	{
		return isMarkedToBeRemoved;
	}
	
	/// <summary>
	/// Always true; the only roof-specific restriction is the MountainRoof check in
	/// TryMarkForRemoval.
	/// </summary>
	public bool CanBeRemoved()
	{
		return true;
	}

	public Zone GetOwningZone()
	{
		return WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
	}

	public IBuildableObjectAsset GetBuildableObjectAsset()
	{
		return roofAsset;
	}

	public RoofAsset GetRoofAsset()
	{
		return roofAsset;
	}
	
	public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
	{
		agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
	}

	public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
	{
		agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
	}

	/// <summary>
	/// True if another agent holds the direct reservation, or if the module reports a planned
	/// reserver for ignoreAgent.
	/// </summary>
	public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
	{
		return (IsReserved() && reserver != ignoreAgent) || agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
	}

	public List<AIAgent> GetCurrentAndPlannedReservers()
	{
		List<AIAgent> currentReservers = agentPlanReservableModule.GetReservers();
		if (reserver != null)
		{
			currentReservers.Add(reserver);
		}
		return currentReservers;
	}
	
	public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
	{
		// Adds the direct reserver after the module's entries, pairing it with its current plan
		// step's activity, or null when it has no step.
		List<ReserverWithActivity> currentReservers = agentPlanReservableModule.GetReserversWithActivity();
		if (reserver != null)
		{
			currentReservers.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
		}
		return currentReservers;
	}
	
	/// <summary>
	/// One, matching the single reserver field.
	/// </summary>
	public int GetMaxReservers()
	{
		return 1;
	}

	public int GetWealthValue()
	{
		// Wealth comes from Utils.CalculatePrice applied to the asset's resource cost and salvage
		// ratio.
		return Utils.CalculatePrice(roofAsset.GetResourceCost(), roofAsset.salvageRatio);
	}

	public void MarkInaccessible()
	{
		
	}

	public bool IsMarkedInaccessible(uint worldTime)
	{
		return false;
	}

	public bool TriggersNotificationNotReached()
	{
		return false;
	}

	public Vector3Int GetNotificationPosition()
	{
		return GetPosInGrid();
	}

	public ISelectable GetSelectableFromTarget()
	{
		return this;
	}
}
