/*
 * Simulates a tree or bush on a structure's tile. It picks a tree asset, tracks growth level and
 * growth minutes, chooses sprites by season and growth, and runs fruit batches that grow, hang,
 * fall and rot on the ground. The constructor builds four child sprite renderers under the
 * parent's graphics transform. SetTreeTypeAndGrowthLvl or LoadSaveData then supplies the asset,
 * and AfterLoadingFinished registers the tree with the vegetation, spreading-tree and wind-shader
 * systems. OnMinuteTickAction advances growth, season visuals and fruit timers, while cutting,
 * removing and harvesting change the same fields and call RefreshSprite to redraw. A growthLvl of
 * -1 is an empty spot, fullGrownLvl is fully grown and fullGrownLvl + 1 is a stump.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace StructureBehavior
{
    public class TreeBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// Structure whose grid position, graphics transform, set ID, collider and sound this
        /// behavior drives.
        /// </summary>
        private Structure parent;
        private SpriteRenderer treeSpriteRenderer;
        private SpriteRenderer treeShadowSpriteRenderer;

        /// <summary>
        /// Null means nothing is planted; most queries then return false or null, and
        /// UpdateZoneTracker does nothing.
        /// </summary>
        private TreeAsset treeAsset;
        /// <summary>
        /// Season index used to pick the sprite row; near the end of a season OnMinuteTickAction
        /// may move it one season ahead of the calendar.
        /// </summary>
        private uint activeSeason;
        /// <summary>
        /// -1 is empty, 0 up to fullGrownLvl is growing, fullGrownLvl is grown, and fullGrownLvl +
        /// 1 marks a cut stump.
        /// </summary>
        private int growthLvl = -1;
        /// <summary>
        /// Index into treeAsset.sprites from the last RefreshSprite; CutDown reuses it so the
        /// falling-tree animation shows the standing tree.
        /// </summary>
        private int spriteID;

        private MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// Minutes of growth toward the next level, scaled by soil quality; the remainder carries
        /// over on level-up.
        /// </summary>
        private float minutesGrowing;
        /// <summary>
        /// Set to 0.8 on forest terrain in AfterLoadingFinished, shortening every growth stage by a
        /// fifth.
        /// </summary>
        private float growthTimeMultiplier = 1;

        #region Fruits 

        /// <summary>
        /// Minutes until a growing fruit batch ripens; fruits are not shown while this is positive.
        /// </summary>
        private int fruitsGrowingTimer;
        /// <summary>
        /// Minutes ripe fruits still hang on the tree; a positive value is what HasFruitsOnTree
        /// reports, and reaching zero makes them fall.
        /// </summary>
        private int fruitsFallTimer;
        /// <summary>
        /// Number of ground fruit piles, kept between 0 and fruitsOnTheGround.Length; it also picks
        /// the ground sprite at index fruitsOnGround - 1.
        /// </summary>
        private int fruitsOnGround;
        /// <summary>
        /// Minutes until one ground pile rots, only counted when the asset has degradesOnGround.
        /// </summary>
        private int fruitsDegradeTimer;

        /// <summary>
        /// Set in SetTreeTypeAndGrowthLvl only for assets with fruit batches, otherwise left at 0;
        /// for example growTime 1000 gives fallTime 500 and degradeTime 250.
        /// </summary>
        private int growTime;
        private int fallTime;
        private int degradeTime;

        // Seperate renderer with waving plant shader
        private SpriteRenderer fruitsTreeSpriteRender;
        /// <summary>
        /// Ground fruits get the structure material in the constructor and SetMaterialsBySettings
        /// never changes it, so they do not wave.
        /// </summary>
        private SpriteRenderer fruitsGroundSpriteRender;
        
        // a reference to the used wind animated plant material
        private Material usedPlantMaterial = null;
        #endregion

        /// <summary>
        /// Builds the tree, shadow, hanging-fruit and ground-fruit renderers under the parent's
        /// graphics transform. The shadow sorts at 12, below the tree at 13. Both fruit renderers
        /// share order 13 with the tree, and their small z offsets put hanging fruits in front of
        /// it and ground fruits behind it.
        /// </summary>
        public TreeBehavior(Structure parent)
        {
            this.parent = parent;

            // Cached once; SetMaterialsBySettings switches renderers between this wind material
            // and the structure material.
            usedPlantMaterial = BuildManager.instance.GetPlantMaterial();

            GameObject treeGameObject = new GameObject("Tree");
            treeGameObject.transform.parent = parent.GetGraphicsTransform();
            treeGameObject.transform.localPosition = Vector3.zero;
            treeSpriteRenderer = treeGameObject.AddComponent<SpriteRenderer>();
            treeSpriteRenderer.sortingLayerName = "Content";
            treeSpriteRenderer.sortingOrder = 13;

            GameObject shadowGameObject = new GameObject("Tree Shadow");
            shadowGameObject.transform.parent = parent.GetGraphicsTransform();
            shadowGameObject.transform.localPosition = Vector3.zero;
            treeShadowSpriteRenderer = shadowGameObject.AddComponent<SpriteRenderer>();
            treeShadowSpriteRenderer.sortingLayerName = "Content";
            treeShadowSpriteRenderer.sortingOrder = 12;
            treeShadowSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

            GameObject fruitsTreeGameObject = new GameObject("HangingFruits");
            fruitsTreeGameObject.transform.parent = parent.GetGraphicsTransform();
            fruitsTreeGameObject.transform.localPosition = new Vector3(0, 0, -0.001f);
            fruitsTreeSpriteRender = fruitsTreeGameObject.AddComponent<SpriteRenderer>();
            fruitsTreeSpriteRender.sortingLayerName = "Content";
            fruitsTreeSpriteRender.sortingOrder = 13;

            GameObject fruitsGroundGameObject = new GameObject("GroundFruits");
            fruitsGroundGameObject.transform.parent = parent.GetGraphicsTransform();
            fruitsGroundGameObject.transform.localPosition = new Vector3(0, -0.05f, 0.001f);
            fruitsGroundSpriteRender = fruitsGroundGameObject.AddComponent<SpriteRenderer>();
            fruitsGroundSpriteRender.sortingLayerName = "Content";
            fruitsGroundSpriteRender.sortingOrder = 13;
            fruitsGroundSpriteRender.material = BuildManager.instance.GetStructureMaterial();

            propertyBlock = new MaterialPropertyBlock();

            fruitsFallTimer = 0;
            fruitsOnGround = 0;
            fruitsDegradeTimer = 0;

            // Runs last because it needs the renderers; treeAsset is still null here, so the tree
            // renderer starts with the structure material.
            SetMaterialsBySettings();
        }

        /// <summary>
        /// Wraps the tree state as JSON inside a StructureBehaviorSaveData. growTime, fallTime and
        /// degradeTime are not stored because SetTreeTypeAndGrowthLvl rebuilds them from the asset
        /// on load.
        /// </summary>
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();

            TreeBehaviorSaveData behaviorSaveData = new TreeBehaviorSaveData();
            behaviorSaveData.growthLvl = growthLvl;
            behaviorSaveData.minutesGrowing = minutesGrowing;
            behaviorSaveData.activeSeason = activeSeason;
            behaviorSaveData.fruitsGrowingTimer = fruitsGrowingTimer;
            behaviorSaveData.fruitsFallTimer = fruitsFallTimer;
            behaviorSaveData.fruitsOnGround = fruitsOnGround;
            behaviorSaveData.fruitsDegradeTimer = fruitsDegradeTimer;

            // -1 stands for an empty spot and tells LoadSaveData to skip asset setup.
            if (treeAsset != null)
                behaviorSaveData.treeName = (int)treeAsset.treeName;
            else
                behaviorSaveData.treeName = -1;


            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);
            return saveData;
        }

        /// <summary>
        /// Restores the asset first, with randomization off, then overwrites the timers. This order
        /// matters because SetTreeTypeAndGrowthLvl resets minutesGrowing to 0, and assigning it
        /// earlier would lose the saved value.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            TreeBehaviorSaveData behaviorSaveData =
                (TreeBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON,
                typeof(TreeBehaviorSaveData));

            // On -1 the spot stays empty, though the saved timer values are still copied below.
            if (behaviorSaveData.treeName != -1)
            {
                SetTreeTypeAndGrowthLvl((TreeName)behaviorSaveData.treeName, false, behaviorSaveData.growthLvl);
            }

            minutesGrowing = behaviorSaveData.minutesGrowing;
            activeSeason = behaviorSaveData.activeSeason;
            fruitsGrowingTimer = behaviorSaveData.fruitsGrowingTimer;
            fruitsFallTimer = behaviorSaveData.fruitsFallTimer;
            fruitsOnGround = behaviorSaveData.fruitsOnGround;
            fruitsDegradeTimer = behaviorSaveData.fruitsDegradeTimer;

            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            // nothing to do
            yield break;
        }

        public void InitData()
        {
            // Gives a freshly created tree the current calendar season so its first sprite matches
            // the world time.
            activeSeason = WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime());
        }

        /// <summary>
        /// Runs after all loading. It picks the forest growth multiplier, registers with
        /// VegetationManager, redraws, and registers grown trees as spreading trees. It also
        /// subscribes to the wind-shader setting, which OnDestroy removes.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            if (WorldManager.instance.mapData[parent.GetPosInGrid().x, parent.GetPosInGrid().y].terrainType == TerrainTypeName.Forest)
                growthTimeMultiplier = 0.8f;
            else
                growthTimeMultiplier = 1;

            VegetationManager.instance.RegisterTree(this);
            RefreshSprite();

            Vector3Int tilePosVec = parent.GetPosInGrid();
            if (treeAsset != null && IsFullyGrown())
                WorldManager.instance.RegisterSpreadingTree(tilePosVec, treeAsset.treeName);

            BuildManager.instance.useVegetationWindShaderEvent.AddListener(SetMaterialsBySettings);

            yield break;
        }

        /// <summary>
        /// Example of the growth text: growthLvl 2, fullGrownLvl 4, 300 minutes of 1000, multiplier
        /// 1 gives 2*0.25 + 0.3*0.25 = 0.575, shown as 57.50. A grown tree shows 100.00, and a
        /// stump shows the cut-down text instead of a percentage.
        /// </summary>
        public string GetUIBehaviorDetailText()
        {
            string behaviorText = "";
            if (treeAsset == null)
            {
                behaviorText = LocalizationManager.GetDisplayName(StructureName.TreeSpot);
            }
            else
            {
                behaviorText = LocalizationManager.GetDisplayName(treeAsset.treeName);
                if (growthLvl > treeAsset.fullGrownLvl)
                {
                    behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_TreeCutDown");
                }
                else
                {
                    float growPercentage =
                        growthLvl * (1 / (float)treeAsset.fullGrownLvl);
                    if (growthLvl < treeAsset.fullGrownLvl)
                    {
                        growPercentage += (minutesGrowing /
                        (float)(treeAsset.growthTimeInMinutes * growthTimeMultiplier)* (1 / (float)treeAsset.fullGrownLvl));
                    }
                    growPercentage *= 100;
                    // en-US formatting keeps a period as the decimal separator whatever the system
                    // locale.
                    behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_PercentageGrown") + " " +
                        growPercentage.ToString("F2", CultureInfo.CreateSpecificCulture("en-US"));
                }
            }

            // Bands: up to 0.25 bad, up to 0.35 poor, up to 0.45 average, up to 0.6 good, anything
            // above perfect; for example 0.4 reads average.
            float soilQuality = WeatherManager.instance.GetSoilQualityAtPos(parent.GetPosInGrid());
            if (soilQuality <= 0.25)
                behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_SoilBad");
            else if (soilQuality <= 0.35)
                behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_SoilPoor");
            else if (soilQuality <= 0.45)
                behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_SoilAverage");
            else if (soilQuality <= 0.6)
                behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_SoilGood");
            else // quality top 1
                behaviorText += "\r\n" + LocalizationManager.GetUIText("UI_SoilPerfect");

            return behaviorText;
        }

        /// <summary>
        /// Looks up the asset by name; if none results the method changes nothing else. growTime is
        /// used below, so the fruit durations must be set before the fruit randomization.
        /// </summary>
        public void SetTreeTypeAndGrowthLvl(TreeName treeName, bool randomizeGrowingAndFruits, int growthLvl = 0)
        {
            BuildManager.instance.treesLibrary.TryGetValue(treeName, out treeAsset);
            if (treeAsset != null)
            {
                this.growthLvl = growthLvl;

                // random growing
                if (randomizeGrowingAndFruits)
                    minutesGrowing = Random.Range(0f, treeAsset.growthTimeInMinutes - 1);
                else
                    minutesGrowing = 0;

                

                // Must follow the asset assignment because the material choice depends on
                // treeAsset and IsStump.
                SetMaterialsBySettings();

                if (treeAsset.fruitBatchesPerSeason > 0)
                {
                    growTime = treeAsset.GetFruitGrowTimeMinutes();
                    fallTime = (int)(growTime * 0.5f);
                    degradeTime = (int)(fallTime * 0.5f);
                }

                // Places a newly spawned, fruiting tree somewhere in its fruit cycle. Example with
                // growTime 1000 and fallTime 500: progress 300 leaves the batch growing for about
                // 700–800 minutes. Progress 1300 gives a growing timer near -250 and a fall timer
                // near 250, so fruits hang. Progress 2000 pushes both below zero and falls into
                // the random branch.
                if (randomizeGrowingAndFruits && CanHaveFruitsNow())
                {
                    int currSeasonProgress = (int)WorldTime.GetMinutesOfSeason(GameManager.instance.GetWorldTime());
                    currSeasonProgress += Random.Range(0, (int)(WorldTime.GetSeasonLengthInMinutes() * 0.1f)); // cause then fruits are birthed and are direct growing
                    fruitsGrowingTimer = Random.Range(growTime, (int)(growTime * 1.1f)) - currSeasonProgress;
                    if (fruitsGrowingTimer <= 0)
                    {
                        fruitsFallTimer = fruitsGrowingTimer + Random.Range(fallTime, (int)(fallTime * 1.1f));
                        if (fruitsFallTimer <= 0)
                        {
                            // Picks a value in [0, growTime + fallTime), so hanging fruits win
                            // with odds of about fallTime / (growTime + fallTime), roughly one in
                            // three when fallTime is half of growTime.
                            int potentialGroundFruits = Random.Range(0, growTime + fallTime);
                            fruitsFallTimer = 0;
                            fruitsGrowingTimer = 0;

                            // falten
                            if (potentialGroundFruits > growTime)
                            {
                                fruitsFallTimer = Random.Range(0, (int)(fallTime * 1.1f));
                            }
                            // wachsen
                            else
                            {
                                fruitsGrowingTimer = Random.Range(0, (int)(growTime * 1.1f));
                            }

                            // am boden
                            if (treeAsset.fruitsFall == true)
                            {
                                // Integer Random.Range excludes its maximum, so this yields 0 up
                                // to Length piles and a degrade timer from 1 to degradeTime - 1.
                                fruitsOnGround = Random.Range(0, treeAsset.fruitsOnTheGround.Length + 1);
                                fruitsDegradeTimer = Random.Range(1, degradeTime);
                            }
                        }

                    }
                }

                // Must come after treeAsset is set, since UpdateZoneTracker returns early on a
                // null asset.
                UpdateZoneTracker(true);
                if (parent.IsHighlighted())
                    UIManager.instance.RefreshSelectedItemDetailText();
                RefreshSprite();
            }
        }

        /// <summary>
        /// Set ID 0 means empty with no collider and set ID 1 means planted. The fruit renderers
        /// are updated in both branches, and with a null asset both fruit checks return false, so
        /// they clear.
        /// </summary>
        public void RefreshSprite()
        {
            if (treeAsset == null || growthLvl == -1)
            {
                parent.SetSetID(0);
                parent.SetColliderSize(null);
                treeSpriteRenderer.sprite = null;
                treeShadowSpriteRenderer.sprite = null;
                fruitsTreeSpriteRender.sprite = null;
                fruitsGroundSpriteRender.sprite = null;
            }
            else
            {
                parent.SetSetID(1);

                uint seasonForSpriteRendering = activeSeason;
                // Season index 3 is drawn with the row of season 0.
                if (WeatherManager.instance.activeClimate.templateName == ClimateTemplateName.Tropics && seasonForSpriteRendering == 3)
                {
                    // no summer / autumn in tropics
                    seasonForSpriteRendering = 0;
                }

                // Each season row holds fullGrownLvl + 2 sprites for trees (growth levels plus the
                // stump) and fullGrownLvl + 1 for bushes. For a tree with fullGrownLvl 3, season 2
                // and growthLvl 1, the index is 2*5 + 1 = 11.
                if (treeAsset.isBush)
                    spriteID = (int)(seasonForSpriteRendering * (treeAsset.fullGrownLvl + 1) + growthLvl);
                else
                    spriteID = (int)(seasonForSpriteRendering * (treeAsset.fullGrownLvl + 2) + growthLvl);
                treeSpriteRenderer.sprite = treeAsset.sprites[spriteID];
                parent.SetColliderSize(treeAsset.sprites[spriteID]);

                // When the shadow array is too short for the current level, the renderer keeps
                // whatever shadow it already had.
                if (treeAsset != null && treeAsset.shadowSprites != null && treeAsset.shadowSprites.Length > growthLvl)
                    treeShadowSpriteRenderer.sprite = treeAsset.shadowSprites[growthLvl];
            }

            if (HasFruitsOnTree())
                fruitsTreeSpriteRender.sprite = treeAsset.fruitSprite;
            else
                fruitsTreeSpriteRender.sprite = null;

            // One pile shows fruitsOnTheGround[0], and a full ground shows the last sprite.
            if (HasFruitsOnGround())
                fruitsGroundSpriteRender.sprite = treeAsset.fruitsOnTheGround[fruitsOnGround - 1];
            else
                fruitsGroundSpriteRender.sprite = null;
        }

        /// <summary>
        /// Only trees, not bushes, can be cut, either fully grown or one level below; CutDown gives
        /// half the wood for the latter.
        /// </summary>
        public bool CanBeCut()
        {
            return treeAsset != null
                && IsBush() == false
                && (IsFullyGrown() || growthLvl == treeAsset.fullGrownLvl - 1);
        }

        public bool CanBeCutFullyGrown()
        {
            return treeAsset != null
                && IsBush() == false
                && IsFullyGrown();
        }

        /// <summary>
        /// Stumps, bushes and any tree not yet fully grown can be removed outright.
        /// </summary>
        public bool CanBeRemoved()
        {
            return treeAsset != null
                && (IsStump() || IsBush() || IsFullyGrown() == false);
        }

        /// <summary>
        /// Resources are gathered first because GetResourcesFromRemoving reads treeAsset and
        /// harvests the fruit. Spreading and zone unregistration also need the asset, so all three
        /// run before treeAsset is cleared.
        /// </summary>
        public List<ResourceCostTuple> Remove()
        {
            List<ResourceCostTuple> resourceCostTuple = GetResourcesFromRemoving();

            if (IsFullyGrown())
                WorldManager.instance.UnregisterSpreadingTree(parent.GetPosInGrid(), treeAsset.treeName);
            UpdateZoneTracker(false);
            treeAsset = null;
            growthLvl = -1;
            fruitsFallTimer = 0;
            fruitsOnGround = 0;
            fruitsDegradeTimer = 0;

            RefreshSprite();

            return resourceCostTuple;
        }

        /// <summary>
        /// Scales each wood product by percentage and rounds down, for example 5 at 0.5 gives 2. It
        /// returns null when there is no asset or no product passes the check.
        /// </summary>
        public List<ResourceCostTuple> GetResourcesFromCutting(float percentage)
        {
            if (treeAsset == null)
            {
                return null;
            }

            List<ResourceCostTuple> returnList = new List<ResourceCostTuple>();

            foreach (ResourceCostTupleSO resourceCostTuple in treeAsset.woodCuttingRecipe.production)
            {
                if (resourceCostTuple.second * percentage > 0)
                {
                    returnList.Add(new ResourceCostTuple(resourceCostTuple.first.resourceName, Mathf.FloorToInt(resourceCostTuple.second * percentage)));
                }
            }

            if (returnList.Count == 0)
            {
                return null;
            }

            return returnList;
        }

        /// <summary>
        /// Not a pure query: through HarvestFruitsFully it also clears the fruits and redraws the
        /// sprites.
        /// </summary>
        public List<ResourceCostTuple> GetResourcesFromRemoving()
        {
            if (treeAsset == null)
            {
                return null;
            }

            List<ResourceCostTuple> returnList = new List<ResourceCostTuple>();

            foreach(ResourceCostTupleSO resourceCostTuple in treeAsset.treeRemovalRecipe.production)
            {
                returnList.Add(new ResourceCostTuple(resourceCostTuple.first.resourceName, resourceCostTuple.second));
            }

            ResourceCostTuple fruits = HarvestFruitsFully();
            if (fruits != null)
                returnList.Add(fruits);

            if (returnList.Count == 0)
            {
                return null;
            }

            return returnList;
        }

        /** Cutting down leaves a stump
         * returns null if tree cant be cut
         */
        public List<ResourceCostTuple> CutDown()
        {
            if (treeAsset == null)
                return null;
            if (CanBeCut() == false)
                return null;

            // Recorded before growthLvl becomes the stump level, since both unregistering and the
            // wood yield depend on it.
            bool wasFullyGrown = IsFullyGrown();
            if (wasFullyGrown)
            {
                Vector3Int tilePosVec = parent.GetPosInGrid();
                WorldManager.instance.UnregisterSpreadingTree(tilePosVec, treeAsset.treeName);
            }


            // A stump keeps the plain structure material, matching SetMaterialsBySettings, which
            // hides wind waving on stumps.
            treeSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

            growthLvl = treeAsset.fullGrownLvl + 1;
            parent.PlaySFX(new SFXData(SFXName.Tree_Fall));
            
            // Spawned before RefreshSprite below so spriteID still points at the standing tree's
            // sprite.
            GameObject fallingTreeGameObject = GameObject.Instantiate<GameObject>(BuildManager.instance.fallingTree);
            fallingTreeGameObject.transform.parent = treeSpriteRenderer.transform;
            fallingTreeGameObject.transform.localPosition = new Vector3(0, 0, -0.0001f);
            
            fallingTreeGameObject.GetComponent<FallingTree>().Spawn(treeAsset.sprites[spriteID], treeAsset.trunkMask);

            fruitsGrowingTimer = 0;

            // Hanging fruits drop to the ground; FruitsFall only acts for assets whose fruits
            // fall.
            if (fruitsFallTimer > 0)
                FruitsFall();


            if (parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
            RefreshSprite();

            // Full wood for a grown tree, half for one a level below.
            return GetResourcesFromCutting(wasFullyGrown ? 1f : 0.5f);
        }

        public bool CanBePlanted()
        {
            return parent.IsMarkedForRemoval() == false && growthLvl == -1;
        }

        /// <summary>
        /// Stumps and growing trees never qualify, because IsFullyGrown needs growthLvl to equal
        /// exactly fullGrownLvl.
        /// </summary>
        public bool CanHaveFruitsNow()
        {
            return IsFullyGrown() && GameManager.instance.GetCurrentSeasonName() == treeAsset.fruitsInSeason;
        }

        public bool IsFullyGrown()
        {
            return treeAsset != null &&
                growthLvl == treeAsset.fullGrownLvl;
        }

        public bool IsStump()
        {
            return treeAsset != null
                && IsBush() == false
                && growthLvl == treeAsset.fullGrownLvl + 1;
        }

        public bool IsBush()
        {
            return treeAsset != null && treeAsset.isBush;
        }

        /// <summary>
        /// Uses minutesPassed as the elapsed time. Growth, season visuals and fruit timers are all
        /// advanced, with a single RefreshSprite at the end if anything visible changed.
        /// </summary>
        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            if (treeAsset != null)
            {
                // Soil quality scales growth speed: at 0.5, ten elapsed minutes add five growing
                // minutes.
                float soilQualityTimePercantage = WeatherManager.instance.GetSoilQualityAtPos(parent.GetPosInGrid());

                Vector3Int posInGrid = parent.GetPosInGrid();
                Roof roof = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].roof;
                SeasonName activeSeasonN = WorldTime.GetSeasonOfYearAsName(GameManager.instance.GetWorldTime());
                bool isTropic = WeatherManager.instance.activeClimate.templateName == ClimateTemplateName.Tropics;

                bool needsSpriteRefresh = false;

                // regular growth
                if (growthLvl > -1 && growthLvl < treeAsset.fullGrownLvl && roof == null &&
                    (isTropic == false && activeSeasonN != SeasonName.Winter || isTropic))
                {
                    // Growth only happens for a planted, not yet grown tree with no roof over it,
                    // and outside winter unless the climate is tropical.
                    minutesGrowing += minutesPassed * soilQualityTimePercantage;

                    float growthTimeNeeded = (treeAsset.growthTimeInMinutes * growthTimeMultiplier);
                    if (minutesGrowing > growthTimeNeeded)
                    {
                        growthLvl++;
                        needsSpriteRefresh = true;
                        // Keeps the surplus, e.g. 1012 of 1000 needed leaves 12; at most one level
                        // is gained per tick.
                        minutesGrowing = minutesGrowing % growthTimeNeeded;

                        if (IsFullyGrown())
                            WorldManager.instance.RegisterSpreadingTree(posInGrid, treeAsset.treeName);
                    }
                }

                float seasonProgress = WorldTime.GetSeasonProgress(GameManager.instance.GetWorldTime());
                uint calcActiveSeason = WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime());
                // In the last tenth of a season, each minute carries a chance p = 5 / (144 *
                // season days) of switching visuals early, combined over the elapsed minutes as 1
                // - (1 - p)^n. For a 10-day season p is about 0.0035, and 60 minutes give about
                // 19%.
                if (seasonProgress >= 0.9f)
                {
                    float progressChancePerMinute = 5
                        / (144f * WorldTime.GetSeasonLengthInDays());

                    float inverseProgressChancePerMinute = Mathf.Pow(1 - progressChancePerMinute, minutesPassed);
                    if (Random.value >= inverseProgressChancePerMinute)
                    {
                        // Further successful rolls set the same value; once the calendar reaches
                        // the new season, calcActiveSeason matches and the branch below leaves it
                        // alone.
                        activeSeason = (calcActiveSeason + 1) % 4;
                        needsSpriteRefresh = true;
                    }
                }
                else if (activeSeason != calcActiveSeason) // important, otherwise could get activeSeason bug
                {
                    activeSeason = calcActiveSeason;
                    needsSpriteRefresh = true;
                }


                // Order matters. A batch that ripens this tick starts its fall timer after the
                // fall check, so that timer first counts down on the next tick. A new batch only
                // starts once both timers have run out.
                if (treeAsset.fruitBatchesPerSeason > 0)
                {
                    if (treeAsset.degradesOnGround && fruitsDegradeTimer > 0)
                    {
                        fruitsDegradeTimer -= (int)minutesPassed;
                        if (fruitsDegradeTimer <= 0)
                        {
                            // One pile rots per degradeTime, and the timer restarts while piles
                            // remain.
                            fruitsOnGround = Mathf.Max(0, fruitsOnGround - 1);
                            if (fruitsOnGround > 0)
                                fruitsDegradeTimer = degradeTime;
                            needsSpriteRefresh = true;
                        }
                    }

                    if (fruitsFallTimer > 0)
                    {
                        fruitsFallTimer -= (int)minutesPassed;
                        if (fruitsFallTimer <= 0)
                        {
                            FruitsFall();
                            needsSpriteRefresh = true;
                        }
                    }

                    if (fruitsGrowingTimer > 0)
                    {
                        fruitsGrowingTimer -= (int)minutesPassed;
                        if (fruitsGrowingTimer <= 0)
                        {
                            // Ripe fruits hang for fallTime up to 1.1 times fallTime.
                            fruitsFallTimer = Random.Range(fallTime, (int)(fallTime * 1.1f));
                            needsSpriteRefresh = true;
                        }
                    }

                    // create fruits if birth condition is met an no skipTimer is going
                    if (CanHaveFruitsNow() && fruitsGrowingTimer <= 0 && fruitsFallTimer <= 0 && roof == null)
                        fruitsGrowingTimer = Random.Range(growTime, (int)(growTime * 1.1f));
                }



                if (needsSpriteRefresh)
                    RefreshSprite();
            }

            // Runs even for an empty spot, so a selected tile's detail text updates every tick.
            if (parent.IsHighlighted())
                UIManager.instance.RefreshSelectedItemDetailText();
        }

        /// <summary>
        /// Fills every ground pile and starts the rot timer. For assets whose fruits do not fall
        /// nothing changes, so fruits whose fall timer already reached zero are simply gone.
        /// </summary>
        private void FruitsFall()
        {
            if (treeAsset != null && treeAsset.fruitsFall)
            {
                fruitsOnGround = treeAsset.fruitsOnTheGround.Length;
                fruitsDegradeTimer = degradeTime;
                fruitsFallTimer = 0;
            }
        }

        /// <summary>
        /// Matches only the first product of the fruit harvest recipe.
        /// </summary>
        public bool ProducesFruits(ResourceName resource)
        {
            if (treeAsset == null)
                return false;

            return (treeAsset.fruitsInSeason != SeasonName.Undefined &&
                treeAsset.fruitHarvestRecipe.production[0].first.resourceName == resource);
        }

        /// <summary>
        /// Read-only estimate: each ground pile is worth a third of the recipe amount and hanging
        /// fruit the full amount. With amount 6, two piles and hanging fruit: (int)(2*2) + 6 = 10.
        /// </summary>
        public ResourceCostTuple GetResourcesFromHarvestingFruits()
        {
            if (treeAsset == null)
            {
                return null;
            }

            if (treeAsset.fruitsInSeason == SeasonName.Undefined)
            {
                return null;
            }

            int returnAmount = (int)(fruitsOnGround * (treeAsset.fruitHarvestRecipe.production[0].second / 3f));
            if (HasFruitsOnTree())
                returnAmount += treeAsset.fruitHarvestRecipe.production[0].second;

            if (returnAmount > 0)
                return new ResourceCostTuple(treeAsset.fruitHarvestRecipe.production[0].first.resourceName, returnAmount);

            return null;
        }


        /// <summary>
        /// Takes the estimate before clearing the hanging and ground fruit; fruitsGrowingTimer is
        /// untouched, so a growing batch continues.
        /// </summary>
        public ResourceCostTuple HarvestFruitsFully()
        {
            ResourceCostTuple fruitsReadyForHarvest = GetResourcesFromHarvestingFruits();

            fruitsFallTimer = 0;
            fruitsOnGround = 0;

            RefreshSprite();
            return fruitsReadyForHarvest;
        }

        public bool HasFruitsOnTree()
        {
            if (treeAsset == null)
                return false;

            return fruitsFallTimer > 0;
        }

        public bool HasFruitsOnGround()
        {
            if (treeAsset == null)
                return false;

            return fruitsOnGround > 0;
        }

        /// <summary>
        /// Removes one pile worth the recipe amount divided by the pile count with integer
        /// division, e.g. 6 with 3 sprites gives 2.
        /// </summary>
        public ResourceCostTuple HarvestFruitsFromGround()
        {
            if (treeAsset == null)
            {
                return null;
            }

            if (fruitsOnGround > 0)
            {
                ResourceCostTuple fruitsReadyForHarvest =
                    new ResourceCostTuple(treeAsset.fruitHarvestRecipe.production[0].first.resourceName, treeAsset.fruitHarvestRecipe.production[0].second / treeAsset.fruitsOnTheGround.Length);

                fruitsOnGround--;
                RefreshSprite();
                return fruitsReadyForHarvest;
            }

            return null;
        }

        /// <summary>
        /// Undoes the registrations made in AfterLoadingFinished and the zone tracking; the
        /// instance checks skip managers that no longer exist.
        /// </summary>
        public void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                VegetationManager.instance.UnregisterTree(this);
            }
            if (WorldManager.instance != null)
            {
                Vector3Int tilePosVec = parent.GetPosInGrid();
                if (treeAsset != null && IsFullyGrown())
                    WorldManager.instance.UnregisterSpreadingTree(tilePosVec, treeAsset.treeName);
            }

            if (BuildManager.instance != null)
                BuildManager.instance.useVegetationWindShaderEvent.RemoveListener(SetMaterialsBySettings);

            UpdateZoneTracker(false);
        }

        public TreeAsset GetTreeAsset()
        {
            return treeAsset;
        }

        public void Occupy(AIAgent AIAgent)
        {
            // NOP
        }

        public void Leave(AIAgent AIAgent)
        {
            // NOP
        }

        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
            // NOP
        }

        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
        {
            // NOP
        }

        /// <summary>
        /// Fires the world spawn or removal event and, when the tile's zone behaviour is an
        /// ITreePlantingZone, adds or removes this tree name from its planted count. Callers must
        /// pass false before clearing treeAsset.
        /// </summary>
        public void UpdateZoneTracker(bool added)
        {
            if (treeAsset == null)
            {
                return;
            }

            if (added)
            {
                WorldManager.instance.treeSpawnedEvent.Invoke(parent);
            }
            else
            {
                WorldManager.instance.treeRemovedEvent.Invoke(parent);
            }

            Vector3Int posInGrid = parent.GetPosInGrid();
            TreeName treeNameCached = treeAsset.treeName;
            Zone zone = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].zone;
            if (zone != null)
            {
                ZoneBehaviors.ITreePlantingZone treePlantingZone = zone.GetZoneBehaviour() as ZoneBehaviors.ITreePlantingZone;
                if (treePlantingZone != null)
                {
                    if (added)
                    {
                        treePlantingZone.AddPlantedTree(treeNameCached);
                    }
                    else
                    {
                        treePlantingZone.RemovePlantedTree(treeNameCached);
                    }
                }
            }
        }

        /// <summary>
        /// Requires treeAsset to be set. Returns total grown time over total needed: growth 1000,
        /// multiplier 0.8, growthLvl 2, 300 minutes, fullGrownLvl 4 gives 1900 / 3200 = 0.59; a
        /// stump gives more than 1.
        /// </summary>
        public float GetGrowthPercentage()
        {
            // growthLVL wirds mit vorherigen zeiten aufaddiert
            float maxGrowthtimeSinceProgenitorGotPlanted = treeAsset.growthTimeInMinutes * growthTimeMultiplier * growthLvl + this.minutesGrowing;
            float finalGrowthTime = treeAsset.growthTimeInMinutes * growthTimeMultiplier * treeAsset.fullGrownLvl;

            return maxGrowthtimeSinceProgenitorGotPlanted / finalGrowthTime;
        }

        /// <summary>
        /// Listener for the wind-shader setting, also called on setup and in
        /// SetTreeTypeAndGrowthLvl. The tree renderer waves only for a living tree, while the
        /// shadow and ground fruits are never changed here.
        /// </summary>
        private void SetMaterialsBySettings()
        {
            if (BuildManager.instance.GetUseVegetationWindShader())
            {
                fruitsTreeSpriteRender.material = usedPlantMaterial;

                // hide plant on stumps
                bool hidePlantSprite = treeAsset == null
                    || IsStump();

                // hide plant
                if (hidePlantSprite)
                    treeSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
                else
                    treeSpriteRenderer.material = usedPlantMaterial;
            }
            else
            {
                fruitsTreeSpriteRender.material = BuildManager.instance.GetStructureMaterial();
                treeSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
            }
        }
    }
}
