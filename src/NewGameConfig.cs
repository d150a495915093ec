/*
 * Holds the settings chosen for a new game, repairs out-of-range values, turns the terrain
 * settings into a GenerateWorldData request, and reads and writes map-type and difficulty settings
 * as compact strings of the form "V1X50X30...". Difficulty values are kept in a flat float list
 * whose positions follow the option order returned for a version. That order is held in a static
 * list that every constructor call sets and all instances share, so methods that use it need at
 * least one instance to have been constructed. Both string formats begin with a version token that
 * chooses the option order used to read the values after it.
 */
using System.Collections.Generic;
using UnityEngine;
using static GameManager;

[System.Serializable]
public class NewGameConfig
{
    public string settlementName;

    public GameMode gameMode;
    public GameModuleName gameModules;

    public RoyaltyType royaltyType;

    public uint daysInSeason;

    public float realTimeDivider;

    public uint NPCMaxAge;

    public bool lockedDifficultyOptions;

    public List<float> difficultyOptions;

    public MapTypeName mapTypeName;

    public float islandsLevel;
    public float waterLevel;
    public float sandLevel;
    public float grassLevel;
    public float forestLevel;



    public TerrainTypeName overlayTerrainType;
    public float overlayTerrainIntensity;
    public bool overlayTerrainInverted;

    public bool overlayTerrainOverMountains;
    public bool overlayTerrainOverWater;

    public MountainTypeFilterTemplateName mountainPreset;
    public ClimateTemplateName climatePreset;

    public LineType riverType;
    public SideType seaType;

    public Vector2Int selectedMapSize;

    public float perlinZoom;
    public float perlinShiftH;
    public float perlinShiftV;

    public int storedDifficultyVersion;

    public List<NPCProfessionName> startingFamilyChosenProfession;
    public List<int> startingFamilyChosenSize;



    /// <summary>
    /// Written into storedDifficultyVersion and used to choose the current option order;
    /// GetDifficultyOptionsForVersion knows only version 1.
    /// </summary>
    static int currentDifficultyVerion = 1;

    private static List<DifficultyOption> currentVersionDifficultyOptions;

    public NewGameConfig()
    {
        // Rebuilt on each construction; because the field is static, the list from the newest
        // instance is the one every instance sees.
        currentVersionDifficultyOptions = GetDifficultyOptionsForVersion(currentDifficultyVerion);
    }

    /// <summary>
    /// Brings loaded or edited settings back into valid ranges. Difficulty values are remapped from
    /// a stored version, reset to defaults, or checked one by one. Terrain levels are then forced
    /// into rising order, missing starting families are restored, game module bits not in
    /// ValidGameModules are dropped, and map-type presets are applied again. The other numbers fall
    /// back to fixed defaults when they are out of range.
    /// </summary>
    public void ValidateDataConsistency()
    {
        if(storedDifficultyVersion != currentDifficultyVerion)
        {
            // Returns null for any version other than 1, and in that case every value is replaced
            // by its default.
            var storedDifficultyVersionOptions = GetDifficultyOptionsForVersion(storedDifficultyVersion);

            if(storedDifficultyVersionOptions == null)
            {
                // Use default for current version
                InitializeDefaultDifficultyValues();
            }
            else
            {
                // Use the remapped values
                var remappedValues = new List<float>();

                // Starts with each current option's base value, then overwrites the options the
                // stored version also has, placing each value at that option's current position;
                // options the stored version lacked keep their base value.
                for (int i = 0; i < currentVersionDifficultyOptions.Count; i++)
                {
                    remappedValues.Add(GameManager.instance.difficultyOptions[currentVersionDifficultyOptions[i]].baseValue);
                }

                for (int i = 0; i < difficultyOptions.Count; i++)
                {
                    var oldDifficulty = storedDifficultyVersionOptions[i];

                    if (currentVersionDifficultyOptions.Contains(oldDifficulty))
                    {
                        remappedValues[currentVersionDifficultyOptions.IndexOf(oldDifficulty)] = difficultyOptions[i];
                    }
                }

                difficultyOptions = remappedValues;
                storedDifficultyVersion = currentDifficultyVerion;
            }
        }
        else
        {
            // A list of the wrong length cannot be matched to options by position, so it is
            // replaced whole; otherwise each value outside 0 to 1 falls back to that option's base
            // value.
            if (difficultyOptions.Count != GetDifficultyOptionsForCurrentVersion().Count)
            {
                InitializeDefaultDifficultyValues();
            }
            else
            {
                for (int i = 0; i < difficultyOptions.Count; i++)
                {
                    var difficultyOption = currentVersionDifficultyOptions[i];

                    if (difficultyOptions[i] < 0 || difficultyOptions[i] > 1)
                    {
                        difficultyOptions[i] = GameManager.instance.difficultyOptions[difficultyOption].baseValue;
                    }

                }
            }
        }

        // Each level is clamped against the one before it, in this order, so water <= sand <=
        // grass <= forest <= 1 holds afterwards; e.g. water 0.3, sand 0.2 and grass 0.25 end as
        // sand 0.3 and grass 0.3.
        if(waterLevel < 0 || waterLevel > 1)
        {
            waterLevel = 0f;
        }


        if (sandLevel < waterLevel|| sandLevel > 1)
        {
            sandLevel = waterLevel;
        }

        if (grassLevel < sandLevel || grassLevel > 1)
        {
            grassLevel = sandLevel;
        }

        if (forestLevel < grassLevel || forestLevel > 1)
        {
            forestLevel = grassLevel;
        }

        if (overlayTerrainIntensity < 0 || overlayTerrainIntensity > 1)
        {
            overlayTerrainIntensity = 0f;
        }

        // Three sizes and three professions are expected, paired by index.
        if(startingFamilyChosenSize == null || startingFamilyChosenSize.Count != 3 || 
            startingFamilyChosenProfession == null || startingFamilyChosenProfession.Count != 3)
        {
            InitializeDefaultFamiliesToStartWith();
        }

        // Keeps only the bits also set in ValidGameModules.
        gameModules = GameManager.ValidGameModules & gameModules;

        // For any map type other than Custom, this replaces the terrain levels that were just
        // clamped with that preset's values.
        SetMapTypeName(mapTypeName);

        if (!WorldManager.instance.IsAllowedMapSize(selectedMapSize))
        {
            selectedMapSize = WorldManager.instance.GetDefaultMapSize();
        }

        // Out-of-range values fall back to fixed defaults: 15 days per season, a divider of 1, a
        // maximum age of 20, and 0.5 for each Perlin setting.
        if(daysInSeason < 7 || daysInSeason > 30)
        {
            daysInSeason = 15;
        }

        if(realTimeDivider < 0.5f || realTimeDivider > 2.5f)
        {
            realTimeDivider = 1;
        }

        if(NPCMaxAge < 5 || NPCMaxAge > 50)
        {
            NPCMaxAge = 20;
        }

        if(perlinZoom<0 || perlinZoom>1)
        {
            perlinZoom = 0.5f;
        }

        if (perlinShiftH < 0 || perlinShiftH > 1)
        {
            perlinShiftH = 0.5f;
        }

        if (perlinShiftV < 0 || perlinShiftV > 1)
        {
            perlinShiftV = 0.5f;
        }

    }

    /// <summary>
    /// Writes one base value for each current option, in the current order, and marks the list as
    /// current-version, so a later ValidateDataConsistency takes the same-version path.
    /// </summary>
    public void InitializeDefaultDifficultyValues()
    {
        storedDifficultyVersion = currentDifficultyVerion;

        difficultyOptions = new List<float>();

        foreach(var diff in currentVersionDifficultyOptions)
        {
            difficultyOptions.Add(GameManager.instance.difficultyOptions[diff].baseValue);
        }
    }

    public void InitializeDefaultFamiliesToStartWith()
    {
        // Sizes pair with professions by index: 4 with Farming, 3 with Foraging and 2 with
        // Fishing.
        startingFamilyChosenSize = new List<int>() { 4, 3, 2 };

        startingFamilyChosenProfession = new List<NPCProfessionName>() { NPCProfessionName.Farming, NPCProfessionName.Foraging, NPCProfessionName.Fishing };

    }

    /// <summary>
    /// Pairs options and values by position; difficultyOptions must hold at least as many entries
    /// as the current option list.
    /// </summary>
    public Dictionary<DifficultyOption, float> RetrieveDifficultyOptions()
    {
        var options = new Dictionary<DifficultyOption, float>();

        for (int i = 0; i < currentVersionDifficultyOptions.Count; i++)
        {
            options.Add(currentVersionDifficultyOptions[i], difficultyOptions[i]);
        }

        return options;
    }

    /// <summary>
    /// IndexOf gives -1 for an option not in the current list, and indexing with -1 throws
    /// ArgumentOutOfRangeException; the setter below behaves the same way.
    /// </summary>
    public float GetDifficultyOptionValue(DifficultyOption optionName)
    {
        return difficultyOptions[currentVersionDifficultyOptions.IndexOf(optionName)];
    }

    public void SetDifficultyOptionValue(DifficultyOption optionName, float value)
    {
        difficultyOptions[currentVersionDifficultyOptions.IndexOf(optionName)] = value;
    }

    /// <summary>
    /// Builds the request with rows from the selected size's x and columns from its y, a default
    /// terrain layer from the level settings, an optional overlay layer, and the chosen mountain
    /// preset, river, sea and Perlin values.
    /// </summary>
    public GenerateWorldData CreateGenerateWorldData()
    {
        var generateWorldData = new GenerateWorldData()
        {
            mapTypeName = this.mapTypeName,
            rows = selectedMapSize.x,
            columns = selectedMapSize.y,
            terrainLayers = new List<TerrainLayer>()
        };

        var defaultTerrainLayer = new TerrainLayer();

        // If on minimum, thin island chain by adding sand on all sides
        // If on very high, expand sand widely to minimize the amount of water
        // If in between, do nothing
        float finalLevel = 0;

        // Worked values: islandsLevel 0.5 gives 0.45, 0.03 gives 0.015 and 0.97 gives 0.985, while
        // anything at or below 0 or at or above 1 is pinned to 0 or 1.
        if(islandsLevel <= 0)
        {
            finalLevel = 0;
        }
        else if (islandsLevel >= 1)
        {
            finalLevel = 1;
        }
        else if(islandsLevel < 0.05f)
        {
            finalLevel = islandsLevel/2;
        }
        else if(islandsLevel > 0.95f)
        {
            finalLevel = islandsLevel + (1 - islandsLevel) / 2;
        }
        else
        {
            finalLevel = islandsLevel-0.05f;
        }   

        defaultTerrainLayer.filters = new List<TerrainTypeFilter>()
        {
            new TerrainTypeFilter(TerrainTypeName.Grass, finalLevel),
            new TerrainTypeFilter(TerrainTypeName.Sand, islandsLevel),
            new TerrainTypeFilter(TerrainTypeName.Water, waterLevel),
            new TerrainTypeFilter(TerrainTypeName.Sand, sandLevel),
            new TerrainTypeFilter(TerrainTypeName.Grass, grassLevel),
            new TerrainTypeFilter(TerrainTypeName.Forest, forestLevel),
            new TerrainTypeFilter(TerrainTypeName.Mountain, 1)
        };


        generateWorldData.terrainLayers.Add(defaultTerrainLayer);

        if (overlayTerrainType != TerrainTypeName.Undefined)
        {
            var overlayLayer = new TerrainLayer();

            // Without inversion, the overlay type sits on the intensity threshold and Undefined on
            // 1; inversion swaps the two types.
            overlayLayer.filters = new List<TerrainTypeFilter>()
            {
                new TerrainTypeFilter(overlayTerrainInverted ? TerrainTypeName.Undefined:overlayTerrainType, overlayTerrainIntensity),
                new TerrainTypeFilter(overlayTerrainInverted ? overlayTerrainType: TerrainTypeName.Undefined, 1)
            };

            generateWorldData.terrainLayers.Add(overlayLayer);

            // Index 1 is the overlay layer just added after the default layer at index 0; a
            // terrain type is added here for each surface the overlay is not allowed over.
            generateWorldData.terrainLayers[1].intersectWith = new List<TerrainTypeName>();

            if (!overlayTerrainOverMountains)
            {
                generateWorldData.terrainLayers[1].intersectWith.Add(TerrainTypeName.Mountain);
            }

            if (!overlayTerrainOverWater)
            {
                generateWorldData.terrainLayers[1].intersectWith.Add(TerrainTypeName.Water);
            }
        }

        var mountainTemplate = WorldManager.instance.mountainTypeFilterTemplates[mountainPreset];

        generateWorldData.mountains = mountainTemplate.mountains;
        generateWorldData.baseMountain = mountainTemplate.baseMountain;

        generateWorldData.riverType = riverType;
        generateWorldData.seaType = seaType;

        generateWorldData.perlinZoom = perlinZoom;
        generateWorldData.perlinShiftH = perlinShiftH;
        generateWorldData.perlinShiftV = perlinShiftV;


        return generateWorldData;
    }


    /// <summary>
    /// Custom leaves every level and overlay setting unchanged; any other type copies them from
    /// that type's definition, while river, sea, presets and Perlin values stay as they are.
    /// </summary>
    public void SetMapTypeName(MapTypeName name)
    {
        mapTypeName = name;

        if (mapTypeName != MapTypeName.Custom)
        {
            var mapDefinition = WorldManager.instance.mapTypeDefinitions[mapTypeName];
            islandsLevel = mapDefinition.islandsLevel;
            waterLevel = mapDefinition.waterLevel;
            sandLevel = mapDefinition.sandLevel;
            grassLevel = mapDefinition.grassLevel;
            forestLevel = mapDefinition.forestLevel;
            overlayTerrainType = mapDefinition.overlayTerrainType;
            overlayTerrainInverted = mapDefinition.isInverted;
            overlayTerrainIntensity = mapDefinition.overlayIntensity;
            overlayTerrainOverMountains = mapDefinition.intersectWithMountain;
            overlayTerrainOverWater = mapDefinition.intersectWithWater;
        }
    }

    /// <summary>
    /// Each option's position here must match the order of values written by
    /// GetMapTypeDefinitionString, since parsing maps the n-th value to the n-th option; version 1
    /// has 17 options.
    /// </summary>
    public List<MapTypeDefinitionOption> GetMapTypeOptionsForVersion(int versionNumber)
    {
        if(versionNumber == 1)
        {
            return new List<MapTypeDefinitionOption>()
            {
                MapTypeDefinitionOption.IslandsLevel, MapTypeDefinitionOption.WaterLevel, MapTypeDefinitionOption.SandLevel, MapTypeDefinitionOption.GrassLevel,
                MapTypeDefinitionOption.ForestLevel, MapTypeDefinitionOption.OverlayTerrainType, MapTypeDefinitionOption.OverlayTerrainIntensity,MapTypeDefinitionOption.OverlayTerrainInverted, 
                MapTypeDefinitionOption.OverlayTerrainOverMountains, MapTypeDefinitionOption.OverlayTerrainOverWater, MapTypeDefinitionOption.RiverType, MapTypeDefinitionOption.SeaType,
                MapTypeDefinitionOption.MountainsPreset, MapTypeDefinitionOption.ClimatePreset, MapTypeDefinitionOption.MapScale, MapTypeDefinitionOption.VerticalShift,
                MapTypeDefinitionOption.HorizontalShift
                
            };
        }

        return null;
    }

    public bool ValidateMapTypeOption(MapTypeDefinitionOption option)
    {
        // Returns true for every option, so each parsed value is passed on to
        // ConvertValueToMapTypeDefinition.
        return true;
    }

    /// <summary>
    /// Levels, intensity and Perlin values are written as rounded percentages, enums as their
    /// integer values and booleans as 1 or 0; e.g. islandsLevel 0.5 and waterLevel 0.3 begin the
    /// string "V1X50X30".
    /// </summary>
    public string GetMapTypeDefinitionString()
    {
        return "V1" + "X" + Mathf.RoundToInt(islandsLevel * 100) + "X" + Mathf.RoundToInt(waterLevel * 100) + "X" + Mathf.RoundToInt(sandLevel * 100) + "X" + Mathf.RoundToInt(grassLevel * 100) +
                "X" + Mathf.RoundToInt(forestLevel * 100) + "X" + (int)(overlayTerrainType) + "X" + Mathf.RoundToInt(overlayTerrainIntensity * 100) + "X" + (overlayTerrainInverted?1:0) + 
                "X" + (overlayTerrainOverMountains ? 1 : 0) + "X" + (overlayTerrainOverWater ? 1 : 0) + "X" + (int)(riverType) + "X" + (int)(seaType) + "X" + (int)(mountainPreset) + "X" +
                (int)(climatePreset) + "X" + (Mathf.RoundToInt(perlinZoom * 100)) + "X" + (Mathf.RoundToInt(perlinShiftV * 100)) + "X" + (Mathf.RoundToInt(perlinShiftH * 100));
    }

    public bool ParseMapTypeDefinitionString(string s)
    {
        // The type becomes Custom before any parsing, so even a rejected string leaves it Custom,
        // together with any fields already set from earlier values.
        mapTypeName = MapTypeName.Custom;

        string valueString = "";

        List<MapTypeDefinitionOption> mapTypeOptions = null;

        int version, index = 0, intData;


        if (s.Length < 5 || s[0] != 'V')
        {
            return false;
        }

        // Characters are collected until an 'X' or the last character, and the last character is
        // appended before parsing; a string ending in 'X' therefore joins that 'X' to the previous
        // digits and fails to parse.
        for (int i = 1; i < s.Length; i++)
        {
            if (s[i] == 'X' || i == s.Length - 1)
            {
                if (i == s.Length - 1)
                {
                    valueString += s[i].ToString();
                }

                if (i != 0) // If not first character
                {
                    // version holds whichever token was just parsed: the format version for the
                    // first token, and the option's value for every later one.
                    if (!int.TryParse(valueString, out version))
                    {
                        return false;
                    }

                    // Trace of "V1X50X30": "1" selects the version-1 list, "50" sets islandsLevel
                    // to 0.5 and "30" sets waterLevel to 0.3; options past the last value keep
                    // their current settings.
                    if (mapTypeOptions == null)
                    {
                        // This is the first (V) character, use it to retrieve the value mappings list
                        mapTypeOptions = GetMapTypeOptionsForVersion(version);
                        valueString = "";
                    }
                    else
                    {
                        // This is not the first character, it is a value separated by X

                        if (index >= mapTypeOptions.Count)
                        {
                            // More values than the version has options rejects the string.
                            return false;
                        }

                        var option = mapTypeOptions[index];

                        if (ValidateMapTypeOption(option) && !ConvertValueToMapTypeDefinition(option, version))
                        {
                            return false;
                        }

                        valueString = "";


                        index++;
                    }

                }
            }
            else
            {
                valueString += s[i].ToString();
            }
        }


        return true;
    }

    /// <summary>
    /// Returns false and leaves the field unchanged when a value is out of range: percentages must
    /// be 0 to 100, enum options must be defined values of their enum, and flags must be 0 or 1.
    /// Options outside the switch are accepted and have no effect.
    /// </summary>
    bool ConvertValueToMapTypeDefinition(MapTypeDefinitionOption key, int value)
    {
        switch (key)
        {
            case MapTypeDefinitionOption.IslandsLevel:
                var islandsLevelValue = value / 100f;
                if (islandsLevelValue < 0 || islandsLevelValue > 1)
                {
                    return false;
                }

                islandsLevel = islandsLevelValue;
                break;
            case MapTypeDefinitionOption.WaterLevel:
                var waterValue = value / 100f;
                if (waterValue < 0 || waterValue > 1)
                {
                    return false;
                }

                waterLevel = waterValue;
                break;
            case MapTypeDefinitionOption.SandLevel:
                var sandLevelValue = value / 100f;
                if (sandLevelValue < 0 || sandLevelValue > 1)
                {
                    return false;
                }

                sandLevel = sandLevelValue;
                break;
            case MapTypeDefinitionOption.GrassLevel:
                var grassLevelValue = value / 100f;
                if (grassLevelValue < 0 || grassLevelValue > 1)
                {
                    return false;
                }

                grassLevel = grassLevelValue;
                break;
            case MapTypeDefinitionOption.ForestLevel:
                var forestLevelValue = value / 100f;
                if (forestLevelValue < 0 || forestLevelValue > 1)
                {
                    return false;
                }

                forestLevel = forestLevelValue;
                break;
            case MapTypeDefinitionOption.OverlayTerrainType:
                if (!System.Enum.IsDefined(typeof(TerrainTypeName), value))
                {
                    return false;
                }

                overlayTerrainType = (TerrainTypeName) value;
                break;
            case MapTypeDefinitionOption.OverlayTerrainIntensity:
                var overlayTerrainIntensityValue = value / 100f;
                if (overlayTerrainIntensityValue < 0 || overlayTerrainIntensityValue > 1)
                {
                    return false;
                }

                overlayTerrainIntensity = overlayTerrainIntensityValue;
                break;
            case MapTypeDefinitionOption.OverlayTerrainInverted:
                if(value != 0 && value != 1)
                {
                    return false;
                }

                overlayTerrainInverted = value==1; 
                break;
            case MapTypeDefinitionOption.OverlayTerrainOverMountains:
                if (value != 0 && value != 1)
                {
                    return false;
                }

                overlayTerrainOverMountains = value == 1;
                break;
            case MapTypeDefinitionOption.OverlayTerrainOverWater:
                if (value != 0 && value != 1)
                {
                    return false;
                }

                overlayTerrainOverWater = value == 1;
                break;
            case MapTypeDefinitionOption.RiverType:
                if (!System.Enum.IsDefined(typeof(LineType), value))
                {
                    return false;
                }

                riverType = (LineType) value;
                break;
            case MapTypeDefinitionOption.SeaType:
                if (!System.Enum.IsDefined(typeof(SideType), value))
                {
                    return false;
                }

                seaType = (SideType) value;
                break;
            case MapTypeDefinitionOption.MountainsPreset:
                if (!System.Enum.IsDefined(typeof(MountainTypeFilterTemplateName), value))
                {
                    return false;
                }

                mountainPreset = (MountainTypeFilterTemplateName) value;
                break;
            case MapTypeDefinitionOption.ClimatePreset:
                if (!System.Enum.IsDefined(typeof(ClimateTemplateName), value))
                {
                    return false;
                }

                climatePreset = (ClimateTemplateName) value;
                break;
            // MapScale, VerticalShift and HorizontalShift set perlinZoom, perlinShiftV and
            // perlinShiftH.
            case MapTypeDefinitionOption.MapScale:
                float mapScaleValue = value / 100f;
                if (mapScaleValue < 0 || mapScaleValue > 1)
                {
                    return false;
                }

                perlinZoom = mapScaleValue;
                break;
            case MapTypeDefinitionOption.VerticalShift:
                float verticalShiftValue = value / 100f;
                if (verticalShiftValue < 0 || verticalShiftValue > 1)
                {
                    return false;
                }

                perlinShiftV = verticalShiftValue;
                break;
            case MapTypeDefinitionOption.HorizontalShift:
                float horizontalShiftValue = value / 100f;
                if (horizontalShiftValue < 0 || horizontalShiftValue > 1)
                {
                    return false;
                }

                perlinShiftH = horizontalShiftValue;
                break;
        }

        return true;
    }

    /// <summary>
    /// Writes each difficulty value as a rounded percentage after the "V1" header, e.g. values 0.5
    /// and 0.25 give "V1X50X25".
    /// </summary>
    public string GetDifficultyOptionsString()
    {
        string parsedString = "V1";

        foreach (var d in difficultyOptions)
        {
            parsedString += "X" + Mathf.RoundToInt(d*100).ToString();
        }

        return parsedString;
    }

    /// <summary>
    /// Returns the shared static list itself, so a change a caller makes to it affects every
    /// instance.
    /// </summary>
    public List<DifficultyOption> GetDifficultyOptionsForCurrentVersion()
    {
        return currentVersionDifficultyOptions;
    }

    /// <summary>
    /// Each call builds a new list of 22 options; its order fixes the position of every value in
    /// difficultyOptions and in the difficulty string. Any other version gives null.
    /// </summary>
    public List<DifficultyOption> GetDifficultyOptionsForVersion(int versionNumber)
    {
        if(versionNumber == 1)
        {
            return new List<DifficultyOption>()
            {
                DifficultyOption.TimeToExecuteTasks, DifficultyOption.ProfessionLevelImpact, DifficultyOption.TaxationStrength, DifficultyOption.StructureDegradation, DifficultyOption.SoilDegradation,
                DifficultyOption.SoilImpact, DifficultyOption.LikelihoodToSettle, DifficultyOption.CriminalityRate, DifficultyOption.ExpellingPenalty, DifficultyOption.SeizingPenalty, DifficultyOption.CaravanRate,
                DifficultyOption.VisitorRate, DifficultyOption.VegetationSpread, DifficultyOption.TerrainGrowth, DifficultyOption.PathGeneration, DifficultyOption.TemperatureSensitivity,
                DifficultyOption.VillagerSensitivity, DifficultyOption.PregnancyRate, DifficultyOption.StartingSupplies, DifficultyOption.ArrivingFamilySupplies, DifficultyOption.MarketVolatility,
                DifficultyOption.CaravanGoodsAmount
            };
        }

        return null;
    }

    public bool IsDifficultyOptionStillUsed(DifficultyOption option)
    {
        // Returns true for every option, so each parsed value is written.
        return true;
    }

    /// <summary>
    /// Reads a string in the form GetDifficultyOptionsString writes, splitting tokens the same way
    /// ParseMapTypeDefinitionString does; the first token chooses the version's option order and
    /// each later one is a percentage. Values are written in place into difficultyOptions, so the
    /// list must already be sized for the current options, and values written before a failing
    /// token stay written.
    /// </summary>
    public bool ParseDifficultyOptionsString(string s)
    {
        List<DifficultyOption> valueMappingList = null;

        string valueString = "";

        int index = 0;


        if (s.Length < 5 || s[0] != 'V')
        {
            return false;
        }

        for(int i = 1; i < s.Length; i++)
        {
            if(s[i] == 'X' || i == s.Length - 1)
            {
                if(i == s.Length - 1)
                {
                    valueString += s[i].ToString();
                }

                if(i != 0) // If not first character
                {
                    if (!int.TryParse(valueString, out int version))
                    {
                        return false;
                    }

                    if(valueMappingList == null)
                    {
                        // This is the first (V) character, use it to retrieve the value mappings list
                        valueMappingList = GetDifficultyOptionsForVersion(version);
                        valueString = "";
                    }
                    else
                    {
                        // This is not the first character, it is a value separated by X


                        var value = version / 100f;

                        // e.g. "75" becomes 0.75; a token above 100 or below 0 rejects the string.
                        if(value<0 || value > 1)
                        {
                            return false;
                        }

                        if (index >= valueMappingList.Count)
                        {
                            return false;
                        }

                        var key = valueMappingList[index];

                        if(IsDifficultyOptionStillUsed(key))
                        {
                            // The value is stored at the option's current position, so an option
                            // that moved between versions still lands in the right slot; an option
                            // the current version lacks rejects the string.
                            if (!currentVersionDifficultyOptions.Contains(key))
                            {
                                return false;
                            }

                            difficultyOptions[currentVersionDifficultyOptions.IndexOf(key)] = value;
                        }


                        valueString = "";

                        index++;
                    }
                    
                }
            }
            else
            {
                valueString += s[i].ToString();
            }
        }


        return true;
    }

    public void SetSelectedMapSize(Vector2Int selectedWorldSize)
    {
        // Sizes with a zero side, or a side that is not a multiple of 32, are ignored; e.g. (96,
        // 128) is kept, while (100, 128) leaves the old size.
        if (selectedWorldSize.x == 0 || selectedWorldSize.y == 0 || selectedWorldSize.x % 32 != 0 || selectedWorldSize.y % 32 != 0)
        {
            return;
        }

        selectedMapSize = selectedWorldSize;
    }

    public void SetPerlinZoom(float value)
    {
        // Clamps into the world generator's minMaxMapScale, using x as the lower bound and y as
        // the upper bound.
        perlinZoom = Mathf.Clamp(value, WorldManager.instance.worldGenerator.minMaxMapScale.x, WorldManager.instance.worldGenerator.minMaxMapScale.y);
    }

}
