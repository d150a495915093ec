/*
 * Asset describing one debuff type: which enum context and value it belongs to, its display data,
 * how its duration is chosen, its stacking rules and its per-stack effects. ConditionalField
 * attributes show a field in the inspector only when the context, durationType or stacking flag it
 * depends on matches. CreateDebuff builds a Debuff<T> from GetDebuffTypeAsInt and
 * CreateDebuffDuration and passes the asset itself as the debuff's definition, which the runtime
 * getters and DebuffModule.AddDebuff then read. OnValidate keeps the read-only hour and day
 * figures in step with the minute values.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Debuffs
{
    /// <summary>
    /// Debuff asset
    /// </summary>
    [CreateAssetMenu(fileName = "DebuffDefinition", menuName = "Debuffs/DebuffDefinition")]
    public class DebuffDefinition : ScriptableObject
    {
        #region Type
        /// <summary>
        /// debuffContext chooses which one of the five type fields below GetDebuffTypeAsInt and
        /// GetDisplayName read; the other four are ignored.
        /// </summary>
        [Header("Type")] public DebuffContext debuffContext;
        [ConditionalField(nameof(debuffContext), false, DebuffContext.Agent)] public AgentDebuffType agentDebuffType;
        [ConditionalField(nameof(debuffContext), false, DebuffContext.AgentHealthCondition)] public AgentHealthConditionDebuffType agentHealthConditionDebuffDebuffType;
        [ConditionalField(nameof(debuffContext), false, DebuffContext.Family)] public FamilyDebuffType familyDebuffType;
        [ConditionalField(nameof(debuffContext), false, DebuffContext.Settlement)] public SettlementDebuffType settlementDebuffType;
        [ConditionalField(nameof(debuffContext), false, DebuffContext.Animal)] public AnimalDebuffType animalDebuffType;
        #endregion
        
        #region Visualization details
        [Header("Visuals")] public Sprite icon;
        public string hoverLabel;
        public bool monitored;
        #endregion

        #region Length
        [Header("Time")] 
        public DurationType durationType;

        /// <summary>
        /// Specified reads duration and SpecifiedRandom reads durationMinMax. SetByCode and
        /// Infinite both yield 0 minutes from CreateDebuffDuration, but only Infinite marks the
        /// debuff as never expiring.
        /// </summary>
        public enum DurationType
        {
            Specified,
            SpecifiedRandom,
            SetByCode,
            Infinite,
        }
        
        [ConditionalField(nameof(durationType), false, DurationType.Specified)]
        public Duration duration;
        [Serializable]
        public struct Duration
        {
            public uint durationMinutes;
            /// <summary>
            /// OnValidate fills these from durationMinutes.
            /// </summary>
            [MReadOnly]public float durationHours;
            [MReadOnly]public float durationDays;
        }
        
        [ConditionalField(nameof(durationType), false, DurationType.SpecifiedRandom)]
        public DurationMinMax durationMinMax;
        [Serializable]
        public struct DurationMinMax
        {
            /// <summary>
            /// x is the lower bound and y the upper bound. The int overload of Random.Range
            /// excludes the upper bound, so x=60 and y=120 give 60 to 119 minutes.
            /// </summary>
            public Vector2Int durationMinutes;
            [MReadOnly] public Vector2 durationHours;
            [MReadOnly] public Vector2 durationDays;
        }
        #endregion
        
        #region Stacking
        [Header("Stacking")] 
        public bool stacking;
        [ConditionalField(nameof(stacking), false, true)] public bool hasMaxStacks;
        /// <summary>
        /// Read only when hasMaxStacks is set. AddDebuff rejects a new stack once the list already
        /// holds maxStacks instances.
        /// </summary>
        [ConditionalField(nameof(hasMaxStacks), false, true)] public int maxStacks;
        
        //One at a time
        [ConditionalField(nameof(stacking), false, false)] public bool nonStackingTimeAdditive;
        /// <summary>
        /// Applies only when nonStackingTimeAdditive is false: the end becomes the later of the two
        /// end times. With neither flag set, the existing end time is kept.
        /// </summary>
        [ConditionalField(nameof(stacking), false, false)] public bool nonStackingRefreshTime;
        #endregion
        
        #region Function
        /// <summary>
        /// These per-stack values are scaled by Debuff's getters and summed over the instances in
        /// DebuffModule.GetDebuffText.
        /// </summary>
        [Header("Generic effects"), Range(-1.0f, 1.0f)] public float moodChangePerStack;
        [Range(-1.0f, 1.0f)] public float happinessChangePerStack;

        /// <summary>
        /// Scaled by the same multiplier rule through
        /// Debuff.GetOppositionInclinedOnHourProbabilityBonus.
        /// </summary>
        [ConditionalField(nameof(debuffContext), false, DebuffContext.Family)] [MReadOnly] public float oppositionInclinedOnHourProbabilityBonus;
        [Range(0, 1.0f)]public float oppositionInclinedMaxProbabilityPortionBonus;
        
        [ConditionalField(nameof(debuffContext), false, DebuffContext.Settlement), Range(-1.0f, 1.0f)] public float settlementReputationChangePerStack;

        #endregion
        
        
        /// <summary>
        /// Used by a debuff marked as multiplied whose own override is exactly 1.0.
        /// </summary>
        public float effectMultiplier = 1.0f;

        /// <summary>
        /// A non-infinite debuff created with 0 minutes (SetByCode) has its end equal to its start,
        /// so it is dropped on the next minute tick unless SetCustomDuration is called first.
        /// </summary>
        protected uint CreateDebuffDuration()
        {
            switch (durationType)
            {
                case DurationType.Specified:
                    return duration.durationMinutes;
                case DurationType.SpecifiedRandom:
                    return (uint)UnityEngine.Random.Range(durationMinMax.durationMinutes.x, durationMinMax.durationMinutes.y);
                case DurationType.SetByCode:
                    //Never ending
                    return 0u;
                case DurationType.Infinite:
                    //Never ending
                    return 0u;
                default:
                    return 0;
            }
        }
        
        /// <summary>
        /// FloatDebuffDefinition overrides this to build a DebuffWithFloat; the factory's create
        /// and restore paths both go through it.
        /// </summary>
        public virtual Debuff<T> CreateDebuff<T>() where T: Enum
        {
            return new Debuff<T>(GetDebuffTypeAsInt(), durationType == DurationType.Infinite, CreateDebuffDuration(), this);
        }

        /// <summary>
        /// Casts the context's enum value to int. An Invalid or unknown context throws
        /// ArgumentOutOfRangeException, and DebuffFactory calls this on every loaded asset.
        /// </summary>
        public int GetDebuffTypeAsInt()
        {
            return debuffContext switch
            {
                DebuffContext.Agent => (int) agentDebuffType,
                DebuffContext.AgentHealthCondition => (int) agentHealthConditionDebuffDebuffType,
                DebuffContext.Family => (int) familyDebuffType,
                DebuffContext.Settlement => (int) settlementDebuffType,
                DebuffContext.Animal => (int) animalDebuffType,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Looks up the localized name for the same context-selected type field and throws on an
        /// unknown context.
        /// </summary>
        public string GetDisplayName()
        {
            switch (debuffContext)
            {
                case DebuffContext.Agent:
                    return LocalizationManager.GetDisplayName(agentDebuffType);
                case DebuffContext.AgentHealthCondition:
                    return LocalizationManager.GetDisplayName(agentHealthConditionDebuffDebuffType);
                case DebuffContext.Family:
                    return LocalizationManager.GetDisplayName(familyDebuffType);
                case DebuffContext.Settlement:
                    return LocalizationManager.GetDisplayName(settlementDebuffType);
                case DebuffContext.Animal:
                    return LocalizationManager.GetDisplayName(animalDebuffType);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Unity calls this when inspector values change. For example, 90 minutes gives 1.5 hours
        /// and 0.0625 days.
        /// </summary>
        private void OnValidate()
        {
            duration.durationHours = duration.durationMinutes / 60f;
            duration.durationDays = duration.durationMinutes / 1440f;
            
            durationMinMax.durationHours.x = durationMinMax.durationMinutes.x / 60f;
            durationMinMax.durationHours.y = durationMinMax.durationMinutes.y / 60f;
            durationMinMax.durationDays.x = durationMinMax.durationMinutes.x / 1440f;
            durationMinMax.durationDays.y = durationMinMax.durationMinutes.y / 1440f;
            
            switch (durationType)
            {
                case DurationType.Specified:
                {
                    uint durationMinutes = duration.durationMinutes;
                    break;
                }
                case DurationType.Infinite:
                {
                    bool hasMaxStacks = stacking;
                    break;
                }
            }
        }

        /// <summary>
        /// Differs from CreateDebuffDuration in two ways: Infinite returns uint.MaxValue instead of
        /// 0, and SpecifiedRandom rolls a new value on each call, so two calls may disagree.
        /// </summary>
        public uint GetDurationInMinutes()
        {
            switch (durationType)
            {
                case DurationType.Specified:
                    return duration.durationMinutes;
                case DurationType.SpecifiedRandom:
                    return (uint)UnityEngine.Random.Range(durationMinMax.durationMinutes.x, durationMinMax.durationMinutes.y);
                case DurationType.SetByCode:
                    //Never ending
                    return 0u;
                case DurationType.Infinite:
                    //Never ending
                    return uint.MaxValue;
                default:
                    return 0;
            }
        }
    }
}
