/*
 * A ScriptableObject that describes one kind of placeable structure: its footprint, art, placement
 * rules, costs and gameplay values. Placement checks (CanPlaceBlueprint, CanBuildWithoutReplacing)
 * and construction (ConstructObject) share GetCoveredGridPositions, which turns the rotation-0
 * footprint into absolute grid cells for a given anchor and rotation. During placement, the
 * rotation and variation come from the Structure component on BuildManager's shared structure
 * prefab, so they follow whatever that prefab holds at call time. ConstructObject creates the
 * GameObject, inventory and terrain changes, then calls Construct, Init and the first step of
 * AfterLoadingFinished before registering the new structure in structureDB. RestoreInstanceOf
 * builds a structure from save data, and a set of runtime-only fields caches the preview tiles.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "BuildObjectType", menuName = "Build Objects/BuildObjectType", order = 4)]
public class StructureAsset : ScriptableObject, IBuildableObjectAsset, IBuildMenuAsset
{
    public StructureName structureName;
    public StructureSubCategoryName subCategoryName;
    /// <summary>
    /// Footprint cells relative to the anchor at rotation 0, each with its own allowed floor and
    /// terrain masks. Rotation, size, offset, placement checks and the beauty value are all derived
    /// from this list.
    /// </summary>
    public List<CoveringPositionData> coveringPositions;
    public bool allowFloorReplacement;
    public bool allowWallBlueprintReplacement;
    public bool buildOnWalls;
    public bool clearPrimaryAccessPoints;
    public bool allowRemovalOnPrimaryAccessPoint;
    /// <summary>
    /// Footprint cell that acts as the pivot. TranslateOffset subtracts it to shift the graphics so
    /// they line up with the rotated footprint.
    /// </summary>
    public Vector2Int pivot;
    public Sprite menuSprite;
    /// <summary>
    /// Animation layers, each holding per-variation, per-rotation sprite animations. Layer 0
    /// supplies the preview and cursor tiles, so it must exist and hold an entry for every
    /// variation ID in use.
    /// </summary>
    public SpriteAnimationByVariationRotation[] animations;
    public SpriteAnimationByVariationRotation[] shadows;
    public SpriteAnimationByVariationRotation[] effects;
    /// <summary>
    /// Access point cells relative to the anchor at rotation 0. CalculateAccessPoints rotates them
    /// in the same way as the footprint.
    /// </summary>
    public AccessPointPosition[] accessPointsWithDirection;
    public InventoryType inventoryType;
    public ResourceDefinition[] rawProduction;
    public ProductionRecipe[] productionRecipes;
    public List<ResourceCostTupleSO> buildingCost;
    public ProductionRecipe salvageRecipe;
    public bool isWalkable;
    public bool blockAccessPointAsNonWalkable;
    [FormerlySerializedAs("isGround")] public bool allowTrashpiles;
    public bool allowAccessPointUsageWithCorpse;
    public bool isGroundLayer;
    public bool canBeBuildWithDrag;
    [FormerlySerializedAs("hasRandomSpritePivot")] public bool hasRandomGraphicsOffset;
    public bool hasFixedPivotOnPlacement;
    public GoalGroupName unlockedByGroupName;
    public GoalGroupChapterName unlockedByChapter;
    public bool triggersNotReachedNotification;
    public bool animalNeutral;
    public bool allowDecoration;
    public BuildPriorityLayer buildPriorityLayer;
    public bool automateBuildingTier;
    public BuildableTierDefinition buildableTier;

    /// <summary>
    /// The inspector clamps this value to the 0..1 range.
    /// </summary>
    [Header("Temperature")]
    [Range(0f, 1f)]
    public float temperatureProtectionPercentage;
    public float heatSourceTemperature;
    public Vector2 occupiedTemperatureToleranceChange;
    
    [Header("Beauty level")]
    public BeautyRating beautyRating;
    public int beautyValue;
    public int beautyRadius;
    public StructureTierName structureTier;
    public bool deteriorates;
    public DeteriorationRating deteriorationRating;

    /// <summary>
    /// Delegates the unlock check to GameManager, passing the chapter, the goal group and whether
    /// the unlock happens as soon as the group starts.
    /// </summary>
    public bool IsUnlockedByGoals()
    {
        return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, unlockOnGroupStart);
    }

    // Below variables are for showing a tile when in construction mode
    [System.NonSerialized] private Dictionary<(BuildableTierName, int, int, bool), Tile> buildingTileCache;
    [System.NonSerialized] private Tile buildTile;
    [System.NonSerialized] private Tile errorTile;

    /// <summary>
    /// Returns a tinted preview tile for the current build tier, rotation, variation and
    /// builder-assignment state. Each distinct key builds its tile once and then reuses it. Because
    /// the tier name is part of the key, turning the ConstructionTiers module on or off leads to
    /// separate cache entries rather than recolouring old ones.
    /// </summary>
    public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder)
    {
        if (buildingTileCache == null)
        {
            buildingTileCache = new Dictionary<(BuildableTierName, int, int, bool), Tile>();
        }

        var buildableTierDefinition = GetBuildableTierDefinition();
        var buildableTierName = buildableTierDefinition.buildableTierName;
        var key = (buildableTierName, rotation, variationID, hasAssignedBuilder);
        
        if (!buildingTileCache.ContainsKey(key))
        {
            // GetTileFromRotation already returns a fresh tile. Instantiating it here gives the
            // cache its own copy, so setting the colour only affects the cached entry.
            var cachedTile = Instantiate(GetTileFromRotation(rotation, variationID));
            // Blueprints with an assigned builder use the tier's assigned colour, and those
            // without use the unassigned colour.
            cachedTile.color = hasAssignedBuilder ? buildableTierDefinition.blueprintAssignedColor : buildableTierDefinition.blueprintUnassignedColor;
            buildingTileCache.Add(key, cachedTile);
        }
        return buildingTileCache[key];
    }

    public bool CanBeBuiltByPlayer()
    {
        return canBeBuiltByPlayer;
    }

    #region Damage and Deconstruct

    [Header("Construction")]
    public int constructTime = 60 * 60;

    public int deconstructTime = 30 * 60;
    public bool canBeBuiltByPlayer = true;

    #endregion

    #region Life Expectancy

    [Header("Deterioration")]
    public float maxHP = 1f;

    #endregion

    #region Tile getters and offset

    /// <summary>
    /// Builds a new Tile whose sprite is the first keyframe of layer 0 for the given variation and
    /// rotation. Only 0, 90, 180 and 270 set a sprite; any other value returns a tile with no
    /// sprite.
    /// </summary>
    public Tile GetTileFromRotation(int rotation, int variationID)
    {
        var tileInstance = CreateInstance<Tile>();
        if (rotation == 0) tileInstance.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR0.keyFrames[0];
        if (rotation == 90)
            tileInstance.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR90.keyFrames[0];
        if (rotation == 180)
            tileInstance.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR180.keyFrames[0];
        if (rotation == 270)
            tileInstance.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR270.keyFrames[0];
        return tileInstance;
    }

    /// <summary>
    /// Public wrapper around TranslateOffset.
    /// </summary>
    public Vector3Int GetOffsetFromRotation(int rotation)
    {
        return TranslateOffset(rotation);
    }

    public int GetDeconstructTime()
    {
        return deconstructTime;
    }

    #endregion

    #region IBuildableObjectAsset

    /// <summary>
    /// Construction time exposed through the buildable-asset interface. It defaults to 60 * 60 =
    /// 3600.
    /// </summary>
    public int GetConstructTime()
    {
        return constructTime;
    }

    /// <summary>
    /// Structures that reshape the ground beneath their footprint when constructed. ConstructObject
    /// uses this check to decide whether to terraform each covered cell.
    /// </summary>
    public static bool IsTerraformingStructure(StructureName structureName)
    {
        return (structureName == StructureName.FarmingSpot || structureName == StructureName.FlailingSpot || structureName == StructureName.Mineshaft);
    }

    /// <summary>
    /// Creates the structure GameObject at grid cell pos and wires it up. The order matters: an
    /// inventory is created first if the type is not None, then the sort order and footprint are
    /// computed and terrain is terraformed. Next, a new DB ID is drawn, Construct receives
    /// everything, Init runs, and the first step of AfterLoadingFinished runs. Only after all of
    /// that is the structure added to structureDB under the new ID.
    /// </summary>
    public IBuildableObject ConstructObject(Vector3Int pos, int rotation, int visualVariationID = 0, bool fromGeneration = true)
    {
        var structureGameObject = Instantiate(BuildManager.instance.structurePrefab);
        var newStructure = structureGameObject.GetComponent<Structure>();
        structureGameObject.name = structureName.ToString();
        structureGameObject.transform.parent = BuildManager.instance.structuresTransform;

        Vector2 randomGraphicsOffset;
        // Random jitter gives placed structures a slightly uneven look. The wide ±0.2 range
        // applies during world generation, or whenever the pivot is not fixed on placement. Player
        // placement of a fixed-pivot asset gets only ±0.02, so the graphics stay close to where
        // they were aimed.
        if (hasRandomGraphicsOffset)
        {
            if (!hasFixedPivotOnPlacement || fromGeneration)
            {
                randomGraphicsOffset = new Vector2(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f));
            }
            else
            {
                randomGraphicsOffset = new Vector2(UnityEngine.Random.Range(-0.02f, 0.02f), UnityEngine.Random.Range(-0.02f, 0.02f));
            }
        }
        else
        {
            randomGraphicsOffset = new Vector2(0f, 0f);
        }

        // The GameObject sits at the centre of the anchor cell, and the graphics offset computed
        // above is applied separately through Construct.
        var worldSnappedPos = WorldManager.instance.worldGrid.GetCellCenterLocal(pos);
        structureGameObject.transform.position = worldSnappedPos;

        // create inventory
        Inventory inventory = null;
        if (inventoryType != InventoryType.None) inventory = EconomyManager.instance.CreateInventory(inventoryType, newStructure);

        int sortOrderPriority = GetSortOrder(rotation);
        
        var coveredGridPositions = GetCoveredGridPositions(pos, rotation);
        
        // generate terrain for terraforming structures.
        foreach (var gridPosition in coveredGridPositions)
        {
            // For a Mineshaft, only cells whose terrain flags include Sand, Grass or Forest become
            // Clay, and other terrain is left alone. FarmingSpot and FlailingSpot turn every
            // covered cell into Clay.
            if (IsTerraformingStructure(structureName))
            {
                var mapData = WorldManager.instance.mapData[gridPosition.position.x, gridPosition.position.y];
                if (structureName == StructureName.Mineshaft)
                {
                    if ((mapData.terrainType & (TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest)) != 0)
                    {
                        WorldGenerator.Terraform(TerrainTypeName.Clay, gridPosition.position);
                    }
                }
                else
                {
                    WorldGenerator.Terraform(TerrainTypeName.Clay, gridPosition.position);
                }
            }
        }
        
        var newID = BuildManager.instance.structureDB.GetNewID();
        // The final graphics offset is the random jitter plus the rotation offset. For example, a
        // 2x3 footprint with pivot (0,0) at rotation 90 gives a translation of (-2,0), so a jitter
        // of (0.1,-0.05) becomes (-1.9,-0.05).
        var translation = TranslateOffset(rotation);
        var offset = new Vector2(translation.x, translation.y);
        newStructure.Construct(newID, this, rotation, visualVariationID, randomGraphicsOffset + offset, sortOrderPriority, coveredGridPositions, inventory);

        newStructure.Init();
        // MoveNext advances the enumerator to its first yield only; later steps of the enumerator
        // are not run here.
        newStructure.AfterLoadingFinished().MoveNext();

        BuildManager.instance.structureDB.AddToDB(newID, newStructure);
        return newStructure;
    }

    /// <summary>
    /// Rotates each access point offset by the same rule as the footprint, then returns the
    /// AccessPoint object held by each map cell. Points that fall outside the map are dropped, so
    /// the result can be shorter than accessPointsWithDirection. Any rotation other than 0, 90 or
    /// 180 takes the 270 branch.
    /// </summary>
    public List<AccessPoint> CalculateAccessPoints(Vector3Int posInGrid, int rotation)
    {
        var adjustedAccessPointsWithDirection = accessPointsWithDirection;

        var accessPoints = new List<AccessPoint>();
        if (rotation == 0)
        {
            for (var i = 0; i < accessPointsWithDirection.Length; i++)
            {
                var absPos = new Vector3Int(adjustedAccessPointsWithDirection[i].relativePosition.x, adjustedAccessPointsWithDirection[i].relativePosition.y, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(absPos))
                {
                    accessPoints.Add(WorldManager.instance.mapData[absPos.x, absPos.y].accessPoint);
                }
            }
        }
        else if (rotation == 90)
        {
            for (var i = 0; i < accessPointsWithDirection.Length; i++)
            {
                // At 90° the offset (x,y) maps to (-y,x). For example, (2,1) becomes (-1,2) before
                // the anchor is added.
                var absPos = new Vector3Int(-adjustedAccessPointsWithDirection[i].relativePosition.y, adjustedAccessPointsWithDirection[i].relativePosition.x, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(absPos))
                {
                    accessPoints.Add(WorldManager.instance.mapData[absPos.x, absPos.y].accessPoint);
                }
            }
        }
        else if (rotation == 180)
        {
            for (var i = 0; i < accessPointsWithDirection.Length; i++)
            {
                // At 180° the offset (x,y) maps to (-x,-y), so (2,1) becomes (-2,-1).
                var absPos = new Vector3Int(-adjustedAccessPointsWithDirection[i].relativePosition.x, -adjustedAccessPointsWithDirection[i].relativePosition.y, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(absPos))
                {
                    accessPoints.Add(WorldManager.instance.mapData[absPos.x, absPos.y].accessPoint);
                }
            }
        }
        else
        {
            for (var i = 0; i < accessPointsWithDirection.Length; i++)
            {
                // At 270° the offset (x,y) maps to (y,-x), so (2,1) becomes (1,-2).
                var absPos = new Vector3Int(adjustedAccessPointsWithDirection[i].relativePosition.y, -adjustedAccessPointsWithDirection[i].relativePosition.x, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(absPos))
                {
                    accessPoints.Add(WorldManager.instance.mapData[absPos.x, absPos.y].accessPoint);
                }
            }
        }

        return accessPoints;
    }

    /// <summary>
    /// Structures never report secondary access points; the result is always a new empty list.
    /// </summary>
    public List<AccessPoint> CalculateSecondaryAccessPoints(Vector3Int posInGrid, int rotation)
    {
        return new List<AccessPoint>();
    }

    /// <summary>
    /// The build priority is the enum's integer value converted to float.
    /// </summary>
    public float GetBuildPriority()
    {
        return (float)buildPriorityLayer;
    }

    public BeautyRating GetBeautyRating()
    {
        return beautyRating;
    }

    public DeteriorationRating GetDeteriorationRating()
    {
        return deteriorationRating;
    }

    public float defenceBonus;
    public VandalismType vandalismType;

    [Header("Art")]
    public bool isArt = false;

    public float artSelfExpressionDecrease;

    public Vector2Int size;
    public bool regenerate;
    public StructureAssetTierCollection linkedCollection;

    /// <summary>
    /// Every structure reports NoInsulation, whatever its other settings.
    /// </summary>
    public InsulationRating GetInsulationRating()
    {
        return InsulationRating.NoInsulation;
    }

    public bool IsWalkable()
    {
        return isWalkable;
    }

    public int GetBeautyValue()
    {
        return beautyValue;
    }

    public int GetBeautyRadius()
    {
        return beautyRadius;
    }

    /// <summary>
    /// Converts the rotation-0 footprint into absolute cells for the anchor posInGrid, using the
    /// same rotation mapping as CalculateAccessPoints. Each cell keeps its own floor and terrain
    /// masks. Rotations other than 0, 90 or 180 use the 270 mapping, and no bounds checks are done,
    /// so cells can lie outside the map.
    /// </summary>
    public List<CoveringPositionData> GetCoveredGridPositions(Vector3Int posInGrid, int rotation)
    {
        var coveredPositions = new List<CoveringPositionData>();
        if (rotation == 0)
        {
            foreach (var coveredPos in coveringPositions)
            {
                var absPos = new Vector3Int(coveredPos.position.x, coveredPos.position.y, 0) + posInGrid;
                coveredPositions.Add(new CoveringPositionData(absPos, coveredPos.canBuildOnFloorTypes, coveredPos.canBuildOnTerrainNames));
            }
        }
        else if (rotation == 90)
        {
            foreach (var coveredPos in coveringPositions)
            {
                var absPos = new Vector3Int(-coveredPos.position.y, coveredPos.position.x, 0) + posInGrid;
                coveredPositions.Add(new CoveringPositionData(absPos, coveredPos.canBuildOnFloorTypes, coveredPos.canBuildOnTerrainNames));
            }
        }
        else if (rotation == 180)
        {
            foreach (var coveredPos in coveringPositions)
            {
                var absPos = new Vector3Int(-coveredPos.position.x, -coveredPos.position.y, 0) + posInGrid;
                coveredPositions.Add(new CoveringPositionData(absPos, coveredPos.canBuildOnFloorTypes, coveredPos.canBuildOnTerrainNames));
            }
        }
        else
        {
            foreach (var coveredPos in coveringPositions)
            {
                var absPos = new Vector3Int(coveredPos.position.y, -coveredPos.position.x, 0) + posInGrid;
                coveredPositions.Add(new CoveringPositionData(absPos, coveredPos.canBuildOnFloorTypes, coveredPos.canBuildOnTerrainNames));
            }
        }

        return coveredPositions;
    }

    /// <summary>
    /// Same cells as GetCoveredGridPositions, reduced to their positions, with the build masks
    /// dropped.
    /// </summary>
    public List<Vector3Int> GetCoveredGridspots(Vector3Int posInGrid, int rotation)
    {
        var coveredPositions = GetCoveredGridPositions(posInGrid, rotation);
        var coveredGridSpots = new List<Vector3Int>();
        foreach (var coveredPos in coveredPositions)
        {
            coveredGridSpots.Add(coveredPos.position);
        }

        return coveredGridSpots;
    }

    public BuildMenuAssetType GetBuildMenuAssetType()
    {
        return BuildMenuAssetType.Structure;
    }

    public string GetUIFlavorText()
    {
        return LocalizationManager.GetFlavorText(structureName);
    }

    public List<ResourceCostTupleSO> GetResourceCost()
    {
        return buildingCost;
    }
    /// <summary>
    /// The inspector clamps salvageRatio to the 0..1 range; the default of 1 means the full ratio.
    /// </summary>
    [Range(0f, 1f)]
    public float salvageRatio = 1f;
    public bool causeFriction = true;
    public bool isRotatable = true;
    public int maxUsers = 1;
    /// <summary>
    /// Passed to GameManager in IsUnlockedByGoals.
    /// </summary>
    public bool unlockOnGroupStart = true;
    public StoragePriority storagePriority = StoragePriority.Normal;

    public float GetSalvageRatio()
    {
        return salvageRatio;
    }

    public string GetName()
    {
        return LocalizationManager.GetDisplayName(structureName);
    }

    public Sprite GetMenuGraphics()
    {
        return menuSprite;
    }

    public Color GetTileSpriteColor()
    {
        return new Color(255f, 255f, 255f, 1f);
    }
    
    /// <summary>
    /// Lazily creates and keeps a cursor tile for build mode. It is not serialized, so it is
    /// rebuilt in each session.
    /// </summary>
    public Tile GetBuildTile()
    {
        if (buildTile == null)
        {
            buildTile = GetInstanceOfTile();
        }

        return buildTile;
    }

    /// <summary>
    /// Kept separately from the build tile, so each getter hands out its own CursorTile instance.
    /// </summary>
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
        return PlayerManagerState.BuildStructure;
    }

    /// <summary>
    /// Creates a rotatable CursorTile driven by animation layer 0; it throws if animations is
    /// empty.
    /// </summary>
    public Tile GetInstanceOfTile()
    {
        var tile = (CursorTile)CreateInstance(typeof(CursorTile));
        tile.sprites = animations[0];
        tile.rotatable = true;
        return tile;
    }

    /// <summary>
    /// Returns the cell just in front of a rotated structure: (0,1) rotated by the footprint rule,
    /// so 90° gives (-1,0), 180° gives (0,-1) and 270° gives (1,0). Both 0 and 360 count as
    /// unrotated, and any other value throws.
    /// </summary>
    public static Vector3Int GetOffsetForFishingRodWaterPosition(int rotation)
    {
        if (rotation == 0 || rotation == 360)
            return new Vector3Int(0, 1, 0);
        if (rotation == 90)
            return new Vector3Int(-1, 0, 0);
        if (rotation == 180)
            return new Vector3Int(0, -1, 0);
        if (rotation == 270)
            return new Vector3Int(1, 0, 0);
        throw new System.Exception("Invalid rotation for fishing pole");
    }

    /// <summary>
    /// Both lists are turned into sets, so duplicates do not matter and order is ignored. The
    /// result is true when every required position lies in the new asset's footprint, which
    /// includes the case where no positions are required.
    /// </summary>
    private bool CoversPositions(List<CoveringPositionData> newAssetPositions, List<Vector3Int> requiredCoverPositions)
    {
        HashSet<Vector3Int> requiredPositions = new HashSet<Vector3Int>(requiredCoverPositions);
        HashSet<Vector3Int> newAssetCoveringPositions = new HashSet<Vector3Int>();
        foreach (var newAssetPositionData in newAssetPositions)
        {
            newAssetCoveringPositions.Add(newAssetPositionData.position);
        }

        return newAssetCoveringPositions.IsSupersetOf(requiredPositions);
    }

    /// <summary>
    /// Decides whether a blueprint of this asset may go at anchor pos, using the rotation and
    /// variation currently on the shared structure prefab. The first test rejects placing an exact
    /// copy of what is already there. After that, every footprint cell must be on the map and pass
    /// the wall blueprint, duplicate blueprint, floor, floor blueprint, terrain and corpse checks.
    /// </summary>
    public bool CanPlaceBlueprint(Vector3Int pos)
    {
        var prefab = BuildManager.instance.structurePrefab.GetComponent<Structure>();
        int newRotation = prefab.GetRotation();
        int visualVariationId = prefab.GetVisualVariationID();

        if (WorldManager.IsWithinMapBoundaries(pos))
        {
            var structureOnPos = WorldManager.instance.mapData[pos.x, pos.y].structure;
            // The existing structure only counts as a copy if it is this asset and anchored at
            // exactly pos. A non-rotatable structure then counts as the same even when the
            // rotation differs, so only a change of variation can replace it.
            if (structureOnPos != null && structureOnPos.GetStructureAsset() == this && structureOnPos.GetPosInGrid() == pos)
            {
                if ((structureOnPos.GetRotation() == newRotation || !structureOnPos.IsRotatable()) &&
                    structureOnPos.GetVisualVariationID() == visualVariationId)
                {
                    return false;
                }
            }
        }

        var coveredGridSpots = GetCoveredGridPositions(pos, newRotation);
        var canPlaceBlueprint = true;
        foreach (var coveredGridSpot in coveredGridSpots)
        {
            var absPos = new Vector3Int(coveredGridSpot.position.x, coveredGridSpot.position.y, 0);
            // An off-map cell fails at once. This also ensures the mapData indexing below only
            // runs on in-bounds cells.
            if (!WorldManager.IsWithinMapBoundaries(absPos))
            {
                canPlaceBlueprint = false;
                break;
            }

            // Wall blueprints are blocking, unless we allow it
            if (BlueprintManager.instance.HasBlueprint(absPos, BuildMenuAssetType.Wall) && !allowWallBlueprintReplacement)
            {
                canPlaceBlueprint = false;
                break;
            }

            // Block entirely if there's another identical structure blueprint
            Blueprint structureBlueprint = WorldManager.instance.mapData[absPos.x, absPos.y].structureBlueprint;
            StructureAsset structureBlueprintAsset = structureBlueprint?.GetBuildableObjectAsset() as StructureAsset;
            // A blueprint counts as a duplicate only when it has the same asset, anchor, rotation
            // and variation. Any other structure blueprint on the cell does not block placement
            // here.
            if ((structureBlueprintAsset != null) && (structureBlueprintAsset == this) && (structureBlueprint.GetPosInGrid() == pos) && (structureBlueprint.GetRotation() == newRotation) &&
                (structureBlueprint.GetVisualVariationID() == visualVariationId))
            {
                canPlaceBlueprint = false;
                break;
            }

            var floorOnPos = WorldManager.instance.mapData[absPos.x, absPos.y].floor;
            // The masks are flag sets. An existing floor blocks the cell when its type shares no
            // flag with the floor types this footprint cell allows, and a cell with no floor skips
            // this check.
            if (floorOnPos != null && (floorOnPos.GetFloorAsset().floorType & coveredGridSpot.canBuildOnFloorTypes) == 0)
            {
                canPlaceBlueprint = false;
                break;
            }
            
            var floorBlueprintOnPos = WorldManager.instance.mapData[absPos.x, absPos.y].floorBlueprint;
            // A pending floor blueprint is checked against the same mask as a finished floor.
            if (floorBlueprintOnPos != null && (((FloorAsset)floorBlueprintOnPos.GetBuildableObjectAsset()).floorType & coveredGridSpot.canBuildOnFloorTypes) == 0)
            {
                canPlaceBlueprint = false;
                break;
            }

            var terrainOnPos = WorldManager.instance.mapData[absPos.x, absPos.y].terrainType;
            // If the terrain is not in the cell's allowed set, placement is still allowed in two
            // cases. The first is when a floor or floor blueprint exists and the terrain is not
            // Water. The second is when the terrain is Water and that floor or floor blueprint is
            // a Bridge. For example, Water with a Bridge floor passes, while Water with a
            // non-bridge floor and no bridge blueprint fails.
            if ((terrainOnPos & coveredGridSpot.canBuildOnTerrainNames) == 0)
            {
                // We made a special rule for structures on water floor with a bridge
                if (floorOnPos == null || (floorOnPos.GetFloorAsset().floorType    != FloorType.Bridge && terrainOnPos == TerrainTypeName.Water))
                {
                    if (floorBlueprintOnPos == null || (((FloorAsset)floorBlueprintOnPos.GetBuildableObjectAsset()).floorType != FloorType.Bridge && terrainOnPos == TerrainTypeName.Water))
                    {
                        canPlaceBlueprint = false;
                        break;
                    }
                }
            }
            
            // Any corpse whose position collides with the cell centre blocks placement. The break
            // exits only the corpse loop, so later cells are still checked, but the result stays
            // false.
            List<Corpse> corpses = CorpseManager.instance.CorpseDB.GetAllItems();
            foreach (var corpse in corpses)
            {
                Vector3 worldPos = WorldManager.instance.worldGrid.GetCellCenterLocal(absPos);
                if (GridObjectUtils.TestPositionCollisionInGrid(corpse.transform.position, worldPos))
                {
                    canPlaceBlueprint = false;
                    break;
                }
            }
        }
        
        return canPlaceBlueprint;
    }

    /// <summary>
    /// Like CanPlaceBlueprint, but also fails if any footprint cell already holds a structure. This
    /// tells a fresh build apart from one that would replace something. CanPlaceBlueprint has
    /// already checked that every cell is on the map before mapData is indexed here.
    /// </summary>
    public bool CanBuildWithoutReplacing(Vector3Int spawnPos)
    {
        if (CanPlaceBlueprint(spawnPos))
        {
            int rotation = BuildManager.instance.structurePrefab.GetComponent<Structure>().GetRotation();
            var gridSpots = GetCoveredGridPositions(spawnPos, rotation);
            foreach (var gridSpot in gridSpots)
            {
                if (WorldManager.instance.mapData[gridSpot.position.x, gridSpot.position.y].structure != null)
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// For each in-map position that holds a structure GameObject, calls Remove on the structure
    /// and destroys its GameObject. Positions that are off the map or empty are skipped. If
    /// anything was removed, a single world-changed event is raised for the whole list, and the
    /// return value says whether any removal happened.
    /// </summary>
    public static bool RemoveFromList(List<Vector3Int> posList)
    {
        bool haveRemoved = false;

        foreach (var localPos in posList)
        {
            if (WorldManager.IsWithinMapBoundaries(localPos) &&
                WorldManager.instance.mapData[localPos.x, localPos.y].structureGO != null)
            {
                var structure = WorldManager.instance.mapData[localPos.x, localPos.y].structure;
                var gameObject = WorldManager.instance.mapData[localPos.x, localPos.y].structureGO;

                structure.Remove();
                Destroy(gameObject);
                haveRemoved = true;
            }
        }

        if (haveRemoved)
        {
            WorldManager.instance.InvokeWorldHasChanged(posList, "Structure removed");
        }

        return haveRemoved;
    }

    #endregion

    /// <summary>
    /// Builds a clip dictionary for one variation across all animation layers, keyed
    /// "R&lt;rotation&gt;S&lt;layer&gt;". For example, layer 1 at 90° becomes "R90S1". Rotations
    /// with no animation are left out, and every layer must hold an entry for variationIndex.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateStructureAnimationClips(int variationIndex)
    {
        var spriteAnimations = new Dictionary<string, SpritesheetAnimation>();
        for (var i = 0; i < animations.Length; i++)
        {
            if (animations[i].spriteAnimationByVariationRotations[variationIndex].animationR0 !=
                null)
                spriteAnimations.Add("R0S" + i,
                    animations[i].spriteAnimationByVariationRotations[variationIndex].animationR0);
            if (animations[i].spriteAnimationByVariationRotations[variationIndex].animationR90 !=
                null)
                spriteAnimations.Add("R90S" + i,
                    animations[i].spriteAnimationByVariationRotations[variationIndex].animationR90);
            if (animations[i].spriteAnimationByVariationRotations[variationIndex].animationR180 !=
                null)
                spriteAnimations.Add("R180S" + i,
                    animations[i].spriteAnimationByVariationRotations[variationIndex].animationR180);
            if (animations[i].spriteAnimationByVariationRotations[variationIndex].animationR270 !=
                null)
                spriteAnimations.Add("R270S" + i,
                    animations[i].spriteAnimationByVariationRotations[variationIndex].animationR270);
        }

        return spriteAnimations;
    }

    /// <summary>
    /// Uses the same key scheme as the structure clips. It returns null rather than an empty
    /// dictionary when no shadows array is set.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateShadowAnimationClips(int variationIndex)
    {
        if (shadows == null)
        {
            return null;
        }

        var spriteAnimations = new Dictionary<string, SpritesheetAnimation>();
        for (var i = 0; i < shadows.Length; i++)
        {
            if (shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR0 !=
                null)
                spriteAnimations.Add("R0S" + i,
                    shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR0);
            if (shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR90 !=
                null)
                spriteAnimations.Add("R90S" + i,
                    shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR90);
            if (shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR180 !=
                null)
                spriteAnimations.Add("R180S" + i,
                    shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR180);
            if (shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR270 !=
                null)
                spriteAnimations.Add("R270S" + i,
                    shadows[i].spriteAnimationByVariationRotations[variationIndex].animationR270);
        }

        return spriteAnimations;
    }

    /// <summary>
    /// Builds light clips from the effects layers with the same key scheme, and returns null when
    /// effects is not set.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateLightAnimationClips(int variationIndex)
    {
        if (effects == null)
        {
            return null;
        }

        var spriteAnimations = new Dictionary<string, SpritesheetAnimation>();
        for (var i = 0; i < effects.Length; i++)
        {
            if (effects[i].spriteAnimationByVariationRotations[variationIndex].animationR0 !=
                null)
                spriteAnimations.Add("R0S" + i,
                    effects[i].spriteAnimationByVariationRotations[variationIndex].animationR0);
            if (effects[i].spriteAnimationByVariationRotations[variationIndex].animationR90 !=
                null)
                spriteAnimations.Add("R90S" + i,
                    effects[i].spriteAnimationByVariationRotations[variationIndex].animationR90);
            if (effects[i].spriteAnimationByVariationRotations[variationIndex].animationR180 !=
                null)
                spriteAnimations.Add("R180S" + i,
                    effects[i].spriteAnimationByVariationRotations[variationIndex].animationR180);
            if (effects[i].spriteAnimationByVariationRotations[variationIndex].animationR270 !=
                null)
                spriteAnimations.Add("R270S" + i,
                    effects[i].spriteAnimationByVariationRotations[variationIndex].animationR270);
        }

        return spriteAnimations;
    }

    /// <summary>
    /// Ground-layer structures get sort order 5 and all others get 13.
    /// </summary>
    private int GetSortOrder(int rotation)
    {
        int sortOrderPriority = 13;
        if (isGroundLayer)
        {
            sortOrderPriority = 5;
        }

        return sortOrderPriority;
    }

    /// <summary>
    /// Clears every structure found on the collision cells, one cell at a time through
    /// RemoveFromList, so each removal raises its own world-changed event. It then constructs this
    /// asset at pos with the prefab's current rotation. The defaults of ConstructObject apply:
    /// variation 0 and fromGeneration true, which gives the wide ±0.2 jitter.
    /// </summary>
    public Structure CreateInstanceOf(Vector3Int pos, List<Vector3Int> collisionMask)
    {
        foreach (var collisionPos in collisionMask)
        {
            if (WorldManager.instance.mapData[collisionPos.x, collisionPos.y].structure != null)
            {
                List<Vector3Int> removeStructureFromList = new List<Vector3Int>();
                removeStructureFromList.Add(collisionPos);
                RemoveFromList(removeStructureFromList);
            }
        }

        var rotation = BuildManager.instance.structurePrefab.GetComponent<Structure>().GetRotation();
        return (Structure)ConstructObject(pos, rotation);
    }

    /// <summary>
    /// Rebuilds a saved structure. It reuses the saved ID, rotation, variation and graphics offset
    /// instead of drawing a new ID or rolling new jitter. The anchor cell for the footprint is
    /// recovered from the saved world position with WorldToCell.
    /// </summary>
    public Structure RestoreInstanceOf(StructureSaveData saveData)
    {
        var structureGameObject = Instantiate(BuildManager.instance.structurePrefab);
        var newStructure = structureGameObject.GetComponent<Structure>();
        structureGameObject.name = structureName.ToString();
        structureGameObject.transform.parent = BuildManager.instance.structuresTransform;

        structureGameObject.transform.position = saveData.worldPosition;

        var inventory = inventoryType != InventoryType.None ? EconomyManager.instance.CreateInventory(inventoryType, newStructure) : null;

        var sortOrderPriority = GetSortOrder(saveData.rotation);
        
        var coveredGridSpots = GetCoveredGridPositions(WorldManager.instance.WorldToCell(saveData.worldPosition), saveData.rotation);
        
        newStructure.Construct(saveData.structureID, this, saveData.rotation, saveData.variationID, saveData.graphicsOffset, sortOrderPriority, coveredGridSpots, inventory);
        // Only the first step of the save-loading enumerator runs here.
        newStructure.LoadSaveData(saveData).MoveNext();

        return newStructure;
    }

    /// <summary>
    /// Returns the offset that shifts the graphics for a rotation, based on the footprint's
    /// bounding size and the pivot. For a 2x3 footprint with pivot (0,0): 0° gives (0,0), 90° gives
    /// (-3+0+1, 0) = (-2,0), 180° gives (-1,-2), and any other value takes the 270 branch, giving
    /// (0,-1).
    /// </summary>
    public Vector3Int TranslateOffset(int rotation)
    {
        Vector2Int size = CalculateSize();
        if (rotation == 0)
            return new Vector3Int(-pivot.x, -pivot.y, 0);
        if (rotation == 90)
            return new Vector3Int(-size.y + pivot.y + 1, -pivot.x, 0);
        if (rotation == 180)
            return new Vector3Int(-size.x + pivot.x + 1, -size.y + pivot.y + 1, 0);
        return new Vector3Int(-pivot.y, -size.x + pivot.x + 1, 0);
    }

    /// <summary>
    /// Returns the width and height of the footprint's bounding box. For example, cells (0,0),
    /// (1,0) and (1,2) give x from 0 to 1 and y from 0 to 2, so the size is (2,3). An empty
    /// footprint returns (0,0) before the min/max sentinels are used.
    /// </summary>
    public Vector2Int CalculateSize()
    {
        if (coveringPositions.Count == 0)
        {
            return Vector2Int.zero;
        }

        var minX = int.MaxValue;
        var maxX = int.MinValue;
        var minY = int.MaxValue;
        var maxY = int.MinValue;

        foreach (var coveringPosition in coveringPositions)
        {
            minX = Mathf.Min(minX, coveringPosition.position.x);
            maxX = Mathf.Max(maxX, coveringPosition.position.x);
            minY = Mathf.Min(minY, coveringPosition.position.y);
            maxY = Mathf.Max(maxY, coveringPosition.position.y);
        }

        return new Vector2Int(maxX - minX + 1, maxY - minY + 1);
    }

    public BuildableObjectType GetBuildableObjectType()
    {
        return BuildableObjectType.Structure;
    }

    public int GetSpecificNameID()
    {
        return (int)structureName;
    }

    /// <summary>
    /// Removal goes through the structure's anchor cell, so RemoveFromList finds the structure
    /// registered on that cell.
    /// </summary>
    public void RemoveObject(IBuildableObject buildableObject)
    {
        var removeStructureFromList = new List<Vector3Int>();
        removeStructureFromList.Add(((Structure)buildableObject).GetPosInGrid());
        RemoveFromList(removeStructureFromList);
    }

    #region PROTOTYPING: Editor - IBuildableObjectAsset

    public bool showAccessPointsInPreview = true;

    /// <summary>
    /// Editor validation. Turning off deteriorates forces the rating to NoDeterioration, and
    /// beautyValue is always recomputed here, so any hand-entered value is overwritten. For
    /// example, a rating whose integer value is 2 on a 6-cell footprint gives 12. Every layer of
    /// animations, shadows and effects then runs OnValidateConversion.
    /// </summary>
    public void OnValidate()
    {
        if (!deteriorates)
        {
            deteriorationRating = DeteriorationRating.NoDeterioration;
        }

        beautyValue = (int)beautyRating * coveringPositions.Count;

        // Ensure all animations are OK
        for (var i = 0; i < animations.Length; i++)
        {
            var spriteAnimationsByVariationRotation = animations[i];

            for (var j = 0; j < spriteAnimationsByVariationRotation.spriteAnimationByVariationRotations.Count; j++)
            {
                var sprites = spriteAnimationsByVariationRotation.spriteAnimationByVariationRotations[j];
                if (sprites.animationR0 != null)
                {
                    TetsAnimationSprites(sprites.animationR0.keyFrames, "Animation R0 | variation " + j);
                }

                if (sprites.animationR90 != null)
                {
                    TetsAnimationSprites(sprites.animationR90.keyFrames, "Animation R90 | variation " + j);
                }

                if (sprites.animationR180 != null)
                {
                    TetsAnimationSprites(sprites.animationR180.keyFrames, "Animation R180 | variation " + j);
                }

                if (sprites.animationR270 != null)
                {
                    TetsAnimationSprites(sprites.animationR270.keyFrames, "Animation R270 | variation " + j);
                }
            }
        }

        if (shadows != null)
            for (var i = 0; i < shadows.Length; i++)
            {
                var spriteAnimationsByVariationRotation = shadows[i];

                for (var j = 0; j < spriteAnimationsByVariationRotation.spriteAnimationByVariationRotations.Count; j++)
                {
                    var sprites = spriteAnimationsByVariationRotation.spriteAnimationByVariationRotations[j];

                    if (sprites.animationR0 != null)
                    {
                        TetsAnimationSprites(sprites.animationR0.keyFrames, "Shadow R0 | variation " + j);
                    }

                    if (sprites.animationR90 != null)
                    {
                        TetsAnimationSprites(sprites.animationR90.keyFrames, "Shadow R90 | variation " + j);
                    }

                    if (sprites.animationR180 != null)
                    {
                        TetsAnimationSprites(sprites.animationR180.keyFrames, "Shadow R180 | variation " + j);
                    }

                    if (sprites.animationR270 != null)
                    {
                        TetsAnimationSprites(sprites.animationR270.keyFrames, "Shadow R270 | variation " + j);
                    }
                }
            }

        foreach (var variation in animations)
        {
            variation.OnValidateConversion();
        }

        foreach (var variation in shadows)
        {
            variation.OnValidateConversion();
        }

        foreach (var variation in effects)
        {
            variation.OnValidateConversion();
        }
    }

    
    /// <summary>
    /// Default masks used when generating a rectangular footprint. Water is not in the default
    /// terrain set.
    /// </summary>
    [Header("Generate Covering Grid Spots")]
    public TerrainTypeName defaultCanBuildOnTerrain = TerrainTypeName.Bedrock | TerrainTypeName.Clay | TerrainTypeName.Sand | TerrainTypeName.Grass | TerrainTypeName.Forest;
    public FloorType defaultCanBuildOnFloorType = FloorType.Indoor | FloorType.Outdoor | FloorType.Bridge;

    /// <summary>
    /// Replaces coveringPositions with a full size.x by size.y rectangle starting at (0,0), where
    /// every cell gets the default masks. For example, size (2,3) produces the six cells (0,0) to
    /// (1,2). A zero or negative dimension produces an empty footprint.
    /// </summary>
    public void GenerateCoveringGridSpotsFromSize()
    {
        var positions = new List<CoveringPositionData>();
        for (var i = 0; i < size.x; i++)
        {
            for (var j = 0; j < size.y; j++)
            {
                positions.Add(new CoveringPositionData(new Vector3Int(i, j, 0), defaultCanBuildOnFloorType, defaultCanBuildOnTerrain));
            }
        }

        coveringPositions = positions;
    }

    private void TetsAnimationSprites(Sprite[] sprite, string animationName)
    {
    }

    /// <summary>
    /// True only when layer 0 defines more than one variation; with no animations it returns false.
    /// </summary>
    public bool HasVariations()
    {
        if (animations == null || animations.Length == 0)
        {
            return false;
        }

        return animations[0].spriteAnimationByVariationRotations.Count > 1;
    }

    #endregion

    #region PROTOTYPING: Placement - IBuildableObjectAsset

    /// <summary>
    /// Returns the allowed floor mask of the footprint cell that lands on structureCheckPos for the
    /// given anchor and rotation. If that position is not covered, it returns 0, meaning no floor
    /// type is allowed.
    /// </summary>
    public FloorType GetCanBuildOnFloorTypes(Vector3Int structureBuildPos, int structureRotation, Vector3Int structureCheckPos)
    {
        var coveringPositionData = GetCoveredGridPositions(structureBuildPos, structureRotation);
        foreach (var positions in coveringPositionData)
        {
            if (positions.position == structureCheckPos)
            {
                return positions.canBuildOnFloorTypes;
            }
        }

        return 0;
    }

    #endregion

    public BuildableTierName GetBuildableTier()
    {
        return GetBuildableTierDefinition().buildableTierName;
    }

    /// <summary>
    /// When the ConstructionTiers module is inactive, every structure uses the Default tier
    /// definition from BuildManager. The asset's own buildableTier is used only when the module is
    /// active.
    /// </summary>
    public BuildableTierDefinition GetBuildableTierDefinition()
    {
        if (!GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers))
        {
            return BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Default];
        }

        return buildableTier;
    }
}
