/*
 * Runtime instance of a debuff built from a DebuffDefinition. It keeps the type as an int, start
 * and end world time, an infinite flag, and an optional multiplier state that the effect getters
 * apply to the definition's per-stack values. DebuffModule calls ShouldRemoveOnMinuteTick on each
 * tick and merges non-stacking arrivals through CombineNonStackDebuff. Saving writes a
 * DebuffSaveData whose jsonSaveData comes from the OnSerialize hook. Loading overwrites fields on
 * a debuff already created from its definition, then hands the JSON to OnLoadSaveData. The
 * IEnumerator methods have no yield before their end, so one MoveNext runs each of them to
 * completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Debuffs
{
    /// <summary>
    /// Flat save form of one Debuff. isInfinite and the definition are not stored, so on restore
    /// they come from whichever definition rebuilds the debuff.
    /// </summary>
    [System.Serializable]
    public class DebuffSaveData : ISerializableItem
    {
        public int debuffType;
        public uint startTimeSeconds;
        public uint endTimeSeconds;
        public bool multipliedEffect;
        public float customMultiplier;
        /// <summary>
        /// Subclass-specific state as a string produced by OnSerialize; it is null for a plain
        /// Debuff.
        /// </summary>
        public string jsonSaveData;
    }

    public class Debuff<T> : ISerializable where T : System.Enum // uses a bitmask
    {
        #region Generic
        
        public int debuffType { get; private set; }

        protected bool isInfinite;
        protected uint startTimeSeconds;
        public uint endTimeSeconds;
        private bool multipliedEffect;
        /// <summary>
        /// A value of 1.0 means no override, and the effect getters then fall back to the
        /// definition's effectMultiplier.
        /// </summary>
        private float multiplierOverrideByDebuffHolder;
        public DebuffDefinition baseDebuffDefinition;

        public Debuff(int inDebuffType, bool isInfinite, uint durationMinutes, DebuffDefinition baseDebuffDefinition)
        {
            debuffType = inDebuffType;
            startTimeSeconds = GameManager.instance.GetWorldTime();
            // The end time is now plus durationMinutes * WorldTime.ticksPerMinute. A 0-minute
            // duration, as SetByCode and Infinite definitions give, puts the end equal to the
            // start.
            endTimeSeconds = GameManager.instance.GetWorldTime() + durationMinutes * WorldTime.ticksPerMinute;
            this.isInfinite = isInfinite;
            this.baseDebuffDefinition = baseDebuffDefinition;
            multiplierOverrideByDebuffHolder = 1.0f;
        }

        /// <summary>
        /// Counts from the current world time, not from startTimeSeconds, and leaves the start time
        /// and the infinite flag unchanged.
        /// </summary>
        public void SetCustomDuration(uint durationMinutes)
        {
            endTimeSeconds = GameManager.instance.GetWorldTime() + durationMinutes * WorldTime.ticksPerMinute;
        }
        #endregion

        #region State routine

        public bool ShouldRemoveOnMinuteTick(uint worldTimeInSeconds)
        {
            // True once world time reaches endTimeSeconds, and the end instant itself counts as
            // expired. Infinite debuffs never return true, while a non-infinite 0-minute debuff is
            // removed on the first tick.
            return !isInfinite && !(worldTimeInSeconds < endTimeSeconds);
        }

        public uint GetTimeLeft()
        {
            if (isInfinite)
            {
                // Infinite debuffs report 0, the same value as a debuff ending this instant; use
                // IsInfinite to tell them apart.
                return 0;
            }
            return endTimeSeconds - GameManager.instance.GetWorldTime();
        }

        public uint GetStartTime()
        {
            return startTimeSeconds;
        }

        #endregion

        #region Serialization

        public ISerializableItem Serialize()
        {
            DebuffSaveData debuffSaveData = new DebuffSaveData();
            debuffSaveData.debuffType = (int) (object) debuffType;
            debuffSaveData.startTimeSeconds = startTimeSeconds;
            debuffSaveData.endTimeSeconds = endTimeSeconds;
            debuffSaveData.multipliedEffect = multipliedEffect;
            debuffSaveData.customMultiplier = multiplierOverrideByDebuffHolder;
            // The base hook returns null; DebuffWithFloat returns JSON here.
            debuffSaveData.jsonSaveData = OnSerialize();
            return debuffSaveData;
        }

        protected virtual string OnSerialize()
        {
            return null;
        }

        /// <summary>
        /// Runs on a debuff the factory has just built from the saved type's definition, so these
        /// assignments replace the freshly rolled times and the multiplier state.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            DebuffSaveData debuffSaveData = (DebuffSaveData) saveData;
            debuffType = debuffSaveData.debuffType;
            startTimeSeconds = debuffSaveData.startTimeSeconds;
            endTimeSeconds = debuffSaveData.endTimeSeconds;
            multipliedEffect = debuffSaveData.multipliedEffect;
            multiplierOverrideByDebuffHolder = debuffSaveData.customMultiplier;
            OnLoadSaveData(debuffSaveData.jsonSaveData);
            yield break;
        }

        protected virtual void OnLoadSaveData(string jsonSaveData)
        {
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            DebuffSaveData debuffSaveData = (DebuffSaveData) saveData;
            OnBindSaveData(debuffSaveData.jsonSaveData);
            yield break;
        }
        
        protected virtual void OnBindSaveData(string jsonSaveData)
        {
            return;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }
        #endregion
        
        #region Functions
        
        /// <summary>
        /// Merges only effect state: multipliedEffect is ORed in and the larger override is kept.
        /// For example, 1.0 and 1.5 give 1.5, while 1.0 and 0.5 keep 1.0. DebuffModule.AddDebuff
        /// adjusts the end times.
        /// </summary>
        public virtual void CombineNonStackDebuff(Debuff<T> newDebuff)
        {
            multipliedEffect |= newDebuff.multipliedEffect;
            multiplierOverrideByDebuffHolder =
                Mathf.Max(multiplierOverrideByDebuffHolder, newDebuff.GetMultiplierOverrideByDebuffHolder());
        }
        
        /// <summary>
        /// The override replaces the definition's multiplier only when it is not exactly 1.0, and
        /// any multiplier applies only after MarkAsMultipliedEffect. For example, a per-stack -0.2
        /// with an override of 2.0 gives -0.4 when multiplied and -0.2 otherwise.
        /// </summary>
        public float GetHappinessChange()
        {
            float effectMultiplier = baseDebuffDefinition.effectMultiplier;
            if (multiplierOverrideByDebuffHolder != 1.0f)
            {
                effectMultiplier = multiplierOverrideByDebuffHolder;
            }
            if (!multipliedEffect)
            {
                return baseDebuffDefinition.happinessChangePerStack;
            }
            else
            {
                return baseDebuffDefinition.happinessChangePerStack * effectMultiplier;
            }
        }

        /// <summary>
        /// Follows the same multiplier rule as GetHappinessChange, applied to moodChangePerStack.
        /// </summary>
        public float GetMoodChange()
        {
            float effectMultiplier = baseDebuffDefinition.effectMultiplier;
            if (multiplierOverrideByDebuffHolder != 1.0f)
            {
                effectMultiplier = multiplierOverrideByDebuffHolder;
            }
            if (!multipliedEffect)
            {
                return baseDebuffDefinition.moodChangePerStack;
            }
            else
            {
                return baseDebuffDefinition.moodChangePerStack * effectMultiplier;
            }
        }

        /// <summary>
        /// Follows the same multiplier rule, applied to settlementReputationChangePerStack.
        /// </summary>
        public float GetSettlementReputationChangePerStack()
        {
            float effectMultiplier = baseDebuffDefinition.effectMultiplier;
            if (multiplierOverrideByDebuffHolder != 1.0f)
            {
                effectMultiplier = multiplierOverrideByDebuffHolder;
            }
            if (!multipliedEffect)
            {
                return baseDebuffDefinition.settlementReputationChangePerStack;
            }
            else
            {
                return baseDebuffDefinition.settlementReputationChangePerStack * effectMultiplier;
            }
        }
        
        public bool IsInfinite()
        {
            return isInfinite;
        }
        
        /// <summary>
        /// Until this flag is set, every effect getter returns the definition's raw per-stack
        /// value, whatever multiplier is stored.
        /// </summary>
        public void MarkAsMultipliedEffect()
        {
            multipliedEffect = true;
        }

        public void SetMultiplierOverrideByDebuffHolder(float multiplier)
        {
            multiplierOverrideByDebuffHolder = multiplier;
        }

        public float GetMultiplierOverrideByDebuffHolder()
        {
            return multiplierOverrideByDebuffHolder;
        }

        /// <summary>
        /// Follows the same multiplier rule as the other effect getters, applied to the opposition
        /// probability bonus.
        /// </summary>
        public float GetOppositionInclinedOnHourProbabilityBonus()
        {
            float effectMultiplier = baseDebuffDefinition.effectMultiplier;
            if (multiplierOverrideByDebuffHolder != 1.0f)
            {
                effectMultiplier = multiplierOverrideByDebuffHolder;
            }
            if (!multipliedEffect)
            {
                return baseDebuffDefinition.oppositionInclinedOnHourProbabilityBonus;
            }
            else
            {
                return baseDebuffDefinition.oppositionInclinedOnHourProbabilityBonus * effectMultiplier;
            }
        }
        
        #endregion

    }
}
