/*
 * Holds body-temperature need tuning on the regenerating base: a curve-based change range, a
 * recovery time, fractional thresholds, and the damage time from full health.
 */
using UnityEngine;

namespace Needs
{
    [CreateAssetMenu(fileName = nameof(StableTemperatureAgentNeedDefinition), menuName = "Needs/NPC/" + nameof(StableTemperatureAgentNeedDefinition))]
    public class StableTemperatureAgentNeedDefinition : AgentNeedWithRegenDefinition
    {
        [Header("Specific")]
        public DurationMinMax minMaxBodyTemperatureChangeByCurve;
        public Duration recoverTimeForBodyTempChange;
        /// <summary>
        /// The Range attribute limits these four fractions to 0..1 in the inspector.
        /// </summary>
        [Range(0, 1)] public float bodyTempNeedChangeThreshold;
        [Range(0, 1)] public float regulateBodyTempAbsThreshold;
        [Range(0, 1)] public float stopRegulateBodyTempAbsThreshold;
        [Range(0, 1)] public float bodyTempDebuffThreshold;
        public Duration fullHPTemperatureDamageDuration;

        protected override void OnValidate()
        {
            // Nothing here is checked against the mood buffer minutes; after base validation only
            // the three duration fields are validated.
            base.OnValidate();
            minMaxBodyTemperatureChangeByCurve.OnValidate();
            recoverTimeForBodyTempChange.OnValidate();
            fullHPTemperatureDamageDuration.OnValidate();
        }
    }
}
