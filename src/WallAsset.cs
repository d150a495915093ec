/*
 * Defines a wall or fence type as a Unity asset and places, restores and removes its walls on the
 * world grid. Building a wall takes a new ID from the wall database, sets the walls tilemap tile,
 * raises the support counts of nearby map cells, and registers the wall. Removing a wall clears
 * the tile and the map entry and raises one world-changed event. Placement checks read the map
 * cell, any existing wall or blueprint, and the roof support counts. Tinted and preview tile
 * copies are made on first use and kept in non-serialized fields.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "WallType", menuName = "Build Objects/Wall", order = 1)]
public class WallAsset : ScriptableObject, IBuildMenuAsset, IBuildableObjectAsset
{
	public WallTile wallTile;
	public WallName wallName;
	public List<ResourceCostTupleSO> buildingCost;

	/// <summary>
	/// Returned by GetSalvageRatio; the inspector limits it to the 0 to 1 range.
	/// </summary>
	[Range(0, 1)]
	public float salvageRatio = 1;

	public ProductionRecipe salvageProduction;
	public string UIFlavorTextKey;

	public GoalGroupName unlockedByGroupName;
	public GoalGroupChapterName unlockedByChapter;
	public bool unlockOnGroupStart = true;

	public bool IsUnlockedByGoals()
	{
		return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, unlockOnGroupStart);
	}

	/// <summary>
	/// Tinted blueprint tiles keyed by tier name and by whether a builder is assigned. The field is
	/// not serialized, so it starts null and is filled on demand.
	/// </summary>
	[NonSerialized]
	Dictionary<(BuildableTierName, bool), Tile> buildingTileCache;
	[NonSerialized]
	Tile buildTile;
	[NonSerialized]
	Tile errorTile;
	public bool animalNeutral;
	[Header("Construction")]
	public int constructTime = 60 * 60;
	public int deconstructTime = 30 * 60; //should be lower than construct time
	[Range(0, 1)]
	public float temperatureProtectionPercentage = 0.5f;
	public InsulationRating insulationRating;
	/// <summary>
	/// A copy of the wall tile is made and tinted once for each tier and builder flag, then reused.
	/// Rotation and variation are not part of the key. For example, two calls for the same tier
	/// with hasAssignedBuilder true return the same Tile object. Flipping the flag creates a second
	/// copy with the unassigned blueprint colour.
	/// </summary>
	public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder)
	{
		if (buildingTileCache == null)
		{
			buildingTileCache = new Dictionary<(BuildableTierName, bool), Tile>();
		}
		BuildableTierDefinition buildableTierDefinition = GetBuildableTierDefinition();
		BuildableTierName tierName = buildableTierDefinition.buildableTierName;
		var cacheKey = (tierName, hasAssignedBuilder);
		if (!buildingTileCache.ContainsKey(cacheKey))
		{
			// Instantiating a copy keeps the tint off the shared wallTile asset, which the real
			// tilemap also uses.
			var result = Instantiate(GetTileFromRotation(rotation, variationID));
			if (hasAssignedBuilder)
			{
				result.color = buildableTierDefinition.blueprintAssignedColor;
			}
			else
			{
				result.color = buildableTierDefinition.blueprintUnassignedColor;
			}
			buildingTileCache.Add(cacheKey, result);
		}
		return buildingTileCache[cacheKey];
	}

	/// <summary>
	/// A wall has a single tile, so rotation and variation do not change the result.
	/// </summary>
	public Tile GetTileFromRotation(int rotation, int variationID)
	{
		return wallTile;
	}

	public bool CanBeBuiltByPlayer()
	{
		return true;
	}

	public bool isMountain;
	public MountainType mountainType;
	public bool isAnimalJumpable;

	/// <summary>
	/// A wall fills only its own cell, as GetCoveredGridspots also shows, so there is no offset.
	/// </summary>
	public Vector3Int GetOffsetFromRotation(int rotation)
	{
		return Vector3Int.zero;
	}

	public int GetDeconstructTime()
	{
		return deconstructTime;
	}

	public int GetConstructTime()
	{
		return constructTime;
	}

	/// <summary>
	/// The order of steps is: take an ID, create the wall, draw its tile, count it toward roof
	/// support, initialise it, then register it under the same ID in the wall database.
	/// </summary>
	public IBuildableObject ConstructObject(Vector3Int pos, int rotation, int visualVariationID = 0, bool fromGeneration = true)
	{
		int newID = BuildManager.instance.wallDB.GetNewID();
		Wall wall = new Wall(this, pos, newID);
		BuildManager.instance.wallsTilemap.SetTile(pos, wallTile);
		UpdateWallSupportIndex(pos, true);
		wall.Init();
		// MoveNext runs the coroutine only up to its first yield; any later steps are not run
		// here.
		wall.AfterLoadingFinished().MoveNext();
		BuildManager.instance.wallDB.AddToDB(newID, wall);

		return wall;
	}

	/// <summary>
	/// Adds or subtracts one from wallSupportIndex for every in-bounds cell in a square centred on
	/// pos. For example, a range of 2 covers a 5x5 block, which is 25 cells. Cells past the map
	/// edge are skipped. Fences never change the counts.
	/// </summary>
	public void UpdateWallSupportIndex(Vector3Int pos, bool positive)
	{
		if (!isFence)
		{
			int supportRange = GameManager.instance.gameSettings.wallSupportCellRange;
			for (int i = -supportRange; i <= supportRange; i++)
			{
				for (int j = -supportRange; j <= supportRange; j++)
				{
					Vector3Int posToUpdate = new Vector3Int(pos.x + i, pos.y + j, 0);
					if (WorldManager.IsWithinMapBoundaries(posToUpdate))
					{
						if (positive)
						{
							WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].wallSupportIndex += 1;
						}
						else
						{
							WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].wallSupportIndex -= 1;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Collects the map access point of each surrounding position that passes
	/// FilterValidGridObjects.
	/// </summary>
	public List<AccessPoint> CalculateAccessPoints(Vector3Int posInGrid, int rotation)
    {
        List<IGridObject> surroundingGridObjects = GridObjectUtils.FilterValidGridObjects(
            new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(posInGrid, false, true))
        );
        var accessPoints = new List<AccessPoint>();
        for (int i = 0; i < surroundingGridObjects.Count; i++)
        {
            var pos = surroundingGridObjects[i].GetPosInGrid();
            accessPoints.Add(WorldManager.instance.mapData[pos.x, pos.y].accessPoint);
        }
        return accessPoints;
    }

    /// <summary>
    /// Checks the eight cells at distance two: two steps along each axis and one step along each
    /// diagonal. Out-of-bounds cells are skipped, so near the map edge fewer than eight points come
    /// back.
    /// </summary>
    public List<AccessPoint> CalculateSecondaryAccessPoints(Vector3Int posInGrid, int rotation)
    {
        List<IGridObject> surroundingGridObjects = new List<IGridObject>
        {
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(2, 0, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(-2, 0, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(0, 2, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(0, -2, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(1, 1, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(-1, 1, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(-1, -1, 0)),
            new GridObjectPositionWrapper(posInGrid + new Vector3Int(1, -1, 0)),
        };

        var accessPoints = new List<AccessPoint>();
        for (int i = 0; i < surroundingGridObjects.Count; i++)
        {
            var pos = surroundingGridObjects[i].GetPosInGrid();
            if(WorldManager.IsWithinMapBoundaries(pos))
            {
                accessPoints.Add(WorldManager.instance.mapData[pos.x, pos.y].accessPoint);
            }
        }
        return accessPoints;
    }

    public bool isFence;
    public float GetBuildPriority()
	{
		return 30;
	}

	[Header("Beauty level")]
	public BeautyRating beautyRating;
	public int beautyValue;
	public int beautyRadius;

	public bool automateBuildingTier;
	public BuildableTierDefinition buildableTier;
	[Header("Deterioration")]
	public float maxHP;
	public bool deteriorates;
	public DeteriorationRating deteriorationRating;
	public float defenceBonus;

	public BeautyRating GetBeautyRating()
	{
		return beautyRating;
	}

	public DeteriorationRating GetDeteriorationRating()
	{
		return deteriorationRating;
	}

	public InsulationRating GetInsulationRating()
	{
		return insulationRating;
	}

	public bool IsWalkable()
	{
		return false;
	}

	public int GetBeautyValue()
	{
		return beautyValue;
	}

	public int GetBeautyRadius()
	{
		return beautyRadius;
	}
	public List<Vector3Int> GetCoveredGridspots(Vector3Int posInGrid, int rotation)
	{
		List<Vector3Int> result = new List<Vector3Int>();
		result.Add(posInGrid);
		return result;
	}

	public BuildMenuAssetType GetBuildMenuAssetType()
	{
		return BuildMenuAssetType.Wall;
	}

	public string GetUIFlavorText()
	{
		return LocalizationManager.GetFlavorText(wallName);
	}

	public List<ResourceCostTupleSO> GetResourceCost()
	{
		return buildingCost;
	}

	public float GetSalvageRatio()
    {
        return salvageRatio;
    }

	public string GetName()
	{
		return LocalizationManager.GetDisplayName(wallName);
	}

	public Sprite GetMenuGraphics()
	{
		return wallTile.sprite;
	}

	public Color GetTileSpriteColor()
	{
		return wallTile.color;
	}

	/// <summary>
	/// Made on first call and then reused. The error tile below is a separate copy, so changing one
	/// does not affect the other.
	/// </summary>
	public Tile GetBuildTile()
	{
		if (buildTile == null)
		{
			buildTile = GetInstanceOfTile();
		}
		return buildTile;
	}

	public Tile GetErrorTile()
	{
		if (errorTile == null)
		{
			errorTile = GetInstanceOfTile();
		}
		return errorTile;
	}

	public PlayerManagerState GetBuildState()
	{
		return PlayerManagerState.BuildWall;
	}

	/// <summary>
	/// Removes walls at each in-bounds position that has a tile on the walls tilemap. Returns true
	/// if any position was handled, and raises a single world-changed event for the whole list.
	/// </summary>
	public static bool RemoveFromList(List<Vector3Int> posList, bool withMountains = false)
	{
		bool removed = false;
		foreach (Vector3Int pos in posList)
		{
			if (WorldManager.IsWithinMapBoundaries(pos) && BuildManager.instance.wallsTilemap.HasTile(pos))
			{
				// Mountain cells are left alone unless withMountains is set.
				if (withMountains || WorldManager.instance.mapData[pos.x, pos.y].terrainType != TerrainTypeName.Mountain)
				{
					Wall wall = WorldManager.instance.mapData[pos.x, pos.y].wall;
					if (wall != null)
					{
						BuildManager.instance.wallsTilemap.SetTile(pos, null);
						WorldManager.instance.mapData[pos.x, pos.y].wall.Remove();
						WorldManager.instance.mapData[pos.x, pos.y].wall = null;
					}
					// A removed mountain wall turns the cell into bedrock.
					if (WorldManager.instance.mapData[pos.x, pos.y].terrainType == TerrainTypeName.Mountain)
					{
						WorldGenerator.Terraform(TerrainTypeName.Bedrock, pos);
					}
					if (WorldManager.instance.mapData[pos.x, pos.y].zone != null)
					{
						// The wall is still passed to the zone, even though the map entry has
						// already been set to null above.
						WorldManager.instance.mapData[pos.x, pos.y].zone.RemoveIAITargetable(wall);
					}
					WorldManager.instance.ReevaluateFriction(pos);
					removed = true;
				}
			}
		}
		if (removed)
		{
			WorldManager.instance.InvokeWorldHasChanged(posList, "Wall removed");
		}
		return removed;
	}

	/// <summary>
	/// Creates a new tile of the same runtime type as wallTile and copies its sprites, randomCenter
	/// and behaviour. gameObject is set to null, so the copy spawns no object.
	/// </summary>
	public Tile GetInstanceOfTile()
	{
		WallTile arrowTile = ScriptableObject.CreateInstance(wallTile.GetType()) as WallTile;
		arrowTile.gameObject = null;
		arrowTile.sprites = wallTile.sprites;
		arrowTile.randomCenter = wallTile.randomCenter;
		arrowTile.behavior = wallTile.behavior;
		return arrowTile;
	}

	/// <summary>
	/// The spot is refused if it is off the map, or if this same wall type is already there. It is
	/// also refused when replacing the existing wall would leave a roof unsupported, when the
	/// terrain is water or mountain, or when a structure blueprint is present. A wall blueprint
	/// refuses it too if it is of this type or if one is a fence and the other is not. A different
	/// wall of the same kind can be replaced.
	/// </summary>
	public bool CanPlaceBlueprint(Vector3Int pos)
	{
		bool availableSpot = true;
		if (WorldManager.IsWithinMapBoundaries(pos))
		{
			var existingWallAsset = WorldManager.instance.mapData[pos.x, pos.y].wall?.GetWallAsset();
			if(existingWallAsset == this)
            {
				availableSpot = false;
            }

			if(existingWallAsset != null && !existingWallAsset.CanBeRemovedWithoutBreakingWallSupportIndex(pos))
            {
				availableSpot = false;
            }

			if (WorldManager.instance.mapData[pos.x, pos.y].terrainType == TerrainTypeName.Water || WorldManager.instance.mapData[pos.x, pos.y].terrainType == TerrainTypeName.Mountain)
			{
				availableSpot = false;
			}
			if (WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint != null)
			{
                // The cast assumes every wall blueprint on the map was made from a WallAsset.
                var existingBlueprintAsset = (WallAsset)WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint.GetBuildableObjectAsset();
                if (existingBlueprintAsset == this || existingBlueprintAsset.isFence != this.isFence)
                {

					availableSpot = false;
				}
			}
            if (BlueprintManager.instance.HasBlueprint(pos, BuildMenuAssetType.Structure))
            {
				availableSpot = false;
            }

			
		}
		else
		{
			availableSpot = false;
		}
		return availableSpot;
	}

	/// <summary>
	/// Fences always pass. Otherwise the square around the cell is scanned as in
	/// UpdateWallSupportIndex. The check fails if any cell has a roof with a support count of 1 or
	/// less, or a roof blueprint with a support count of 1 or less and a blueprint support count of
	/// 0 or less. For example, with a range of 1, a roofed neighbour whose count is 1 is held up
	/// only by this wall, so the result is false.
	/// </summary>
	public bool CanBeRemovedWithoutBreakingWallSupportIndex(Vector3Int positionInGrid)
    {
		if (isFence)
		{
			return true;
		}
		int supportRange = GameManager.instance.gameSettings.wallSupportCellRange;
		for (int i = -supportRange; i <= supportRange; i++)
		{
			for (int j = -supportRange; j <= supportRange; j++)
			{
				Vector3Int posToUpdate = new Vector3Int(positionInGrid.x + i, positionInGrid.y + j, 0);
				if (WorldManager.IsWithinMapBoundaries(posToUpdate))
				{
					if ((WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].roof != null && WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].wallSupportIndex <= 1) ||
						(WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].roofBlueprint != null && WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].wallSupportIndex <= 1 && WorldManager.instance.mapData[posToUpdate.x, posToUpdate.y].blueprintWallSupportIndex <= 0))
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Clears any structure on the cell first, then builds the wall with rotation 0.
	/// </summary>
	public void CreateInstanceOf(Vector3Int pos)
	{
		if (WorldManager.instance.mapData[pos.x, pos.y].structure != null)
		{
			List<Vector3Int> list = new List<Vector3Int>();
			list.Add(pos);
			StructureAsset.RemoveFromList(list);
		}
		ConstructObject(pos, 0);
	}

	/// <summary>
	/// Keeps the saved ID instead of taking a new one, and runs LoadSaveData only up to its first
	/// yield.
	/// </summary>
	public Wall RestoreInstanceOf(WallSaveData saveData)
	{
		Wall wall = new Wall(this, saveData.positionInGrid, saveData.wallID);
		BuildManager.instance.wallsTilemap.SetTile(saveData.positionInGrid, wallTile);
		wall.LoadSaveData(saveData).MoveNext();
		return wall;
	}

	public BuildableObjectType GetBuildableObjectType()
	{
		return BuildableObjectType.Wall;
	}

	public int GetSpecificNameID()
	{
		return (int)wallName;
	}

	public void RemoveObject(IBuildableObject buildableObject)
	{
		List<Vector3Int> list = new List<Vector3Int>();
		list.Add(((Wall)buildableObject).GetPosInGrid());
		RemoveFromList(list);
	}

	public BuildableTierName GetBuildableTier()
	{
		return GetBuildableTierDefinition().buildableTierName;
	}

	/// <summary>
	/// When the construction-tiers module is off, every wall uses the Default tier definition and
	/// the assigned buildableTier is ignored.
	/// </summary>
	public BuildableTierDefinition GetBuildableTierDefinition()
	{
		if (!GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers))
		{
			return BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Default];
		}
		return buildableTier;
	}

	/// <summary>
	/// Unity calls this when the asset is edited, so beautyValue always tracks the rating and any
	/// inspector value is overwritten. For example, a rating whose enum value is 3 gives 6.
	/// </summary>
	public void OnValidate()
	{
		beautyValue = (int)beautyRating * 2;
	}
}
