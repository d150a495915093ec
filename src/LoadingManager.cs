/*
 * Keeps one LoadingManager alive across scene loads and runs every load, new game and save through
 * the scene's managers. Awake sets up the shared save and config folders, moves old files into
 * them, and reads config.ini and importTemplates.ini as JSON, using defaults when a file is
 * missing or unreadable. Loading reloads the Main_Game scene and rebinds the managers by object
 * name. It then either streams a save into SaveData and runs a LoadSaveData pass followed by a
 * BindSaveData pass, or calls InitNewGameData on each manager; both routes finish in InitGame.
 * Saving packs every manager into one SaveData, written as a marker byte plus LZ4-compressed
 * binary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Debuffs;
using static Logger;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Rendering;
using OdinSerializer;
using UnityEngine.SceneManagement;
using Achievements;

/// <summary>
/// Any further instance destroys its own GameObject in Awake, so the instance kept by
/// DontDestroyOnLoad owns all loading state.
/// </summary>
public class LoadingManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; Start then marks its GameObject DontDestroyOnLoad so it survives the
    /// Main_Game reloads.
    /// </summary>
    public static LoadingManager instance;

    #region Splash screen

    // Screen itself
    [SerializeField]
    CanvasScaler splashScreenScaler;
    /// <summary>
    /// Awake sets its sortingOrder to 1, while StreamSaveData gives the version-mismatch dialog's
    /// canvas an order of 10005.
    /// </summary>
    [SerializeField]
    Canvas splashScreenCanvas;
    // Progress bar inside splash screen
    [SerializeField]
    public LoadingProgressBar loadingProgressBar;
    // Image used for loading fade in
    [SerializeField]
    Image splashScreenDim;
    // Gameobject containing all the UI elements
    [SerializeField]
    GameObject loadingSplashScreenGO;
    // Flag used to specify that we are going to the MainMenu / starting a new game / loading a save file
    [SerializeField]
    LoadGameModes loadMode = LoadGameModes.Menu;
    [SerializeField]
    MapTypeDefinition loadedMapType;
    /// <summary>
    /// Base name, without extension, of the save that Start's LoadSaveFile branch would open as
    /// &lt;name&gt;.sgz in the shared save folder.
    /// </summary>
    [SerializeField]
    string loadedSaveFileName;

    #endregion

    #region Import Settings Templates
    /// <summary>
    /// Replaced in Awake by the contents of importTemplates.ini, or by a new instance when that
    /// file is missing or cannot be parsed; SerializeImportTemplates writes it back.
    /// </summary>
    [SerializeField]
    public ImportSettingsTemplates importSettingsTemplates;
    #endregion

    /// <summary>
    /// Passed together with the config locale to LocalizationManager.Init in Start.
    /// </summary>
    [SerializeField]
    List<LanguageData> languageData;

    /// <summary>
    /// The in-memory copy of config.ini: filled in Awake from the file or from
    /// CreateDefaultGameSettings, applied by PassDataFromConfig after each manager bind, and
    /// rebuilt from live manager state by SerializeConfigData.
    /// </summary>
    ConfigData configData;

    /// <summary>
    /// GenerateNewGameData resets it to expect 31 calls and LoadAndBindStreamedSaveData to expect
    /// 93; InitGame calls RecordLast once every manager's AfterLoadingFinished has run.
    /// </summary>
    public LoadingDataCollector loadDataCollector;

    /// <summary>
    /// Ruling family template used for new games; FormerlySerializedAs keeps values serialized
    /// under the older field name. PassDataFromConfig takes it from the config, validation may
    /// replace it with randomized defaults, and GenerateRulingFamily hands it to NPCManager.
    /// </summary>
    [FormerlySerializedAs("lastRulingFamilySaveData")]public OrganizationTemplateData organizationTemplateData;
    /// <summary>
    /// Sigil choices, taken from the config by PassDataFromConfig; ValidateHouseSigilData resets
    /// its negative indices to zero.
    /// </summary>
    public HouseSigilData houseSigilData;

    public bool storeLocalizationUIUsage = false;

    public void SaveLocalizationUIUsage()
    {
    }

    /// <summary>
    /// Returns false for every DLCName.
    /// </summary>
    public bool IsDLCActive(DLCName dlcName)
    {
        return false;
    }

    /// <summary>
    /// Parsed from Application.version in Awake and parsed again on each VerifyVersion call.
    /// </summary>
    public Vector3Int GetCurrentVersion()
    {
        return currentVersion;
    }

    #region Manager References
    /// <summary>
    /// Filled by BindManagers from scene objects found by name. Both Start and LoadGameAsync call
    /// it, because loading Main_Game replaces the scene objects these fields pointed to.
    /// </summary>
    SoundManager soundManager;
    CameraManager cameraManager;
    PlayerManager playerManager;
    GameManager gameManager;
    BuildManager buildManager;
    WorldManager worldManager;
    NPCManager NPCManager;
    EconomyManager economyManager;
    UIManager UIManager;
    CorpseManager corpseManager;
    AnimalManager animalManager;
    BlueprintManager blueprintManager;
    NotificationManager notificationManager;
    TutorialSequenceManager tutorialSequenceManager;
    MarketManager marketManager;
    AIManager aiManager;
    RoyaltyManager royaltyManager;
    VisitorManager visitorManager;
    CaravanManager caravanManager;
    WeatherManager weatherManager;
    BeautyManager beautyManager;
    ClergyManager clergyManager;
    TheatreManager theatreManager;
    VegetationManager vegetationManager;
    MilitaryManager militaryManager;
    DebuffManager debuffManager;
    CriminalityManager criminalityManager;
    ImportantPersonManager importantPersonManager;
    DemesneManager demesneManager;
    PublicHearingManager publicHearingManager;
    PublicCelebrationManager publicCelebrationManager;
    private OppositionManager oppositionManager;
    private AchievementTrackerManager achievementTrackerManager;
    #endregion

    /// <summary>
    /// Settings for the next new game: read from the config by PassDataFromConfig, made non-null by
    /// ValidateNewGameConfig, passed to LoadGameAsync by StartNewGame and stored back by
    /// SerializeConfigData.
    /// </summary>
    public NewGameConfig lastGameConfig;

    // Input system
    private MainInputActions mainInputActions;

    /// <summary>
    /// Runs from 0 to 1 during the 0.25 s fade in LoadGameAsync; the dim's alpha is 1 minus this
    /// value.
    /// </summary>
    float splashScreenDimProgress;  // Using for tween

    /// <summary>
    /// Full path of importTemplates.ini in ConfigData/Shared, set in Awake.
    /// </summary>
    string importTemplatesPath;
    /// <summary>
    /// Full path of config.ini in ConfigData/Shared; CreateDefaultGameSettings and
    /// SerializeConfigData both write here.
    /// </summary>
    string configPath;
    /// <summary>
    /// SaveData/Shared under the persistent data path; every save, autosave and screenshot path is
    /// built from it.
    /// </summary>
    string saveDataPath;
    /// <summary>
    /// Set by Start and LoadGameAsync and cleared at the end of InitGame; LoadGame and StartNewGame
    /// return at once while it is set.
    /// </summary>
    bool isLoading = false;
    /// <summary>
    /// Set in Awake from loadMode, then again by InitGame from its argument for the load that
    /// actually ran.
    /// </summary>
    bool isInMainMenu = false;
    /// <summary>
    /// Written by SetAutosaveFrequency and PassDataFromConfig, and copied into the config by
    /// SerializeConfigData.
    /// </summary>
    int autosaveFrequency = 1;

    /// <summary>
    /// Holds the deserialized save between StreamSaveData and the load and bind passes, including
    /// while a version-mismatch dialog waits for an answer; set to null once every manager has
    /// bound.
    /// </summary>
    SaveData streamedSaveData;
    /// <summary>
    /// Main-menu flag from the latest StreamSaveData call, passed on to InitGame after binding.
    /// </summary>
    bool loadingMainMenu;
    /// <summary>
    /// Set when a load fails, just before ExitToMainMenu; the menu save's load then shows the
    /// load-error dialog and clears the flag.
    /// </summary>
    bool displayErrorAfterLoading = false;

    /// <summary>
    /// Versions that earlier sessions loaded this save in. Written into each save, and extended by
    /// LoadAndBindStreamedSaveData when the file's version differs from the running one.
    /// </summary>
    List<string> previousLoadedVersions;
    /// <summary>
    /// Running game version, parsed from Application.version.
    /// </summary>
    Vector3Int currentVersion;
    /// <summary>
    /// Version read from the last streamed save by VerifyVersion; IsLoadedVersionBefore compares
    /// against it.
    /// </summary>
    Vector3Int loadedVersion;

    #region Game Version

    #endregion

    public int worldGenerateSeed;

    /// <summary>
    /// True from the start of a load until InitGame finishes.
    /// </summary>
    public bool IsLoading()
    {
        return isLoading;
    }

    /// <summary>
    /// Prepares folders, input actions and configData before Start runs, because BindManagers,
    /// LocalizationManager.Init and PassDataFromConfig in Start all read what is set up here.
    /// </summary>
    private void Awake()
    {
        // The first instance claims the singleton; any later one destroys its GameObject and stops
        // before touching any files.
        if (instance == null) instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }

        splashScreenCanvas.sortingOrder = 1;

        // Check for duplicates of loading manager (singleton pattern)
        if (GameObject.FindGameObjectsWithTag("LoadingManager").Length > 1)
        {
            // Runs even when this instance has just claimed the singleton: if more than one object
            // tagged LoadingManager exists, this one removes itself.
            Destroy(gameObject);
            return;
        }

        // Old, pre-Shared locations, used here only as migration sources.
        var loadSaveDataPath = Path.Combine(Application.persistentDataPath, "SaveData");
        var loadConfigPath = Path.Combine(Application.persistentDataPath, "ConfigData");
        var loadConfigFilePath = Path.Combine(loadConfigPath, "config.ini");

        // Current locations: saves go in SaveData/Shared and config.ini in ConfigData/Shared.
        saveDataPath = Path.Combine(Application.persistentDataPath, "SaveData", "Shared");
        var localConfigPath = Path.Combine(Application.persistentDataPath, "ConfigData", "Shared");
        configPath = Path.Combine(localConfigPath, "config.ini");

        // Both folders are created first so that the moves below and every later save or config
        // write can assume they exist.
        if (!Directory.Exists(saveDataPath))
        {
            Directory.CreateDirectory(saveDataPath);
        }
        if (!Directory.Exists(localConfigPath))
        {
            Directory.CreateDirectory(localConfigPath);
        }

        // Move save files and the config file from their old locations into the Shared directories:
        // - *.sgz files from <game user data folder>/SaveData/ to <game user data folder>/SaveData/Shared/
        // - config.ini from <game user data folder>/ConfigData/ to <game user data folder>/ConfigData/Shared/
        var directoryInfo = new DirectoryInfo(loadSaveDataPath);
        // CreateDirectory above also creates the old SaveData folder, because Shared lives inside
        // it, so GetFiles finds a folder to scan. Only .sgz files are moved; .sgx files stay where
        // they are.
        FileInfo[] loadSaveInfo = directoryInfo.GetFiles("*.sgz");
        List<FileInfo> saveGameFiles = new List<FileInfo>();
        saveGameFiles.AddRange(loadSaveInfo);
        foreach(FileInfo x in saveGameFiles)
        {
            var fileToMove = Path.Combine(loadSaveDataPath, x.Name);
            var destinationFile = Path.Combine(saveDataPath, x.Name);
            try
            {
                // A save already present at the destination wins: the old copy stays in place and
                // nothing is overwritten.
                if (!File.Exists(destinationFile))
                {
                    File.Move(fileToMove, destinationFile);
                    Logger.LogAll("Migrating save file to a new location: " + fileToMove + " => " + destinationFile);
                }
            }
            catch (Exception e)
            {
                // A failed move is logged and the loop goes on with the next file.
                Logger.LogAll("Failed to migrate a save file.\nSource: " + fileToMove + "\nDestination: " + destinationFile + "\n" + e);
            }
            
        }
        // An old config.ini has three possible outcomes: it is moved when the Shared one is
        // missing, renamed to config_obsolete.ini beside it when both exist, or deleted when that
        // obsolete name is also taken.
        if (File.Exists(loadConfigFilePath))
        {
            try
            {
                if(!File.Exists(configPath))
                {
                    File.Move(loadConfigFilePath, configPath);
                    Logger.LogAll("Migrating config file to a new location: " + loadConfigFilePath + " => " + configPath);
                }
                else
                {
                    var configObsoletePath = Path.Combine(loadConfigPath, "config_obsolete.ini");
                    if (!File.Exists(configObsoletePath))
                    {
                        File.Move(loadConfigFilePath, configObsoletePath);
                        Logger.LogAll("Renaming obsolete config because conflicting config found: " + loadConfigFilePath + " => " + configObsoletePath);
                    }
                    else
                    {
                        File.Delete(loadConfigFilePath);
                        Logger.LogAll("Deleting config, too many configs." + loadConfigFilePath);
                    }
                }


            }
            catch (Exception e)
            {
                Logger.LogAll("Failed to migrate a config file.\nSource: " + loadConfigFilePath + "\nDestination: " + configPath + "\n" + e);
            }

        }

        // Create input system
        mainInputActions = new MainInputActions();

        // Example: a version of "1.3.2" gives (1, 3, 2), which is later stored as configVersion
        // and compared in VerifyVersion.
        currentVersion = ParseVersionName(Application.version);
        // LoadRebinds applies its overrides to the MainInputActions created just above, so the two
        // steps cannot swap places.
        LoadRebinds();

        // Get game settings
        configData = null;
        // A missing file skips straight to the default config below.
        if (File.Exists(configPath))
        {
            // 1: Try to get some fields and override the rest with default values
            string dataAsJson = File.ReadAllText(configPath);

            try
            {
                configData = JsonUtility.FromJson<ConfigData>(dataAsJson);
            }
            catch
            {
                // A parse exception leaves configData null, so the default branch below replaces
                // it.
                configData = null;
            }
        }

        // 2: Couldn't get some field, just create the default config
        if (configData == null)
        {
            // CreateDefaultGameSettings also writes the defaults to config.ini, replacing a file
            // that could not be read.
            configData = CreateDefaultGameSettings();
        }

        // Example: a stored locale number that no LanguageID defines, or Undefined, becomes en_US
        // before LocalizationManager.Init sees it in Start.
        if (!Enum.IsDefined(typeof(LanguageID), configData.locale) || configData.locale == (int)LanguageID.Undefined)
        {
            configData.locale = (int)LanguageID.en_US;
        }

        // Get settings templates
        importTemplatesPath = Path.Combine(localConfigPath, "importTemplates.ini");
        importSettingsTemplates = null;
        // Follows the same read-or-default pattern as config.ini, except that the default
        // templates are not written to disk here; only SerializeImportTemplates saves them.
        if (File.Exists(importTemplatesPath))
        {
            // 1: Try to get some fields and override the rest with default values
            string dataAsJson = File.ReadAllText(importTemplatesPath);

            try
            {
                importSettingsTemplates = JsonUtility.FromJson<ImportSettingsTemplates>(dataAsJson);
            }
            catch
            {
                importSettingsTemplates = null;
            }
        }

        if (importSettingsTemplates == null)
        {
            importSettingsTemplates = new ImportSettingsTemplates();
        }
        
        // isInMainMenu follows the serialized loadMode until InitGame sets it from the load that
        // actually runs.
        if (loadMode == LoadGameModes.Menu)
        {
            isInMainMenu = true;
        }
        else
        {
            isInMainMenu = false;
        }
    }

    /// <summary>
    /// Applies the key rebinds stored by SaveRebinds; an empty or absent PlayerPrefs entry leaves
    /// the default bindings.
    /// </summary>
    private void LoadRebinds()
    {
        var rebinds = PlayerPrefs.GetString("rebinds");

        if (!string.IsNullOrEmpty(rebinds))
        {
            try
            {
                mainInputActions.LoadBindingOverridesFromJson(rebinds);
            }
            // This exception occurs when the game is opened on a platform that
            // does not have the input controls specified in the save file
            catch (NotImplementedException)
            {
                // Removing the entry stops the same failure on every later launch, and the
                // bindings stay at their defaults.
                PlayerPrefs.DeleteKey("rebinds");
            }

        }
    }

    /// <summary>
    /// Stores all current binding overrides as one JSON string under the key that LoadRebinds
    /// reads.
    /// </summary>
    public void SaveRebinds()
    {
        var rebinds = mainInputActions.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebinds);
    }

    /// <summary>
    /// Order matters here: managers must be bound before the config is applied, and the config must
    /// be applied before the first stream starts.
    /// </summary>
    private void Start()
    {
        // Don't destroy gameobject when loading another game
        DontDestroyOnLoad(this.gameObject);
        // Finds the managers of the first scene; LoadGameAsync repeats this after each scene
        // reload.
        BindManagers();

        // Play MainMenu music
        if (isInMainMenu)
        {
            soundManager.PlayMusic(MusicName.MainMenu, true, 0.5f);
        }

        LocalizationManager.Init((LanguageID)(configData.locale), languageData);

        PassDataFromConfig();

        // Tutorial tips stay off while loading; InitGame turns them back on from
        // configData.enableTutorialTips.
        notificationManager.SetTutorialTipEnabled(false, true);

        isLoading = true;

        // The local mode is Menu, so Start streams the bundled main-menu save from
        // StreamingAssets; the LoadSaveFile and new-game branches below run only if this value is
        // changed.
        var mode = LoadGameModes.Menu;

        loadingSplashScreenGO.SetActive(true);

        // The progress bar stays hidden during this first load; InitGame activates it once loading
        // ends.
        loadingProgressBar.gameObject.SetActive(false);
        if (mode == LoadGameModes.LoadSaveFile)
        {
            // Loads <loadedSaveFileName>.sgz from the shared save folder as a playable game.
            var filepath = Path.Combine(saveDataPath, loadedSaveFileName + ".sgz");
            StartCoroutine(StreamSaveData(filepath, false));
        }
        else if (mode == LoadGameModes.Menu)
        {
            // Menugame.sgz ships in StreamingAssets and is loaded with mainMenu set to true, so
            // InitGame puts the game into menu state.
            var filepath = Path.Combine(Application.streamingAssetsPath, "MainMenu", "Menugame.sgz");
            StartCoroutine(StreamSaveData(filepath, true));
        }
        // Generate new game source
        else
        {
            {
                // LoadStandard picks GameMode.Standard; any other mode reaching this branch picks
                // Tutorial.
                configData.lastGameConfigData.gameMode = mode == LoadGameModes.LoadStandard ? GameMode.Standard : GameMode.Tutorial;
            }

            GenerateNewGameData(configData.lastGameConfigData);
        }

        Logger.LogAll("Game version: " + currentVersion.x + "." + currentVersion.y + "." + currentVersion.z);
    }

    // This function is responsible for the initialization of all managers
    private void BindManagers()
    {
        // GameObject.Find matches the exact scene object name; if any of these objects is renamed,
        // Find returns null and the GetComponent call on it throws.
        soundManager = GameObject.Find("Sound Manager").GetComponent<SoundManager>();

        cameraManager = GameObject.Find("Camera Manager").GetComponent<CameraManager>();

        playerManager = GameObject.Find("Player Manager").GetComponent<PlayerManager>();

        gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();

        buildManager = GameObject.Find("Build Manager").GetComponent<BuildManager>();

        worldManager = GameObject.Find("World Manager").GetComponent<WorldManager>();

        NPCManager = GameObject.Find("NPC Manager").GetComponent<NPCManager>();

        economyManager = GameObject.Find("Economy Manager").GetComponent<EconomyManager>();

        UIManager = GameObject.Find("UI Manager").GetComponent<UIManager>();

        corpseManager = GameObject.Find("Corpse Manager").GetComponent<CorpseManager>();

        animalManager = GameObject.Find("Animal Manager").GetComponent<AnimalManager>();

        blueprintManager = GameObject.Find("Blueprint Manager").GetComponent<BlueprintManager>();

        notificationManager = GameObject.Find("Notification Manager").GetComponent<NotificationManager>();

        tutorialSequenceManager = GameObject.Find("TutorialSequence Manager").GetComponent<TutorialSequenceManager>();

        marketManager = GameObject.Find("Market Manager").GetComponent<MarketManager>();

        aiManager = GameObject.Find("AI Manager").GetComponent<AIManager>();

        royaltyManager = GameObject.Find("Royalty Manager").GetComponent<RoyaltyManager>();

        visitorManager = GameObject.Find("Visitor Manager").GetComponent<VisitorManager>();

        caravanManager = GameObject.Find("Caravan Manager").GetComponent<CaravanManager>();

        weatherManager = GameObject.Find("Weather Manager").GetComponent<WeatherManager>();

        beautyManager = GameObject.Find("Beauty Manager").GetComponent<BeautyManager>();


        clergyManager = GameObject.Find("Clergy Manager").GetComponent<ClergyManager>();

        theatreManager = GameObject.Find("Theatre Manager").GetComponent<TheatreManager>();

        vegetationManager = GameObject.Find("Vegetation Manager").GetComponent<VegetationManager>();

        debuffManager = GameObject.Find("Debuff Manager").GetComponent<DebuffManager>();

        militaryManager = GameObject.Find("Military Manager").GetComponent<MilitaryManager>();

        criminalityManager = GameObject.Find("Criminality Manager").GetComponent<CriminalityManager>();

        importantPersonManager = GameObject.Find("ImportantPerson Manager").GetComponent<ImportantPersonManager>();

        demesneManager = GameObject.Find("Demesne Manager").GetComponent<DemesneManager>();

        publicHearingManager = GameObject.Find("Public Hearing Manager").GetComponent<PublicHearingManager>();

        publicCelebrationManager = GameObject.Find("Public Celebration Manager").GetComponent<PublicCelebrationManager>();

        oppositionManager = GameObject.Find("Opposition Manager").GetComponent<OppositionManager>();

        achievementTrackerManager = GameObject.Find("Achievement Tracker Manager").GetComponent<AchievementTrackerManager>();

        // Bind input systems
        playerManager.BindInputActions(mainInputActions);
        // cameraManager and UIManager get the same MainInputActions instance as playerManager, so
        // the rebinds loaded in Awake reach all three.
        cameraManager.BindInputActions(mainInputActions);
        UIManager.BindInpuctActions(mainInputActions);
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Reads configData rather than the autosaveFrequency field, so after SetAutosaveFrequency it
    /// returns the earlier value until SerializeConfigData rebuilds configData.
    /// </summary>
    public int GetAutosaveFrequency(){
        return configData.autosaveFrequency;
    } 

    /// <summary>
    /// Reaches config.ini only when SerializeConfigData next runs.
    /// </summary>
    public void SetAutosaveFrequency(int val){
        autosaveFrequency = val;
    }

    /// <summary>
    /// Sets the CanvasScaler factor of the splash screen directly.
    /// </summary>
    public void SetSplashScreenUIScale(float scale){
        splashScreenScaler.scaleFactor = scale;
    }

    /// <summary>
    /// Rotates autosaves over indices 0 to 5. It saves into the first free index below 5 and
    /// deletes the index after it, so the next autosave finds a gap there. Trace with indices 0 to
    /// 4 present: the loop reaches 5 and stops, index 0 is deleted and the save goes to 5. The next
    /// call finds 0 free, deletes 1 and saves to 0.
    /// </summary>
    public void AutoSave()
    {
        int saveIndex = 0;

        int nextSaveIndex;
        string autosaveName = "autosave_";
        // Characters that are invalid in file names are removed. For example, a settlement called
        // "North/Keep" gives the prefix "NorthKeep_autosave_"; with no settlement name the prefix
        // stays "autosave_".
        if (gameManager.settlementName != null)
        {
            // filename is invalid form
            autosaveName = string.Concat(string.Concat(gameManager.settlementName.Split(Path.GetInvalidFileNameChars())),"_autosave_");
        }

        while (true)
        {
            var path = Path.Combine(saveDataPath, autosaveName + saveIndex + ".sgx");
            var path2 = Path.Combine(saveDataPath, autosaveName + saveIndex + ".sgz");
            // An index counts as used when either its .sgx or its .sgz file exists.
            if (!File.Exists(path) && !File.Exists(path2)) break;
            saveIndex++;
            if (saveIndex == 5) break;
        }

        // When indices 0 to 4 are all taken, the save goes to index 5 and index 0 is cleared.
        if (saveIndex == 5) nextSaveIndex = 0;
        else nextSaveIndex = saveIndex + 1;

        // Both extensions are deleted for the next index, so the following autosave treats it as
        // free.
        var unusedPath = Path.Combine(saveDataPath, autosaveName + nextSaveIndex + ".sgx");
        if (File.Exists(unusedPath))
        {
            File.Delete(unusedPath);
        }
        var unusedPath2 = Path.Combine(saveDataPath, autosaveName + nextSaveIndex + ".sgz");
        if (File.Exists(unusedPath2))
        {
            File.Delete(unusedPath2);
        }

        var saveName = autosaveName + saveIndex;

        // No file is written here: GameManager is asked to save under this name at the end of the
        // frame.
        gameManager.MarkShouldSaveEndOfFrame(saveName);
    }

    /// <returns>false if a file with given name already exists and we don't want to overwrite it</returns>
    public bool SaveGame(string saveFileName, bool overwrite)
    {
        // No save is made while the game is over; the caller gets false, the same result as for a
        // name clash.
        if (GameManager.instance.IsGameOver())
        {
            return false;
        }
        
        // Invalid file-name characters are removed first, so "a:b" is stored as ab.sgz and the
        // clash check below uses the cleaned name.
        saveFileName = string.Concat(saveFileName.Split(Path.GetInvalidFileNameChars()));
        var savePath = Path.Combine(saveDataPath, saveFileName + ".sgz");
        var legacySavePath = Path.Combine(saveDataPath, saveFileName + ".sgx");
        // A clash with either the current .sgz or a legacy .sgx of the same name counts; with
        // overwrite true the save goes on anyway.
        if (File.Exists(savePath) || File.Exists(legacySavePath))
        {
            if (!overwrite) return false;
        }

        var directoryPath = Path.GetDirectoryName(savePath);
        if(!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
        // The old .sgz is renamed to <name>.sgz.safeCopy before writing, so a failed write can put
        // it back. A leftover safeCopy is removed first because File.Move does not overwrite an
        // existing file.
        var tmpExtension = ".safeCopy";
        if(File.Exists(savePath))
        {
            if(File.Exists(savePath + tmpExtension))
            {
                File.Delete(savePath + tmpExtension);
            }
            File.Move(savePath, savePath + tmpExtension);
        }
       


        // FileMode.Create creates or truncates the file; any old content is already held in the
        // safeCopy by now.
        FileStream fileStream = new FileStream(savePath, FileMode.Create);
        try
        {
            // Each manager's Serialize result is cast to its save type and packed into one
            // SaveData, together with the running version and the version history, then turned
            // into Odin binary.
            var serializationValue = SerializationUtility.SerializeValue(new SaveData
            {
                version = Application.version,
                previousVersions = previousLoadedVersions,

                vegetationManagerSaveData = (VegetationManagerSaveData)vegetationManager.Serialize(),
                worldSaveData = (WorldSaveData)worldManager.Serialize(),
                economySaveData = (EconomyManagerSaveData)economyManager.Serialize(),
                npcSaveData = (NPCManagerSaveData)NPCManager.Serialize(),
                playerSaveData = (PlayerManagerSaveData)playerManager.Serialize(),
                buildSaveData = (BuildManagerSaveData)buildManager.Serialize(),
                gameManagerSaveData = (GameManagerSaveData)gameManager.Serialize(),
                cameraManagerSaveData = (CameraManagerSaveData)cameraManager.Serialize(),
                npcCorpseManagerSaveData = (NPCCorpseManagerSaveData)corpseManager.Serialize(),
                animalManagerSaveData = (AnimalManagerSaveData)animalManager.Serialize(),
                blueprintManagerSaveData = (BlueprintManagerSaveData)blueprintManager.Serialize(),
                notificationManagerSaveData = (NotificationManagerSaveData)notificationManager.Serialize(),
                tutorialSequenceManagerSaveData = (TutorialSequenceManagerSaveData)tutorialSequenceManager.Serialize(),
                marketManagerSaveData = (MarketManagerSaveData)marketManager.Serialize(),
                aiManagerSaveData = (AIManagerSaveData)aiManager.Serialize(),
                royaltyManagerSaveData = (RoyaltyManagerSaveData)royaltyManager.Serialize(),
                visitorManagerSaveData = (VisitorManagerSaveData)visitorManager.Serialize(),
                caravanManagerSaveData = (CaravanManagerSaveData)caravanManager.Serialize(),
                weatherManagerSaveData = (WeatherManagerSaveData)weatherManager.Serialize(),
                beautyManagerSaveData = (BeautyManagerSaveData)beautyManager.Serialize(),
                clergyManagerSaveData = (ClergyManagerSaveData)clergyManager.Serialize(),
                theatreManagerSaveData = (TheatreManagerSaveData)theatreManager.Serialize(),
                militaryManagerSaveData = (MilitaryManagerSaveData)militaryManager.Serialize(),
                debuffManagerSaveData = (DebuffManagerSaveData)debuffManager.Serialize(),
                criminalityManagerSaveData = (CriminalityManagerSaveData)criminalityManager.Serialize(),
                importantPersonManagerSaveData = (ImportantPersonManagerSaveData)importantPersonManager.Serialize(),
                demesneManagerSaveData = (DemesneManagerSaveData)demesneManager.Serialize(),
                publicHearingManagerSaveData = (PublicHearingManagerSaveData)publicHearingManager.Serialize(),
                publicCelebrationManagerSaveData = (PublicCelebrationManagerSaveData)publicCelebrationManager.Serialize(),
                oppositionManagerSaveData = (OppositionManagerSaveData)oppositionManager.Serialize(),
                achievementManagerSaveData = (AchievementManagerSaveData)achievementTrackerManager.Serialize(),
            }, DataFormat.Binary);
            // File layout: one marker byte 0x01, then the LZ4-compressed Odin bytes.
            // StreamSaveData rejects an .sgz whose first byte is not 1.
            var serializationValueCompressed = LZ4.compressBuffer(serializationValue);
            fileStream.WriteByte(0x01);
            fileStream.Write(serializationValueCompressed, 0, serializationValueCompressed.Length);
            // Once the data is written, the safe copy and any legacy .sgx of the same name are
            // removed, leaving one file per save name.
            if (File.Exists(savePath + tmpExtension))
            {
                File.Delete(savePath + tmpExtension);
            }
            if (File.Exists(legacySavePath))
            {
                File.Delete(legacySavePath);
            }
        }
        catch (Exception ex)
        {
            // On failure the stream is closed before the partial file is deleted, the safe copy is
            // moved back under the save name, and an error dialog opens; the caller gets false.
            fileStream.Close();
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
            if (File.Exists(savePath + tmpExtension))
            {
                File.Move(savePath + tmpExtension, savePath);
            }

            Logger.LogAllError(ex);
            UIConfirmMessageDialogue errorUI = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, true) as UIConfirmMessageDialogue;
            IOException ioException = ex as IOException;
            if (ioException != null && (ioException.HResult & 0xFFFF) == 0x70) //Out of storage case(out of disk space => error code is 112)
            {
                errorUI.InitWithID("UI_saveFailErrorTitle", "UI_saveFailErrorNoteOutOfSpace", "UI_saveFailErrorNoteOutOfSpace2");
            }
            else
            {
                errorUI.InitWithID("UI_saveFailErrorTitle", "UI_saveFailErrorNote", "UI_saveFailErrorNote2");
            }
            errorUI.Open();
            return false;
        }

        // The save file is closed before the screenshot is taken and written beside it.
        fileStream.Close();
        Logger.LogAll("Game saved to: " + savePath);

        SaveSaveFileScreenshot(saveFileName);
        return true;
    }



    /// <summary>
    /// The screenshot sits next to the save under the same base name; for example, Town.sgz pairs
    /// with Town.png.
    /// </summary>
    string GetScreenshotSavePath(string saveFileName)
    {
        return Path.Combine(saveDataPath, saveFileName + ".png");
    }

    /// <summary>
    /// Expects the save's file name with its extension, as DeleteSaveFile receives it; ".sgz" is
    /// stripped, so "Town.sgz" maps to Town.png.
    /// </summary>
    void TryRemoveSaveFileScreenshot(string saveFileName)
    {
        var saveFileNameWithoutExtension = saveFileName.Replace(".sgz", "");
        var savePath = GetScreenshotSavePath(saveFileNameWithoutExtension);

        if (File.Exists(savePath))
        {
            File.Delete(savePath);
        }
    }

    /// <summary>
    /// Renders a 100 by 100 picture using the base camera's current orthographic size and position
    /// and stores it as a PNG. Any failure deletes a partly written image and leaves the save
    /// itself untouched.
    /// </summary>
    void SaveSaveFileScreenshot(string saveFileName)
    {
        var savePath = GetScreenshotSavePath(saveFileName);
        Texture2D screenshot = null;
        try
        {
            var size = 100;
            screenshot = cameraManager.RenderGameToTexture(new Vector2Int(size, size), CameraManager.instance.baseCamera.orthographicSize, CameraManager.instance.baseCamera.transform.position);


            var screenshotFileBytes = screenshot.EncodeToPNG();

            File.WriteAllBytes(savePath, screenshotFileBytes);
        }
        catch (Exception)
        {
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }
        }

        // A Texture2D holds native memory that Destroy frees, so the render result is destroyed
        // after encoding, and also after a failure.
        if (screenshot != null)
        {
            Destroy(screenshot);
        }
    }

    /// <summary>
    /// Returns null when no PNG exists or reading fails; otherwise the caller receives a new
    /// texture that nothing here destroys.
    /// </summary>
    public Texture2D LoadSaveFileScreenshot(string saveFileName)
    {
        var savePath = GetScreenshotSavePath(saveFileName);
        if (!File.Exists(savePath)) return null;

        Texture2D screenshot = null;

        try
        {
            // The 2 by 2 size is only a starting size: LoadImage resizes the texture to the PNG's
            // dimensions.
            screenshot = new Texture2D(2, 2);
            byte[] fileContent = File.ReadAllBytes(savePath);
            screenshot.LoadImage(fileContent);
        }
        catch (Exception)
        {
            screenshot = null;
        }

        return screenshot;
    }

    /// <summary>
    /// Builds the default settings, writes them to config.ini at once and returns them; Awake uses
    /// it when the file is missing or unreadable.
    /// </summary>
    private ConfigData CreateDefaultGameSettings()
    {
        Logger.LogAll("Creating new config.ini");
        if (!Directory.Exists(Path.GetDirectoryName(configPath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
        }
        var configData = new ConfigData();
        configData.locale = (int)LanguageID.en_US;
        // currentVersion has already been parsed in Awake by the time this runs, so the new file
        // records the running version.
        configData.configVersion = currentVersion;
        // These are the default values
        configData.musicVolume = 1;
        configData.musicMuted = false;
        configData.sfxVolume = 1;
        configData.sfxMuted = false;
        configData.enableTutorialTips = true;
        configData.uiScale = UIManager.GetDefaultUIScale();
        configData.cameraSpeed = 0.2f;
        configData.cursorIsLocked = false;
        configData.vegetationWindMovement = true;
        configData.weatherEffectsDisplayed = true;
        configData.autosaveFrequency = 1;
        configData.organizationTemplateData = new OrganizationTemplateData();
        configData.houseSigilData = new HouseSigilData();
        configData.organizationTemplateData.RandomizeDefaultValuesForRulingFamily();
        // An empty surname is filled with a generated one when IsLastRulingFamilySaveDataValid
        // runs from PassDataFromConfig.
        configData.organizationTemplateData.surname = "";
        configData.selectedMainFont = 0;
        configData.selectedSecondaryFont = 0;
        configData.serializePathfinding = false;
        configData.contrastedHUD = true;
        configData.settlementRequestsPopup = true;
        configData.statusMonitorOnTop = true;
        configData.lastGameConfigData = new NewGameConfig();
        configData.lastGameConfigData.mapTypeName = MapTypeName.Fields;
        configData.lastGameConfigData.storedDifficultyVersion = 0;
        configData.lastGameConfigData.gameModules = GameManager.DefaultGameModules;
        configData.lastGameConfigData.perlinZoom = 0.5f;
        configData.lastGameConfigData.perlinShiftH = 0.5f;
        configData.lastGameConfigData.perlinShiftV = 0.5f;
        configData.lastGameConfigData.InitializeDefaultFamiliesToStartWith();

        


        string dataAsJson = JsonUtility.ToJson(configData);
        File.WriteAllText(configPath, dataAsJson);

        return configData;
    }

    /// <summary>
    /// Rebuilds configData from scratch out of live manager and singleton state and then overwrites
    /// config.ini; nothing is merged with the old file. Managers must already be bound. Returns
    /// true whenever the write completes, because a failed write throws.
    /// </summary>
    public bool SerializeConfigData()
    {
        configData = new ConfigData();

        configData.configVersion = currentVersion;

        configData.locale = (int)LocalizationManager.GetActiveLocale();
        configData.sfxVolume = SoundManager.instance.allSFXMixerGroup.GetVolumeNormalized();
        configData.sfxMuted = SoundManager.instance.allSFXMixerGroup.IsMuted();
        configData.musicVolume = SoundManager.instance.musicSoundGroup.mixerGroupController.GetVolumeNormalized();
        configData.musicMuted = SoundManager.instance.musicSoundGroup.mixerGroupController.IsMuted();
        configData.uiScale = UIManager.instance.GetUIScaleNormalized();
        configData.enableTutorialTips = notificationManager.GetIsTutorialTipsEnabled();
        configData.cameraSpeed = CameraManager.instance.GetCameraSpeedNormalized();
        configData.loopMusic = SoundManager.instance.GetLoopMusicFlag();
        configData.cursorIsLocked = CameraManager.instance.GetMouseIsLockedToWindow();
        // Stores new instances built from the current template and sigil rather than the live
        // objects; RandomizeDefaultValues is called only on the stored sigil copy.
        configData.organizationTemplateData = new OrganizationTemplateData(organizationTemplateData);
        configData.houseSigilData = new HouseSigilData(houseSigilData);
        configData.houseSigilData.RandomizeDefaultValues();
        configData.vegetationWindMovement = buildManager.GetUseVegetationWindShader();
        configData.weatherEffectsDisplayed = weatherManager.GetDisplayWeatherEffects();
        configData.autosaveFrequency = this.autosaveFrequency;
        configData.selectedMainFont = FontManger.instance.GetMainFontOptionIndex();
        configData.selectedSecondaryFont = FontManger.instance.GetSecondaryFontOptionIndex();
        configData.screenshotFormat = (int) CameraManager.instance.screenshotFormat;
        configData.storeScreenshotsOnSteam = CameraManager.instance.storeScreenshotsOnSteam;
        configData.statusMonitorOnTop = UIManager.instance.statusMonitorOnTop;
        configData.contrastedHUD = UIManager.instance.contrastedHUD;
        configData.settlementRequestsPopup = NPCManager.instance.settlementRequestsPopup;
        configData.serializePathfinding = GameManager.instance.serializePathfinding;
        // lastGameConfig goes in as the same object, not a newly built one.
        configData.lastGameConfigData = this.lastGameConfig;

        string dataAsJson = JsonUtility.ToJson(configData);
        File.WriteAllText(configPath, dataAsJson);
        
        return true;
    }

    /// <summary>
    /// Writes the templates as JSON to importTemplates.ini, replacing the file.
    /// </summary>
    public void SerializeImportTemplates()
    {
        string dataAsJson = JsonUtility.ToJson(importSettingsTemplates);
        File.WriteAllText(importTemplatesPath, dataAsJson);
    }

    /// <summary>
    /// Lists .sgx and .sgz saves newest first by LastWriteTime, using an insertion sort; a missing
    /// folder gives an empty list.
    /// </summary>
    public List<FileInfo> GetSaveGameFiles()
    {
        var fileInfos = new List<FileInfo>();

        if (Directory.Exists(saveDataPath))
        {
            var directoryInfo = new DirectoryInfo(saveDataPath);

            // Get all save game files
            FileInfo[] legacyFilesInfo = directoryInfo.GetFiles("*.sgx");
            FileInfo[] binaryFilesInfo = directoryInfo.GetFiles("*.sgz");

            var saveGameFiles = new List<FileInfo>();
            saveGameFiles.AddRange(legacyFilesInfo);
            saveGameFiles.AddRange(binaryFilesInfo);

            // Get the most recently updated one first
            if (saveGameFiles.Count > 0)
            {
                fileInfos.Add(saveGameFiles[0]);

                // Each file is inserted before the first entry that it is at least as new as.
                // Example with times 10, 30, 20: the list starts as [10], 30 goes to the front
                // giving [30, 10], then 20 lands between them giving [30, 20, 10]. When two times
                // are equal, the file met later goes first.
                for (int i = 1; i < saveGameFiles.Count; i++)
                {
                    bool hasPositionAssigned = false;
                    for (int j = 0; j < fileInfos.Count; j++)
                    {
                        if (saveGameFiles[i].LastWriteTime >= fileInfos[j].LastWriteTime)
                        {
                            hasPositionAssigned = true;
                            fileInfos.Insert(j, saveGameFiles[i]);
                            break;
                        }
                    }

                    // A file older than every entry so far is appended at the end.
                    if (!hasPositionAssigned) fileInfos.Add(saveGameFiles[i]);
                }
            }
        }


        return fileInfos;
    }

    /// <summary>
    /// Takes the name with its extension, relative to the shared save folder. Returns false for
    /// null or a missing file; otherwise it deletes the save and its screenshot.
    /// </summary>
    public bool DeleteSaveFile(string saveFileName)
    {
        if (saveFileName != null)
        {
            var savePath = Path.Combine(saveDataPath, saveFileName);
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
                TryRemoveSaveFileScreenshot(saveFileName);
                return true;
            }
            else return false;
        }
        return false;
    }

    /// <summary>
    /// Stops music and ambient sound, then reloads Main_Game and streams the bundled menu save. It
    /// does not check isLoading, so the failure paths in StreamSaveData can call it while a load is
    /// under way.
    /// </summary>
    public void ExitToMainMenu()
    {
        soundManager.musicSoundGroup.StopAll();
        soundManager.ambientSoundGroup.StopAll();

        var filepath = Path.Combine(Application.streamingAssetsPath, "MainMenu", "Menugame.sgz");
        StartCoroutine(LoadGameAsync(true, filepath));
    }

    /// <summary>
    /// Takes the save's file name with extension inside the shared folder. The call is ignored
    /// while a load runs, and a null or missing file is only logged.
    /// </summary>
    public void LoadGame(string saveFileName)
    {
        if (isLoading) return;
        if (saveFileName != null)
        {
            string saveFilePath = Path.Combine(saveDataPath, saveFileName);
            if (File.Exists(saveFilePath))
            {
                StartCoroutine(LoadGameAsync(false, saveFilePath));
            }
            else
            {
                Logger.LogAllError("File does not exist: " + saveFilePath);
            }
        }
        else
        {
            Logger.LogAllError("File must be provided");
        }
    }

    /// <summary>
    /// Scene-reload routine shared by menu, saved and new games. It fades the dim, reloads
    /// Main_Game, rebinds the managers and reapplies the config. It then streams the file when a
    /// path is given, or generates a game from config otherwise; the path wins when both are given.
    /// </summary>
    IEnumerator LoadGameAsync(bool isMainMenu, string saveFilePath = null, NewGameConfig config = null)
    {
        isLoading = true;
        loadingProgressBar.SetProggress(0.0f);

        // Make sure to stop all ambient sounds before loading
        SoundManager.instance.ambientSoundGroup.StopAll();

        // Transition from currect splash screen to load screen
        splashScreenDimProgress = 0;
        // The dim starts opaque black and its alpha falls to 0 over 0.25 s. At 60 fps each frame
        // adds about 0.067, so the fade takes roughly 15 frames.
        splashScreenDim.color = new Color(0, 0, 0, 1);
        loadingSplashScreenGO.SetActive(true);
        while (splashScreenDimProgress < 1)
        {
            splashScreenDimProgress += Time.deltaTime / 0.25f;
            if (splashScreenDimProgress > 1) splashScreenDimProgress = 1;

            splashScreenDim.color = new Color(0, 0, 0, 1 - splashScreenDimProgress);
            yield return 0;
        }

        // Get all objects loaded in the game
        AsyncOperation async = SceneManager.LoadSceneAsync("Main_Game");

        // Waits one frame per loop until Main_Game has fully loaded; the manager fields still
        // point into the replaced scene until BindManagers runs below.
        while (!async.isDone)
        {
            yield return 0;
        }

        // Get all important objects back
        BindManagers();
        PassDataFromConfig();

        // Tips stay off until InitGame sets them from the config.
        notificationManager.SetTutorialTipEnabled(false, false);

        if (saveFilePath != null) StartCoroutine(StreamSaveData(saveFilePath, isMainMenu));
        else if (config != null) GenerateNewGameData(config);
        else
        {
            Logger.LogAllError("Must provide either save file or new game config");
        }
    }


    public bool IsInMainMenu()
    {
        return isInMainMenu;
    }

    /// <summary>
    /// Calls InitNewGameData on each manager in the order given, passing the new-game config only
    /// to gameManager and worldManager, then runs InitGame as a non-menu start that did not load a
    /// save.
    /// </summary>
    private void GenerateNewGameData(NewGameConfig config)
    {
        gameManager.InitNewGameData(config);
        playerManager.InitNewGameData();
        NPCManager.InitNewGameData();

        marketManager.InitNewGameData();
        weatherManager.InitNewGameData();
        worldManager.InitNewGameData(config);
        economyManager.InitNewGameData();
        buildManager.InitNewGameData();
        cameraManager.InitNewGameData();
        corpseManager.InitNewGameData();
        animalManager.InitNewGameData();
        blueprintManager.InitNewGameData();
        notificationManager.InitNewGameData();
        tutorialSequenceManager.InitNewGameData();
        aiManager.InitNewGameData();
        royaltyManager.InitNewGameData();
        visitorManager.InitNewGameData();
        caravanManager.InitNewGameData();
        beautyManager.InitNewGameData();
        clergyManager.InitNewGameData();
        theatreManager.InitNewGameData();
        vegetationManager.InitNewGameData();
        debuffManager.InitNewGameData();
        militaryManager.InitNewGameData();
        criminalityManager.InitNewGameData();
        importantPersonManager.InitNewGameData();
        demesneManager.InitNewGameData();
        publicHearingManager.InitNewGameData();
        publicCelebrationManager.InitNewGameData();
        oppositionManager.InitNewGameData();
        achievementTrackerManager.InitNewGameData();

        // we assume that on new game there is no more data incoming 
        loadDataCollector.Reset(31);

        Utils.StartThrowingCoroutine(this, InitGame(false, false));

        // A new game starts with an empty version history, so its first save records no earlier
        // versions.
        previousLoadedVersions = new List<string>();
    }

    #region Game version check
    Vector3Int ParseVersionName(string versionName)
    {
        string[] numbers = versionName.Split('.');

        int x, y, z;

        if (numbers.Length == 1)
        {
            if (!Int32.TryParse(numbers[0], out x)) x = 0;
            return new Vector3Int(x, 0, 0);
        }
        else if (numbers.Length == 2)
        {
            if (!Int32.TryParse(numbers[0], out x)) x = 0;
            if (!Int32.TryParse(numbers[1], out y)) y = 0;
            return new Vector3Int(x, y, 0);
        }
        else if (numbers.Length == 3)
        {
            if (!Int32.TryParse(numbers[0], out x)) x = 0;
            if (!Int32.TryParse(numbers[1], out y)) y = 0;
            if (!Int32.TryParse(numbers[2], out z)) z = 0;
            return new Vector3Int(x, y, z);
        }

        return new Vector3Int(0, 0, 0);
    }

    /// <summary>
    /// Decides whether a save loads without asking the player. (0,0,0) is refused, an exact match
    /// is accepted and a different major version is refused; otherwise the save must pass every
    /// listed version. With 1.3.0 running: 1.2.10 fails at (1,2,16) because 10 &lt; 16, 1.1.20
    /// fails at (1,2,5) because 1 &lt; 2, and 1.2.16 passes all four.
    /// </summary>
    bool VerifyVersion(string loadedVersionName)
    {
        List<Vector3Int> suportedVersions = new List<Vector3Int>();

        suportedVersions.Add(new Vector3Int(1, 0, 3));
        suportedVersions.Add(new Vector3Int(1, 1, 9));
        suportedVersions.Add(new Vector3Int(1, 2, 5));
        suportedVersions.Add(new Vector3Int(1, 2, 16));

        loadedVersion = ParseVersionName(loadedVersionName);

        currentVersion = ParseVersionName(Application.version);
        // A version string that parses to nothing, such as "abc", gives (0,0,0) and is refused
        // here.
        if (loadedVersion == Vector3.zero) return false;
        if (loadedVersion == currentVersion) return true;

        if (currentVersion.x != loadedVersion.x) return false;

        foreach (Vector3Int version in suportedVersions)
        {
            if (loadedVersion.x < version.x ||
                loadedVersion.y < version.y ||
                (loadedVersion.x == version.x && loadedVersion.y == version.y && loadedVersion.z < version.z))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Runs when the player accepts the mismatch dialog. It continues with the save already held in
    /// streamedSaveData, and OnLoadAndBindStreamedSavedDataFinished receives the outcome.
    /// </summary>
    private void OnVersionMismatchAccepted()
    {
        Utils.StartThrowingCoroutine(this, LoadAndBindStreamedSaveData(), OnLoadAndBindStreamedSavedDataFinished);
    }

    /// <summary>
    /// Completion callback for the load and bind passes. With no exception it does nothing;
    /// otherwise it marks the error for display, logs it, returns to the main menu and rethrows.
    /// </summary>
    public void OnLoadAndBindStreamedSavedDataFinished(Exception e)
    {
        if (e != null)
        {
            // since this is fired in the OnVersionMisatchAccepted callback set the flag
            // that we want to display the error
            displayErrorAfterLoading = true;
            Logger.LogAllError(e);
            ExitToMainMenu();
            throw e;
        }
    }

    /// <summary>
    /// Declining abandons the load and goes back to the bundled menu save.
    /// </summary>
    private void OnVersionMismatchDeclined()
    {
        ExitToMainMenu();
    }
    #endregion

    /// <summary>
    /// Answers against loadedVersion, which only VerifyVersion sets, during a streamed load.
    /// </summary>
    public bool IsLoadedVersionBefore(int major, int minor, int patch)
    {
        return VersionPatchUtilities.IsLoadedVersionBefore(loadedVersion, major, minor, patch);
    }

    /// <summary>
    /// Reads a save into streamedSaveData, checks its version and then starts the load and bind
    /// passes. A version mismatch instead opens a dialog and ends the coroutine, leaving the rest
    /// to the player's answer. .sgx files are plain Odin binary, .sgz files start with a marker
    /// byte, and a path with any other ending does nothing.
    /// </summary>
    public IEnumerator StreamSaveData(string saveFilePath, bool mainMenu)
    {
        loadingMainMenu = mainMenu;

        if(saveFilePath.EndsWith(".sgx")) // Legacy save file support 1.0.3..1.2.15
        {
            // Legacy format: Odin binary read straight from the stream, with no marker byte and no
            // compression.
            FileStream fileStream = new FileStream(saveFilePath, FileMode.Open);
            try
            {
                streamedSaveData = SerializationUtility.DeserializeValue<SaveData>(fileStream, DataFormat.Binary);
                fileStream.Close();

                string loadedVersionName = streamedSaveData.version;

                // Check if there is a version mismatch
                if (!VerifyVersion(loadedVersionName))
                {
                    // Both branches build the same dialog: a title, a description, then a line
                    // with the running version and the file's version, or the too-old text when
                    // the file stores no version.
                    UIConfirmMessageDialogue x = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, true) as UIConfirmMessageDialogue;
                    string title = LocalizationManager.GetUIText("UI_VersionMismatch_Title");
                    string description = LocalizationManager.GetUIText("UI_VersionMismatch_Description");
                    string loadedVersion = LocalizationManager.GetUIText("UI_VersionMismatch_Game") + " " + Application.version + " | " + LocalizationManager.GetUIText("UI_VersionMismatch_SaveFile") + " " + (loadedVersionName == null ? LocalizationManager.GetUIText("UI_VersionMismatch_TooOld") : loadedVersionName);

                    x.InitWithText(title, description, loadedVersion, OnVersionMismatchAccepted, OnVersionMismatchDeclined);
                    x.Open();
                    x.GetComponent<Canvas>().sortingOrder = 10005;
                    // Ends here without loading; OnVersionMismatchAccepted or
                    // OnVersionMismatchDeclined carries on later.
                    yield break;
                }
            }
            catch (Exception e)
            {
                // Any read, parse or check failure closes the file, marks the error for display
                // once the menu has loaded, returns to the menu and rethrows.
                fileStream.Close();
                displayErrorAfterLoading = true;
                Logger.LogAllError(e);
                ExitToMainMenu();
                throw;
            }

            // Load required data
            Logger.LogAll("Loading game: " + saveFilePath);
            // C# allows no yield return inside a try that has a catch, so the passes start here,
            // after the file has been closed.
            yield return Utils.StartThrowingCoroutine(this, LoadAndBindStreamedSaveData(), OnLoadAndBindStreamedSavedDataFinished);
        }
        else if (saveFilePath.EndsWith(".sgz")) // Binary save file support >= 1.3.0
        {
            FileStream fileStream = new FileStream(saveFilePath, FileMode.Open);
            try
            {
                // Marker byte check: only 1, the value SaveGame writes, is accepted.
                byte[] serializationType = new byte[1];
                fileStream.Read(serializationType, 0, 1);
                if (serializationType[0] != 1) // Legacy compatiblity
                {
                    throw new Exception("Bad save file or unsupported serialization");
                }
                // Everything after the marker is compressed data; a 5,001-byte file gives 5,000
                // bytes to decompress.
                int length = (int)fileStream.Length - 1;
                byte[] serializationDataCompressed = new byte[length];
                fileStream.Read(serializationDataCompressed, 0, length);
                // LZ4 decompression first, then Odin binary deserialization into SaveData.
                byte[] serializationData = LZ4.decompressBuffer(serializationDataCompressed);
                streamedSaveData = SerializationUtility.DeserializeValue<SaveData>(serializationData, DataFormat.Binary);
                fileStream.Close();

                string loadedVersionName = streamedSaveData.version;

                // Check if there is a version mismatch
                if (!VerifyVersion(loadedVersionName))
                {
                    UIConfirmMessageDialogue x = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, true) as UIConfirmMessageDialogue;
                    string title = LocalizationManager.GetUIText("UI_VersionMismatch_Title");
                    string description = LocalizationManager.GetUIText("UI_VersionMismatch_Description");
                    string loadedVersion = LocalizationManager.GetUIText("UI_VersionMismatch_Game") + " " + Application.version + " | " + LocalizationManager.GetUIText("UI_VersionMismatch_SaveFile") + " " + (loadedVersionName == null ? LocalizationManager.GetUIText("UI_VersionMismatch_TooOld") : loadedVersionName);

                    x.InitWithText(title, description, loadedVersion, OnVersionMismatchAccepted, OnVersionMismatchDeclined);
                    x.Open();
                    x.GetComponent<Canvas>().sortingOrder = 10005;
                    yield break;
                }
            }
            catch (Exception e)
            {
                fileStream.Close();
                displayErrorAfterLoading = true;
                Logger.LogAllError(e);
                ExitToMainMenu();
                throw;
            }

            // Load required data
            Logger.LogAll("Loading game: " + saveFilePath);
            yield return Utils.StartThrowingCoroutine(this, LoadAndBindStreamedSaveData(), OnLoadAndBindStreamedSavedDataFinished);
        }
    }

    /// <summary>
    /// Applies streamedSaveData to the bound managers in two full passes, LoadSaveData on each and
    /// then BindSaveData on each, so the bind pass starts only after every manager has loaded its
    /// own data. It then clears the stream, runs InitGame and shows any pending load error.
    /// </summary>
    public IEnumerator LoadAndBindStreamedSaveData()
    {
        var log = "Previous loaded versions: ";
        // This part only builds the log text; a null or empty history prints None.
        if (streamedSaveData.previousVersions == null || streamedSaveData.previousVersions.Count == 0)
        {
            log += "None";
        }
        else
        {
            foreach (var s in streamedSaveData.previousVersions)
            {
                log += s + " ";
            }
        }
        Logger.LogAll(log);
        Logger.LogAll("Current loaded version: " + loadedVersion.x + "." + loadedVersion.y + "." + loadedVersion.z);
        // The history list is taken from the save, and the file's version is added when it differs
        // from the running one. Example: a 1.2.16 save opened in 1.3.0 gains "1.2.16", which the
        // next SaveGame writes out.
        previousLoadedVersions = streamedSaveData.previousVersions;
        if (previousLoadedVersions == null)
        {
            previousLoadedVersions = new List<string>();
        }
        if (currentVersion != loadedVersion)
        {
            previousLoadedVersions.Add(streamedSaveData.version);
        }

        // Waits one frame before the passes start.
        yield return 0;

        // we expect 93 calls to incoming, this includes incomin from Sync components
        loadDataCollector.Reset(93);

        // Load data straight from serialized state
        yield return Utils.StartThrowingCoroutine(this, gameManager.LoadSaveData(streamedSaveData.gameManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, weatherManager.LoadSaveData(streamedSaveData.weatherManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, worldManager.LoadSaveData(streamedSaveData.worldSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, economyManager.LoadSaveData(streamedSaveData.economySaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, corpseManager.LoadSaveData(streamedSaveData.npcCorpseManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, animalManager.LoadSaveData(streamedSaveData.animalManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, marketManager.LoadSaveData(streamedSaveData.marketManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, playerManager.LoadSaveData(streamedSaveData.playerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, NPCManager.LoadSaveData(streamedSaveData.npcSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, buildManager.LoadSaveData(streamedSaveData.buildSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, cameraManager.LoadSaveData(streamedSaveData.cameraManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, blueprintManager.LoadSaveData(streamedSaveData.blueprintManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, notificationManager.LoadSaveData(streamedSaveData.notificationManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, tutorialSequenceManager.LoadSaveData(streamedSaveData.tutorialSequenceManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, aiManager.LoadSaveData(streamedSaveData.aiManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, royaltyManager.LoadSaveData(streamedSaveData.royaltyManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, visitorManager.LoadSaveData(streamedSaveData.visitorManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, caravanManager.LoadSaveData(streamedSaveData.caravanManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, beautyManager.LoadSaveData(streamedSaveData.beautyManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, clergyManager.LoadSaveData(streamedSaveData.clergyManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, theatreManager.LoadSaveData(streamedSaveData.theatreManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, vegetationManager.LoadSaveData(streamedSaveData.vegetationManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, debuffManager.LoadSaveData(streamedSaveData.debuffManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, militaryManager.LoadSaveData(streamedSaveData.militaryManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, criminalityManager.LoadSaveData(streamedSaveData.criminalityManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, importantPersonManager.LoadSaveData(streamedSaveData.importantPersonManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, demesneManager.LoadSaveData(streamedSaveData.demesneManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, publicHearingManager.LoadSaveData(streamedSaveData.publicHearingManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, publicCelebrationManager.LoadSaveData(streamedSaveData.publicCelebrationManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, oppositionManager.LoadSaveData(streamedSaveData.oppositionManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, achievementTrackerManager.LoadSaveData(streamedSaveData.achievementManagerSaveData), null, true);

        // Bind saved references
        yield return Utils.StartThrowingCoroutine(this, gameManager.BindSaveData(streamedSaveData.gameManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, weatherManager.BindSaveData(streamedSaveData.weatherManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, worldManager.BindSaveData(streamedSaveData.worldSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, economyManager.BindSaveData(streamedSaveData.economySaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, corpseManager.BindSaveData(streamedSaveData.npcCorpseManagerSaveData), null, true);
        // In the bind pass aiManager comes right after corpseManager, earlier than its place in
        // the load pass.
        yield return Utils.StartThrowingCoroutine(this, aiManager.BindSaveData(streamedSaveData.aiManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, animalManager.BindSaveData(streamedSaveData.animalManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, marketManager.BindSaveData(streamedSaveData.marketManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, playerManager.BindSaveData(streamedSaveData.playerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, NPCManager.BindSaveData(streamedSaveData.npcSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, buildManager.BindSaveData(streamedSaveData.buildSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, cameraManager.BindSaveData(streamedSaveData.cameraManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, blueprintManager.BindSaveData(streamedSaveData.blueprintManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, notificationManager.BindSaveData(streamedSaveData.notificationManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, tutorialSequenceManager.BindSaveData(streamedSaveData.tutorialSequenceManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, royaltyManager.BindSaveData(streamedSaveData.royaltyManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, visitorManager.BindSaveData(streamedSaveData.visitorManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, caravanManager.BindSaveData(streamedSaveData.caravanManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, beautyManager.BindSaveData(streamedSaveData.beautyManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, clergyManager.BindSaveData(streamedSaveData.clergyManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, theatreManager.BindSaveData(streamedSaveData.theatreManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, vegetationManager.BindSaveData(streamedSaveData.vegetationManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, debuffManager.BindSaveData(streamedSaveData.debuffManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, militaryManager.BindSaveData(streamedSaveData.militaryManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, criminalityManager.BindSaveData(streamedSaveData.criminalityManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, importantPersonManager.BindSaveData(streamedSaveData.importantPersonManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, demesneManager.BindSaveData(streamedSaveData.demesneManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, publicHearingManager.BindSaveData(streamedSaveData.publicHearingManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, publicCelebrationManager.BindSaveData(streamedSaveData.publicCelebrationManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, oppositionManager.BindSaveData(streamedSaveData.oppositionManagerSaveData), null, true);
        yield return Utils.StartThrowingCoroutine(this, achievementTrackerManager.BindSaveData(streamedSaveData.achievementManagerSaveData), null, true);


        // Released once both passes are done; nothing below reads it.
        streamedSaveData = null;

        // InitGame gets the main-menu flag stored by StreamSaveData, and true because a save was
        // loaded.
        yield return Utils.StartThrowingCoroutine(this, InitGame(loadingMainMenu, true));

        loadingSplashScreenGO.SetActive(false);
        // Set by an earlier failed load; since that failure called ExitToMainMenu, the dialog
        // appears once the menu save is in place.
        if (displayErrorAfterLoading)
        {
            displayErrorAfterLoading = false;
            UIConfirmMessageDialogue errorUI = UIManager.instance.InstantiateUIDialogue(UIDialogueName.ConfirmMessageDialogue, true) as UIConfirmMessageDialogue;
            errorUI.InitWithID("UI_loadErrorTitle", "UI_loadErrorNote", "UI_loadErrorNote2");
            errorUI.Open();
        }
    }

    /// <summary>
    /// Pushes configData into the managers through their static instances and into this class's
    /// fields, then validates the family, sigil and new-game data. It runs after each BindManagers
    /// so that the settings reach the freshly loaded scene.
    /// </summary>
    void PassDataFromConfig()
    {
        UIManager.instance.SetUIScale(configData.uiScale);

        SoundManager.instance.musicSoundGroup.mixerGroupController.SetVolumeNormalized(configData.musicVolume);
        SoundManager.instance.musicSoundGroup.mixerGroupController.ToggleMuted(configData.musicMuted);

        SoundManager.instance.allSFXMixerGroup.SetVolumeNormalized(configData.sfxVolume);
        SoundManager.instance.allSFXMixerGroup.ToggleMuted(configData.sfxMuted);
        SoundManager.instance.SetMusicLoopFlag(configData.loopMusic);

        // notification manager is handled in InitGame as the load function in NotificationManager 
        // starts new coroutine, thus passing this data after the other managers data is loaded
        CameraManager.instance.SetCameraSpeedNormalized(configData.cameraSpeed);
        CameraManager.instance.ToggleMouseLockToWindow(configData.cursorIsLocked);
        BuildManager.instance.SetUseVegetationWindShader(configData.vegetationWindMovement);
        WeatherManager.instance.SetDisplayWeatherEffects(configData.weatherEffectsDisplayed);
        this.autosaveFrequency = configData.autosaveFrequency;
        // lastGameConfig and organizationTemplateData take the config's own objects; the
        // validation below may replace the template with a new one.
        this.lastGameConfig = configData.lastGameConfigData;
        this.organizationTemplateData = configData.organizationTemplateData;
        this.houseSigilData = configData.houseSigilData;
        CameraManager.instance.storeScreenshotsOnSteam = configData.storeScreenshotsOnSteam;
        CameraManager.instance.screenshotFormat = (ScreenshotFormat)configData.screenshotFormat;
        FontManger.instance.SetMainFontOption(configData.selectedMainFont);
        FontManger.instance.SetSecondaryFontOption(configData.selectedSecondaryFont);

        UIManager.instance.ToggleStatusMonitorOnTop(configData.statusMonitorOnTop);
        UIManager.instance.ToggleContrasedHUD(configData.contrastedHUD);
        NPCManager.instance.ToggleSettlementRequestsPopup(configData.settlementRequestsPopup);
        GameManager.instance.ToggleSerializePathfinding(configData.serializePathfinding);

        // Validation comes last so it checks the values just copied from the config.
        ValidateLastRulingFamilySaveData();
        ValidateNewGameConfig();
    }

    /// <summary>
    /// Guarantees a non-null lastGameConfig and lets it check its own data.
    /// </summary>
    void ValidateNewGameConfig()
    {
        if (lastGameConfig == null)
        {
            lastGameConfig = new NewGameConfig();
        }

        lastGameConfig.ValidateDataConsistency();
    }

    /// <summary>
    /// Swaps an invalid family template for a fresh randomized one, then resets negative sigil
    /// indices whether or not the template was valid.
    /// </summary>
    void ValidateLastRulingFamilySaveData()
    {
        if (!IsLastRulingFamilySaveDataValid())
        {
            // Override potential bad data that could lead to unknown problems if can't be validated
            organizationTemplateData = new OrganizationTemplateData();
            organizationTemplateData.RandomizeDefaultValuesForRulingFamily();
        }

        ValidateHouseSigilData();
    }

    /// <summary>
    /// Only negative indices are reset to 0 (for example, -1 becomes 0); larger values pass
    /// unchanged.
    /// </summary>
    private void ValidateHouseSigilData()
    {
        if (houseSigilData.sigilShapeIndex < 0) houseSigilData.sigilShapeIndex = 0;
        if (houseSigilData.sigilPatternIndex < 0) houseSigilData.sigilPatternIndex = 0;
        if (houseSigilData.sigilSymbolIndex < 0) houseSigilData.sigilSymbolIndex = 0;
        if (houseSigilData.sigilShadeIndex < 0) houseSigilData.sigilShadeIndex = 0;
    }

    /// <summary>
    /// Checks the template's shape and repairs members as it goes, so a template can come back
    /// partly repaired even when the result is false; the caller then replaces it. Shape example: 2
    /// children need 2 partner entries and 2 grandchildrenByChild counts, and counts of [1, 3] need
    /// exactly 4 grandchild entries.
    /// </summary>
    bool IsLastRulingFamilySaveDataValid()
    {
        if (organizationTemplateData == null) return false;
        if (organizationTemplateData.organizationHeadData == null) return false;

        // Allowed only at this stage, childrenData validation is handled later
        if (organizationTemplateData.childrenData == null) return false;

        // Each child should have it's partner
        if (organizationTemplateData.childrenData.Count != organizationTemplateData.childrenPartnerData.Count)
        {
            return false;
        }

        // Each child should have amount of grandchildren specified
        if (organizationTemplateData.childrenData.Count != organizationTemplateData.grandchildrenByChild.Count)
        {
            return false;
        }

        // Each grandchild should have corresponding entry in childrenCount
        int expectedGrandchildrenDatasCount = 0;
        foreach (var x in organizationTemplateData.grandchildrenByChild) expectedGrandchildrenDatasCount += x;

        if (organizationTemplateData.grandChildrenData.Count != expectedGrandchildrenDatasCount)
        {
            return false;
        }

        // An empty surname, such as the one CreateDefaultGameSettings stores, is replaced with a
        // generated last name.
        if (string.IsNullOrEmpty(organizationTemplateData.surname))
        {
            organizationTemplateData.surname = NPCManager.instance.npcFactory.GenerateNPCLastName(true);
        }

        // Validate data of head and repair possible faults
        ValidateAndRepairRulingFamilyNPCData(organizationTemplateData.organizationHeadData, true);
        // Check if age group is applicable for this NPC
        if (!Enum.IsDefined(typeof(NPCAgeGroup), organizationTemplateData.organizationHeadData.ageGroupID) || organizationTemplateData.organizationHeadData.ageGroupID == (int)NPCAgeGroup.Young)
        {
            // The head may not be Young: an undefined or Young age group becomes Adult, and other
            // defined groups are kept.
            organizationTemplateData.organizationHeadData.ageGroupID = (int)NPCAgeGroup.Adult;
        }
        if (organizationTemplateData.organizationHeadPartnerData != null)
        {
            ValidateAndRepairRulingFamilyNPCData(organizationTemplateData.organizationHeadPartnerData, true);
            // Check if age group is applicable for this NPC
            if (!Enum.IsDefined(typeof(NPCAgeGroup), organizationTemplateData.organizationHeadPartnerData.ageGroupID) || organizationTemplateData.organizationHeadPartnerData.ageGroupID == (int)NPCAgeGroup.Young)
            {
                organizationTemplateData.organizationHeadPartnerData.ageGroupID = (int)NPCAgeGroup.Adult;
            }

            // Align couple sex preferences with each other
            if (organizationTemplateData.organizationHeadPartnerData.sexID == (int)Gender.Male)
            {
                // Preferences are only switched on, never off. For example, a Male head with a
                // Female partner ends with head.likeFemale and partner.likeMale set, whatever else
                // was stored.
                organizationTemplateData.organizationHeadData.likeMale = true;
            }
            if (organizationTemplateData.organizationHeadPartnerData.sexID == (int)Gender.Female)
            {
                organizationTemplateData.organizationHeadData.likeFemale = true;
            }
            if (organizationTemplateData.organizationHeadData.sexID == (int)Gender.Male)
            {
                organizationTemplateData.organizationHeadPartnerData.likeMale = true;
            }
            if (organizationTemplateData.organizationHeadData.sexID == (int)Gender.Female)
            {
                organizationTemplateData.organizationHeadPartnerData.likeFemale = true;
            }
        }

        // Validate all children & partners
        for (int i = 0; i < organizationTemplateData.childrenData.Count; i++)
        {
            NPCTemplateData childData = organizationTemplateData.childrenData[i];
            NPCTemplateData childPartnerData = organizationTemplateData.childrenPartnerData[i];
            // A null child makes the template invalid; a null partner is allowed and skips the
            // partner checks.
            if (childData == null) return false;

            // Validate data of a child and repair possible faults
            ValidateAndRepairRulingFamilyNPCData(childData, true);
            // Check if age group is applicable for this NPC, if not, set it to Teen
            if (!Enum.IsDefined(typeof(NPCAgeGroup), childData.ageGroupID) || childData.ageGroupID == (int)NPCAgeGroup.Young)
            {
                // For children an undefined age group becomes Young and Young stays Young; every
                // other defined group is kept.
                childData.ageGroupID = (int)NPCAgeGroup.Young;
            }
            if (childPartnerData != null)
            {
                ValidateAndRepairRulingFamilyNPCData(childPartnerData, true);
                // Check if age group is applicable for this NPC
                if (!Enum.IsDefined(typeof(NPCAgeGroup), childPartnerData.ageGroupID) || childPartnerData.ageGroupID == (int)NPCAgeGroup.Young)
                {
                    // Child partners follow the same age rule as the children.
                    childPartnerData.ageGroupID = (int)NPCAgeGroup.Young;
                }

                // Align couple sex preferences with each other
                if (childPartnerData.sexID == (int)Gender.Male)
                {
                    // Same one-way preference alignment as for the head and the head's partner.
                    childData.likeMale = true;
                }
                if (childPartnerData.sexID == (int)Gender.Female)
                {
                    childData.likeFemale = true;
                }
                if (childData.sexID == (int)Gender.Male)
                {
                    childPartnerData.likeMale = true;
                }
                if (childData.sexID == (int)Gender.Female)
                {
                    childPartnerData.likeFemale = true;
                }
            }
        }

        // Validate all grandchildren
        foreach (var grandChildData in organizationTemplateData.grandChildrenData)
        {
            // A null grandchild makes the template invalid.
            if (grandChildData == null) return false;

            // Validate data of a grand child and repair possible faults
            ValidateAndRepairRulingFamilyNPCData(grandChildData, true);
            // Grandchildren are always set to Young, whatever was stored.
            grandChildData.ageGroupID = (int)NPCAgeGroup.Young;
        }

        // Reached only by a valid template, which therefore always leaves with
        // startingProfessionLvl set to 1.
        organizationTemplateData.startingProfessionLvl = 1;

        return true;
    }


    /// <summary>
    /// Repairs one family member in place: it fills a missing first name, resets equipment, and
    /// moves out-of-range values back to 0. Every caller here passes true for hasNobleOrigin.
    /// </summary>
    void ValidateAndRepairRulingFamilyNPCData(NPCTemplateData familyMember, bool hasNobleOrigin)
    {
        if (string.IsNullOrEmpty(familyMember.forename))
        {
            // Only a null or empty forename is replaced; an existing name is kept.
            familyMember.forename = NPCManager.instance.npcFactory.baseNpcSubFactory.GenerateNPCFirstName(hasNobleOrigin, (Gender)familyMember.sexID);
        }

        // Both hands get equipment ID 28; the head keeps ID 15 if it has it and otherwise also
        // gets 28.
        familyMember.lefthandEquipmentID = 28;
        familyMember.righthandEquipmentID = 28;
        if (familyMember.headEquipmentID != 15) familyMember.headEquipmentID = 28;
        // Noble members get FineClothes and others get Clothes.
        familyMember.bodyEquipmentID = hasNobleOrigin ? (int)EquipmentName.FineClothes : (int)EquipmentName.Clothes;

        var sex = familyMember.sexID;
        // sexID must be 0 or 1, so 2 or -1 becomes 0. The style and colour indices below are only
        // checked against a lower bound.
        if (sex < 0 || sex > 1) familyMember.sexID = 0;
        if (familyMember.skinToneIndex < 0) familyMember.skinToneIndex = 0;
        if (familyMember.hairColorIndex < 0) familyMember.hairColorIndex = 0;
        if (familyMember.beardStyleIndex < 0) familyMember.beardStyleIndex = 0;
        if (familyMember.bodyEquipmentStyleIndex < 0) familyMember.bodyEquipmentStyleIndex = 0;
        if (familyMember.headSlotStyleIndex < 0) familyMember.headSlotStyleIndex = 0;
    }

    // This function is called AFTER tilemap is filled! Don't call it before loading tilemap data from fileje
    public IEnumerator InitGame(bool isInMainMenu, bool loadedSavefile)
    {
        notificationManager.SetTutorialTipEnabled(configData.enableTutorialTips, isInMainMenu);
        this.isInMainMenu = isInMainMenu;

        yield return Utils.StartThrowingCoroutine(this, gameManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, notificationManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, tutorialSequenceManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, weatherManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, worldManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, economyManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, corpseManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, blueprintManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, buildManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, playerManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, NPCManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, cameraManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, animalManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, marketManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, aiManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, royaltyManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, visitorManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, caravanManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, beautyManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, clergyManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, theatreManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, vegetationManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, debuffManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, militaryManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, criminalityManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, importantPersonManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, demesneManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, publicHearingManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, publicCelebrationManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, oppositionManager.AfterLoadingFinished(), null, true);
        yield return Utils.StartThrowingCoroutine(this, achievementTrackerManager.AfterLoadingFinished(), null, true);


        // after this point we expect calls to LoadingDataCollector to be complete
        // this does not include calls from Sync objects
        loadDataCollector.RecordLast();
        loadingProgressBar.gameObject.SetActive(true);
        // Clearing isLoading here lets LoadGame and StartNewGame run again.
        isLoading = false;

        loadingSplashScreenGO.SetActive(false);

        // UIManager.Init gets the same menu flag, after loading has been marked done.
        UIManager.instance.Init(isInMainMenu);

        if (isInMainMenu)
        {
            // Menu state: the player is in menu mode, the camera is fixed, ambient and spatial
            // sound are muted, and post-processing is on.
            playerManager.ToggleMainMenuState(true);
            cameraManager.ToggleMovement(false);
            soundManager.ambientSoundGroup.mixerGroupController.ToggleMuted(true);
            soundManager.spatialSFXMixerGroup.ToggleMuted(true);
            CameraManager.instance.TogglePostProcessing(true);
        }
        else
        {
            // Play state: the game starts paused, menu music stops and world sound is unmuted; the
            // intro screen opens when playerManager reports it has not been confirmed.
            GameManager.instance.PauseGamePlayer(true);
            SoundManager.instance.musicSoundGroup.StopAll();
            soundManager.ambientSoundGroup.mixerGroupController.ToggleMuted(false);
            soundManager.spatialSFXMixerGroup.ToggleMuted(false);
            playerManager.ToggleMainMenuState(false);
            if (!playerManager.HasConfirmedIntroMessage())
            {
                UIIntroScreen x = UIManager.instance.InstantiateUIDialogue(UIDialogueName.IntroScreen, true) as UIIntroScreen;
                x.Init(playerManager);
                x.Open();
            }
        }
    }

    /// <summary>
    /// Only opens the character selection dialog; the game itself starts later through
    /// StartNewGame.
    /// </summary>
    public void InitiateNewGame()
    {
        UICharacterSelectionScreen selectionUI = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CharacterSelection) as UICharacterSelectionScreen;
        selectionUI.Init();
        selectionUI.Open();
    }

    /// <summary>
    /// Starts a new game from lastGameConfig through the same scene reload used for loading; the
    /// call is ignored while a load runs.
    /// </summary>
    public void StartNewGame()
    {
        if (isLoading) return;
        // filePath is null meaning we don't load file, using newGameConfig instead
        StartCoroutine(LoadGameAsync(false, null, lastGameConfig));
    }

    /// <summary>
    /// Forwards the late-update cleanup to the NPC and animal managers.
    /// </summary>
    public void CleanupUpdate()
    {
        NPCManager.LateUpdateCleanup();
        animalManager.LateUpdateCleanup();
    }

    /// <summary>
    /// Stores new instances built from the given template and sigil, then rewrites the whole
    /// config.ini from live state through SerializeConfigData.
    /// </summary>
    public void SetRulingFamilyGenerationInputAndHouseSigil(OrganizationTemplateData organizationTemplateData, HouseSigilData houseSigilData)
    {
        this.organizationTemplateData = new OrganizationTemplateData(organizationTemplateData);
        this.houseSigilData = new HouseSigilData(houseSigilData);
        SerializeConfigData();
    }

    /// <summary>
    /// Builds the ruling family from the stored template through NPCManager.
    /// </summary>
    public WorldOrganization GenerateRulingFamily()
    {
        return NPCManager.instance.GenerateRulingFamily(organizationTemplateData);
    }

    // we cant rely on NPC manager to hold valid data
    // so we use the last stored data
    public OrganizationTemplateData GetLastSavedRulingFamilySaveData()
    {
        // Returns the stored object itself, so changes made by the caller alter what
        // GenerateRulingFamily and the next config save use.
        return organizationTemplateData;
    }

    public HouseSigilData GetLastSavedHouseSigilData()
    {
        return houseSigilData;
    }

    #region TEMP

    #endregion

    private void OnDestroy()
    {
        
    }
}
