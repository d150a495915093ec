/*
 * Holds NPC hunger tuning: thresholds for eating, for cooking with taxed resources, for
 * emergencies and for notifications, plus the starve time from full health.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(EatNeedNPCDefinition), menuName = "Needs/NPC/" + nameof(EatNeedNPCDefinition))]
    public class EatNeedNPCDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage eatingThreshold;
        public DurationPercentage useTaxedResourcesForCookingThreshold;
        public DurationPercentage eatingEmergencyThreshold;
        public DurationPercentage hungerNotificationThreshold;
        public Duration fullHPStarveDuration;

        protected override void OnValidate()
        {
            // Base validation runs first. The percentage thresholds are checked against the
            // inherited mood buffer minutes, and the starve Duration is validated separately.
            base.OnValidate();
            eatingThreshold.OnValidate(moodBufferTime.durationMinutes);
            useTaxedResourcesForCookingThreshold.OnValidate(moodBufferTime.durationMinutes);
            eatingEmergencyThreshold.OnValidate(moodBufferTime.durationMinutes);
            hungerNotificationThreshold.OnValidate(moodBufferTime.durationMinutes);
            fullHPStarveDuration.OnValidate();
        }
    }
}
