/*
 * Defines a roof as a Unity asset that the build menu and construction code query for tiles,
 * costs, timings, insulation and placement rules. CanPlaceBlueprint allows a roof only on
 * in-bounds, non-mountain cells whose two support counters add to more than zero. ConstructObject
 * creates a Roof registered in roofDB. RemoveFromList clears roofs from three tilemaps and spares
 * mountain roofs unless asked. Tile copies for blueprints, previews and wall and non-wall roofs
 * live in non-serialized fields and are built lazily on first request.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "RoofType", menuName = "Build Objects/Roof", order = 2)]
public class RoofAsset : ScriptableObject, IBuildableObjectAsset, IBuildMenuAsset
{
    public RoofTile roofTile;
    /// <summary>
    /// A shared copy of roofTile handed to every caller of GetWallRoofTile; nonWallRoofTile below
    /// is a second, separate copy.
    /// </summary>
    [System.NonSerialized]
    RoofTile wallRoofTile;
    [System.NonSerialized]
    RoofTile nonWallRoofTile;

    [Range(0, 1)]
    public float salvageRatio = 1;
    [Range(0, 1)]
    public float temperatureProtectionPercentage = 0.5f;

    public float GetRoofProtection()
    {
        return temperatureProtectionPercentage;
    }
    public RoofName roofName;
    public List<ResourceCostTupleSO> buildingCost;

    public string UIFlavorTextKey;

    public GoalGroupName unlockedByGroupName;
    public GoalGroupChapterName unlockedByChapter;
    public bool unlockOnGroupStart = true;

    public bool IsUnlockedByGoals() { return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, unlockOnGroupStart); }

    /// <summary>
    /// The copy is made once, but its secondary tilemap is reset on every call. The tilemap passed
    /// most recently therefore applies to every holder of this shared tile. A null tilemap is
    /// logged and still passed on.
    /// </summary>
    public RoofTile GetWallRoofTile(Tilemap tilemap)
    {
        if (tilemap == null) { Logger.LogAllError("Secondary map is null"); }
        if (wallRoofTile == null)
        {
            wallRoofTile = (RoofTile)GetInstanceOfTile();
        }
        wallRoofTile.SetSecondaryTilemap(tilemap);
        return wallRoofTile;
    }

    /// <summary>
    /// Works like GetWallRoofTile on its own copy, but does not log a null tilemap.
    /// </summary>
    public RoofTile GetNonWallRoofTile(Tilemap tilemap)
    {
        if (nonWallRoofTile == null)
        {
            nonWallRoofTile = (RoofTile)GetInstanceOfTile();
        }
        nonWallRoofTile.SetSecondaryTilemap(tilemap);
        return nonWallRoofTile;
    }

    /// <summary>
    /// Returned by GetInsulationRating; FloorAsset reports NoInsulation instead.
    /// </summary>
    public InsulationRating insulationRating;

    public bool automateBuildingTier;
    public BuildableTierDefinition buildableTier;

    [Header("Construction")]
    public int constructTime = 1800;
    public int deconstructTime = 900; //50% of construction time

    [Header("Beauty level")]
    public BeautyRating beautyRating;

    /// <summary>
    /// Overwritten from beautyRating in OnValidate, so inspector edits to it do not survive.
    /// </summary>
    public int beautyValue;
    public int beautyRadius;

    [System.NonSerialized]
    Dictionary<(BuildableTierName, bool), Tile> buildingTileCache;
    [System.NonSerialized]
    Tile buildTile;
    [System.NonSerialized]
    Tile errorTile;

    // BUILDING INFO

    public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder)
    {
        if (buildingTileCache == null) { buildingTileCache = new Dictionary<(BuildableTierName, bool), Tile>(); }

        BuildableTierDefinition buildingTier = GetBuildableTierDefinition();
        BuildableTierName buildingTierName = buildingTier.buildableTierName;
        // The key holds only the current tier and the builder flag; GetTileFromRotation ignores
        // rotation and variation for roofs. Example: with ConstructionTiers off, (Default, false)
        // is cloned once from roofTile, tinted blueprintUnassignedColor and reused afterwards.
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
        return roofTile;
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
    /// Unlike floors, no tile is set here and every roof name takes the same path. The Roof gets a
    /// fresh roofDB ID, runs Init and the first step of AfterLoadingFinished, and is then
    /// registered.
    /// </summary>
    public IBuildableObject ConstructObject(Vector3Int pos, int rotation, int visualVariationID = 0, bool fromGeneration = true)
    {
        int id = BuildManager.instance.roofDB.GetNewID();
        Roof roof = new Roof(this, pos, id);
        roof.Init();
        roof.AfterLoadingFinished().MoveNext();
        BuildManager.instance.roofDB.AddToDB(id, roof);
        return roof;
    }

    /// <summary>
    /// Uses the saved id and runs LoadSaveData only to its first yield. Init and roofDB
    /// registration are not done here.
    /// </summary>
    public Roof RestoreInstanceOf(RoofSaveData saveData)
    {
        Roof roof = new Roof(this, saveData.positionInGrid, saveData.id);
        roof.LoadSaveData(saveData).MoveNext();
        return roof;
    }

    public string GetName()
    {
        return LocalizationManager.GetDisplayName(roofName);
    }

    public Sprite GetMenuGraphics()
    {
        return roofTile.sprite;
    }

    public string GetUIFlavorText()
    {
        return LocalizationManager.GetFlavorText(roofName);
    }

    public List<ResourceCostTupleSO> GetResourceCost()
    {
        return buildingCost;
    }

    public PlayerManagerState GetBuildState()
    {
        return PlayerManagerState.BuildRoof;
    }

    public BuildMenuAssetType GetBuildMenuAssetType()
    {
        return BuildMenuAssetType.Roof;
    }

    public Color GetTileSpriteColor()
    {
        return roofTile.color;
    }

    public Tile GetBuildTile()
    {
        if (buildTile == null) { buildTile = GetInstanceOfTile(); }
        return buildTile;
    }

    public Tile GetErrorTile()
    {
        if (errorTile == null) { errorTile = GetInstanceOfTile(); }
        return errorTile;
    }

    /// <summary>
    /// Creates a new object of roofTile's runtime type and copies only sprite and dynamicSprites
    /// into it. gameObject is cleared and color is not copied, so the copy starts with the type's
    /// default color.
    /// </summary>
    public Tile GetInstanceOfTile()
    {
        RoofTile tileCopy = (RoofTile)ScriptableObject.CreateInstance(roofTile.GetType());
        tileCopy.gameObject = null;
        tileCopy.sprite = roofTile.sprite;
        tileCopy.dynamicSprites = roofTile.dynamicSprites;
        return tileCopy;
    }

    public BuildableTierDefinition GetBuildableTierDefinition()
    {
        if (!GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers))
        {
            return BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Default];
        }
        return buildableTier;
    }

    /// <summary>
    /// Every check can only clear the result; none returns early, and out-of-bounds cells are
    /// refused.
    /// </summary>
    public bool CanPlaceBlueprint(Vector3Int pos)
    {
        bool canPlaceBlueprint = true;

        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            if (WorldManager.instance.mapData[pos.x, pos.y].roof != null && WorldManager.instance.mapData[pos.x, pos.y].roof.GetRoofAsset() == this)
            {
                canPlaceBlueprint = false;
            }
            if (WorldManager.instance.mapData[pos.x, pos.y].terrainType == TerrainTypeName.Mountain)
            {
                canPlaceBlueprint = false;
            }
            // The two support counters are summed, so either one alone can make the cell valid.
            // Example: 0 and 1 give 1 and pass, while 0 and 0 refuse.
            if (WorldManager.instance.mapData[pos.x, pos.y].wallSupportIndex + WorldManager.instance.mapData[pos.x, pos.y].blueprintWallSupportIndex == 0)
            {
                canPlaceBlueprint = false;
            }
            // A roof blueprint of this same asset already planned here blocks a duplicate.
            if (WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint?.GetBuildableObjectAsset() as RoofAsset == this)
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

    public BuildableObjectType GetBuildableObjectType()
    {
        return BuildableObjectType.Roof;
    }

    public int GetSpecificNameID()
    {
        return (int)roofName;
    }

    /// <summary>
    /// The argument is cast to Roof, so any other IBuildableObject throws InvalidCastException.
    /// </summary>
    public void RemoveObject(IBuildableObject buildableObject)
    {
        List<Vector3Int> positions = new List<Vector3Int>();
        positions.Add(((Roof)buildableObject).GetPosInGrid());
        RemoveFromList(positions);
    }

    public bool CanBeBuiltByPlayer()
    {
        return true;
    }

    /// <summary>
    /// Removes each in-bounds roof, skipping MountainRoof unless withMountains is true, and returns
    /// whether any roof was removed. Each removal clears the cell on roofsWallsTilemap,
    /// roofsTilemap and roofsShadowTilemap and calls SetRoofBit(pos, 1). Unlike floor removal, no
    /// world-changed event is fired here.
    /// </summary>
    public static bool RemoveFromList(List<Vector3Int> posList, bool withMountains = false)
    {
        bool removedSomething = false;
        foreach (Vector3Int pos in posList)
        {
            if (WorldManager.IsWithinMapBoundaries(pos))
            {
                Roof mapDataRoof = WorldManager.instance.mapData[pos.x, pos.y].roof;
                if (mapDataRoof != null)
                {
                    if (withMountains || mapDataRoof.GetRoofAsset().roofName != RoofName.MountainRoof)
                    {
                        // The roof leaves its zone's targetables first, while mapData still
                        // references it.
                        if (WorldManager.instance.mapData[pos.x, pos.y].zone != null)
                        {
                            WorldManager.instance.mapData[pos.x, pos.y].zone.RemoveIAITargetable(WorldManager.instance.mapData[pos.x, pos.y].roof);
                        }
                        BuildManager.instance.roofsWallsTilemap.SetTile(pos, null);
                        BuildManager.instance.roofsTilemap.SetTile(pos, null);
                        BuildManager.instance.roofsShadowTilemap.SetTile(pos, null);

                        WorldManager.instance.mapData[pos.x, pos.y].roof.Remove();
                        WorldManager.instance.mapData[pos.x, pos.y].roof = null;
                        removedSomething = true;
                        BuildManager.instance.SetRoofBit(pos, 1);
                    }
                }
            }
        }
        return removedSomething;
    }

    public float GetSalvageRatio()
    {
        return salvageRatio;
    }

    public List<Vector3Int> GetCoveredGridspots(Vector3Int posInGrid, int rotation)
    {
        List<Vector3Int> gridSpotList = new List<Vector3Int>();
        gridSpotList.Add(posInGrid);
        return gridSpotList;
    }

    public List<AccessPoint> CalculateAccessPoints(Vector3Int posInGrid, int rotation = 0)
    {
        // Both flags are passed as false here, whereas the floor version passes true as the last
        // flag.
        List<IGridObject> surrounding = new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(posInGrid, false, false));
        List<IGridObject> validGridObjects = GridObjectUtils.FilterValidGridObjects(surrounding);
        List<AccessPoint> calculatedAccessPoints = new List<AccessPoint>();

        for (int i = 0;i < validGridObjects.Count;i++)
        {
            Vector3Int posGridObject = validGridObjects[i].GetPosInGrid();
            calculatedAccessPoints.Add(WorldManager.instance.mapData[posGridObject.x, posGridObject.y].accessPoint);
        }

        return calculatedAccessPoints;
    }

    /// <summary>
    /// The same eight-cell ring as for floors: two steps along each axis plus the four diagonals,
    /// filtered only by map bounds.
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

    /// <summary>
    /// Fixed at 20 for every roof; this asset has no priority layer setting.
    /// </summary>
    public float GetBuildPriority()
    {
        return 20;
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
        return insulationRating;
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
    /// Unlike FloorAsset.CreateInstanceOf, no structures are cleared from the cell before
    /// construction.
    /// </summary>
    public void CreateInstanceOf(Vector3Int pos)
    {
        ConstructObject(pos, 0);
    }

    public BuildableTierName GetBuildableTier()
    {
        return GetBuildableTierDefinition().buildableTierName;
    }

    /// <summary>
    /// Keeps beautyValue equal to the numeric value of beautyRating whenever the editor validates
    /// the asset.
    /// </summary>
    public void OnValidate()
    {
        beautyValue = (int)beautyRating;
    }
}
