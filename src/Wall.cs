/*
 * Models one wall cell on the world grid: its hit points, the resources it gives back when
 * salvaged, the repair cost that damage builds up, its removal mark and its AI reservations. A new
 * wall is set up by Init, while a saved one goes through LoadSaveData and then BindSaveData.
 * AfterLoadingFinished, which runs only once, then hooks the wall into friction, vegetation,
 * roofs, access points and the minute tick. Hit points fall through deterioration ticks, Damage,
 * SalvageWall and OnHit. Each change recomputes the damage level, which drives beauty, weather
 * protection and the crack tilemap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Tilemaps;
using System.Text;
using UnityEngine.Events;

/// <summary>
/// Flat, serializable snapshot of a Wall. Enums are stored as ints, and each dictionary is split
/// into two parallel arrays whose entries line up by index.
/// </summary>
[System.Serializable]
public class WallSaveData : IDBItemSaveData, ISerializableItem
{
	public int wallID;
	public int wallType;
	public Vector3Int positionInGrid;
	public float hp;
	/// <summary>
	/// Same length as salvagedResourcesAmount; entry i of one pairs with entry i of the other, and
	/// the same holds for the two repairCost arrays.
	/// </summary>
	public int[] salvagedResourcesType;
	public int[] salvagedResourcesAmount;
	public int[] repairCostType;
	public int[] repairCostAmount;
	public float timePassed;
	public int removeStructureInitiatorName;
	public bool isMarkedToBeRemoved;
	public AgentPlanReservableModuleSaveData agentPlanReservableModule;

	public int GetNumID()
	{
		return this.wallID;
	}
}

/// <summary>
/// Runtime wall object. It is stored in the wall DB under wallID and in the map cell at
/// positionInGrid. Both registrations must hold for the neighbour and removal logic below, which
/// finds walls through mapData.
/// </summary>
public class Wall : ISelectable, IAITargetable, IGridObject, IAIResourceFlowTarget, INotificationTarget, IDBItem, ISerializable, IDeteriorable, IBuildableObject
{
	public int wallID;
	public WallAsset wallAsset;
	public Vector3Int positionInGrid;
    public bool reserved;
    public bool highlighted;
	/// <summary>
	/// Keyed by the same resource types as repairCost. Damage moves amounts from this dictionary
	/// into repairCost, so the two sum to the starting salvage per type, apart from integer
	/// truncation.
	/// </summary>
	Dictionary<ResourceName, int> salvageResources;
	Dictionary<ResourceName, int> repairCost;
	GameObject selectionHighlightPrefab;
	SelectionHighlight selectionHighlight;
	/// <summary>
	/// Only stored, read through the accessors and serialized here; nothing in this class advances
	/// it.
	/// </summary>
	float timePassed;
	RemoveStructureInitiatorName removeStructureInitiatorName;
	bool isMarkedToBeRemoved;
	/// <summary>
	/// The single direct reserver, paired with the reserved flag. Planned reservations live
	/// separately in agentPlanReservableModule.
	/// </summary>
	AIAgent reserver;
	List<AccessPoint> accessPoints;
    /// <summary>
    /// Stays null until AfterLoadingFinished assigns it, so GetAccessPoints must not run before
    /// that.
    /// </summary>
    List<AccessPoint> secondaryAccessPoints;
	AgentPlanReservableModule agentPlanReservableModule;
	bool hasExecutedAfterLoadingFinished = false;
	float hp;
	/// <summary>
	/// Cached level, compared against freshly computed levels so that beauty, weather and the
	/// tilemap are updated only when the level actually changes.
	/// </summary>
	DamageLevel damageLevel;


	/// <summary>
	/// Leaves hp, the resource dictionaries and the damage level unset. Init (new wall) or
	/// LoadSaveData (saved wall) must fill them before use.
	/// </summary>
	public Wall(WallAsset wallAsset, Vector3Int positionInGrid, int id)
	{
        this.wallID = id;
		this.wallAsset = wallAsset;
		this.positionInGrid = positionInGrid;
		this.salvageResources = new Dictionary<ResourceName, int>();
		this.repairCost = new Dictionary<ResourceName, int>();
		// With no UIManager the prefab stays null, and ToggleHighlight(true) would then have
		// nothing to instantiate.
		if (UIManager.instance != null)
		{
			this.selectionHighlightPrefab = UIManager.instance.GetSelectionHighlight();
		}
		accessPoints = new List<AccessPoint>();
		agentPlanReservableModule = new AgentPlanReservableModule();
        }

    public ISerializableItem Serialize()
    {
		WallSaveData wallSaveData = new WallSaveData();
		wallSaveData.wallID = this.wallID;
		wallSaveData.hp = this.hp;
		wallSaveData.positionInGrid = this.positionInGrid;
		wallSaveData.wallType = (int)wallAsset.wallName;
		// Arrays are sized from the dictionary counts, and the loops below fill them in
		// enumeration order using a shared running index.
		wallSaveData.salvagedResourcesType = new int[salvageResources.Count];
		wallSaveData.salvagedResourcesAmount = new int[salvageResources.Count];
		wallSaveData.repairCostType = new int[repairCost.Count];
		wallSaveData.repairCostAmount = new int[repairCost.Count];
		wallSaveData.timePassed = timePassed;
		wallSaveData.removeStructureInitiatorName = (int)removeStructureInitiatorName;
		wallSaveData.isMarkedToBeRemoved = isMarkedToBeRemoved;
		// The cast relies on the module's Serialize returning AgentPlanReservableModuleSaveData.
		wallSaveData.agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize();

		int i = 0;
		foreach (var kvp in salvageResources)
		{
			wallSaveData.salvagedResourcesType[i] = (int)(kvp.Key);
			wallSaveData.salvagedResourcesAmount[i] = kvp.Value;
			i++;
		}
		i = 0;
		foreach (var kvp in repairCost)
		{
			wallSaveData.repairCostType[i] = (int)(kvp.Key);
			wallSaveData.repairCostAmount[i] = kvp.Value;
			i++;
		}
		return wallSaveData;
	}

	/// <summary>
	/// Assumes the dictionaries are still empty, as the constructor leaves them. Dictionary.Add
	/// throws if a resource type repeats in the saved arrays or was already present.
	/// </summary>
	public IEnumerator LoadSaveData(ISerializableItem saveData)
	{
		WallSaveData wallSaveData = (WallSaveData)saveData;
		this.timePassed = wallSaveData.timePassed;
		this.hp = wallSaveData.hp;
		for (int i = 0; i < wallSaveData.salvagedResourcesType.Length; i++)
		{
			salvageResources.Add((ResourceName)wallSaveData.salvagedResourcesType[i], wallSaveData.salvagedResourcesAmount[i]);
		}
		for (int i = 0; i < wallSaveData.repairCostType.Length; i++)
		{
			repairCost.Add((ResourceName)wallSaveData.repairCostType[i], wallSaveData.repairCostAmount[i]);
		}
		removeStructureInitiatorName = (RemoveStructureInitiatorName)wallSaveData.removeStructureInitiatorName;
		isMarkedToBeRemoved = wallSaveData.isMarkedToBeRemoved;
		
		//for saves before wall support update after destruction
		if (!isMarkedToBeRemoved)
		{
			// Restores this wall's support contribution only while it is unmarked. A marked wall
			// already gave up its support when it was marked, as in TryMarkForRemoval.
			wallAsset.UpdateWallSupportIndex(positionInGrid, !isMarkedToBeRemoved);
		}
		
		// MoveNext advances the module's coroutine only to its first yield, so any later steps in
		// it do not run here.
		agentPlanReservableModule.LoadSaveData(wallSaveData.agentPlanReservableModule).MoveNext();

		// Saves the loading manager reports as older than this version get full health. Newer
		// saves keep their hp, clamped so that a lowered maxHP cannot leave hp above it.
		if (LoadingManager.instance.IsLoadedVersionBefore(0, 17, 14)) {
			hp = wallAsset.maxHP;
		}
		else {
			hp = Mathf.Min(hp, wallAsset.maxHP);
		}

		damageLevel = DeteriorationUtils.GetDamageLevel(this);
        yield break;
	}
	/// <summary>
	/// Second load phase: puts this wall back into its map cell and rebinds the reservation module,
	/// which may refer to agents that exist only after loading.
	/// </summary>
	public IEnumerator BindSaveData(ISerializableItem saveData)
	{
		WallSaveData wallSaveData = (WallSaveData)saveData;
		WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].wall = this;
		agentPlanReservableModule.BindSaveData(wallSaveData.agentPlanReservableModule).MoveNext();
		yield break;
	}

	/// <summary>
	/// Setup for a freshly built wall. It registers the cell, rolls starting hp and seeds salvage
	/// values, with a repair cost of zero for every salvage type.
	/// </summary>
	public void Init()
	{
		WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].wall = this;
		timePassed = 0;
		// Starting hp is 90 to 100 percent of max; with maxHP 200 it lands between 180 and 200.
		hp = wallAsset.maxHP * Random.Range(0.9f,1f);
		damageLevel = DeteriorationUtils.GetDamageLevel(this);
		// Salvage comes from the dedicated salvage table when one exists, and otherwise from the
		// full building cost. A resource listed twice would make Add throw.
		if (wallAsset.salvageProduction != null)
		{
			foreach (var resourceProduction in wallAsset.salvageProduction.production)
			{
				salvageResources.Add(resourceProduction.first.resourceName, resourceProduction.second);
				repairCost.Add(resourceProduction.first.resourceName, 0);
			}
		}
		else
		{
			foreach (var tuple in wallAsset.buildingCost)
			{
				salvageResources.Add(tuple.first.resourceName, tuple.second);
				repairCost.Add(tuple.first.resourceName, 0);
			}
		}

		Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
		if (zone != null)
		{
			zone.AddIAITargetable(this);
		}
		
		WorldManager.instance.targetConstructedEvent.Invoke(this);
	}

	/// <summary>
	/// Post-load wiring shared by new and loaded walls. It also assigns the access point lists that
	/// GetAccessPoints reads.
	/// </summary>
	public IEnumerator AfterLoadingFinished()
	{
		//Call this method only once
		if (hasExecutedAfterLoadingFinished) yield break;
		hasExecutedAfterLoadingFinished = true;

		if (WorldManager.instance.ReevaluateFriction(positionInGrid))
		{
			WorldManager.instance.InvokeWorldHasChanged(new List<Vector3Int>() { positionInGrid }, "Wall created changed friction");
		}

		WorldManager.instance.RegisterBlockingVegetationAtCell(positionInGrid);

		Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
		// Only deteriorating walls in a zone with no tenure go on the unowned repair list, and the
		// Contains check keeps them from being added twice.
		if (zone != null && wallAsset.deteriorates && zone.GetZoneTenure() == null && !WorldManager.instance.unownedObjectsForRepair.Contains(this))
		{
			WorldManager.instance.unownedObjectsForRepair.Add(this);
		}

		// A wall loaded while marked is registered again with the tenure owner, or with the
		// unowned list when there is no zone or no tenure, and its removal mark is repainted.
		if (isMarkedToBeRemoved)
        {
			if (zone != null)
            {
				if (zone.GetZoneTenure() != null)
                {
					zone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
				}
				else
                {
					if(WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false)
                    {
						WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
                    }
                }
            }
            else
            {
				if(WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false)
				{
					WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
				}
			}
			BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Wall, positionInGrid, 0);
		}

		accessPoints = wallAsset.CalculateAccessPoints(positionInGrid, 0);
        secondaryAccessPoints = wallAsset.CalculateSecondaryAccessPoints(positionInGrid, 0);

		agentPlanReservableModule.AfterLoadingFinished().MoveNext();

		Roof roof = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].roof;
		if (roof != null)
		{
			// With a roof over the cell, the roof tiles are recomputed, each from the other
			// tilemap, so that the wall-roof and non-wall-roof layers match the new wall.
			BuildManager.instance.roofsWallsTilemap.SetTile(positionInGrid, roof.GetRoofAsset().GetWallRoofTile(BuildManager.instance.roofsTilemap));
			BuildManager.instance.roofsTilemap.SetTile(positionInGrid, roof.GetRoofAsset().GetNonWallRoofTile(BuildManager.instance.roofsWallsTilemap));
		}

		// Deterioration is subscribed only when at least one orthogonal neighbour is free. Walls
		// boxed in on all four sides do not decay.
		if (wallAsset.deteriorates && HasFreeAccessPointForWall())
		{
			GameManager.instance.onMinuteTick.AddListener(DeterioriationMinuteTick);
		}
		// Building this wall can close a neighbour's last free side, so each adjacent wall
		// re-checks its own subscription.
		UpdateNeighboursIfShouldDeteriorate();
		UpdateDeteriorationVisual();
	}

	/// <summary>
	/// A side counts as free only inside the map and without a wall; the map edge counts as
	/// blocked.
	/// </summary>
	bool HasFreeAccessPointForWall(Vector3Int testPosition)
	{
		return WorldManager.IsWithinMapBoundaries(testPosition) && WorldManager.instance.mapData[testPosition.x, testPosition.y].wall == null;
	}

	bool HasFreeAccessPointForWall()
	{
		return HasFreeAccessPointForWall(positionInGrid + new Vector3Int(1, 0, 0)) ||
			HasFreeAccessPointForWall(positionInGrid + new Vector3Int(-1, 0, 0)) ||
			HasFreeAccessPointForWall(positionInGrid + new Vector3Int(0, 1, 0)) ||
			HasFreeAccessPointForWall(positionInGrid + new Vector3Int(0, -1, 0));
	}

	/// <summary>
	/// Removing before re-adding keeps repeated calls from subscribing the handler twice, and it
	/// drops the subscription once every side is blocked.
	/// </summary>
	public void UpdateIfShouldDeteriorate()
	{
		if (wallAsset.deteriorates)
		{
			GameManager.instance.onMinuteTick.RemoveListener(DeterioriationMinuteTick);
			if (HasFreeAccessPointForWall())
			{
				GameManager.instance.onMinuteTick.AddListener(DeterioriationMinuteTick);
			}
		}
	}

	void CheckNeighbourIfShouldDeteriorate(Vector3Int testPosition)
	{
		if (WorldManager.IsWithinMapBoundaries(testPosition))
		{
			Wall wall = WorldManager.instance.mapData[testPosition.x, testPosition.y].wall;
			if (wall != null)
			{
				wall.UpdateIfShouldDeteriorate();
			}
		}
	}
	
	public string GetTargetableDisplayName()
	{
		return LocalizationManager.GetDisplayName(wallAsset.wallName);
	}
	
	void UpdateNeighboursIfShouldDeteriorate()
	{
		CheckNeighbourIfShouldDeteriorate(positionInGrid + new Vector3Int(1, 0, 0));
		CheckNeighbourIfShouldDeteriorate(positionInGrid + new Vector3Int(-1, 0, 0));
		CheckNeighbourIfShouldDeteriorate(positionInGrid + new Vector3Int(0, 1, 0));
		CheckNeighbourIfShouldDeteriorate(positionInGrid + new Vector3Int(0, -1, 0));
	}

	/// <summary>
	/// Decay runs only while hp is above 10 percent of max. For example, with maxHP 100 and hp 11,
	/// a one-minute tick at speed 2 and multiplier 1 leaves hp at 9, and later ticks do nothing.
	/// </summary>
	void DeterioriationMinuteTick(uint minute, uint deltaMinutes)
	{
		if (hp / wallAsset.maxHP > 0.1f)
		{
			// Roofless cells use the weather's no-roof speed, and roofed cells use the regular
			// speed. Both rates are scaled by elapsed minutes and the structure degradation
			// difficulty multiplier.
			if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].roof == null)
			{
				hp = hp - (deltaMinutes * WeatherManager.instance.GetDeteriorationNoRoofSpeed() * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.StructureDegradation));
			}
			else
			{
				hp = hp - (deltaMinutes * WeatherManager.instance.GetDeteriorationSpeed() * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.StructureDegradation));
			}
			hp = Mathf.Max(hp, 0);
			DamageLevel newDamageLevel = DeteriorationUtils.GetDamageLevel(this);
			CheckForDeteriorationChange(newDamageLevel);
		}
	}

	void CheckForDeteriorationChange(DamageLevel newLevel)
	{
		// The managers receive both the old and the new level, so they must be called before
		// damageLevel is overwritten.
		if (newLevel != damageLevel)
		{
			BeautyManager.instance.UpdateBeautyByDeterioriation(this, damageLevel, newLevel);
			WeatherManager.instance.UpdateProtectionPercentageByDeterioriation(this, damageLevel, newLevel);
			damageLevel = newLevel;
			UpdateDeteriorationVisual();
		}
	}

	void UpdateDeteriorationVisual()
	{
		if (damageLevel == DamageLevel.None)
		{
			BuildManager.instance.wallsDeteriorationTilemap.SetTile(positionInGrid, null);
		}
		else
		{
			if (wallAsset.isFence)
			{
                // The crack tile arrays are indexed by the level's integer value minus one, so the
                // first level after None is expected to map to element 0.
                BuildManager.instance.wallsDeteriorationTilemap.SetTile(positionInGrid, BuildManager.instance.wallCrackTilesFence[(int)damageLevel - 1]);
			}
			else
			{
                BuildManager.instance.wallsDeteriorationTilemap.SetTile(positionInGrid, BuildManager.instance.wallCrackTiles[(int)damageLevel - 1]);
			}
		}
	}

	public Dictionary<ResourceName, int> GetSalvageResources()
	{
		return this.salvageResources;
	}

	public float GetTimePassed()
	{
		return this.timePassed;
	}
	public void SetTimePassed(float timePassed)
	{
		this.timePassed = timePassed;
	}
	public float GetHP()
	{
		return hp;
	}
	public float GetMaxHP()
	{
		return wallAsset.maxHP;
	}

	public bool Deteriorates()
	{
		return wallAsset.deteriorates;
	}

	/// <summary>
	/// Shifts salvage into repair cost in proportion to the share of hp lost, then lowers hp and
	/// removes the wall at zero.
	/// </summary>
	public void Damage(float amount)
	{
		// Clamping to hp makes a lethal hit subtract exactly hp, so the equality test against zero
		// below holds.
		if (amount > hp)
		{
			amount = hp;
		}
		// The keys are copied because the loop writes dictionary values, which would invalidate an
		// enumerator over the dictionary itself.
		List<ResourceName> resourceNames = new List<ResourceName>(salvageResources.Keys);
		for (int i = 0; i < resourceNames.Count; i++)
		{
			// Uses hp before it is reduced. With 10 wood, hp 50 and amount 20, (int)(10*20/50) =
			// 4, leaving salvage 6 and repair cost 4; when amount equals hp, everything moves.
			int value = (int)(salvageResources[resourceNames[i]] * amount / hp);
			salvageResources[resourceNames[i]] -= value;
			repairCost[resourceNames[i]] += value;
		}

		hp -= amount;

		if (hp == 0)
		{
			WallAsset.RemoveFromList(new List<Vector3Int>() { positionInGrid });
		}
		else
		{
			UpdateDamageOverlay();
		}
	}

	void UpdateDamageOverlay()
	{
		DamageLevel newDamageLevel = DeteriorationUtils.GetDamageLevel(this);
		CheckForDeteriorationChange(newDamageLevel);
	}

	public Dictionary<ResourceName, int> GetRepairCost()
	{
		return this.repairCost;
	}

	public bool CanSalvageResource(ResourceName resource)
	{
		return salvageResources.ContainsKey(resource) && salvageResources[resource] > 0;
	}

	/// <summary>
	/// Returns what the removed share of hp yields, using the same formula and inputs as Damage.
	/// The returned amounts therefore equal what Damage moves into repairCost.
	/// </summary>
	public List<ResourceCostTuple> SalvageWall(float amount)
	{
		if (amount > hp)
		{
			amount = hp;
		}
		List<ResourceCostTuple> returnList = new List<ResourceCostTuple>();
		foreach (var kvp in salvageResources)
		{
			// Types that truncate to zero are left out of the list, though Damage still runs for
			// them.
			int value = (int)(kvp.Value * amount / hp);
			if (value > 0)
			{
				returnList.Add(new ResourceCostTuple(kvp.Key, value));
			}
		}
		
		//Salvage random resource
		foreach (GameSettings.ChanceOnMininingResources chanceOnMiningResource in GameManager.instance.gameSettings.chanceOnMininingResources)
		{
			// Each configured bonus resource is rolled independently. The integer Random.Range
			// excludes its max, so the +1 makes minMaxRandomAmount.y a possible amount.
			if (UnityEngine.Random.Range(0f, 1f) <= chanceOnMiningResource.chance)
			{
				returnList.Add(new ResourceCostTuple(chanceOnMiningResource.resource.resourceName, UnityEngine.Random.Range(chanceOnMiningResource.minMaxRandomAmount.x, chanceOnMiningResource.minMaxRandomAmount.y + 1)));
			}
		}

		Damage(amount);

		return returnList;
	}

	public Vector3Int GetPosInGrid()
	{
		return this.positionInGrid;
	}

	public int GetNumID()
	{
		return this.wallID;
	}

	public void OnPrepareDestroyDBItem()
	{
	}

	public void OnDestroyDBItem()
	{
	}

	public bool CanReserve()
	{
		return !reserved;
	}

	public string GetID()
	{
		return "W_" + wallID;
	}

	public bool IsReserved()
	{
		return this.reserved;
	}

	/// <summary>
	/// Wraps the single direct reserver in a fresh list, which is empty when there is none.
	/// </summary>
	public List<AIAgent> GetReservers()
	{
		if (this.reserver == null)
		{
			return new List<AIAgent>();
		}
		else
		{
			List<AIAgent> returnList = new List<AIAgent>
			{
				this.reserver
			};
			return returnList;
		}
	}

	/// <summary>
	/// Holds one agent only; a second call replaces the previous reserver.
	/// </summary>
	public void ReserveAsTarget(AIAgent aiAgent)
	{
		this.reserved = true;
		this.reserver = aiAgent;
	}

	public void FreeAsTarget(AIAgent aiAgent)
	{
		this.reserved = false;
		this.reserver = null;
	}

	public WallAsset GetWallAsset()
    {
		return wallAsset;
    }

    public List<Vector3Int> GetRotateToPosInGrid()
    {
		List<Vector3Int> returnList = new List<Vector3Int>();
		returnList.Add(positionInGrid);
		return returnList;
    }

    /// <summary>
    /// Unregisters the wall from the DB, support, roof tiles, repair list, highlight, minute tick
    /// and vegetation, and notifies listeners through targetHasBeenRemoved.
    /// </summary>
    public void Remove()
    {
		BuildManager.instance.wallDB.RemoveFromDB(wallID);
		// Support is updated once either way. A marked wall already removed its support, and
		// unmarking with Destruction skips restoring it; an unmarked wall removes its support
		// here.
		if (isMarkedToBeRemoved)
        {
			TryRemoveMarkForRemoval(RemoveStructureInitiatorName.Destruction);
		}
        else
        {
			wallAsset.UpdateWallSupportIndex(positionInGrid, false);
		}

        if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].roof != null)
        {
			BuildManager.instance.roofsWallsTilemap.SetTile(positionInGrid, null);
		}
		
		WorldManager.instance.unownedObjectsForRepair.Remove(this);
		WorldManager.instance.targetHasBeenRemoved.Invoke(this);

		if (PlayerManager.instance.GetHighlightedObject() == this)
		{
			PlayerManager.instance.SetHighlightedObject(null);
		}
		
		if (wallAsset.deteriorates)
		{
			GameManager.instance.onMinuteTick.RemoveListener(DeterioriationMinuteTick);
		}
		// Freeing this cell can open a side for neighbours that were fully enclosed, so they
		// re-check their deterioration subscription.
		UpdateNeighboursIfShouldDeteriorate();
		BuildManager.instance.wallsDeteriorationTilemap.SetTile(positionInGrid, null);
		WorldManager.instance.UnregisterBlockingVegetationAtCell(positionInGrid);
	}

    /// <summary>
    /// Primary access points come first, each group sorted by distance to targetPos. aiAgent must
    /// not be null because its plan step is read.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int targetPos, AIAgent aiAgent)
    {
		List<IGridObject> accessGridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(this.accessPoints));
		accessGridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(accessGridObjects, targetPos);
		
		List<AccessPoint> returnList = new List<AccessPoint>();
		for (int i = 0; i < accessGridObjects.Count; i++)
		{
			returnList.Add((AccessPoint)accessGridObjects[i]);
		}

		// Secondary points are appended unless the agent's current step is mining or
		// vandalization, which restricts those activities to primary points.
		if(aiAgent.CAPlanStep == null || 
			(!(aiAgent.CAPlanStep.activity is MineActivity) && !(aiAgent.CAPlanStep.activity is ACCommitVandalization)))
		{
			accessGridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(this.secondaryAccessPoints));
			accessGridObjects = GridObjectUtils.SortGridObjectsByDistanceToTarget(accessGridObjects, targetPos);

			for (int i = 0; i < accessGridObjects.Count; i++)
			{
				returnList.Add((AccessPoint)accessGridObjects[i]);
			}
		}
		return returnList;
	}

	public string GetUIDetailText()
    {
		// Fogged cells hide every detail and show only the fog text.
		if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].fogOfWar == true)
        {
				return LocalizationManager.GetUIText("fogOfWar_mountain");
		}
		StringBuilder stringBuilder = new StringBuilder(LocalizationManager.GetDisplayName(wallAsset.wallName));

		foreach (var kvp in salvageResources)
		{
			stringBuilder.Append("\r\n").Append(LocalizationManager.GetDisplayName(kvp.Key)).Append(" ").Append(kvp.Value);
		}
		// The extra line is appended exactly when removing this wall would break the wall support
		// index.
		if (!wallAsset.CanBeRemovedWithoutBreakingWallSupportIndex(positionInGrid))
		{
			stringBuilder.Append("\r\n");
			stringBuilder.Append(LocalizationManager.GetUIText("UI_CanBeMarkedForRemoval"));
		}
		return stringBuilder.ToString();
    }

    /// <summary>
    /// Turning on instantiates a new highlight object at the cell centre. Turning off calls
    /// HighlightOff on the last one, which must exist by then.
    /// </summary>
    public void ToggleHighlight(bool val)
    {
        if (highlighted != val)
        {
            if (val)
            {
				if (IsHighlighted() == false)
                {
					GameObject newSelectionHighlight = GameObject.Instantiate(selectionHighlightPrefab);
					this.selectionHighlight = newSelectionHighlight.GetComponent<SelectionHighlight>();
					this.selectionHighlight.transform.position = WorldManager.instance.worldGrid.GetCellCenterLocal(positionInGrid);
					this.selectionHighlight.HighlightOn();
				}
            }
            else
            {
				this.selectionHighlight.HighlightOff();
			}
        }

		highlighted = val;
	}

    public bool IsHighlighted()
    {
        return highlighted;
    }

	//via ai, player or blueprint
    public bool TryMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName)
	{
        // Rejects the request when a blueprint already holds the mark, when the same initiator
        // marks again, on mountain terrain, when a decoration blueprint occupies any of the five
        // slots, or when removal would break wall support.
        if (isMarkedToBeRemoved && this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint)
        {
			return false;
        }
        if(isMarkedToBeRemoved && removeStructureInitiatorName == this.removeStructureInitiatorName)
        {
			return false;
        }
        if(WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].terrainType == TerrainTypeName.Mountain)
        {
			return false;
        }
        for (int i = 0; i < 5; i++)
        {
            if (WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].decorationBlueprint[i] != null)
            {
				return false;
            }
        }

        if (wallAsset.CanBeRemovedWithoutBreakingWallSupportIndex(positionInGrid) == false)
        {
			return false;
        }

        // Support is released only on the first mark. When another initiator re-marks an already
        // marked wall, it is not released a second time.
        if (isMarkedToBeRemoved == false)
        {
			wallAsset.UpdateWallSupportIndex(positionInGrid, false);
		}

		BuildManager.instance.PaintRemovalMarkTilemapVisual(BuildMenuAssetType.Wall, positionInGrid, 0);

		this.removeStructureInitiatorName = removeStructureInitiatorName;
		isMarkedToBeRemoved = true;

		// Ownership follows the zone's tenure: the tenure owner tracks the mark, and walls with no
		// zone or no tenure go on the unowned list without duplicates.
		Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
		if (zone != null)
        {
			if (zone.GetZoneTenure() != null)
			{
				zone.GetZoneTenure().GetOwner().AddObjectMarkedToBeRemoved(this);
			}
			else
            {
				if(WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false)
                {
					WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
				}
			}
		}
		else
        {
			if(WorldManager.instance.unownedObjectsMarkedToBeRemoved.Contains(this) == false)
            {
				WorldManager.instance.unownedObjectsMarkedToBeRemoved.Add(this);
			}
		}
		//mark triggered next to places as well
		for (int i = 0; i < 5; i++)
		{
			BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Decoration, new List<Vector3Int>() { positionInGrid }, removeStructureInitiatorName, i);
		}

		// A neighbouring wall may hold a decoration in the slot that placementIndicies gives for
		// that direction, so that slot is marked as well.
		for (int j = 0; j < 4; j++)
		{
			Vector3Int nextPosition = new Vector3Int(positionInGrid.x + Dictionaries.directions[j, 0], positionInGrid.y + Dictionaries.directions[j, 1], 0);
			if (WorldManager.IsWithinMapBoundaries(nextPosition) == false)
			{
				continue;
			}

			Wall wall = WorldManager.instance.mapData[nextPosition.x, nextPosition.y].wall;
			if (wall != null)
			{
				BuildManager.instance.TryMarkObjectsForRemoval((int)BuildableObjectType.Decoration, new List<Vector3Int>() { nextPosition }, removeStructureInitiatorName, Dictionaries.placementIndicies[j]);
			}
		}
		
		return true;
    }


	//via ai, player or blueprint
    public bool TryRemoveMarkForRemoval(RemoveStructureInitiatorName removeStructureInitiatorName)
	{
		// Fails when the wall is unmarked, or when a Selected request tries to clear a blueprint's
		// mark.
		if(isMarkedToBeRemoved == false || (this.removeStructureInitiatorName == RemoveStructureInitiatorName.Blueprint && removeStructureInitiatorName == RemoveStructureInitiatorName.Selected))
        {
			return false;
        }

		BuildManager.instance.EraseRemovalMarkTilemapVisual(BuildMenuAssetType.Wall, positionInGrid, 0);

		isMarkedToBeRemoved = false;

		Zone zone = WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
		if (zone != null)
        {
			if (zone.GetZoneTenure() != null)
			{
				zone.GetZoneTenure().GetOwner().RemoveObjectMarkedToBeRemoved(this);
			}
        }
		BlueprintManager.instance.OnMarkForRemovalRemoved(this);
		
		// Destruction leaves support off because the wall is about to disappear; any other
		// initiator restores the support removed at marking time.
		if (removeStructureInitiatorName != RemoveStructureInitiatorName.Destruction)
        {
			wallAsset.UpdateWallSupportIndex(positionInGrid, true);
		}

		//mark triggered next to places as well
		for (int i = 0; i < 5; i++)
		{
			BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, new List<Vector3Int>() { positionInGrid }, removeStructureInitiatorName, i);
		}
		for (int j = 0; j < 4; j++)
		{
			Vector3Int nextPosition = new Vector3Int(positionInGrid.x + Dictionaries.directions[j, 0], positionInGrid.y + Dictionaries.directions[j, 1], 0);
			if (WorldManager.IsWithinMapBoundaries(nextPosition) == false)
			{
				continue;
			}

			Wall wall = WorldManager.instance.mapData[nextPosition.x, nextPosition.y].wall;
			if (wall != null)
			{
				BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, new List<Vector3Int>() { nextPosition }, removeStructureInitiatorName, Dictionaries.placementIndicies[j]);
			}
		}

		return true;
    }

    public bool IsMarkedForRemoval()
    {
		return isMarkedToBeRemoved;
    }

    /// <summary>
    /// Returns false when any of the five decoration slots on this cell is filled, or when an
    /// adjacent wall holds a decoration in the slot facing this direction.
    /// </summary>
    public bool CanBeRemoved()
    {
		bool canBeRemoved = true;
		for (int i = 0; i < 5; i++)
		{
			if(BuildManager.instance.GetBuildableObject(positionInGrid, BuildableObjectType.Decoration, i) != null)
			{
				canBeRemoved = false;
				break;
            }
		}

		for (int j = 0; j < 4; j++)
		{
			Vector3Int nextPosition = new Vector3Int(positionInGrid.x + Dictionaries.directions[j, 0], positionInGrid.y + Dictionaries.directions[j, 1], 0);
			if (WorldManager.IsWithinMapBoundaries(nextPosition) == false)
			{
				continue;
			}

			Wall wall = WorldManager.instance.mapData[nextPosition.x, nextPosition.y].wall;
			if (wall != null && BuildManager.instance.GetBuildableObject(nextPosition, BuildableObjectType.Decoration,  Dictionaries.placementIndicies[j]) != null)
			{
				canBeRemoved = false;
				break;
			}
		}
		return canBeRemoved;
	}

    public Zone GetOwningZone()
    {
		return WorldManager.instance.mapData[positionInGrid.x, positionInGrid.y].zone;
    }

	public IBuildableObjectAsset GetBuildableObjectAsset()
	{
		return wallAsset;
	}

	public DamageLevel GetDeterioration()
	{
		return damageLevel;
	}

	/// <summary>
	/// Restores hp to 90 to 100 percent of max and refreshes the damage level. It does not move
	/// repairCost back into salvage.
	/// </summary>
	public void RepairDeterioration()
	{
		hp = wallAsset.maxHP * Random.Range(0.9f, 1f);
		DamageLevel newDamageLevel = DeteriorationUtils.GetDamageLevel(this);
		CheckForDeteriorationChange(newDamageLevel);
	}

    public List<Vector3Int> GetCollisionMask()
    {
		List<Vector3Int> returnList = new List<Vector3Int>();
		returnList.Add(positionInGrid);
		return returnList;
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
	/// True when another agent holds the direct reservation, or when the plan module reports a
	/// planned reserver besides ignoreAgent.
	/// </summary>
	public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
	{
		return (IsReserved() && reserver != ignoreAgent) || agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
	}

	/// <summary>
	/// Appends the direct reserver, if any, to the module's list of planned reservers.
	/// </summary>
	public List<AIAgent> GetCurrentAndPlannedReservers()
	{
		List<AIAgent> reservers = agentPlanReservableModule.GetReservers();
		if(reserver != null)
        {
			reservers.Add(reserver);
        }
		return reservers;
	}

	public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
	{
		List<ReserverWithActivity> reservers = agentPlanReservableModule.GetReserversWithActivity();
		if (reserver != null)
		{
			// The activity is null when the reserver has no current plan step.
			reservers.Add(new ReserverWithActivity(reserver, reserver.CAPlanStep?.activity));
		}
		return reservers;
	}

	public int GetMaxReservers()
    {
		return 1;
    }

	/// <summary>
	/// Prices the asset's resource cost at its salvage ratio.
	/// </summary>
	public int GetWealthValue()
	{
		return Utils.CalculatePrice(this.wallAsset.GetResourceCost(), wallAsset.salvageRatio);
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

    /// <summary>
    /// Unlike Damage, a hit lowers hp without shifting salvage into repair cost. Damage of zero or
    /// less is treated as deflected and only plays a sound.
    /// </summary>
    public void OnHit(float damage, AudioPlayer audioPlayer)
    {
		//a hit without damage is deflected
		if (damage > 0)
		{
			hp = hp - damage;
			// Hp is floored at zero, so a hit larger than the remaining hp still ends exactly at
			// zero and triggers removal below.
			hp = Mathf.Max(hp, 0);
			DamageLevel newDamageLevel = DeteriorationUtils.GetDamageLevel(this);
			if (newDamageLevel != damageLevel)
			{
				BeautyManager.instance.UpdateBeautyByDeterioriation(this, damageLevel, newDamageLevel);
				WeatherManager.instance.UpdateProtectionPercentageByDeterioriation(this, damageLevel, newDamageLevel);
				damageLevel = newDamageLevel;
				UpdateDeteriorationVisual();
			}
			if (hp == 0)
			{
				wallAsset.RemoveObject(this);
			}
		}
		else
        {
			audioPlayer.PlaySFX(new SFXData(SFXName.DamageDeflected_Structure, 0, 0));
		}
	}
}
