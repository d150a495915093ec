/*
 * Holds NPC procreation tuning: a threshold checked against the mood buffer minutes, a procreate
 * chance with a default of 0.15, and a variance factor with a default of 3.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(ProcreateNeedNPCDefinition), menuName = "Needs/NPC/" + nameof(ProcreateNeedNPCDefinition))]
    public class ProcreateNeedNPCDefinition : AgentNeedDefinition
    {
        public DurationPercentage procreationHaveSexThreshold;

        protected override void OnValidate()
        {
            base.OnValidate();
            procreationHaveSexThreshold.OnValidate(moodBufferTime.durationMinutes);
        }

        [Header("Specific")]
        public float multiplyProcreateChance = 0.15f;

        public float procreateRateVarianceFactor = 3f;
    }
}
