/*
 * Defines a placeable decoration: its footprint, sprites, placement rules, costs and beauty
 * values. It also builds, restores and removes Decoration instances in the world grid. Each tile
 * holds decorations in slots picked by GetPlacementIndex (0 for floor items, 1–4 for the four wall
 * sides), and CanPlaceBlueprint, ConstructObject and RemoveFromList all address
 * WorldManager.instance.mapData through that slot. Footprints and access points come from
 * unrotated offsets turned in 90-degree steps around the anchor. Preview tiles are created lazily
 * and cached on the asset; those non-serialized caches start empty whenever the asset is loaded.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;
using UnityEngine.Serialization;
using static LocalizationManager;

[CreateAssetMenu(fileName = "Decoration", menuName = "Build Objects/Decoration", order = 6)]
public class DecorationAsset : ScriptableObject, IBuildableObjectAsset, IBuildMenuAsset {
    #region Global settings:
    public DecorationName decorationName;
    /// <summary>
    /// Offsets relative to the anchor before rotation; GetCoveredGridspots rotates each one and
    /// adds the anchor, so the default single zero offset covers only the anchor tile itself.
    /// </summary>
    public List<Vector3Int> positionMask = new List<Vector3Int> { Vector3Int.zero }; //Determines the free space in front of the sprite. Can be ignored if it has no AccessPoints
    /// <summary>
    /// Negated by TranslateOffset to give the sprite offset passed into Decoration.Construct.
    /// </summary>
    public Vector2Int pivot;
    /// <summary>
    /// When set, ConstructObject adds a random shift of up to 0.1 on each axis to the sprite
    /// offset.
    /// </summary>
    public bool hasRandomSpritePivot;
    public Sprite menuSprite;
    public SpriteAnimationByVariationRotation[] animations;
    public SpriteAnimationByVariationRotation[] shadows;
    public SpriteAnimationByVariationRotation[] effects;

    public AccessPointPosition[] accessPointsWithDirection; //When a CP is constructed => Foreach AccessPoint => Calculate position relative to CP using offset, and confirm that it is 
    public bool showAccessPointsInPreview;

    public bool canBeBuildWithDrag;
    public bool isRotatable = true;
    public GoalGroupName unlockedByGroupName;
    public GoalGroupChapterName unlockedByChapter;
    public bool unlockOnGroupStart = true;
    /// <summary>
    /// Switches placement to wall slots 1–4, and makes CanPlaceBlueprint require a wall or wall
    /// blueprint on each covered tile with no solid wall on the tile it faces.
    /// </summary>
    public bool buildOnWall;
    /// <summary>
    /// Also reserves the opposite wall slot and checks the tile on the other side of the wall.
    /// </summary>
    public bool doubleSidedOnWall;
    public bool buildOnStructure;
    [Range(0.0f, 1.0f)] public float salvageRatio = 1f;
    public int maxUsers = 1;
    public float heatSourceTemperature;

    [Header("Construction")]
    public int constructTime = 3600;
    public int deconstructTime = 1800;
    public List<ResourceCostTupleSO> buildingCost;

    public BuildPriorityLayer buildPriorityLayer;
    public bool automateBuildingTier;
    public BuildableTierDefinition buildableTier;

    [Header("Beauty level")]
    public BeautyRating beautyRating;
    public int beautyValue;

    public int beautyRadius = 0;

    [Header("Art")]
    public bool isArt;
    public float artSelfExpressionDecrease;

    /// <summary>
    /// Built lazily by GetBuildTile; not serialized, so it is null again after each load.
    /// </summary>
    [System.NonSerialized] private Tile buildTile;
    [System.NonSerialized] private Tile errorTile;
    /// <summary>
    /// Keyed by tier, rotation, variation and whether a builder is assigned; filled by
    /// GetTileFromRotationForBuilding.
    /// </summary>
    [System.NonSerialized] private Dictionary<(BuildableTierName, int, int, bool), Tile> buildingTileCache;
    #endregion

    #region Save/Load:
    /// <summary>
    /// One removal request for RemoveFromList: the grid tile and the decoration slot index on that
    /// tile.
    /// </summary>
    public struct RemoveDecorationItem {
        public Vector3Int pos;
        public int index;
    }
    #endregion

    public string GetName() {
        return LocalizationManager.GetDisplayName(decorationName);
    }

    public Sprite GetMenuGraphics() {
        return menuSprite;
    }

    public string GetUIFlavorText() {
        return LocalizationManager.GetFlavorText(decorationName);
    }

    public List<ResourceCostTupleSO> GetResourceCost() {
        return buildingCost;
    }

    public PlayerManagerState GetBuildState() {
        return PlayerManagerState.BuildDecoration;
    }

    public BuildMenuAssetType GetBuildMenuAssetType() {
        return BuildMenuAssetType.Decoration;
    }

    public Color GetTileSpriteColor() {
        // Fixed color, the same for every tier and build state.
        return new Color(255, 255, 255, 1);
    }

    /// <summary>
    /// Created on the first call and reused afterward; GetErrorTile keeps its own separate instance
    /// built the same way.
    /// </summary>
    public Tile GetBuildTile() {
        if (buildTile == null) {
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

    /// <summary>
    /// Returns a new CursorTile on every call, built from the first animation set; only the two
    /// getters above cache the result.
    /// </summary>
    public Tile GetInstanceOfTile() {
        CursorTile cursorTile = (CursorTile)ScriptableObject.CreateInstance(typeof(CursorTile));
        cursorTile.sprites = animations[0];
        cursorTile.rotatable = true;
        return cursorTile;
    }

    /// <summary>
    /// Maps rotation to a per-tile decoration slot: floor decorations use slot 0, and wall ones use
    /// 1 + rotation/90, so 0→1, 90→2, 180→3 and 270→4.
    /// </summary>
    public int GetPlacementIndex(int rotation) {
        if (buildOnWall) {
            return 1 + rotation / 90;
        }
        return 0;
    }

    /// <summary>
    /// Returns the slot on the other side of a wall: (index+1)%4+1 turns 1→3, 2→4, 3→1 and 4→2,
    /// while floor slot 0 stays 0.
    /// </summary>
    public static int GetOppositePlacementIndex(int index) {
        if (index == 0) {
            return 0;
        }
        return (index + 1) % 4 + 1;
    }

    /// <summary>
    /// Rotation is read from the Decoration component on BuildManager's decoration prefab, so the
    /// check follows whatever rotation that prefab holds at the time of the call.
    /// </summary>
    public bool CanPlaceBlueprint(Vector3Int pos) {
        int targetRotation = BuildManager.instance.decorationPrefab.GetComponent<Decoration>().GetRotation();

        int placementIndex = GetPlacementIndex(targetRotation);
        int oppositePlacementIndex = GetOppositePlacementIndex(placementIndex);

        // Check whether any of the given positions already has decorations in that direction or has a wall directly in front of it.
        if (WorldManager.IsWithinMapBoundaries(pos)) {
            // Rejects a duplicate: the same asset already sits in this slot, anchored at this
            // tile, with the same rotation.
            Decoration[] decorations = WorldManager.instance.mapData[pos.x, pos.y].decoration;
            if (decorations[placementIndex] != null && decorations[placementIndex].GetDecorationAsset() == this && decorations[placementIndex].GetPosInGrid() == pos && decorations[placementIndex].GetRotation() == targetRotation) {
                return false;
            }
            // For double-sided items, the mirrored slot is checked the same way.
            if (doubleSidedOnWall && decorations[oppositePlacementIndex] != null && decorations[oppositePlacementIndex].GetDecorationAsset() == this && decorations[oppositePlacementIndex].GetPosInGrid() == pos && decorations[oppositePlacementIndex].GetRotation() == targetRotation) {
                return false;
            }
        }

        // Every covered tile must be inside the map and free of fences. It must also have no
        // blueprint already in the slot, or in the opposite slot when the item is double-sided.
        List<Vector3Int> coveredGridspots = GetCoveredGridspots(pos, targetRotation);
        bool canPlace = true;
        foreach (var gridSpot in coveredGridspots) {
            // A fence or fence blueprint on a covered tile blocks placement for floor and wall
            // items alike.
            if (!WorldManager.IsWithinMapBoundaries(gridSpot) || WallOrWallBlueprintExistsAndItIsFence(gridSpot)) {
                canPlace = false;
                break;
            }
            var mapData = WorldManager.instance.mapData[gridSpot.x, gridSpot.y];
            if (mapData.decorationBlueprint[placementIndex] != null) {
                canPlace = false;
                break;
            }
            if (doubleSidedOnWall && mapData.decorationBlueprint[oppositePlacementIndex] != null) {
                canPlace = false;
                break;
            }

            if (buildOnWall) {
                // The tile one step along the rotation's direction must hold no wall, or only a
                // fence, so the decorated side of the wall is open.
                Vector3Int directionFromRotation = Utils.GetDirectionFromRotation(targetRotation);
                Vector3Int wallPosToCheck = new Vector3Int(gridSpot.x + directionFromRotation.x, gridSpot.y + directionFromRotation.y, 0);
                if (!WallOrWallBlueprintDoesNotExistOrItIsFence(wallPosToCheck)) {
                    canPlace = false;
                    break;
                }
                // Check additional position in opposite direction in case we're building a decoration on both sides of a wall
                if (doubleSidedOnWall) {
                    // Flipping the direction checks the tile on the other side of the wall.
                    directionFromRotation *= -1;
                    wallPosToCheck = new Vector3Int(gridSpot.x + directionFromRotation.x, gridSpot.y + directionFromRotation.y, 0);
                    if (!WallOrWallBlueprintDoesNotExistOrItIsFence(wallPosToCheck)) {
                        canPlace = false;
                        break;
                    }
                }
            }
            // Check if there is another tile in the way or structure not allowing decoration
            if (mapData.wall == null || !buildOnWall || mapData.wall.IsMarkedForRemoval()) {
                if (mapData.wallBlueprint == null || !buildOnWall) {
                    if (mapData.structure == null || !mapData.structure.GetStructureAsset().allowDecoration || !buildOnStructure || mapData.structure.IsMarkedForRemoval()) {
                        if ((mapData.structureBlueprint is null || !((StructureAsset)mapData.structureBlueprint.GetBuildableObjectAsset()).allowDecoration || !buildOnStructure)) {
                            canPlace = false;
                            break;
                        } 
                    }
                }
            }
        }
        return canPlace;
    }

    /// <summary>
    /// Each distinct (tier, rotation, variation, assigned) combination gets one cloned tile, tinted
    /// with the tier's assigned or unassigned blueprint color. Later calls return that same Tile
    /// object, so changing its color affects every user of that key.
    /// </summary>
    public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder) {
        // Created on first use, since the non-serialized field is null after a load.
        buildingTileCache ??= new Dictionary<(BuildableTierName, int, int, bool), Tile>();
        var buildableTier = GetBuildableTierDefinition();
        var constructionTier = buildableTier.buildableTierName;
        var key = (constructionTier, rotation, variationID, hasAssignedBuilder);
        if (!buildingTileCache.ContainsKey(key)) {
            Tile tile = Instantiate(GetTileFromRotation(rotation, variationID));
            tile.color = hasAssignedBuilder
                ? buildableTier.blueprintAssignedColor
                : buildableTier.blueprintUnassignedColor;
            buildingTileCache.Add(key, tile);
        }
        return buildingTileCache[key];
    }

    /// <summary>
    /// Positions outside the map count as no fence here, while the helper below treats them as
    /// blocked.
    /// </summary>
    private bool WallOrWallBlueprintExistsAndItIsFence(Vector3Int testPos) {
        if (!WorldManager.IsWithinMapBoundaries(testPos)) {
            return false;
        }
        if (WorldManager.instance.mapData[testPos.x, testPos.y].wall != null && WorldManager.instance.mapData[testPos.x, testPos.y].wall.GetWallAsset().isFence) {
            return true;
        }
        if (WorldManager.instance.mapData[testPos.x, testPos.y].wallBlueprint != null) {
            var blueprintAsWall = WorldManager.instance.mapData[testPos.x, testPos.y].wallBlueprint.GetBuildableObjectAsset() as WallAsset;
            if (blueprintAsWall != null && blueprintAsWall.isFence) {
                return true;
            }
        }
        return false;
    }

    public bool CanBeBuiltByPlayer() {
        return true;
    }

    /// <param name="testPos"></param>
    /// <returns>true if there is no wall or it is a fence</returns>
    private bool WallOrWallBlueprintDoesNotExistOrItIsFence(Vector3Int testPos) {
        // Outside the map is treated as a wall, so wall-mounted items facing the map edge fail the
        // check.
        if (!WorldManager.IsWithinMapBoundaries(testPos)) {
            return false;
        }
        if (WorldManager.instance.mapData[testPos.x, testPos.y].wall == null || WorldManager.instance.mapData[testPos.x, testPos.y].wall.GetWallAsset().isFence) {
            // Both the built wall and any wall blueprint must be absent or fences for the position
            // to count as open.
            if (WorldManager.instance.mapData[testPos.x, testPos.y].wallBlueprint == null || ((WallAsset)WorldManager.instance.mapData[testPos.x, testPos.y].wallBlueprint.GetBuildableObjectAsset()).isFence) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Creates a new Tile on each call from the first keyframe of the first animation set for the
    /// given variation. A rotation other than 0, 90, 180 or 270 leaves the sprite unset.
    /// </summary>
    public Tile GetTileFromRotation(int rotation, int variationID) {
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        if (rotation == 0) {
            tile.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR0.keyFrames[0];
        }
        if (rotation == 90)
        {
            tile.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR90.keyFrames[0];
        }
        if (rotation == 180) {
            tile.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR180.keyFrames[0];
        }
        if (rotation == 270) {
            tile.sprite = animations[0].spriteAnimationByVariationRotations[variationID].animationR270.keyFrames[0];
        }
        return tile;
    }

    public bool IsUnlockedByGoals() {
        return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, unlockOnGroupStart);
    }

    public BuildableObjectType GetBuildableObjectType() {
        return BuildableObjectType.Decoration;
    }

    public int GetSpecificNameID() {
        return (int)decorationName;
    }

    public void RemoveObject(IBuildableObject buildableObject) {
        List<RemoveDecorationItem> items = new List<RemoveDecorationItem>();
        // The decoration's own slot index selects which of the tile's decorations is removed.
        items.Add(new RemoveDecorationItem { pos = buildableObject.GetPosInGrid(), index = ((Decoration)buildableObject).placementIndex });
        RemoveFromList(items);
    }

    public float GetSalvageRatio() {
        return salvageRatio;
    }

    ///<summary>
    ///Returns the gridspots that this object occupies/covers. Does not include the anchor point gridspot. The list length is equal to the positionMask length.
    ///</summary>
    public List<Vector3Int> GetCoveredGridspots(Vector3Int posInGrid, int rotation) {
        // Each mask offset is rotated and then added to the anchor: 90 maps (x,y) to (-y,x), 180
        // to (-x,-y), and any other non-zero rotation to (y,-x). For mask (1,0) at (5,5), rotation
        // 0 gives (6,5), 90 gives (5,6), 180 gives (4,5) and 270 gives (5,4).
        List<Vector3Int> coveredSpots = new List<Vector3Int>();
        if (rotation == 0) {
            for (int i = 0; i < positionMask.Count; i++) {
                coveredSpots.Add(new Vector3Int(positionMask[i].x, positionMask[i].y, 0) + posInGrid);
            }
        } else if (rotation == 90) {
            for (int i = 0; i < positionMask.Count; i++) {
                coveredSpots.Add(new Vector3Int((-positionMask[i].y), positionMask[i].x, 0) + posInGrid);
            }
        } else if (rotation == 180) {
            for (int i = 0; i < positionMask.Count; i++) {
                coveredSpots.Add(new Vector3Int((-positionMask[i].x), (-positionMask[i].y), 0) + posInGrid);
            }
        } else {
            for (int i = 0; i < positionMask.Count; i++) {
                coveredSpots.Add(new Vector3Int(positionMask[i].y, -positionMask[i].x, 0) + posInGrid);
            }
        }
        return coveredSpots;
    }

    /// <summary>
    /// Method to calculate the position adjustment required of the decoration sprite
    /// </summary>
    /// <param name="rotation"></param>
    /// <returns></returns>
    public Vector3Int GetOffsetFromRotation(int rotation) {
        return TranslateOffset(rotation);
    }

    /// <summary>
    /// Method to translate a logical 'world position' of this /non-rectangular decoration?/ decoration to a graphics position (offset) to be used to align the sprite and bounding box with the position in the world.
    /// This calculates how much the sprite should be translated. Returns an amount to offset the position from the hit on the grid towards the sprite renderer; from the 'world position' to the actual position with the offset applied.
    /// </summary>
    public Vector3Int TranslateOffset(int rotation) {
        // Returns the negated pivot, so pivot (1,2) gives (-1,-2); the rotation argument does not
        // change the result.
        return new Vector3Int(-pivot.x, -pivot.y, 0);
    }

    public int GetDeconstructTime() {
        return deconstructTime;
    }

    public int GetConstructTime() {
        return constructTime;
    }

    /// <summary>
    /// Constructs an instance of the decoration asset and places it at the given position in the world.
    /// </summary>
    /// <param name="pos">posInGrid</param>
    /// <param name="rotation"></param>
    /// <param name="fromGeneration"></param>
    /// <returns></returns>
    public IBuildableObject ConstructObject(Vector3Int pos, int rotation, int visualVariationID = 0, bool fromGeneration = true) {
        // Steps run in this order: the prefab is cloned, named and parented, and Construct
        // receives a fresh ID from structureDB. Init runs next, then AfterLoadingFinished is
        // advanced once by calling MoveNext directly, which runs it only up to its first yield.
        // Only after that is the decoration added to decorationDB under the new ID.
        var decorationGO = Object.Instantiate(BuildManager.instance.decorationPrefab);
        var decoration = decorationGO.GetComponent<Decoration>();
        int placementIndex = GetPlacementIndex(rotation);

        decorationGO.name = decorationName.ToString();
        decorationGO.transform.parent = BuildManager.instance.structuresTransform;

        Vector2 randomOffset;
        // The shift, within ±0.1 per axis, is added to the pivot offset and passed to Construct in
        // the same argument that RestoreInstanceOf fills from saveData.pivot.
        if (hasRandomSpritePivot) {
            randomOffset = new Vector2(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f));
        } else {
            randomOffset = new Vector2(0f, 0f);
        }

        // Covered tiles and the slot index come from the anchor and rotation, and Construct
        // receives both along with the anchor.
        var coveredSpots = GetCoveredGridspots(pos, rotation);
        
        var newID = BuildManager.instance.structureDB.GetNewID();
        
        var offset = TranslateOffset(rotation);
        var offsetVec2 = new Vector2(offset.x, offset.y);
        decoration.Construct(newID, this, rotation, visualVariationID, randomOffset+offsetVec2, coveredSpots, pos, placementIndex);
        decoration.Init();
        decoration.AfterLoadingFinished().MoveNext();
        BuildManager.instance.decorationDB.AddToDB(newID, decoration);
        return decoration;
    }

    #region Save/Load:
    /// <summary>
    /// Rebuilds a saved decoration with its saved ID, rotation, variation and sprite offset instead
    /// of drawing a new ID or random shift. Covered tiles and the slot index are recomputed from
    /// position and rotation. LoadSaveData is advanced one step via MoveNext. This method neither
    /// calls Init nor adds the decoration to decorationDB.
    /// </summary>
    public Decoration RestoreInstanceOf(DecorationSaveData saveData) {
        var decorationGO = Object.Instantiate(BuildManager.instance.decorationPrefab);
        var decoration = decorationGO.GetComponent<Decoration>();

        decorationGO.name = decorationName.ToString();
        decorationGO.transform.parent = BuildManager.instance.structuresTransform;

        var placementIndex = GetPlacementIndex(saveData.rotation);

        var coveredSpots = GetCoveredGridspots(saveData.posInGrid, saveData.rotation);

        decoration.Construct(saveData.decorationID, this, saveData.rotation, saveData.variationID, saveData.pivot, coveredSpots, saveData.posInGrid, placementIndex);

        decoration.LoadSaveData(saveData).MoveNext();
        return decoration;
    }
    #endregion

    /// <summary>
    /// Applies the same rotation mapping as GetCoveredGridspots to each relativePosition and
    /// returns the AccessPoint already stored on that map tile. Positions outside the map are
    /// skipped, so the result can be shorter than accessPointsWithDirection.
    /// </summary>
    public List<AccessPoint> CalculateAccessPoints(Vector3Int posInGrid, int rotation) {
        var accessPointPositions = accessPointsWithDirection;
        List<AccessPoint> accessPoints = new List<AccessPoint>();

        if (rotation == 0) {
            for (int i = 0; i < accessPointsWithDirection.Length; i++) {
                var accessPointGridpos = new Vector3Int(accessPointPositions[i].relativePosition.x, accessPointPositions[i].relativePosition.y, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(accessPointGridpos)) {
                    accessPoints.Add(WorldManager.instance.mapData[accessPointGridpos.x, accessPointGridpos.y].accessPoint);
                }
            }
        } else if (rotation == 90) {
            for (int i = 0; i < accessPointsWithDirection.Length; i++) {
                var accessPointGridpos = new Vector3Int((-accessPointPositions[i].relativePosition.y), accessPointPositions[i].relativePosition.x, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(accessPointGridpos)) {
                    accessPoints.Add(WorldManager.instance.mapData[accessPointGridpos.x, accessPointGridpos.y].accessPoint);
                }
            }
        } else if (rotation == 180) {
            for (int i = 0; i < accessPointsWithDirection.Length; i++) {
                var accessPointGridpos = new Vector3Int((-accessPointPositions[i].relativePosition.x), (-accessPointPositions[i].relativePosition.y), 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(accessPointGridpos)) {
                    accessPoints.Add(WorldManager.instance.mapData[accessPointGridpos.x, accessPointGridpos.y].accessPoint);
                }
            }
        } else {
            for (int i = 0; i < accessPointsWithDirection.Length; i++) {
                var accessPointGridpos = new Vector3Int(accessPointPositions[i].relativePosition.y, -accessPointPositions[i].relativePosition.x, 0) + posInGrid;
                if (WorldManager.IsWithinMapBoundaries(accessPointGridpos)) {
                    accessPoints.Add(WorldManager.instance.mapData[accessPointGridpos.x, accessPointGridpos.y].accessPoint);
                }
            }
        }
        return accessPoints;
    }

    public List<AccessPoint> CalculateSecondaryAccessPoints(Vector3Int posInGrid, int rotation) {
        return new List<AccessPoint>();
    }

    /// <summary>
    /// The layer enum's integer value, returned as a float.
    /// </summary>
    public float GetBuildPriority() {
        return (int)buildPriorityLayer;
    }

    public BeautyRating GetBeautyRating() {
        return beautyRating;
    }

    public DeteriorationRating GetDeteriorationRating() {
        return DeteriorationRating.NoDeterioration;
    }

    public InsulationRating GetInsulationRating() {
        return InsulationRating.NoInsulation;
    }

    public bool IsWalkable() {
        return false;
    }

    /// <summary>
    /// When the ConstructionTiers module is off, every decoration uses the Default tier definition
    /// from BuildManager; otherwise it uses the asset's own buildableTier.
    /// </summary>
    public BuildableTierDefinition GetBuildableTierDefinition() {
        bool constructionTiersGameModuleInactive = !GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers);
        return constructionTiersGameModuleInactive ? BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Default] : buildableTier;
    }

    public int GetBeautyValue() {
        return beautyValue;
    }

    public int GetBeautyRadius() {
        return beautyRadius;
    }

    /// <summary>
    /// Keys combine rotation and animation index; for example, the 90-degree clip of animations[1]
    /// becomes "R90S1". Rotations without a clip are left out, so a key missing from the dictionary
    /// means that set has no clip for that rotation.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateStructureAnimationClips(int variationID) {
        var animationDict = new Dictionary<string, SpritesheetAnimation>();
        for (int i = 0; i < animations.Length; i++) {
            if (animations[i].spriteAnimationByVariationRotations[variationID].animationR0 != null) {
                animationDict.Add($"R0S" + i, animations[i].spriteAnimationByVariationRotations[variationID].animationR0);
            }
            if (animations[i].spriteAnimationByVariationRotations[variationID].animationR90 != null) {
                animationDict.Add($"R90S" + i, animations[i].spriteAnimationByVariationRotations[variationID].animationR90);
            }
            if (animations[i].spriteAnimationByVariationRotations[variationID].animationR180 != null) {
                animationDict.Add($"R180S" + i, animations[i].spriteAnimationByVariationRotations[variationID].animationR180);
            }
            if (animations[i].spriteAnimationByVariationRotations[variationID].animationR270 != null) {
                animationDict.Add($"R270S" + i, animations[i].spriteAnimationByVariationRotations[variationID].animationR270);
            }
        }
        return animationDict;
    }

    /// <summary>
    /// Returns null rather than an empty dictionary when no shadow sets are assigned; otherwise it
    /// builds the same key scheme as the structure clips.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateShadowAnimationClips(int variationID) {
        if (shadows == null) {
            return null;
        }
        var animationDict = new Dictionary<string, SpritesheetAnimation>();
        for (int i = 0; i < shadows.Length; i++) {
            if (shadows[i].spriteAnimationByVariationRotations[variationID].animationR0 != null) {
                animationDict.Add($"R0S" + i, shadows[i].spriteAnimationByVariationRotations[variationID].animationR0);
            }
            if (shadows[i].spriteAnimationByVariationRotations[variationID].animationR90 != null) {
                animationDict.Add($"R90S" + i, shadows[i].spriteAnimationByVariationRotations[variationID].animationR90);
            }
            if (shadows[i].spriteAnimationByVariationRotations[variationID].animationR180 != null)
            {
                animationDict.Add($"R180S" + i, shadows[i].spriteAnimationByVariationRotations[variationID].animationR180);
            }
            if (shadows[i].spriteAnimationByVariationRotations[variationID].animationR270 != null)
            {
                animationDict.Add($"R270S" + i, shadows[i].spriteAnimationByVariationRotations[variationID].animationR270);
            }
        }
        return animationDict;
    }

    /// <summary>
    /// Same key scheme over the effects array, again returning null when that array is missing.
    /// </summary>
    public Dictionary<string, SpritesheetAnimation> CreateLightAnimationClips(int variationID) {
        if (effects == null) {
            return null;
        }
        var animationDict = new Dictionary<string, SpritesheetAnimation>();
        for (int i = 0; i < effects.Length; i++) {
            if (effects[i].spriteAnimationByVariationRotations[variationID].animationR0 != null) {
                animationDict.Add($"R0S" + i, effects[i].spriteAnimationByVariationRotations[variationID].animationR0);
            }
            if (effects[i].spriteAnimationByVariationRotations[variationID].animationR90 != null) {
                animationDict.Add($"R90S" + i, effects[i].spriteAnimationByVariationRotations[variationID].animationR90);
            }
            if (effects[i].spriteAnimationByVariationRotations[variationID].animationR180 != null) {
                animationDict.Add($"R180S" + i, effects[i].spriteAnimationByVariationRotations[variationID].animationR180);
            }
            if (effects[i].spriteAnimationByVariationRotations[variationID].animationR270 != null) {
                animationDict.Add($"R270S" + i, effects[i].spriteAnimationByVariationRotations[variationID].animationR270);
            }
        }
        return animationDict;
    }

    /// <summary>
    /// Handles each request on its own and skips items outside the map or whose GameObject slot is
    /// empty. For the rest, the Decoration's Remove runs before its GameObject is destroyed.
    /// Returns true if at least one item was removed, and false for an empty list.
    /// </summary>
    public static bool RemoveFromList(List<RemoveDecorationItem> posList) {
        bool successfullyRemovedItem = false;
        foreach (var remove in posList) {
            if (WorldManager.IsWithinMapBoundaries(remove.pos)) {
                WorldManager.MapData mapData = WorldManager.instance.mapData[remove.pos.x, remove.pos.y];
                if (mapData.decorationGO[remove.index] != null) {
                    Decoration decoration = mapData.decoration[remove.index];
                    GameObject removedGO = mapData.decorationGO[remove.index];
                    decoration.Remove();
                    GameObject.Destroy(removedGO);
                    successfullyRemovedItem = true;
                }
            }
        }
        return successfullyRemovedItem;
    }

    public BuildableTierName GetBuildableTier() {
        return GetBuildableTierDefinition().buildableTierName;
    }

    /// <summary>
    /// Keeps beautyValue equal to the integer value of beautyRating, so inspector edits to
    /// beautyValue are overwritten. Each animation, shadow and effect set then runs its conversion.
    /// </summary>
    private void OnValidate() {
        beautyValue = (int)beautyRating;

        foreach (var animation in animations) {
            animation.OnValidateConversion();
        }
        foreach (var shadowAnimation in shadows) {
            shadowAnimation.OnValidateConversion();
        }
        foreach (var effectAnimation in effects) {
            effectAnimation.OnValidateConversion();
        }
    }

    /// <summary>
    /// Counts variations from the first animation set only.
    /// </summary>
    public bool HasVariations() {
        return animations[0].spriteAnimationByVariationRotations.Count > 1;
    }
}
