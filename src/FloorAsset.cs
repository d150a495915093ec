/*
 * Defines a floor as a Unity asset that the build menu and construction code query for tiles,
 * costs, timings, beauty and placement rules. CanPlaceBlueprint decides whether a cell may take
 * this floor, and ConstructObject or CreateInstanceOf turns it into a tile plus a Floor registered
 * in floorDB. RemoveFromList clears floors again and announces the change once per batch. DirtPath
 * and GrassField are handled apart: they reshape terrain and create no Floor object. Tiles handed
 * out for blueprints and previews are per-asset copies kept in non-serialized fields and built
 * lazily on first request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "FloorType", menuName = "Build Objects/Floor", order = 2)]
public class FloorAsset : ScriptableObject, IBuildMenuAsset, IBuildableObjectAsset
{
    public FloorTile floorTile;
    public FloorType floorType = FloorType.Indoor;
    /// <summary>
    /// Kept between 0 and 1 by the inspector and returned unchanged by GetSalvageRatio.
    /// </summary>
    [Range(0, 1)]
    public float salvageRatio = 1;

    public FloorName floorName;
    public List<ResourceCostTupleSO> buildingCost;

    public string UIFlavorTextKey;

    public GoalGroupName unlockedByGroupName;
    public GoalGroupChapterName unlockedByChapter;
    public bool unlockOnGroupStart = true;

    public bool automateBuildingTier;
    public BuildableTierDefinition buildableTier;

    [Header("Construction")]
    public int constructTime = 1800;
    public int deconstructTime = 900; //50% of construction time
    /// <summary>
    /// GetBuildPriority casts this to int and then to float, so the enum's numeric value is the
    /// priority itself.
    /// </summary>
    public BuildPriorityLayer buildPriorityLayer = BuildPriorityLayer.Unimportant;

    [Header("Beauty level")]
    public BeautyRating beautyRating;

    /// <summary>
    /// Overwritten from beautyRating in OnValidate, so a value typed here in the inspector does not
    /// survive.
    /// </summary>
    public int beautyValue;
    public int beautyRadius;

    [System.NonSerialized]
    Dictionary<(BuildableTierName, bool), Tile> buildingTileCache;
    [System.NonSerialized]
    Tile buildTile;
    [System.NonSerialized]
    Tile errorTile;

    public bool IsUnlockedByGoals() { return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, unlockOnGroupStart); }

    // BUILDING INFO

    public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder)
    {
        if (buildingTileCache == null) { buildingTileCache = new Dictionary<(BuildableTierName, bool), Tile>(); }

        // The key uses the tier in force at call time: with the ConstructionTiers module off, it
        // becomes (Default, flag) whatever buildableTier holds.
        BuildableTierDefinition buildingTier = GetBuildableTierDefinition();
        BuildableTierName buildingTierName = buildingTier.buildableTierName;
        // Rotation and variationID are not part of the key, and GetTileFromRotation ignores them
        // for floors, so one tile per key is enough. Example: the first call with (Default, true)
        // clones floorTile, tints it blueprintAssignedColor and stores it. Later calls with the
        // same pair return that same clone.
        if (!buildingTileCache.ContainsKey((buildingTierName, hasAssignedBuilder)))
        {
            Tile instance = Object.Instantiate(GetTileFromRotation(rotation, variationID));
            instance.color = hasAssignedBuilder ? buildingTier.blueprintAssignedColor : buildingTier.blueprintUnassignedColor;
            buildingTileCache.Add((buildingTierName, hasAssignedBuilder), instance);
        }
        return buildingTileCache[(buildingTierName, hasAssignedBuilder)];
    }

    public Tile GetTileFromRotation(int rotation, int variationID)
    {
        return floorTile;
    }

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
    /// The floor name picks the path. DirtPath and GrassField only terraform the cell and return
    /// null, so callers must accept a null result. Every other floor becomes a Floor object with a
    /// fresh floorDB ID. rotation, visualVariationID and fromGeneration are not read.
    /// </summary>
    public IBuildableObject ConstructObject(Vector3Int pos, int rotation, int visualVariationID = 0, bool fromGeneration = true)
    {
        if (floorName == FloorName.DirtPath)
        {
            WorldGenerator.Terraform(TerrainTypeName.Clay, pos);
            WorldManager.MapData mapData = WorldManager.instance.mapData[pos.x, pos.y];
            // Runs after Terraform, so the cell data it updates already has clay terrain.
            mapData.SetClayWalkOverPercentageByMode();
            // Only a wild plant is removed from the new dirt path; any other structure on the cell
            // stays.
            if (mapData.structure != null && mapData.structure.GetStructureAsset().structureName == StructureName.WildPlant)
            {
                List<Vector3Int> positions = new List<Vector3Int>();
                positions.Add(pos);
                StructureAsset.RemoveFromList(positions);
            }
            return null;
        }
        else if (floorName == FloorName.GrassField)
        {
            WorldGenerator.Terraform(TerrainTypeName.Grass, pos);
            // Walk-over and growth values are reset after the cell turns to grass, rather than
            // being carried over from its earlier terrain.
            WorldManager.instance.mapData[pos.x, pos.y].ResetWalkOverPercentage();
            WorldManager.instance.mapData[pos.x, pos.y].ResetTerrainGrowth();
            return null;
        }
        else
        {
            int id = BuildManager.instance.floorDB.GetNewID();
            Floor floor = new Floor(this, pos, id);
            BuildManager.instance.floorsTilemap.SetTile(pos, floorTile);
            // Init runs before AfterLoadingFinished. A single MoveNext advances that enumerator
            // only to its first yield, so any later steps are not run here.
            floor.Init();
            floor.AfterLoadingFinished().MoveNext();
            // Registered only after setup, under the same ID that was passed to the Floor
            // constructor.
            BuildManager.instance.floorDB.AddToDB(id, floor);
            return floor;
        }
    }

    /// <summary>
    /// Collects the access points of the neighbour cells that GetSurroundingPositions returns and
    /// FilterValidGridObjects keeps. rotation is unused because a floor covers one cell.
    /// </summary>
    public List<AccessPoint> CalculateAccessPoints(Vector3Int posInGrid, int rotation = 0)
    {
        List<IGridObject> validGridObjects = GridObjectUtils.FilterValidGridObjects(new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(posInGrid, false, true)));
        List<AccessPoint> calculatedAccessPoints = new List<AccessPoint>();

        for (int i = 0;i < validGridObjects.Count;i++)
        {
            Vector3Int posGridObject = validGridObjects[i].GetPosInGrid();
            calculatedAccessPoints.Add(WorldManager.instance.mapData[posGridObject.x, posGridObject.y].accessPoint);
        }

        return calculatedAccessPoints;
    }

    /// <summary>
    /// Builds a second ring of eight cells: the four cells two steps away along each axis and the
    /// four diagonal neighbours. Example: for (5,5) that is (7,5), (3,5), (5,7), (5,3), (6,6),
    /// (4,6), (4,4) and (6,4). Only the bounds check filters them, not FilterValidGridObjects, so
    /// near a map edge fewer than eight access points come back.
    /// </summary>
    public List<AccessPoint> CalculateSecondaryAccessPoints(Vector3Int posInGrid, int rotation = 0)
    {
        List<IGridObject> wrappedPositions = new List<IGridObject>();
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(2, 0, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(-2, 0, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(0, 2, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(0, -2, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(1, 1, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(-1, 1, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(-1, -1, 0)));
        wrappedPositions.Add(new GridObjectPositionWrapper(posInGrid + new Vector3Int(1, -1, 0)));
        List<IGridObject> validGridObjects = wrappedPositions;
        List<AccessPoint> calculatedAccessPoints = new List<AccessPoint>();

        for (int i = 0;i < validGridObjects.Count;i++)
        {
            if (WorldManager.IsWithinMapBoundaries(validGridObjects[i].GetPosInGrid()))
            {
                Vector3Int posGridObject = validGridObjects[i].GetPosInGrid();
                calculatedAccessPoints.Add(WorldManager.instance.mapData[posGridObject.x, posGridObject.y].accessPoint);
            }
        }

        return calculatedAccessPoints;
    }

    // I OBJECT INFO

    public bool CanBeBuiltByPlayer()
    {
        return true;
    }

    public float GetBuildPriority()
    {
        return (int)this.buildPriorityLayer;
    }

    public BeautyRating GetBeautyRating()
    {
        return beautyRating;
    }

    public DeteriorationRating GetDeteriorationRating()
    {
        return DeteriorationRating.NoDeterioration;
    }

    public InsulationRating GetInsulationRating()
    {
        return InsulationRating.NoInsulation;
    }

    public bool IsWalkable() { return true; }

    public int GetBeautyValue()
    {
        return beautyValue;
    }

    public int GetBeautyRadius()
    {
        return beautyRadius;
    }

    /// <summary>
    /// A floor covers just its own cell, whatever the rotation.
    /// </summary>
    public List<Vector3Int> GetCoveredGridspots(Vector3Int posInGrid, int rotation)
    {
        List<Vector3Int> gridSpotList = new List<Vector3Int>();
        gridSpotList.Add(posInGrid);
        return gridSpotList;
    }

    public BuildMenuAssetType GetBuildMenuAssetType()
    {
        return BuildMenuAssetType.Floor;
    }

    public string GetUIFlavorText()
    {
        return LocalizationManager.GetFlavorText(floorName);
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
        return LocalizationManager.GetDisplayName(floorName);
    }

    public Sprite GetMenuGraphics()
    {
        return floorTile.sprite;
    }

    public Color GetTileSpriteColor()
    {
        return floorTile.color;
    }

    /// <summary>
    /// Made on the first request and then reused, so every caller gets the same instance for the
    /// life of this asset object.
    /// </summary>
    public Tile GetBuildTile()
    {
        if (buildTile == null) { buildTile = GetInstanceOfTile(); }
        return buildTile;
    }

    /// <summary>
    /// A separate copy from the build tile, so changes made to one do not reach the other or
    /// floorTile.
    /// </summary>
    public Tile GetErrorTile()
    {
        if (errorTile == null) { errorTile = GetInstanceOfTile(); }
        return errorTile;
    }

    public PlayerManagerState GetBuildState()
    {
        return PlayerManagerState.BuildFloor;
    }

    /// <summary>
    /// Removes the floor at each in-bounds position that has a floor tile and skips the rest. If
    /// anything was removed, it fires one world-changed event for the whole list. Example: given
    /// three positions, one outside the map and one without a tile, one floor is removed, true is
    /// returned and the event still carries all three positions. A tile on floorsTilemap is taken
    /// to mean that mapData holds a Floor at that cell.
    /// </summary>
    public static bool RemoveFromList(List<Vector3Int> posList)
    {
        // Becomes true once any floor is removed and serves as the return value.
        bool nothingRemoved = false;
        foreach (Vector3Int pos in posList)
        {
            if (WorldManager.IsWithinMapBoundaries(pos) && BuildManager.instance.floorsTilemap.HasTile(pos))
            {
                // The floor leaves its zone's targetables first, while mapData still references
                // it.
                if (WorldManager.instance.mapData[pos.x,pos.y].zone != null)
                {
                    WorldManager.instance.mapData[pos.x, pos.y].zone.RemoveIAITargetable(WorldManager.instance.mapData[pos.x,pos.y].floor);
                }
                BuildManager.instance.floorsTilemap.SetTile(pos, null);
                WorldManager.instance.mapData[pos.x, pos.y].floor.GetFloorAsset();

                WorldManager.instance.mapData[pos.x, pos.y].floor.Remove();
                // The cell reference is cleared before friction is recomputed, so
                // ReevaluateFriction sees the cell without a floor.
                WorldManager.instance.mapData[pos.x, pos.y].floor = null;
                WorldManager.instance.ReevaluateFriction(pos);

                nothingRemoved = true;
            }
        }

        if (nothingRemoved)
        {
            // Fired once after the loop rather than once per cell.
            WorldManager.instance.InvokeWorldHasChanged(posList, "Floor removed");
        }

        return nothingRemoved;
    }

    /// <summary>
    /// Creates a new object of floorTile's runtime type, so subclasses of FloorTile keep their
    /// type. Only sprite, dynamicSprites, dynamic and randomCenter are copied. gameObject is
    /// cleared and color is not copied, so the copy starts with the type's default color.
    /// </summary>
    public Tile GetInstanceOfTile()
    {
        FloorTile tileCopy = (FloorTile)ScriptableObject.CreateInstance(floorTile.GetType());
        tileCopy.gameObject = null;
        tileCopy.sprite = floorTile.sprite;
        tileCopy.dynamicSprites = floorTile.dynamicSprites;
        tileCopy.dynamic = floorTile.dynamic;
        tileCopy.randomCenter = floorTile.randomCenter;
        return tileCopy;
    }

    /// <summary>
    /// Every check runs and can only turn the result off; none returns early. Out-of-bounds cells
    /// are rejected outright.
    /// </summary>
    public bool CanPlaceBlueprint(Vector3Int pos)
    {
        bool canPlaceBlueprint = true;

        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            // Placing the same floor asset over itself is refused, but a different floor may
            // replace it.
            if (WorldManager.instance.mapData[pos.x, pos.y].floor != null && WorldManager.instance.mapData[pos.x, pos.y].floor.GetFloorAsset() == this)
            {
                canPlaceBlueprint = false;
            }
            if (WorldManager.instance.mapData[pos.x, pos.y].terrainType == TerrainTypeName.Mountain)
            {
                canPlaceBlueprint = false;
            }
            // && binds tighter than ||, so this reads as (bridge and not water) or (not bridge and
            // water). Bridges go only on water, and every other floor never goes on water.
            if (floorType == FloorType.Bridge && WorldManager.instance.mapData[pos.x, pos.y].terrainType != TerrainTypeName.Water || floorType != FloorType.Bridge && WorldManager.instance.mapData[pos.x, pos.y].terrainType == TerrainTypeName.Water)
            {
                canPlaceBlueprint = false;
            }
            if (WorldManager.instance.mapData[pos.x, pos.y].floorBlueprint?.GetBuildableObjectAsset() as FloorAsset == this)
            {
                canPlaceBlueprint = false;
            }

            Structure structure = WorldManager.instance.mapData[pos.x, pos.y].structure;
            // Both values are flag sets, and a zero AND means the structure allows none of this
            // floor's types. Example: an Indoor floor under a structure allowing Outdoor | Bridge
            // gives 0 and is refused, unless the structure's asset sets allowFloorReplacement.
            if (structure != null && (structure.GetCanBuildOnFloorTypes(pos) & floorType) == 0 && !structure.GetStructureAsset().allowFloorReplacement)
            {
                canPlaceBlueprint = false;
            }

            if (floorName == FloorName.DirtPath)
            {
                // Clay is left out, so a dirt path cannot go on a cell that is already clay. Water
                // and Mountain were refused above.
                TerrainTypeName allowedTerrains = TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest | TerrainTypeName.Bedrock;
                if ((WorldManager.instance.mapData[pos.x, pos.y].terrainType & allowedTerrains) == 0)
                {
                    canPlaceBlueprint = false;
                }
            }
            // A grass field is placeable only on clay, the reverse of the dirt path conversion.
            if (floorName == FloorName.GrassField && WorldManager.instance.mapData[pos.x, pos.y].terrainType != TerrainTypeName.Clay)
            {
                canPlaceBlueprint = false;
            }

            // A planned structure is checked as well. It is asked which floor types it allows at
            // this cell, given its own origin and rotation.
            Blueprint blueprint = BlueprintManager.instance.GetBlueprint(pos, BuildMenuAssetType.Structure);
            if (blueprint != null && (((StructureAsset)blueprint.GetBuildableObjectAsset()).GetCanBuildOnFloorTypes(blueprint.GetPosInGrid(), blueprint.GetRotation(), pos) & floorType) == 0)
            {
                canPlaceBlueprint = false;
            }
        }
        else
        {
            canPlaceBlueprint = false;
        }

        return canPlaceBlueprint;
    }

    /// <summary>
    /// Clears the listed resource and plant structures from the cell before building; other
    /// structures stay. No bounds check is made, so pos must lie inside mapData.
    /// </summary>
    public void CreateInstanceOf(Vector3Int pos)
    {
        if (WorldManager.instance.mapData[pos.x, pos.y].structure != null)
        {
            switch (WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().structureName)
            {
                case StructureName.FarmingSpot:
                case StructureName.FishingNet:
                case StructureName.WildPlant:
                case StructureName.SmallRock:
                case StructureName.BigRock:
                case StructureName.ClayRock:
                case StructureName.TreeSpot:
                    List<Vector3Int> positions = new List<Vector3Int>();
                    positions.Add(pos);
                    StructureAsset.RemoveFromList(positions);
                    break;
                default:
                    break;
            }
        }
        // Always uses rotation 0 and variation 0, which floors ignore anyway.
        ConstructObject(pos, 0, 0);
    }

    /// <summary>
    /// Rebuilds a floor from save data, using its saved ID and setting its tile. Unlike
    /// ConstructObject, it calls neither Init nor floorDB.AddToDB here, and MoveNext runs
    /// LoadSaveData only to its first yield.
    /// </summary>
    public Floor RestoreInstanceOf(FloorSaveData saveData)
    {
        Floor floor = new Floor(this, saveData.positionInGrid, saveData.floorID);

        BuildManager.instance.floorsTilemap.SetTile(saveData.positionInGrid, floorTile);

        floor.LoadSaveData(saveData).MoveNext();

        return floor;
    }

    public BuildableObjectType GetBuildableObjectType()
    {
        return BuildableObjectType.Floor;
    }

    public int GetSpecificNameID()
    {
        return (int)floorName;
    }

    /// <summary>
    /// The argument is cast to Floor, so passing any other IBuildableObject throws
    /// InvalidCastException.
    /// </summary>
    public void RemoveObject(IBuildableObject buildableObject)
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        positions.Add(((Floor)buildableObject).GetPosInGrid());
        RemoveFromList(positions);
    }

    public BuildableTierName GetBuildableTier()
    {
        return GetBuildableTierDefinition().buildableTierName;
    }

    /// <summary>
    /// With ConstructionTiers off, the Default definition from BuildManager replaces this asset's
    /// own buildableTier.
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
    /// Unity calls OnValidate in the editor when the asset is loaded or edited, and beautyValue is
    /// reset to the numeric value of beautyRating each time.
    /// </summary>
    public void OnValidate()
    {
        beautyValue = (int)beautyRating;
    }
}
