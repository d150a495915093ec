/*
 * Adds health-condition behaviour to a debuff. It covers an incubation period counted from the
 * debuff's start, tending that shortens the remaining time and then waits out a cooldown, a death
 * roll, and read access to the definition's modifiers. All timings come from the
 * HealthConditionDebuffDefinition given to the constructor, with hours converted to seconds to
 * match the uint world timestamps. Only the last tended timestamp is saved by this class.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Debuffs
{
    public class DebuffWithHealthCondition<T> : Debuff<T> where T : Enum
    {
        public DebuffWithHealthCondition(int inDebuffType, bool isInfinite, uint durationMinutes, HealthConditionDebuffDefinition baseDebuffDefinition ) : base(inDebuffType, isInfinite, durationMinutes, baseDebuffDefinition)
        {
            // Kept as the derived type so its health fields can be read without casting.
            healthConditionDebuffDefinition = baseDebuffDefinition;
        }

        protected override string OnSerialize()
        {
            return JsonUtility.ToJson(new DebuffWithHealthConditionSaveData{lastTendedTimestamp = lastTendedTimestamp});
        }

        protected override void OnLoadSaveData(string jsonSaveData)
        {
            // A null string, or one that parses to null, leaves lastTendedTimestamp unchanged.
            if (jsonSaveData == null)
            {
                return;
            }
            
            var saveData = JsonUtility.FromJson<DebuffWithHealthConditionSaveData>(jsonSaveData);

            if (saveData == null)
            {
                return;
            }

            lastTendedTimestamp = saveData.lastTendedTimestamp;
        }

        public bool CanBeTended(uint worldTime)
        {
            // Needs incubation finished and the cooldown passed since the last tend; for example,
            // tendingCooldownHours 4 gives 14400 seconds.
            return HasIncubated(worldTime) && WorldTime.TimestampIsDeltaTimeAgo(worldTime, lastTendedTimestamp, (uint)(healthConditionDebuffDefinition.tendingCooldownHours * 60 * 60));
        }

        public void Tend(uint worldTime)
        {
            // Pulls the end time earlier by a random whole number of hours from the min/max range.
            // The int overload of Random.Range excludes the max value. If the result would fall
            // below zero, the end time is set to zero.
            uint reductionSeconds = (uint)(Random.Range(healthConditionDebuffDefinition.perTendingHourReductionMinMax.x,  healthConditionDebuffDefinition.perTendingHourReductionMinMax.y) * 60 * 60);
            // Example: min/max (2, 5) draws 2, 3 or 4. Drawing 3 gives 10800 seconds, so an end
            // time of 20000 becomes 9200 and one of 7200 becomes 0.
            endTimeSeconds = endTimeSeconds > reductionSeconds ? endTimeSeconds - reductionSeconds : 0;
            // Starts the cooldown that CanBeTended checks.
            lastTendedTimestamp = worldTime;
        }

        public bool TryDeath(float maxHealth, float bonus, uint worldTime)
        {
            // Because of the && chain, the random roll happens only for a condition that can kill
            // and is past incubation; the curve is evaluated at maxHealth and scaled by bonus.
            return healthConditionDebuffDefinition.canKill && HasIncubated(worldTime) && MathUtils.RollChance(healthConditionDebuffDefinition.chanceToKillPerHourByMaxHP.Evaluate(maxHealth) * bonus);
        }

        public float GetSpeedChange() { return healthConditionDebuffDefinition.movementSpeedMultiplier; }

        public float GetMaxHPMultiplier() { return healthConditionDebuffDefinition.maxHPMultiplier; }

        /// <summary>
        /// probabilityToSpread is a derived value written by the definition's
        /// UpdateSpreadProbability.
        /// </summary>
        public bool CanSpread() { return healthConditionDebuffDefinition.probabilityToSpread > 0;}
        
        /// <summary>
        /// Incubation counts from startTimeSeconds; for example, 12 hours is 43200 seconds.
        /// </summary>
        public bool HasIncubated(uint worldTime) { return WorldTime.TimestampIsDeltaTimeAgo(worldTime, startTimeSeconds, (uint)(healthConditionDebuffDefinition.incubationPeriodHours * 60 * 60));}

        public bool DoNotRestInBed() { return healthConditionDebuffDefinition.doNotRestInBed; }

        public HealthConditionType GetHealthConditionType() { return healthConditionDebuffDefinition.healthConditionType; }
        
        public HealthConditionDebuffDefinition healthConditionDebuffDefinition;
        
        /// <summary>
        /// Zero until the debuff is first tended or loaded from a save.
        /// </summary>
        public uint lastTendedTimestamp;
    }

    [Serializable]
    public class DebuffWithHealthConditionSaveData : ISerializableItem
    {
        public uint lastTendedTimestamp;
    }
}
