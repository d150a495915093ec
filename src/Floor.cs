/*
 * A floor tile on one grid cell, stored in the build manager's floor database and tracked by the
 * world map, the AI reservation system and removal marking. Init registers a freshly built floor
 * in its map cell and the cell's zone, then raises the constructed event. On loading, LoadSaveData
 * restores state values, BindSaveData puts the floor back into its map cell, and
 * AfterLoadingFinished runs once to finish setup: friction, blocking vegetation, access points,
 * the highlight prefab and re-filing any restored removal mark. Reservations have two layers: one
 * direct reserver held here, and plan reservations held by an AgentPlanReservableModule, which the
 * combined query methods merge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Flat save record for one floor; enums are stored as ints, and floorType holds the asset's
/// floorName cast to int rather than its FloorType value.
/// </summary>
[System.Serializable]
public class FloorSaveData : IDBItemSaveData {
	public int floorID;
	public int floorType;
	public Vector3Int positionInGrid;
	public float timePassed;
	public int removeStructureInitiatorName;
	public bool isMarkedToBeRemoved;
	public AgentPlanReservableModuleSaveData agentPlanReservableModule;
	/// <summary>
	/// The save id is the floor's own id, so a record pairs with the Floor whose GetNumID returns
	/// the same number.
	/// </summary>
	public int GetNumID()
	{
		return floorID;
	}
}

public class Floor : ISelectable, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IBuildableObject
{
	private int floorID; //needed for saving
	
	private FloorAsset floorAsset;
	
	private Vector3Int positionInGrid;
	private AccessPoint accessPoint;
	
	/// <summary>
	/// reserved and reserver together form the single direct reservation; ReserveAsTarget
	/// overwrites both, so a second caller replaces the first, which is why GetMaxReservers returns
	/// 1.
	/// </summary>
	private bool reserved;

	private bool highlighted;
	private GameObject selectionHighlightPrefab;
	private SelectionHighlight selectionHighlight;
	
	private float timePassed;
	
	private RemoveStructureInitiatorName removeStructureInitiatorName;
	private bool isMarkedToBeRemoved;

	private AIAgent reserver;

	/// <summary>
	/// Both lists are recomputed from the asset for this cell in AfterLoadingFinished; the
	/// constructor only gives accessPoints an empty list.
	/// </summary>
	private List<AccessPoint> accessPoints;
	private List<AccessPoint> secondaryAccessPoints;

	private AgentPlanReservableModule agentPlanReservableModule;

	/// <summary>
	/// Set by the first AfterLoadingFinished call, so later calls return at once without re-filing
	/// the removal mark or recomputing access points.
	/// </summary>
	private bool hasExecutedAfterLoadingFinished;
	/// <summary>
	/// Stores identity and creates empty state only; the map cell is claimed later, by Init or
	/// BindSaveData.
	/// </summary>
	public Floor(FloorAsset asset, Vector3Int positionInGrid, int id)
	{
		this.floorAsset = asset;
		this.positionInGrid = positionInGrid;
		this.reserved = false;
		this.highlighted = false;
		this.floorID = id;
		accessPoints = new List<AccessPoint>();
		agentPlanReservableModule = new AgentPlanReservableModule();
	}

	/// <summary>
	/// Saves the asset by its floorName and the removal mark together with its initiator; plan
	/// reservations go through the module's own save record, while the direct reserver and the
	/// highlight state are not written.
	/// </summary>
	public ISerializableItem Serialize()
	{
		return new FloorSaveData(){
			floorID = floorID,
			floorType = (int)floorAsset.floorName,
			positionInGrid = positionInGrid,
			timePassed = timePassed,
			removeStructureInitiatorName = (int)removeStructureInitiatorName,
			isMarkedToBeRemoved = isMarkedToBeRemoved,
			agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize()
			};
	}

	/// <summary>
	/// Restores state values only, and the floor is not yet placed on the map. The module's
	/// enumerator is advanced with a single MoveNext, so only its code before the first yield runs,
	/// and this method itself finishes in one step.
	/// </summary>
	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		FloorSaveData typedSaveData = (FloorSaveData)saveData;

		timePassed = typedSaveData.timePassed;
		removeStructureInitiatorName = (RemoveStructureInitiatorName)typedSaveData.removeStructureInitiatorName;
		isMarkedToBeRemoved = typedSaveData.isMarkedToBeRemoved;
		agentPlanReservableModule.LoadSaveData(typedSaveData.agentPlanReservableModule).MoveNext();
		yield break;
	}

	/// <summary>
	/// Second load pass, after LoadSaveData: relinks the map cell to this floor, then lets the
	/// module bind its saved references, again with a single MoveNext.
	/// </summary>
	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		FloorSaveData typedSaveData = (FloorSaveData)saveData;
		//needed for save load
		WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].floor = this;
		agentPlanReservableModule.BindSaveData(typedSaveData.agentPlanReservableModule).MoveNext();
		yield break;
	}

	/// <summary>
	/// Resets the build timer to zero, claims the map cell, registers with the cell's zone when one
	/// exists, and then raises the constructed event whether or not there is a zone.
	/// </summary>
	public void Init()
	{
		timePassed = 0;
		WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].floor = this;

		//if floor gets built on work zone, then it becomes ai targetable
		if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone != null)
		{
			WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone.AddIAITargetable(this);;
		}
		
		//trigger always
		WorldManager.instance.targetConstructedEvent.Invoke(this);
	}
	
	public IEnumerator AfterLoadingFinished()
	{
		if (hasExecutedAfterLoadingFinished) { yield break;}
		hasExecutedAfterLoadingFinished = true;
		// The world-changed event is raised only when ReevaluateFriction reports a change, and its
		// list holds just this cell.
		if (WorldManager.instance.ReevaluateFriction(positionInGrid))
		{
			WorldManager.instance.InvokeWorldHasChanged(new List<Vector3Int>{positionInGrid}, "Floor created changed friction");
		}
		
		WorldManager.instance.RegisterBlockingVegetationAtCell(positionInGrid);
		accessPoint = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].accessPoint;
		
		// ToggleHighlight(true) instantiates this prefab, so a floor that finished loading without
		// a UIManager must not be highlighted.
		if (UIManager.instance != null)
		{
			selectionHighlightPrefab = UIManager.instance.GetSelectionHighlight();
		}
		
		// A mark restored by LoadSaveData is filed again the same way TryMarkForRemoval files it.
		// It goes to the zone tenure's owner when the cell's zone has a tenure; otherwise it goes
		// to the world's unowned list, which is checked first to avoid duplicates. The removal
		// tile is also painted again.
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
			
			BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Floor, positionInGrid);
		}

		accessPoints = floorAsset.CalculateAccessPoints(positionInGrid);
		secondaryAccessPoints = floorAsset.CalculateSecondaryAccessPoints(positionInGrid);
		agentPlanReservableModule.AfterLoadingFinished().MoveNext();
		yield break;
	}

	public string GetTargetableDisplayName()
	{
		return LocalizationManager.GetDisplayName(floorAsset.floorName);
	}
	
	public float GetTimePassed()
	{
		return timePassed;
	}

	public void SetTimePassed(float timePassed)
	{
		this.timePassed = timePassed;
	}

	public int GetNumID()
	{
		return floorID;
	}
	
	public void OnPrepareDestroyDBItem()
	{
		throw new System.NotImplementedException();
	}

	public void OnDestroyDBItem()
	{
		throw new System.NotImplementedException();
	}

	public bool CanReserve()
	{
		return !reserved;
	}

	public string GetID()
	{
		// The prefix separates object kinds: id 12 gives "F_12" here, while a roof with id 12
		// gives "RO_12".
		return "F_" + floorID;
	}
	
	public bool IsReserved()
	{
		return reserved;
	}

	/// <summary>
	/// Returns a new list on each call, either empty or holding the single direct reserver; plan
	/// reservers are not included.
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

	public Vector3Int GetPosInGrid()
	{
		return positionInGrid;
	}

	public List<Vector3Int> GetRotateToPosInGrid()
	{
		List<Vector3Int> rotateToPosInGrid = new List<Vector3Int>();
		rotateToPosInGrid.Add(positionInGrid);
		return rotateToPosInGrid;
	}

	/// <summary>
	/// Builds an ordered list: valid primary access points sorted by distance to targetPos,
	/// followed by valid secondary ones sorted the same way. Every primary point therefore comes
	/// first, even when it is farther; for example, a primary point at distance 5 is listed before
	/// a secondary one at distance 1.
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

	public FloorAsset GetFloorAsset()
	{
		return floorAsset;
	}

	public string GetUIDetailText()
	{
		return LocalizationManager.GetDisplayName(floorAsset.floorName);
	}

	/// <summary>
	/// Takes the floor out of the database first. It then clears any removal mark with the
	/// Destruction initiator, so the owner's list entry and the removal tile go too. Next it
	/// announces the removal, releases the vegetation registration, and drops the player's
	/// highlight if it points at this floor.
	/// </summary>
	public void Remove()
	{
		BuildManager.instance.floorDB.RemoveFromDB(floorID);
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

	/// <summary>
	/// Acts only when the requested state differs from the current one. Turning on instantiates a
	/// new highlight at the cell centre; turning off switches the stored one off. The flag is then
	/// set in both cases.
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

	public bool IsHighlighted()
	{
		return highlighted;
	}
	
	/// <summary>
	/// Refuses when a Blueprint mark is already present or the same initiator already marked the
	/// floor. A different initiator replaces the stored one: a floor marked by one non-Blueprint
	/// initiator and then another returns true and keeps the second. Bridges are refused while a
	/// structure or wall, or a blueprint for either, sits on the cell.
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
		if (floorAsset.floorType == FloorType.Bridge)
		{
			if (BlueprintManager.instance.HasBlueprint(positionInGrid, BuildMenuAssetType.Structure) || BlueprintManager.instance.HasBlueprint(positionInGrid, BuildMenuAssetType.Wall) || WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].structure != null || WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].wall != null)
			{
				return false;
			}
		} 
		BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Floor, positionInGrid);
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
	/// Fails when nothing is marked, or when a Blueprint mark is asked to be cleared with the
	/// enum's default value, so a caller passing that value cannot lift a blueprint's mark.
	/// Otherwise it erases the tile, clears the flag, detaches from the zone owner when a tenure
	/// exists, and notifies BlueprintManager.
	/// </summary>
	public bool TryRemoveMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName)
	{
		if (!isMarkedToBeRemoved || (this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint && removeStructureInitiatorName == default(RemoveStructureInitiatorName)))
		{
			return false;
		}
		BuildManager.instance.EraseRemovalMarkTilemapVisual(BuildMenuAssetType.Floor, positionInGrid);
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
	/// Only bridges have conditions: they cannot be removed while an agent stands on the cell or a
	/// structure or wall blueprint is pending there. Built structures and walls are checked by
	/// TryMarkForRemoval, not here.
	/// </summary>
	public bool CanBeRemoved()
	{
		if (floorAsset.floorType == FloorType.Bridge)
		{
			if (WorldManager.instance.IsAgentAtGridPos(positionInGrid))
			{
				return false;
			}
			if (BlueprintManager.instance.HasBlueprint(positionInGrid, BuildMenuAssetType.Structure) || BlueprintManager.instance.HasBlueprint(positionInGrid, BuildMenuAssetType.Wall))
			{
				return false;
			}
		}
		return true;
	}

	public Zone GetOwningZone()
	{
		return WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
	}

	public IBuildableObjectAsset GetBuildableObjectAsset()
	{
		return floorAsset;
	}

	public IInventoryView GetInventory()
	{
		return null;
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
	/// True when an agent other than ignoreAgent holds the direct reservation, or when the module's
	/// HasPlannedReserver returns true for ignoreAgent.
	/// </summary>
	public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
	{
		return (IsReserved() && reserver != ignoreAgent) || agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
	}

	/// <summary>
	/// Appends the direct reserver, if any, to the list the module returns.
	/// </summary>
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
		List<ReserverWithActivity> currentReservers = agentPlanReservableModule.GetReserversWithActivity();
		if (reserver != null)
		{
			// The direct reserver's activity comes from its current plan step and is null when it
			// has none.
			currentReservers.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
		}
		return currentReservers;
	}
	
	public int GetMaxReservers()
	{
		return 1;
	}

	/// <summary>
	/// Wealth is derived by passing the asset's resource cost and salvage ratio to
	/// Utils.CalculatePrice.
	/// </summary>
	public int GetWealthValue()
	{
		return Utils.CalculatePrice(floorAsset.GetResourceCost(), floorAsset.salvageRatio);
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
