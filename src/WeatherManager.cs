/*
 * Runs the world's weather as a singleton component that owns a temperature module, a soil quality
 * module, three overlay sprite renderers and at most one weather effect. Awake only builds these
 * objects. AfterLoadingFinished seeds or restores module state, runs a warm-up simulation, sizes
 * the effect renderer to the world and subscribes to GameManager time ticks and WorldManager
 * construction events. Each minute tick adds elapsed time and runs one GPU simulation step per
 * whole interval passed. Each step gets a global temperature and soil gain worked out from climate
 * curves and the current effect. Day ticks roll a new effect, hour ticks start it, minute ticks
 * fade and end it, and second ticks animate it, including random wind gusts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeatherManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Property IDs are looked up once here. The effect material and global shader values are later
    /// set through these IDs instead of by string.
    /// </summary>
    private static readonly int MaterialRoofBitTextureID = Shader.PropertyToID("_roofBitTexture");
    private static readonly int MaterialUseBitTextureID = Shader.PropertyToID("_useBitTexture");
    private static readonly int MaterialActiveAlphaID = Shader.PropertyToID("_activeAlpha");
    private static readonly int MaterialEffectTexturePrimaryTimeID = Shader.PropertyToID("_EffectTexturePrimaryTime");
    private static readonly int MaterialEffectTextureSecondaryTimeID = Shader.PropertyToID("_EffectTextureSecondaryTime");
    private static readonly int MaterialEffectTextureRotationID = Shader.PropertyToID("_EffectTextureRotation");

    /// <summary>
    /// Assigned in Awake. InitNewGameData writes the climate through this reference.
    /// </summary>
    public static WeatherManager instance;

    [Header("General")]
    public Sprite whiteSquare;
    public WeatherData weatherData;
    public ClimateDefinition activeClimate;
    public bool displayWeatherEffects = true;

    [Header("Wind")]
    public float globalWindSpeed;

    [Header("Temperature")]
    public ComputeShader temperatureComputeShader;
    public Material temperatureMaterial;
    public UnityEngine.UI.Toggle temperatureToggle;
    public float globalTemperature;

    [Header("Soil Quality")]
    public ComputeShader soilQualityComputeShader;
    public Material soilQualityMaterial;
    public UnityEngine.UI.Toggle soilQualityToggle;
    public SoilQualityData soilQualityData;
    public float soilQualityGainPercentageByWeatherEffect;

    [Header("Weather Effects")]
    public Material weatherEffectMaterial;


    private TemperatureModule temperatureModule;
    private SoilQualityModule soilQualityModule;

    private SpriteRenderer weatherEffectRenderer;
    private SpriteRenderer soilQualityRenderer;
    private SpriteRenderer temperatureRenderer;

    /// <summary>
    /// Kept so the roof setting can be applied again after SetupWeatherEffectVisualAndSoundCue
    /// swaps the effect material.
    /// </summary>
    private bool displayRainOverRoof;

    //In-world-minutes until the last Simulation. Needed to make simulation consistent to runtime lengths.
    private int nonSimulatedMinutes; //Keep non-static since it would be messed up by scene-reloads.

    /// <summary>
    /// Null means no effect is scheduled. Non-null with isActive false means an effect is waiting
    /// for its startingHour. Active means it is fading, animating and affecting values.
    /// </summary>
    private ActiveWeatherEffect activeWeatherEffect;

    /// <summary>
    /// Both values are recomputed on every CalculateWeatherGlobalValues call and read through the
    /// getters near the end.
    /// </summary>
    private float deteriorationSpeed;
    private float deteriorationNoRoofSpeed;

    /// <summary>
    /// Holds SeasonName values in declaration order. The current season's index here selects the
    /// matching entry in a weather effect's seasonChances, so those lists must use the same order.
    /// </summary>
    private List<SeasonName> cachedSeasonNames;

    public bool GetDisplayWeatherEffects()
    {
        return displayWeatherEffects;
    }

    /// <summary>
    /// Needs Awake to have run first, because the renderer is created there.
    /// </summary>
    public void SetDisplayWeatherEffects(bool val)
    {
        displayWeatherEffects = val;
        weatherEffectRenderer.gameObject.SetActive(displayWeatherEffects);
    }

    private void Awake()
    {
        instance = this;

        //Create temperature renderer
        temperatureRenderer = new GameObject("Temperature Renderer").AddComponent<SpriteRenderer>();
        temperatureRenderer.sortingLayerName = "Content";
        // The temperature and soil overlays both sort at 25 on the Content layer, above the
        // weather effect at 23.
        temperatureRenderer.sortingOrder = 25;
        temperatureRenderer.material = temperatureMaterial;
        temperatureRenderer.sprite = whiteSquare;
        temperatureRenderer.gameObject.SetActive(false);

        //Create soil quality renderer
        soilQualityRenderer = new GameObject("Soil Quality Renderer").AddComponent<SpriteRenderer>();
        soilQualityRenderer.sortingLayerName = "Content";
        soilQualityRenderer.sortingOrder = 25;
        soilQualityRenderer.material = soilQualityMaterial;
        soilQualityRenderer.sprite = whiteSquare;
        soilQualityRenderer.gameObject.SetActive(false);

        //Create weather effect renderer
        weatherEffectRenderer = new GameObject("Weather Effect Renderer").AddComponent<SpriteRenderer>();
        weatherEffectRenderer.sortingLayerName = "Content";
        weatherEffectRenderer.sortingOrder = 23;
        weatherEffectRenderer.material = weatherEffectMaterial;
        weatherEffectRenderer.sprite = whiteSquare;
        weatherEffectRenderer.gameObject.SetActive(displayWeatherEffects);

        //Create Temperature and Soil modules
        temperatureModule = new TemperatureModule(temperatureComputeShader, temperatureRenderer, temperatureMaterial, weatherData);
        soilQualityModule = new SoilQualityModule(soilQualityComputeShader, soilQualityRenderer, soilQualityMaterial, soilQualityData);

        //Cache SeasonNames
        cachedSeasonNames = System.Enum.GetValues(typeof(SeasonName)).Cast<SeasonName>().ToList();
    }

    #region Saving/Loading

    /// <summary>
    /// The active effect is saved only when one exists. The climate is stored as the integer of its
    /// template name, which LoadSaveData turns back into a ClimateTemplateName key.
    /// </summary>
    public ISerializableItem Serialize()
    {
        WeatherManagerSaveData saveData = new WeatherManagerSaveData();
        saveData.previousMinutes = nonSimulatedMinutes;
        saveData.temperatureModuleSaveData = (TemperatureModuleSaveData)temperatureModule.Serialize();
        saveData.soilQualityModuleSaveData = (SoilQualityModuleSaveData)soilQualityModule.Serialize();

        if (activeWeatherEffect != null)
        {
            saveData.activeWeatherEffectSaveData = (ActiveWeatherEffectSaveData)activeWeatherEffect.Serialize();
        }

        saveData.climateType = (int)activeClimate.templateName;
        return saveData;
    }


    /// <summary>
    /// Loading runs in two steps split by yields. Nested loaders are advanced with a single
    /// MoveNext each, so only their code before their first yield runs here.
    /// </summary>
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        WeatherManagerSaveData saveDataT = saveData as WeatherManagerSaveData;
        // Save data of another type, or null, ends the coroutine without changing anything.
        if (saveDataT == null) { yield break; }

        activeClimate = WorldManager.instance.climateTemplates[(ClimateTemplateName)saveDataT.climateType];    
        nonSimulatedMinutes = saveDataT.previousMinutes;
        if (saveDataT.activeWeatherEffectSaveData != null)
        {
            // A fresh effect object is created here because BindSaveData later calls into
            // activeWeatherEffect whenever the save contains effect data.
            activeWeatherEffect = new ActiveWeatherEffect();
            activeWeatherEffect.LoadSaveData(saveDataT.activeWeatherEffectSaveData).MoveNext();
        }

        yield return 0;

        temperatureModule.LoadSaveData(saveDataT.temperatureModuleSaveData).MoveNext();
        soilQualityModule.LoadSaveData(saveDataT.soilQualityModuleSaveData).MoveNext();
        yield return 0;
    }

    /// <summary>
    /// Second pass, mirroring LoadSaveData: the effect is bound first, then the two modules after a
    /// yield.
    /// </summary>
    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        WeatherManagerSaveData saveDataT = saveData as WeatherManagerSaveData;
        if (saveDataT == null) { yield break; }

        if (saveDataT.activeWeatherEffectSaveData != null)
        {
            activeWeatherEffect.BindSaveData(saveDataT.activeWeatherEffectSaveData).MoveNext();
        }    

        yield return 0;

        temperatureModule.BindSaveData(saveDataT.temperatureModuleSaveData).MoveNext();
        soilQualityModule.BindSaveData(saveDataT.soilQualityModuleSaveData).MoveNext();
        yield return 0;
    }

    //Called after all Save Data is loaded and bound in Saveable objects.
    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        // Saved module state is finished before the null check below decides whether fresh
        // initialisation is needed.
        temperatureModule.AfterLoadingFinished().MoveNext();
        soilQualityModule.AfterLoadingFinished().MoveNext();

        if (activeWeatherEffect != null)
        {
            activeWeatherEffect.AfterLoadingFinished().MoveNext();
            if (activeWeatherEffect.isActive)
            {
                // A restored effect may already be marked active. StartActiveWeatherEffect skips
                // such effects, so material, sound and the saved alpha are applied here directly.
                SetupWeatherEffectVisualAndSoundCue(true);
                weatherEffectRenderer.material.SetFloat(MaterialActiveAlphaID, activeWeatherEffect.currentAlpha);
            }
        }

        //Initialize temperature and soil quality if unitialized, meaning there was no Saved Data loaded.
        bool temperatureAndSoilInitialized = false;
        // A null temperature array means no save data was loaded. In that case both modules are
        // seeded, temperature from the current globalTemperature.
        if (temperatureModule.currentTemperature == null)
        {
            temperatureModule.InitializeTemperature(globalTemperature);
            soilQualityModule.InitializeSoilQuality();
            temperatureAndSoilInitialized = true;
        }
        // Compute buffers are created on both paths, after the CPU-side state exists.
        temperatureModule.InitializeComputeBuffers();
        soilQualityModule.InitializeComputeBuffers();

        if (temperatureAndSoilInitialized)
        {
            //Create Presimulation buffer
            for (int i = 0; i < 59; i++)
            {
                CalculateWeatherGlobalValues((i - 59));
                temperatureModule.SimulateGPU(globalTemperature);
                soilQualityModule.SimulateGPU(soilQualityGainPercentageByWeatherEffect);
            }
        }
        // One step runs on every path, so globalTemperature and the GPU state match the current
        // time before any tick arrives.
        CalculateWeatherGlobalValues(0);
        temperatureModule.SimulateGPU(globalTemperature);
        soilQualityModule.SimulateGPU(soilQualityGainPercentageByWeatherEffect);

        SetDisplayWeatherEffectOverRoof(BuildManager.instance.roofVisibilityState == RoofVisibilityState.All); //Needed in case a game is loaded
        // The roof texture comes from BuildManager and is set on the renderer's current material.
        UpdateWeatherEffectMaterialRoofBitTexture();

        //Update weather effect target texture size
        int worldColumns = WorldManager.instance.worldColumns;
        int worldRows = WorldManager.instance.worldRows;
        Transform trans = weatherEffectRenderer.transform;
        // Centred at half the world size and scaled to it. For example, 100 columns by 80 rows
        // gives position (50, 40, 1) and scale (100, 80, 1).
        trans.localPosition = new Vector3(worldColumns * 0.5f, worldRows * 0.5f, 1);
        trans.localScale = new Vector3(worldColumns, worldRows, 1);

        //Subscribe to time events
        GameManager.instance.onSecondsTick.AddListener(WeatherEffectsOnSecondsTick);
        // Ticks are subscribed here rather than in Awake, so they reach this manager only after
        // modules and compute buffers are ready.
        GameManager.instance.onMinuteTick.AddListener(WeatherEffectsOnMinuteTick);
        GameManager.instance.onMinuteTick.AddListener(SimulationOnMinuteTick); //Subscribe after other subscriptions are done to consume all deltatime. Important for less frequent simulation
        GameManager.instance.onDayTick.AddListener(WeatherEffectsOnDayTick);
        GameManager.instance.onHourTick.AddListener(WeatherEffectsOnHourTick);

        //Subscribe to construction related events
        WorldManager.instance.targetConstructedEvent.AddListener(OnStructureBuilt);
        WorldManager.instance.targetHasBeenRemoved.AddListener(OnStructureDestroyed);

        yield return 0;
    }
    #endregion

    public void InitNewGameData()
    {
        // Picks the climate from the last game config's preset. It goes through the static
        // instance, not this.
        instance.activeClimate = WorldManager.instance.climateTemplates[LoadingManager.instance.lastGameConfig.climatePreset];
    }

    private void OnStructureBuilt(IAITargetable target)
    {
        temperatureModule.OnStructureBuilt(target);
    }

    private void OnStructureDestroyed(IAITargetable target)
    {
        temperatureModule.OnStructureDestroyed(target);
    }

    #region Deteriorable Temperature Change

    /// <summary>
    /// Temperature protection is owned by the temperature module. This only forwards.
    /// </summary>
    public void UpdateProtectionPercentageByDeterioriation(IDeteriorable deteriorable, DamageLevel oldLevel, DamageLevel newLevel)
    {
        temperatureModule.UpdateProtectionPercentageByDeterioriation(deteriorable, oldLevel, newLevel);
    }

    #endregion

    #region Soil Quality

    /// <summary>
    /// Crop and terrain changes and the soil quality queries below all go to the soil module.
    /// </summary>
    public void OnCropAdded(IAITargetable target)
    {
        soilQualityModule.OnCropAdded(target);
    }

    public void OnCropRemoved(IAITargetable target)
    {
        soilQualityModule.OnCropRemoved(target);
    }

    public void OnTerrainTypeChange(Vector3Int pos, TerrainTypeName oldTerrain, TerrainTypeName newTerrain)
    {
        soilQualityModule.OnTerrainTypeChange(pos, oldTerrain, newTerrain);
    }

    public float GetTerrainTypeSoilQuality(TerrainTypeName terrainType)
    {
        return soilQualityModule.GetTerrainTypeSoilQuality(terrainType);
    }

    public float GetSoilQualityAtPos(Vector3Int pos)
    {
        return soilQualityModule.GetSoilQualityAtPos(pos);
    }
    #endregion

    /// <summary>
    /// Reads the module's CPU-side values, which change only when SimulationOnMinuteTick calls
    /// ReadBack.
    /// </summary>
    public float GetTemperatureAtPosition(Vector3Int pos)
    {
        return temperatureModule.GetTemperatureAtPosition(pos);
    }

    private void SimulationOnMinuteTick(uint minute, uint deltaMinutes)
    {
        // Example with minutesBetweenSimulations = 10: a stored 7 plus a delta of 25 gives 32.
        // That runs three steps with remainders 22, 12 and 2, leaving 2 for next time.
        nonSimulatedMinutes += (int)deltaMinutes;
        if (nonSimulatedMinutes >= weatherData.minutesBetweenSimulations)
        {
            // Each step passes the minutes still left after it, so the last step of a batch uses
            // the offset closest to now.
            while (nonSimulatedMinutes >= weatherData.minutesBetweenSimulations)
            {
                nonSimulatedMinutes -= weatherData.minutesBetweenSimulations;

                CalculateWeatherGlobalValues(nonSimulatedMinutes); //We deduct the anyway unsimulated minutes. For continuous animation we want to return the correct state for the current time, 
                                                                   //not the one the next simulation would return
                temperatureModule.SimulateGPU(globalTemperature);
                soilQualityModule.SimulateGPU(soilQualityGainPercentageByWeatherEffect);
            }

            //Get Data from GPU to CPU so it can be used in Game
            temperatureModule.ReadBack();
            // Read back once per batch, and only when at least one step ran.
            soilQualityModule.ReadBack();
        }
    }

    /// <summary>
    /// Sets the global temperature, wind, deterioration speeds and soil gain for one simulation
    /// step. Only the day/night blend depends on deductedMinutes; year progress always uses the
    /// current world time.
    /// </summary>
    private void CalculateWeatherGlobalValues(int deductedMinutes)
    {
        uint currentTimeInMinutes = GameManager.instance.GetWorldTime();

        uint currentHourOfDay = WorldTime.GetHourOfDay(currentTimeInMinutes);
        // The hour is a whole number. For example, hour 14 with 30 deducted minutes reads the
        // curve at 13.5, while minutes inside the current hour are ignored.
        float dayTimeBlendValue = activeClimate.dayNightChangeByHour.Evaluate(currentHourOfDay - deductedMinutes / 60.0f);

        float currentYearProgress = WorldTime.GetYearProgress(currentTimeInMinutes);
        float dayTemperatureBySeason = activeClimate.dayTemperatureBySeason.Evaluate(currentYearProgress);
        float currentTemperature = Mathf.Lerp(activeClimate.nightTemperatureBySeason.Evaluate(currentYearProgress), dayTemperatureBySeason, dayTimeBlendValue);
        // The effect's temperature change scales with its fade alpha. With night 5, day 15 and
        // blend 0.5 the base is 10; alpha 0.5 with a change of -4 adds -2, giving 8.
        float weatherEffectTempChangeValue = activeWeatherEffect != null ? activeWeatherEffect.currentAlpha * weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].globalTemperatureChange : 0.0f;
        globalTemperature = currentTemperature + weatherEffectTempChangeValue;

        float dayWindSpeed = weatherData.dayWindBySeason.Evaluate(currentYearProgress);
        float nightWindSpeed = weatherData.nightWindBySeason.Evaluate(currentYearProgress);
        globalWindSpeed = Mathf.Lerp(nightWindSpeed, dayWindSpeed, dayTimeBlendValue);

        deteriorationSpeed = GameManager.instance.gameSettings.deterioriationPerMinute;
        // The effect's multiplier beyond 1 scales with alpha. With a multiplier of 3 and alpha
        // 0.5, weatherMultiplier is 1, so roofless deterioration is twice the base speed.
        float weatherMultiplier = activeWeatherEffect != null ? activeWeatherEffect.currentAlpha * (weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].deteriorationMultiplier - 1.0f) : 0.0f;
        deteriorationNoRoofSpeed = deteriorationSpeed * (1.0f + weatherMultiplier);

        // No effect means zero soil gain from weather.
        soilQualityGainPercentageByWeatherEffect = activeWeatherEffect != null ? activeWeatherEffect.currentAlpha * weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].soilQualityGainPercentage : 0.0f;
    }

    #region Temperature Overlay
    /// <summary>
    /// Only the toggle state changes here. Showing or hiding the renderer is done by
    /// SetTemperatureOverlay.
    /// </summary>
    public void ToggleTemperature()
    {
        temperatureToggle.isOn = !temperatureToggle.isOn;
    }
    public void SetTemperatureOverlay(bool val)
    {
        temperatureToggle.isOn = val;
        temperatureRenderer.gameObject.SetActive(val);
    }
    #endregion

    #region SoilQuality Overlay
    /// <summary>
    /// As with temperature, only the toggle flips here, and SetSoilQualityOverlay switches the
    /// renderer.
    /// </summary>
    public void ToggleSoilQuality()
    {
        soilQualityToggle.isOn = !soilQualityToggle.isOn;
    }
    public void SetSoilQualityOverlay(bool val)
    {
        soilQualityToggle.isOn = val;
        soilQualityRenderer.gameObject.SetActive(val);
    }
    #endregion

    #region Weather Effects
    /// <summary>
    /// The flag goes to the renderer's current material, so it must be set again whenever that
    /// material is replaced.
    /// </summary>
    public void SetDisplayWeatherEffectOverRoof(bool val)
    {
        displayRainOverRoof = val;
        if (val)
        {
            weatherEffectRenderer.material.SetInt(MaterialUseBitTextureID, 0);
        }
        else
        {
            weatherEffectRenderer.material.SetInt(MaterialUseBitTextureID, 1);
        }
    }

    /// <summary>
    /// True only once a scheduled effect has started, not while it waits for its hour.
    /// </summary>
    public bool HasActiveWeatherEffect()
    {
        return activeWeatherEffect != null && activeWeatherEffect.isActive;
    }

    /// <summary>
    /// Rolls only when no effect is scheduled or running. It rolls once per tick, whatever
    /// deltaDays is.
    /// </summary>
    private void WeatherEffectsOnDayTick(uint day, uint deltaDays)
    {
        //Generate new random weather
        if (activeWeatherEffect == null)
        {
            //Roll if new weatherEffect should be rolled
            for (int i = 0; i < weatherData.weatherEffects.Count; i++) //From all types randomly check
            {
                // Effects are tried in list order and the first success wins. Chances 0.2 and 0.5
                // give the first effect 20% of days and the second 0.8 × 0.5 = 40%.
                WeatherEffect wT = weatherData.weatherEffects[i];

                //Tropics doesn't have certain weather effects
                if (wT.availableInTropicalClimate || activeClimate.templateName != ClimateTemplateName.Tropics)
                {
                    // The chance entry is picked by the current season's position in
                    // cachedSeasonNames.
                    float seasonChance = wT.seasonChances[cachedSeasonNames.IndexOf(GameManager.instance.GetCurrentSeasonName())].chance;
                    float chance = Random.Range(0.0f, 1.0f);
                    if (chance < seasonChance)
                    {
                        SetNewActiveWeatherEffect(i);
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Replaces any existing effect object outright. The new effect is only scheduled unless its
    /// starting hour equals the current hour.
    /// </summary>
    public void SetNewActiveWeatherEffect(int weatherEffectTypeIndex, bool startImmediately = false)
    {
        ActiveWeatherEffect awe = new ActiveWeatherEffect();
        WeatherEffect we = weatherData.weatherEffects[weatherEffectTypeIndex];


        awe.weatherEffectTypeIndex = weatherEffectTypeIndex;

        uint currentHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (startImmediately)
        {
            awe.startingHour = (int)currentHour;
        }
        else
        {
            // The integer Random.Range excludes its upper bound. Hour 22 with range 6 and a roll
            // of 4 gives 26 % 24 = 2. A roll of 0 starts the effect now.
            awe.startingHour = ((int)currentHour + Random.Range(0, activeClimate.weatherEffectStartingHourRange)) % 24;
        }

        //Calculate length
        Vector2Int minMaxLengthInHours = we.minMaxWeatherEffectLengthInHours;
        // Draws uniformly between the squared bounds, so longer lengths are likelier. The square
        // root is cut to whole hours before times 60. With 2 to 6 hours, a draw of 20 gives 4.47,
        // then 4, then 240 minutes.
        awe.lengthInMinutes = (int)Mathf.Sqrt(Random.Range(Mathf.Pow(minMaxLengthInHours.x, 2.0f), Mathf.Pow(minMaxLengthInHours.y, 2.0f))) * 60;

        activeWeatherEffect = awe;

        //in case weather effect should start immediately
        if (awe.startingHour == currentHour)
        {
            // Reached both when startImmediately is set and when the random start lands on the
            // current hour.
            StartActiveWeatherEffect();
        }
    }

    private void StartActiveWeatherEffect()
    {
        //Start active weather effect
        if (activeWeatherEffect != null && !activeWeatherEffect.isActive)
        {
            // The guard above keeps an effect from being started twice. Marking it active first
            // makes the second and minute handlers begin processing it.
            activeWeatherEffect.isActive = true;

            //Set weather effect visual and ambient sound queue
            SetupWeatherEffectVisualAndSoundCue();

            //Randomize rotation
            Vector2 minMaxRotation = weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].minMaxRotation;
            // The sign is a random ±1 and the size is a random point between min and max. With 10
            // to 30, t = 0.5 and sign -1, the rotation is -20.
            activeWeatherEffect.rotation = (Random.Range(0, 2) * 2 - 1) * Mathf.Lerp(minMaxRotation.x, minMaxRotation.y, Random.Range(0.0f, 1.0f));
            // Alpha starts at 0, so the effect fades in from invisible as the minute tick raises
            // currentAlpha.
            weatherEffectRenderer.material.SetFloat(MaterialActiveAlphaID, 0.0f);
            weatherEffectRenderer.material.SetFloat(MaterialEffectTextureRotationID, activeWeatherEffect.rotation);
        }
    }

    /// <summary>
    /// Plays the effect's ambient clip and puts its material on the renderer.
    /// </summary>
    private void SetupWeatherEffectVisualAndSoundCue(bool fromLoaded = false)
    {
        //Set Ambient
        SoundManager.instance.ambientSoundGroup.PlayClip(weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].ambient, null, 0.0001f, 2, false, false, true, 1.0f, true, 1.0f);

        //Set Visual
        weatherEffectRenderer.material = weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].weatherEffectMaterial;
        // The new material has none of the previous settings, so the roof texture and the
        // over-roof flag are applied again.
        UpdateWeatherEffectMaterialRoofBitTexture();
        SetDisplayWeatherEffectOverRoof(displayRainOverRoof); //Needed after changing materials    
    }

    private void UpdateWeatherEffectMaterialRoofBitTexture()
    {
        weatherEffectRenderer.material.SetTexture(MaterialRoofBitTextureID, BuildManager.instance.GetRoofBitTexture());
    }

    private void WeatherEffectsOnHourTick(uint hour, uint deltaHours)
    {
        if (activeWeatherEffect != null && !activeWeatherEffect.isActive)
        {
            // Effects start only on hour ticks, so a scheduled effect waits until the hour handler
            // finds that its startingHour was passed.
            if (WorldTime.HourWasPassed(hour, deltaHours, (uint)activeWeatherEffect.startingHour))
            {
                StartActiveWeatherEffect();
            }
        }
    }

    private void WeatherEffectsOnSecondsTick(uint second, uint deltaSeconds)
    {
        if (activeWeatherEffect != null && activeWeatherEffect.isActive)
        {
            // Stays 1 unless a gust is running, so normal animation speed is the effect's own
            // visual speed.
            float animatedTimeMultiplier = 1.0f;

            //Calculate animated rotation burst if a wind gust is active
            if (activeWeatherEffect.animatedBurstActive)
            {
                activeWeatherEffect.burstAnimatedTimeSeconds += deltaSeconds;

                float burstAlpha = 1.0f;
                // The gust fades in over the fade time, holds, then fades out. With a 120 s fade
                // and a 600 s gust, alpha is 0.5 at 60 s, 1 at 300 s, and 0.5 at 540 s.
                if (activeWeatherEffect.burstAnimatedTimeSeconds < (weatherData.weatherEffectsBurstFadeInOutMinutes * 60u))
                {
                    burstAlpha = activeWeatherEffect.burstAnimatedTimeSeconds / (weatherData.weatherEffectsBurstFadeInOutMinutes * 60u);
                }
                else if (activeWeatherEffect.animatedBurstLengthSeconds - activeWeatherEffect.burstAnimatedTimeSeconds < (weatherData.weatherEffectsBurstFadeInOutMinutes * 60u))
                {
                    burstAlpha = (activeWeatherEffect.animatedBurstLengthSeconds - activeWeatherEffect.burstAnimatedTimeSeconds) / (weatherData.weatherEffectsBurstFadeInOutMinutes * 60u);
                }

                //Clamp to ensure values are within [0.0, 1.0]
                burstAlpha = Mathf.Clamp01(burstAlpha);

                //Apply burst visual effect
                float gustyRotation = Mathf.Lerp(activeWeatherEffect.rotation, activeWeatherEffect.burstAnimatedRotation, burstAlpha);
                // Rotation blends from the effect's base rotation toward the gust rotation as
                // burstAlpha rises.
                weatherEffectRenderer.material.SetFloat(MaterialEffectTextureRotationID, gustyRotation);
                animatedTimeMultiplier = Mathf.Lerp(1.0f, activeWeatherEffect.animatedBurstMagnitude, burstAlpha);

                //End animated burst if passed
                if (activeWeatherEffect.burstAnimatedTimeSeconds >= activeWeatherEffect.animatedBurstLengthSeconds)
                {
                    // The values of this last tick stay on the material. The next tick without a
                    // gust resets the multiplier to 1 but leaves the rotation unchanged.
                    activeWeatherEffect.animatedBurstActive = false;
                }
            }

            WeatherEffect wE = weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex];

            // Animated times only grow. Gusts speed them up by up to animatedBurstMagnitude.
            activeWeatherEffect.animatedTimePrimary += wE.primaryVisualSpeed * animatedTimeMultiplier * deltaSeconds;
            activeWeatherEffect.animatedTimeSecondary += wE.secondaryVisualSpeed * animatedTimeMultiplier * deltaSeconds;

            // Set as global shader values, divided by 3600 to turn the accumulated seconds into
            // hours.
            Shader.SetGlobalFloat(MaterialEffectTexturePrimaryTimeID, activeWeatherEffect.animatedTimePrimary / 3600);
            Shader.SetGlobalFloat(MaterialEffectTextureSecondaryTimeID, activeWeatherEffect.animatedTimeSecondary / 3600);
        }
    }

    private void WeatherEffectsOnMinuteTick(uint minute, uint deltaMinutes)
    {
        if (activeWeatherEffect != null && activeWeatherEffect.isActive)
        {
            // Handles fade progress, gust rolls and the end of the active effect once per minute
            // tick.
            WeatherEffect wE = weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex];

            //Shorten length to the fade out time if the current season is not one of the weather effect's seasons
            if (((GameManager.instance.GetCurrentSeasonName() & wE.activeDuringSeasons) == 0) && 
                (activeWeatherEffect.lengthInMinutes - activeWeatherEffect.passedMinutes > weatherData.weatherEffectsFadeInOutMinutes))
            {
                // SeasonName is tested as bit flags. Outside its seasons, an effect with more than
                // the fade time left is cut short. Passed 100, length 400, fade 30 gives a length
                // of 130.
                activeWeatherEffect.lengthInMinutes = activeWeatherEffect.passedMinutes + (int)weatherData.weatherEffectsFadeInOutMinutes;
            }

            //Pass time and update current alpha
            activeWeatherEffect.passedMinutes += (int)deltaMinutes;
            // Alpha is recalculated after time advances, and the material gets the new value.
            activeWeatherEffect.CalculateCurrentAlpha();
            weatherEffectRenderer.material.SetFloat(MaterialActiveAlphaID, activeWeatherEffect.currentAlpha);


            //Start a gust with a chance per minute that speeds up the animation visually
            if (!activeWeatherEffect.animatedBurstActive && wE.causeBurstWinds)
            {
                // With weatherEffectBurstOneChanceInMinutes = 60, the chance of a gust in any
                // minute is 1/60.
                float burstChanceAnyMinute = 1.0f / activeClimate.weatherEffectBurstOneChanceInMinutes;
                // This is the chance of no gust in all deltaMinutes. With 1 minute it is 0.983, so
                // about 1.7% of ticks gust. With 10 minutes it is 0.845, so about 15.5% do.
                float burstChance = Mathf.Pow(1.0f - burstChanceAnyMinute, deltaMinutes);

                if (Random.value >= burstChance)
                {
                    activeWeatherEffect.animatedBurstActive = true;

                    Vector2 minMaxRotation = wE.minMaxRotation;
                    activeWeatherEffect.burstAnimatedRotation = (Random.Range(0, 2) * 2 - 1) * Mathf.Lerp(minMaxRotation.x, minMaxRotation.y, Random.Range(0.0f, 1.0f));
                    // The float overloads are used, so magnitude and length are continuous, and
                    // length is converted to seconds.
                    activeWeatherEffect.animatedBurstMagnitude = Random.Range(activeClimate.weatherEffectBurstMinMaxMagnitude.x, (float)activeClimate.weatherEffectBurstMinMaxMagnitude.y);
                    activeWeatherEffect.animatedBurstLengthSeconds = Random.Range(activeClimate.weatherEffectBurstMinMaxLengthInMinutes.x, (float)activeClimate.weatherEffectBurstMinMaxLengthInMinutes.y) * 60;
                    activeWeatherEffect.burstAnimatedTimeSeconds = 0.0f;
                }
            }

            //End weather effect
            if (activeWeatherEffect.passedMinutes >= activeWeatherEffect.lengthInMinutes)
            {
                // Clearing the effect lets the next day tick roll a new one.
                activeWeatherEffect = null;
                GameManager.instance.QueueEnvironmentAmbient(2.0f);
            }
        }
    }

    /// <summary>
    /// Speed multipliers apply in full while an effect is active and ignore fade alpha. With no
    /// active effect the multiplier is 1.
    /// </summary>
    public float GetWeatherEffectNPCSpeedMultiplier()
    {
        if (activeWeatherEffect != null && activeWeatherEffect.isActive)
        {
            return weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].weatherEffectNPCSpeedMultiplier;
        }

        //Default non multiplier
        return 1.0f;
    }

    public float GetWeatherEffectAnimalSpeedMultiplier()
    {
        if (activeWeatherEffect != null && activeWeatherEffect.isActive)
        {
            return weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].weatherEffectAnimalSpeedMultiplier;
        }

        //Default non multiplier
        return 1.0f;
    }

    /// <summary>
    /// Cloudiness, unlike the speed multipliers, scales with fade alpha, so it rises and falls with
    /// the effect.
    /// </summary>
    public float GetWeatherEffectCloudinessMultiplier()
    {
        if (activeWeatherEffect != null && activeWeatherEffect.isActive)
        {
            return weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].cloudinessMultiplier * activeWeatherEffect.currentAlpha;
        }

        //Default not cloudy at all
        return 0.0f;


    }

    /// <summary>
    /// False while an effect is only scheduled, even if its data says animals hide.
    /// </summary>
    public bool GetAnimalsHideFromWeatherEffect()
    {
        return activeWeatherEffect != null && activeWeatherEffect.isActive && weatherData.weatherEffects[activeWeatherEffect.weatherEffectTypeIndex].animalsHideWhenActive;
    }
    #endregion

    #region Deteriorable functions
    /// <summary>
    /// Both values are as of the last CalculateWeatherGlobalValues call, so they change only when a
    /// simulation step runs.
    /// </summary>
    public float GetDeteriorationNoRoofSpeed() { return deteriorationNoRoofSpeed; }
    public float GetDeteriorationSpeed() { return deteriorationSpeed; }
    #endregion

    /// <summary>
    /// May be null, or an effect that is scheduled but not yet active.
    /// </summary>
    public ActiveWeatherEffect GetActiveWeatherEffect()
    {
        return activeWeatherEffect;
    }

    /// <summary>
    /// Both modules were created with new in Awake and are told of destruction here.
    /// </summary>
    private void OnDestroy()
    {
        temperatureModule.OnDestroy();
        soilQualityModule.OnDestroy();
    }
}
