/*
 * Keeps the player's building blueprints: it owns the blueprint database and factory, draws
 * blueprints on paired tilemaps (a placed layer and an in-progress layer per kind of object), and
 * draws removal markers for objects flagged for demolition. Awake creates the tilemaps and marker
 * tiles. AfterLoadingFinished must run before any removal marker is painted, since it allocates
 * the per-cell marker mask. Spawning goes through TrySpawnBlueprints, which checks placement,
 * creates the blueprint via the factory and, in instant or creative mode, clears marked objects
 * and builds at once. Per-cell blueprint references live in WorldManager's mapData and are read
 * and written here by position, kind and decoration placement index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

    /// <summary>
    /// Acts as a scene singleton through the static instance field, and meets the save interface by
    /// passing each step on to its BlueprintDB.
    /// </summary>
    public class BlueprintManager : MonoBehaviour, ISerializable
    {
        /// <summary>
        /// Inspector entry pairing a removal-marker sprite with the exact asset-type mask it stands
        /// for; Awake turns each entry into its own Tile.
        /// </summary>
        [Serializable]
        public class RemovalMarkerTile
        {
            /// <summary>
            /// Matched against the whole combined mask of a cell, not a single flag, so a cell
            /// marked for both floor and structure removal needs an entry whose mask holds both
            /// flags to show any marker.
            /// </summary>
            public BuildMenuAssetType assetTypeMask;
            public Sprite eraseSprite;
        }

        [Header("Erase Tiles")]
        public List<RemovalMarkerTile> removalMarkerTiles;
        /// <summary>
        /// Built in Awake from removalMarkerTiles; two entries with the same mask make
        /// Dictionary.Add throw, which stops Awake part way.
        /// </summary>
        private Dictionary<BuildMenuAssetType, Tile> removalMarkerTilesDict;
        public Sprite decorationEraseSprite;
        /// <summary>
        /// Used only as a template: Awake clones it for each marker sprite, so the clones can carry
        /// different sprites without changing this asset.
        /// </summary>
        public Tile baseEraseTile;
        /// <summary>
        /// Clone of baseEraseTile carrying decorationEraseSprite, painted on the per-side
        /// decoration erase maps.
        /// </summary>
        private Tile decorationEraseTile;
        
        #region private fields
        
        /// <summary>
        /// Renderer material for the tilemaps that show placed blueprints; their in-progress twins
        /// use inProgressMaterial instead.
        /// </summary>
        public Material placedMaterial;
        public Material inProgressMaterial;

        public Grid worldGrid;
        /// <summary>
        /// Parent of every blueprint tilemap; toggling it hides or shows all blueprint visuals at
        /// once.
        /// </summary>
        private Transform blueprintTilemapTransform;
        /// <summary>
        /// Parent for blueprint collider objects; it is separate from the tilemap parent, so it
        /// stays active when blueprint visuals are hidden.
        /// </summary>
        public Transform blueprintTransform;

        private Tilemap floorMap;
        private Tilemap wallMap;
        private Tilemap objectMap;
        /// <summary>
        /// Five tilemaps, one per decoration placement index, so several decorations on the same
        /// cell are drawn independently.
        /// </summary>
        private Tilemap[] decorationMap;
        private Tilemap roofMap;

        private Tilemap floorMapInProgress;
        private Tilemap wallMapInProgress;
        private Tilemap objectMapInProgress;
        private Tilemap[] decorationMapInProgress;
        private Tilemap roofMapInProgress;
        
        /// <summary>
        /// Draws one removal-marker tile per cell, chosen from that cell's combined mask in
        /// eraseMarkedGridMask.
        /// </summary>
        private Tilemap baseEraseMap;
        /// <summary>
        /// Side decoration markers, indexed by placement index minus one; Awake creates four and
        /// shifts each towards one cell edge.
        /// </summary>
        private Tilemap[] decorationEraseMap;

        /// <summary>
        /// Per-cell OR of the asset-type flags currently marked for removal, indexed [x, y], with
        /// walls folded into the Structure flag. Null until AfterLoadingFinished runs.
        /// </summary>
        private BuildMenuAssetType[,] eraseMarkedGridMask;
        
        #endregion

        public BlueprintDB blueprintDB;

        private BlueprintFactory blueprintFactory;

        /// <summary>
        /// Created fresh in Awake, replacing any value set in the inspector.
        /// </summary>
        public BlueprintZoneEvent blueprintAddedToZoneEvent;
        public BlueprintZoneEvent blueprintRemovedFromZoneEvent;

        /// <summary>
        /// Set in Awake; if more than one manager wakes in a scene, the last one to wake is the one
        /// stored.
        /// </summary>
        public static BlueprintManager instance;
        
        /// <summary>
        /// Chooses which of a layer's two tilemaps PaintTilemapVisual draws into; the other one is
        /// cleared at that cell.
        /// </summary>
        public enum TilemapPainType
        {
            PlacedBlueprint,
            ProgressedBlueprint
        }

        private void Awake()
        {
            instance = this;
            
            removalMarkerTilesDict = new Dictionary<BuildMenuAssetType, Tile>();
            foreach (RemovalMarkerTile removalTile in removalMarkerTiles)
            {
                // Each entry gets its own clone of baseEraseTile, so setting the sprite alters
                // neither the shared asset nor the other entries.
                Tile newTile = Instantiate(baseEraseTile);
                newTile.sprite = removalTile.eraseSprite;
                removalMarkerTilesDict.Add(removalTile.assetTypeMask, newTile);   
            }

            // All side decoration markers share this single clone, since they use the same sprite.
            decorationEraseTile = Instantiate(baseEraseTile);
            decorationEraseTile.sprite = decorationEraseSprite;
            
            //Initiate Database
            blueprintDB = new BlueprintDB();
            
            //Initiate Factory
            blueprintFactory = new BlueprintFactory(blueprintDB);
            
            //Create tilemap events
            blueprintAddedToZoneEvent = new BlueprintZoneEvent();
            blueprintRemovedFromZoneEvent = new BlueprintZoneEvent();
            
            //Create colliders parent
            blueprintTransform = new GameObject("BlueprintsColliders").transform;
            
            //Create tilemaps parent
            blueprintTilemapTransform = new GameObject("Blueprints").transform;
            // The tilemap parent goes under worldGrid so each child Tilemap takes the grid's cell
            // layout; the colliders parent above stays at scene root, so visibility toggling
            // leaves colliders alone. worldGrid must be set in the inspector before Awake.
            blueprintTilemapTransform.parent = worldGrid.transform;


            // Each layer gets a placed and an in-progress tilemap with the same sorting order,
            // differing only in material; PaintTilemapVisual keeps a cell filled in at most one of
            // the pair. Within the Content layer the orders stack floors 3, walls 10, objects 11,
            // decorations 14, roofs 20 and removal markers 26.
            floorMap = new GameObject("Floor Blueprint Tilemap").AddComponent<Tilemap>();
            floorMap.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer floorMapRenderer = floorMap.gameObject.AddComponent<TilemapRenderer>();
            floorMapRenderer.sortingLayerName = "Content";
            floorMapRenderer.sortingOrder = 3;
            floorMapRenderer.material = placedMaterial;

            floorMapInProgress = new GameObject("Floor Blueprint In Progress Tilemap").AddComponent<Tilemap>();
            floorMapInProgress.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer floorMapInProgressRenderer = floorMapInProgress.gameObject.AddComponent<TilemapRenderer>();
            floorMapInProgressRenderer.sortingLayerName = "Content";
            floorMapInProgressRenderer.sortingOrder = 3;
            floorMapInProgressRenderer.material = inProgressMaterial;

            
            wallMap = new GameObject("Wall Blueprint Tilemap").AddComponent<Tilemap>();
            wallMap.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer wallMapRenderer = wallMap.gameObject.AddComponent<TilemapRenderer>();
            wallMapRenderer.sortingLayerName = "Content";
            wallMapRenderer.sortingOrder = 10;
            wallMapRenderer.material = placedMaterial;
            
            wallMapInProgress = new GameObject("Wall Blueprint In Progress Tilemap").AddComponent<Tilemap>();
            wallMapInProgress.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer wallMapInProgressRenderer = wallMapInProgress.gameObject.AddComponent<TilemapRenderer>();
            wallMapInProgressRenderer.sortingLayerName = "Content";
            wallMapInProgressRenderer.sortingOrder = 10;
            wallMapInProgressRenderer.material = inProgressMaterial;
            
            
            
            objectMap = new GameObject("Object Blueprint Tilemap").AddComponent<Tilemap>();
            objectMap.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer objectMapRenderer = objectMap.gameObject.AddComponent<TilemapRenderer>();
            objectMapRenderer.sortingLayerName = "Content";
            objectMapRenderer.sortingOrder = 11;
            objectMapRenderer.material = placedMaterial;
            
            objectMapInProgress = new GameObject("Object Blueprint In Progress Tilemap").AddComponent<Tilemap>();
            objectMapInProgress.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer objectMapInProgressRenderer = objectMapInProgress.gameObject.AddComponent<TilemapRenderer>();
            objectMapInProgressRenderer.sortingLayerName = "Content";
            objectMapInProgressRenderer.sortingOrder = 11;
            objectMapInProgressRenderer.material = inProgressMaterial;
            
            

            // One placed and one in-progress tilemap per decoration placement index 0 to 4, all at
            // sorting order 14 and all at the grid origin.
            decorationMap = new Tilemap[5];
            decorationMapInProgress = new Tilemap[5];
            for (int i = 0; i < 5; i++)
            {
                decorationMap[i] = new GameObject("Decoration Blueprint Tilemap").AddComponent<Tilemap>();
                decorationMap[i].gameObject.transform.parent = blueprintTilemapTransform;
                TilemapRenderer decorationMapRenderer = decorationMap[i].gameObject.AddComponent<TilemapRenderer>();
                decorationMapRenderer.sortingLayerName = "Content";
                decorationMapRenderer.sortingOrder = 14;
                decorationMapRenderer.material = placedMaterial;
                
                decorationMapInProgress[i] = new GameObject("Decoration Blueprint In Progress Tilemap").AddComponent<Tilemap>();
                decorationMapInProgress[i].gameObject.transform.parent = blueprintTilemapTransform;
                TilemapRenderer decorationMapInProgressRenderer = decorationMapInProgress[i].gameObject.AddComponent<TilemapRenderer>();
                decorationMapInProgressRenderer.sortingLayerName = "Content";
                decorationMapInProgressRenderer.sortingOrder = 14;
                decorationMapInProgressRenderer.material = inProgressMaterial;
            }
            
            roofMap = new GameObject("Roof Blueprint Tilemap").AddComponent<Tilemap>();
            roofMap.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer roofMapRenderer = roofMap.gameObject.AddComponent<TilemapRenderer>();
            roofMapRenderer.sortingLayerName = "Content";
            roofMapRenderer.sortingOrder = 20;
            roofMapRenderer.material = placedMaterial;

            roofMapInProgress = new GameObject("Roof Blueprint In Progress Tilemap").AddComponent<Tilemap>();
            roofMapInProgress.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer roofMapInProgressRenderer = roofMapInProgress.gameObject.AddComponent<TilemapRenderer>();
            roofMapInProgressRenderer.sortingLayerName = "Content";
            roofMapInProgressRenderer.sortingOrder = 20;
            roofMapInProgressRenderer.material = inProgressMaterial;

            // Removal-marker maps get no material here, so they keep the renderer's default rather
            // than the blueprint materials.
            baseEraseMap = new GameObject("Base Erase Mark Tilemap").AddComponent<Tilemap>();
            baseEraseMap.gameObject.transform.parent = blueprintTilemapTransform;
            TilemapRenderer baseEraseMapRenderer = baseEraseMap.gameObject.AddComponent<TilemapRenderer>();
            baseEraseMapRenderer.sortingLayerName = "Content";
            baseEraseMapRenderer.sortingOrder = 26;

            decorationEraseMap = new Tilemap[5];
            // Four side maps are created, serving placement indices 1 to 4; placement index 0 goes
            // through the base erase map and eraseMarkedGridMask instead.
            for (int i = 0; i < 4; i++)
            {
                decorationEraseMap[i] = new GameObject("Decoration Erase Mark Tilemap").AddComponent<Tilemap>();
                decorationEraseMap[i].gameObject.transform.parent = blueprintTilemapTransform;
                TilemapRenderer decorationEraseMapRenderer = decorationEraseMap[i].gameObject.AddComponent<TilemapRenderer>();
                decorationEraseMapRenderer.sortingLayerName = "Content";
                decorationEraseMapRenderer.sortingOrder = 26;
            }

            // Each side map is moved by about half a cell so its marker sits on one edge: map 0
            // (placement index 1) down, map 1 right, map 2 up, map 3 left.
            decorationEraseMap[0].transform.localPosition += new Vector3(0f, -0.45f, 0f);
            decorationEraseMap[1].transform.localPosition += new Vector3(0.5f, 0f, 0f);
            decorationEraseMap[2].transform.localPosition += new Vector3(0f, 0.5f, 0f);
            decorationEraseMap[3].transform.localPosition += new Vector3(-0.45f, 0f, 0f);
        }
        
        public ISerializableItem Serialize()
        {
            // Only the blueprint database goes into the save; the tilemaps and eraseMarkedGridMask
            // are not stored.
            return new BlueprintManagerSaveData
            {
                blueprintDBSaveData = (ObjectDBSaveData<BlueprintSaveData>) blueprintDB.Serialize()
            };
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            BlueprintManagerSaveData blueprintManagerSaveData = (BlueprintManagerSaveData) saveData;
            // MoveNext advances the database loader once, so it runs synchronously up to its first
            // yield within this single step.
            blueprintDB.LoadSaveData(blueprintManagerSaveData.blueprintDBSaveData).MoveNext();
            yield return 0;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            BlueprintManagerSaveData blueprintManagerSaveData = (BlueprintManagerSaveData) saveData;
            // Same single-step MoveNext as LoadSaveData, applied to the binding pass.
            blueprintDB.BindSaveData(blueprintManagerSaveData.blueprintDBSaveData).MoveNext();
            yield return 0;
        }

        public IEnumerator AfterLoadingFinished()
        {
            // Allocated here rather than in Awake, using WorldManager's column and row counts; the
            // removal-mark methods index it by [x, y] and fail if they run before this.
            eraseMarkedGridMask = new BuildMenuAssetType[WorldManager.instance.worldColumns, WorldManager.instance.worldRows];
            blueprintDB.AfterLoadingFinished().MoveNext();
            yield return 0;
        }

        /// <summary>
        /// Left empty; a new game starts with the empty database created in Awake.
        /// </summary>
        public void InitNewGameData()
        {
        }

        public void ToggleBlueprintVisbility(bool val)
        {
            // Only the tilemap parent is toggled; blueprint colliders under blueprintTransform
            // stay active.
            blueprintTilemapTransform.gameObject.SetActive(val);
            // Hiding blueprints also closes an open blueprint context menu, so it does not stay on
            // screen for a blueprint that is no longer shown.
            if (!val && UIManager.instance.HasUIContextMenuOpen(UIDialogueName.BlueprintContextMenu))
            {
                UIManager.instance.CloseUIContextMenu(true);
            }
        }
        
        public bool BlueprintsAreVisible()
        {
            // activeInHierarchy is also false when worldGrid or one of its parents is inactive,
            // even if the toggle was last set to true.
            return blueprintTilemapTransform.gameObject.activeInHierarchy;
        }

        public void HandleBlueprintPlaceEffect(bool success, List<ResourceCostTupleSO> cost ,IBuildableObjectAsset asset)
        {
            // Success plays a build sound chosen by PlaySoundByMaterial from cost and asset; when
            // that returns false, the generic blueprint-place sound plays instead.
            if (success)
            {
                if (!BuildBlueprint.PlaySoundByMaterial(SFXName.StructureBuilt_Stone, 
                        SFXName.StructureBuilt_Wood, SFXName.StructureBuilt_Straw, 
                        cost, null, asset))
                {
                    SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_BlueprintPlace);
                }
            }
            else
            {
                UIManager.instance.AnimateErrorMessage(LocalizationManager.GetUIText("CantBuildHereError"));
            }
        }
        
        /// <summary>
        /// Tries each position on its own: one that fails CanPlaceBlueprint is skipped while the
        /// rest still spawn. Returns true when at least one blueprint was spawned, whether or not
        /// it was also built. Example: three positions with the middle one blocked spawn two
        /// blueprints and return true.
        /// </summary>
        public bool TrySpawnBlueprints(IBuildableObjectAsset buildableObjectAsset, List<Vector3Int> positions, int rotation = 0, int visualVariationID = 0)
        {
            bool somethingBuilt = false;
            
            for (int i = 0; i < positions.Count; i++)
            {
                if (buildableObjectAsset.CanPlaceBlueprint(positions[i]))
                {
                    Blueprint blueprint = blueprintFactory.SpawnBlueprint(buildableObjectAsset, positions[i], rotation, visualVariationID);
                    // Runs the new blueprint's post-load step once, synchronously up to its first
                    // yield.
                    blueprint.AfterLoadingFinished().MoveNext();
                    somethingBuilt = true;
                    
                    // Tutorial progress is reported per spawned blueprint, so a drag over five
                    // cells reports five times.
                    if(buildableObjectAsset is StructureAsset)
                    {
                        TutorialSequenceManager.instance.OnStructureBuilt((buildableObjectAsset as StructureAsset).structureName);
                    }
                    else if(buildableObjectAsset is WallAsset)
                    {
                        TutorialSequenceManager.instance.OnWallBuilt((buildableObjectAsset as WallAsset).wallName);
                    }
                    else if(buildableObjectAsset is RoofAsset)
                    {
                        TutorialSequenceManager.instance.OnRoofBuilt((buildableObjectAsset as RoofAsset).roofName);
                    }
                    
                    // In instant-building or creative mode the blueprint is built straight away,
                    // after every cell of its footprint has been cleared of objects marked for
                    // removal.
                    if (GameManager.instance.instantBuildingMode || GameManager.instance.IsGameModuleActive(GameModuleName.CreativeMode))
                    {
                        foreach (var pos in blueprint.GetGridSpots())
                        {
                            WorldManager.MapData mapData = WorldManager.instance.mapData[pos.x, pos.y];
                            
                            // Each kind of object is checked separately, so one cell can lose a
                            // structure, a wall, a floor, a roof and several decorations in one
                            // pass; each removal goes through that asset's static RemoveFromList
                            // with a one-cell list.
                            if (mapData.structure != null && mapData.structure.IsMarkedForRemoval())
                            {
                                List<Vector3Int> structureList = new List<Vector3Int>();
                                structureList.Add(pos);
                                StructureAsset.RemoveFromList(structureList);
                            }
                            if(mapData.wall != null && mapData.wall.IsMarkedForRemoval())
                            {
                                List<Vector3Int> wallList = new List<Vector3Int>();
                                wallList.Add(pos);
                                WallAsset.RemoveFromList(wallList);
                            }
                            if (mapData.floor != null && mapData.floor.IsMarkedForRemoval())
                            {
                                List<Vector3Int> floorAssetList = new List<Vector3Int>();
                                floorAssetList.Add(pos);
                                FloorAsset.RemoveFromList(floorAssetList);
                            }
                            if (mapData.roof != null && mapData.roof.IsMarkedForRemoval())
                            {
                                List<Vector3Int> roofAssetList = new List<Vector3Int>();
                                roofAssetList.Add(pos);
                                RoofAsset.RemoveFromList(roofAssetList);
                            }
                            
                            // Decorations are checked per placement index j, so only the marked
                            // ones at this cell are removed and unmarked ones stay.
                            for (int j = 0; j < mapData.decoration.Length; j++)
                            {
                                if (mapData.decoration[j] != null && mapData.decoration[j].IsMarkedForRemoval())
                                {
                                    List<DecorationAsset.RemoveDecorationItem> decorationList = new List<DecorationAsset.RemoveDecorationItem>();
                                    decorationList.Add(new DecorationAsset.RemoveDecorationItem {pos = pos, index = j});
                                    DecorationAsset.RemoveFromList(decorationList);
                                }
                            }
                        }
                        
                        // Built only after the marked objects on all of its cells are gone.
                        blueprint.BuildBlueprint();
                    }
                }
            }
            
            return somethingBuilt;
        }
        
        /// <summary>
        /// Stamps a template once per entry in positionList. At each spot, parts are spawned in
        /// BuildableTemplateAsset.templateBuildOrder, each moved by its own rotated offset plus the
        /// spot and offset. The place effect then plays and, if the template defines a zone, that
        /// zone is created over the rotated zone tiles.
        /// </summary>
        public void TrySpawnTemplateBlueprints(BuildableTemplateAsset buildableTemplateAsset, List<Vector3Int> positionList, Vector3Int offset, int rotation)
        {
            // These are the components on BuildManager's shared prefabs, not spawned instances;
            // they are set to each part's asset, rotation and variation before that part is
            // spawned, and their rotation is reset to 0 at the end.
            Structure structure = BuildManager.instance.structurePrefab.GetComponent<Structure>();
            Decoration decoration = BuildManager.instance.decorationPrefab.GetComponent<Decoration>();
            
            bool decorationSetForRotation = false;
            bool structureSetForRotation = false;
            bool somethingBuild = false;
            List<ResourceCostTupleSO> cost = new();
            
            foreach (var pos in positionList)
            {
                foreach (BuildableObjectType buildableObjectType in BuildableTemplateAsset.templateBuildOrder)
                {
                    foreach (BuildableTemplatePart part in buildableTemplateAsset.GetTemplateObjects()[buildableObjectType])
                    {
                        // part.position is relative to the template origin; rotating it together
                        // with the template keeps the layout intact when the whole template is
                        // turned.
                        Vector3Int offsetByRotation = Utils.GetPosByRotation(part.position, rotation);
                        // Example: template rotation 270 and part rotation 180 give 450 % 360 =
                        // 90.
                        int partRotation = (rotation + part.rotation) % 360;

                        if (part.asset is StructureAsset structureAsset)
                        {
                            structure.SetStructureAssetForPreview(structureAsset);
                            structure.SetRotation(partRotation);
                            structure.SetVariation(part.variation);
                            structureSetForRotation = true;
                        }
                        else if (part.asset is DecorationAsset decorationAsset)
                        {
                            decoration.SetDecorationAssetForPreview(decorationAsset);
                            decoration.SetRotation(partRotation);
                            decoration.SetVariation(part.variation);
                            decorationSetForRotation = true;
                        }
                        
                        // Every part's cost is added, whether or not its blueprint actually
                        // spawns.
                        cost.AddRange(part.asset.GetResourceCost());
                        // Each part is spawned alone through TrySpawnBlueprints, so placement
                        // checks, tutorial hooks and instant building apply per part; a part that
                        // cannot be placed is skipped without stopping the others.
                        somethingBuild |= TrySpawnBlueprints(part.asset, new List<Vector3Int> {offsetByRotation + pos + offset }, partRotation, part.variation);
                        
                    }
                }
                // One place effect per template spot rather than per part, passed a null asset.
                HandleBlueprintPlaceEffect(somethingBuild, cost, null);
            
            
                //Here we create the zone.
                ZoneName zoneName = buildableTemplateAsset.GetCreatedZoneName();
            
                // Copied into a new list because the loop below rewrites the positions in place;
                // Vector3Int is a struct, so the template's own list is left unchanged.
                List<Vector3Int> zonePositions = new List<Vector3Int>(buildableTemplateAsset.GetZoneTilesPositions());
                
                // An Undefined zone name or an empty tile list means the template creates no zone.
                if (zoneName != ZoneName.Undefined && zonePositions.Count > 0)
                {
                    // The selection is cleared first, so whatever GetZoneSelection returns after
                    // InstantiateFromList was set during that call; that zone's storage priorities
                    // are then overwritten from the template.
                    PlayerManager.instance.SetZoneSelection(null);
                    
                    ZoneAsset asset = BuildManager.instance.zoneAssetLibrary[zoneName];
                    
                    for (int i = 0; i < zonePositions.Count; i++)
                    {
                        // Same transform as for parts: rotate the template-relative tile, then add
                        // the spot and offset.
                        zonePositions[i] = pos + Utils.GetPosByRotation(zonePositions[i], rotation) + offset;
                    }
                    
                    asset.InstantiateFromList(zonePositions);
                    Zone newZone = PlayerManager.instance.GetZoneSelection();
                    if (newZone != null)
                    {
                        newZone.OverwriteStoragePrioritizedResources(buildableTemplateAsset.GetZoneStoragePriorities());
                    }
                }
            }
            
            // Only prefabs whose rotation was changed are reset; their preview asset and variation
            // stay as the last part set them.
            if (structureSetForRotation)
            {
                structure.SetRotation(0);
            }

            if (decorationSetForRotation)
            {
                decoration.SetRotation(0);
            }
        }
        
        /// <summary>
        /// With force, Remove runs unconditionally; otherwise TryRemove decides, and a blueprint it
        /// refuses counts as not removed. Positions outside the map or without a blueprint of this
        /// type are skipped, because GetBlueprint returns null for them. Returns true if any
        /// blueprint was removed.
        /// </summary>
        public bool TryRemoveBlueprints(List<Vector3Int> positions, BuildMenuAssetType type, int placementIndex = 0, bool force = false)
        {
            bool somethingRemoved = false;
            
            for (int i = 0; i < positions.Count; i++)
            {
                Blueprint blueprint = GetBlueprint(positions[i], type, placementIndex);
                if (blueprint != null)
                {
                    if (force)
                    {
                        blueprint.Remove();
                        somethingRemoved = true;
                    }
                    else if (blueprint.TryRemove())
                    {
                        somethingRemoved = true;
                    }
                }
            }
            
            return somethingRemoved;
        }
        
        /// <summary>
        /// Does anything only when bit value 4 is set in buildObjectTypeMask. For each placed
        /// position it checks the four neighbours from Dictionaries.directions and, where a
        /// neighbour inside the map has a wall or a wall blueprint, tries to remove that
        /// neighbour's decoration blueprint at the placement index paired with that direction.
        /// </summary>
        public void TryRemoveBlueprintsByPlacingSpecialConditions(int buildObjectTypeMask, List<Vector3Int> positions, int placementIndex)
        {
            if ((buildObjectTypeMask & 4) != 0)
            {
                foreach (Vector3Int pos in positions)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        Vector3Int neighbourPos = new Vector3Int(pos.x + Dictionaries.directions[i, 0], pos.y + Dictionaries.directions[i, 1], 0);
                    
                        if (WorldManager.IsWithinMapBoundaries(neighbourPos))
                        {
                            if (WorldManager.instance.mapData[neighbourPos.x, neighbourPos.y].wall != null
                                || WorldManager.instance.mapData[neighbourPos.x, neighbourPos.y].wallBlueprint != null)
                            {
                                // directions[i] and placementIndicies[i] share index i, so the two
                                // tables must keep the same order.
                                Blueprint blueprint = GetBlueprint(neighbourPos, BuildMenuAssetType.Decoration, Dictionaries.placementIndicies[i]);
                                // TryRemove may refuse; its result does not change anything here.
                                blueprint?.TryRemove();
                            }    
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one blueprint from save data through the factory.
        /// </summary>
        public Blueprint RestoreBlueprint(BlueprintSaveData blueprintSaveData)
        {
            return blueprintFactory.RestoreBlueprint(blueprintSaveData);
        }

        /// <summary>
        /// Clears the cell on both the placed and the in-progress tilemap of the layer, so it does
        /// not matter which one currently shows the blueprint. placementIndex is used only for
        /// decorations and must be 0 to 4; any type other than the five single kinds throws.
        /// </summary>
        public void EraseTilemapVisual(BuildMenuAssetType buildMenuAssetType, Vector3Int position, int placementIndex)
        {
            Tilemap tilemap = null;
            Tilemap inProgressTilemap = null;
            switch (buildMenuAssetType)
            {
                case BuildMenuAssetType.Floor:
                    tilemap = floorMap;
                    inProgressTilemap = floorMapInProgress;
                    break;
                case BuildMenuAssetType.Wall:
                    tilemap = wallMap;
                    inProgressTilemap = wallMapInProgress;
                    break;
                case BuildMenuAssetType.Structure:
                    tilemap = objectMap;
                    inProgressTilemap = objectMapInProgress;
                    break;
                case BuildMenuAssetType.Decoration:
                    tilemap = decorationMap[placementIndex];
                    inProgressTilemap = decorationMapInProgress[placementIndex];
                    break;
                case BuildMenuAssetType.Roof:
                    tilemap = roofMap;
                    inProgressTilemap = roofMapInProgress;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(buildMenuAssetType), buildMenuAssetType, null);
            }
            
            tilemap.SetTile(position, null);
            inProgressTilemap.SetTile(position, null);
        }
        
        /// <summary>
        /// Picks the layer's tilemap pair the same way as EraseTilemapVisual, then draws tile into
        /// one of the pair and clears the other, so after the call the cell shows either the placed
        /// look or the in-progress look, never both.
        /// </summary>
        public void PaintTilemapVisual(BuildMenuAssetType buildMenuAssetType, Tile tile, Vector3Int position, TilemapPainType painType, int placementIndex)
        {
            Tilemap tilemap = null;
            Tilemap inProgressTilemap = null;
            switch (buildMenuAssetType)
            {
                case BuildMenuAssetType.Floor:
                    tilemap = floorMap;
                    inProgressTilemap = floorMapInProgress;
                    break;
                case BuildMenuAssetType.Wall:
                    tilemap = wallMap;
                    inProgressTilemap = wallMapInProgress;
                    break;
                case BuildMenuAssetType.Structure:
                    tilemap = objectMap;
                    inProgressTilemap = objectMapInProgress;
                    break;
                case BuildMenuAssetType.Decoration:
                    tilemap = decorationMap[placementIndex];
                    inProgressTilemap = decorationMapInProgress[placementIndex];
                    break;
                case BuildMenuAssetType.Roof:
                    tilemap = roofMap;
                    inProgressTilemap = roofMapInProgress;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(buildMenuAssetType), buildMenuAssetType, null);
            }

            switch (painType)
            {
                case TilemapPainType.PlacedBlueprint:
                    // Placed: the tile is drawn with placedMaterial, and any in-progress tile at
                    // the cell is removed.
                    tilemap.SetTile(position, null);
                    tilemap.SetTile(position, tile);
                    inProgressTilemap.SetTile(position, null);
                    break;
                case TilemapPainType.ProgressedBlueprint:
                    // Progressed: the reverse; the placed tile is removed and the tile is drawn on
                    // the in-progress map with inProgressMaterial.
                    tilemap.SetTile(position, null);
                    inProgressTilemap.SetTile(position, null);
                    inProgressTilemap.SetTile(position, tile);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(painType), painType, null);
            }
        }
        
        /// <summary>
        /// Undoes PaintTilemapRemovalMarkVisual for one type at one cell. Side decorations
        /// (placementIndex 1 to 4) just clear their own edge map; every other case removes its flag
        /// from the cell's mask and redraws the base marker for what is left.
        /// </summary>
        public void EraseRemovalMarkTilemapVisual(BuildMenuAssetType buildMenuAssetType, Vector3Int position, int placementIndex)
        {
            if (buildMenuAssetType == BuildMenuAssetType.Decoration && placementIndex > 0)
            {
                decorationEraseMap[placementIndex - 1].SetTile(position, null);
                return;
            }

            // Walls share the Structure flag, so erasing a wall mark also clears a structure mark
            // at that cell, and the reverse.
            if ((buildMenuAssetType & BuildMenuAssetType.Wall) != 0)
            {
                buildMenuAssetType = BuildMenuAssetType.Structure;
            }
            
            // Example: a cell marked Floor | Structure that erases Floor keeps Structure, and its
            // marker switches to the tile registered for Structure alone.
            eraseMarkedGridMask[position.x, position.y] &= ~buildMenuAssetType; //We subtract the asset flags to remove this erased map flag

            // TryGetValue yields null when no entry matches the remaining mask, including an empty
            // mask, so the marker is then cleared from the cell.
            removalMarkerTilesDict.TryGetValue(eraseMarkedGridMask[position.x, position.y], out Tile destroyTile);
            baseEraseMap.SetTile(position, destroyTile);
        }
        
        /// <summary>
        /// Marks one type for removal at one cell. Side decorations get the shared decoration
        /// marker on their edge map; other types OR their flag into the cell's mask, and the base
        /// marker is replaced by the tile for the combined mask. Needs eraseMarkedGridMask from
        /// AfterLoadingFinished and a position inside the map.
        /// </summary>
        public void PaintTilemapRemovalMarkVisual(BuildMenuAssetType buildMenuAssetType, Vector3Int position, int placementIndex)
        {
            if (buildMenuAssetType == BuildMenuAssetType.Decoration && placementIndex > 0)
            {
                decorationEraseMap[placementIndex - 1].SetTile(position, decorationEraseTile);
                return;
            }

            if ((buildMenuAssetType & BuildMenuAssetType.Wall) != 0)
            {
                buildMenuAssetType = BuildMenuAssetType.Structure;
            }
            
            // Marking the same type twice leaves the mask unchanged, since OR-ing a flag already
            // set changes nothing.
            eraseMarkedGridMask[position.x, position.y] |= buildMenuAssetType;

            // When no removalMarkerTiles entry has exactly this combination, the cell shows no
            // base marker even though the flags are stored.
            removalMarkerTilesDict.TryGetValue(eraseMarkedGridMask[position.x, position.y], out Tile markedTile);
            baseEraseMap.SetTile(position, markedTile);
        }
        
        /// <summary>
        /// True when the cell holds a blueprint of any kind. There is no bounds check, so pos must
        /// lie inside the map.
        /// </summary>
        public bool HasAnyBlueprint(Vector3Int pos)
        {
            return WorldManager.instance.mapData[pos.x, pos.y].floorBlueprint != null ||
                   WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint != null ||
                   WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint != null ||
                   WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint != null ||
                   HasAnyDecorationBlueprint(pos);
        }
        
        /// <summary>
        /// Checks all five decoration placement indices without stopping at the first hit.
        /// </summary>
        private bool HasAnyDecorationBlueprint(Vector3Int pos)
        {
            bool blueprintsExist = false;
            for (int i = 0; i < 5; i++)
            {
                blueprintsExist |= WorldManager.instance.mapData[pos.x, pos.y].decorationBlueprint[i] != null;
            }

            return blueprintsExist;
        }
        
        /// <summary>
        /// Unlike GetBlueprint, it does not check map bounds. Only the five single types are
        /// accepted; a combined mask throws ArgumentOutOfRangeException.
        /// </summary>
        public bool HasBlueprint(Vector3Int pos, BuildMenuAssetType buildMenuAssetType, int placementIndex = 0)
        {
            return buildMenuAssetType switch
            {
                BuildMenuAssetType.Floor => WorldManager.instance.mapData[pos.x, pos.y].floorBlueprint != null,
                BuildMenuAssetType.Wall => WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint != null,
                BuildMenuAssetType.Structure => WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint != null,
                BuildMenuAssetType.Decoration => WorldManager.instance.mapData[pos.x, pos.y].decorationBlueprint[placementIndex] != null,
                BuildMenuAssetType.Roof => WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint != null,
                _ => throw new ArgumentOutOfRangeException(nameof(buildMenuAssetType), buildMenuAssetType, null)
            };
        }

        /// <summary>
        /// Positions outside the map return null instead of throwing, so callers can pass
        /// neighbours or drag areas without checking bounds first.
        /// </summary>
        public Blueprint GetBlueprint(Vector3Int pos, BuildMenuAssetType buildMenuAssetType, int placementIndex = 0)
        {
            if (!WorldManager.IsWithinMapBoundaries(pos))
            {
                return null;
            }
            
            return buildMenuAssetType switch
            {
                BuildMenuAssetType.Floor => WorldManager.instance.mapData[pos.x, pos.y].floorBlueprint,
                BuildMenuAssetType.Wall => WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint,
                BuildMenuAssetType.Structure => WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint,
                BuildMenuAssetType.Decoration => WorldManager.instance.mapData[pos.x, pos.y].decorationBlueprint[placementIndex],
                BuildMenuAssetType.Roof => WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint,
                _ => throw new ArgumentOutOfRangeException(nameof(buildMenuAssetType), buildMenuAssetType, null)
            };
        }

        /// <summary>
        /// Stores the blueprint reference in the cell's mapData slot for the given type and
        /// decoration index, or clears it when blueprint is null. Overwriting an existing reference
        /// with a non-null one logs an error but still overwrites; clearing never logs.
        /// </summary>
        public void SetBlueprintPartToMap(Vector3Int pos, BuildableObjectType buildableObjectType, Blueprint blueprint, int placementIndex)
        {
            switch (buildableObjectType)
            {
                case BuildableObjectType.Floor:
                    if(WorldManager.instance.mapData[pos.x, pos.y].floorBlueprint != null && blueprint != null)
                    {
                        Logger.LogAllError("Forcing blueprint on mapdata");
                    }
                    WorldManager.instance.mapData[pos.x, pos.y].floorBlueprint = blueprint;
                    break;
                case BuildableObjectType.Wall:
                    if(WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint != null && blueprint != null)
                    {
                        Logger.LogAllError("Forcing blueprint on mapdata");
                    }
                    WorldManager.instance.mapData[pos.x, pos.y].wallBlueprint = blueprint;
                    break;
                case BuildableObjectType.Structure:
                    if(WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint != null && blueprint != null)
                    {
                        Logger.LogAllError("Forcing blueprint on mapdata");
                    }
                    WorldManager.instance.mapData[pos.x, pos.y].structureBlueprint = blueprint;
                    break;
                case BuildableObjectType.Decoration:
                    if(WorldManager.instance.mapData[pos.x, pos.y].decorationBlueprint[placementIndex] != null && blueprint != null)
                    {
                        Logger.LogAllError("Forcing blueprint on mapdata");
                    }
                    WorldManager.instance.mapData[pos.x, pos.y].decorationBlueprint[placementIndex] = blueprint;
                    break;
                case BuildableObjectType.Roof:
                    if(WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint != null && blueprint != null)
                    {
                        Logger.LogAllError("Forcing blueprint on mapdata");
                    }
                    WorldManager.instance.mapData[pos.x, pos.y].roofBlueprint = blueprint;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Called when an object's removal mark is withdrawn: the object leaves WorldManager's list
        /// of unowned marked objects, and every agent reserving it, now or in a plan, drops its
        /// removal work.
        /// </summary>
        public void OnMarkForRemovalRemoved(IBuildableObject buildableObject)
        {
            WorldManager.instance.unownedObjectsMarkedToBeRemoved.Remove(buildableObject);
            foreach (AIAgent aiAgent in buildableObject.GetCurrentAndPlannedReservers())
            {
                // An agent already running a removal goal has its plan interrupted, and one only
                // planning such a goal has its planning goal reset; agents reserving the object
                // for other goals are left as they are.
                if (aiAgent.currentGoal is GRemoveStructure)
                {
                    aiAgent.InterruptCurrentPlan();
                }
                else if(aiAgent.planningGoal?.goal is GRemoveStructure)
                {
                    aiAgent.ResetPlanningGoal();
                }
            }
        }
    }
