/*
 * Keeps stat values and unlocked achievement names in a binary file under the app's persistent
 * data folder. The constructor seeds one zeroed cache entry per stat by its kind and then loads
 * the file if one exists. Loaded values only fill keys that were already seeded, and the uploaded
 * stats and the achievement flags are then set from them. Unlocks, progress and MarkToStoreStats
 * set a shared flag. TryUnlockAchievementsAndStoreStats then copies the uploaded stats into the
 * caches and rewrites the file, moving the old file aside first and moving it back if writing
 * throws.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Achievements;
using OdinSerializer;
using UnityEngine;

// ------- Intended for achievements allowing to use usual file system on devices with no Steam support ------- //
public class OfflineStatsAndAchievementsModule : IStatsAndAchievementsModule
{
    private List<AchievementData> achievements;
    private List<StatData> stats;

    /// <summary>
    /// Set by UnlockAchievement, IndicateProgress and MarkToStoreStats. It is read and cleared only
    /// in TryUnlockAchievementsAndStoreStats, so the file is written at most once per call to that
    /// method.
    /// </summary>
    private bool storeStats;

    /// <summary>
    /// These caches are keyed by stat API name and are what is written to disk. Live stat objects
    /// are copied into them only when a save happens.
    /// </summary>
    private Dictionary<string, int> cachedStoredIntStats;
    private Dictionary<string, float> cachedStoredFloatStats;
    /// <summary>
    /// An average is kept as its sum and count rather than as the result, for example (30, 4),
    /// which gives a shown value of 7.5.
    /// </summary>
    private Dictionary<string, (float nominator, double denominator)> cachedStoredAverageStats;

    private HashSet<string> cachedUnlockedAchievements;

    private string storeAchievementsPath;
    private string storeAchievementsDirectory;

    /// <summary>
    /// Dictionaries are flattened into lists of key and value structs for serialization, then
    /// rebuilt into the caches on load.
    /// </summary>
    [Serializable]
    public class OfflineAchievementsSaveData
    {
        [Serializable]
        public struct IntStatSaveData
        {
            public string key;
            public int value;
        }

        [Serializable]
        public struct FloatStatSaveData
        {
            public string key;
            public float value;
        }

        [Serializable]
        public struct AverageStatSaveData
        {
            public string key;
            public float nominator;
            public double denominator;
        }

        public List<IntStatSaveData> intStatSaveData;
        public List<FloatStatSaveData> floatStatSaveData;
        public List<AverageStatSaveData> averageStatSaveData;

        public List<string> unlockedAchievements;
    }

    public OfflineStatsAndAchievementsModule(List<AchievementData> achievements, List<StatData> stats)
    {
        this.achievements = achievements;
        this.stats = stats;
        cachedStoredIntStats = new();
        cachedStoredFloatStats = new();
        cachedStoredAverageStats = new();
        cachedUnlockedAchievements = new();
        // A second stat of the same kind with the same API name makes Dictionary.Add throw. A stat
        // of any other subclass gets no cache entry.
        foreach (StatData statData in stats)
        {
            if (statData is IntStatData)
            {
                cachedStoredIntStats.Add(statData.GetStatAPINameStr(), 0);
            }
            else if (statData is FloatStatData)
            {
                cachedStoredFloatStats.Add(statData.GetStatAPINameStr(), 0);
            }
            else if (statData is AverageStatData)
            {
                cachedStoredAverageStats.Add(statData.GetStatAPINameStr(), (0, 0));
            }
        }

        storeAchievementsDirectory = Path.Combine(Application.persistentDataPath, "LocalAchievements");
        storeAchievementsPath = Path.Combine(storeAchievementsDirectory, "achievements.ach");

        // Runs after seeding, because ParseLoadedData only overwrites keys that already exist.
        TryLoadAchievementsAndStats();
    }

    /// <summary>
    /// With no file, the zeroed defaults stay. Any exception from deserializing or parsing is
    /// caught, and values applied before the exception are kept.
    /// </summary>
    private void TryLoadAchievementsAndStats()
    {
        if (!File.Exists(storeAchievementsPath))
        {
            return;
        }

        FileStream file = new FileStream(storeAchievementsPath, FileMode.Open);

        try
        {
            var loadedData = SerializationUtility.DeserializeValue<OfflineAchievementsSaveData>(file, DataFormat.Binary);
            file.Close();
            ParseLoadedData(loadedData);
        }
        catch (Exception)
        {
            file.Close();
        }
    }

    private void ParseLoadedData(OfflineAchievementsSaveData saveData)
    {
        // Keys in the file that match no seeded entry are skipped, so stats no longer in the list
        // drop out on the next save.
        foreach (OfflineAchievementsSaveData.IntStatSaveData saveStat in saveData.intStatSaveData)
        {
            if (cachedStoredIntStats.ContainsKey(saveStat.key))
            {
                cachedStoredIntStats[saveStat.key] = saveStat.value;
            }
        }

        foreach (OfflineAchievementsSaveData.FloatStatSaveData saveStat in saveData.floatStatSaveData)
        {
            if (cachedStoredFloatStats.ContainsKey(saveStat.key))
            {
                cachedStoredFloatStats[saveStat.key] = saveStat.value;
            }
        }

        foreach (OfflineAchievementsSaveData.AverageStatSaveData saveStat in saveData.averageStatSaveData)
        {
            if (cachedStoredAverageStats.ContainsKey(saveStat.key))
            {
                cachedStoredAverageStats[saveStat.key] = (saveStat.nominator, saveStat.denominator);
            }
        }

        // Only uploaded stats take loaded values. The indexers below do not check for a missing
        // key, which the constructor's seeding of every stat covers.
        foreach (StatData stat in stats)
        {
            if (stat.IsUploaded())
            {
                IntStatData intData = stat as IntStatData;
                if (intData != null)
                {
                    intData.value = cachedStoredIntStats[intData.GetStatAPINameStr()];
                } 
                else
                {
                    FloatStatData floatData = stat as FloatStatData;
                    if (floatData != null)
                    {
                        floatData.value = cachedStoredFloatStats[floatData.GetStatAPINameStr()];
                    }
                    else
                    {
                        AverageStatData avgData = stat as AverageStatData;
                        if (avgData != null)
                        {
                            string statAPIName = stat.GetStatAPINameStr();
                            (float nominator, double denominator) loadedValue = cachedStoredAverageStats[statAPIName];
                            // A count of zero, as in the seeded (0, 0), gives 0 instead of
                            // dividing by zero.
                            avgData.value = loadedValue.denominator > 0 ? (float)(loadedValue.nominator / loadedValue.denominator) : 0f;
                        }
                    }
                }
            }
        }

        // Building a set makes each Contains lookup constant time and collapses duplicate names.
        HashSet<string> unlockedAchievementsSet = new HashSet<string>(saveData.unlockedAchievements);

        foreach (AchievementData achievement in achievements)
        {
            // Progress is cached for every achievement, whether or not it is unlocked.
            achievement.CacheAchievementProgress();
            string apiName = achievement.GetAchievementAPIName();
            if (unlockedAchievementsSet.Contains(apiName))
            {
                achievement.m_bAchieved = true;
                cachedUnlockedAchievements.Add(apiName);
            }
            else
            {
                // Names absent from the file are set back to false, overriding any flag the
                // achievement already had.
                achievement.m_bAchieved = false;
            }
        }
    }

    /// <summary>
    /// Builds a fresh save object from the caches. List order follows dictionary and set
    /// enumeration.
    /// </summary>
    private OfflineAchievementsSaveData SerializeSaveData()
    {
        OfflineAchievementsSaveData serializable = new OfflineAchievementsSaveData();
        serializable.intStatSaveData = new List<OfflineAchievementsSaveData.IntStatSaveData>();
        foreach (var storedStat in cachedStoredIntStats)
        {
            serializable.intStatSaveData.Add(new OfflineAchievementsSaveData.IntStatSaveData { key = storedStat.Key, value = storedStat.Value });
        }

        serializable.floatStatSaveData = new List<OfflineAchievementsSaveData.FloatStatSaveData>();
        foreach (var storedStat in cachedStoredFloatStats)
        {
            serializable.floatStatSaveData.Add(new OfflineAchievementsSaveData.FloatStatSaveData { key = storedStat.Key, value = storedStat.Value });
        }

        serializable.averageStatSaveData = new List<OfflineAchievementsSaveData.AverageStatSaveData>();
        foreach (var storedStat in cachedStoredAverageStats)
        {
            serializable.averageStatSaveData.Add(new OfflineAchievementsSaveData.AverageStatSaveData { key = storedStat.Key, nominator = storedStat.Value.nominator, denominator = storedStat.Value.denominator });
        }

        serializable.unlockedAchievements = new();
        foreach (string achievement in cachedUnlockedAchievements)
        {
            serializable.unlockedAchievements.Add(achievement);
        }

        return serializable;
    }

    /// <summary>
    /// Saving works in steps: make sure the folder exists, move the current file to a backup, write
    /// a new file, then remove the backup on success or restore it on failure.
    /// </summary>
    private void SaveAchievementsAndStats()
    {
        if (!Directory.Exists(storeAchievementsDirectory))
        {
            Directory.CreateDirectory(storeAchievementsDirectory);
        }

        string fileCopyExtension = ".safeCopy";
        if (File.Exists(storeAchievementsPath))
        {
            // File.Move throws if the target already exists, so a leftover backup is deleted
            // first.
            if (File.Exists(storeAchievementsPath + fileCopyExtension))
            {
                File.Delete(storeAchievementsPath + fileCopyExtension);
            }

            File.Move(storeAchievementsPath, storeAchievementsPath + fileCopyExtension);
        }

        // FileMode.Create creates the file, or truncates it if it exists.
        FileStream file = new FileStream(storeAchievementsPath, FileMode.Create);

        try
        {
            var data = SerializeSaveData();
            byte[] bytes = SerializationUtility.SerializeValue(data, DataFormat.Binary);
            file.Write(bytes);

            // After a successful write, only the new file remains.
            if (File.Exists(storeAchievementsPath + fileCopyExtension))
            {
                File.Delete(storeAchievementsPath + fileCopyExtension);
            }
        }
        catch (Exception)
        {
            // The partly written file is removed and the backup takes its place, so the previous
            // save is kept.
            if (File.Exists(storeAchievementsPath))
            {
                File.Delete(storeAchievementsPath);
            }

            if (File.Exists(storeAchievementsPath + fileCopyExtension))
            {
                File.Move(storeAchievementsPath + fileCopyExtension, storeAchievementsPath);
            }
        }

        file.Close();
    }

    public void TryUnlockAchievementsAndStoreStats()
    {
        foreach (AchievementData achievement in achievements)
        {
            // Achievements that are already unlocked are skipped, so this method never locks one
            // again.
            if (!achievement.m_bAchieved)
            {
                // Unlocking is checked before progress, so an achievement that qualifies is
                // unlocked rather than only updated.
                if (achievement.HasBeenAchieved())
                {
                    UnlockAchievement(achievement);
                }
                else if (achievement.ShouldApplyProgress())
                {
                    IndicateProgress(achievement);
                }
            }

            // In theory, when reaching Maxxed Grade in game, some achievements could be 'un-achieved if they are not fitting any requirements - they should be?
            // But it is unclear if that is true, so no "else untoggle" case is present
        }

        // An unlock or progress in the loop above sets this flag within the same call, so those
        // changes are saved right away.
        if (storeStats)
        {
            // Cleared before saving. Only a new mark sets it again.
            storeStats = false;
            foreach (StatData stat in stats)
            {
                // Stats that are not uploaded keep their cached values, which then go to the file
                // unchanged.
                if (stat.IsUploaded())
                {
                    IntStatData intData = stat as IntStatData;
                    if (intData != null)
                    {
                        cachedStoredIntStats[stat.GetStatAPINameStr()] = intData.value;
                    }
                    else
                    {
                        FloatStatData floatData = stat as FloatStatData;
                        if (floatData != null)
                        {
                            cachedStoredFloatStats[stat.GetStatAPINameStr()] = floatData.value;
                        }
                        else
                        {
                            AverageStatData avgData = stat as AverageStatData;
                            if (avgData != null)
                            {
                                string statAPIName = stat.GetStatAPINameStr();
                                (float nominator, double denominator) storedValues = (avgData.GetNominatorValue(), avgData.GetDenominatorValue());
                                cachedStoredAverageStats[statAPIName] = storedValues;
                                // The cached sum and count are copied from the live stat, and the
                                // shown value is refreshed from them.
                                avgData.value = storedValues.denominator > 0 ? (float)(storedValues.nominator / storedValues.denominator) : 0f;
                            }
                        }
                    }
                }
            }

            // All changes are written together in one file write.
            SaveAchievementsAndStats();
        }
    }

    /// <summary>
    /// Only updates the flag, the cache and the save mark. The file is written later, at the end of
    /// TryUnlockAchievementsAndStoreStats.
    /// </summary>
    private void UnlockAchievement(AchievementData achievement)
    {
        achievement.m_bAchieved = true;
        cachedUnlockedAchievements.Add(achievement.GetAchievementAPIName());

        storeStats = true;

        Logger.LogAll($"Achievement unlocked: {achievement.GetAchievementAPIName()}");
    }

    /// <summary>
    /// The progress is recorded in the achievement, and the save flag makes it persist on this
    /// pass.
    /// </summary>
    private void IndicateProgress(AchievementData achievement)
    {
        achievement.CacheAchievementProgress();
        storeStats = true;
    }

    /// <summary>
    /// Always returns true, so callers may change stats at any time.
    /// </summary>
    public bool StatsCanBeChanged()
    {
        return true;
    }

    /// <summary>
    /// Defers the write until the next call to TryUnlockAchievementsAndStoreStats.
    /// </summary>
    public void MarkToStoreStats()
    {
        storeStats = true;
    }

    public void ResetAllStats()
    {
    }
}
