/*
 * Loads every DebuffDefinition asset from a Resources folder once, in the constructor, and indexes
 * them first by context and then by the int type value. Generic methods map the enum type T to a
 * context through GetContextFromType and then look up the definition to create a debuff, restore
 * one from save data, or report its length. Restoring builds a fresh debuff from the definition
 * and then overwrites its fields from the save. The typed getters index the same table directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Debuffs
{
    /// <summary>
    /// 1. Allows the definition of debuff asset types.
    /// 2. Allows the creation of specific debuff assets.
    /// 3. Allows the restoration of a debuff based on debuff serializable datas.
    /// </summary>
    public class DebuffFactory
    {
        /// <summary>
        /// The outer key is every context except Invalid; the inner key is the value from
        /// GetDebuffTypeAsInt.
        /// </summary>
        private Dictionary<DebuffContext, Dictionary<int, DebuffDefinition>> debuffAssetDictionary;

        public DebuffFactory()
        {
            // Resources.LoadAll also returns subclass assets such as FloatDebuffDefinition, so
            // they share this table.
            DebuffDefinition[] debuffDefinitions = Resources.LoadAll<DebuffDefinition>("ScriptableObjects/DebuffDefinitions/");
            debuffAssetDictionary = new Dictionary<DebuffContext, Dictionary<int, DebuffDefinition>>();
            // Pre-creates one inner dictionary per valid context so the loop below always finds a
            // bucket. An asset whose context is Invalid fails the lookup, and two assets with the
            // same context and type make Add throw.
            foreach (DebuffContext debuffContext in Enum.GetValues(typeof(DebuffContext)))
            {
                if(debuffContext != DebuffContext.Invalid)
                {
                    debuffAssetDictionary.Add(debuffContext, new Dictionary<int, DebuffDefinition>());
                }
            }
            foreach (DebuffDefinition debuff in debuffDefinitions)
            {
                debuffAssetDictionary[debuff.debuffContext].Add(debuff.GetDebuffTypeAsInt(), debuff);
            }
        }

        /// <summary>
        /// Returns the live table rather than a copy, so callers' edits change what the factory
        /// sees.
        /// </summary>
        public Dictionary<DebuffContext, Dictionary<int, DebuffDefinition>> GetDebuffDefinitions()
        {
            return debuffAssetDictionary;
        }
        public Dictionary<int, DebuffDefinition> GetDebuffDefinitionsOfContext(DebuffContext context)
        {
            return debuffAssetDictionary[context];
        }

        /// <summary>
        /// Types other than the five debuff enums map to Invalid, which CreateDebuff and
        /// RestoreDebuff turn into null and GetDebuffLengthInMinutes turns into 0.
        /// </summary>
        private DebuffContext GetContextFromType<T>()
        {
            switch (typeof(T))
            {
                case var _value when _value == typeof(AgentDebuffType):
                    return DebuffContext.Agent;
                case var _value when _value == typeof(AgentHealthConditionDebuffType):
                    return DebuffContext.AgentHealthCondition;
                case var _value when _value == typeof(FamilyDebuffType):
                    return DebuffContext.Family;
                case var _value when _value == typeof(SettlementDebuffType):
                    return DebuffContext.Settlement;
                case var _value when _value == typeof(AnimalDebuffType):
                    return DebuffContext.Animal;
                default:
                    return DebuffContext.Invalid;
            }
        }
        
        public Debuff<T> CreateDebuff<T>(T debuffType) where T: Enum
        {
            DebuffContext context = GetContextFromType<T>();
            if(context == DebuffContext.Invalid)
                return null;
            // Throws KeyNotFoundException when no asset exists for that value, whereas
            // RestoreDebuff returns null in that case.
            return debuffAssetDictionary[context][(int)(object) debuffType].CreateDebuff<T>();
        }


        /// <summary>
        /// Bits that RestoreDebuff tests on agent debuff types from older saves.
        /// </summary>
        private int GetAgentDebuffObsolteteMask()
        {
            return 0x3000000;
        }
        
        public Debuff<T> RestoreDebuff<T>(DebuffSaveData debuffSaveData) where T: Enum
        {
            DebuffContext context = GetContextFromType<T>();
            if(context == DebuffContext.Invalid)
                return null;
            
            int debuffType = debuffSaveData.debuffType;
            
            Debuff<T> debuff = null;

            // For saves older than the version passed to IsLoadedVersionBefore, any agent entry
            // whose type has one of the mask bits is dropped by returning null, and
            // DebuffModule.LoadSaveData skips nulls.
            if (LoadingManager.instance.IsLoadedVersionBefore(0, 20, 0))
            {
                if (context == DebuffContext.Agent)
                {
                    if ((debuffType & GetAgentDebuffObsolteteMask()) != 0)
                    {
                        return null;
                    }
                }
            }

            if (debuffAssetDictionary.TryGetValue(context, out var dict))
            {
                if (dict.TryGetValue(debuffType, out DebuffDefinition debuffDefinition))
                {
                    debuff = debuffDefinition.CreateDebuff<T>();
                    // LoadSaveData is an iterator, so nothing runs until MoveNext. One call runs
                    // it through to its yield break and applies the saved fields at once.
                    debuff.LoadSaveData(debuffSaveData).MoveNext();
                }
            }

            return debuff;
        } 

        public HealthConditionDebuffDefinition GetHealthConditionDebuffDefinition(AgentHealthConditionDebuffType debuff)
        {
            // The cast throws if the asset stored for that value is not a
            // HealthConditionDebuffDefinition.
            return (HealthConditionDebuffDefinition) debuffAssetDictionary[DebuffContext.AgentHealthCondition][(int) debuff];
        }
        public DebuffDefinition GetAgentDebuffDefinition(AgentDebuffType debuff)
        {
            return debuffAssetDictionary[DebuffContext.Agent][(int) debuff];
        }
        public DebuffDefinition GetOrganizationDebuffDefinition(FamilyDebuffType debuff)
        {
            return debuffAssetDictionary[DebuffContext.Family][(int) debuff];
        }
        public DebuffDefinition GetSettlementDebuffDefinition(SettlementDebuffType debuff)
        {
            return debuffAssetDictionary[DebuffContext.Settlement][(int) debuff];
        }
        public DebuffDefinition GetAnimalDebuffDefinition(AnimalDebuffType debuff)
        {
            return debuffAssetDictionary[DebuffContext.Animal][(int) debuff];
        }

        public uint GetDebuffLengthInMinutes<T>(T debuffType)
        {
            DebuffContext context = GetContextFromType<T>();
            if(context == DebuffContext.Invalid)
                return 0;
            // Uses GetDurationInMinutes, so Infinite gives uint.MaxValue and random durations are
            // rolled again on each call.
            return debuffAssetDictionary[context][(int)(object) debuffType].GetDurationInMinutes();
        }
    }
}
