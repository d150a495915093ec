namespace Achievements
{
    /// <summary>
    /// The state of one achievement: whether it is unlocked and how far its progress stat has come.
    /// The progress last reported is cached, so new progress can be told from old.
    /// </summary>
    public class AchievementData
    {
        public bool m_bAchieved;

        private readonly AchievementDefinition definition;
        private StatData progressStat;
        private float cachedProgress;

        public AchievementData(AchievementDefinition definition)
        {
            this.definition = definition;
        }

        public string GetAchievementAPIName()
        {
            return definition.achievementAPIName;
        }

        public StatAPIName GetProgressStatAPIName()
        {
            return definition.progressStatAPIName;
        }

        public void BindStats(StatData progressStat)
        {
            this.progressStat = progressStat;
        }

        private float GetProgress()
        {
            return progressStat != null ? progressStat.GetProgressValue() : 0f;
        }

        public bool HasBeenAchieved()
        {
            return progressStat != null && GetProgress() >= definition.targetValue;
        }

        /// <summary>
        /// True when the progress stat has moved past the progress last cached.
        /// </summary>
        public bool ShouldApplyProgress()
        {
            return GetProgress() > cachedProgress;
        }

        public void CacheAchievementProgress()
        {
            cachedProgress = GetProgress();
        }

        public void Reset()
        {
            m_bAchieved = false;
            cachedProgress = 0f;
        }
    }
}
