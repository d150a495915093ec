/*
 * Holds animal procreation tuning as two percentage thresholds.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(ProcreateNeedAnimalDefinition), menuName = "Needs/Animal/" + nameof(ProcreateNeedAnimalDefinition))]
    public class ProcreateNeedAnimalDefinition : AgentNeedDefinition
    {
        [Header("Specific")]
        public DurationPercentage procreationHaveSexThreshold;
        public DurationPercentage procreationHaveSexMinThreshold;

        protected override void OnValidate()
        {
            // After base validation, both thresholds are checked against the inherited mood buffer
            // minutes.
            base.OnValidate();
            procreationHaveSexThreshold.OnValidate(moodBufferTime.durationMinutes);
            procreationHaveSexMinThreshold.OnValidate(moodBufferTime.durationMinutes);
        }
    }
}
