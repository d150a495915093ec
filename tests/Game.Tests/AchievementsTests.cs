/*
 * Checks that an offline stats and achievements module writes unlocked achievements and stat
 * values when asked to store them. It also checks that a second module, built over fresh and
 * untouched definitions, comes up with those values loaded. Each test builds its definitions twice
 * through a local factory. The only route for a value into the second set is therefore what the
 * first module stored, and the test expects constructing the second module to load it.
 */
using System.Collections.Generic;
using Achievements;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class AchievementsTests
    {
        /// <summary>
        /// Returns the stat a third time, typed as IntStatData, so the test can set its value
        /// directly; the target of 3 is the line the first test crosses.
        /// </summary>
        static (List<AchievementData>, List<StatData>, IntStatData) Definitions()
        {
            var statDefinition = ScriptableObject.CreateInstance<StatDefinition>();
            statDefinition.statAPIName = StatAPIName.VersionMajor;
            statDefinition.statType = StatDefinition.StatType.Int;
            var stat = new IntStatData(statDefinition);

            var achievementDefinition = ScriptableObject.CreateInstance<AchievementDefinition>();
            achievementDefinition.achievementAPIName = "TEST_ACHIEVEMENT";
            achievementDefinition.progressStatAPIName = StatAPIName.VersionMajor;
            achievementDefinition.targetValue = 3;
            var achievement = new AchievementData(achievementDefinition);
            // The unlock checked later depends on this binding, which ties the achievement to the
            // stat named by its progressStatAPIName.
            achievement.BindStats(stat);
            return (new List<AchievementData> { achievement }, new List<StatData> { stat }, stat);
        }

        [Fact]
        public void UnlockedAchievementAndStatsAreStoredAndLoadedBack()
        {
            var (achievements, stats, stat) = Definitions();
            var module = new OfflineStatsAndAchievementsModule(achievements, stats);
            // 2 is one short of the target of 3, so this store call must leave the achievement
            // locked.
            stat.value = 2;
            module.TryUnlockAchievementsAndStoreStats();
            Assert.False(achievements[0].m_bAchieved);

            // Exactly the target: reaching 3 is enough to unlock, nothing above it is needed.
            stat.value = 3;
            module.TryUnlockAchievementsAndStoreStats();
            Assert.True(achievements[0].m_bAchieved);

            var (loadedAchievements, loadedStats, loadedStat) = Definitions();
            // Built only for what its constructor loads; the module itself is not kept.
            new OfflineStatsAndAchievementsModule(loadedAchievements, loadedStats);
            Assert.True(loadedAchievements[0].m_bAchieved);
            Assert.Equal(3, loadedStat.value);
        }

        [Fact]
        public void AnAverageStatIsLoadedBackFromItsStoredSumAndCount()
        {
            // Builds a separate set of three stats for each call, so the loading half again starts
            // from untouched objects.
            static (List<StatData>, AverageStatData, FloatStatData, FloatStatData) AverageDefinitions()
            {
                StatDefinition Definition(StatAPIName name, StatDefinition.StatType type)
                {
                    var definition = ScriptableObject.CreateInstance<StatDefinition>();
                    definition.statAPIName = name;
                    definition.statType = type;
                    // Every definition, sum and count included, names ApplesHarvested and
                    // PearsHarvested as nominator and denominator, which are the API names given
                    // to sum and count.
                    definition.nominatorStatAPIName = StatAPIName.ApplesHarvested;
                    definition.denominatorStatAPIName = StatAPIName.PearsHarvested;
                    return definition;
                }
                var average = new AverageStatData(Definition(StatAPIName.FishFished, StatDefinition.StatType.Average));
                var sum = new FloatStatData(Definition(StatAPIName.ApplesHarvested, StatDefinition.StatType.Float));
                var count = new FloatStatData(Definition(StatAPIName.PearsHarvested, StatDefinition.StatType.Float));
                average.BindStats(sum, count);
                return (new List<StatData> { average, sum, count }, average, sum, count);
            }

            var (stats, _, sum, count) = AverageDefinitions();
            var module = new OfflineStatsAndAchievementsModule(new List<AchievementData>(), stats);
            sum.value = 9;
            count.value = 3;
            // The stats are marked for storing before the store call; the loaded average depends
            // on sum 9 and count 3 having been written.
            module.MarkToStoreStats();
            module.TryUnlockAchievementsAndStoreStats();

            var (loadedStats, loadedAverage, _, _) = AverageDefinitions();
            new OfflineStatsAndAchievementsModule(new List<AchievementData>(), loadedStats);
            // Rebuilt from the stored pair: 9 / 3 = 3.
            Assert.Equal(3f, loadedAverage.value);
        }
    }
}
