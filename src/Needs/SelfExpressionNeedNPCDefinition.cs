/*
 * Holds NPC self-expression tuning: action thresholds, restore amounts and bonuses, plus cooldowns
 * for observing art and seeing theatre.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(SelfExpressionNeedNPCDefinition), menuName = "Needs/NPC/" + nameof(SelfExpressionNeedNPCDefinition))]
    public class SelfExpressionNeedNPCDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage performActionThreshold;
        public Duration observeArtCooldown;
        public Duration seeTheatreCooldown;
        public DurationPercentage performActionRestore;
        public DurationPercentage seeTheatreMaxSkillBonus;
        public DurationPercentage privateStructureRestoreBonus;

        protected override void OnValidate()
        {
            // Base validation runs first. The percentage fields are checked against the inherited
            // mood buffer minutes, while the two cooldowns are plain Durations validated without
            // it.
            base.OnValidate();
            performActionThreshold.OnValidate(moodBufferTime.durationMinutes);
            observeArtCooldown.OnValidate();
            seeTheatreCooldown.OnValidate();
            performActionRestore.OnValidate(moodBufferTime.durationMinutes);
            seeTheatreMaxSkillBonus.OnValidate(moodBufferTime.durationMinutes);
            privateStructureRestoreBonus.OnValidate(moodBufferTime.durationMinutes);
        }
    }
}
