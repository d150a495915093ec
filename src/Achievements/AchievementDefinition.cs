using UnityEngine;

namespace Achievements
{
    /// <summary>
    /// Data asset describing one achievement: its API name and the stat whose value measures its
    /// progress. The achievement is reached once that value is at least targetValue.
    /// </summary>
    [CreateAssetMenu(fileName = "AchievementDefinition", menuName = "Definitions/Achievements/Achievement")]
    public class AchievementDefinition : ScriptableObject
    {
        public string achievementAPIName;
        public StatAPIName progressStatAPIName;
        public float targetValue = 1f;
    }
}
