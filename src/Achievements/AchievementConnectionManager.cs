/*
 * Keeps one persistent copy of every stat and achievement loaded from Resources assets, and sends
 * every stat write through an offline stats-and-achievements module. Awake builds the stat objects
 * first, then links average stats to their two float inputs, then links each achievement to its
 * progress stat, so every referenced stat must already exist. Callers change values through the
 * Set and Change methods, which refuse while the module blocks changes, or in the main menu for
 * stats that do not allow it. Each frame, Update first handles the stored version stats and then
 * lets the module try unlocks and storing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
    public class AchievementConnectionManager: MonoBehaviour
    {

        /// <summary>
        /// The active backend, assigned the offline implementation in Awake; every "can stats
        /// change" check, store request and reset goes through it.
        /// </summary>
        IStatsAndAchievementsModule statsAndAchievementsModule;

        /// <summary>
        /// Achievements keyed by their API name string, used by IsAchievementUnlocked and the
        /// reset.
        /// </summary>
        Dictionary<string, AchievementData> achivementsDict;
        /// <summary>
        /// Holds the same StatData objects as statsDict, in load order, for the loops that need
        /// every stat.
        /// </summary>
        List<StatData> stats;
        Dictionary<StatAPIName, StatData> statsDict;

        /// <summary>
        /// Each flag only goes from false to true, so each branch of ValidateAndUpdateVersion runs
        /// at most once per manager.
        /// </summary>
        private bool hasValidatedVersion = false;
        private bool hasSetVersion = false;
        
        private void Awake()
        {
            // A second manager destroys its own GameObject and returns before loading anything, so
            // only the first manager's data is used.
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            var achievementDefinitions = Resources.LoadAll<AchievementDefinition>("ScriptableObjects/AchievementsAndStats/AchievementDefinitions/");
            var statDefinitions = Resources.LoadAll<StatDefinition>("ScriptableObjects/AchievementsAndStats/StatDefinitions/");

            stats = new List<StatData>();
            statsDict = new Dictionary<StatAPIName, StatData>();

            foreach (var statAPIDefinition in statDefinitions)
            {
                StatData statData = null;
                switch (statAPIDefinition.statType)
                {
                    case StatDefinition.StatType.Int:
                        statData = new IntStatData(statAPIDefinition);
                        break;
                    case StatDefinition.StatType.Float:
                        statData = new FloatStatData(statAPIDefinition);
                        break;
                    case StatDefinition.StatType.Average:
                        statData = new AverageStatData(statAPIDefinition);
                        break;
                    default:
                        // A stat type other than Int, Float or Average stops loading with an
                        // exception.
                        throw new ArgumentOutOfRangeException();
                }

                stats.Add(statData);
                // Dictionary.Add throws on a second stat with the same API name, so each
                // StatAPIName must be defined once.
                statsDict.Add(statData.GetStatAPIName(), statData);
            }

            // Average stats are linked in a second pass because their numerator and denominator
            // may be created later in the first loop.
            foreach (var stat in stats)
            {
                if (stat is AverageStatData averageStatData)
                {
                    // Both inputs must exist in statsDict or the lookup throws; if one is not a
                    // float stat, the as cast passes null to BindStats.
                    averageStatData.BindStats(statsDict[averageStatData.GetNominatorStatAPIName()] as FloatStatData, statsDict[averageStatData.GetDenominatorStatAPIName()] as FloatStatData);
                }
            }
            
            achivementsDict = new Dictionary<string, AchievementData>();
            List<AchievementData> achievementDataList = new List<AchievementData>();
            foreach (var achievementDefinition in achievementDefinitions)
            {
                var achievementData = new AchievementData(achievementDefinition);
                // Each achievement's progress stat must exist, or KeyNotFoundException is thrown
                // here.
                achievementData.BindStats(statsDict[achievementData.GetProgressStatAPIName()]);
                
                // A duplicate achievement API name throws here as well.
                achivementsDict.Add(achievementData.GetAchievementAPIName(), achievementData);
                achievementDataList.Add(achievementData);
            }
            
            // initialize module to be used
            statsAndAchievementsModule = new OfflineStatsAndAchievementsModule(achievementDataList, stats);
        }

        private void Start()
        {
            // Keeps the surviving manager across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Reads the three version stats as a (major, minor, patch) vector; each must be an int
        /// stat or the cast throws.
        /// </summary>
        private Vector3Int GetAchievementVersion()
        {
            var versionMajor = ((IntStatData)statsDict[StatAPIName.VersionMajor]).value;
            var versionMinor = ((IntStatData)statsDict[StatAPIName.VersionMinor]).value;
            var versionPatch = ((IntStatData)statsDict[StatAPIName.VersionPatch]).value;
            
            return new Vector3Int(versionMajor, versionMinor, versionPatch);
        }

        /// <summary>
        /// Runs once per frame. The first frame in which stats can be changed only reads the stored
        /// version, and the next such frame stores the current game version.
        /// </summary>
        private void ValidateAndUpdateVersion()
        {
            // Nothing happens until the module allows changes, so both version steps wait for it.
            if(!statsAndAchievementsModule.StatsCanBeChanged())
                return;
            
            if (hasValidatedVersion == false)
            {
                hasValidatedVersion = true;
                GetAchievementVersion();
            }
            else if(hasSetVersion == false)
            {
                hasSetVersion = true;
                // Writes the running game's version into the three version stats.
                UpdateAchievementVersion();
            }
        }

        private void UpdateAchievementVersion()
        {
            // The x, y and z of this vector become major, minor and patch.
            var currentGameVersion = LoadingManager.instance.GetCurrentVersion();
            // SetIntStat replaces the value, so the stored version is the current version.
            SetIntStat(StatAPIName.VersionMajor, currentGameVersion.x);
            SetIntStat(StatAPIName.VersionMinor, currentGameVersion.y);
            SetIntStat(StatAPIName.VersionPatch, currentGameVersion.z);
        }

        private void Update()
        {
            ValidateAndUpdateVersion();
            // Runs after the version step, so version writes made in this frame come before the
            // module's pass.
            statsAndAchievementsModule.TryUnlockAchievementsAndStoreStats();
        }

        /// <summary>
        /// Returns true only if the value was written. It fails when the module blocks changes, the
        /// name is unknown, the stat is not an int stat, or the main menu is open and the stat does
        /// not allow that. Without an argument the value becomes 1.
        /// </summary>
        public bool SetIntStat(StatAPIName statAPIName, int newValue = 1)
        {
            if (!ValidateStatsCanBeChanged())
                return false;
            
            if (statsDict.ContainsKey(statAPIName))
            {
                if (statsDict[statAPIName] is IntStatData intStat)
                {
                    if (!StatCanBeChanged(intStat))
                        return false;

                    intStat.value = newValue;
                    
                    TryMarkToUploadStatsByUpdate(intStat);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds valueChange to an int stat, with the same failure cases as SetIntStat; a negative
        /// change lowers it. Example: from value 3, ChangeIntStat(name) gives 4, and then
        /// ChangeIntStat(name, -5) gives -1.
        /// </summary>
        public bool ChangeIntStat(StatAPIName statAPIName, int valueChange = 1)
        {
            if (!ValidateStatsCanBeChanged())
                return false;
            
            if (statsDict.ContainsKey(statAPIName))
            {
                if (statsDict[statAPIName] is IntStatData intStat)
                {
                    if (!StatCanBeChanged(intStat))
                        return false;

                    intStat.value += valueChange;
                    
                    TryMarkToUploadStatsByUpdate(intStat);
                    return true;
                }
            }
            
            return false;
        }


        /// <summary>
        /// Float counterpart of SetIntStat; a stat that is an int or average stat returns false.
        /// </summary>
        public bool SetFloatStat(StatAPIName statAPIName, float newValue)
        {
            if (!ValidateStatsCanBeChanged())
                return false;
            
            if (statsDict.ContainsKey(statAPIName))
            {
                if (statsDict[statAPIName] is FloatStatData floatStat)
                {
                    if (!StatCanBeChanged(floatStat))
                        return false;

                    floatStat.value = newValue;
                    
                    TryMarkToUploadStatsByUpdate(floatStat);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Float counterpart of ChangeIntStat; for example, value 1.5 with valueChange 0.25 becomes
        /// 1.75.
        /// </summary>
        public bool ChangeFloatStat(StatAPIName statAPIName, float valueChange)
        {
            if (!ValidateStatsCanBeChanged())
                return false;
            
            if (statsDict.ContainsKey(statAPIName))
            {
                if (statsDict[statAPIName] is FloatStatData floatStat)
                {
                    if (!StatCanBeChanged(floatStat))
                        return false;

                    floatStat.value += valueChange;
                    
                    TryMarkToUploadStatsByUpdate(floatStat);
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Outside the main menu every stat may change; inside it, only stats whose
        /// AllowChangeInMainMenu is true.
        /// </summary>
        private bool StatCanBeChanged(StatData statData)
        {
            return LoadingManager.instance.IsInMainMenu() == false || statData.AllowChangeInMainMenu();
        }
        
        /// <summary>
        /// An unknown API name returns false instead of throwing.
        /// </summary>
        public bool IsAchievementUnlocked(string achievementAPIName)
        {
            if (!achivementsDict.TryGetValue(achievementAPIName, out var achievementData))
                return false;

            return achievementData.m_bAchieved;
        }

        public bool ValidateStatsCanBeChanged()
        {
            return statsAndAchievementsModule.StatsCanBeChanged();
        }
        
        /// <summary>
        /// Only stats flagged to upload on update ask the module to store; other stats only change
        /// their local value here.
        /// </summary>
        private void TryMarkToUploadStatsByUpdate(StatData statData)
        {
            if (statData.IsUploadedWhenUpdated())
            {
                statsAndAchievementsModule.MarkToStoreStats();
            }
        }
        
        /// <summary>
        /// Stats are reset before the achievements, which re-cache their progress afterwards; the
        /// module's own copy is reset last.
        /// </summary>
        private void ResetAllAchievementsAndStats()
        {
            
            foreach (var stat in stats)
            {
                stat.Reset();
            }

            //Reset local achievement stuff
            foreach (var element in achivementsDict)
            {
                element.Value.Reset();
                element.Value.CacheAchievementProgress();
            }

            statsAndAchievementsModule.ResetAllStats();
        }
        
        /// <summary>
        /// Set by the first manager's Awake and null before that.
        /// </summary>
        public static AchievementConnectionManager instance = null;
    }

    /// <summary>
    /// Serializable save type with no fields.
    /// </summary>
    [Serializable]
    public class AchievementManagerSaveData : ISerializableItem
    { }
}
