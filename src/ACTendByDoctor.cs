/*
 * Base for cooperative tending, where a patient agent pairs with a member of the clergy family's
 * Nurses work groups and spends a resource per tend. Subclasses plan with three steps.
 * MaxRequiresTending counts the tendable debuffs. TryCreateTendingCost checks whether the
 * inventories cover at least one tend and sizes the transaction. TryTendHealthConditions then
 * tends the longest-untended debuffs of this activity's condition type, limited by what the
 * partner actually reserved. The execution cost comes from the current plan step's consumption.
 */
using Debuffs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Used by doctors to perform tending on NPCs/Animals.
/// </summary>
public abstract class ACTendByDoctor : AICooperativeActivity
{
    /// <summary>
    /// Condition type this activity tends. It also names the activity in the base constructor and
    /// filters debuffs in TryTendHealthConditions.
    /// </summary>
    protected HealthConditionType healthConditionType;
    /// <summary>
    /// first is the resource spent and second is the amount per single tend. second is used as a
    /// divisor, so it must not be zero.
    /// </summary>
    protected ResourceCostTuple tendCost;

    public ACTendByDoctor(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, HealthConditionType healthConditionType, ResourceCostTuple tendCost) : base(agent, sfxData, bonusEquipment, healthConditionType.ToString())
    {
        this.tendCost = tendCost;
        this.healthConditionType = healthConditionType;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Tending) + " " + LocalizationManager.GetDisplayName(healthConditionType);
    }

    /// <summary>
    /// This base accepts no targetable; subclasses that need a station override it.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Counts every debuff that can be tended at the current world time across all condition types,
    /// not only healthConditionType. Each debuff must be a DebuffWithHealthCondition, because the
    /// as-cast result is used without a null check.
    /// </summary>
    protected int MaxRequiresTending(AIAgent agentToCheck)
    {
        int total = 0;
        Dictionary<AgentHealthConditionDebuffType, List<Debuffs.Debuff<AgentHealthConditionDebuffType>>> healthConditionsDict = agentToCheck.GetHealthConditionModule().GetDebuffDict();
        uint gameTime = GameManager.instance.GetWorldTime();
        foreach (KeyValuePair<AgentHealthConditionDebuffType, List<Debuff<AgentHealthConditionDebuffType>>> healthCondition in healthConditionsDict)
        {
            foreach (var debuff in healthCondition.Value)
            {
                var healthConditionDebuff = debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>;
                if (healthConditionDebuff.CanBeTended(gameTime))
                {
                    total += 1;
                }
            }
        }

        return total;
    }

    protected bool TryCreateTendingCost(IInventoryView npcInventory, IInventoryView organizationInventory, int maxRequired, out List<ResourceCostTuple> transaction)
    {
        transaction = null;
        // Free stock is pooled from the organization inventory and, when given, the NPC's own
        // inventory. Initiators pass null, so only organization stock counts for them.
        int inventoryVolume = organizationInventory.GetFreeResourceAmount(tendCost.first);
        if (npcInventory != null)
        {
            inventoryVolume += npcInventory.GetFreeResourceAmount(tendCost.first);
        }

        // Integer division gives whole tends only; for example 7 free units at a cost of 3 gives
        // 2.
        int possibleWithCostF = inventoryVolume / tendCost.second;
        if (possibleWithCostF == 0)
        {
            return false;
        }
        // The amount recorded is the resource quantity for the tend count capped by maxRequired;
        // e.g. 2 possible tends against 5 required gives 2 tends' worth.
        transaction = new List<ResourceCostTuple>()
        {
            new ResourceCostTuple(tendCost.first, Mathf.Min(possibleWithCostF, maxRequired) * tendCost.second)
        };
        return true;
    }

    /// <summary>
    /// Takes the first Nurses member that passes the cooperative priority test for this agent's
    /// current goal. Outputs stay null and 0 when none does.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0.0f;
        IEnumerable<ActiveNPC> suitableMembers = ClergyManager.instance.GetActiveClergyFamily().GetActiveMembersInAllWorkGroupsWithName(WorkGroupName.Nurses);
        foreach (ActiveNPC member in suitableMembers)
        {
            float priorityScore;
            if (member.AIAgent.TestCooperativePriority(this.AIAgent.currentGoal, this, out priorityScore, this.AIAgent))
            {
                finalPriority = priorityScore;
                finalAgent = member.AIAgent;
                break;
            }
        }
    }

    protected void TryTendHealthConditions(Dictionary<ResourceName, int> tendConsumedFromDoctor)
    {
        // Tending happens only for the agent whose current step has a cooperative partner, and
        // only if some resources were consumed.
        if (this.AIAgent.CAPlanStep.cooperativePartner != null)
        {
            if (tendConsumedFromDoctor.Count != 0)
            {
                Dictionary<AgentHealthConditionDebuffType, List<Debuffs.Debuff<AgentHealthConditionDebuffType>>> debuffDict = this.AIAgent.GetHealthConditionModule().GetDebuffDict();
                List<DebuffWithHealthCondition<AgentHealthConditionDebuffType>> validDebuffs = new List<DebuffWithHealthCondition<AgentHealthConditionDebuffType>>();
                uint gameTime = GameManager.instance.GetWorldTime();
                foreach (KeyValuePair<AgentHealthConditionDebuffType, List<Debuff<AgentHealthConditionDebuffType>>> debuffs in debuffDict)
                {
                    foreach (var debuff in debuffs.Value)
                    {
                        var healthConditionDebuff = debuff as DebuffWithHealthCondition<AgentHealthConditionDebuffType>;
                        // Only debuffs of this activity's condition type that can be tended now
                        // are candidates.
                        if (healthConditionDebuff.GetHealthConditionType() == healthConditionType && healthConditionDebuff.CanBeTended(gameTime))
                        {
                            validDebuffs.Add(healthConditionDebuff);
                        }
                    }
                }
                // The comparison returns B's elapsed time minus A's, so debuffs untended the
                // longest come first. Elapsed time is an unsigned difference cast to int.
                validDebuffs.Sort(new Comparison<DebuffWithHealthCondition<AgentHealthConditionDebuffType>>((debuffA, debuffB) =>
                {
                    int debuffATimePassed = (int)(gameTime - debuffA.lastTendedTimestamp);
                    int debuffBTimePassed = (int)(gameTime - debuffB.lastTendedTimestamp);
                    return debuffBTimePassed - debuffATimePassed;
                }));

                // If the tend resource is absent from the consumed amounts, nothing is tended.
                if (tendConsumedFromDoctor.TryGetValue(tendCost.first, out int consumedTendResource))
                {
                    // For example, 5 units consumed at a cost of 2 gives 2 tends, further capped
                    // by the number of candidates.
                    int tendCapacity = consumedTendResource / tendCost.second;
                    tendCapacity = Mathf.Min(tendCapacity, validDebuffs.Count);
                    for (int i = 0; i < tendCapacity; ++i)
                    {
                        validDebuffs[i].Tend(gameTime);
                    }
                }
            }
        }
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // A missing or empty consumption yields null, meaning no cost is charged.
        if (this.AIAgent.CAPlanStep.consumption == null || this.AIAgent.CAPlanStep.consumption.Count == 0)
        {
            return null;
        }
        else
        {
            return Utils.ToList(this.AIAgent.CAPlanStep.consumption);
        }
    }
}
