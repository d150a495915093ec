/*
 * Builds the new-game map editor tab. It fills the size, seed, terrain, overlay, river, sea,
 * mountain, climate and noise controls from LoadingManager's lastGameConfig, and writes each user
 * change back into that shared config. Every handler that changes the terrain then regenerates the
 * import code string and redraws a preview texture through the world generator. Init must run
 * first: it builds the index lists that the dropdowns depend on and wires every listener. Controls
 * are refreshed with the WithoutNotify setters so that changing them from code never re-enters the
 * handlers. Named import templates are kept aligned by index with a "none" entry held at the end
 * of the dropdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UINewGameWorldEditorTab : MonoBehaviour, IUITab
{
	public UIMainMenuNewGame newGameScript;
	public Transform gameMapToggleGroup;
	public UIMapTypeToggle gameMapToggle;
	public RawImage previewImage;
	public TMP_Dropdown mapSizeDropdown;
	public TMP_InputField seedField;
	public Button reRollSeed;
	public Button copySeed;
	public Slider islandsSlider;
	public Slider waterSlider;
	public Slider sandSlider;
	public Slider grassSlider;
	public Slider forestSlider;
	public TMP_Dropdown overlayTerrainType;
	public Slider overlayIntensitySlider;
	public UIButtonSwitch overlayInverted;
	public UIButtonSwitch overlayOverMountains;
	public UIButtonSwitch overlayOverWater;
    public Slider riverTypeSlider;
    public Slider seaTypeSlider;
    public TMP_Dropdown mountainPresetDropdown;
	public TMP_Dropdown climatePresetDropdown;
	public Slider perlinZoomSlider;
    public Slider perlinHorizontalShiftSlider;
    public Slider perlinVerticalShiftSlider;
    [Header("Map Import Settings")]
	public TMP_InputField mapSettingsImportCodeInputField;
	public Button mapSettingsImportConfirmCode;
	public Button mapSettingsImportCopyCode;
	public Button mapSettingsImportRandomize;
	public GameObject mapSettingsImportErrorWrapper;
	public GameObject mapSettingsImportErrorLabel;
	public GameObject mapSettingsImportTemplateErrorLabel;
	public Button mapSettingsImportStoreTemplate;
	public TMP_Dropdown mapSettingsImportTemplatesDropdown;
	public Button mapSettingsImportLoadTemplate;
	public Button mapSettingsImportDeleteTemplate;
	public TMP_InputField mapSettingsImportTemplateNameInputField;
	public Button mapSettingsImportConfirmTemplateName;

	/// <summary>
	/// Sorted copy of the allowed sizes, plus the configured size if it was missing. Dropdown
	/// option i shows mapSizes[i].
	/// </summary>
	private List<Vector2Int> mapSizes;
	/// <summary>
	/// Texture from the previous preview. It is kept so it can be destroyed before a new one
	/// replaces it.
	/// </summary>
	private Texture2D lastTexture;
	/// <summary>
	/// Map type definitions keyed by name. Dictionary.Add throws if two loaded assets share a map
	/// type name.
	/// </summary>
	private Dictionary<MapTypeName, MapTypeDefinition> mapTypes;
	/// <summary>
	/// Dropdown index to terrain lookup for the overlay control. Option i shows
	/// overlayTerrainTypes[i], and the config stores the enum value, not the index.
	/// </summary>
	private List<TerrainTypeName> overlayTerrainTypes;
    /// <summary>
    /// Count of LineType values. It sets the river slider's range, and each slider position is cast
    /// directly to the enum.
    /// </summary>
    private int riverTypesCount;
    private int seaTypesCount;
	/// <summary>
	/// Keys of WorldManager's mountain template dictionary, in enumeration order. This list is the
	/// index mapping for mountainPresetDropdown.
	/// </summary>
	private List<MountainTypeFilterTemplateName> mountainTemplates;
	/// <summary>
	/// Keys of WorldManager's climate template dictionary, in enumeration order. This list is the
	/// index mapping for climatePresetDropdown.
	/// </summary>
	private List<ClimateTemplateName> climateTemplates;
	/// <summary>
	/// The Custom toggle, spawned after the asset map types. Editing any terrain setting switches
	/// the selection to it.
	/// </summary>
	private UIMapTypeToggle customMapTypeToggle;
	
	public void Init()
	{
		// The tab starts hidden; Open is what shows it.
		gameObject.SetActive(false);
		
		Vector2Int selectedSize = LoadingManager.instance.lastGameConfig.selectedMapSize;
		// The configured size is appended if it is missing, so the dropdown can always show the
		// current value.
		mapSizes = new List<Vector2Int>(WorldManager.instance.worldGenerator.allowedMapSizes);
        if (!mapSizes.Contains(selectedSize))
			mapSizes.Add(selectedSize);
        // Sorts by width, then by height. For example, allowed sizes (128,128) and (64,64) with a
        // selected size of (96,96) become [(64,64),(96,96),(128,128)], and (96,96) lands at index
        // 1.
        mapSizes.Sort((Vector2Int sizeA, Vector2Int sizeB) => sizeA.x != sizeB.x ? sizeA.x - sizeB.x : sizeA.y - sizeB.y);

        List <TMP_Dropdown.OptionData> dataList = new List<TMP_Dropdown.OptionData>();
		int closestMapSizeIndex = 0;

		foreach (Vector2Int size in mapSizes)
		{
			// Sizes wider than 196 get a localized "experimental" suffix in their label.
			dataList.Add(new TMP_Dropdown.OptionData(size.x + "x" + size.y + (size.x > 196 ? " (" + LocalizationManager.GetUIText("MapSize_Experimental") + ")" : "")));
			// Records the dropdown index of the configured size. After the Add above, exactly one
			// entry matches it.
			if (size == selectedSize)
				closestMapSizeIndex = dataList.Count - 1;
        }

		mapSizeDropdown.options = dataList;       
		mapSizeDropdown.value = closestMapSizeIndex;
		mapSizeDropdown.onValueChanged.AddListener(OnMapSizeChanged);

		// A fresh seed is rolled only in the main menu. Anywhere else the existing
		// worldGenerateSeed is kept and shown.
		if(LoadingManager.instance.IsInMainMenu())
			LoadingManager.instance.worldGenerateSeed = UnityEngine.Random.Range(0, int.MaxValue);
		seedField.text = LoadingManager.instance.worldGenerateSeed.ToString();
		reRollSeed.onClick.AddListener(OnReRollSeed);
		seedField.onSubmit.AddListener(OnSeedSubmitted);
		copySeed.onClick.AddListener(OnCopySeed);

        MapTypeDefinition[] mapTypeDefinitions = Resources.LoadAll<MapTypeDefinition>("ScriptableObjects/MapTypeDefinitions");
		mapTypes = new Dictionary<MapTypeName, MapTypeDefinition>();
        foreach (MapTypeDefinition mtd in mapTypeDefinitions)
		{			
			mapTypes.Add(mtd.mapTypeName, mtd);
		}
       
        // One toggle per loaded definition, in asset load order. Custom is added last, so it
        // appears at the end of the group.
        for (int i = 0; i < mapTypeDefinitions.Length; i++)
        {
			SpawnMapTypeToggle(mapTypeDefinitions[i].mapTypeName);
		}
        customMapTypeToggle = SpawnMapTypeToggle(MapTypeName.Custom);

        // Fills the code field from the current config before the error labels are reset.
        UpdateMapSettingsImportCode();
		mapSettingsImportErrorWrapper.gameObject.SetActive(false);
		mapSettingsImportErrorLabel.gameObject.SetActive(false);
		mapSettingsImportTemplateErrorLabel.gameObject.SetActive(false);
		// Starts in browse mode, with the template list visible and the name entry hidden.
		ToggleStoreMapSettingsImportMode(false);
		mapSettingsImportConfirmCode.onClick.AddListener(OnMapSettingsImportConfirmCodeClicked);
		mapSettingsImportCopyCode.onClick.AddListener(OnCopyTerrainImportCode);
		mapSettingsImportRandomize.onClick.AddListener(OnRandomizeMapSettings);
		mapSettingsImportStoreTemplate.onClick.AddListener(OnMapSettingsImportStoreTemplateClick);
		mapSettingsImportLoadTemplate.onClick.AddListener(OnMapSettingsImportLoadTemplateClick);
		mapSettingsImportDeleteTemplate.onClick.AddListener(OnMapSettingsImportDeleteTemplateClick);
		mapSettingsImportConfirmTemplateName.onClick.AddListener(OnMapSettingsImportConfirmTemplateNameClick);

		List<TMP_Dropdown.OptionData> templateOptions = new List<TMP_Dropdown.OptionData>();
		foreach (var template in LoadingManager.instance.importSettingsTemplates.mapImportSettingsTemplates)
		{
			templateOptions.Add(new TMP_Dropdown.OptionData(template.templateName));
		}
		// The "none" option always sits last. Every index below Count - 1 equals an index into
		// mapImportSettingsTemplates.
		templateOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("NoneLabelFeminine")));
		mapSettingsImportTemplatesDropdown.options = templateOptions;
		mapSettingsImportTemplatesDropdown.onValueChanged.AddListener(OnMapSettingsImportTemplatesDropdownChanged);
		// Load and Delete stay disabled while "none" is selected.
		// OnMapSettingsImportTemplatesDropdownChanged re-enables them.
		mapSettingsImportLoadTemplate.interactable = false;
		mapSettingsImportDeleteTemplate.interactable = false;
		mapSettingsImportTemplatesDropdown.SetValueWithoutNotify(templateOptions.Count - 1);

		// All five terrain thresholds are fractions in 0..1. The slider handlers keep them
		// ordered: islands ≤ water ≤ sand ≤ grass ≤ forest.
		islandsSlider.minValue = 0;
		islandsSlider.maxValue = 1;
		waterSlider.minValue = 0;
		waterSlider.maxValue = 1;
		sandSlider.minValue = 0;
		sandSlider.maxValue = 1;
		grassSlider.minValue = 0;
		grassSlider.maxValue = 1;
		forestSlider.minValue = 0;
		forestSlider.maxValue = 1;

		islandsSlider.onValueChanged.AddListener(OnIslandsSliderChanged);
		waterSlider.onValueChanged.AddListener(OnWaterSliderChanged);
		sandSlider.onValueChanged.AddListener(OnSandSliderChanged);
		grassSlider.onValueChanged.AddListener(OnGrassSliderChanged);
		forestSlider.onValueChanged.AddListener(OnForestSliderChanged);

		// The order of this list fixes the overlay dropdown indices. The index is stored in the
		// config only as the mapped TerrainTypeName.
		overlayTerrainTypes = new List<TerrainTypeName>
		{
			TerrainTypeName.Undefined,
			TerrainTypeName.Clay,
			TerrainTypeName.Water,
			TerrainTypeName.Sand,
			TerrainTypeName.Grass,
			TerrainTypeName.Forest,
			TerrainTypeName.Mountain
		};
		List<TMP_Dropdown.OptionData> overlayTerrainOptions = new List<TMP_Dropdown.OptionData>();
		foreach (var terrain in overlayTerrainTypes)
		{
			overlayTerrainOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetDisplayName(terrain)));
		}
		overlayTerrainType.options = overlayTerrainOptions;
		overlayTerrainType.onValueChanged.AddListener(OnOverlayTerrainTypeSelected);
		overlayIntensitySlider.minValue = 0;
		overlayIntensitySlider.maxValue = 1;
        overlayIntensitySlider.value = LoadingManager.instance.lastGameConfig.overlayTerrainIntensity;
		overlayIntensitySlider.onValueChanged.AddListener(OnOverlayIntensitySliderValueChanged);
		overlayOverMountains.onValueChanged.AddListener(OnOverlayOverMountainValueChanged);
		overlayOverWater.onValueChanged.AddListener(OnOverlayOverWaterValueChanged);
		overlayInverted.onValueChanged.AddListener(OnOverlayInvertedValueChanged);

        // The slider range is 0..count-1. Each whole position is cast to LineType, so the enum's
        // values are treated as 0, 1, 2 and so on.
        riverTypesCount = Enum.GetValues(typeof(LineType)).Length;
        riverTypeSlider.minValue = 0;
        riverTypeSlider.maxValue = riverTypesCount - 1;
        // The slider is held to whole numbers so the cast to LineType never receives a fraction.
        riverTypeSlider.wholeNumbers = true;
        riverTypeSlider.onValueChanged.AddListener(OnRiverTypeSliderChanged);

        // The sea slider maps positions to SideType in the same way as the river slider.
        seaTypesCount = Enum.GetValues(typeof(SideType)).Length;
        seaTypeSlider.minValue = 0;
        seaTypeSlider.maxValue = seaTypesCount - 1;
        seaTypeSlider.onValueChanged.AddListener(OnSeaTypeSliderChanged);
		
		mountainTemplates = new List<MountainTypeFilterTemplateName>();
		// The dropdown options follow the dictionary's enumeration order. Selecting an option
		// reads mountainTemplates at the same index.
		foreach (KeyValuePair<MountainTypeFilterTemplateName, MountainTypeFilterTemplate> item in WorldManager.instance.mountainTypeFilterTemplates)
		{
			mountainTemplates.Add(item.Key);
		}		

		List<TMP_Dropdown.OptionData> mountainOptions = new List<TMP_Dropdown.OptionData>();

		foreach (var mountainTemplate in mountainTemplates)
		{
			mountainOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetDisplayName(mountainTemplate)));
		}
		mountainPresetDropdown.options = mountainOptions;
		mountainPresetDropdown.onValueChanged.AddListener(OnMountainPresetSelected);

		climateTemplates = new List<ClimateTemplateName>();
		foreach (KeyValuePair<ClimateTemplateName, ClimateDefinition> item in WorldManager.instance.climateTemplates)
		{
			climateTemplates.Add(item.Key);
		}

		List<TMP_Dropdown.OptionData> climateOptions = new List<TMP_Dropdown.OptionData>();
		
		foreach (var climateTemplate in climateTemplates)
		{
			climateOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetDisplayName(climateTemplate)));
		}
		climatePresetDropdown.options = climateOptions;
		climatePresetDropdown.onValueChanged.AddListener(OnClimatePresetSelected);

		// The noise zoom and shift sliders are normalized to 0..1 and start from the config's
		// stored values.
		perlinZoomSlider.minValue = 0;
		perlinZoomSlider.maxValue = 1;
		perlinZoomSlider.value = LoadingManager.instance.lastGameConfig.perlinZoom;
		perlinZoomSlider.onValueChanged.AddListener(OnPerlinZoomSliderChanged);
        perlinVerticalShiftSlider.minValue = 0;
        perlinVerticalShiftSlider.maxValue = 1;
        perlinVerticalShiftSlider.value = LoadingManager.instance.lastGameConfig.perlinShiftV;
        perlinVerticalShiftSlider.onValueChanged.AddListener(OnPerlinVerticalShiftSliderChanged);
        perlinHorizontalShiftSlider.minValue = 0;
        perlinHorizontalShiftSlider.maxValue = 1;
        perlinHorizontalShiftSlider.value = LoadingManager.instance.lastGameConfig.perlinShiftH;
        perlinHorizontalShiftSlider.onValueChanged.AddListener(OnPerlinHorizontalShiftSliderChanged);

        // Pushes the whole config into the controls without triggering handlers, then draws the
        // first preview.
        RefreshMapSettingsWithoutNotify();
	}

	public void Refresh()
	{

	}

	/// <summary>
	/// Closing always succeeds; the tab is hidden and true is returned.
	/// </summary>
	public bool OnTabClose()
	{
		return OnClose();
	}

	/// <summary>
	/// Switching away behaves like closing and ignores the target tab.
	/// </summary>
	public bool OnTabSwitch(IUITabItem toTab)
	{
		return OnClose();
	}

	private bool OnClose()
	{
		gameObject.SetActive(false);
		return true;
	}

	public void Open()
	{
		// Registers this tab with the new-game page before making it visible.
		newGameScript.SetActiveTab(this, NewGamePageType.CreateMap);
		gameObject.SetActive(true);
	}

	private void OnMapSizeChanged(int index)
	{
		// The dropdown index is valid for mapSizes because both were built from the same sorted
		// list.
		LoadingManager.instance.lastGameConfig.selectedMapSize = mapSizes[index];
		GeneratePreview();
	}

	public void OnMountainPresetSelected(int option)
	{
		// The option index maps through mountainTemplates, which was built in the same order as
		// the dropdown options.
		LoadingManager.instance.lastGameConfig.mountainPreset = mountainTemplates[option];
        UpdateMapSettingsImportCode();
    }
	public void OnClimatePresetSelected(int option)
	{
		LoadingManager.instance.lastGameConfig.climatePreset = climateTemplates[option];
        UpdateMapSettingsImportCode();
    }

    public void OnRiverTypeSliderChanged(float value)
    {
        // With whole-number steps, a slider value of 2 becomes (LineType)2.
        LoadingManager.instance.lastGameConfig.riverType = (LineType)value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }

    public void OnSeaTypeSliderChanged(float value)
    {
        // The sea slider value is cast to SideType. A fractional value is truncated toward zero by
        // the cast.
        LoadingManager.instance.lastGameConfig.seaType = (SideType)value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }

    public void OnPerlinZoomSliderChanged(float value)
	{
		LoadingManager.instance.lastGameConfig.perlinZoom = value;
		UpdateMapSettingsImportCode();
        GeneratePreview();
    }
    public void OnPerlinVerticalShiftSliderChanged(float value)
    {
        LoadingManager.instance.lastGameConfig.perlinShiftV = value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }
    public void OnPerlinHorizontalShiftSliderChanged(float value)
    {
        LoadingManager.instance.lastGameConfig.perlinShiftH = value;
		UpdateMapSettingsImportCode();
        GeneratePreview();
    }

	public void OnOverlayInvertedValueChanged(bool value)
	{
        // The map type is marked Custom before the new overlay value is stored.
        OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.overlayTerrainInverted = value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
	}

	public void OnOverlayOverMountainValueChanged(bool value)
    {
        OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.overlayTerrainOverMountains = value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }

	public void OnOverlayOverWaterValueChanged(bool value)
    {
        OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.overlayTerrainOverWater = value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }

	public void OnOverlayIntensitySliderValueChanged(float value)
	{
        OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.overlayTerrainIntensity = value;
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }

	public void OnOverlayTerrainTypeSelected(int val)
	{
        OnMapTypeSettingsValueModified();
        // The dropdown index is converted to the terrain enum through overlayTerrainTypes.
        LoadingManager.instance.lastGameConfig.overlayTerrainType = overlayTerrainTypes[val];
        UpdateMapSettingsImportCode();
        GeneratePreview();
    }

	public void OnIslandsSliderChanged(float val)
	{
		// Raising islands pushes every higher threshold up to match it, and none are pulled down.
		// For example, islands 0.1→0.5 with water 0.3, sand 0.4 and grass 0.6 sets water and sand
		// to 0.5 and leaves grass at 0.6.
		OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.islandsLevel = val;
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > waterSlider.value)
		{
			// The slider is moved silently so its own handler does not run, and the matching
			// config field is written by hand next to it.
			waterSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.waterLevel = val;
		}
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > sandSlider.value)
		{
			sandSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.sandLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > grassSlider.value)
		{
			grassSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.grassLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > forestSlider.value)
		{
			forestSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.forestLevel = val;
        }
        UpdateMapSettingsImportCode();
        GeneratePreview();
	}

	public void OnWaterSliderChanged(float val)
	{
		// Water sits second, so it can pull islands down and push sand, grass and forest up.
		OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.waterLevel = val;
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < islandsSlider.value)
		{
			islandsSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.islandsLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > sandSlider.value)
		{
			sandSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.sandLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > grassSlider.value)
		{
			grassSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.grassLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > forestSlider.value)
		{
			forestSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.forestLevel = val;
        }
        UpdateMapSettingsImportCode();
        GeneratePreview();
	}

	public void OnSandSliderChanged(float val)
	{
		// Sand can pull islands and water down and push grass and forest up. For example, sand
		// 0.4→0.2 with islands 0.1 and water 0.3 lowers water to 0.2 and leaves islands at 0.1.
		OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.sandLevel = val;
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < islandsSlider.value)
		{
			islandsSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.islandsLevel = val;
        }
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < waterSlider.value)
		{
			waterSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.waterLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > grassSlider.value)
		{
			grassSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.grassLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > forestSlider.value)
		{
			forestSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.forestLevel = val;
        }
        UpdateMapSettingsImportCode();
        GeneratePreview();
	}

	public void OnGrassSliderChanged(float val)
	{
		// Grass can pull islands, water and sand down and push forest up.
		OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.grassLevel = val;
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < islandsSlider.value)
		{
			islandsSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.islandsLevel = val;
        }
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < waterSlider.value)
		{
			waterSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.waterLevel = val;
        }
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < sandSlider.value)
		{
			sandSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.sandLevel = val;
        }
		//In case this new terrain value is now bigger than not already, update that slider too
		if (val > forestSlider.value)
		{
			forestSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.forestLevel = val;
        }
        UpdateMapSettingsImportCode();
        GeneratePreview();
	}

	public void OnForestSliderChanged(float val)
	{
		// Forest is the top threshold, so lowering it only pulls the four lower ones down to the
		// new value.
		OnMapTypeSettingsValueModified();
        LoadingManager.instance.lastGameConfig.forestLevel = val;
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < islandsSlider.value)
		{
			islandsSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.islandsLevel = val;
        }
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < waterSlider.value)
		{
			waterSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.waterLevel = val;
        }
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < sandSlider.value)
		{
			sandSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.sandLevel = val;
        }
		//In case this new terrain value is now smaller than not already, update that slider too
		if (val < grassSlider.value)
		{
			grassSlider.SetValueWithoutNotify(val);
            LoadingManager.instance.lastGameConfig.grassLevel = val;
        }
        UpdateMapSettingsImportCode();
        GeneratePreview();
	}

    public void OnRandomizeMapSettings()
    {
        // The map type is switched to Custom first, because every terrain field below is
        // overwritten.
        OnMapTypeSettingsValueModified();

        // The chained float ranges keep the threshold order. Islands stays at or below 0.2, which
        // is water's lower bound, and each later range starts at the previous value. For example,
        // water 0.3 gives sand in 0.3..0.5, then grass in sand..0.75, then forest in grass..1.
        float islands = UnityEngine.Random.Range(0.0f, 0.2f);
        LoadingManager.instance.lastGameConfig.islandsLevel = islands;

        float water = UnityEngine.Random.Range(0.2f, 0.4f);
        LoadingManager.instance.lastGameConfig.waterLevel = water;

        float sand = UnityEngine.Random.Range(water, 0.5f);
        LoadingManager.instance.lastGameConfig.sandLevel = sand;

        float grass = UnityEngine.Random.Range(sand, 0.75f);
        LoadingManager.instance.lastGameConfig.grassLevel = grass;

        float forest = UnityEngine.Random.Range(grass, 1.0f);
        LoadingManager.instance.lastGameConfig.forestLevel = forest;

        int overlayTerrainOption = UnityEngine.Random.Range(0, overlayTerrainTypes.Count - 1);
        LoadingManager.instance.lastGameConfig.overlayTerrainType = overlayTerrainTypes[overlayTerrainOption];

        float overlayIntensity = UnityEngine.Random.Range(0.0f, 1.0f);
        LoadingManager.instance.lastGameConfig.overlayTerrainIntensity = overlayIntensity;

        // Each overlay flag is set with a probability of about one half.
        bool overlayOverMountains = UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f;
        LoadingManager.instance.lastGameConfig.overlayTerrainOverMountains = overlayOverMountains;

        bool overlayOverWater = UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f;
        LoadingManager.instance.lastGameConfig.overlayTerrainOverWater = overlayOverWater;

        bool overlayInverted = UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f;
        LoadingManager.instance.lastGameConfig.overlayTerrainInverted = overlayInverted;

        // The integer form of Random.Range excludes the upper bound, so this yields
        // 0..riverTypesCount-1, matching the river slider's range.
        int riverTypeOption = UnityEngine.Random.Range(0, riverTypesCount);
        LoadingManager.instance.lastGameConfig.riverType = (LineType)riverTypeOption;

        int seaTypeOption = UnityEngine.Random.Range(0, seaTypesCount);
        LoadingManager.instance.lastGameConfig.seaType = (SideType)seaTypeOption;

        int mountainOption = UnityEngine.Random.Range(0, mountainTemplates.Count - 1);
        LoadingManager.instance.lastGameConfig.mountainPreset = mountainTemplates[mountainOption];

        int climateOption = UnityEngine.Random.Range(0, climateTemplates.Count - 1);
        LoadingManager.instance.lastGameConfig.climatePreset = climateTemplates[climateOption];

        float perlinZoom = UnityEngine.Random.Range(0.0f, 1.0f);
        LoadingManager.instance.lastGameConfig.perlinZoom = perlinZoom;
        float perlinShiftV = UnityEngine.Random.Range(0.0f, 1.0f);
        LoadingManager.instance.lastGameConfig.perlinShiftV = perlinShiftV;
        float perlinShiftH = UnityEngine.Random.Range(0.0f, 1.0f);
        LoadingManager.instance.lastGameConfig.perlinShiftH = perlinShiftH;


        // The config is written directly, not through the controls, so the code string and the
        // controls are refreshed afterwards. The refresh also draws the preview.
        UpdateMapSettingsImportCode();
        RefreshMapSettingsWithoutNotify();
    }
    
    /// <summary>
    /// Called at the start of each threshold and overlay handler, and by OnRandomizeMapSettings. It
    /// marks the config as Custom once, when another map type was selected.
    /// </summary>
    private void OnMapTypeSettingsValueModified()
	{
		if (!customMapTypeToggle.toggle.isOn)
		{
			// The Toggle's change event is not raised here. The switch to Custom is mirrored into
			// the config by the next line.
			customMapTypeToggle.toggle.SetIsOnWithoutNotify(true);
			LoadingManager.instance.lastGameConfig.SetMapTypeName(MapTypeName.Custom);			
		}
	}

	public void OnMapSettingsImportConfirmCodeClicked()
	{
		string importString = mapSettingsImportCodeInputField.text;
		
		// The parser receives the raw field text. Its boolean result decides only which error
		// labels show.
		bool primaryParsingSucceeded = LoadingManager.instance.lastGameConfig.ParseMapTypeDefinitionString(importString);

		if (!primaryParsingSucceeded)
		{
			mapSettingsImportErrorLabel.gameObject.SetActive(true);
			// The wrapper holds both error labels and is shown when either one is active.
			mapSettingsImportErrorWrapper.gameObject.SetActive(true);
		}
		else
		{
			mapSettingsImportErrorLabel.gameObject.SetActive(false);
			// A successful parse clears the code error. The wrapper stays visible only while the
			// template-name error is showing.
			mapSettingsImportErrorWrapper.gameObject.SetActive(mapSettingsImportTemplateErrorLabel.activeInHierarchy);
		}
		// The controls and preview are refreshed from the config after both success and failure.
		RefreshMapSettingsWithoutNotify();
    }
    
	/// <summary>
	/// Rewrites the code field from the config after each setting change, so copying it captures
	/// the current settings. Because the text now comes from the config, any earlier parse error is
	/// cleared.
	/// </summary>
	public void UpdateMapSettingsImportCode()
	{
		mapSettingsImportCodeInputField.SetTextWithoutNotify(LoadingManager.instance.lastGameConfig.GetMapTypeDefinitionString());
		mapSettingsImportErrorLabel.gameObject.SetActive(false);
		mapSettingsImportErrorWrapper.gameObject.SetActive(mapSettingsImportTemplateErrorLabel.activeInHierarchy);
	}

	private UIMapTypeToggle SpawnMapTypeToggle(MapTypeName mapTypeName)
	{
		//Spawn toggles
		GameObject mapTypeToggleObject = Instantiate(gameMapToggle.gameObject, gameMapToggleGroup);
		UIMapTypeToggle mapTypeToggle = mapTypeToggleObject.GetComponent<UIMapTypeToggle>();
		mapTypeToggle.SetMapType(mapTypeName);
		mapTypeToggleObject.SetActive(true);
		// Only the toggle whose name equals the config's map type starts on. The initial state is
		// set without notification.
		mapTypeToggle.toggle.SetIsOnWithoutNotify(mapTypeName == LoadingManager.instance.lastGameConfig.mapTypeName);
		// Choosing a map type reloads all the controls and the import code from the config.
		mapTypeToggle.onMapTypeToggleIsOn.AddListener(RefreshMapSettingsWithoutNotify);
		mapTypeToggle.onMapTypeToggleIsOn.AddListener(UpdateMapSettingsImportCode);
		return mapTypeToggle;
	}

	
	/// <summary>
	/// Pushes every stored config value into its control silently. No handler runs, so the config
	/// is not rewritten and no cascade of previews starts. The method ends with a single preview.
	/// </summary>
	public void RefreshMapSettingsWithoutNotify()
	{
		islandsSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.islandsLevel);
		waterSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.waterLevel);
		sandSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.sandLevel);
		grassSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.grassLevel);
		forestSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.forestLevel);
		// Enum values are turned back into dropdown indices with IndexOf on the same lists used by
		// the handlers.
		overlayTerrainType.SetValueWithoutNotify(overlayTerrainTypes.IndexOf(LoadingManager.instance.lastGameConfig.overlayTerrainType));
		overlayIntensitySlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.overlayTerrainIntensity);
		overlayOverMountains.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.overlayTerrainOverMountains, false);
		overlayOverWater.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.overlayTerrainOverWater, false);
		overlayInverted.SetIsOnWithoutNotify(LoadingManager.instance.lastGameConfig.overlayTerrainInverted, false);
        // Enums are cast to int for the sliders, which reverses the casts in the river and sea
        // handlers.
        riverTypeSlider.SetValueWithoutNotify(((int)LoadingManager.instance.lastGameConfig.riverType));
        seaTypeSlider.SetValueWithoutNotify(((int)LoadingManager.instance.lastGameConfig.seaType));
        mountainPresetDropdown.SetValueWithoutNotify(mountainTemplates.IndexOf(LoadingManager.instance.lastGameConfig.mountainPreset));
		climatePresetDropdown.SetValueWithoutNotify(climateTemplates.IndexOf(LoadingManager.instance.lastGameConfig.climatePreset));
		perlinZoomSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.perlinZoom);
        perlinVerticalShiftSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.perlinShiftV);
        perlinHorizontalShiftSlider.SetValueWithoutNotify(LoadingManager.instance.lastGameConfig.perlinShiftH);

        GeneratePreview();
	}

	private void OnCopySeed()
	{
		// Copies the field text, which after any submit or reroll matches worldGenerateSeed.
		GUIUtility.systemCopyBuffer = seedField.text;
	}

	private void OnCopyTerrainImportCode()
	{
		GUIUtility.systemCopyBuffer = mapSettingsImportCodeInputField.text;
	}

	/// <summary>
	/// Text that int.TryParse rejects, such as "abc" or "3000000000" (too large for int), leaves
	/// the seed unchanged and restores the field to the current seed. The preview is redrawn in
	/// both cases.
	/// </summary>
	private void OnSeedSubmitted(string stringValue)
	{
		if (int.TryParse(stringValue, out int seed))
		{
            LoadingManager.instance.worldGenerateSeed = seed;
		}
		else
		{
			seedField.SetTextWithoutNotify(LoadingManager.instance.worldGenerateSeed.ToString());
		}
        GeneratePreview();
    }

	private void OnReRollSeed()
	{
        // The integer Range excludes int.MaxValue, so seeds fall in 0..int.MaxValue-1.
        LoadingManager.instance.worldGenerateSeed = UnityEngine.Random.Range(0, int.MaxValue);
		seedField.SetTextWithoutNotify(LoadingManager.instance.worldGenerateSeed.ToString());
        GeneratePreview();
    }

	/// <summary>
	/// Load and Delete are enabled for any real template, meaning any index below the trailing
	/// "none" entry.
	/// </summary>
	public void OnMapSettingsImportTemplatesDropdownChanged(int value)
	{
		mapSettingsImportDeleteTemplate.interactable = value < mapSettingsImportTemplatesDropdown.options.Count - 1;
		mapSettingsImportLoadTemplate.interactable = value < mapSettingsImportTemplatesDropdown.options.Count - 1;
	}

	/// <summary>
	/// Passing true enters name entry: the template list and its buttons hide and the name field
	/// appears. Passing false returns to browsing.
	/// </summary>
	public void ToggleStoreMapSettingsImportMode(bool val)
	{
		mapSettingsImportStoreTemplate.interactable = !val;
		mapSettingsImportRandomize.interactable = !val;
		mapSettingsImportTemplatesDropdown.gameObject.SetActive(!val);
		mapSettingsImportLoadTemplate.gameObject.SetActive(!val);
		mapSettingsImportDeleteTemplate.gameObject.SetActive(!val);
		mapSettingsImportTemplateNameInputField.gameObject.SetActive(val);
		mapSettingsImportConfirmTemplateName.gameObject.SetActive(val);
		//Reset the error labels for template saving
		if (!val)
		{			
			mapSettingsImportTemplateErrorLabel.gameObject.SetActive(false);
			mapSettingsImportErrorWrapper.gameObject.SetActive(mapSettingsImportErrorLabel.activeInHierarchy);
		}
	}

	public void OnMapSettingsImportStoreTemplateClick()
	{
		ToggleStoreMapSettingsImportMode(true);
	}

	public void OnMapSettingsImportLoadTemplateClick()
	{
		// The index check excludes the "none" entry, so the value can index the template list
		// directly.
		if (mapSettingsImportTemplatesDropdown.value < mapSettingsImportTemplatesDropdown.options.Count - 1)
		{
			MapImportSettingsTemplate template = LoadingManager.instance.importSettingsTemplates.mapImportSettingsTemplates[mapSettingsImportTemplatesDropdown.value];
			// The text setter fires onValueChanged but not onSubmit, so OnSeedSubmitted does not
			// run. The seed is parsed here instead.
			mapSettingsImportCodeInputField.text = template.importCode;
			seedField.text = template.seed;
			// If the stored seed text does not parse, the field shows it but worldGenerateSeed
			// keeps its old value.
			if (int.TryParse(template.seed, out int seed))
			{
                LoadingManager.instance.worldGenerateSeed = seed;
			}
			// Reuses the confirm path to parse the loaded code, update the error labels and
			// refresh the controls and preview.
			OnMapSettingsImportConfirmCodeClicked();
		}
	}

	public void OnMapSettingsImportDeleteTemplateClick()
	{
		if (mapSettingsImportTemplatesDropdown.value < mapSettingsImportTemplatesDropdown.options.Count - 1)
		{
			// Removes the template from the store and the option from the dropdown at the same
			// index, so the two lists stay aligned.
			LoadingManager.instance.importSettingsTemplates.RemoveMapSettingsTemplate(mapSettingsImportTemplatesDropdown.value);
			mapSettingsImportTemplatesDropdown.options.RemoveAt(mapSettingsImportTemplatesDropdown.value);
			// Selection falls back to the trailing "none" entry, and the call below then disables
			// Load and Delete.
			mapSettingsImportTemplatesDropdown.SetValueWithoutNotify(mapSettingsImportTemplatesDropdown.options.Count - 1);
			mapSettingsImportTemplatesDropdown.RefreshShownValue();
			OnMapSettingsImportTemplatesDropdownChanged(mapSettingsImportTemplatesDropdown.options.Count - 1);
		}
	}

	public void OnMapSettingsImportConfirmTemplateNameClick()
	{
		// An empty name is rejected by showing the template error. In that case nothing is stored
		// and name entry stays open.
		if (mapSettingsImportTemplateNameInputField.text != "")
		{
			LoadingManager.instance.importSettingsTemplates.AddMapSettingsTemplate(mapSettingsImportTemplateNameInputField.text, mapSettingsImportCodeInputField.text, seedField.text);
			// The "none" entry is removed and re-added so it stays last. For example, [A, B, None]
			// becomes [A, B, C, None], and index 2 selects the new template C.
			mapSettingsImportTemplatesDropdown.options.RemoveAt(mapSettingsImportTemplatesDropdown.options.Count - 1);
			mapSettingsImportTemplatesDropdown.options.Add(new TMP_Dropdown.OptionData(mapSettingsImportTemplateNameInputField.text));
			mapSettingsImportTemplatesDropdown.options.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("NoneLabelFeminine")));
			mapSettingsImportTemplatesDropdown.SetValueWithoutNotify(mapSettingsImportTemplatesDropdown.options.Count - 2);
			mapSettingsImportTemplatesDropdown.RefreshShownValue();
			// The new template is selected, so Load and Delete become enabled.
			OnMapSettingsImportTemplatesDropdownChanged(mapSettingsImportTemplatesDropdown.options.Count - 2);
			mapSettingsImportTemplateNameInputField.text = "";
			ToggleStoreMapSettingsImportMode(false);
		}
		else
		{
			mapSettingsImportTemplateErrorLabel.gameObject.SetActive(true);
			mapSettingsImportErrorWrapper.gameObject.SetActive(true);
		}
	}
    
	/// <summary>
	/// Runs the world generator on data built from the config and paints one pixel per map cell.
	/// The result replaces the preview texture.
	/// </summary>
	public void GeneratePreview()
	{
        // GenerateWorld runs between WorldManager's two seed calls. Any added generation step
        // belongs between them.
        WorldManager.instance.SetGenerateWorldSeed();
        WorldManager.instance.worldGenerator.GenerateWorld(LoadingManager.instance.lastGameConfig.CreateGenerateWorldData(), out int[,] terrain, out int[,] heightMap);


		Dictionary<TerrainTypeName, Color> colors = new Dictionary<TerrainTypeName, Color>();
		foreach (WorldGenerator.TerrainPreviewColor ptc in WorldManager.instance.worldGenerator.previewColors)
		{
			// Dictionary.Add throws if previewColors lists the same terrain twice. Any terrain
			// missing a color makes the lookup below throw.
			colors.Add(ptc.terrainTypeName, ptc.color);
		}

		List<Vector3Int> toBeSpawnedBridgePositions = WorldManager.instance.worldGenerator.toBeSpawnedBridgePositions;
        Color bridgeColor = WorldManager.instance.worldGenerator.bridgeColor;

        Vector2Int dimensions = LoadingManager.instance.lastGameConfig.selectedMapSize;

		// The texture dimensions come from the selected map size, which must match the size of the
		// terrain array returned by the generator.
		Color[] pixels = new Color[dimensions.x * dimensions.y];
		for(int i = 0; i < dimensions.x; i++)
		{
			for (int j = 0; j < dimensions.y; j++)
			{
				TerrainTypeName terrainTypeName = (TerrainTypeName)terrain[i, j];
				// Undefined cells are drawn with the Clay color.
				if (terrainTypeName == TerrainTypeName.Undefined)
                    terrainTypeName = TerrainTypeName.Clay;

                // Water cells whose coordinates, with z = 0, appear in the bridge list get the
                // bridge color instead. List.Contains scans the whole list for each water cell.
                if (terrainTypeName == TerrainTypeName.Water && toBeSpawnedBridgePositions.Contains(new Vector3Int(i, j, 0)))
				{
                    // The pixel array is row-major with j as the row. On a 128-wide map, cell
                    // (3,2) goes to 3 + 2*128 = 259, matching SetPixels' bottom-to-top row order.
                    pixels[i + j * dimensions.x] = bridgeColor;
                    continue;
                }

                pixels[i + j * dimensions.x] = colors[terrainTypeName];
			}
		}

		// Each call allocates a new texture, so the previous one is destroyed first.
		if (lastTexture != null)
			Destroy(lastTexture);
		lastTexture = new Texture2D(dimensions.x, dimensions.y, TextureFormat.RGBA32, false);
		lastTexture.SetPixels(pixels);
		// Apply uploads the pixel data so the RawImage shows the new image.
		lastTexture.Apply();
		
		previewImage.texture = lastTexture;
        WorldManager.instance.SetRandomSeed();
    }
}
