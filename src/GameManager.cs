/*
 * Runs the clock and session state for one play session. Each Update turns scaled frame time into
 * whole game seconds in worldTimeInSeconds. It then fires a tick event for every time unit whose
 * count grew, plus morning (hour 5) and evening (hour 21) events that drive ambient sound and
 * autosaves. Mode, module bitmask, difficulty and speed settings live here. In Tutorial mode
 * SetupGoals builds a chained list of goal groups that the unlock checks read. Awake must run
 * before any other member because it creates the events, the family suggestion list and the
 * difficulty table the rest of the class uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Events;
using System.Reflection;
using System.Linq;

/// <summary>
/// Single scene component reached through the static instance. As an ISerializable it writes one
/// GameManagerSaveData. Reading is split across coroutines: LoadSaveData restores plain values and
/// rebuilds the goal library. BindSaveData then needs that library and other managers' databases to
/// resolve names and IDs. AfterLoadingFinished finally activates goals and subscribes the hourly,
/// morning and evening handlers. Each yield return 0 hands control back to the caller between
/// stages.
/// </summary>
public class GameManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Receives whether the pending save succeeded. Update invokes every subscribed callback with
    /// one shared result and then clears the event, so each callback is called for one save attempt
    /// only.
    /// </summary>
    public delegate void SaveSuccessfulCallback(bool successful);
    /// <summary>
    /// Filled by MarkShouldSaveEndOfFrame and emptied in Update after the pending save is
    /// attempted.
    /// </summary>
    public event SaveSuccessfulCallback saveGameCallbacks;

    /// <summary>
    /// Set in Awake. When a second GameManager awakes, the older component is destroyed and the
    /// newest one takes its place, so the latest instance always wins.
    /// </summary>
    public static GameManager instance = null;

    // Game time
    public GameSettings gameSettings;
    /// <summary>
    /// Every tick event is recreated in Awake and invoked from Update with two arguments: a current
    /// value and how many units passed since the previous frame. Here the value is the total world
    /// time in seconds and the count is the number of seconds added.
    /// </summary>
    public TickEvent onSecondsTick;
    /// <summary>
    /// Receives the minute of the hour and the number of minute boundaries crossed this frame.
    /// </summary>
    public TickEvent onMinuteTick;
    /// <summary>
    /// Invoked directly after onMinuteTick with the same arguments, so listeners here run after all
    /// minute listeners in the same frame.
    /// </summary>
    public TickEvent onLateMinuteTick;
    /// <summary>
    /// Receives the hour of the day and the number of hour boundaries crossed. AfterLoadingFinished
    /// subscribes OnHourTick here outside the main menu.
    /// </summary>
    public TickEvent onHourTick;

    /// <summary>
    /// The three day events fire in early, normal, late order within one frame, each with the
    /// day-of-season index and the number of days crossed.
    /// </summary>
    public TickEvent onEarlyDayTick;
    public TickEvent onDayTick;
    public TickEvent onLateDayTick;

    /// <summary>
    /// The morning trio fires when the hour-5 threshold is crossed, in early, normal, late order,
    /// with the day-of-season index and the number of crossings; an autosave check follows them.
    /// </summary>
    public TickEvent onEarlyMorningStartTick;
    public TickEvent onMorningStartTick;
    public TickEvent onLateMorningStartTick;
    /// <summary>
    /// Fires when hour 21 is crossed. OnEveningStartTick is subscribed here to switch the ambient
    /// sound.
    /// </summary>
    public TickEvent onEveningStartTick;

    /// <summary>
    /// Receives the season-of-year index; Update also resets seasonal music when it fires.
    /// </summary>
    public TickEvent onSeasonTick;
    /// <summary>
    /// Update passes the season-of-year index here as well, not a year number, plus the number of
    /// years crossed.
    /// </summary>
    public TickEvent onYearTick;

    /// <summary>
    /// Divides the game time delta in GetGameTimeSecondsDelta; a value of 2 halves the game speed.
    /// It is written to saves and restored, so it must never be zero.
    /// </summary>
    private float gameSpeedDividerBySetting = 1.0f; // The time now will pass 1x real time. Helpful for debugging.
    /// <summary>
    /// Set only by SetGameSpeedLvl from its level table and multiplied into every game time delta;
    /// 0 freezes game time.
    /// </summary>
    private float gameSpeedMultiplierBySpeedLvl = 1.0f; // 0x, 1x, 2x, 10x (GameSpeedMultiplier)
    /// <summary>
    /// The speed level held before the last pause, so unpausing can return to it.
    /// </summary>
    private int lastGameSpeedLvl = 1;
    /// <summary>
    /// Current speed level; levels 0 to 5 map to fixed multipliers in SetGameSpeedLvl.
    /// </summary>
    private int gameSpeedLvl = 1; // Determines the pitch at which game time is moving.
    public int debugSpeedMultiplier = 60;
    /// <summary>
    /// Fraction of a game second not yet added to worldTimeInSeconds. Update keeps it below 1 after
    /// each step, and it is saved so the fraction survives a reload.
    /// </summary>
    public float secondsDelta;

    // Time management
    private uint worldTimeInSeconds;

    // UI
    public GameObject goalsListItemPrefab;

    // Night VFX
    public GameObject nightShader;

    // other events may want to utilize this event
    // or we may just want to handle this in code
    // rather than mass reference GameManager in many classes
    public GameSpeedChangedEvent onGameSpeedChanged;

    /// <summary>
    /// Goal groups by name, filled by SetupGoals; lookups for saves and unlock checks go through
    /// it.
    /// </summary>
    public Dictionary<GoalGroupName, PlayerGoalsGroup> goalGroupLibrary;
    /// <summary>
    /// One list per chapter, in the order SetupGoals creates the groups; the last entry decides
    /// when the chapter counts as completed.
    /// </summary>
    public Dictionary<GoalGroupChapterName, List<PlayerGoalsGroup>> chapterGoalsLibrary;
    /// <summary>
    /// Groups in creation order; SetupGoals links each one to the next, and index 0 is started by
    /// TriggerFirstGoalGroup.
    /// </summary>
    public List<PlayerGoalsGroup> orderedGoalGroupCollection;

    /// <summary>
    /// Tutorial mode enables goals, emergency supplies and goal-based unlocking; every other mode
    /// unlocks everything.
    /// </summary>
    public GameMode gameMode;
    public string settlementName;
    public RoyaltyType selectedRoyaltyType;
    /// <summary>
    /// Saved and restored with the rest of the state; read through IsMainMenuSaveFile.
    /// </summary>
    public bool isMainMenuSaveFile; // Is this file the last autosave used from the main menu
    public bool serializePathfinding;

    // UI
    public UIPlayerResources playerResourcesUI;

    public bool agentInvulnerable = false;
    public bool guaranteedTaming = false;
    public bool instantBuildingMode = false;
    public bool debugSpeedActive = false;

    /// <summary>
    /// Counts morning thresholds since the last autosave; written to saves under daysUntilAutosave.
    /// </summary>
    public int daysSinceAutosave;

    // Game Over
    private bool isGameOver;
    /// <summary>
    /// Trigger from the first SetGameOver call only; later calls do not replace it.
    /// </summary>
    private GameOverTrigger gameOverTrigger;

    /// <summary>
    /// Separate from activeGoalGroup. IsGoalGroupActive and IsGoalGroupActiveOrCompleted compare
    /// against this field, not against activeGoalGroup.groupName.
    /// </summary>
    public GoalGroupName activeGoalGroupName;

    [NonSerialized]
    public PlayerGoalsGroup activeGoalGroup;

    /// <summary>
    /// Both events are created in Awake. OnGameOverTriggered fires once, from the first
    /// SetGameOver.
    /// </summary>
    public UnityEvent OnGameOverTriggered;
    public UnityEvent OnGoalGroupCompleted;

    /// <summary>
    /// World time in seconds of the last emergency delivery per resource, with 0 meaning none yet.
    /// TryTriggerEmergencySupply reads it for the cooldown, so every resource it is called with
    /// must be a key here.
    /// </summary>
    public Dictionary<ResourceName, uint> latestEmergencySupply;

    /// <summary>
    /// Debug flags set through the Toggle methods below and read through their getters.
    /// </summary>
    private bool debugMode;
    private bool tempDebugMode;
    private bool townHallNotRequired;

    /// <summary>
    /// Organizations waiting as encounter suggestions. Saves store them as numeric IDs,
    /// BindSaveData resolves them, and AfterLoadingFinished creates one delayed encounter UI item
    /// per entry.
    /// </summary>
    private List<WorldOrganization> familySuggestions;

    /// <summary>
    /// Flags bitmask of enabled modules; IsGameModuleActive tests bits in it.
    /// </summary>
    public GameModuleName activeGameModules;

    /// <summary>
    /// Definition of each difficulty option, loaded once in Awake from Resources, keyed by its
    /// option.
    /// </summary>
    public Dictionary<DifficultyOption, DifficultyOptionType> difficultyOptions;
    /// <summary>
    /// Current raw value per option. GetDifficultyOptionMultiplier turns it into a multiplier
    /// through the matching entry in difficultyOptions.
    /// </summary>
    public Dictionary<DifficultyOption, float> activeDifficulty;
    public bool lockedDifficulty;

    /// <summary>
    /// Every module this class treats as valid, combined into one flags mask.
    /// </summary>
    public static GameModuleName ValidGameModules =     GameModuleName.RoyaltyResources
                                                    |   GameModuleName.RoyaltySoldiers
                                                    |   GameModuleName.ClergyDonations
                                                    |   GameModuleName.CriminalActs
                                                    |   GameModuleName.Sickness
                                                    |   GameModuleName.Oppositions
                                                    |   GameModuleName.ConstructionTiers
                                                    |   GameModuleName.CreativeMode
                                                    |   GameModuleName.Plagues
                                                    |   GameModuleName.AggressiveAnimals
                                                    |   GameModuleName.DynamicTerrain
                                                    |   GameModuleName.PermanentPaths
                                                    |   GameModuleName.MarketVolatility;
    /// <summary>
    /// The same set as ValidGameModules without CreativeMode, Plagues and AggressiveAnimals.
    /// </summary>
    public static GameModuleName DefaultGameModules =   GameModuleName.RoyaltyResources
                                                    |   GameModuleName.RoyaltySoldiers
                                                    |   GameModuleName.ClergyDonations
                                                    |   GameModuleName.CriminalActs
                                                    |   GameModuleName.Sickness
                                                    |   GameModuleName.Oppositions
                                                    |   GameModuleName.ConstructionTiers
                                                    |   GameModuleName.DynamicTerrain
                                                    |   GameModuleName.PermanentPaths
                                                    |   GameModuleName.MarketVolatility;

    /// <summary>
    /// Copies this state into a new GameManagerSaveData. Enum values are stored as ints, and each
    /// dictionary is flattened into parallel arrays filled in its enumeration order, so entry i of
    /// a name array belongs to entry i of the matching value array. Goal data is written only in
    /// Tutorial mode.
    /// </summary>
    public ISerializableItem Serialize()
    {
        GameManagerSaveData gameManagerSaveData = new GameManagerSaveData();
        gameManagerSaveData.secondsDelta = secondsDelta;
        gameManagerSaveData.gameTimeInSeconds = worldTimeInSeconds;
        gameManagerSaveData.gameMode = (int)gameMode;
        gameManagerSaveData.isMainMenuSaveFile = isMainMenuSaveFile;
        gameManagerSaveData.settlementName = settlementName;
        gameManagerSaveData.selectedRoyaltyType = selectedRoyaltyType;

        // Created in every mode, so saves outside Tutorial carry empty lists and BindSaveData has
        // nothing to apply.
        gameManagerSaveData.markedCompletedGoalNames = new List<string>();
        gameManagerSaveData.markedCompletedGoalTimestamps = new List<uint>();

        // Store data for Goal Groups, to avoid pointers. Must also serialize whether certain goals are already completed
        // and what the elapsed time of a goal when it has been completed.
        // Only relevant for campaign
        if(gameMode == GameMode.Tutorial)
        {            
            // These three arrays share one index per goal group and stay null outside Tutorial;
            // BindSaveData reads them only when the restored mode is Tutorial.
            gameManagerSaveData.goalGroupCompletedTimes = new uint[goalGroupLibrary.Count];
            gameManagerSaveData.goalGroupOnStartFamilySpawned = new bool[goalGroupLibrary.Count];
            gameManagerSaveData.goalGroupNames = new int[goalGroupLibrary.Count];

            int counter = 0;
            foreach (KeyValuePair<GoalGroupName, PlayerGoalsGroup> pairData in goalGroupLibrary)
            {
                // Position of the goal within its group. It advances for every goal, flagged or
                // not, so it matches the index BindSaveData uses on GetGroupGoals.
                int goalListCounterOuter = 0;
                foreach(PlayerGoal goal in pairData.Value.GetGroupGoals())
                {
                    // Only goals with serializeCompletionFlag get a record; all others rely on the
                    // group-level completion time.
                    if(goal.serializeCompletionFlag == true)
                    {
                        // Builds a key such as "SetupFarm_2" for the third goal of SetupFarm.
                        // BindSaveData splits it on "_" and reads pieces 0 and 1, so both sides
                        // must keep this format.
                        string combinedString = "";
                        combinedString += pairData.Key.ToString();
                        combinedString += "_";
                        combinedString += goalListCounterOuter.ToString();

                        gameManagerSaveData.markedCompletedGoalNames.Add(combinedString);
                        // Timestamp list stays index-aligned with the name list because both are
                        // added together.
                        gameManagerSaveData.markedCompletedGoalTimestamps.Add( goal.completionTime);
                    }

                    goalListCounterOuter += 1;
                }

                // A completion time of 0 is read back by BindSaveData as not yet completed.
                gameManagerSaveData.goalGroupCompletedTimes[counter] = pairData.Value.GetGameTimeCompleted();
                // Records whether the group's starting family already spawned; BindSaveData
                // restores it with MarkFamilyAsSpawned.
                gameManagerSaveData.goalGroupOnStartFamilySpawned[counter] = pairData.Value.GetFamilyOnStartSpawned();
                gameManagerSaveData.goalGroupNames[counter] = (int)pairData.Key;

                counter += 1;
            }
        }

        // -1 marks that no group was active; BindSaveData skips the lookup for it.
        gameManagerSaveData.activeGoalGroupName = activeGoalGroup != null ? (int)activeGoalGroup.groupName : -1;

        // The value is the days-since counter, stored in the field named daysUntilAutosave.
        gameManagerSaveData.daysUntilAutosave = daysSinceAutosave;

        // Serialize an array to the resource types served. Could just do this in the beginning of the code
        gameManagerSaveData.latestEmergencySupply = new uint[latestEmergencySupply.Count];
        gameManagerSaveData.latestEmergencySupplyResourceName = new int[latestEmergencySupply.Count];
        int counter2 = 0;
        foreach (KeyValuePair<ResourceName, uint> pairData in latestEmergencySupply)
        {
            gameManagerSaveData.latestEmergencySupplyResourceName[counter2] = (int)pairData.Key;
            gameManagerSaveData.latestEmergencySupply[counter2] = pairData.Value;
            counter2 += 1;
        }

        gameManagerSaveData.familySuggestionsIDs = new List<int>();
        // Only IDs are stored; the objects are found again in the NPC manager's organization
        // database on load.
        foreach (WorldOrganization org in familySuggestions)
        {
            gameManagerSaveData.familySuggestionsIDs.Add(org.GetNumID());
        }

        // Stored as the raw bitmask value.
        gameManagerSaveData.activeGameModules = (int)activeGameModules;

        gameManagerSaveData.lockedDifficulty = lockedDifficulty;
        // Option names and values share an index, in dictionary enumeration order.
        gameManagerSaveData.difficultyOptionName = new int[activeDifficulty.Count];
        gameManagerSaveData.difficultyOptionValue = new float[activeDifficulty.Count];
        int i = 0;
        foreach (KeyValuePair<DifficultyOption, float> option in activeDifficulty)
        {
            gameManagerSaveData.difficultyOptionName[i] = (int)option.Key;
            gameManagerSaveData.difficultyOptionValue[i] = option.Value;
            i++;
        }

        // Times speed multiplier by real time. Not relevant once a save has loaded
        gameManagerSaveData.gameSpeedDividerBySetting = gameSpeedDividerBySetting;
        // Season length lives in WorldTime, not here, so it is copied into the save explicitly.
        gameManagerSaveData.customDaysInSeason = WorldTime.daysInSeason;

        return gameManagerSaveData;
    }

    /// <summary>
    /// First load step. It restores plain values and, in Tutorial mode, rebuilds the goal library
    /// before yielding, because BindSaveData indexes goalGroupLibrary. Dictionaries are rebuilt
    /// from current settings first, and saved values only overwrite keys that still exist.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        GameManagerSaveData saveDataT = (GameManagerSaveData)saveData;

        secondsDelta = saveDataT.secondsDelta;
        worldTimeInSeconds = saveDataT.gameTimeInSeconds;
        // The mode comes from the save, so the Tutorial checks here and in BindSaveData match the
        // mode Serialize used.
        gameMode = (GameMode)saveDataT.gameMode;
        isMainMenuSaveFile = saveDataT.isMainMenuSaveFile;

        if (gameMode == GameMode.Tutorial)
        {
            // Creates goal groups fresh with default state; completion data is applied afterwards
            // in BindSaveData.
            SetupGoals();
        }

        yield return 0;

        settlementName = saveDataT.settlementName;
        selectedRoyaltyType = saveDataT.selectedRoyaltyType;

        daysSinceAutosave = saveDataT.daysUntilAutosave;

        // The stored mask passes through VersionPatchUtilities before it becomes the active module
        // mask.
        activeGameModules = VersionPatchUtilities.LoadActiveGameModules(saveDataT.activeGameModules);

        // Every emergency resource from the current settings plus the four meal types starts at 0,
        // so later lookups by OnHourTick always find a key. The settings must not list any of
        // those meals, or the second Add throws on the duplicate key.
        latestEmergencySupply = new Dictionary<ResourceName, uint>();
        foreach (ResourceCostTuple emergency in gameSettings.emergencySupplies)
        {
            latestEmergencySupply.Add(emergency.first, 0);
        }
        latestEmergencySupply.Add(ResourceName.SimpleMeal, 0);
        latestEmergencySupply.Add(ResourceName.NormalMeal, 0);
        latestEmergencySupply.Add(ResourceName.GoodMeal, 0);
        latestEmergencySupply.Add(ResourceName.ExcellentMeal, 0);
        // Saves without this array keep every timestamp at 0.
        if (saveDataT.latestEmergencySupplyResourceName != null)
        {
            for (int i = 0; i < saveDataT.latestEmergencySupplyResourceName.Length; i += 1)
            {
                ResourceName resource = (ResourceName)saveDataT.latestEmergencySupplyResourceName[i];
                // Resources no longer in the settings are dropped instead of added.
                if (latestEmergencySupply.ContainsKey(resource))
                {
                    latestEmergencySupply[resource] = saveDataT.latestEmergencySupply[i];
                }
            }
        }

        // Starts from the base value of every option in the current version. Each such option must
        // exist in difficultyOptions, or the lookup throws.
        activeDifficulty = new Dictionary<DifficultyOption, float>();
        foreach (DifficultyOption option in LoadingManager.instance.lastGameConfig.GetDifficultyOptionsForCurrentVersion())
        {
            activeDifficulty.Add(option, difficultyOptions[option].baseValue);
        }
        lockedDifficulty = false;
        // The presence of the difficulty arrays is used as the marker for whether the save also
        // carries the locked flag, speed divider and season length.
        if (saveDataT.difficultyOptionName != null)
        {
            lockedDifficulty = saveDataT.lockedDifficulty;
            for (int i = 0; i < saveDataT.difficultyOptionName.Length; i += 1)
            {
                DifficultyOption option = (DifficultyOption)saveDataT.difficultyOptionName[i];
                // Saved options unknown to the current version are ignored.
                if (activeDifficulty.ContainsKey(option))
                {
                    activeDifficulty[option] = saveDataT.difficultyOptionValue[i];
                }
            }


            gameSpeedDividerBySetting = saveDataT.gameSpeedDividerBySetting;
            WorldTime.UpdateDaysInSeason(saveDataT.customDaysInSeason);
        }
        else
        {
            gameSpeedDividerBySetting = 1f;
            WorldTime.UpdateDaysInSeason(15);
        }
        yield return 0;
    }

    /// <summary>
    /// Second load step. It runs after LoadSaveData because it needs goalGroupLibrary and
    /// NPCManager's organization database. It applies per-goal timestamps, group completion,
    /// spawned-family flags, the active group, and family suggestions. A group that is restored
    /// active is only activated later, in AfterLoadingFinished.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        GameManagerSaveData saveDataT = (GameManagerSaveData)saveData;

        // Saves outside Tutorial carry empty lists, so this loop does not touch goalGroupLibrary
        // in those modes.
        if (saveDataT.markedCompletedGoalNames != null && saveDataT.markedCompletedGoalTimestamps != null)
        {
            for (int i = 0; i < saveDataT.markedCompletedGoalNames.Count; i++)
            {
                GoalGroupName goalGroupName = GoalGroupName.Undefined;
                int goalListCounter = -1;

                // For "SetupFarm_2" this gives ["SetupFarm", "2"]; Serialize always writes the "_"
                // separator.
                string[] splitData = saveDataT.markedCompletedGoalNames[i].Split("_", StringSplitOptions.None);

                // The parse results are not checked. Keys whose group or goal index is not in the
                // current library are skipped.
                Enum.TryParse(splitData[0], out goalGroupName);
                int.TryParse(splitData[1], out goalListCounter);

                // The bounds check keeps keys from an older goal layout, with fewer goals in a
                // group, from indexing past the list.
                if (goalGroupLibrary.ContainsKey(goalGroupName) && goalListCounter >= 0 && goalListCounter < goalGroupLibrary[goalGroupName].GetGroupGoals().Count())
                {
                    // Only the goal's completion time is restored here.
                    goalGroupLibrary[goalGroupName].GetGroupGoals()[goalListCounter].completionTime = saveDataT.markedCompletedGoalTimestamps[i];
                }
            }
        }

        yield return 0;

        // The three goal arrays exist only when the save was written in Tutorial mode, which this
        // check mirrors.
        if (gameMode == GameMode.Tutorial)
        {
            // Handle goal info
            for (int i = 0; i < saveDataT.goalGroupNames.Length; i += 1)
            {
                GoalGroupName dataGroupName = (GoalGroupName)saveDataT.goalGroupNames[i];

                uint dataGameTimeCompleted = saveDataT.goalGroupCompletedTimes[i];
                // Leave the group incomplete if it wasn't complete yet
                if (dataGameTimeCompleted != 0 && goalGroupLibrary.ContainsKey(dataGroupName))
                {
                    goalGroupLibrary[dataGroupName].MarkAsComplete(dataGameTimeCompleted);
                }

                bool dataGoalGroupOnStartFamilySpawned = saveDataT.goalGroupOnStartFamilySpawned[i];
                if (dataGoalGroupOnStartFamilySpawned == true && goalGroupLibrary.ContainsKey(dataGroupName))
                {
                    goalGroupLibrary[dataGroupName].MarkFamilyAsSpawned();
                }
            }

            // If the saved name is not in the library, activeGoalGroup stays null and no group
            // becomes active.
            if (saveDataT.activeGoalGroupName != -1)
            {
                GoalGroupName goalName = (GoalGroupName)saveDataT.activeGoalGroupName;

                if (goalGroupLibrary.ContainsKey(goalName))
                {
                    activeGoalGroup = goalGroupLibrary[goalName];
                }
            }
        }

        yield return 0;

        // IDs with no match in the database are skipped, so stale suggestions vanish quietly.
        if(saveDataT.familySuggestionsIDs != null)
        {
            foreach(int id in saveDataT.familySuggestionsIDs)
            {
                WorldOrganization worldOrg = NPCManager.instance.worldOrganizationDB.GetItemByID(id);
                if (worldOrg != null)
                {
                    familySuggestions.Add(worldOrg);
                }
            }
        }

        // Sets the UI clock to speed level 1 once a real game, not the main menu, has loaded.
        if(LoadingManager.instance.IsInMainMenu() == false)
        {
            UIManager.instance.ToggleUIClock(1);
        }

        yield return 0;
    }

    /// <summary>
    /// Prepares a fresh session from the new-game config. It fills the emergency supply table like
    /// LoadSaveData does and copies mode, name, royalty, modules and difficulty. It sets the speed
    /// divider and season length, then places the clock at the configured starting year and second.
    /// In Tutorial mode it also builds the goals.
    /// </summary>
    public void InitNewGameData(NewGameConfig config)
    {
        latestEmergencySupply = new Dictionary<ResourceName, uint>();
        foreach (ResourceCostTuple emergency in gameSettings.emergencySupplies)
        {
            latestEmergencySupply.Add(emergency.first, 0);
        }
        latestEmergencySupply.Add(ResourceName.SimpleMeal, 0);
        latestEmergencySupply.Add(ResourceName.NormalMeal, 0);
        latestEmergencySupply.Add(ResourceName.GoodMeal, 0);
        latestEmergencySupply.Add(ResourceName.ExcellentMeal, 0);

        gameMode = config.gameMode;
        settlementName = config.settlementName;
        selectedRoyaltyType = config.royaltyType;
        activeGameModules = config.gameModules;

        activeDifficulty = config.RetrieveDifficultyOptions();
        lockedDifficulty = config.lockedDifficultyOptions;

        gameSpeedDividerBySetting = config.realTimeDivider;
        WorldTime.UpdateDaysInSeason(config.daysInSeason);
        // Start time is year length times startingYearsPassed plus startingSecondsPassed. With a
        // year of 1,000,000 seconds, 1 starting year and 3,600 starting seconds, the clock starts
        // at 1,003,600.
        worldTimeInSeconds = WorldTime.GetYearLengthInSeconds() * WorldTime.startingYearsPassed + WorldTime.startingSecondsPassed;

        if (gameMode == GameMode.Tutorial)
        {
            SetupGoals();
            // The king taxes toggle is hidden in Tutorial; ValidateKingTaxesToggleVisibility
            // applies the same rule.
            UIManager.instance.ToggleKingTaxesToggleVisibility(false);
        }
    }

    /// <summary>
    /// Starts the goal chain at its first group, MoveCamera. SetupGoals must have run, or the list
    /// is null or empty and indexing fails.
    /// </summary>
    public void TriggerFirstGoalGroup()
    {
        activeGoalGroup = orderedGoalGroupCollection[0];
        activeGoalGroup.ActivateGoals();
    }

    /// <summary>
    /// Left out from loading. Perform this manually afterwards
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (activeGoalGroup != null)
        {
            // The group restored in BindSaveData is only referenced there; its goals are activated
            // here.
            activeGoalGroup.ActivateGoals();
        }

        if(LoadingManager.instance.IsInMainMenu() == false)
        {
            // Only outside the main menu, so a main menu background session gets no emergency
            // supplies or morning and evening ambient changes.
            onHourTick.AddListener(OnHourTick);
            onMorningStartTick.AddListener(OnMorningStartTick);
            onEveningStartTick.AddListener(OnEveningStartTick);
        }


        UIManager.instance.InitUIClock();

        nightShader.gameObject.SetActive(true);
        // A transition time of 0 switches to the right day or night ambience at once instead of
        // fading.
        QueueEnvironmentAmbient(0.0f);

        ValidateKingTaxesToggleVisibility();
        if(LoadingManager.instance.IsInMainMenu() == false)
        {
            foreach(WorldOrganization worldOrg in familySuggestions)
            {
                // One delayed encounter UI item per suggestion restored in BindSaveData.
                UIManager.instance.CreateDelayedEncounterItem(worldOrg);
            }
        }

        yield return 0;
    }

    public float GetGameSpeedMultiplierBySpeedLvl()
    {
        return gameSpeedMultiplierBySpeedLvl;
    }

    public float GetGameSpeedDividerBySetting()
    {
        return gameSpeedDividerBySetting;
    }

    /// <summary>
    /// Sets gameSpeedDividerBySetting, the divider in GetGameTimeSecondsDelta, so larger values
    /// slow game time.
    /// </summary>
    public void UpdateGameSpeedMultiplierBySetting(float newVal)
    {
        gameSpeedDividerBySetting = newVal;
    }

    public int GetGameSpeedLvl()
    {
        return gameSpeedLvl;
    }

    /// <summary>
    /// Refreshs game speed
    /// </summary>
    public void RefreshGameSpeed()
    {
        SetGameSpeedLvl(gameSpeedLvl);
    }

    /// <summary>
    /// Sets game speed. Useful function to tell the speedmanger to perform behaviours 
    /// </summary>
    public void SetGameSpeedLvl(int speedLvl)
    {
        if (speedLvl == 0)
        {
            SoundManager.instance.ambientSoundGroup.mixerGroupController.FadeOut(0.25f);
            SoundManager.instance.spatialSFXMixerGroup.FadeOut(0.25f);
        }
        else if (gameSpeedLvl == 0)
        {
            SoundManager.instance.ambientSoundGroup.mixerGroupController.FadeIn(0.25f);
            SoundManager.instance.spatialSFXMixerGroup.FadeIn(0.25f);
        }
        float newPitch = 1.0f;
        if(speedLvl > 1)
        {
            newPitch = 0.75f + 0.25f * speedLvl;
        }
        SoundManager.instance.spatialSFXMixerGroup.SetPitch(newPitch);

        gameSpeedLvl = speedLvl;

        // Levels 0 to 5 map to 0, 1, 2, 4, 8 and 32 times speed; any other level uses itself, so
        // level 7 gives 7 times speed.
        switch (speedLvl)
        {
            case 0:
                gameSpeedMultiplierBySpeedLvl = 0;
                break;
            case 1:
                gameSpeedMultiplierBySpeedLvl = 1;
                break;
            case 2:
                gameSpeedMultiplierBySpeedLvl = 2;
                break;
            case 3:
                gameSpeedMultiplierBySpeedLvl = 4;
                break;
            case 4:
                gameSpeedMultiplierBySpeedLvl = 8;
                break;
            case 5:
                gameSpeedMultiplierBySpeedLvl = 32;
                break;
            default:
                gameSpeedMultiplierBySpeedLvl = gameSpeedLvl;
                break;
        }
        // Listeners receive the multiplier, not the level.
        onGameSpeedChanged.Invoke(gameSpeedMultiplierBySpeedLvl);
    }

    /// <summary>
    /// Pauses the game from UI.
    /// </summary>
    public void PauseGameFromUI(bool val)
    {
        bool pause = val;
        if (pause)
        {
            lastGameSpeedLvl = gameSpeedLvl;
            UIManager.instance.ToggleUIClock(0);
        }
        else
        {
            // unpause
            UIManager.instance.ToggleUIClock(lastGameSpeedLvl);
        }
    }

    /// <summary>
    /// Use this instead of directly calling SetGameSpeedLvl in the SpeedManager. Allows for a small
    /// amount of customizability between slow pause and instant pause?
    /// </summary>
    public void PauseGamePlayer(bool val)
    {
        // Same as PauseGameFromUI, except that a stored level of 0 is replaced by level 1 on
        // unpause, so the player never unpauses into a paused clock.
        if (val)
        {
            lastGameSpeedLvl = gameSpeedLvl;
            UIManager.instance.ToggleUIClock(0);
        }
        else
        {
            // unpause
            if(lastGameSpeedLvl == 0)
            {
                UIManager.instance.ToggleUIClock(1);
            }
            else
            {
                UIManager.instance.ToggleUIClock(lastGameSpeedLvl);
            }
        }
    }

    /// <summary>
    /// Picks the day or night ambience from the current hour, unless a weather effect owns the
    /// ambient sound. Hours 5 to 20 play Forest and hour 21 to 4 play Crickets; for example 20:59
    /// gives Forest and 21:00 gives Crickets. These bounds match the morning and evening thresholds
    /// in Update.
    /// </summary>
    public void QueueEnvironmentAmbient(float transitionTimer = 2.0f)
    {
        if(WeatherManager.instance.HasActiveWeatherEffect()){ return; }

        uint hours = WorldTime.GetHourOfDay(worldTimeInSeconds);

        if (hours >= 5 && hours < 21)
        {
            SoundManager.instance.ambientSoundGroup.PlayClip(AmbientName.Forest, null, 0.0001f, 0, false, false, true, transitionTimer, true);
        }
        else
        {
            SoundManager.instance.ambientSoundGroup.PlayClip(AmbientName.Crickets, null, 0.0001f, 1, false, false, true, transitionTimer, true);
        }
    }

    /// <summary>
    /// Signifies that the next time Serialize() is called by the SerializationManager, that it should attempt to
    /// serialize pathfinding data, should it exist. This expects Pathfinding.cs to be handling most of the structure
    /// and pathfinding-related serialization.
    /// </summary>
    public void ToggleSerializePathfinding(bool val)
    {
        // Stores the flag only; it is read outside this class.
        serializePathfinding = val;
    }

    /// <summary>
    /// Records only the first trigger; later calls neither change it nor fire the event or sound
    /// again.
    /// </summary>
    public void SetGameOver(GameOverTrigger trigger)
    {
        if (!isGameOver)
        {
            isGameOver = true;
            gameOverTrigger = trigger;
            OnGameOverTriggered.Invoke();

            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_GameOver);
        }
    }

    public bool IsGameOver()
    {
        return isGameOver;
    }

    public GameOverTrigger GetGameOverTrigger()
    {
        return gameOverTrigger;
    }

    /// <summary>
    /// Outside Tutorial everything is unlocked. In Tutorial a defined chapter takes precedence over
    /// the group name. unlockedOnStart is inverted into onlyCompleted: such content counts as
    /// unlocked while its chapter or group is active, other content only once completed.
    /// </summary>
    public bool IsUnlockedByGoals(GoalGroupChapterName chapterName, GoalGroupName groupName, bool unlockedOnStart)
    {
        if(chapterName == GoalGroupChapterName.OBSOLETE || groupName == GoalGroupName.OBSOLETE1 || groupName == GoalGroupName.OBSOLETE2)
        {
            Debug.Log("Here");
        }
        // Checked after the log above so the log also runs outside Tutorial.
        if (gameMode != GameMode.Tutorial) { return true; }

        if(chapterName != GoalGroupChapterName.Undefined)
        {
            return IsChapterActiveOrCompleted(chapterName, !unlockedOnStart);
        }
        else
        {
            return IsGoalGroupActiveOrCompleted(groupName, !unlockedOnStart);
        }
    }

    /// <summary>
    /// A chapter counts as completed when the last group added to it in SetupGoals is completed,
    /// and as active when activeGoalGroup is any of its groups. The chapter must have at least one
    /// group, since for an empty list the index Count - 1 is -1.
    /// </summary>
    public bool IsChapterActiveOrCompleted(GoalGroupChapterName chapterName, bool onlyCompleted)
    {
        if(chapterName == GoalGroupChapterName.Undefined) { return false; }

        // Chapter order differs from chain order: the last Criminality group is SendSoldierToWar,
        // which comes after the War groups, so Criminality counts as completed only then.
        GoalGroupName finalGoalGroupName = chapterGoalsLibrary[chapterName][chapterGoalsLibrary[chapterName].Count - 1].groupName;
        if (goalGroupLibrary[finalGoalGroupName].IsGroupCompleted())
        {
            return true;
        }
        if (!onlyCompleted)
        {
            foreach (PlayerGoalsGroup group in chapterGoalsLibrary[chapterName])
            {
                // Compares object references, so only the instance stored in goalGroupLibrary
                // matches.
                if (activeGoalGroup == goalGroupLibrary[group.groupName])
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Undefined is never active or complete. Unknown names pass the ContainsKey guard as false
    /// instead of throwing. The active check uses activeGoalGroupName, and completion uses the
    /// group in goalGroupLibrary.
    /// </summary>
    public bool IsGoalGroupActiveOrCompleted(GoalGroupName groupName, bool onlyCompleted)
    {
        if(groupName == GoalGroupName.Undefined) { return false; }

        if (!onlyCompleted && activeGoalGroupName == groupName)
        {
            return true;
        }
        if (goalGroupLibrary.ContainsKey(groupName) && goalGroupLibrary[groupName].IsGroupCompleted())
        {
            return true;
        }

        return false;
    }
    public bool IsGoalGroupActive(GoalGroupName goalGroupName)
    {
        return activeGoalGroupName == goalGroupName;
    }

    /// <summary>
    /// Sets up the singleton and every event object. Events set in the inspector are replaced here,
    /// so listeners must subscribe after Awake. worldTimeInSeconds starts at 0 until
    /// InitNewGameData or LoadSaveData sets it.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroys the older GameManager component, not its GameObject.
            Destroy(instance);
            instance = this;
        }

        onSecondsTick = new TickEvent();
        onMinuteTick = new TickEvent();
        onLateMinuteTick = new TickEvent();
        onHourTick = new TickEvent();
        onEarlyDayTick = new TickEvent();
        onDayTick = new TickEvent();
        onLateDayTick = new TickEvent();
        onEarlyMorningStartTick = new TickEvent();
        onMorningStartTick = new TickEvent();
        onEveningStartTick = new TickEvent();
        onLateMorningStartTick = new TickEvent();
        onSeasonTick = new TickEvent();
        onYearTick = new TickEvent();

        onGameSpeedChanged = new GameSpeedChangedEvent();

        worldTimeInSeconds = 0; // Start at year 0, day 0, 0:00 AM

        OnGameOverTriggered = new UnityEvent();
        OnGoalGroupCompleted = new UnityEvent();

        familySuggestions = new List<WorldOrganization>();

        difficultyOptions = new Dictionary<DifficultyOption, DifficultyOptionType>();
        // Each asset's difficultyOption must be unique; a second asset with the same option makes
        // Add throw.
        foreach (DifficultyOptionType difOption in Resources.LoadAll<DifficultyOptionType>("ScriptableObjects/DifficultyOptions"))
        {
            difficultyOptions.Add(difOption.difficultyOption, difOption);
        }
    }

    

    public bool IsDebugMode()
    {
        return debugMode;
    }

    public bool TownHallNotRequired()
    {
        return townHallNotRequired;
    }

    public void ToggleTownHallNotRequired(bool val)
    {
        townHallNotRequired = val;
    }

    public void ToggleDebugMode(bool val)
    {
        // Besides the flag, shows or hides the debug button in the UI.
        debugMode = val;

        UIManager.instance.ToggleDebugButtonVisibility(val);
    }

    /// <summary>
    /// Stores the flag only; nothing else changes.
    /// </summary>
    public void ToggleTempDebugMode(bool val)
    {
        tempDebugMode = val;
    }

    public bool IsToggleTempDebugMode()
    {
        return tempDebugMode;
    }

    public void CompleteCurrentGoalGroup()
    {
        // Does nothing when no group is active.
        if(activeGoalGroup != null)
        {
            activeGoalGroup.MarkAsCompleteWhenActive();
        }
    }

    /// <summary>
    /// Rebuilds the whole tutorial goal set, replacing any earlier library. Each group gets its
    /// goals, list item prefab, UI parent, optional starting organization, tip triggers and
    /// optional sequence. It is then added to goalGroupLibrary, orderedGoalGroupCollection and its
    /// chapter list. The order of those adds sets both the chain order and each chapter's final
    /// group, so moving a block changes unlock behaviour.
    /// </summary>
    public void SetupGoals()
    {
        Transform goalsListTransform;

        if (UIManager.instance == null)
        {
            // Without a UIManager, a bare GameObject stands in as the parent for goal list items.
            goalsListTransform = new GameObject("GoalsList").transform;
        }
        else
        {
            goalsListTransform = UIManager.instance.GetGoalsListTransform();
        }

        // Administration Library setup
        // create goal library
        goalGroupLibrary = new Dictionary<GoalGroupName, PlayerGoalsGroup>();
        orderedGoalGroupCollection = new List<PlayerGoalsGroup>();
        chapterGoalsLibrary = new Dictionary<GoalGroupChapterName, List<PlayerGoalsGroup>>();
        // A list exists for every chapter except Undefined, so adding a group with chapter
        // Undefined would throw; chapters no group uses keep empty lists.
        foreach (GoalGroupChapterName goalChapter in Enum.GetValues(typeof(GoalGroupChapterName))){
            if(goalChapter != GoalGroupChapterName.Undefined)
            {
                chapterGoalsLibrary.Add(goalChapter, new List<PlayerGoalsGroup>());
            }
        }

        OrganizationTemplateData organizationTemplate;

        // INTRO CHAPTERS ----------------------------------------------------
        // move camera
        List<PlayerGoal> playerGoals = new List<PlayerGoal>
        {
            new PGMoveCamera()
        };
        // Each group name may appear once, since goalGroupLibrary.Add throws on duplicates.
        PlayerGoalsGroup group = new PlayerGoalsGroup(GoalGroupName.MoveCamera, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { }, 1);
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        
        // Zoom camera
        playerGoals = new List<PlayerGoal>
        {
            new PGZoomCamera()
        };
        group = new PlayerGoalsGroup(GoalGroupName.ZoomCamera, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { }, 2);
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        // Pause game
        playerGoals = new List<PlayerGoal>
        {
            new PGPauseGame()
        };
        group = new PlayerGoalsGroup(GoalGroupName.PauseGame, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { }, 3);
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        // Speed up time
        playerGoals = new List<PlayerGoal>
        {
            new PGSpeedupTime()
        };
        group = new PlayerGoalsGroup(GoalGroupName.SpeedupTime, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { }, 4);
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        // Zone Focus
        playerGoals = new List<PlayerGoal>
        {
            new PGOpenZones()
        };
        group = new PlayerGoalsGroup(GoalGroupName.OpenZones, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { }, 5,
            sequenceOnStart: new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.OpenZones));
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        // Zone Focus
        playerGoals = new List<PlayerGoal>
        {
            new PGCloseZones()
        };
        group = new PlayerGoalsGroup(GoalGroupName.CloseZones, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { TutorialTipTrigger.Warehouse }, 6,
            sequenceOnStart: new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.HighlightZone, linkedZone: ZoneName.Warehouse));
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        // Open tutorial menu 
        playerGoals = new List<PlayerGoal>
        {
            new PGOpenTutorial()
        };
        group = new PlayerGoalsGroup(GoalGroupName.OpenKnowledgeBook, GoalGroupChapterName.Intro, playerGoals, goalsListItemPrefab,
            goalsListTransform, null, new List<TutorialTipTrigger> { }, 7,
            sequenceOnStart: new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.OpenKnowledgeBook));
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // HOUSING CHAPTERS ---------------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.Manor),
            new PGAssignLandToUniqueFamilies(ZoneName.Household, 3)
        };
        // Starting here, groups are built without the trailing number argument the Intro groups
        // pass.
        group = new PlayerGoalsGroup(GoalGroupName.AssignHouseholds, GoalGroupChapterName.Housing, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { TutorialTipTrigger.ZonePlaced });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGAssignLandToFamilyWithProfession(ZoneName.Farmland, NPCProfessionName.Farming),
            new PGAssignLandToFamilyWithProfession(ZoneName.RoyalForest, NPCProfessionName.Foraging),
            new PGAssignLandToFamilyWithProfession(ZoneName.FishingPool, NPCProfessionName.Fishing)
        };
        group = new PlayerGoalsGroup(GoalGroupName.AssignWorkingZones, GoalGroupChapterName.Housing, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGEnlistDemesneCategory(amount:1, expectedStartingAmount:0, WorkGroupCategory.Servant)
        };

        group = new PlayerGoalsGroup(GoalGroupName.EnlistFirstServant, GoalGroupChapterName.Housing, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Warehouse, 1, false, StructureName.Storefront),

            new PGSellResourceFromWarehouse(ResourceName.Wood, amount: 100, forFree: true),
            new PGSellResourceFromWarehouse(ResourceName.WoodPlank, amount: 200, forFree: true),
            new PGSellResourceFromWarehouse(ResourceName.Straw, amount: 500, forFree: true)
        };

        group = new PlayerGoalsGroup(GoalGroupName.SetupWarehouse, GoalGroupChapterName.Housing, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { TutorialTipTrigger.Storefronts });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGDonateResource(amount: 150, resourceName: ResourceName.NormalMeal, toProfession: NPCProfessionName.Fishing),
            new PGDonateResource(amount:250, resourceName:ResourceName.NormalMeal, toProfession:NPCProfessionName.Farming),
            new PGDonateResource(amount: 250, resourceName: ResourceName.NormalMeal, toProfession:NPCProfessionName.Foraging)
        };

        group = new PlayerGoalsGroup(GoalGroupName.DonateResources, GoalGroupChapterName.Housing, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { TutorialTipTrigger.Warehouse });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Not just simple huts, simple beds!
        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGBuildWallInZone(WallName.HayWall, ZoneName.Household, amountToBuild:50, false),
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.WoodenDoor, StructureSubCategoryName.Door)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildHouseholds, GoalGroupChapterName.Housing, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // RESOURCE CHAPTERS -------------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Farmland, 80, false, StructureName.FarmingSpot),
            new PGAdjustSoilPercentage(0.0f),
            new PGPlantVegetables(20)
        };

        group = new PlayerGoalsGroup(GoalGroupName.SetupFarm, GoalGroupChapterName.ResourceProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSellResourceFromWarehouse(ResourceName.Yarn, amount: 50, false),
            new PGSellResourceFromWarehouse(ResourceName.WoodRod, amount: 50, false),
            new PGBuildStructureInZone(ZoneName.FishingPool, 3, false, StructureName.FishingRod),
            new PGBuildStructureInZone(ZoneName.FishingPool, 3, false, StructureName.FishingNet),
            new PGGainResource(ResourceName.Fish, amount:15, tutorialSequence:
                    new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.BuildProductionStructure, linkedZone: ZoneName.FishingPool,
                        linkedStructure: StructureName.FishingNet), customVerb:"PGCatch")
        };

        group = new PlayerGoalsGroup(GoalGroupName.SetupFishingPool, GoalGroupChapterName.ResourceProduction, playerGoals,
         goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.RoyalForest, 3, false, StructureName.SawHorse),
            new PGGainResource(ResourceName.Wood, amount: 20, tutorialSequence:
                    new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.AdjustPriority, linkedZone: ZoneName.RoyalForest,
                        linkedResource: ResourceName.Wood)),
            new PGGainResource(ResourceName.WoodPlank, amount: 20, tutorialSequence:
                    new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.AdjustPriority, linkedZone: ZoneName.RoyalForest,
                        linkedResource: ResourceName.WoodPlank))
        };

        group = new PlayerGoalsGroup(GoalGroupName.SetupRoyalForest, GoalGroupChapterName.ResourceProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);


        // WEALTH CHAPTERS -------------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGEnlistDemesneCategory(amount:3, expectedStartingAmount:1, WorkGroupCategory.Servant),
            new PGBuildZone(ZoneName.Cottage),
            new PGBuildStructureInZone(ZoneName.Cottage, 4, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGBuildStructureInZone(ZoneName.Cottage, 1, false, StructureName.WoodenDoor, StructureSubCategoryName.Door),
            new PGBuildWallInZone(WallName.HayWall, ZoneName.Cottage, amountToBuild: 20, false),
        };

        // Groups with organizationSpawnOnStart carry a starting organization; whether it spawned
        // is saved per group by Serialize and restored by BindSaveData.
        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 1, new List<bool>{false}, new List<int>{0});
        // Chapter Manor, so IsChapterActiveOrCompleted(Manor) becomes true once BuildManor, the
        // last Manor group, completes.
        group = new PlayerGoalsGroup(GoalGroupName.BuildCottage, GoalGroupChapterName.Manor, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart:
                new GoalGroupStartingOrganization(organizationTemplate, NPCProfessionName.Foraging),
            new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal> {
            new PGAssignLandToFamilyWithProfession(ZoneName.Carpentry, NPCProfessionName.Carpenting),
            new PGBuildStructureInZone(ZoneName.Carpentry, 1, false, StructureName.Storefront),
            new PGBuildStructureInZone(ZoneName.Carpentry, 1, false, StructureName.BuildersDesk),
            new PGBuildStructureInZone(ZoneName.Carpentry, 10, false, StructureName.GroundStorage),
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 2, new List<bool> { true, false }, new List<int> { 1, 0 });
        group = new PlayerGoalsGroup(GoalGroupName.BuildCarpenters, GoalGroupChapterName.Manor, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart:
                new GoalGroupStartingOrganization(organizationTemplate, NPCProfessionName.Carpenting), 
            new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Manor, 2, false, StructureName.ExpensiveBed, StructureSubCategoryName.Bed),
            new PGBuildWallInZone(WallName.WoodenWall, ZoneName.Manor, amountToBuild: 25, false),
            new PGBuildStructureInZone(ZoneName.Manor, 1, false, StructureName.HeavyDoor, StructureSubCategoryName.Door)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildManor, GoalGroupChapterName.Manor, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Farmland, 5, false, StructureName.GroundDepository),
            new PGBuildStructureInZone(ZoneName.Farmland, 2, false, StructureName.SmallBarrel),
            new PGBuildStructureInZone(ZoneName.RoyalForest, 5, false, StructureName.GroundDepository),
            new PGBuildStructureInZone(ZoneName.FishingPool, 1, false, StructureName.SmallBarrel)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildStorage, GoalGroupChapterName.ResourceTrading, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { }, sequenceOnStart: null);
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.Marketplace),
            new PGBuildStructureInZone(ZoneName.Marketplace, 2, false, StructureName.Storefront),
            new PGBuildStructureInZone(ZoneName.RoyalForest, 1, false, StructureName.Storefront)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildMarketplace, GoalGroupChapterName.ResourceTrading, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { }, sequenceOnStart: null);
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Temperature CHAPTERS -------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.WoodenBlock),
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.GroundDepository),
            new PGBuildStructureInZone(ZoneName.Cottage, 1, false, StructureName.WoodenBlock),
            new PGBuildStructureInZone(ZoneName.Cottage, 2, false, StructureName.GroundDepository),
            new PGGainResource(ResourceName.Firewood, 40, null, TutorialChapters.Resources)
        };

        group = new PlayerGoalsGroup(GoalGroupName.MakeFirewood, GoalGroupChapterName.TemperatureManagement, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSellResourceFromWarehouse(ResourceName.Stone, amount: 10, forFree: true),
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.Campfire),
            new PGBuildStructureInZone(ZoneName.Manor, 1, false, StructureName.Campfire),
            new PGBuildStructureInZone(ZoneName.Cottage, 1, false, StructureName.Campfire),
            new PGBuildRoofInZone(roofName: RoofName.StrawRoof, ZoneName.Household, 25, false),
            new PGBuildRoofInZone(roofName: RoofName.StrawRoof, ZoneName.Cottage, 25, false),
            new PGBuildRoofInZone(roofName: RoofName.WoodenPlanksRoof, ZoneName.Manor, 25, false)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildRoofsAndCampfires, GoalGroupChapterName.TemperatureManagement, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Market CHAPTERS -------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.CaravanMarketplace),
            new PGBuildStructureInZone(ZoneName.CaravanMarketplace, 2, false, StructureName.CaravanStorage),
            new PGBuildStructureInZone(ZoneName.CaravanMarketplace, 2, false, StructureName.Storefront)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildCaravanMarketplace, GoalGroupChapterName.Market, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Food Variety CHAPTERS -------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Farmland, 2, false, StructureName.OutdoorFeeder),
            new PGBuildStructureInZone(ZoneName.RoyalForest, 1, false, StructureName.OutdoorFeeder),
            new PGSetAnimalLimitations(1, ZoneName.Farmland, AnimalName.Cow),
            new PGSetAnimalLimitations(3, ZoneName.Farmland, AnimalName.Sheep),
            new PGSetAnimalLimitations(3, ZoneName.RoyalForest, AnimalName.Pig),
        };

        group = new PlayerGoalsGroup(GoalGroupName.AnimalCare, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { TutorialTipTrigger.AnimalRestrictions});
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);


        playerGoals = new List<PlayerGoal>
        {
            new PGHarvestVegetables(20, TutorialChapters.Resources)
        };

        group = new PlayerGoalsGroup(GoalGroupName.HarvestingPlants, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSeize(amount:10, resourceName:ResourceName.WoodPlank, fromProfession:NPCProfessionName.Foraging)
        };

        group = new PlayerGoalsGroup(GoalGroupName.SeizeResources, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal> {
            new PGBuildStructureInZone(ZoneName.Cottage, 4, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet:1, OrganizationType.Demesne, WorkGroupName.Cooks),
            new PGBuildZone(ZoneName.Kitchen),
            new PGBuildStructureInZone(ZoneName.Kitchen, 1, false, StructureName.CookingTable),
            new PGBuildStructureInZone(ZoneName.Kitchen, 1, false, StructureName.Cauldron),
            new PGBuildStructureInZone(ZoneName.Kitchen, 1, false, StructureName.Well),
            new PGBuildStructureInZone(ZoneName.Kitchen, 1, false, StructureName.SmallBarrel),
            new PGBuildStructureInZone(ZoneName.Kitchen, 1, false, StructureName.SmallShelves)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildingKitchen, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.PublicArea),
            new PGBuildStructureInZone(ZoneName.PublicArea, 1, false, StructureName.Well),
        };

        group = new PlayerGoalsGroup(GoalGroupName.SetupPublicSpace, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.CookingTable),
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.SmallBarrel),
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.Cauldron),
            new PGBuildStructureInZone(ZoneName.Household, 3, true, StructureName.SmallShelves),
        };

        group = new PlayerGoalsGroup(GoalGroupName.FacilitiesForCooking, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { TutorialTipTrigger.HungerDrop });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);
        
        playerGoals = new List<PlayerGoal>
        {
            new PGGainResource(ResourceName.NormalMeal, amount:30, null, TutorialChapters.Cooking),
        };

        group = new PlayerGoalsGroup(GoalGroupName.CookingFood, GoalGroupChapterName.FoodProduction, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Clergy Donations -------------
        playerGoals = new List<PlayerGoal>
        {
            new PGAssignLandToUniqueFamilies(ZoneName.Inn, 1),
            new PGBuildStructureInZone(ZoneName.Inn, 1, false, StructureName.Bar),
            new PGBuildStructureInZone(ZoneName.Inn, 2, false, StructureName.Cauldron),
            new PGBuildStructureInZone(ZoneName.Inn, 2, false, StructureName.CookingTable),
            new PGBuildStructureInZone(ZoneName.Inn, 1, false, StructureName.Well),
            new PGBuildStructureInZone(ZoneName.Inn, 1, false, StructureName.WoodenBlock),

            new PGBuildStructureInZone(ZoneName.Inn, 4, false, StructureName.WoodenTable, StructureSubCategoryName.Table),
            new PGBuildStructureInZone(ZoneName.Inn, 12, false, StructureName.WoodenChair, StructureSubCategoryName.Chair),
            new PGBuildStructureInZone(ZoneName.Inn, 1, false, StructureName.Regal),
            new PGBuildStructureInZone(ZoneName.Inn, 1, false, StructureName.Campfire),
            new PGBuildStructureInZone(ZoneName.Inn, 10, false, StructureName.StrawBed, StructureSubCategoryName.Bed)
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 2, new List<bool> { true, false }, new List<int> { 0, 0});
        group = new PlayerGoalsGroup(GoalGroupName.BuildInn, GoalGroupChapterName.AttractingMorePeasants, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart: new GoalGroupStartingOrganization(organizationTemplate, NPCProfessionName.Farming),
            new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGAssignLandToFamilyWithProfession(ZoneName.BuildersGuild, NPCProfessionName.Architecture),
            new PGBuildStructureInZone(ZoneName.BuildersGuild, 1, false, StructureName.Storefront),
            new PGBuildStructureInZone(ZoneName.BuildersGuild, 1, false, StructureName.BuildersDesk),
            new PGBuildStructureInZone(ZoneName.BuildersGuild, 10, false, StructureName.GroundStorage),
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 2, new List<bool> { true, true }, new List<int> { 0, 0 });
        // Chapter Clergy and added before ClergyInitiation, so it opens the Clergy list but does
        // not decide when the chapter completes.
        group = new PlayerGoalsGroup(GoalGroupName.BuildBuildersGuild, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart: new GoalGroupStartingOrganization(organizationTemplate, NPCProfessionName.Architecture), new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Clergy CHAPTERS -------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGEnlistDemesneCategory(amount: 2, expectedStartingAmount: 0, WorkGroupCategory.Clergy),
            new PGDonateMoney(goldAmount:3, silverAmount:5, 0, NPCProfessionName.Undefined, OrganizationType.Clergy),
            new PGDonateResource(amount:100, resourceName: ResourceName.NormalMeal, toProfession: NPCProfessionName.Undefined, OrganizationType.Clergy),
        };

        group = new PlayerGoalsGroup(GoalGroupName.ClergyInitiation, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildStructureInZone(ZoneName.Quarters, 2, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.CookingTable),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.Cauldron),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.Well),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.Regal),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.Barrel),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.WoodenBlock),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.GroundStorage),
            new PGBuildStructureInZone(ZoneName.Quarters, 1, false, StructureName.Campfire)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildQuarters, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.Library),
            new PGBuildStructureInZone(ZoneName.Library, 2, false, StructureName.WritingTable),
            new PGBuildStructureInZone(ZoneName.Library, 1, false, StructureName.Bookcase),
            new PGBuildStructureInZone(ZoneName.Library, 1, false, StructureName.Chest),
            new PGDonateResource(amount:10, resourceName:ResourceName.Manuscript, toProfession: NPCProfessionName.Undefined, OrganizationType.Clergy),
            new PGDonateResource(amount: 20, resourceName: ResourceName.PaperStack, toProfession: NPCProfessionName.Undefined, OrganizationType.Clergy)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildLibrary, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.Church),
            new PGBuildStructureInZone(ZoneName.Church, 1, false, StructureName.SpeakingTable),
            new PGBuildStructureInZone(ZoneName.Church, 10, false, StructureName.WoodenBench, StructureSubCategoryName.Bench),
            new PGBuildWallInZone(WallName.WoodenWall, ZoneName.Church, amountToBuild: 30, false),
            new PGBuildRoofInZone(RoofName.WoodenPlanksRoof, ZoneName.Church, 40, false)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildChurch, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGEnlistDemesneCategory(amount: 4, expectedStartingAmount: 2, WorkGroupCategory.Clergy),
            new PGBuildStructureInZone(ZoneName.Quarters, 6, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGMakePersonImportant(WorkGroupName.Monks, ImportantPersonType.Bishop),
            new PGMakePersonImportant(WorkGroupName.Monks, ImportantPersonType.Minister)
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 2, new List<bool> { false, false }, new List<int> { 0, 0 });
        // The starting organization here also passes withAnimals false and a set of skills.
        group = new PlayerGoalsGroup(GoalGroupName.EnlistBishop, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart:
                new GoalGroupStartingOrganization(
                    organizationTemplate,
                    NPCProfessionName.Teology,
                    withAnimals:false, new HashSet<Skills.SkillName> { Skills.SkillName.Reading, Skills.SkillName.Writing, Skills.SkillName.Consecration}),
            tutorialTipTriggers: new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.Chapel),
            new PGBuildStructureInZone(ZoneName.Chapel, 1, false, StructureName.SpeakingTable),
            new PGBuildStructureInZone(ZoneName.Chapel, 5, false, StructureName.GoodWoodenBench, StructureSubCategoryName.Bench),
            new PGBuildWallInZone(WallName.StoneWall, ZoneName.Chapel, amountToBuild: 25, false),
            new PGBuildRoofInZone(RoofName.WoodenPlanksRoof, ZoneName.Chapel, 30, false)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildChapel, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet:1, OrganizationType.Clergy, WorkGroupName.Morticians),
            new PGBuildZone(ZoneName.Graveyard),
            new PGBuildStructureInZone(ZoneName.Graveyard, 5, false, StructureName.WoodenGrave)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildGraveyard, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet:1, OrganizationType.Clergy, WorkGroupName.Nurses),
            new PGBuildZone(ZoneName.Hospital),
            new PGBuildStructureInZone(ZoneName.Hospital, 5, false, StructureName.StrawBed),
            new PGBuildStructureInZone(ZoneName.Hospital, 1, false, StructureName.TendingStation),
            new PGBuildStructureInZone(ZoneName.Hospital, 1, false, StructureName.Regal),
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildHospital, GoalGroupChapterName.Clergy, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.Theatre),
            new PGAssignLandToFamilyWithProfession(ZoneName.Theatre, NPCProfessionName.Acting),
            new PGBuildStructureInZone(ZoneName.Theatre, 1, false, StructureName.TheatreStage),
            new PGBuildStructureInZone(ZoneName.Theatre, 4, false, StructureName.GoodWoodenBench, StructureSubCategoryName.Bench)
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 2, new List<bool> { true, true }, new List<int> { 0, 0 });
        group = new PlayerGoalsGroup(GoalGroupName.WelcomeArtisans, GoalGroupChapterName.Council, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart : new GoalGroupStartingOrganization(organizationTemplate, NPCProfessionName.Acting, false), 
            new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGBuildZone(ZoneName.CityHall),
            new PGBuildStructureInZone(ZoneName.CityHall, 1, false, StructureName.SimpleThrone),
            new PGBuildStructureInZone(ZoneName.CityHall, 6, false, StructureName.SimpleCouncillorChair),
            new PGBuildStructureInZone(ZoneName.CityHall, 1, false, StructureName.SpeakingTable),
            new PGBuildStructureInZone(ZoneName.CityHall, 4, false, StructureName.StoneBench),
            new PGBuildWallInZone(WallName.StoneWall, ZoneName.CityHall, amountToBuild: 30, false),
            new PGBuildRoofInZone(RoofName.WoodenPlanksRoof, ZoneName.CityHall, 30, false)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildTownHall, GoalGroupChapterName.Council, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGMakePersonImportant(WorkGroupName.Ruler, ImportantPersonType.MasterOfAffairs),
            new PGMakePersonImportant(WorkGroupName.Ruler, ImportantPersonType.MasterOfCoin),
            new PGMakePersonImportant(WorkGroupName.Ruler, ImportantPersonType.MasterOfLaw),
        };

        group = new PlayerGoalsGroup(GoalGroupName.GrowCouncil, GoalGroupChapterName.Council, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        //Military CHAPTERS --------------------------------------------------
        playerGoals = new List<PlayerGoal>
        {
            new PGEnlistDemesneCategory(amount: 6, expectedStartingAmount: 0, WorkGroupCategory.Military),
            new PGBuildZone(ZoneName.Barracks),
            new PGBuildStructureInZone(ZoneName.Barracks, 6, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGBuildWallInZone(WallName.WoodenWall, ZoneName.Barracks, amountToBuild:50, false),
            new PGBuildRoofInZone(RoofName.WoodenPlanksRoof, ZoneName.Barracks, 50, false),
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 3, new List<bool> { true, false, false }, new List<int> { 0, 0, 0 });
        group = new PlayerGoalsGroup(GoalGroupName.BuildBarracks, GoalGroupChapterName.Military, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart:
                new GoalGroupStartingOrganization(
                    organizationTemplate,
                    NPCProfessionName.Foraging),
            new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGMakePersonImportant(WorkGroupName.Recruits, ImportantPersonType.Marshal),
            new PGMakePersonImportant(WorkGroupName.Recruits, ImportantPersonType.IntelligenceOfficer),
        };

        group = new PlayerGoalsGroup(GoalGroupName.MilitaryHighCouncil, GoalGroupChapterName.Military, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet:2, OrganizationType.Demesne, WorkGroupName.Soldiers),
            new PGBuildStructureInZone(ZoneName.Barracks, 2, false, StructureName.TrainingDummy),
            new PGSetEquipmentOnRegiment(WorkGroupName.Soldiers, EquipmentSlot.RightHand, EquipmentName.Sword)
        };

        group = new PlayerGoalsGroup(GoalGroupName.UpdateEquipmentSoldier, GoalGroupChapterName.Military, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGEnlistDemesneCategory(amount: 1, expectedStartingAmount: 4, WorkGroupCategory.Servant),
            new PGBuildStructureInZone(ZoneName.Cottage, 5, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet:1, OrganizationType.Demesne, WorkGroupName.Stablehands),
            new PGBuildZone(ZoneName.Stables),
            new PGBuildStructureInZone(ZoneName.Stables, 2, false, StructureName.OutdoorFeeder),
            new PGSetAnimalLimitations(4, ZoneName.Stables, AnimalName.Horse),
            new PGBuildWallInZone(WallName.WoodenWall, ZoneName.Stables, amountToBuild: 30, false),
            new PGBuildRoofInZone(RoofName.WoodenPlanksRoof, ZoneName.Stables, 30, false),

            new PGSetCavalryFlagOnRegiment(WorkGroupName.Soldiers)
        };

        // Chapter Criminality, although it is added between Military groups.
        group = new PlayerGoalsGroup(GoalGroupName.BuildStables, GoalGroupChapterName.Criminality, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Safety Chapters ---------
        playerGoals = new List<PlayerGoal>()
        {
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet: 2, OrganizationType.Demesne, WorkGroupName.DayGuard),
            new PGBuildStructureInZone(ZoneName.Manor, 2, false, StructureName.GuardPost) 
        };
        group = new PlayerGoalsGroup(GoalGroupName.SetupSafety, GoalGroupChapterName.Criminality, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>()
        {
            new PGEnlistDemesneCategory(amount: 4, expectedStartingAmount: 6, WorkGroupCategory.Military),
            new PGBuildStructureInZone(ZoneName.Barracks, 9, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet: 2, OrganizationType.Demesne, WorkGroupName.NightGuard)
        };

        organizationTemplate = new OrganizationTemplateData();
        organizationTemplate.RandomizeDefaultValues(true, 2, new List<bool> { false, false }, new List<int> { 0, 0 });
        group = new PlayerGoalsGroup(GoalGroupName.SetupSafetyNight, GoalGroupChapterName.Criminality, playerGoals,
            goalsListItemPrefab, goalsListTransform,
            organizationSpawnOnStart:
                new GoalGroupStartingOrganization(
                    organizationTemplate,
                    NPCProfessionName.Fishing),
            new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Criminality Chapter II ---------
        playerGoals = new List<PlayerGoal>()
        {
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet: 1, OrganizationType.Demesne, WorkGroupName.DayJailors),
            new PGSetLimitationsOnUniqueWorkGroup(amountToSet: 1, OrganizationType.Demesne, WorkGroupName.NightJailors),
            new PGBuildZone(ZoneName.Jail),
            new PGBuildStructureInZone(ZoneName.Jail, 1, false, StructureName.StrawBed, StructureSubCategoryName.Bed),
            new PGBuildStructureInZone(ZoneName.Jail, 1, false, StructureName.JailBench),
            new PGBuildStructureInZone(ZoneName.Jail, 1, false, StructureName.Campfire),
            new PGBuildWallInZone(WallName.WoodenWall, ZoneName.Jail, amountToBuild: 30, false),
            new PGBuildRoofInZone(RoofName.WoodenPlanksRoof, ZoneName.Jail, 30, false)
        };

        group = new PlayerGoalsGroup(GoalGroupName.BuildJail, GoalGroupChapterName.Criminality, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);


        playerGoals = new List<PlayerGoal>()
        {
            new PGBuildZone(ZoneName.ExecutionSite),
            new PGBuildStructureInZone(ZoneName.ExecutionSite, 2, false, StructureName.ExecutionDisplay),
            new PGBuildStructureInZone(ZoneName.ExecutionSite, 1, false, StructureName.PublicStage),
            new PGMakePersonImportant(WorkGroupName.DayGuard, ImportantPersonType.Executioner)
        };

        // The War chapter has two groups, this one and PromoteGeneral.
        group = new PlayerGoalsGroup(GoalGroupName.BuildExecutionSite, GoalGroupChapterName.War, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGPromoteGeneral()
        };

        group = new PlayerGoalsGroup(GoalGroupName.PromoteGeneral, GoalGroupChapterName.War, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        playerGoals = new List<PlayerGoal>
        {
            new PGSendRegimentToWar()
        };

        // Added last, so it is both the last link of the chain and the final Criminality group.
        group = new PlayerGoalsGroup(GoalGroupName.SendSoldierToWar, GoalGroupChapterName.Criminality, playerGoals,
            goalsListItemPrefab, goalsListTransform, null, new List<TutorialTipTrigger> { });
        goalGroupLibrary.Add(group.groupName, group);
        orderedGoalGroupCollection.Add(group);
        chapterGoalsLibrary[group.chapterName].Add(group);

        // Add connection so they execute in chain ---------------------
        for (int groupIndex = 0; groupIndex < orderedGoalGroupCollection.Count - 1; groupIndex++)
        {
            orderedGoalGroupCollection[groupIndex].AddGroupToChain(orderedGoalGroupCollection[groupIndex + 1]);
        }
    }

    /// <summary>
    /// Frame time scaled into game seconds: Time.deltaTime × WorldTime.realTimeMultiplier × level
    /// multiplier ÷ divider. With a 0.02 s frame, a realTimeMultiplier of 60, level 3 (×4) and
    /// divider 2, that gives 0.02 × 60 × 4 ÷ 2 = 2.4 game seconds. At level 0 the result is 0.
    /// </summary>
    public float GetGameTimeSecondsDelta()
    {
        return Time.deltaTime * WorldTime.realTimeMultiplier * gameSpeedMultiplierBySpeedLvl / gameSpeedDividerBySetting;
    }

    public uint GetWorldTime()
    {
        return worldTimeInSeconds;
    }

    public void SetWorldTime(uint worldTime)
    {
        // Replaces the clock directly. Tick events compare against this value on the next Update,
        // so a jump forward fires ticks with large counts.
        worldTimeInSeconds = worldTime;
    }

    public SeasonName GetCurrentSeasonName()
    {
        return WorldTime.GetSeasonOfYearAsName(worldTimeInSeconds);
    }

    /// <summary>
    /// True only when both parts match: first against the year number of the current world time,
    /// second against the current season name.
    /// </summary>
    public bool IsSeasonCurrent(Tuple<uint, SeasonName> current)
    {
        return current.first == WorldTime.GetWorldYearNumber(worldTimeInSeconds)
            && current.second == GetCurrentSeasonName();
    }

    /// <summary>
    /// Advances the clock and fires events in a fixed order: seconds, minutes, hours, days,
    /// seasons, years, morning, evening. Then it runs the loading manager cleanup and any pending
    /// save. Nothing happens while loading, so game time is frozen then. Each event fires at most
    /// once per frame, with the number of units crossed as its second argument.
    /// </summary>
    public void Update()
    {
        if (LoadingManager.instance == null)
        {
            return;
        }
        if (LoadingManager.instance.IsLoading())
        {
            return;
        }

        // Game time accumulates as a float; only whole seconds reach worldTimeInSeconds.
        secondsDelta += GetGameTimeSecondsDelta();


        // Counts before the advance, compared below with the counts after it.
        uint oldWorldTimeInSeconds = worldTimeInSeconds;
        uint oldWorldTimeInMinutes = WorldTime.GetWorldTimeInMinutes(worldTimeInSeconds);
        uint oldWorldTimeInHours = WorldTime.GetWorldTimeInHours(worldTimeInSeconds);
        uint oldHourOfDay = WorldTime.GetHourOfDay(worldTimeInSeconds);
        uint oldWorldTimeInDays = WorldTime.GetWorldTimeInDays(worldTimeInSeconds);
        uint oldWorldTimeInSeasons = WorldTime.GetWorldTimeInSeasons(worldTimeInSeconds);
        uint oldWorldTimeInYears = WorldTime.GetWorldTimeInYears(worldTimeInSeconds);

        // With secondsDelta 1.3, one second is added and 0.3 is kept. A long frame giving 130.5
        // adds 130 seconds at once, and the minute event then reports two or three minutes
        // crossed.
        if (secondsDelta >= 1.0f)
        {
            worldTimeInSeconds += (uint)(secondsDelta);
            secondsDelta %= 1.0f;
        }

        // Capture day, season, and year count after the time has advanced
        uint newWorldTimeInSeconds = worldTimeInSeconds;
        uint newWorldTimeInMinutes = WorldTime.GetWorldTimeInMinutes(worldTimeInSeconds);
        uint newWorldTimeInHours = WorldTime.GetWorldTimeInHours(worldTimeInSeconds);
        uint newHourOfDay = WorldTime.GetHourOfDay(worldTimeInSeconds);
        uint newWorldTimeInDays = WorldTime.GetWorldTimeInDays(worldTimeInSeconds);
        uint newWorldTimeInSeasons = WorldTime.GetWorldTimeInSeasons(worldTimeInSeconds);
        uint newWorldTimeInYears = WorldTime.GetWorldTimeInYears(worldTimeInSeconds);

        if (newWorldTimeInSeconds > oldWorldTimeInSeconds)
        {
            onSecondsTick.Invoke(newWorldTimeInSeconds, newWorldTimeInSeconds - oldWorldTimeInSeconds);
        }
        if (newWorldTimeInMinutes > oldWorldTimeInMinutes)
        {
            onMinuteTick.Invoke(WorldTime.GetMinutesOfHour(worldTimeInSeconds), newWorldTimeInMinutes - oldWorldTimeInMinutes);
            onLateMinuteTick.Invoke(WorldTime.GetMinutesOfHour(worldTimeInSeconds), newWorldTimeInMinutes - oldWorldTimeInMinutes);
        }
        if (newWorldTimeInHours > oldWorldTimeInHours)
        {
            onHourTick.Invoke(WorldTime.GetHourOfDay(worldTimeInSeconds), newWorldTimeInHours - oldWorldTimeInHours);
        }
        if (newWorldTimeInDays > oldWorldTimeInDays)
        {
            onEarlyDayTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), newWorldTimeInDays - oldWorldTimeInDays);
            onDayTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), newWorldTimeInDays - oldWorldTimeInDays);
            onLateDayTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), newWorldTimeInDays - oldWorldTimeInDays);
        }
        if (newWorldTimeInSeasons > oldWorldTimeInSeasons)
        {
            onSeasonTick.Invoke(WorldTime.GetSeasonOfYearIndex(worldTimeInSeconds), newWorldTimeInSeasons - oldWorldTimeInSeasons);
            SoundManager.instance.ResetSeasonalMusic();
        }
        if (newWorldTimeInYears > oldWorldTimeInYears)
        {
            onYearTick.Invoke(WorldTime.GetSeasonOfYearIndex(worldTimeInSeconds), newWorldTimeInYears - oldWorldTimeInYears);
        }

        // Hour 5 is the morning threshold; the out value is the number of crossings, that is days,
        // despite the local name hoursDelta.
        if (EvaluateDailyTickOnThreshold(newWorldTimeInHours, oldWorldTimeInHours, oldHourOfDay, 5, out uint hoursDelta))
        {
            onEarlyMorningStartTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), hoursDelta);
            onMorningStartTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), hoursDelta);
            onLateMorningStartTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), hoursDelta);

            // Runs once per frame that crosses the threshold, even when several days pass in that
            // frame, so the autosave counter grows by one.
            TryAutoSave();
        }

        // Hour 21 is the evening threshold, using the same calculation as the morning one.
        if (EvaluateDailyTickOnThreshold(newWorldTimeInHours, oldWorldTimeInHours, oldHourOfDay, 21, out hoursDelta))
        {
            onEveningStartTick.Invoke(WorldTime.GetDayOfSeasonIndex(worldTimeInSeconds), hoursDelta);
        }

        // Cycle internal loading manager logic here, after the frame has been run
        LoadingManager.instance.CleanupUpdate();

        // Checking for save marking
        if (shouldSave)
        {
            // Cleared before saving, so the request is used up whether or not the save succeeds.
            shouldSave = false;
            bool result = false;
            // We shouldn't be able to save if we are in the main menu, but guard
            // anyways.
            if (!LoadingManager.instance.IsInMainMenu())
            {
                result = LoadingManager.instance.SaveGame(nextSaveFileName, nextSaveFileOverwrite);
            }
            // Callbacks get false when no save ran because the game is in the main menu.
            if (saveGameCallbacks != null)
            {
                saveGameCallbacks(result);
            }
            saveGameCallbacks = null;
        }
    }

    /// <summary>
    /// Returns if a threshold was passed to assist in a future action (therefore, 23 hours passing in 1 tick, will still return true)
    /// </summary>
    /// <param name="deltaDays"> The delta between days since hourOfDayBefore with respect to hours(Now-Before)</param>
    public static bool EvaluateDailyTickOnThreshold(uint hoursNow, uint hoursBefore, uint hourOfDayBefore, uint thresholdHour, out uint deltaDays)
    {
        uint dayIndex = hoursNow - hoursBefore;
        uint hour = hourOfDayBefore;
        if (hour >= thresholdHour)
        {
            hour -= thresholdHour;
        }
        else
        {
            // Before the threshold, the hour wraps past midnight: hour 4 with threshold 5 gives
            // 23.
            hour = 24 + hour - thresholdHour;
        }

        dayIndex += hour;
        deltaDays = dayIndex / 24;

        //if the days passed is greater than 0, then daily places occured.
        if (deltaDays > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pending save request, set by MarkShouldSaveEndOfFrame and used up in Update.
    /// </summary>
    bool shouldSave = false;
    string nextSaveFileName = "";
    bool nextSaveFileOverwrite = true;
    /// <summary>
    /// Subscribed to onMorningStartTick in AfterLoadingFinished; neither argument is used. At hour
    /// 5 QueueEnvironmentAmbient chooses Forest with a 2 second fade.
    /// </summary>
    public void OnMorningStartTick(uint days, uint daysBefore)
    {
        SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Chicken_Cockerel);
        SoundManager.instance.PlayGameMusic();
        QueueEnvironmentAmbient(2.0f);
        
    }

    // Next game loop compatible save at NEXT EndOfFrame
    public void MarkShouldSaveEndOfFrame(string saveFileName, bool overwrite = true, SaveSuccessfulCallback callback = null)
    {
        shouldSave = true;
        nextSaveFileName = saveFileName;
        nextSaveFileOverwrite = overwrite;
        if (callback != null)
        {
            saveGameCallbacks += callback;
        }
    }

    /// <summary>
    /// A frequency of 0 or less turns autosaving off. With frequency 3, the first two morning
    /// thresholds raise the counter to 1 and 2, and the third autosaves and resets it to 0. The
    /// counter is not advanced in the main menu.
    /// </summary>
    void TryAutoSave()
    {
        int autosaveFrequency = LoadingManager.instance.GetAutosaveFrequency();
        if(LoadingManager.instance.IsInMainMenu() == false && autosaveFrequency > 0)
        {
            daysSinceAutosave += 1;
            if(daysSinceAutosave >= autosaveFrequency)
            {
                LoadingManager.instance.AutoSave();
                daysSinceAutosave = 0;
            }
        }
    }

    /// <summary>
    /// Subscribed to onEveningStartTick; at hour 21 QueueEnvironmentAmbient chooses Crickets with a
    /// 2 second fade.
    /// </summary>
    public void OnEveningStartTick(uint days, uint daysBefore)
    {
        QueueEnvironmentAmbient(2.0f);
    }

    // I dont know where this fits. Needs to be more global because both resources here work and spawning an incoming organization doesn't.
    public ActiveOrganization GenerateAndSpawnIncommingDelivery(ActiveOrganization activeOrganization, Dictionary<ResourceName, int> deliveredSupplies)
    {
        if (WorldManager.instance.GetMapEntryPoint(out Vector3Int borderPos))
        {
            WorldOrganization worldOrg = NPCManager.instance.GenerateIncomingDeliveryOrganization();
            ActiveOrganization deliveryOrg = NPCManager.instance.SpawnFamilyAtBorderWithDelay(worldOrg, borderPos, true);
            foreach (WorldNPC npc in worldOrg.GetMembers())
            {
                Inventory inv = npc.GetInventory() as Inventory;
                inv.AddResource(ResourceName.GoodMeal, 20);
                inv.BlockResources(ResourceName.GoodMeal, 20); // Needs to be blocked. Will otherwise be unlocked on instantiation.
                foreach (KeyValuePair<ResourceName, int> delivery in deliveredSupplies)
                {
                    inv.AddResource(delivery.Key, delivery.Value);
                    inv.BlockResources(delivery.Key, delivery.Value);
                }
            }
            deliveryOrg.CreateDeliveryContract(activeOrganization, deliveredSupplies, true);
            return deliveryOrg;
        }
        return null;
    }

    /// <summary>
    /// Hourly emergency check, only in Tutorial mode and before game over. For each emergency
    /// supply in the settings, the free amount in the ruling organization's inventory is compared
    /// with the tuple's second value, which is also the amount delivered. Meals are checked as two
    /// extra groups after that.
    /// </summary>
    public void OnHourTick(uint hours, uint hoursAdded)
    {
        if (gameMode != GameMode.Tutorial || isGameOver) { return; }
        IInventoryView inventory = PlayerManager.instance.GetActiveRulingOrganization().GetInventory();

        foreach (ResourceCostTuple emergencySupply in gameSettings.emergencySupplies)
        {
            int resAmount = 0;
            int suppAmount = 0;

            resAmount += inventory.GetFreeResourceAmount(emergencySupply.first);
            suppAmount = emergencySupply.second;

            TryTriggerEmergencySupply(emergencySupply.first, resAmount, suppAmount);
        }

        // Times 2 to ensure there is enough for 2x hour cycle
        int foodAmount = 0;
        foodAmount += inventory.GetFreeResourceAmount(ResourceName.SimpleMeal);
        foodAmount += inventory.GetFreeResourceAmount(ResourceName.NormalMeal);

        // Simple and normal meals together must reach two per active NPC. With 12 NPCs, 24 are
        // needed; 20 free meals trigger a NormalMeal delivery of 24.
        int peopleFood = 2 * NPCManager.instance.activeNPC.Count;
        TryTriggerEmergencySupply(ResourceName.NormalMeal, foodAmount, peopleFood);

        int peopleFoodGood = 0;
        peopleFoodGood += inventory.GetFreeResourceAmount(ResourceName.GoodMeal);
        peopleFoodGood += inventory.GetFreeResourceAmount(ResourceName.ExcellentMeal);

        // Good and excellent meals together must reach 50, or 50 GoodMeal are delivered.
        int peopleFoodGoodNeeded = 50;
        TryTriggerEmergencySupply(ResourceName.GoodMeal, peopleFoodGood, peopleFoodGoodNeeded);
    }

    /// <summary>
    /// Delivers suppliedAmount of the resource when the free amount is below it and the cooldown
    /// has passed. The cooldown value is added directly to the last delivery's world time in
    /// seconds. The timestamp is written before the spawn attempt, so a spawn that fails for lack
    /// of an entry point still starts the cooldown. The resource must be a key in
    /// latestEmergencySupply.
    /// </summary>
    private void TryTriggerEmergencySupply(ResourceName resource, int resAmount, int suppliedAmount)
    {
        if (resAmount < suppliedAmount && worldTimeInSeconds > latestEmergencySupply[resource] + instance.gameSettings.emergencyHourCooldown)
        {
            latestEmergencySupply[resource] = worldTimeInSeconds;

            Dictionary<ResourceName, int> deliveredResources = new Dictionary<ResourceName, int>();
            deliveredResources.Add(resource, suppliedAmount);

            ActiveOrganization deliveryOrg = GenerateAndSpawnIncommingDelivery(PlayerManager.instance.GetActiveRulingOrganization(), deliveredResources);

            // The notification is only sent when an organization actually spawned.
            if (deliveryOrg != null)
            {
                ResourceNotificationContextData resData = new ResourceNotificationContextData();
                resData.resource = resource;

                NotificationManager.instance.TriggerNotification(NotificationName.EmergencySupply, NotificationContextTypeName.Resource, resData, new List<INotificationTarget> { deliveryOrg });
            }
        }
    }

    public void AddFamilySuggestion(WorldOrganization worldOrganization)
    {
        // Duplicates are allowed and would each get an encounter item after loading.
        familySuggestions.Add(worldOrganization);
    }
    public void RemoveFamilySuggestion(WorldOrganization worldOrganization)
    {
        // Removes the first matching entry only.
        familySuggestions.Remove(worldOrganization);
    }

    /// <summary>
    /// Coroutine that waits for an amount of game time, not real time. It stops advancing while
    /// paused, moves faster at higher speeds, and ends at once when time is 0 or less.
    /// </summary>
    public IEnumerator WaitForGameSeconds(float time)
    {
        float timeCounter = 0.0f;
        while (timeCounter < time)
        {
            yield return 0;
            timeCounter += GetGameTimeSecondsDelta();
        }
    }

    public bool IsMainMenuSaveFile()
    {
        return isMainMenuSaveFile;
    }

    public void SetIsMainMenuSaveFile(bool value)
    {
        isMainMenuSaveFile = value;
    }

    public bool IsGameModuleActive(GameModuleName gameModuleName)
    {
        // True only when every bit of the argument is set. A combined mask needs all of its
        // modules, and an empty mask always returns true.
        return (activeGameModules & gameModuleName) == (gameModuleName);
    }

    public void UpdateGameModuleMask(GameModuleName moduleNameMask)
    {
        // After the new mask is set, the two dependent checks are refreshed so the UI toggle and
        // dynamic terrain follow it.
        instance.activeGameModules = moduleNameMask;
        ValidateKingTaxesToggleVisibility();
        WorldManager.instance.terrainAutogenerator.ValidateDynamicTerrainGameModules();
    }

    public void ValidateKingTaxesToggleVisibility()
    {
        // Shown only outside Tutorial and when at least one of the two royalty modules is active.
        UIManager.instance.ToggleKingTaxesToggleVisibility(gameMode != GameMode.Tutorial && (
            IsGameModuleActive(GameModuleName.RoyaltyResources) || IsGameModuleActive(GameModuleName.RoyaltySoldiers)));
    }

    public float GetDifficultyOptionMultiplier(DifficultyOption optionName)
    {
        // Both dictionaries must contain the option, or the lookup throws. activeDifficulty comes
        // from the new-game config or from LoadSaveData.
        return difficultyOptions[optionName].GetMultiplier(activeDifficulty[optionName]);
    }
}
