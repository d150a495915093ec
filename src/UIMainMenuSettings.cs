/*
 * Builds and runs the settings dialogue. Init reads the current values from the sound, camera,
 * notification, build, weather, game, UI, NPC, localization and font managers into the controls,
 * then attaches listeners so later changes go straight back to those managers. Display, window
 * mode, resolution and refresh rate are rebuilt by RefreshMonitorSettings from Unity's Screen API
 * on enable, after every screen-change coroutine and when displays change; dropdown indices map to
 * values through parallel lists. A language change waits for a confirmation dialogue and then
 * re-localizes the autosave, window-mode and font lists. Open blocks main-menu input and Close
 * restores it and saves the config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using System.IO;
using TMPro;

public class UIMainMenuSettings : MonoBehaviour, IUIDialogue {
    /// <summary>
    /// Screen wrapper that Open renders, Close animates to Closed and IsCached reads its cached
    /// flag from.
    /// </summary>
    public UIDeskScreen UIDeskScreenScript;
    public Button goBackButton;
    public SliderValueDisplay sfxVolume;
    public Toggle sfxToggle;
    public SliderValueDisplay musicVolume;
    public Toggle musicToggle;
    public SliderValueDisplay uiScale;
    public Toggle tutorialTipToggle;
    public Toggle frequentMusic;
    public TMP_Dropdown languageDropdown;
    public TMP_Dropdown displayDropdown;
    public TMP_Dropdown resolutionDropdown;
    public TMP_Dropdown windowModeDropdown;
    public TMP_Dropdown refreshDropdown;
    public SliderValueDisplay cameraSpeed;
    public Toggle mouseLock;
    public Toggle vegetationWindShader;
    public Toggle displayWeatherEffect;
    public TMP_Dropdown autosaveFrequencyDropdown;
    public TMP_Dropdown fontMainDropdown;
    public TMP_Dropdown fontSecondaryDropdown;
    public Button unityPrivacyPolicy;
    public Button rebindKeysButton;
    public TMP_Dropdown screenshotFormatDP;
    public Button openScreenshotFolder;
    public Toggle uploadScreensToSteam;
    public GameObject mainTextTester;
    public GameObject secondaryTextTester;
    public GameObject unsupportedOptionLabel;
    public Toggle serializePathfinding;
    public Toggle statusMonitorOnTop;
    public Toggle contrastedHUD;
    /// <summary>
    /// Unity's FormerlySerializedAs maps data serialized under the given name onto this field, so
    /// the toggle reference is kept in existing scenes.
    /// </summary>
    [FormerlySerializedAs("autoDelayStayRequests")]
    public Toggle settlementRequestsPopup;
    /// <summary>
    /// Dropdown index of the last confirmed language, used by OnNewLanguageDeclined to put the
    /// selection back without firing the listener.
    /// </summary>
    private int lastLanguageIndex;
    /// <summary>
    /// Parallel to the language dropdown options: entry i is the LanguageID shown at index i, with
    /// Undefined left out. Filled only when Init runs in the main menu.
    /// </summary>
    private List<LanguageID> languageOptionValues;
    /// <summary>
    /// Parallel to the autosave dropdown: entry i is the frequency passed to LoadingManager when
    /// option i is picked.
    /// </summary>
    private List<int> autosaveFrequencies;
    /// <summary>
    /// Grows to 1 over half a second in Update; starting at 1 lets the first SFX volume change play
    /// its click at once.
    /// </summary>
    private float playSFXtimer = 1.0f;

    /// <summary>
    /// Fonts that support the active language, in the same order as fontMainDropdown's options, so
    /// OnMainFontChanged can index it directly.
    /// </summary>
    private List<FontOption> mainFontOptions;
    private List<FontOption> secondaryFontOptions;

    /// <summary>
    /// Modes in Enum.GetValues order, matching the window-mode dropdown options.
    /// </summary>
    private List<FullScreenMode> fullscreenModes;
    /// <summary>
    /// Set when a requested screen setting did not hold; the next RefreshMonitorSettings shows
    /// unsupportedOptionLabel once and clears the flag.
    /// </summary>
    private bool hadWrongResolution = false;
    /// <summary>
    /// Distinct width/height pairs, sorted largest first and parallel to the resolution dropdown.
    /// </summary>
    private List<(int, int)> resolutions;
    /// <summary>
    /// Refresh rates for the current resolution, highest first, parallel to the refresh dropdown.
    /// </summary>
    private List<int> refreshRates;

    public GameObject GetParentGameObject() {
        return gameObject;
    }

    public bool IsCached() {
        return UIDeskScreenScript.isCached;
    }

    public void InitForCache() {

    }

    public UIDialogueName GetName() {
        return UIDialogueName.Settings;
    }

    /// <summary>
    /// Turns off main-menu interaction and the options input map while the dialogue is shown; Close
    /// turns both back on.
    /// </summary>
    public void Open() {
        UIManager.instance.ToggleMainMenuInteractivity(false);
        PlayerManager.instance.ToggleOptionsMap(false);
        UIDeskScreenScript.Render();
    }

    /// <summary>
    /// Returns true whatever forceClose is, so this dialogue never refuses to close.
    /// </summary>
    public bool Close(bool forceClose) {
        UIManager.instance.ToggleMainMenuInteractivity(true);
        PlayerManager.instance.ToggleOptionsMap(true);
        // Settings changed through the listeners are written to the config only here, when the
        // dialogue closes.
        LoadingManager.instance.SerializeConfigData();
        UIDeskScreenScript.SetAnimationState(UIDeskScreenAnimationState.Closed);
        return true;
    }

    /// <summary>
    /// Controls get their current values before their listeners are attached further down, so
    /// filling them pushes nothing back into the managers. Controls whose listener is attached
    /// first use the WithoutNotify setters instead.
    /// </summary>
    public void Init() {
        mainTextTester.gameObject.SetActive(false);
        secondaryTextTester.gameObject.SetActive(false);
        // Closing goes through UIManager rather than calling Close directly, so the manager's own
        // dialogue handling runs as well.
        goBackButton.onClick.AddListener(() => UIManager.instance.CloseUIDialogue(this, false));
        // The slider takes whole percent: a normalized volume of 0.756 becomes 75.6, truncated to
        // 75.
        sfxVolume.SetValue((int)(SoundManager.instance.allSFXMixerGroup.GetVolumeNormalized() * 100.0f));
        musicVolume.SetValue((int)(SoundManager.instance.musicSoundGroup.mixerGroupController.GetVolumeNormalized() * 100.0f));
        uiScale.SetPercentageValue(UIManager.instance.GetUIScaleNormalized());
        cameraSpeed.SetPercentageValue(CameraManager.instance.GetCameraSpeedNormalized());
        tutorialTipToggle.isOn = NotificationManager.instance.GetIsTutorialTipsEnabled();
        frequentMusic.isOn = SoundManager.instance.GetLoopMusicFlag();
        // The toggle reflects the muted state, and ToggleSFX passes its value back to ToggleMuted.
        sfxToggle.isOn = SoundManager.instance.allSFXMixerGroup.IsMuted();
        musicToggle.isOn = SoundManager.instance.musicSoundGroup.mixerGroupController.IsMuted();
        mouseLock.isOn = CameraManager.instance.GetMouseIsLockedToWindow();
        vegetationWindShader.SetIsOnWithoutNotify(BuildManager.instance.GetUseVegetationWindShader());
        displayWeatherEffect.SetIsOnWithoutNotify(WeatherManager.instance.GetDisplayWeatherEffects());
        // The key bindings screen is made as its own dialogue and needs Init before Open, the same
        // order this dialogue uses.
        rebindKeysButton.onClick.AddListener(() => {
            UIMainMenuKeybinding ui = UIManager.instance.InstantiateUIDialogue(UIDialogueName.KeyBindings, false) as UIMainMenuKeybinding;
            ui.Init();
            ui.Open();
        });
        unityPrivacyPolicy.onClick.AddListener(() => {
            UIPrivacyPolicyScreen ui = UIManager.instance.InstantiateUIDialogue(UIDialogueName.PrivacyPolicy, false) as UIPrivacyPolicyScreen;
            ui.Init();
            ui.Open();
        });

        displayDropdown.onValueChanged.AddListener(OnDisplayChange);
        refreshDropdown.onValueChanged.AddListener(OnRefreshRateChange);
        windowModeDropdown.onValueChanged.AddListener(OnFullscreenChange);
        resolutionDropdown.onValueChanged.AddListener(OnResolutionChange);
        languageDropdown.onValueChanged.AddListener(OnLanguageChanged);
        sfxVolume.onValueChanged.AddListener(SFXVolumeChanged);
        // The music slider is bound straight to the mixer controller, so unlike SFXVolumeChanged
        // it plays no click sound.
        musicVolume.onValueChanged.AddListener(SoundManager.instance.musicSoundGroup.mixerGroupController.SetVolumeNormalized);
        uiScale.onValueChanged.AddListener(SetUIScale);
        tutorialTipToggle.onValueChanged.AddListener(ToggleTutorialTips);
        frequentMusic.onValueChanged.AddListener(FrequentMusicToggle);
        sfxToggle.onValueChanged.AddListener(ToggleSFX);
        musicToggle.onValueChanged.AddListener(ToggleMusic);
        mouseLock.onValueChanged.AddListener(ToggleMouseLock);
        vegetationWindShader.onValueChanged.AddListener(ToggleVegetationWindShader);
        displayWeatherEffect.onValueChanged.AddListener(ToggleDisplayWeatherEffectsShader);
        // This static event is subscribed in Init and unsubscribed in OnDestroy.
        Display.onDisplaysUpdated += OnDisplayUpdated;
        
        
        // Option order must match the ScreenshotFormat values, because the index is cast to
        // ScreenshotFormat in both directions (here and in OnScreenshotFormatOptionSelected).
        screenshotFormatDP.options = new List<TMP_Dropdown.OptionData>() { new TMP_Dropdown.OptionData(ScreenshotFormat.PNG.ToString()), new TMP_Dropdown.OptionData(ScreenshotFormat.JPG.ToString()) };
        screenshotFormatDP.SetValueWithoutNotify((int)CameraManager.instance.screenshotFormat);
        uploadScreensToSteam.SetIsOnWithoutNotify(CameraManager.instance.storeScreenshotsOnSteam);
        
        // The Steam upload row is hidden, though its value is still loaded and its listener
        // attached.
        uploadScreensToSteam.transform.parent.gameObject.SetActive(false);
        openScreenshotFolder.onClick.AddListener(OnOpenScreenFolder);
        uploadScreensToSteam.onValueChanged.AddListener(OnUploadScreensToSteamChanged);
        screenshotFormatDP.onValueChanged.AddListener(OnScreenshotFormatOptionSelected);
        autosaveFrequencyDropdown.onValueChanged.AddListener(OnAutosaveValueChanged);
        cameraSpeed.onValueChanged.AddListener(CameraSpeedChanged);
        serializePathfinding.onValueChanged.AddListener(OnSerializePathfindingChanged);
        // Listener attached first, so the value is set without notify to avoid calling
        // ToggleSerializePathfinding with the value it already has.
        serializePathfinding.SetIsOnWithoutNotify(GameManager.instance.serializePathfinding);
        statusMonitorOnTop.onValueChanged.AddListener(OnStatusMonitorOnTopChanged);
        statusMonitorOnTop.SetIsOnWithoutNotify(UIManager.instance.statusMonitorOnTop);
        contrastedHUD.onValueChanged.AddListener(OnContrastedHUDChanged);
        contrastedHUD.SetIsOnWithoutNotify(UIManager.instance.contrastedHUD);
        settlementRequestsPopup.onValueChanged.AddListener(OnSettlementRequestsPopupChanged);
        settlementRequestsPopup.SetIsOnWithoutNotify(NPCManager.instance.settlementRequestsPopup);
        PopulateAutosaveOptions();
        LanguageID currentLanguage = LocalizationManager.GetActiveLocale();
        // Language can only be changed from the main menu; elsewhere the whole dropdown row is
        // hidden and languageOptionValues stays null.
        if (LoadingManager.instance.IsInMainMenu()) {
            List<TMP_Dropdown.OptionData> dropDownOptions = new List<TMP_Dropdown.OptionData>();
            languageOptionValues = new List<LanguageID>();
            int value = 0;
            // Walks the enum in declaration order; OnNewLanguageAccepted repeats the same walk so
            // its relabelling lines up with these indices.
            foreach (object enumeration in Enum.GetValues(typeof(LanguageID))) {
                if ((LanguageID)enumeration == LanguageID.Undefined) {
                    continue;
                }
                dropDownOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetDisplayName((LanguageID)enumeration),
                    LocalizationManager.GetLanguageIcon((LanguageID)enumeration)));
                languageOptionValues.Add((LanguageID)enumeration);
                // Records the dropdown position of the active language; if it matches no entry the
                // selection stays at 0.
                if (currentLanguage == (LanguageID)enumeration) {
                    value = dropDownOptions.Count - 1;
                }
            }
            languageDropdown.options = dropDownOptions;
            languageDropdown.SetValueWithoutNotify(value);
            lastLanguageIndex = value;
        } else {
            languageDropdown.transform.parent.gameObject.SetActive(false);
        }

        // Fills the font dropdowns before their listeners exist, so the initial selection does not
        // call back into FontManger.
        RefreshFontOptions();
        fontMainDropdown.onValueChanged.AddListener(OnMainFontChanged);
        fontSecondaryDropdown.onValueChanged.AddListener(OnSecondaryFontChanged);
        // Fonts can only be changed in the main menu; in game the dropdowns are shown but locked.
        fontMainDropdown.interactable = LoadingManager.instance.IsInMainMenu();
        fontSecondaryDropdown.interactable = LoadingManager.instance.IsInMainMenu();
    }

    public void OnStatusMonitorOnTopChanged(bool val) {
        UIManager.instance.ToggleStatusMonitorOnTop(val);
    }

    public void OnSerializePathfindingChanged(bool val) {
        GameManager.instance.ToggleSerializePathfinding(val);
    }

    public void OnContrastedHUDChanged(bool val) {
        UIManager.instance.ToggleContrasedHUD(val);
    }

    public void OnSettlementRequestsPopupChanged(bool val) {
        NPCManager.instance.ToggleSettlementRequestsPopup(val);
    }

    /// <summary>
    /// Rebuilt every time the dialogue is shown, because displays, resolution or language may have
    /// changed while it was hidden.
    /// </summary>
    private void OnEnable() {
        RefreshMonitorSettings();
        RefreshFontOptions();
    }

    private void OnDestroy() {
        Display.onDisplaysUpdated -= OnDisplayUpdated;
    }

    /// <summary>
    /// Each font dropdown is rebuilt to list only fonts whose supportsLanguages flags include the
    /// active language. If the current font is not among them, the first supported font is applied
    /// to FontManger. The value is then set with notification, so once Init has attached listeners,
    /// a change of index reapplies the font through the change handler.
    /// </summary>
    private void RefreshFontOptions() {
        LanguageID currLanguage = LocalizationManager.GetActiveLocale();

        #region Main Font Options
        FontOption currFont = FontManger.instance.GetMainFontOption();
        bool optionFound = false;
        fontMainDropdown.ClearOptions();
        List<FontOption> allOptions = FontManger.instance.mainFontOptions;
        mainFontOptions = new List<FontOption>();
        List<TMP_Dropdown.OptionData> optionDatas = new List<TMP_Dropdown.OptionData>();
        foreach (FontOption option in allOptions) {
            // LanguageID is tested as bit flags: a font marked for two languages stays listed
            // while either one is active.
            if ((option.supportsLanguages & currLanguage) != 0) {
                if (currFont == option) {
                    optionFound = true;
                }
                optionDatas.Add(new TMP_Dropdown.OptionData() { text = option.displayName });
                mainFontOptions.Add(option);
            }
        }
        fontMainDropdown.options = optionDatas;
        // Switches to the first listed font when the saved one does not support the active
        // language.
        if (!optionFound) {
            FontManger.instance.SetMainFontOption(mainFontOptions[0]);
            currFont = mainFontOptions[0];
        }
        fontMainDropdown.value = mainFontOptions.IndexOf(currFont);
        #endregion

        #region Secondary Font Options
        // Same steps as the main font section, applied to the secondary font list and dropdown.
        currFont = FontManger.instance.GetSecondaryFontOption();
        optionFound = false;
        fontSecondaryDropdown.ClearOptions();
        allOptions = FontManger.instance.secondaryFontOptions;
        secondaryFontOptions = new List<FontOption>();
        optionDatas = new List<TMP_Dropdown.OptionData>();
        foreach (FontOption option in allOptions) {
            if ((option.supportsLanguages & currLanguage) != 0) {
                if (currFont == option) {
                    optionFound = true;
                }
                optionDatas.Add(new TMP_Dropdown.OptionData() { text = option.displayName });
                secondaryFontOptions.Add(option);
            }
        }
        fontSecondaryDropdown.options = optionDatas;
        if (!optionFound) {
            FontManger.instance.SetSecondaryFontOption(secondaryFontOptions[0]);
            currFont = secondaryFontOptions[0];
        }
        fontSecondaryDropdown.value = secondaryFontOptions.IndexOf(currFont);
        #endregion
    }

    /// <summary>
    /// If the current screen size is not among the supported resolutions, this applies the largest
    /// one through SetNewScreenSettings and returns early, leaving the resolution and refresh
    /// dropdowns as they were. That coroutine calls back here a frame later, and this time the
    /// unsupported label is shown.
    /// </summary>
    private void RefreshMonitorSettings() {
        // The label shows for one refresh only: the flag is cleared as soon as it is shown.
        if (hadWrongResolution) {
            unsupportedOptionLabel.gameObject.SetActive(true);
            hadWrongResolution = false;
        } else {
            unsupportedOptionLabel.gameObject.SetActive(false);
        }

        List<DisplayInfo> displayLayout = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displayLayout);
        // When no display layout is reported, one entry is built from Screen.currentResolution so
        // the display dropdown still has an option to show.
        if (displayLayout.Count == 0) {
            Resolution currentResolution = Screen.currentResolution;
            DisplayInfo fakeDisplayInfo = new DisplayInfo() {
                name = "Fake display",
            };
            fakeDisplayInfo.width = currentResolution.width;
            fakeDisplayInfo.height = currentResolution.height;
            fakeDisplayInfo.workArea = new RectInt(0, 0, currentResolution.width, currentResolution.height);
            fakeDisplayInfo.refreshRate.denominator = 1;
            displayLayout.Add(fakeDisplayInfo);
        }

        DisplayInfo currentDisplay = Screen.mainWindowDisplayInfo;

        int currentDisplayIndex = 0;

        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < displayLayout.Count; i++) {
            DisplayInfo currentDisplayInfo = displayLayout[i];
            dropdownOptions.Add(new TMP_Dropdown.OptionData(currentDisplayInfo.name));
            // Picks the entry equal to the window's display; with no match the dropdown shows the
            // first display.
            if (currentDisplayInfo.Equals(currentDisplay)) {
                currentDisplayIndex = i;
            }
        }
        displayDropdown.options = dropdownOptions;
        displayDropdown.SetValueWithoutNotify(currentDisplayIndex);
        // Choosing a display only makes sense when there is more than one.
        displayDropdown.interactable = dropdownOptions.Count > 1;

        PopulateScreenModeOptions();

        resolutions = new List<(int, int)>();
        // Screen.resolutions can list the same size once per refresh rate; only distinct sizes are
        // kept here.
        foreach (Resolution option in Screen.resolutions) {
            if (!resolutions.Contains((option.width, option.height))) {
                resolutions.Add((option.width, option.height));
            }
        }

        // Descending by width, then height: 1280x720, 1920x1200 and 1920x1080 sort to 1920x1200,
        // 1920x1080, 1280x720.
        resolutions.Sort((resolutionA, resolutionB) => {
            return resolutionB.Item1 != resolutionA.Item1 ? resolutionB.Item1 - resolutionA.Item1 : resolutionB.Item2 - resolutionA.Item2;
        });

        List<TMP_Dropdown.OptionData> dropdownResolutionDatas = new List<TMP_Dropdown.OptionData>();
        int currResolutionIndex = -1;

        foreach ((int, int) res in resolutions) {
            dropdownResolutionDatas.Add(new TMP_Dropdown.OptionData(res.Item1.ToString() + "x" + res.Item2.ToString()));
            // Matches on the window's current size (Screen.width and Screen.height), not the
            // monitor's resolution.
            if (res.Item1 == Screen.width && res.Item2 == Screen.height) {
                currResolutionIndex = dropdownResolutionDatas.Count - 1;
            }
        }

        if (currResolutionIndex == -1) {
            hadWrongResolution = true;
            StartCoroutine(SetNewScreenSettings(resolutions[0].Item1, resolutions[0].Item2, Screen.fullScreenMode, Screen.currentResolution.refreshRate));
            return;
        }

        resolutionDropdown.options = dropdownResolutionDatas;
        resolutionDropdown.SetValueWithoutNotify(currResolutionIndex);

        // Only rates offered for the current window size are listed, for example 144 and 60 at
        // 1920x1080.
        int currWidth = Screen.width;
        int currHeight = Screen.height;
        refreshRates = new List<int>();
        foreach (Resolution resolution in Screen.resolutions) {
            if (resolution.width == currWidth &&
                resolution.height == currHeight &&
                !refreshRates.Contains(resolution.refreshRate)) {
                refreshRates.Add(resolution.refreshRate);
            }
        }

        // The running rate is always added, so the refresh dropdown always has a matching entry.
        if (!refreshRates.Contains(Screen.currentResolution.refreshRate)) {
            refreshRates.Add(Screen.currentResolution.refreshRate);
        }

        // Highest first: 60, 144 and 75 become "144 hz", "75 hz", "60 hz".
        refreshRates.Sort((rateA, rateB) => {
            return rateB - rateA;
        });

        List<TMP_Dropdown.OptionData> refreshDropdownOptions = new List<TMP_Dropdown.OptionData>();
        int currRefreshDropdownIndex = 0;

        foreach (int rate in refreshRates) {
            refreshDropdownOptions.Add(new TMP_Dropdown.OptionData(rate.ToString() + " hz"));
            if (rate == Screen.currentResolution.refreshRate) {
                currRefreshDropdownIndex = refreshDropdownOptions.Count - 1;
            }
        }

        refreshDropdown.options = refreshDropdownOptions;
        refreshDropdown.SetValueWithoutNotify(currRefreshDropdownIndex);
        // The refresh rate is only editable in exclusive fullscreen.
        refreshDropdown.interactable = Screen.fullScreenMode != FullScreenMode.Windowed && Screen.fullScreenMode != FullScreenMode.MaximizedWindow && !(Screen.fullScreenMode == FullScreenMode.FullScreenWindow);
    }

    /// <summary>
    /// The language is not applied yet; accepting or declining the dialogue decides it, and until
    /// then the dropdown shows the new choice.
    /// </summary>
    private void OnLanguageChanged(int newValue) {
        UIConfirmMessageDialogue dialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, false) as UIConfirmMessageDialogue;
        dialogue.InitWithText(LocalizationManager.GetUIText("MainMenu_languageNoticeMain"), LocalizationManager.GetUIText("MainMenu_languageNoticeNote"), null, OnNewLanguageAccepted, OnNewLanguageDeclined, false);
        dialogue.Open();
    }

    /// <summary>
    /// Dropdown index maps through autosaveFrequencies: index 4 saves a frequency of 5.
    /// </summary>
    public void OnAutosaveValueChanged(int newValue) {
        LoadingManager.instance.SetAutosaveFrequency(autosaveFrequencies[newValue]);
    }

    private void OnDisplayChange(int newValue) {
        StartCoroutine(MoveToDisplay(newValue));
    }

    /// <summary>
    /// The index is cast directly to FullScreenMode, which works because PopulateScreenModeOptions
    /// lists the modes in enum value order starting at 0.
    /// </summary>
    private void OnFullscreenChange(int newValue) {
        StartCoroutine(SetNewScreenSettings(Screen.width, Screen.height, (FullScreenMode)newValue, Screen.currentResolution.refreshRate));
    }

    /// <summary>
    /// Keeps the current window mode and refresh rate and changes only the size taken from the
    /// sorted resolutions list.
    /// </summary>
    private void OnResolutionChange(int newValue) {
        StartCoroutine(SetNewScreenSettings(resolutions[newValue].Item1, resolutions[newValue].Item2, Screen.fullScreenMode, Screen.currentResolution.refreshRate));
    }

    private void OnRefreshRateChange(int newValue) {
        StartCoroutine(SetNewScreenSettings(Screen.width, Screen.height, Screen.fullScreenMode, refreshRates[newValue]));
    }

    /// <summary>
    /// After loading the new language, the language names are relabelled in place and the autosave,
    /// window-mode and font lists are rebuilt, because their text or their font filter depends on
    /// the active language.
    /// </summary>
    private void OnNewLanguageAccepted() {
        lastLanguageIndex = languageDropdown.value;
        LocalizationManager.LoadLanguage(languageOptionValues[lastLanguageIndex]);
        List<TMP_Dropdown.OptionData> displayLangOptions = languageDropdown.options;
        int value = 0;
        // Uses the same Undefined-skipping enum walk as Init, so index value here is the same
        // option Init built for that language.
        foreach (object enumeration in Enum.GetValues(typeof(LanguageID))) {
            if ((LanguageID)enumeration == LanguageID.Undefined) {
                continue;
            }
            displayLangOptions[value].text = LocalizationManager.GetDisplayName((LanguageID)enumeration);
            value++;
        }
        // Listeners of the language change event are told before this dialogue's own lists are
        // rebuilt.
        LocalizationManager.onLanguageChange.Invoke();
        PopulateAutosaveOptions();
        PopulateScreenModeOptions();
        RefreshFontOptions();
    }
    private void OnNewLanguageDeclined() {
        languageDropdown.SetValueWithoutNotify(lastLanguageIndex);
    }

    /// <summary>
    /// An index past the current layout ends the coroutine without moving, because displays can be
    /// removed between the dropdown being filled and the selection being made. Outside
    /// FullScreenWindow, the window is centred on the target display, for example at (560, 300)
    /// for an 800x480 window on a 1920x1080 display.
    /// </summary>
    private IEnumerator MoveToDisplay(int index) {
        List<DisplayInfo> displayLayout = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displayLayout);
        if (index >= displayLayout.Count) {
            yield break;
        }
        DisplayInfo displayInfo = displayLayout[index];
        Vector2Int position = new Vector2Int(0, 0);
        if (Screen.fullScreenMode != FullScreenMode.FullScreenWindow) {
            position.x += (displayInfo.width - Screen.width) / 2;
            position.y += (displayInfo.height - Screen.height) / 2;
        }
        AsyncOperation operation = Screen.MoveMainWindowTo(ref displayInfo, position);
        yield return operation;
        RefreshMonitorSettings();
        SetUIScale(uiScale.GetValue());
        UIManager.instance.OnDisplayOrScreenUpdated();
    }

    /// <summary>
    /// The requested mode is compared with the real one after the wait; if they differ the
    /// unsupported label is shown on the refresh below. Each screen change ends by rebuilding the
    /// monitor dropdowns, reapplying the UI scale and telling UIManager.
    /// </summary>
    private IEnumerator SetNewScreenSettings(int width, int height, FullScreenMode fullScreenMode, int refreshRate) {
        Screen.SetResolution(width, height, fullScreenMode, refreshRate);
        yield return null; // Wait one frame for setting to fully take.
        if (Screen.fullScreenMode != fullScreenMode) {
            hadWrongResolution = true;
        }
        RefreshMonitorSettings();
        SetUIScale(uiScale.GetValue());
        UIManager.instance.OnDisplayOrScreenUpdated();
    }

    /// <summary>
    /// Runs when Unity reports a display change, through the static event subscribed in Init.
    /// </summary>
    private void OnDisplayUpdated() {
        RefreshMonitorSettings();
        SetUIScale(uiScale.GetValue());
        UIManager.instance.OnDisplayOrScreenUpdated();
    }

    private void ToggleMouseLock(bool value) {
        CameraManager.instance.ToggleMouseLockToWindow(value);
    }
    private void ToggleMusic(bool value) {
        SoundManager.instance.musicSoundGroup.mixerGroupController.ToggleMuted(value);
    }
    private void ToggleSFX(bool value) {
        SoundManager.instance.allSFXMixerGroup.ToggleMuted(value);
    }
    /// <summary>
    /// The click plays at most once per half second while the slider is dragged, limited by
    /// playSFXtimer.
    /// </summary>
    public void SFXVolumeChanged(float value) {
        SoundManager.instance.allSFXMixerGroup.SetVolumeNormalized(value);
        if (playSFXtimer >= 1.0f) {
            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.UI_ButtonClick);
            playSFXtimer = 0.0f;
        }
    }

    /// <summary>
    /// Plays no sound, but still restarts the half-second timer, which also delays the next SFX
    /// volume click.
    /// </summary>
    public void CameraSpeedChanged(float value) {
        CameraManager.instance.SetCameraSpeedNormalized(value);
        if (playSFXtimer >= 1.0f) {
            playSFXtimer = 0.0f;
        }
    }

    /// <summary>
    /// UIManager returns the scale it actually used; the slider shows that value without notify, so
    /// this handler is not called again.
    /// </summary>
    public void SetUIScale(float value) {
        float effectiveScale = UIManager.instance.SetUIScale(value);
        uiScale.SetValueAbsoluteWithoutNotify(effectiveScale);
    }

    public void ToggleTutorialTips(bool value) {
        NotificationManager.instance.SetTutorialTipEnabled(value, LoadingManager.instance.IsInMainMenu());
    }

    /// <summary>
    /// Restarts game music right away so the new loop setting takes effect.
    /// </summary>
    public void FrequentMusicToggle(bool value) {
        SoundManager.instance.SetMusicLoopFlag(value);
        SoundManager.instance.PlayGameMusic();
    }
    
    private void ToggleVegetationWindShader(bool value) {
        BuildManager.instance.SetUseVegetationWindShader(value);
    }
    
    private void ToggleDisplayWeatherEffectsShader(bool value) {
        WeatherManager.instance.SetDisplayWeatherEffects(value);
    }

    /// <summary>
    /// Time.deltaTime / 0.5 makes the timer grow from 0 to 1 in half a second.
    /// </summary>
    private void Update() {
        if (playSFXtimer < 1.0f) {
            playSFXtimer += (Time.deltaTime / 0.5f);
        }
    }

    /// <summary>
    /// Enum.GetValues returns FullScreenMode values sorted by value, and these run from 0 upwards,
    /// so list index i is the mode with value i. Labels come from the localization keys
    /// "ScreenMode_" plus the mode name.
    /// </summary>
    private void PopulateScreenModeOptions() {

        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
        fullscreenModes = new List<FullScreenMode>();
        windowModeDropdown.ClearOptions();

        foreach(object enumObj in Enum.GetValues(typeof(FullScreenMode))) {
            FullScreenMode screenMode = (FullScreenMode)enumObj;
            fullscreenModes.Add(screenMode);
            dropdownOptions.Add(new TMP_Dropdown.OptionData(LocalizationManager.GetUIText("ScreenMode_" + screenMode.ToString())));
        }
        windowModeDropdown.options = dropdownOptions;

        // If no mode matches, the dropdown keeps whatever index it had.
        for (int i = 0; i < fullscreenModes.Count; i++) {
            if (Screen.fullScreenMode == fullscreenModes[i]) {
                windowModeDropdown.SetValueWithoutNotify(i);
                return;
            }
        }
    }

    /// <summary>
    /// Index 0 is "never" and index 1 is "daily"; the others read "every N days" using the day
    /// count from the same list, so the labels and values stay in step.
    /// </summary>
    private void PopulateAutosaveOptions() {
        autosaveFrequencies = new List<int>() { 0, 1, 2, 3, 5, 7, 10, 15 };
        autosaveFrequencyDropdown.ClearOptions();
        autosaveFrequencyDropdown.AddOptions(new List<string>() {
            LocalizationManager.GetUIText("AutosaveNever"),
            LocalizationManager.GetUIText("AutosaveDaily"),
            LocalizationManager.GetUIText("AutosaveEvery") + " " + autosaveFrequencies[2].ToString() + " " + LocalizationManager.GetUIText("AutosaveDays"),
            LocalizationManager.GetUIText("AutosaveEvery") + " " + autosaveFrequencies[3].ToString() + " " + LocalizationManager.GetUIText("AutosaveDays"),
            LocalizationManager.GetUIText("AutosaveEvery") + " " + autosaveFrequencies[4].ToString() + " " + LocalizationManager.GetUIText("AutosaveDays"),
            LocalizationManager.GetUIText("AutosaveEvery") + " " + autosaveFrequencies[5].ToString() + " " + LocalizationManager.GetUIText("AutosaveDays"),
            LocalizationManager.GetUIText("AutosaveEvery") + " " + autosaveFrequencies[6].ToString() + " " + LocalizationManager.GetUIText("AutosaveDays"),
            LocalizationManager.GetUIText("AutosaveEvery") + " " + autosaveFrequencies[7].ToString() + " " + LocalizationManager.GetUIText("AutosaveDays")
        });
        int currentFrequency = LoadingManager.instance.GetAutosaveFrequency();
        // A saved frequency not in the list, such as 4, leaves the dropdown on its previous index.
        for (int i = 0; i < autosaveFrequencies.Count; i++) {
            if (currentFrequency == autosaveFrequencies[i]) {
                autosaveFrequencyDropdown.SetValueWithoutNotify(i);
                return;
            }
        }
    }

    /// <summary>
    /// Index refers to the filtered list built by RefreshFontOptions, not to FontManger's full
    /// list.
    /// </summary>
    private void OnMainFontChanged(int value) {
        FontManger.instance.SetMainFontOption(mainFontOptions[value]);
    }
    private void OnSecondaryFontChanged(int value) {
        FontManger.instance.SetSecondaryFontOption(secondaryFontOptions[value]);
    }

    public void OnOpenScreenFolder() {
        string folderPath = "";
        folderPath = Path.Combine(Application.persistentDataPath, "SettlementScreenshots", "Shared");
        if (!Directory.Exists(folderPath)) {
            Directory.CreateDirectory(folderPath);
        }
        Application.OpenURL("file://" + folderPath);
    }

    public void OnUploadScreensToSteamChanged(bool val) {
        CameraManager.instance.storeScreenshotsOnSteam = val;
    }

    /// <summary>
    /// The dropdown index is cast directly to the enum, relying on the option order set in Init.
    /// </summary>
    public void OnScreenshotFormatOptionSelected(int val) {
        CameraManager.instance.screenshotFormat = (ScreenshotFormat)val;
    }
}
