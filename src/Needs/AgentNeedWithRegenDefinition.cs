/*
 * Need definition that adds a regeneration duration, validated against the parent's moodBufferTime
 * length.
 */
using UnityEngine;

namespace Needs
{
    
    [CreateAssetMenu(fileName = "AgentNeedWithRegenDefinition", menuName = "Needs/AgentNeedWithRegenDefinition")]
    public class AgentNeedWithRegenDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage moodBufferRegenTime;
        protected override void OnValidate()
        {
            base.OnValidate();
            // Runs after base validation, so moodBufferTime has already been validated.
            moodBufferRegenTime.OnValidate(moodBufferTime.durationMinutes);
        }
    }
}
