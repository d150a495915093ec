/*
 * Runs a crop that grows on a structure. A crop asset is looked up from the build library and
 * grown level by level on minute ticks. The crop may turn sick and then die, or hibernate back to
 * level zero, and its sprite is chosen from growth level and season. Harvesting yields resources.
 * Saving writes the crop id, growth and sickness as JSON. After loading, the behavior registers
 * with the vegetation manager, redraws and listens to the wind-shader setting, and OnDestroy
 * undoes this. Fully grown wild crops are registered as spreading crops and unregistered when
 * harvested, removed or destroyed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace StructureBehavior
{
    public class PlantBehavior : IStructureBehavior, ISerializable
    {
        private Structure parent;

        //The Viewable Crop
        private SpriteRenderer cropSpriteRenderer;
        private SpriteRenderer cropShadowSpriteRenderer;
        /// <summary>
        /// Null means the plot is empty. CanBePlanted, CanBeHarvested, IsSick and the tick logic
        /// all treat null as "no crop".
        /// </summary>
        private CropAsset cropAsset; //No Crop = null

        //Aging
        private float minutesGrowing = 0;

        //Sprite Data
        private int growthLvl;
        private bool plantedInSoil;
        /// <summary>
        /// This is the season index that selects the sprite block of seasonal crops. Near a
        /// season's end it can be set one season ahead, wrapping with % 4.
        /// </summary>
        private uint activeSeason;

        //RandomzieGrowth
        private int randomizedGrowthLength = 0;
        /// <summary>
        /// While set, the crop neither grows nor changes its season sprite. Each tick only adds to
        /// sickTimer until the crop dies or hibernates.
        /// </summary>
        private bool sick = false;
        /// <summary>
        /// This counts minutes spent sick. It is compared against the death limit for farmed crops
        /// or the hibernation limit for wild ones.
        /// </summary>
        private int sickTimer = 0;

        //States
        private bool ignoreSpriteCollider = false;

        //Planting
        private Material usedPlantMaterial;
        private bool plantedInStructure;

        /// <summary>
        /// Builds multi-line detail text: the structure name, then, if there is a crop, its name,
        /// percent grown and sickness, and last a soil quality band.
        /// </summary>
        public string GetUIBehaviorDetailText()
        {
            string text = LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName);

            if (cropAsset != null)
            {
                text += "\r\n" + LocalizationManager.GetDisplayName(cropAsset.cropName);

                float percent = 0f;
                // A wild crop at level 0 shows 0%, since wild growth is counted from level 1.
                if (!cropAsset.isWild || growthLvl != 0)
                {
                    int growthLvlCheck = growthLvl;
                    int maxGrowthLvlCheck = cropAsset.maxGrowthLvl;
                    if (cropAsset.isWild)// wild plants are measured from grow level 1
                    {
                        growthLvlCheck--;
                        maxGrowthLvlCheck--;
                    }

                    // Each level is worth 1/max of the bar, and time inside the current level
                    // fills part of the next slice. Example (farmed): max 4, level 2, 600 minutes
                    // per level plus 100 random, 350 minutes grown. That gives 2 × 0.25 + 350/700
                    // × 0.25 = 0.625, shown as 62.50.
                    percent = growthLvlCheck * (1f / maxGrowthLvlCheck);
                    // A fully grown crop gets no partial slice, so it reads exactly 100.
                    if (growthLvlCheck < maxGrowthLvlCheck)
                    {
                        percent += minutesGrowing / (cropAsset.GetGrowingTimeInMinutesPerLevel() + randomizedGrowthLength) * (1f / maxGrowthLvlCheck);
                    }
                }
                percent *= 100f;
                Mathf.Clamp(percent, 0, 100);

                // The en-US culture keeps a dot as the decimal separator, with two decimals,
                // whatever the system locale.
                text += "\r\n" + LocalizationManager.GetUIText("UI_PercentageGrown") +" "+ percent.ToString("F2", CultureInfo.CreateSpecificCulture("en-US"));

                if (sick)
                {
                    text += "\r\n" + LocalizationManager.GetUIText("UI_PlantSick");
                }
            }

            // Soil bands: ≤0.25 bad, ≤0.35 poor, ≤0.45 average, ≤0.6 good, otherwise perfect. For
            // example, 0.4 shows as average. This line is shown even when no crop is planted.
            float quality = WeatherManager.instance.GetSoilQualityAtPos(parent.GetPosInGrid());

            if (quality <= 0.25)
            {
                text += "\r\n" + LocalizationManager.GetUIText("UI_SoilBad");
            }
            else if (quality <= 0.35)
            {
                text += "\r\n" + LocalizationManager.GetUIText("UI_SoilPoor");
            }
            else if (quality <= 0.45)
            {
                text += "\r\n" + LocalizationManager.GetUIText("UI_SoilAverage");
            }
            else if (quality <= 0.6)
            {
                text += "\r\n" + LocalizationManager.GetUIText("UI_SoilGood");
            }
            else
            {
                text += "\r\n" + LocalizationManager.GetUIText("UI_SoilPerfect");
            }

            return text;
        }

        /// <summary>
        /// Creates two child objects under the structure's graphics at plantOffset: the crop sprite
        /// and its shadow. The shadow is drawn in the shadow order with the structure material. No
        /// crop exists until SetPlantTypeAndGrowthLevel is called.
        /// </summary>
        public PlantBehavior(Structure structureParent, bool plantInSoil, bool ignoreSpriteCollider, Vector2 plantOffset)
        {
            parent = structureParent;
            usedPlantMaterial = BuildManager.instance.GetPlantMaterial();
            this.ignoreSpriteCollider = ignoreSpriteCollider;

            GameObject cropObject = new GameObject("Crop");
            cropObject.transform.parent = structureParent.GetGraphicsTransform();
            cropObject.transform.localPosition = plantOffset;
            cropSpriteRenderer = cropObject.AddComponent<SpriteRenderer>();
            cropSpriteRenderer.sortingLayerName = "Content";

            GameObject cropShadowObject = new GameObject("Crop Shadow");
            cropShadowObject.transform.parent = parent.GetGraphicsTransform();
            cropShadowObject.transform.localPosition = plantOffset;
            cropShadowSpriteRenderer = cropShadowObject.AddComponent<SpriteRenderer>();
            cropShadowSpriteRenderer.sortingLayerName = "Content";
            cropShadowSpriteRenderer.sortingOrder = (int)ContentLayerOrder.ObjectsAndNPCShadows;
            cropShadowSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

            plantedInSoil = plantInSoil;
        }

        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
            PlantBehaviorSaveData data = new PlantBehaviorSaveData();

            if (cropAsset != null)
            {
                // The crop is stored as the integer value of its CropName, with -1 meaning no
                // crop. LoadSaveData relies on this.
                data.cropAssetName = (int)cropAsset.cropName;
            }
            else
            {
                data.cropAssetName = -1;
            }

            data.growthLvl = growthLvl;
            data.minutesGrowing = minutesGrowing;
            data.randomizedGrowthLength = randomizedGrowthLength;
            data.sick = sick;
            data.sickTimer = sickTimer;
            data.activeSeason = activeSeason;

            // The plant fields travel as a JSON string inside the generic behavior save record.
            saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(data);
            return saveData;
        }

        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Order matters here. SetPlantTypeAndGrowthLevel resets sickness, the random growth
            // length and minutesGrowing, so the saved values are written after it.
            PlantBehaviorSaveData data = (PlantBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(PlantBehaviorSaveData));
            if (data.cropAssetName != -1)
            {
                SetPlantTypeAndGrowthLevel((CropName)data.cropAssetName, data.growthLvl);
            }

            minutesGrowing = data.minutesGrowing;
            randomizedGrowthLength = data.randomizedGrowthLength;
            if (data.sick)
            {
                MakeSick();
            }
            // MakeSick sets the timer to 0, so the saved timer is restored only after it.
            sickTimer = data.sickTimer;
            activeSeason = data.activeSeason;
            yield break;
        }

        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        /// <summary>
        /// Used for new plants that are not loaded from a save, so the first sprite matches the
        /// current season.
        /// </summary>
        public void InitData()
        {
            activeSeason = WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime());
        }

        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            VegetationManager.instance.RegisterPlant(this);
            RefreshSprite();

            Vector3Int pos = parent.GetPosInGrid();
            // A crop loaded fully grown and wild must be registered as spreading again, since
            // registration is not saved here.
            if (cropAsset != null && cropAsset.isWild && IsFullyGrown())
            {
                WorldManager.instance.RegisterSpreadingCrop(pos, cropAsset.cropName);
            }

            // OnDestroy removes this listener.
            BuildManager.instance.useVegetationWindShaderEvent.AddListener(SetMaterialsBySettings);
            yield break;
        }

        public Structure GetParent()
        {
            return parent;
        }

        /// <summary>
        /// Assigns a crop and restarts its growth cycle. Any sickness is cleared, and a random
        /// 0–199 extra minutes per level is drawn. Only farmed crops are reported to the weather
        /// manager. The zone tracker and cropSpawnedEvent are told, and the sprite is redrawn.
        /// </summary>
        public void SetPlantTypeAndGrowthLevel(CropName cropName, int growthLvl = 0)
        {
            BuildManager.instance.cropsLibrary.TryGetValue(cropName, out cropAsset);
            if (cropAsset != null)
            {
                if (!cropAsset.isWild)
                {
                    WeatherManager.instance.OnCropAdded(parent);
                }

                SetMaterialsBySettings();
                sick = false;
                sickTimer = 0;
                cropSpriteRenderer.color = Color.white;
                randomizedGrowthLength = UnityEngine.Random.Range(0, 200);
                // The requested level is capped at the crop's maximum. For example, asking for 10
                // on a crop with max 4 gives 4.
                this.growthLvl = Mathf.Min(growthLvl, cropAsset.maxGrowthLvl);
                minutesGrowing = 0;

                UpdateZoneTracker(UpdateTrackerType.Added, cropName);

                WorldManager.instance.cropSpawnedEvent.Invoke(parent);

                RefreshSprite();
                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        /// <summary>
        /// Resets the plant behaviour to its default zero value, bypassing validation checks
        /// </summary>
        public void ResetPlantToZeroLevel()
        {
            // Keeps the crop asset and does not touch the zone tracker or world events. Only
            // growth, timers and sickness start over. The sick wild-crop branch of
            // OnMinuteTickAction uses this as hibernation.
            if (cropAsset != null)
            {
                sick = false;
                sickTimer = 0;
                cropSpriteRenderer.color = Color.white;
                randomizedGrowthLength = UnityEngine.Random.Range(0, 200);
                growthLvl = 0;
                minutesGrowing = 0;
                RefreshSprite();
                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        /// <summary>
        /// Chooses the sprite index, the sorting order (drawn with ground crops or with objects)
        /// and the collider for the current crop. With no crop, only the collider is cleared.
        /// </summary>
        public void RefreshSprite()
        {
            if (cropAsset == null)
            {
                parent.SetColliderSize(null);
                return;
            }

            if (cropSpriteRenderer == null)
            {
                return;
            }

            //SortingLayer for being able to be picked under or above player
            if (growthLvl <= cropAsset.groundSortingLayerLvl)
            {
                cropSpriteRenderer.sortingOrder = (int)ContentLayerOrder.GroundCrop;
            }
            else
            {
                cropSpriteRenderer.sortingOrder = (int)ContentLayerOrder.ObjectsAndNPC;
            }

            //Update Viewable
            int lvl;
            if (cropAsset.changesOnSeason)
            {
                uint activeSeasonWeather = activeSeason;
                // In the tropics the fourth season reuses the first season's sprites.
                if (WeatherManager.instance.activeClimate.templateName == ClimateTemplateName.Tropics && activeSeasonWeather == 3)
                {
                    activeSeasonWeather = 0;
                }
                // Seasonal crops keep one block of maxGrowthLvl + 1 sprites per season. Example:
                // max 3, season 2, level 1 gives 2 × 4 + 1 = 9.
                lvl = (int)activeSeasonWeather * (cropAsset.maxGrowthLvl + 1) + growthLvl;
            }
            else
            {
                lvl = growthLvl;
            }

            // When ignored, the structure's collider is cleared instead of being sized to the crop
            // sprite.
            if (ignoreSpriteCollider)
            {
                parent.SetColliderSize(null);
            }
            else
            {
                parent.SetColliderSize(cropAsset.sprites[lvl]);
            }
            cropSpriteRenderer.sprite = cropAsset.sprites[lvl];

            // for shadows
            if (cropAsset != null && cropAsset.shadowSprites!= null && cropAsset.shadowSprites.Length > growthLvl)
            {
                // Shadows are indexed by growth level only, not by the seasonal index.
                cropShadowSpriteRenderer.sprite = cropAsset.shadowSprites[growthLvl];
            }
        }

        /// <summary>
        /// Handles one minute tick. A sick crop only advances toward death or hibernation and
        /// returns early. Otherwise the crop may fall sick, grows if outdoors (or allowed inside),
        /// and may switch its season sprite. The sprite is redrawn only on change, while the UI
        /// text is refreshed every tick the structure is highlighted.
        /// </summary>
        public void OnMinuteTickAction(uint minutes, uint minutesPassed)
        {
            bool refresh = false;
            // A crop is assigned
            if (cropAsset != null)
            {
                SoilQualityData soilQualityData = WeatherManager.instance.soilQualityData;
                float soilQuality = WeatherManager.instance.GetSoilQualityAtPos(parent.GetPosInGrid());

                // Soil quality 0.5 gives normal speed, 1.0 double speed, and 0 stops growth.
                float cropTimeMultiplier = soilQuality * 2;
                int timeToLvlUpInMinutes = (int)cropAsset.GetGrowingTimeInMinutesPerLevel();
                // Seasons are bit flags, so the crop is in season when the current season's bit is
                // set among its plantable seasons.
                bool cropPlantedInValidSeason = (cropAsset.GetPlantableSeasons() & GameManager.instance.GetCurrentSeasonName()) != 0;

                #region Sick
                if (sick)
                {
                    // This return and the ones below skip the sprite and UI refresh at the end of
                    // the method.
                    sickTimer += (int)minutesPassed;
                    if (cropAsset.isWild)
                    {
                        if (sickTimer > (WorldManager.instance.terrainGenerationData.daysToHibernateAfterSick * 24 * 60))// sick to hibernariton
                        {
                            ResetPlantToZeroLevel();
                            return;
                        }
                    }
                    else
                    {
                        // Farmed crops die after more than 1500 sick minutes.
                        if (sickTimer > 1500)
                        {
                            RemovePlant();// sick to death
                        }
                    }
                    return;
                }
                #endregion

                #region Change to Sick
                if (!cropAsset.isWild)
                {
                    // Plant out of season
                    if (!cropPlantedInValidSeason)
                    {
                        // Uses a per-minute chance p = 1/averageMinutes, with the average lerped
                        // from worst to best soil. The chance of staying healthy over n minutes is
                        // (1 − p)^n. Example: average 2000 minutes and 10 minutes passed gives
                        // about 0.995, so roughly a 0.5% chance of falling sick this tick.
                        float averageMinutesToDie = Mathf.Lerp(soilQualityData.averageDaysToDieDuringWinterWorstQuality * 24 * 60, soilQualityData.averageDaysToDieDuringWinterBestQuality * 24 * 60, soilQuality);
                        float percentageMinuteChance = 1f / averageMinutesToDie;
                        float percentageMinutePassed = Mathf.Pow(1 - percentageMinuteChance, minutesPassed);
                        if (UnityEngine.Random.value >= percentageMinutePassed)
                        {
                            MakeSick();
                        }
                    }
                    // Plant in season
                    else
                    {
                        // In season, the per-minute chance comes from the soil-quality curve,
                        // scaled by the soil difficulty option and by the crop's growing time.
                        float percentageTickChance = soilQualityData.percentageCropDeathByQuality.Evaluate(soilQuality) * GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.SoilImpact) * 1f / (timeToLvlUpInMinutes * cropAsset.maxGrowthLvl);
                        float percentageMinutePassed = Mathf.Pow(1 - percentageTickChance, minutesPassed);
                        if (UnityEngine.Random.value >= percentageMinutePassed)
                        {
                            MakeSick();
                        }
                    }
                }
                else if (!cropPlantedInValidSeason && growthLvl != 0)// only wild plants grown to above 0 grow level will die out of season
                {
                    // Wild Plants out of season
                    int timeToWhitherInMinutes = WorldManager.instance.terrainGenerationData.averageDaysToBecomeSickForHibernationOutOfSeason * 24 * 60;
                    // Wild crops at level 0 skip this branch, so seedlings can wait out the
                    // season.
                    float percentageTickChance = (1f / timeToWhitherInMinutes);
                    float percentageMinutePassed = Mathf.Pow(1 - percentageTickChance, minutesPassed);
                    if (UnityEngine.Random.value >= percentageMinutePassed)
                    {
                        MakeSick();
                    }
                }
                #endregion

                Vector3Int pos = parent.GetPosInGrid();
                // A roof on the tile blocks growth unless the crop can grow inside.
                Roof roof = WorldManager.instance.mapData[pos.x, pos.y].roof;

                // Grow Plants
                if (growthLvl >= 0 && growthLvl < cropAsset.maxGrowthLvl && !sick && (cropAsset.canGrowInside || roof == null)) // Plants that can grow inside don't need to be outside the structures
                {
                    #region Lvl up
                    if (cropPlantedInValidSeason)
                    {
                        // Growth minutes are scaled by soil quality. Out of season, farmed crops
                        // grow at half that rate and wild crops do not grow.
                        minutesGrowing += minutesPassed * cropTimeMultiplier;
                    } 
                    else
                    {
                        if (!cropAsset.isWild)
                        {
                            minutesGrowing += minutesPassed * 0.5f * cropTimeMultiplier; // out of season growth is 50% slower than the in season growth
                        }
                        // do nothing for wild plants out of season
                    }


                    // if we've reached our goal in minutes, level up
                    if (minutesGrowing > timeToLvlUpInMinutes + randomizedGrowthLength)
                    {
                        growthLvl++;
                        refresh = true;
                        // The modulo keeps the overflow for the next level. Example: threshold 700
                        // and 720 minutes gives one level up with 20 minutes left. Only one level
                        // is gained per tick, even if the overflow is larger than a level.
                        minutesGrowing = minutesGrowing % (timeToLvlUpInMinutes + randomizedGrowthLength); 

                        // Wild crops start spreading from the moment they reach full growth.
                        if (cropAsset.isWild && IsFullyGrown())
                        {
                            WorldManager.instance.RegisterSpreadingCrop(pos, cropAsset.cropName);
                        }
                    }
                    #endregion
                }

                // Seasonal Change
                if (cropAsset.changesOnSeason && !sick)
                {
                    // Season progress is a fraction from 0 to 1 of the current season.
                    float lastDayPercentage = WorldTime.GetSeasonProgress(GameManager.instance.GetWorldTime());
                    uint activeSeasonThisTick = WorldTime.GetSeasonOfYearIndex(GameManager.instance.GetWorldTime());

                    if (lastDayPercentage >= 0.90f)// if the season has more than 90% of its time elapsed
                    {
                        // The per-minute chance is 5 / (144 × season length in days). With 12-day
                        // seasons that is 5/1728, about 0.29% per minute. It applies only in the
                        // last 10% of the season.
                        float chanceForSeasonCheckSpringIgnoreBasedOnDays = 5f / (12 * 12f * WorldTime.GetSeasonLengthInDays()); // 12 per day, 12 days, 5% chance at max to awake
                        float percentageMinutePassedSpringIgnore = Mathf.Pow(1 - chanceForSeasonCheckSpringIgnoreBasedOnDays, minutesPassed);
                        if (UnityEngine.Random.value >= percentageMinutePassedSpringIgnore)
                        {
                            activeSeason = (activeSeasonThisTick + 1) % 4; // set active season data to upcoming season for previoy season end sprites visualization
                            refresh = true;
                        }
                    }
                    else if (activeSeason != activeSeasonThisTick)// otherwise, if the seasons differ, switch to the current one
                    {
                        // Outside the last tenth of a season, the sprite catches up to the real
                        // season whenever it differs, including after an early switch.
                        activeSeason = activeSeasonThisTick;
                        refresh = true;
                    }
                }
            } 
            if (refresh)
            {
                RefreshSprite();
            }
            if (parent.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }
        }

        /// <summary>
        /// Calling this again does nothing, so the timer restarts only when the crop first falls
        /// sick. The dark tint marks sickness until the crop is reset, replaced or removed.
        /// </summary>
        public void MakeSick()
        {
            if (!sick)
            {
                sick = true;
                sickTimer = 0;
                cropSpriteRenderer.color = new Color32(55, 40, 40, 255);
                if (parent.IsHighlighted())
                {
                    UIManager.instance.RefreshSelectedItemDetailText();
                }
            }
        }

        public bool IsSick()
        {
            // A leftover sick flag does not count without a crop.
            if (cropAsset == null)
            {
                return false;
            }
            return sick;
        }

        /// <summary>
        /// Only a healthy crop at exactly its maximum level can be harvested.
        /// </summary>
        public bool CanBeHarvested()
        {
            if (sick)
            {
                return false;
            }

            if (cropAsset == null)
            {
                return false;
            }

            return growthLvl == cropAsset.maxGrowthLvl;
        }

        public float GetPercentageGrowthLevel()
        {
            if (cropAsset != null)
            {
                // Gives the growth level as a fraction of the maximum. For example, level 3 of 4
                // gives 0.75. With no crop it returns 0.
                return growthLvl / (float)cropAsset.maxGrowthLvl;
            }

            return 0;
        }

        /// <summary>
        /// This dereferences cropAsset, so callers check for a crop first.
        /// </summary>
        private bool IsFullyGrown()
        {
            return growthLvl == cropAsset.maxGrowthLvl;
        }

        public bool CanBePlanted()
        {
            return cropAsset == null;
        }

        /// <summary>
        /// Returns null when the crop cannot be harvested. Otherwise it returns the harvest
        /// recipe's outputs as resource name and amount pairs. Crops flagged removeAfterHarvest are
        /// cleared. Others drop one level with a fresh random delay, so they regrow from
        /// maxGrowthLvl − 1.
        /// </summary>
        public List<ResourceCostTuple> Harvest()
        {
            if (!CanBeHarvested())
            {
                return null;
            }

            if (cropAsset.isWild && IsFullyGrown())
            {
                Vector3Int pos = parent.GetPosInGrid();
                // A harvested crop is no longer fully grown, so it stops spreading.
                WorldManager.instance.UnregisterSpreadingCrop(pos, cropAsset.cropName);
            }

            List<ResourceCostTuple> resources = new List<ResourceCostTuple>();
            foreach (var resourceCost in cropAsset.harvestRecipe.production)
            {
                resources.Add(new ResourceCostTuple(resourceCost.first.resourceName, resourceCost.second));
            }

            if (cropAsset.removeAfterHarvest)
            {
                if (parent.GetStructureAsset().structureName != StructureName.WildPlant) //No family, because wild plants should not count or track, when harvested
                {
                    UpdateZoneTracker(UpdateTrackerType.Harvested, cropAsset.cropName);
                }

                // Told before the crop is cleared, as RemovePlant does: the soil reads the crop to give back its penalty.
                WorldManager.instance.cropRemovedEvent.Invoke(parent);
                growthLvl = 0;
                cropAsset = null;
                cropSpriteRenderer.sprite = null;
                cropShadowSpriteRenderer.sprite = null;
                WeatherManager.instance.OnCropRemoved(parent);
            }
            else
            {
                // Example: a max-4 crop goes back to 3 and needs one more level to be harvestable
                // again.
                growthLvl -= 1;
                randomizedGrowthLength = UnityEngine.Random.Range(0, 200);
                minutesGrowing = 0;
            }

            RefreshSprite();
            if (parent.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }
            return resources;
        }

        /// <summary>
        /// Clears the crop entirely, for example when a sick farmed crop dies. The spreading
        /// unregistration, removal event and zone tracker update read cropAsset, so they run before
        /// it is set to null.
        /// </summary>
        public void RemovePlant()
        {
            if (cropAsset == null)
            {
                return;
            }

            if (cropAsset.isWild && IsFullyGrown())
            {
                Vector3Int pos = parent.GetPosInGrid();
                WorldManager.instance.UnregisterSpreadingCrop(pos, cropAsset.cropName);
            }

            WorldManager.instance.cropRemovedEvent.Invoke(parent);
            UpdateZoneTracker(UpdateTrackerType.Removed, cropAsset.cropName);

            // The wild flag is captured first because cropAsset is cleared before the weather
            // manager call. Only farmed crops were announced to it in SetPlantTypeAndGrowthLevel.
            bool isCropWild = cropAsset.isWild;

            sick = false;
            sickTimer = 0;
            cropAsset = null;
            if (!isCropWild) 
            {
                WeatherManager.instance.OnCropRemoved(parent);
            }
            cropSpriteRenderer.color = Color.white;
            cropSpriteRenderer.sprite = null;
            growthLvl = 0;
            RefreshSprite();
            if (parent.IsHighlighted())
            {
                UIManager.instance.RefreshSelectedItemDetailText();
            }
        }

        /// <summary>
        /// Undoes what AfterLoadingFinished set up. Each manager is checked for null before use. A
        /// crop still present is announced as removed.
        /// </summary>
        public void OnDestroy()
        {
            if (GameManager.instance != null)
            {
                VegetationManager.instance.UnregisterPlant(this);
            }

            if (BuildManager.instance != null)
            {
                BuildManager.instance.useVegetationWindShaderEvent.RemoveListener(SetMaterialsBySettings);
            }

            if (WorldManager.instance != null)
            {
                Vector3Int pos = parent.GetPosInGrid();
                if (cropAsset != null && cropAsset.isWild && IsFullyGrown())
                {
                    WorldManager.instance.UnregisterSpreadingCrop(pos, cropAsset.cropName);
                }

                if (cropAsset != null)
                {
                    WorldManager.instance.cropRemovedEvent.Invoke(parent);
                }
            }
        }

        #region Getters/Setters

        public CropAsset GetCropAsset()
        {
            return this.cropAsset;
        }

        public void Occupy(AIAgent AIAgent) { }
        public void Leave(AIAgent AIAgent) { }
        public void OnAddedToFamily(ActiveOrganization activeOrganization) { }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone) { }

        #endregion

        #region EdibleAPI
        /// <summary>
        /// Animals eat only healthy crops past 70% growth. With max 4, level 3 (0.75) qualifies and
        /// level 2 (0.5) does not.
        /// </summary>
        public bool CanBeEatenByAnimals()
        {
            return GetPercentageGrowthLevel() > 0.7f && !IsSick();
        }
        #endregion

        #region Zone Stats API
        public enum UpdateTrackerType
        {
            Added,
            Removed,
            Harvested
        }
        /// <summary>
        /// Updates internal zone tracker of planted and harvested plants for better AI knowledge of available food
        /// </summary>
        /// <param name="type"></param>
        /// <param name="cropName"></param>
        public void UpdateZoneTracker(UpdateTrackerType type, CropName cropName)
        {
            // Only zones whose behavior implements ISoilPlantingZone are updated. Tiles with no
            // zone, or with other zone types, are left alone.
            Vector3Int pos = parent.GetPosInGrid();
            Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (zone != null)
            {
                ZoneBehavior soilPlantingZoneInterface = zone.GetZoneBehaviour();
                if (soilPlantingZoneInterface is ZoneBehaviors.ISoilPlantingZone planter)
                {
                    if (type == UpdateTrackerType.Added)
                    {
                        planter.AddPlantedCrop(cropName);
                    }
                    else if (type == UpdateTrackerType.Removed)
                    {
                        planter.RemovePlantedCrop(cropName);
                    }
                    else if (type == UpdateTrackerType.Harvested)
                    {
                        planter.HarvestPlantedCrop(cropName);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Uses the wind material only when the wind setting is on and the crop has a nonzero wind
        /// speed or amplitude. Otherwise, including when there is no crop, it uses the structure
        /// material. It runs both as the setting-change listener and when a crop is set.
        /// </summary>
        private void SetMaterialsBySettings()
        {
            if (BuildManager.instance.GetUseVegetationWindShader())
            {
                if (cropAsset == null || (cropAsset.windAmplitude == 0 && cropAsset.windSpeed == 0))
                {
                    cropSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
                }
                else
                {
                    cropSpriteRenderer.material = BuildManager.instance.GetPlantMaterialWithStats(cropAsset.windSpeed, cropAsset.windAmplitude);
                }
            } 
            else
            {
                cropSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
            }
        }
    }
}
