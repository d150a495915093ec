/*
 * Adds a sit-down threshold to the regenerating need base for NPC comfort. OnValidate checks this
 * threshold against the inherited mood buffer minutes after base validation.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(ComfortNeedNPCDefinition), menuName = "Needs/NPC/" + nameof(ComfortNeedNPCDefinition))]
    public class ComfortNeedNPCDefinition : AgentNeedWithRegenDefinition
    {
        [Header("Specific")]
        public DurationPercentage sitDownThreshold;

        protected override void OnValidate()
        {
            base.OnValidate();
            sitDownThreshold.OnValidate(moodBufferTime.durationMinutes);
        }
    }
}
