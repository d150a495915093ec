/*
 * Defines a kind of zone as an editor asset and turns painted cells into zone instances on the
 * map. OnValidate derives per-resource minimum demand from production recipes, extends
 * resourceConsumption, clears overlapping chair mask bits and, outside play mode, takes the border
 * color from the icon. InstantiateFromList and RemoveFromList group the touched cells by the zone
 * that owns them in WorldManager.instance.mapData and hand them to FinishChanges. FinishChanges
 * erases those cells, splits owners that fell apart into separate zones, and then either creates a
 * new zone of this type or adds the cells to the selected zone. RestoreZone rebuilds a zone from
 * save data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "ZoneType", menuName = "Build Objects/ZoneType", order = 3)]
public class ZoneAsset : ScriptableObject, IBuildMenuAsset
{
    public ZoneTile zoneTile;
    public ZoneName zoneName;
    public List<ProfessionDefinition> requiredProfessions;
    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old field name still load into this field.
    /// </summary>
    [FormerlySerializedAs("familyTypeRequirement")]
    public SocialClassType classTypeRequirement;
    public List<BuildableObjectInZone> buildableObjectsInZone;
    public List<ResourceDefinition> resourceConsumption;
    public List<ResourceDefinition> extraStoragePrioritizedResources;
    public List<ZoneResourceProduction> resourceProduction;
    public Vector2Int recommendedSize;
    public Sprite zoneIcon;
    public Sprite menuIcon;
    public Color borderColor;

    public StructureTierName defaultFurnitureTier;
    public StructureTierName defaultStorageTier;
    public bool zoneUsesTools = true;

    public bool isPlayerRestrictedZone;
    [FormerlySerializedAs("isArmyAllowed")]
    [ConditionalField("isPlayerRestrictedZone", false, true)]
    public bool isArmyMeetupZone;

    /// <summary>
    /// Defaults to every listed work group category; OnValidate resets it to this full set for
    /// restricted zones where CanEnterFreely is true.
    /// </summary>
    [ConditionalField("isPlayerRestrictedZone", false, true)]
    public WorkGroupCategory demesneWorkGroupCategoryWalkMask = WorkGroupCategory.Ruler | WorkGroupCategory.Worker | WorkGroupCategory.Clergy | WorkGroupCategory.Military | WorkGroupCategory.Servant | WorkGroupCategory.Noble;
    [ConditionalField("isPlayerRestrictedZone", false, true)]
    public WorkGroupCategory demesneWorkGroupCategoryChairPrimaryMask;
    [ConditionalField("isPlayerRestrictedZone", false, true)]
    public WorkGroupCategory demesneWorkGroupCategoryChairSecondaryMask = WorkGroupCategory.Ruler | WorkGroupCategory.Worker | WorkGroupCategory.Clergy | WorkGroupCategory.Military | WorkGroupCategory.Servant | WorkGroupCategory.Noble;

    public bool isClergyRestrictedZone;

    public bool allowFrankalmoinage = true;
    public bool allowFeefarm = true;
    public bool allowSocage = true;
    public bool allowStewardry = true;

    public GoalGroupName unlockedByGroupName;
    public bool unlockOnGroupStart = true;
    public GoalGroupChapterName unlockedByChapter;
    [ConditionalField("isPlayerRestrictedZone", false, true)]
    public DemesneHeatManagementGroup demesneHeatManagementGroup;

    public enum DemesneHeatManagementGroup
    {
        Laborer,
        Jailor,
        Soldier
    }

    #pragma warning disable 0414
    /// <summary>
    /// When set, OnValidate returns at once and none of the derived values below are refreshed.
    /// </summary>
    public bool notImplemented;
    #pragma warning restore 0414

    public bool allProductionIsAutomated;

    void OnValidate()
    {
        if (notImplemented) return;

        // A restricted zone that contains any shared buildable object gets the full walk mask,
        // whatever value was entered.
        if (isPlayerRestrictedZone && CanEnterFreely())
        {
            demesneWorkGroupCategoryWalkMask = WorkGroupCategory.Ruler | WorkGroupCategory.Worker | WorkGroupCategory.Clergy | WorkGroupCategory.Military | WorkGroupCategory.Servant | WorkGroupCategory.Noble;
        }

        //Chair secondary cannot have the same bits from chair primary
        WorkGroupCategory conflictingBits = demesneWorkGroupCategoryChairSecondaryMask & demesneWorkGroupCategoryChairPrimaryMask;
        // Removes from the secondary chair mask every bit that is also in the primary one:
        // secondary Ruler|Worker with primary Worker leaves Ruler.
        demesneWorkGroupCategoryChairSecondaryMask &= ~conflictingBits;

        foreach (var resource in resourceProduction)
        {
            // A resource with no primary recipe and a tier other than Harvested is logged and
            // skipped; Harvested resources without a recipe still pass this check but skip the
            // cost block below.
            if (resource.resourceAsset.primaryProductionRecipe == null 
                && resource.resourceAsset.productionTier != ProductionTier.Harvested)
            {
                Debug.LogError("Zone produced resource has no primary production recipe and it is not harvested type! " + zoneName.ToString()); //Do not i18n
                continue;
            }

            // Rebuilt from scratch on every validation, so repeated runs do not stack entries;
            // resourceConsumption is only appended to, and the Contains check keeps duplicates out
            // of it.
            resource.minimumDemandPerPerson = new List<ResourceCostTupleSO>();

            var productionCost = new List<ResourceCostTupleFloatSO>();
            uint laborBase = 0;
            uint materialBase = 0;
            uint purchasedResourcesBase = 0;

            if (resource.doNotGenerateMinimumDemand == false && resource.resourceAsset.primaryProductionRecipe != null)
            {
                resource.hourlyProduction = resource.resourceAsset.hourlyProduction;
                // Counts five hours of hourly output as one day's production.
                resource.estimatedProductionPerDay = resource.hourlyProduction * 5f;

                // Fills productionCost through ref with the inputs needed to make producedAmount
                // units of this resource.
                resource.resourceAsset.GetResourceProductionCostR(resource.resourceAsset, (uint)resource.producedAmount, ref productionCost, ref laborBase, ref purchasedResourcesBase, ref materialBase);

                foreach (var pair in productionCost)
                {
                    // Rounds each fractional cost up, so 2.1 becomes 3, and adds any input the
                    // zone did not already consume to resourceConsumption.
                    resource.minimumDemandPerPerson.Add(new ResourceCostTupleSO(pair.first, Mathf.CeilToInt(pair.second)));

                    if (resourceConsumption.Contains(pair.first) == false)
                    {
                        resourceConsumption.Add(pair.first);
                    }
                }
            }
        }

        // Outside play mode the border color is the icon texture's pixel at (33, 0) darkened to
        // 75%, so (0.8, 0.4, 0.2) becomes (0.6, 0.3, 0.15).
        if (Application.isPlaying == false)
        {
            var pixelColor = zoneIcon.texture.GetPixel(33, 0);
            borderColor = new Color(pixelColor.r * 0.75f, pixelColor.g * 0.75f, pixelColor.b * 0.75f);
        }
    }

    #region Resources and buildables

    /// <summary>
    /// True when the zone consumes the resource, lists it as extra prioritized storage, or the
    /// resource is a cooking ingredient and the zone consumes the generic CookingIngredient
    /// resource; &amp;&amp; binds tighter than ||, so the last test forms one clause.
    /// </summary>
    public bool IsResourceStorageRecommended(ResourceDefinition resource)
    {
        return resourceConsumption.Contains(resource)
               || extraStoragePrioritizedResources.Contains(resource)
               || resource.cookingIngredient != CookingIngredient.Undefined && resourceConsumption.Contains(EconomyManager.instance.GetResourceDefinition(ResourceName.CookingIngredient));
    }

    #endregion

    /// <summary>
    /// Requires the goal unlock; Carpentry and BuildersGuild also need the ConstructionTiers module
    /// to be active, while other zones do not.
    /// </summary>
    public bool IsUnlockedByGoals()
    {
        return GameManager.instance.IsUnlockedByGoals(unlockedByChapter, unlockedByGroupName, this.unlockOnGroupStart) && 
            ((zoneName != ZoneName.Carpentry && zoneName != ZoneName.BuildersGuild) || 
            GameManager.instance.IsGameModuleActive(GameModuleName.ConstructionTiers));
    }

    /// <summary>
    /// Rotation, variation and builder state are ignored, so a zone always draws the same tile.
    /// </summary>
    public Tile GetTileFromRotationForBuilding(int rotation, int variationID, bool hasAssignedBuilder)
    {
        return zoneTile;
    }

    public Tile GetTileFromRotation(int rotation, int variationID)
    {
        return zoneTile;
    }

    /// <summary>
    /// True as soon as any buildable object in the zone is marked isShared; an empty list gives
    /// false.
    /// </summary>
    public bool CanEnterFreely()
    {
        foreach (var buildableObjectInZone in buildableObjectsInZone)
        {
            if (buildableObjectInZone.isShared)
            {
                return true;
            }
        }

        return false;
    }

    public Vector3Int GetOffsetFromRotation(int rotation)
    {
        return Vector3Int.zero;
    }

    /// <summary>
    /// A zone asset covers only the cell it is placed on, with no rotation offset.
    /// </summary>
    public List<Vector3Int> GetCoveredGridspots(Vector3Int position, int rotation)
    {
        List<Vector3Int> retVal = new List<Vector3Int>();

        retVal.Add(position);

        return retVal;
    }

    public BuildMenuAssetType GetBuildMenuAssetType()
    {
        return BuildMenuAssetType.Zone;
    }

    #region Building Stats
    public BeautyRating GetBeautyRating()
    {
        return BeautyRating.Neutral;
    }

    public DeteriorationRating GetDeteriorationRating()
    {
        return DeteriorationRating.NoDeterioration;
    }

    public InsulationRating GetInsulationRating()
    {
        return InsulationRating.NoInsulation;
    }
    public bool IsWalkable()
    {
        return true;
    }

    public string GetUIFlavorText()
    {
        return LocalizationManager.GetFlavorText(zoneName);
    }

    public List<BuildableObjectInZone> GetBuildableObjectsInZone()
    {
        return buildableObjectsInZone;
    }

    public List<ProfessionDefinition> GetRequiredProfessions()
    {
        return requiredProfessions;
    }

    public List<ZoneResourceProduction> GetResourceProduction()
    {
        return resourceProduction;
    }

    public List<ResourceDefinition> GetResourceConsumption()
    {
        return resourceConsumption;
    }

    /// <summary>
    /// Returns null rather than an empty list, so callers must handle null.
    /// </summary>
    public List<ResourceCostTupleSO> GetResourceCost()
    {
        return null;
    }

    [System.Serializable]
    public class StructureAssetWithToggle
    {
        public StructureAsset structureAsset;
        public bool visibleInUI;
    }
    /// <summary>
    /// One entry of buildableObjectsInZone; its isShared flag is the one CanEnterFreely checks.
    /// </summary>
    [System.Serializable]
    public class BuildableObjectInZone
    {
        public StructureAsset structureAsset;
        public DecorationAsset decorationAsset;

        public StructureAssetTierCollection tierCollection;
        public bool visibleInUI;

        public bool isShared;
    }

    [System.Serializable]
    public class DecorationAssetWithToggle
    {
        public DecorationAsset decorationAsset;
        public bool visibleInUI;
    }

    public float GetSalvageRatio()
    {
        return 0;
    }

    #endregion

    #region IResourceListItem interface

    public string GetName()
    {
        return LocalizationManager.GetDisplayName(zoneName);
    }

    public Sprite GetMenuGraphics()
    {
        return menuIcon;
    }

    public Color GetTileSpriteColor()
    {
        return zoneTile.color;
    }

    #endregion

    #region Tools
    /// <summary>
    /// Cached preview tiles that are not serialized, so they are rebuilt on the first request after
    /// a reload.
    /// </summary>
    [System.NonSerialized]
    Tile errorTile;
    [System.NonSerialized] 
    Tile buildTile;

    /// <summary>
    /// Built lazily by GetInstanceOfTile; the build and error tiles are separate instances, so
    /// changing one does not affect the other.
    /// </summary>
    public Tile GetBuildTile()
    {
        if (buildTile == null)
        {
            this.buildTile = this.GetInstanceOfTile();

        }
        return buildTile;
    }
    public Tile GetErrorTile()
    {
        if (errorTile == null)
        {
            this.errorTile = this.GetInstanceOfTile();
        }
        return errorTile;
    }
    public PlayerManagerState GetBuildState()
    {
        return PlayerManagerState.BuildZone;
    }

    /// <summary>
    /// Creates a new non-dynamic FloorTile that copies the zone tile's sprite, flags and color,
    /// with that sprite as its single dynamic sprite.
    /// </summary>
    public Tile GetInstanceOfTile()
    {
        FloorTile retVal = ScriptableObject.CreateInstance(typeof(FloorTile)) as FloorTile;
        retVal.dynamic = false;
        retVal.sprite = zoneTile.sprite;
        retVal.dynamicSprites = new Sprite[1];
        retVal.dynamicSprites[0] = zoneTile.sprite;
        retVal.flags = zoneTile.flags;

        //Set build color
        Color buildcolor = zoneTile.color;
        retVal.color = buildcolor;

        return retVal;
    }
    public bool CanPlaceBlueprint(Vector3Int pos)
    {
        return true;
    }
    #endregion

    /// <summary>
    /// Applies a painted set of cells and ignores any that are out of bounds. A cell owned by an
    /// unselected zone is queued for erasure from that zone and added, a cell owned by the selected
    /// zone is not added and turns canBuild off, and an empty cell is added. While canBuild is
    /// still on, a cell next to the selected zone also turns it off, and it never turns back on. If
    /// canBuild survives, the added cells form a new zone of this type; otherwise they join the
    /// selected zone.
    /// </summary>
    public bool InstantiateFromList(List<Vector3Int> posList)
    {
        bool canBuild = true;
        var zonesToErase = new Dictionary<Zone, List<Vector3Int>>();
        var finalListToAdd = new List<Vector3Int>();
        foreach (var pos in posList)
        {
            if (WorldManager.IsWithinMapBoundaries(pos))
            {
                var zoneInTargetPos = WorldManager.instance.mapData[pos.x, pos.y].zone;
                if (zoneInTargetPos != null)
                {
                    //Destroy zone parent instance if not selected
                    if (zoneInTargetPos.IsSelected() == false)
                    {
                        finalListToAdd.Add(pos);
                        if (zonesToErase.ContainsKey(zoneInTargetPos))
                        {
                            zonesToErase[zoneInTargetPos].Add(pos);
                        }
                        else
                        {
                            zonesToErase.Add(zoneInTargetPos, new List<Vector3Int>() { pos });
                        }

                    }
                    else
                    {
                        canBuild = false;
                    }
                }
                else
                {
                    finalListToAdd.Add(pos);
                }

                //Cannot build on top of selected objects
                if (canBuild)
                {
                    Vector3Int tmpPos;
                    // Uses the first four rows of Dictionaries.directions as neighbour offsets.
                    for (int i = 0; i < 4; i++)
                    {
                        tmpPos = new Vector3Int(pos.x + Dictionaries.directions[i, 0], pos.y + Dictionaries.directions[i, 1], 0);
                        if ((WorldManager.IsWithinMapBoundaries(tmpPos) && WorldManager.instance.mapData[tmpPos.x, tmpPos.y].zone != null && WorldManager.instance.mapData[tmpPos.x, tmpPos.y].zone.IsSelected()))
                        {
                            canBuild = false;
                        }
                    }
                }

            }
        }

        // Example: painting cells A and B where B touches the selected zone leaves canBuild off,
        // so both cells go into the selected zone instead of into a new one.
        if (finalListToAdd.Count > 0)
        {
            if (canBuild)
            {
                FinishChanges(zonesToErase, finalListToAdd, this);

            }
            else
            {

                FinishChanges(zonesToErase, finalListToAdd);
            }
        }

        // The tip fires even when no cell changed.
        NotificationManager.instance.TriggerTutorialTip(TutorialTipTrigger.ZonePlaced);
        return true;
    }


    /// <summary>
    /// Groups in-bounds cells by the zone that owns them, skipping empty cells, and lets
    /// FinishChanges erase them; always returns true.
    /// </summary>
    public static bool RemoveFromList(List<Vector3Int> posList)
    {
        var zonesToErase = new Dictionary<Zone, List<Vector3Int>>();
        foreach (var pos in posList)
        {
            if (WorldManager.IsWithinMapBoundaries(pos))
            {
                var zoneInTargetPos = WorldManager.instance.mapData[pos.x, pos.y].zone;
                if (zoneInTargetPos != null)
                {
                    if (zonesToErase.ContainsKey(zoneInTargetPos))
                    {
                        zonesToErase[zoneInTargetPos].Add(pos);
                    }
                    else
                    {
                        zonesToErase.Add(zoneInTargetPos, new List<Vector3Int>() { pos });
                    }

                }
            }
        }

        FinishChanges(zonesToErase);

        return true;
    }

    /// <summary>
    /// Every argument is optional. Each affected zone first loses its listed cells; DFSSplitSearch
    /// then splits it into pieces, the first piece stays with the original zone, and every other
    /// piece moves to a new zone with a fresh ID and the same name and asset. Added cells then form
    /// a new zone of newZoneType, which gets selected, or join the selected zone when newZoneType
    /// is null.
    /// </summary>
    public static void FinishChanges(Dictionary<Zone, List<Vector3Int>> toErase = null, List<Vector3Int> toAdd = null, ZoneAsset newZoneType = null)
    {
        if (toErase != null)
        {
            foreach (var zoneData in toErase)
            {
                zoneData.Key.RemoveZoneTiles(zoneData.Value);
            }

            foreach (var zoneData in toErase)
            {
                var newZones = zoneData.Key.DFSSplitSearch();
                for (int i = 1; i < newZones.Count; i++)
                {
                    zoneData.Key.RemoveZoneTiles(newZones[i]);
                    int zoneID = BuildManager.instance.zoneDB.GetNewID();
                    Zone newZoneData = new Zone(zoneID, zoneData.Key.GetZoneName(), zoneData.Key.GetZoneAsset(), newZones[i]);
                    newZoneData.InitData();
                    // MoveNext runs the enumerator only up to its first yield, not to completion.
                    newZoneData.AfterLoadingFinished().MoveNext();
                    BuildManager.instance.zoneDB.AddToDB(zoneID, newZoneData);
                }
            }
        }
        if (toAdd != null)
        {
            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_Scribble, null, 0.1f);
            if (newZoneType != null)
            {
                int zoneID = BuildManager.instance.zoneDB.GetNewID();
                Zone newZoneData = new Zone(zoneID, newZoneType.GetName(), newZoneType, toAdd);
                newZoneData.InitData();
                newZoneData.AfterLoadingFinished().MoveNext();
                BuildManager.instance.zoneDB.AddToDB(zoneID, newZoneData);

                // Tells the tutorial about the new zone and makes the zone glow when the current
                // sequence is linked to this zone name.
                TutorialSequenceManager.instance.OnZoneBuilt(newZoneType.zoneName);
                if (TutorialSequenceManager.instance.IsCurrentSequenceLinkedWithZone(newZoneType.zoneName))
                {
                    newZoneData.ToggleGlowActivated(true);
                }

                PlayerManager.instance.SetZoneSelection(newZoneData, true);
            }
            else
            {
                PlayerManager.instance.GetZoneSelection().AddZoneTiles(toAdd);
            }
        }
        // Refreshes the no-warehouse message on every call, removals included, and shows it when
        // no Warehouse zone remains.
        UIManager.instance.ToggleNoWarehouseMessage(BuildManager.instance.zoneDB.GetZonesByType(ZoneName.Warehouse).Count == 0);
    }

    /// <summary>
    /// Converts the saved tiles to positions, builds a zone with the saved ID and name, and runs
    /// LoadSaveData up to its first yield.
    /// </summary>
    public Zone RestoreZone(ZoneSaveData saveData)
    {
        List<Vector3Int> tilesToApply = new List<Vector3Int>();
        for (int i = 0; i < saveData.zoneTiles.Length; i++)
        {
            tilesToApply.Add(new Vector3Int(saveData.zoneTiles[i].x, saveData.zoneTiles[i].y, saveData.zoneTiles[i].z));
        }
        Zone newZone = new Zone(saveData.zoneID, saveData.zoneRPName, this, tilesToApply);
        newZone.LoadSaveData(saveData).MoveNext();

        return newZone;
    }

    public BuildableTierDefinition GetBuildableTierDefinition()
    {
        return null;
    }
}
