/*
 * Tracks one need of one agent as two numbers: a buffer value that drives mood and a deprivation
 * value that drives happiness. Gameplay code raises and lowers the buffer, and
 * UpdateNeedDeprevation moves deprivation up while the buffer sits at full and down otherwise.
 * Both values are turned into impacts either through the definition's shared curve or through its
 * linear added-value multipliers. Most mutators clamp to 0..1, while SetValue, SetNeedDeprevation
 * and loading store values as given. The PlayerReputation need is special-cased: reading its
 * impact recomputes it from organization and ruler reputation, and deprivation updates skip it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;

namespace Needs
{
    /// <summary>
    /// Snapshot written by Serialize. needName holds the AgentNeedName enum cast to int, so
    /// AgentNeedFactory can cast it back to find the definition when a save is loaded.
    /// </summary>
    [Serializable]
    public class AgentNeedSaveData : ISerializableItem
    {
        public int needName;
        public float needBufferValue;
        public float needDeprivationValue;
        public bool active;
    }

    public class AgentNeed : ISerializable
    {
        /// <summary>
        /// Shared asset that can back many needs, because the factory hands out the same definition
        /// for every agent. It is only read here.
        /// </summary>
        private AgentNeedDefinition agentNeedDefinition;
        float needBufferValue;
        float needDeprivationValue;
        /// <summary>
        /// New needs start active; only ToggleActive and loading change this flag.
        /// </summary>
        private bool active = true;
        /// <summary>
        /// Owning agent, used only by the PlayerReputation calculation to reach its organization.
        /// </summary>
        AIAgent agent;

        public AgentNeed(AgentNeedDefinition agentNeedDefinition, AIAgent agent)
        {
            this.agentNeedDefinition = agentNeedDefinition;
            this.agent = agent;
            // The starting buffer comes from MathUtils.RollFromMinMaxVector applied to the
            // definition's initialBufferValue vector. Deprivation keeps its default of 0.
            needBufferValue = MathUtils.RollFromMinMaxVector(agentNeedDefinition.initialBufferValue);
        }

        public ISerializableItem Serialize()
        {
            return new AgentNeedSaveData
            {
                needName = (int)agentNeedDefinition.needName,
                needBufferValue = needBufferValue,
                needDeprivationValue = needDeprivationValue,
                active = active
            };
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // Passing another save item type makes this cast throw. The need name is not read back
            // because the factory already chose the definition from it.
            var agentNeedSaveData = (AgentNeedSaveData)saveData;
            needBufferValue = agentNeedSaveData.needBufferValue;
            needDeprivationValue = agentNeedSaveData.needDeprivationValue;
            active = agentNeedSaveData.active;

            // NaN from a save is replaced by 0 because Mathf.Clamp01 passes NaN through, and later
            // arithmetic would otherwise stay NaN.
            if (float.IsNaN(needBufferValue))
            {
                needBufferValue = 0.0f;
            }

            if (float.IsNaN(needDeprivationValue))
            {
                needDeprivationValue = 0.0f;
            }

            // All loading happens before this single yield, which is why RestoreAgentNeed can
            // finish it with one MoveNext.
            yield break;
        }

        /// <summary>
        /// No binding or post-load work is needed, so both later phases finish immediately.
        /// </summary>
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        public IEnumerator AfterLoadingFinished()
        {
            yield break;
        }

        /// <summary>
        /// Sets the buffer directly with no clamping.
        /// </summary>
        public void SetValue(float value)
        {
            needBufferValue = value;
        }

        /// <summary>
        /// Subtracts and clamps, e.g. a buffer of 0.3 minus 0.5 gives 0.
        /// </summary>
        public void DecreaseNeed(float val)
        {
            needBufferValue -= val;
            needBufferValue = Mathf.Clamp01(needBufferValue);
        }

        public void IncreaseNeed(float val)
        {
            needBufferValue += val;
            needBufferValue = Mathf.Clamp01(needBufferValue);
        }

        /// <summary>
        /// Adds minutes divided by the moodBufferTime length, so a refill from 0 to 1 takes that
        /// many minutes. For example, 30 minutes against a 120-minute buffer time adds 0.25; the
        /// 1.0f factor forces float division.
        /// </summary>
        public void IncreaseNeedByMinutes(uint minutes)
        {
            needBufferValue += 1.0f * minutes / agentNeedDefinition.moodBufferTime.durationMinutes;
            needBufferValue = Mathf.Clamp01(needBufferValue);
        }

        /// <summary>
        /// Signed change: a positive value raises the buffer and a negative one lowers it, with the
        /// same clamp.
        /// </summary>
        public void ChangeNeed(float val)
        {
            needBufferValue += val;
            needBufferValue = Mathf.Clamp01(needBufferValue);
        }

        public float GetValue()
        {
            return needBufferValue;
        }

        public float GetDeprivationValue()
        {
            return needDeprivationValue;
        }

        public bool IsActive()
        {
            return active;
        }

        public void ToggleActive(bool val)
        {
            active = val;
        }

        public AgentNeedName GetName()
        {
            return agentNeedDefinition.needName;
        }

        /// <summary>
        /// For PlayerReputation the deprivation field is overwritten with the computed reputation
        /// value first, so GetDeprivationValue and saves see that value afterwards. The curve
        /// result is clamped to 0..1 whatever the curve's shape.
        /// </summary>
        public float GetHappinessImpact()
        {
            if (agentNeedDefinition.needName == AgentNeedName.PlayerReputation)
            {
                needDeprivationValue = GetRulerReputatationNeedValue();
            }
            return Mathf.Clamp01(agentNeedDefinition.moodAndHappinessImpactGraph.Evaluate(needDeprivationValue));
        }
        
        /// <summary>
        /// Linear alternative to the curve, e.g. deprivation 0.5 with happinessImpactAddedValue 10
        /// gives 5.
        /// </summary>
        public float GetHappinessImpactAdditive()
        {
            return Mathf.Clamp01(needDeprivationValue) * agentNeedDefinition.happinessImpactAddedValue;
        }
        
        /// <summary>
        /// Same linear form, applied to the buffer and moodImpactAddedValue.
        /// </summary>
        public float GetMoodImpactAdditive()
        {
            return Mathf.Clamp01(needBufferValue) * agentNeedDefinition.moodImpactAddedValue;
        }

        public void UpdateNeedDeprevation(uint minutesPassed, AIAgent aiAgent)
        {
            if (agentNeedDefinition.needName == AgentNeedName.PlayerReputation)
            {
                return;
            }
            
           
            
            // Per-minute rate is one full unit over happinessDeprivationTime, scaled by the
            // villager-sensitivity difficulty multiplier. For example, 600 minutes with multiplier
            // 1 gives about 0.00167 per minute, so 60 minutes moves deprivation by 0.1.
            var deprivationValue = 1.0f / agentNeedDefinition.happinessDeprivationTime.durationMinutes * 
                                   GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.VillagerSensitivity);

            // For FairPayment on an ActiveNPC, deprivation moves by the NPC's pay target distance
            // with its sign flipped, rather than by the buffer state. The buffer is then made to
            // mirror the deprivation value, clamped separately.
            if (agentNeedDefinition.needName == AgentNeedName.FairPayment && aiAgent.AIAgentType is ActiveNPC npc)
            {
                needDeprivationValue += -1.0f * deprivationValue * npc.GetDemesnePrivatePayTargetDistance() * minutesPassed;
                needBufferValue = needDeprivationValue;
                needBufferValue = Mathf.Clamp01(needBufferValue);
            }
            else if (Math.Abs(needBufferValue - 1.0f) < 0.001f)
            {
                // Reached only when the buffer is within 0.001 of 1; deprivation rises by rate
                // times minutes.
                needDeprivationValue += deprivationValue * minutesPassed;
            }
            else
            {
                // Any buffer below full makes deprivation fall at the same rate.
                needDeprivationValue -= deprivationValue * minutesPassed;
            }
            
            // Clamped after every branch so the 1.0 test below can match exactly at the cap.
            needDeprivationValue = Mathf.Clamp01(needDeprivationValue);

            // The salary debuff follows the clamped value. It is added once when deprivation
            // reaches 1, with HasDebuff preventing duplicates, and removed as soon as deprivation
            // drops below 1.
            if (agentNeedDefinition.needName == AgentNeedName.FairPayment && aiAgent.AIAgentType is ActiveNPC npcType)
            {
                if (Math.Abs(needDeprivationValue - 1.0f) < 0.001f)
                {
                    if (!npcType.worldNPC.debuffModule.HasDebuff(AgentDebuffType.UnhappyWithSalary))
                    {
                        npcType.worldNPC.debuffModule.AddDebuff(
                            DebuffManager.instance.CreateDebuff(AgentDebuffType.UnhappyWithSalary));
                    }
                }
                else
                {
                    npcType.worldNPC.debuffModule.RemovePresistentDebuff(AgentDebuffType.UnhappyWithSalary);
                }
            }
            
            
        }

        /// <summary>
        /// Uses the same curve as happiness but evaluates it at the buffer. For PlayerReputation
        /// the buffer is overwritten with the reputation value first.
        /// </summary>
        public float GetMoodImpact()
        {
            if (agentNeedDefinition.needName == AgentNeedName.PlayerReputation)
            {
                needBufferValue = GetRulerReputatationNeedValue();
            }
            return Mathf.Clamp01(agentNeedDefinition.moodAndHappinessImpactGraph.Evaluate(needBufferValue));
        }

        /// <summary>
        /// Each term is subtracted from 1, then weighted 0.75 for the family-ruler relationship and
        /// 0.25 for the player's ruler reputation. For example, relationship 0.8 and reputation 0.4
        /// give 0.75*0.2 + 0.25*0.6 = 0.3. With no active organization it returns 0.
        /// </summary>
        private float GetRulerReputatationNeedValue()
        {
            var reputationValue = 0.0f;
            if (agent.AIAgentType.GetActiveOrganization() != null)
            {
                reputationValue = 0.75f * (1.0f - agent.AIAgentType.GetActiveOrganization().worldOrganization
                    .GetFamilyRulerRelationshipNormalized()) + 0.25f * (1.0f -  PlayerManager.instance.GetRulerReputation(false));
            }

            return reputationValue;
        }

        public void SetNeedDeprevation(float value)
        {
            needDeprivationValue = value;
        }

        public float GetNeedDeprivationValue()
        {
            return needDeprivationValue;
        }

        public AgentNeedDefinition GetNeedDefinition()
        {
            return agentNeedDefinition;
        }
    }
}
