/*
 * Captures a zone's buildable contents as a reusable building template and reproduces them later
 * as rotated cursor tiles. The zone-based constructor records every valid object as a part
 * relative to the zone's bounds, grouped by object type. The parameterless constructor is for
 * loading, followed by LoadSaveData. Serialize and LoadSaveData convert parts to and from save
 * data by type and ID. The cursor-facing methods rotate each stored offset by the placement
 * rotation and pick the per-rotation tile. The many IBuildMenuAsset stubs let a template appear in
 * the build menu beside ordinary assets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// One object inside a template, with position relative to the zone's lowest bounds corner and the
/// rotation and visual variation it had when captured.
/// </summary>
public class BuildableTemplatePart
{
    public IBuildableObjectAsset asset;
    public Vector3Int position;
    public int rotation;
    public int variation;
}

/// <summary>
/// Asset that describes a placable template on building. Serializable.
/// </summary>
public class BuildableTemplateAsset : IBuildMenuAsset
{
    /// <summary>
    /// Path of the file this template was loaded from or saved to; it is the sort key and the file
    /// removed on delete.
    /// </summary>
    private string originFilename;

    private string userDefinedName;
    private ZoneName createdZoneName;
    /// <summary>
    /// Width and height of the source zone in tiles, used to centre the template under the cursor.
    /// </summary>
    private Vector2Int createdZoneSize;
    /// <summary>
    /// Zone tile positions in the same relative space as the parts; empty when tiles were not
    /// saved.
    /// </summary>
    private List<Vector3Int> zoneTilePositions;
    /// <summary>
    /// Resources flagged as prioritized in the source zone's storage, only filled when tiles were
    /// saved.
    /// </summary>
    private List<ResourceName> prioritizedResources;

    //Needs to be in order how they should be built/placed
    public static List<BuildableObjectType> templateBuildOrder = new List<BuildableObjectType>()
    {
        BuildableObjectType.Floor,
        BuildableObjectType.Wall,
        BuildableObjectType.Structure,
        BuildableObjectType.Decoration,
        BuildableObjectType.Roof,
    };

    //Needs to be in reverse order to have insta removals
    public static List<BuildableObjectType> templateRemoveOrder = new List<BuildableObjectType>()
    {
        BuildableObjectType.Roof,
        BuildableObjectType.Decoration,
        BuildableObjectType.Structure,
        BuildableObjectType.Wall,
        BuildableObjectType.Floor,
    };

    //Contains all objects this template needs to build.
    //Not serialized, created when needed from data.
    //Template objects need to have a buildable object asset in the game.
    //If it is not present, it can be missing modded asset, then template can't be built.
    private Dictionary<BuildableObjectType, List<BuildableTemplatePart>> templateObjects;

    public void SetOriginFileName(string file)
    {
        originFilename = file;
    }

    public string GetOriginFileName()
    {
        return originFilename;
    }

    /// <summary>
    /// Prefills an empty list for every buildable type, so LoadSaveData can index templateObjects
    /// by type and append to the other lists without null checks.
    /// </summary>
    public BuildableTemplateAsset()
    {
        templateObjects = new Dictionary<BuildableObjectType, List<BuildableTemplatePart>>();

        foreach (BuildableObjectType buildableObjectType in templateBuildOrder)
        {
            templateObjects.Add(buildableObjectType, new List<BuildableTemplatePart>());
        }

        zoneTilePositions = new List<Vector3Int>();
        prioritizedResources = new List<ResourceName>();
    }

    /// <summary>
    /// The bounds are inclusive, so a zone spanning (3,4) to (7,6) gives a size of 5x3 and an
    /// offset of (-3,-4,0), and an object at (5,5) is stored at (2,1).
    /// </summary>
    public BuildableTemplateAsset(Zone zone, string blueprintName, bool saveTiles, bool saveTrees)
    {
        userDefinedName = blueprintName;
        createdZoneName = zone.GetZoneAsset().zoneName;
        prioritizedResources = new List<ResourceName>();

        templateObjects = new Dictionary<BuildableObjectType, List<BuildableTemplatePart>>();

        foreach (BuildableObjectType buildableObjectType in templateBuildOrder)
        {
            templateObjects.Add(buildableObjectType, new List<BuildableTemplatePart>());
        }

        (Vector2Int, Vector2Int) bounds = zone.GetBounds();
        createdZoneSize = new Vector2Int(
            bounds.Item2.x - bounds.Item1.x + 1,
            bounds.Item2.y - bounds.Item1.y + 1
            );

        Vector3Int offset = new Vector3Int(-bounds.Item1.x, -bounds.Item1.y, 0);

        // Blueprints are captured through their asset as well, so planned but unbuilt objects
        // become part of the template.
        foreach (IAITargetable targetable in zone.GetTargetables())
        {
            IBuildableObjectAsset buildableObjectAsset = null;
            if (targetable is Blueprint blueprint)
            {
                buildableObjectAsset = blueprint.GetBuildableObjectAsset();
            }
            else if (targetable is IBuildableObject buildableObject)
            {
                buildableObjectAsset = buildableObject.GetBuildableObjectAsset();

                if (buildableObject.IsMarkedForRemoval())
                {
                    //Dont save buildings that are scheduled to be removed.
                    continue;
                }
            }

            //Template objects need to have a buildable object asset in the game.
            //If it is not present, it can be missing modded asset, then template can't be built.
            if (buildableObjectAsset != null && BuildManager.instance.buildableAssets.Contains(buildableObjectAsset))
            {
                int rotation = 0;
                int variation = 0;
                // Only structures, decorations and blueprints carry rotation and variation; any
                // other object keeps 0 for both.
                if (targetable is Structure asStructure)
                {
                    //When saving trees, we also save treespots that are not needed.
                    //Because cutting down tree replaces it it tree spot, and is invisible to player. So save tree spots as well.
                    if (!saveTrees && asStructure.GetStructureAsset().structureName == StructureName.TreeSpot)
                    {
                        continue;
                    }

                    rotation = asStructure.GetRotation();
                    variation = asStructure.GetVisualVariationID();
                }
                else if (targetable is Decoration asDecoration)
                {
                    rotation = asDecoration.GetRotation();
                    variation = asDecoration.GetVisualVariationID();
                }
                else if (targetable is Blueprint asBlueprint)
                {
                    rotation = asBlueprint.GetRotation();
                    variation = asBlueprint.GetVisualVariationID();
                }

                // Parts are grouped under their asset's own type, which is always one of the keys
                // created from templateBuildOrder above.
                templateObjects[buildableObjectAsset.GetBuildableObjectType()].Add(new BuildableTemplatePart()
                {
                    asset = buildableObjectAsset,
                    position = targetable.GetPosInGrid() + offset,
                    rotation = rotation,
                    variation = variation,
                });
            }
        }

        // Storage priorities are saved only together with the tiles; without tiles the template
        // keeps an empty tile list and no priorities.
        if (saveTiles)
        {
            List<Vector3Int> tilePositions = zone.GetZoneTiles();
            zoneTilePositions = new List<Vector3Int>(tilePositions.Count);
            foreach (Vector3Int tilePos in tilePositions)
            {
                zoneTilePositions.Add(tilePos + offset);
            }

            foreach (var item in zone.storagePrioritizedResources)
            {
                if (item.Value)
                {
                    prioritizedResources.Add(item.Key);
                }
            }
        }
        else
        {
            zoneTilePositions = new List<Vector3Int>();
        }
    }

    /// <summary>
    /// Walks the parts in build order so lower layers come first, turning each into a cursor tile
    /// placed relative to the template origin under the given rotation.
    /// </summary>
    public List<Cursor.TileWithOffset> GetInstanceOfTilesWithOffset(bool errorTile, int rotation)
    {
        List<Cursor.TileWithOffset> tileWithOffsets = new List<Cursor.TileWithOffset>();

        foreach (BuildableObjectType buildableObjectType in templateBuildOrder)
        {
            foreach (BuildableTemplatePart part in templateObjects[buildableObjectType])
            {
                IBuildableObjectAsset asset = part.asset;
                Vector3Int offset = part.position;
                BuildableObjectType tileBuildableTypeLayer = asset.GetBuildableObjectType();

                // The stored offset is rotated around the template origin; the part's own rotation
                // is then added to the placement rotation.
                offset = Utils.GetPosByRotation(offset, rotation);

                // Rotations add modulo 360, so a part captured at 270 and placed at 180 gives 450
                // % 360 = 90.
                int modifedTileRotation = (rotation + part.rotation) % 360;

                Tile tile = null;
                Vector3Int assetOffset = Vector3Int.zero;
                // Structures and decorations supply a rotation-specific tile and an extra offset
                // for that rotation; errorTile only affects the other asset kinds.
                if (asset is StructureAsset structureAsset)
                {
                    assetOffset = structureAsset.TranslateOffset(modifedTileRotation);
                    tile = structureAsset.GetTileFromRotation(modifedTileRotation, part.variation);
                }
                else if (asset is DecorationAsset decorationAsset)
                {
                    assetOffset = decorationAsset.TranslateOffset(modifedTileRotation);
                    tile = decorationAsset.GetTileFromRotation(modifedTileRotation, part.variation);

                    // Decorations built on walls are reported on the Structure layer instead of
                    // their own Decoration layer.
                    if (decorationAsset.buildOnWall)
                    {
                        tileBuildableTypeLayer = BuildableObjectType.Structure;
                    }
                }
                else if (errorTile)
                {
                    tile = asset.GetErrorTile();
                }
                else
                {
                    tile = asset.GetBuildTile();
                }

                tileWithOffsets.Add(new Cursor.TileWithOffset
                {
                    offset = offset + assetOffset,
                    tile = tile,
                    buildableObjectTypeLayer = tileBuildableTypeLayer,
                });
            }
        }

        return tileWithOffsets;
    }

    /// <summary>
    /// Gives one default zone tile per saved zone position, rotated like the parts and exempt from
    /// error colouring; the list is empty when tiles were not saved.
    /// </summary>
    public List<Cursor.TileWithOffset> GetInstanceOfZoneTilesWithOffset(int rotation)
    {
        List<Cursor.TileWithOffset> tileWithOffsets = new List<Cursor.TileWithOffset>();

        ZoneAsset zoneAsset = BuildManager.instance.zoneAssetLibrary[createdZoneName];

        foreach (Vector3Int offset in zoneTilePositions)
        {
            tileWithOffsets.Add(new Cursor.TileWithOffset
            {
                offset =  Utils.GetPosByRotation(offset, rotation),
                tile = zoneAsset.GetBuildTile(),
                isDefault = true,
                ignoreErrorColor = true,
            });
        }

        return tileWithOffsets;
    }

    /// <summary>
    /// A template has no single tile of its own; its tiles come from GetInstanceOfTilesWithOffset
    /// and GetInstanceOfZoneTilesWithOffset.
    /// </summary>
    public Tile GetInstanceOfTile()
    {
        return null;
    }

    public string GetName()
    {
        return userDefinedName;
    }

    public Sprite GetMenuGraphics()
    {
        return BuildManager.instance.zoneAssetLibrary[createdZoneName].menuIcon;
    }

    public string GetUIFlavorText()
    {
        return "";
    }

    //Calculated from all template assets.
    public List<ResourceCostTupleSO> GetResourceCost()
    {
        List<ResourceCostTupleSO> resourceCostTuples = new List<ResourceCostTupleSO>();

        var costSum = new Dictionary<ResourceName, int>();

        foreach (var templatePart in templateObjects)
        {
            foreach (BuildableTemplatePart part in templatePart.Value)
            {
                foreach (ResourceCostTupleSO resourceCost in part.asset.GetResourceCost())
                {
                    if (costSum.ContainsKey(resourceCost.first.resourceName))
                    {
                        costSum[resourceCost.first.resourceName] += resourceCost.second;
                    }
                    else
                    {
                        costSum.Add(resourceCost.first.resourceName, resourceCost.second);
                    }
                }
            }
        }

        foreach (var record in costSum)
        {
            resourceCostTuples.Add(new ResourceCostTupleSO(EconomyManager.instance.GetResourceDefinition(record.Key), record.Value));
        }

        return resourceCostTuples;
    }

    /// <summary>
    /// Selecting a template in the build menu switches the player into the BuildTemplate state
    /// instead of the normal build state.
    /// </summary>
    public PlayerManagerState GetBuildState()
    {
        return PlayerManagerState.BuildTemplate;
    }

    public BuildMenuAssetType GetBuildMenuAssetType()
    {
        return BuildMenuAssetType.Template;
    }

    public Color GetTileSpriteColor()
    {
        return new Color(255, 255, 255, 255);
    }

    public Tile GetBuildTile()
    {
        return null;
    }

    public Tile GetErrorTile()
    {
        return null;
    }

    public bool CanPlaceBlueprint(Vector3Int pos)
    {
        return true;
    }

    public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder)
    {
        return null;
    }

    public Tile GetTileFromRotation(int rotation, int variationID)
    {
        return null;
    }

    public bool IsUnlockedByGoals()
    {
        return true;
    }

    public BeautyRating GetBeautyRating()
    {
        return BeautyRating.Neutral;
    }

    public DeteriorationRating GetDeteriorationRating()
    {
        return DeteriorationRating.Undefined;
    }

    public InsulationRating GetInsulationRating()
    {
        return InsulationRating.Undefined;
    }

    public bool IsWalkable()
    {
        return false;
    }

    /// <summary>
    /// Always returns the Default tier definition, whatever tiers the template's parts have.
    /// </summary>
    public BuildableTierDefinition GetBuildableTierDefinition()
    {
        GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers);

        return BuildManager.instance.GetBuildableTierDefinitions()[BuildableTierName.Default];
    }

    public ZoneName GetCreatedZoneName()
    {
        return createdZoneName;
    }

    public Dictionary<BuildableObjectType, List<BuildableTemplatePart>> GetTemplateObjects()
    {
        return templateObjects;
    }

    /// <summary>
    /// Each part is stored as its type number and its asset's specific name ID, enough for
    /// BuildManager to find the asset again on load.
    /// </summary>
    public BuildableTemplateAssetSaveData Serialize()
    {
        BuildableTemplateAssetSaveData saveData = new BuildableTemplateAssetSaveData();
        // The current game version is stamped into every saved template.
        saveData.saveVersion = LoadingManager.instance.GetCurrentVersion();

        saveData.userDefinedName = userDefinedName;
        saveData.createdZoneName = (int)createdZoneName;
        saveData.createdSize = createdZoneSize;

        saveData.templateObjects = new List<BuildableTemplatePartSaveData>();
        foreach (List<BuildableTemplatePart> parts in templateObjects.Values)
        {
            foreach (var part in parts)
            {
                saveData.templateObjects.Add(new BuildableTemplatePartSaveData()
                {
                  assetType = (int)part.asset.GetBuildableObjectType(),
                  position = part.position,
                  rotation = part.rotation,
                  variation = part.variation,
                  assetID = part.asset.GetSpecificNameID(),
                });
            }
        }

        saveData.zoneTilePositions = new List<Vector3Int>();
        foreach (Vector3Int pos in zoneTilePositions)
        {
            saveData.zoneTilePositions.Add(pos);
        }

        saveData.prioritizedResources = new List<int>();
        foreach (ResourceName resourceName in prioritizedResources)
        {
            saveData.prioritizedResources.Add((int)resourceName);
        }

        return saveData;
    }

    /// <summary>
    /// Expects an instance from the parameterless constructor; lists are appended to, not replaced,
    /// so loading into an already filled template adds to its contents.
    /// </summary>
    public void LoadSaveData(BuildableTemplateAssetSaveData saveData)
    {
        userDefinedName = saveData.userDefinedName;
        createdZoneName = (ZoneName)saveData.createdZoneName;
        createdZoneSize = saveData.createdSize;

        foreach (BuildableTemplatePartSaveData part in saveData.templateObjects)
        {
            IBuildableObjectAsset asset = BuildManager.instance.GetBuildableObjectAsset((BuildableObjectType)part.assetType, part.assetID);
            // Parts whose asset cannot be found are dropped, so a template can load with fewer
            // objects than were saved.
            if (asset != null)
            {
                templateObjects[asset.GetBuildableObjectType()].Add(new BuildableTemplatePart
                {
                    asset = asset,
                    position = part.position,
                    rotation = part.rotation,
                    variation = part.variation,
                });
            }
        }

        // Null lists in the save data are tolerated and leave the template with no zone tiles or
        // priorities.
        if (saveData.zoneTilePositions != null)
        {
            foreach (Vector3Int tilePos in saveData.zoneTilePositions)
            {
                zoneTilePositions.Add(tilePos);
            }
        }

        if (saveData.prioritizedResources != null)
        {
            foreach (int resourceID in saveData.prioritizedResources)
            {
                prioritizedResources.Add((ResourceName)resourceID);
            }
        }
    }

    /// <summary>
    /// Gets offset that is used to build the template with rotation.
    /// </summary>
    /// <param name="rotation">Rotation to build around.</param>
    /// <returns>Offset that is needed to build at the cursor position.</returns>
    public Vector3Int GetBuildOffset(int rotation)
    {
        return Utils.GetPosByRotation(new Vector3Int(-createdZoneSize.x / 2, -createdZoneSize.y / 2, 0), rotation);
    }

    public List<Vector3Int> GetZoneTilesPositions()
    {
        return zoneTilePositions;
    }

    public List<ResourceName> GetZoneStoragePriorities()
    {
        return prioritizedResources;
    }
}
