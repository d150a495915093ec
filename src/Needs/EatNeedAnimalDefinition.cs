/*
 * Holds animal hunger tuning: staged hunger thresholds plus the time it takes to starve from full
 * health.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(EatNeedAnimalDefinition), menuName = "Needs/Animal/" + nameof(EatNeedAnimalDefinition))]
    public class EatNeedAnimalDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage hungryThreshold;
        public DurationPercentage hungryRelocateThreshold;
        public DurationPercentage hungryDesperateThreshold;
        public DurationPercentage hungryLeaveThreshold;
        public DurationPercentage hungerNotificationTreshold;
        public Duration fullHPStarveDuration;

        protected override void OnValidate()
        {
            // Base validation runs first. Each of the five percentage thresholds is then checked
            // against the inherited mood buffer minutes, while the starve Duration is validated on
            // its own.
            base.OnValidate();
            hungryThreshold.OnValidate(moodBufferTime.durationMinutes);
            hungryRelocateThreshold.OnValidate(moodBufferTime.durationMinutes);
            hungryDesperateThreshold.OnValidate(moodBufferTime.durationMinutes);
            hungryLeaveThreshold.OnValidate(moodBufferTime.durationMinutes);
            hungerNotificationTreshold.OnValidate(moodBufferTime.durationMinutes);
            fullHPStarveDuration.OnValidate();
        }
    }
}
