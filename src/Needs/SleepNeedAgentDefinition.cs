/*
 * Holds sleep tuning on the regenerating need base, with a threshold for sleeping and a
 * higher-priority threshold for forcing sleep.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(SleepNeedAgentDefinition), menuName = "Needs/NPC/" + nameof(SleepNeedAgentDefinition))]
    public class SleepNeedAgentDefinition : AgentNeedWithRegenDefinition
    {
        [Header("Specific")]
        public DurationPercentage sleepingThreshold;
        public DurationPercentage forceSleepThreshold;

        protected override void OnValidate()
        {
            // Both thresholds are checked against the inherited mood buffer minutes after base
            // validation.
            base.OnValidate();
            sleepingThreshold.OnValidate(moodBufferTime.durationMinutes);
            forceSleepThreshold.OnValidate(moodBufferTime.durationMinutes);
        }
    }
}
