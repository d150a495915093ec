/*
 * An asset describing a health condition: designer-set rates, incubation, tending and kill
 * settings, plus read-only fields derived from them. OnValidate recomputes the derived fields from
 * the duration settings and, when a DebuffManager exists in the open scene, from its spread data.
 * CreateDebuff turns the asset into a DebuffWithHealthCondition that reads these fields at run
 * time.
 */
using UnityEngine;

namespace Debuffs
{
    [CreateAssetMenu(fileName = "HealthConditionDebuffDefinition", menuName = "Debuffs/HealthConditionDebuffDefinition")]
    public class HealthConditionDebuffDefinition : DebuffDefinition
    { 
        [Header("Modifiers")]
        [Range(0.0f, 1.0f)]
        public float movementSpeedMultiplier = 1.0f;
        [Range(0.0f, 1.0f)]
        public float maxHPMultiplier = 1.0f;

        [Header("Specific")]
        public HealthConditionType healthConditionType;
        public ActivityLaborCategory developsInActivityLaborCategories;
        public float applyOnceEveryXDaysPerSettlementSizeReference;
        /// <summary>
        /// Copied from the DebuffManager's spread data in OnValidate.
        /// </summary>
        [MReadOnly] public int referenceSettlementSize;
        /// <summary>
        /// Derived in OnValidate, and 0 when applyOnceEveryXDaysPerSettlementSizeReference is 0.
        /// </summary>
        [MReadOnly] public float probabilityPerHour;

        public bool doNotRestInBed = false;
        [Range(0.0f, 1.0f)]
        public float probabilityPerTrigger;

        public int incubationPeriodHours;
        public int tendingCooldownHours;
        /// <summary>
        /// Whole hours removed per tend, drawn in Tend; their mean also sets the treated spread
        /// estimate.
        /// </summary>
        public Vector2Int perTendingHourReductionMinMax;
        
        [Header("Spreading")]
        public float targetSpreadsForSickness;
        /// <summary>
        /// Expected spreads when tended, written by UpdateSpreadProbability.
        /// </summary>
        [MReadOnly] public float targetSpreadsForSicknessTreated;
        /// <summary>
        /// Chance per interaction, written by UpdateSpreadProbability so that an untended case
        /// meets targetSpreadsForSickness.
        /// </summary>
        [MReadOnly] public float probabilityToSpread;
        public float plagueModeTargetMultiplier = 1f;
        [MReadOnly] public float plagueModeProbabilityToSpread;

        public bool canKill;
        [ConditionalField("canKill", false, true)]public AnimationCurve chanceToKillPerHourByMaxHP;
        public HealthConditionDebuffDefinition triggeredHealthCondition;

        [MReadOnly] public float minTimeChanceToKillWithoutTendingMaxCurrentHP;
        [MReadOnly] public float maxTimeChanceToKillWithoutTendingMaxCurrentHP;
        [MReadOnly] public float minTimeChanceToKillWithoutTendingMinHP;
        [MReadOnly] public float maxTimeChanceToKillWithoutTendingMinHP;
        [MReadOnly] public float onAverageKillsEveryYear;
        
        /// <summary>
        /// Passes itself as the definition, so the debuff reads this asset's current field values;
        /// an Infinite duration type sets the infinite flag.
        /// </summary>
        public override Debuff<T> CreateDebuff<T>() { return new DebuffWithHealthCondition<T>(GetDebuffTypeAsInt(), durationType == DurationType.Infinite, CreateDebuffDuration(), this); }

        public void UpdateSpreadProbability()
        {
            // Searches the open scene; without a manager or its spread data, the derived spread
            // fields keep their old values.
            var debuffManager = FindObjectOfType<DebuffManager>();

            var healthConditionSpreadData = debuffManager ? debuffManager.healthConditionSpreadData : null;
            if (healthConditionSpreadData != null)
            {
                float sicknessTime = 0f;
                //Calculating all of the hours where the NPC is sick or healthy, calculating how much they spread and then working backwards from there
                
                if (durationType == DurationType.Specified)
                {
                    sicknessTime = duration.durationMinutes;
                }
                else if (durationType == DurationType.SpecifiedRandom)
                {
                    // SpecifiedRandom uses the midpoint of its range; any other duration type
                    // leaves sicknessTime at 0.
                    sicknessTime = ((durationMinMax.durationMinutes.x + durationMinMax.durationMinutes.y)/2f);
                }

                // Minutes to hours.
                sicknessTime /= 60f;

                float healthyInteractionsPerHour =
                    healthConditionSpreadData.averageInteractionsPerDayHealthy / WorldTime.hoursInDay;
                float sickInteractionsPerHour = healthConditionSpreadData.averageInteractionsPerDaySick / WorldTime.hoursInDay;
               
                float healthyInteractions = healthyInteractionsPerHour * incubationPeriodHours;
                float sickInteractions = sickInteractionsPerHour * (sicknessTime - incubationPeriodHours);

                // Example: 1 healthy and 0.5 sick interactions per hour, incubationPeriodHours 10
                // and a 50-hour sickness give 10 + 20 = 30 interactions, so
                // targetSpreadsForSickness 3 yields 0.1.
                probabilityToSpread = targetSpreadsForSickness / (healthyInteractions + sickInteractions);

                float averageTendingReduction = (perTendingHourReductionMinMax.x + perTendingHourReductionMinMax.y) / 2f;

                float adjustedSicknessTime = sicknessTime - incubationPeriodHours;
                
                if (averageTendingReduction > 0 && tendingCooldownHours > 0)
                {
                    // Each cooldown period of tending removes the average reduction, so the sick
                    // hours shrink by this factor; with reduction 4 and cooldown 8, the 40 sick
                    // hours become 40 / 1.5 ≈ 26.7.
                    adjustedSicknessTime = (sicknessTime - incubationPeriodHours) / (1 + averageTendingReduction / tendingCooldownHours);
                }

                float adjustedHealthyInteractions = probabilityToSpread * healthyInteractions;
                float adjustedSickInteractions = probabilityToSpread * sickInteractionsPerHour * adjustedSicknessTime;

                // Continuing the example: 0.1 × 10 + 0.1 × 0.5 × 26.7 ≈ 2.33 expected spreads with
                // tending.
                targetSpreadsForSicknessTreated = adjustedHealthyInteractions + adjustedSickInteractions;

                // With plagueModeTargetMultiplier 2, the example gives 0.2.
                plagueModeProbabilityToSpread = plagueModeTargetMultiplier * probabilityToSpread;
            }
        }
        
        /// <summary>
        /// Unity calls this in the editor when the asset loads or is edited in the inspector, so
        /// the read-only fields refresh on every change.
        /// </summary>
        void OnValidate()
        {
            // Mirrors the minute durations in hours and days; the hour values of the min/max range
            // feed the kill chances below.
            duration.durationHours = (float)duration.durationMinutes / 60;
            duration.durationDays = (float)duration.durationMinutes / 1440;
            
            durationMinMax.durationHours.x = durationMinMax.durationMinutes.x / 60f;
            durationMinMax.durationHours.y = durationMinMax.durationMinutes.y / 60f;
            durationMinMax.durationDays.x = durationMinMax.durationMinutes.x / (24f * 60f);
            durationMinMax.durationDays.y = durationMinMax.durationMinutes.y / (24f * 60f);

            // Spread values are updated before the settlement-based rate.
            UpdateSpreadProbability();
            
            DebuffManager debuffManager = FindObjectOfType<DebuffManager>();

            if (debuffManager != null)
            {
                referenceSettlementSize = debuffManager.healthConditionSpreadData.referenceSettlementSize;
                
                // A zero day count gives 0 instead of dividing by zero.
                if (applyOnceEveryXDaysPerSettlementSizeReference == 0)
                {
                    probabilityPerHour = 0;
                }
                else
                {
                    probabilityPerHour = 1 / (applyOnceEveryXDaysPerSettlementSizeReference * WorldTime.hoursInDay * referenceSettlementSize);
                }
                
            }
            
            // Per-hour chance at the curve point maxHPMultiplier, compared below with the chance
            // at point 0.
            float chanceToKillPerHour = chanceToKillPerHourByMaxHP.Evaluate(maxHPMultiplier);
            
            // Chance of at least one death over the hours after incubation without tending, 1 − (1
            // − p)^hours; for example, p 0.01 over 50 hours gives about 0.395.
            minTimeChanceToKillWithoutTendingMaxCurrentHP = 1 - Mathf.Pow(1 - chanceToKillPerHour,
                    durationMinMax.durationHours.x - incubationPeriodHours);
            maxTimeChanceToKillWithoutTendingMaxCurrentHP = 1 - Mathf.Pow(1 - chanceToKillPerHour,
                durationMinMax.durationHours.y - incubationPeriodHours);

            float chanceToKillPerHourMinHP = chanceToKillPerHourByMaxHP.Evaluate(0);
            
            minTimeChanceToKillWithoutTendingMinHP = 1 - Mathf.Pow(1 - chanceToKillPerHourMinHP,
                    durationMinMax.durationHours.x - incubationPeriodHours);
            maxTimeChanceToKillWithoutTendingMinHP = 1 - Mathf.Pow(1 - chanceToKillPerHourMinHP,
                durationMinMax.durationHours.y - incubationPeriodHours);
            
            // Uses the mean of the shortest-duration and longest-duration kill chances at the
            // maxHPMultiplier point.
            onAverageKillsEveryYear = 60 /
                                      applyOnceEveryXDaysPerSettlementSizeReference
                                      * ((minTimeChanceToKillWithoutTendingMaxCurrentHP + 
                                          maxTimeChanceToKillWithoutTendingMaxCurrentHP) /2);
        }
    }
}
