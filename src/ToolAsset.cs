/*
 * A build-menu asset for tools (removal, zone erasing and terraforming) that have no cost and
 * cover one grid cell each. A single floorTile supplies the menu sprite, tint, every rotation's
 * tile, and the template for lazily cloned build and error tiles. The property getters report no
 * cost, no salvage, neutral beauty and walkable ground. InstantiateFromList dispatches on
 * toolName. The removal tool reads PlayerManager's removalToolMode and removalToolMask, then marks
 * objects, cancels blueprints or clears marks per selected layer. Other tools erase zones or
 * terraform in-bounds cells. RemoveFromList is the counterpart that clears marks, or erases zones
 * for the zone tool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu (fileName = "ToolAsset", menuName = "Build Objects/Tool", order = 6)]
public class ToolAsset : ScriptableObject, IBuildMenuAsset
{
    /// <summary>
    /// Must be assigned: GetMenuGraphics, GetTileSpriteColor and GetInstanceOfTile all dereference
    /// it without a null check.
    /// </summary>
    public FloorTile floorTile;
    public ToolName toolName;

    /// <summary>
    /// Key looked up through LocalizationManager.GetUIText when the menu asks for flavor text.
    /// </summary>
    public string UIFlavorTextKey;

    /// <summary>
    /// These three values are passed unchanged to GameManager.IsUnlockedByGoals, which decides
    /// availability.
    /// </summary>
    public bool unlockOnGroupStart = true;
    public GoalGroupName unlockedByGroupName;
    public GoalGroupChapterName unlockedByChapter;

    /// <summary>
    /// Cached clones made by GetBuildTile and GetErrorTile. NonSerialized keeps them out of the
    /// saved asset, so they are built on first request.
    /// </summary>
    [NonSerialized] Tile buildTile;
    [NonSerialized] Tile errorTile;

    public bool IsUnlockedByGoals() {
        return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, unlockOnGroupStart);
    }

    #region ITileSource Implementation

    /// <summary>
    /// Rotation, variation and builder assignment are ignored; every request yields the same
    /// floorTile.
    /// </summary>
    public Tile GetTileFromRotationForBuilding (int rotation, int variationID, bool hasAssignedBuilder) {
        return floorTile;
    }

    public Tile GetTileFromRotation (int rotation, int variationID) {
        return floorTile;
    }

    /// <summary>
    /// Zero offset because the tool occupies exactly the cell it is placed on.
    /// </summary>
    public Vector3Int GetOffsetFromRotation (int rotation) {
        return Vector3Int.zero;
    }

    /// <summary>
    /// Rotation is ignored, and a new single-entry list is built on each call, so callers may
    /// modify it freely.
    /// </summary>
    public List<Vector3Int> GetCoveredGridspots (Vector3Int position, int rotation) {
        List<Vector3Int> coveredTiles = new List<Vector3Int>();
        coveredTiles.Add(position);
        return coveredTiles;
    }

    public BuildMenuAssetType GetBuildMenuAssetType () {
        return BuildMenuAssetType.Tool;
    }

    public string GetUIFlavorText () {
        return LocalizationManager.GetUIText(UIFlavorTextKey);
    }

#endregion

#region IBuildObject Implementation

    /// <summary>
    /// Returns null rather than an empty list, so code reading the cost must handle null.
    /// </summary>
    public List<ResourceCostTupleSO> GetResourceCost () {
        return null;
    }

    /// <summary>
    /// Zero salvage ratio, matching the absence of any resource cost.
    /// </summary>
    public float GetSalvageRatio () {
        return 0.0f;
    }

    public string GetName () {
        return LocalizationManager.GetDisplayName(toolName);
    }

    public BeautyRating GetBeautyRating () {
        return BeautyRating.Neutral;
    }

    public DeteriorationRating GetDeteriorationRating () {
        return DeteriorationRating.NoDeterioration;
    }

    public InsulationRating GetInsulationRating () {
        return InsulationRating.NoInsulation;
    }

    /// <summary>
    /// Reported as walkable so the tool's cells never count as obstacles.
    /// </summary>
    public bool IsWalkable () {
        return true;
    }

    public Sprite GetMenuGraphics () {
        return floorTile.sprite;
    }

#endregion

#region ITilePlacingAsset Implementation

    public Color GetTileSpriteColor () {
        return floorTile.color;
    }

    /// <summary>
    /// Built once and reused. It is a separate clone from the error tile, so changing one tile
    /// object does not affect the other.
    /// </summary>
    public Tile GetBuildTile () {
        if (buildTile == null) {
            buildTile = GetInstanceOfTile();
        }
        return buildTile;
    }

    public Tile GetErrorTile () {
        if (errorTile == null) {
            errorTile = GetInstanceOfTile();
        }
        return errorTile;
    }
    /// <summary>
    /// Every tool name, terraform and zone tools included, reports the EraseTool player state.
    /// </summary>
    public PlayerManagerState GetBuildState () {
        return PlayerManagerState.EraseTool;
    }

    /// <summary>
    /// CreateInstance uses floorTile's runtime type, so a subclass of FloorTile survives the copy
    /// and the cast back is valid. Only sprite, dynamicSprites, dynamic and randomCenter are
    /// carried over; other fields keep the values a fresh instance starts with. gameObject is set
    /// to null so placing the copy spawns no object.
    /// </summary>
    public Tile GetInstanceOfTile () {
        var tileDup = (FloorTile)ScriptableObject.CreateInstance(floorTile.GetType()); //Need to cast this back to a floor tile object
        tileDup.gameObject = null;
        tileDup.sprite = floorTile.sprite;
        tileDup.dynamicSprites = floorTile.dynamicSprites;
        tileDup.dynamic = floorTile.dynamic;
        tileDup.randomCenter = floorTile.randomCenter;

        return tileDup;
    }
    /// <summary>
    /// No placement restriction: every cell is accepted for the preview.
    /// </summary>
    public bool CanPlaceBlueprint (Vector3Int pos) {
        return true;
    }

    /// <summary>
    /// Applies the tool to every cell in posList and reports whether anything happened. Only the
    /// removal tool can return false. Erase-zone and terraform tools, and any other tool name,
    /// return true regardless of what the cells held.
    /// </summary>
    public bool InstantiateFromList (List<Vector3Int> posList) {
        switch (toolName) {
            case ToolName.RemovalTool:
                bool didRemoveAnything = false;

                // Constructions mode marks existing objects for removal, one call per layer bit
                // set in removalToolMask. Because |= always evaluates its right side, every
                // selected layer is processed even after an earlier call has already returned
                // true.
                if (PlayerManager.instance.removalToolMode == RemovalToolMode.Constructions) {
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Structures) != 0) {
                        // Structures passes BuildManager.allSubStructuresSet as the fifth argument
                        // with null sixth. The tree, herb, clay and rock layers pass null fifth
                        // and their own set sixth, so all five are Structure-type calls told apart
                        // only by those sets.
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, BuildManager.allSubStructuresSet, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Walls) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Wall, posList, RemoveStructureInitiatorName.Selected, 0, null, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Floors) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Floor, posList, RemoveStructureInitiatorName.Selected, 0, null, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Roofs) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Roof, posList, RemoveStructureInitiatorName.Selected, 0, null, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Decorations) != 0) {
                        // Decorations live on five layer indices, 0 through 4, so each decoration
                        // call is repeated once per index.
                        for (int decorationLayerIndex = 0; decorationLayerIndex < 5; decorationLayerIndex++) {
                            didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Decoration, posList, RemoveStructureInitiatorName.Selected, decorationLayerIndex, null, null);
                        }
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Trees) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.treeSubStructureSet);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Herbs) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.herbsSubStructureSet);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Clay) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.claySubStructureSet);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Rock) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryMarkObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.rockSubStructureSet);
                    }
                } else if (PlayerManager.instance.removalToolMode == RemovalToolMode.Blueprints) {
                    // In instant-building or creative play, built objects are also removed at once
                    // through each asset type's static RemoveFromList, not just their blueprints.
                    var useCreativeMode = (GameManager.instance.instantBuildingMode || GameManager.instance.IsGameModuleActive(GameModuleName.CreativeMode));
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Structures) != 0) {
                        didRemoveAnything |= BlueprintManager.instance.TryRemoveBlueprints(posList, BuildMenuAssetType.Structure, 0, false);
                        if (useCreativeMode) {
                            StructureAsset.RemoveFromList(posList);
                        }
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Walls) != 0) {
                        didRemoveAnything |= BlueprintManager.instance.TryRemoveBlueprints(posList, BuildMenuAssetType.Wall, 0, false);
                        if (useCreativeMode) {
                            // withMountains is false for walls and roofs in this removal.
                            WallAsset.RemoveFromList(posList, withMountains: false);
                        }
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Floors) != 0) {
                        didRemoveAnything |= BlueprintManager.instance.TryRemoveBlueprints(posList, BuildMenuAssetType.Floor, 0, false);
                        if (useCreativeMode) {
                            FloorAsset.RemoveFromList(posList);
                        }
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Roofs) != 0) {
                        didRemoveAnything |= BlueprintManager.instance.TryRemoveBlueprints(posList, BuildMenuAssetType.Roof, 0, false);
                        if (useCreativeMode) {
                            RoofAsset.RemoveFromList(posList, withMountains: false);
                        }
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Decorations) != 0) {
                        for (int decorationLayerIndex = 0; decorationLayerIndex < 5; decorationLayerIndex++) {
                            didRemoveAnything |= BlueprintManager.instance.TryRemoveBlueprints(posList, BuildMenuAssetType.Decoration, decorationLayerIndex, false);

                        // Each cell goes to DecorationAsset.RemoveFromList in a one-item list,
                        // with the index of the decoration layer.
                        if (useCreativeMode) {
                            // This loop sits inside the layer loop, so it runs once per layer
                            // index: for 3 cells and 5 layers, DecorationAsset.RemoveFromList is
                            // called 15 times.
                            for (int cellIndex = 0; cellIndex < posList.Count; cellIndex++) {
                                List<DecorationAsset.RemoveDecorationItem> pos = new List<DecorationAsset.RemoveDecorationItem>();
                                pos.Add(new DecorationAsset.RemoveDecorationItem() {
                                    pos = posList[cellIndex],
                                    index = decorationLayerIndex
                                });
                                DecorationAsset.RemoveFromList(pos);
                            }
                        }
                        }
                    }
                } else if (PlayerManager.instance.removalToolMode == RemovalToolMode.Commands) {
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Structures) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, BuildManager.allSubStructuresSet, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Walls) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Wall, posList, RemoveStructureInitiatorName.Selected, 0, null, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Floors) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Floor, posList, RemoveStructureInitiatorName.Selected, 0, null, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Roofs) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Roof, posList, RemoveStructureInitiatorName.Selected, 0, null, null);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Decorations) != 0) {
                        for (int decorationLayerIndex = 0; decorationLayerIndex < 5; decorationLayerIndex++) {
                            didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Decoration, posList, RemoveStructureInitiatorName.Selected, decorationLayerIndex, null, null);
                        }
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Trees) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.treeSubStructureSet);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Herbs) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.herbsSubStructureSet);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Clay) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.claySubStructureSet);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Rock) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsOfTypeForRemoval(BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0, null, BuildManager.rockSubStructureSet);
                    }
                }

                // If removalToolMode matches none of the three branches, or the mask selects no
                // layer, this stays false.
                return didRemoveAnything;
            case ToolName.EraseZonesTool:
                // Zones are erased for every listed cell, and true is returned whether or not any
                // zone existed.
                ZoneAsset.RemoveFromList(posList);
                return true;

            case ToolName.TerraformClay:
                // Cells outside the map boundaries are skipped silently. The result is true even
                // when every cell was out of bounds.
                foreach (Vector3Int pos in posList) {
                    if (WorldManager.IsWithinMapBoundaries(pos)) {
                        WorldGenerator.Terraform(TerrainTypeName.Clay, pos);
                    }
                }
                return true;
            case ToolName.TerraformForest:
                foreach (Vector3Int pos in posList) {
                    if (WorldManager.IsWithinMapBoundaries(pos)) {
                        WorldGenerator.Terraform(TerrainTypeName.Forest, pos);
                    }
                }
                return true;
            case ToolName.TerraformGrass:
                foreach (Vector3Int pos in posList) {
                    if (WorldManager.IsWithinMapBoundaries(pos)) {
                        WorldGenerator.Terraform(TerrainTypeName.Grass, pos);
                    }
                }
                return true;
            case ToolName.TerraformSand:
                foreach (Vector3Int pos in posList) {
                    if (WorldManager.IsWithinMapBoundaries(pos)) {
                        WorldGenerator.Terraform(TerrainTypeName.Sand, pos);
                    }
                }
                return true;
            // Water terraforming does more than the other terrains: after changing the terrain, it
            // clears any structure, wall, floor and roof on the same cell.
            case ToolName.TerraformWater:
                foreach (Vector3Int pos in posList) {
                    if (WorldManager.IsWithinMapBoundaries(pos)) {
                        WorldGenerator.Terraform(TerrainTypeName.Water, pos);
                        // The boundary check above guarantees pos.x and pos.y index mapData
                        // safely. Each object kind goes to its own RemoveFromList in a one-item
                        // list.
                        if (WorldManager.instance.mapData[pos.x, pos.y].structure != null) {
                            List<Vector3Int> posList2 = new List<Vector3Int>();
                            posList2.Add(pos);
                            StructureAsset.RemoveFromList(posList2);
                        }
                        if (WorldManager.instance.mapData[pos.x, pos.y].wall != null) {
                            List<Vector3Int> posList2 = new List<Vector3Int>();
                            posList2.Add(pos);
                            // false here is the withMountains argument, matching the Blueprints
                            // branch.
                            WallAsset.RemoveFromList(posList2, false);
                        }
                        if (WorldManager.instance.mapData[pos.x, pos.y].floor != null) {
                            List<Vector3Int> posList2 = new List<Vector3Int>();
                            posList2.Add(pos);
                            FloorAsset.RemoveFromList(posList2);
                        }
                        if (WorldManager.instance.mapData[pos.x, pos.y].roof != null) {
                            List<Vector3Int> posList2 = new List<Vector3Int>();
                            posList2.Add(pos);
                            RoofAsset.RemoveFromList(posList2, false);
                        }
                    }
                }
                return true;
            // Tool names without a case do nothing and still report success.
            default:
                return true;
        }
    }

    /// <summary>
    /// Counterpart to InstantiateFromList. For the removal tool, in any mode other than Blueprints,
    /// it clears removal marks through BuildManager.TryRemoveMarkedObjectsForRemoval, passing the
    /// object type as an int.
    /// </summary>
    public bool RemoveFromList (List<Vector3Int> posList) {
        switch (toolName) {
            case ToolName.RemovalTool:
                if (PlayerManager.instance.removalToolMode != RemovalToolMode.Blueprints) {
                    bool didRemoveAnything = false;
                    // Only the Structures, Walls, Floors, Roofs and Decorations mask bits are read
                    // here, and no sub-structure sets are passed.
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Structures) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Structure, posList, RemoveStructureInitiatorName.Selected, 0);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Walls) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Wall, posList, RemoveStructureInitiatorName.Selected, 0);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Floors) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Floor, posList, RemoveStructureInitiatorName.Selected, 0);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Roofs) != 0) {
                        didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Roof, posList, RemoveStructureInitiatorName.Selected, 0);
                    }
                    if ((PlayerManager.instance.removalToolMask & RemovalLayer.Decorations) != 0) {
                        // Decorations again cover layer indices 0 through 4, one call each,
                        // results combined with |=.
                        for (int decorationLayerIndex = 0; decorationLayerIndex < 5; decorationLayerIndex++) {
                            didRemoveAnything |= BuildManager.instance.TryRemoveMarkedObjectsForRemoval((int)BuildableObjectType.Decoration, posList, RemoveStructureInitiatorName.Selected, decorationLayerIndex);
                        }
                    }
                    return didRemoveAnything;
                }
                // In Blueprints mode nothing is done and true is returned.
                return true;
            case ToolName.EraseZonesTool:
                // Same action as InstantiateFromList for this tool, so either entry point erases
                // zones.
                ZoneAsset.RemoveFromList(posList);
                return true;
            default:
                return true;
        }
    }

    /// <summary>
    /// Intentionally empty: tools act only through the list-based methods and create nothing for a
    /// single position.
    /// </summary>
    public void CreateInstanceOf (Vector3Int pos) {}

    /// <summary>
    /// No tier definition exists for tools, so callers receive null.
    /// </summary>
    public BuildableTierDefinition GetBuildableTierDefinition () {
        return null;
    }

#endregion
}
