/*
 * Runs a cooperative blessing at an altar, after which the NPC who is not the minister gains the
 * Blessed debuff and the SoldiersEnchanted stat goes up by one. On the initiator side,
 * CalculateContextAsInitiator collects altars this agent has not reserved and whose inventory
 * holds the transaction's consumption. It takes the nearest one, and plans only if the minister's
 * agent accepts the cooperation. On the minister's side, CalculateContextAsCooperator finds the
 * blessing step in the initiator's plan and reuses that step's consumeTarget as its own target.
 * ExecuteActivitySteps waits for the partner and works alongside them for the computed time before
 * it applies the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPerformBlessing : AICooperativeActivity
{
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get => AIActivity.ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Other; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    public ACPerformBlessing(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ProductionRecipe recipe) : base(agent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_performBlessing", true);
        ProcessRecipe(recipe);

        // Every GOAPEdge built in this class is given this weight of 4 as its cost.
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // A targetable passes only if it is a Structure whose asset names it an Altar. Any other
        // targetable fails the pattern match.
        return targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.Altar;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;

        List<Structure> altars = ClergyManager.instance.GetAltars();
        List<IAITargetable> validTargets = new List<IAITargetable>();
        foreach (Structure altar in altars)
        {
            // An altar is skipped if IsOrHasPlannedReservers is true for this agent. It is also
            // skipped if its inventory lacks the free amounts listed in transaction.consumption.
            if (!altar.IsOrHasPlannedReservers(AIAgent) && altar.GetInventory().HasFreeAmountOfResources(transaction.consumption))
                validTargets.Add(altar);
        }

        // The list is sorted nearest first, so sortedTargets[0] below is the closest altar that
        // qualifies.
        List<IAITargetable> sortedTargets = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid(), 0f);

        if (sortedTargets.Count == 0)
            return null;

        // An agent that already carries the Blessed debuff gets no edge, so it cannot be blessed
        // again while the debuff lasts.
        if (representedActiveNPC.GetAgentDebuffModule().HasDebuff(Debuffs.AgentDebuffType.Blessed))
            return null;

        WorldNPC minister = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister);
        if (minister != null)
        {
            // The minister's agent must accept the cooperation, and the priority it reports is not
            // used. This edge carries null consumption and production, while the cooperator's edge
            // carries the transaction amounts.
            if (minister.HasActiveNPC() && minister.activeNPC.AIAgent.TestCooperativePriority(node.GetGoal(), this, out float priority, AIAgent))
                return new GOAPPlanner.GOAPEdge(this, sortedTargets[0], null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: minister.activeNPC.AIAgent);
        }
        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        WorldNPC minister = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister);
        // Only the agent that belongs to the minister's active NPC can cooperate, and
        // ReferenceEquals tests that it is the same object.
        if (minister == null || !ReferenceEquals(AIAgent.AIAgentType, minister.activeNPC))
            return null;

        ActivityPlanStep minsterPlanStep = null;
        // The initiator, which is the partner that reserved this agent, is searched for its
        // blessing step: first its current step, then its plan in order. The first match wins.
        if (AIAgent.reservedByPartner.CAPlanStep.activity is ACPerformBlessing)
            minsterPlanStep = AIAgent.reservedByPartner.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep activityPlanStep in AIAgent.reservedByPartner.CAPlan)
            {
                if (activityPlanStep.activity is ACPerformBlessing)
                {
                    minsterPlanStep = activityPlanStep;
                    break;
                }
            }
        }

        if (minsterPlanStep == null)
            return null;

        // The minister targets the same altar the initiator planned for, and this edge passes the
        // transaction's consumption and production.
        return new GOAPPlanner.GOAPEdge(this, minsterPlanStep.consumeTarget, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0f;

        WorldNPC minister = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister);
        if (minister != null && minister.HasActiveNPC() && minister.activeNPC.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float priority, AIAgent))
        {
            finalAgent = minister.activeNPC.AIAgent;
            finalPriority = priority;
        }
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // The current step's execution target is used first. The plan is searched only when that
        // target is null.
        IAITargetable target = AIAgent.CAPlanStep.executionTarget;
        if (target == null)
        {
            if (AIAgent.CAPlanStep.activity == this)
                target = AIAgent.CAPlanStep.executionTarget;
            else
            {
                // The first plan step whose activity is this instance supplies the target.
                foreach (ActivityPlanStep activityPlanStep in AIAgent.CAPlan)
                {
                    if (activityPlanStep.activity == this)
                    {
                        target = activityPlanStep.executionTarget;
                        break;
                    }
                }
            }
        }
        // When no target is found, the method returns null and not an empty list.
        if (target == null)
            return null;
        List<IAITargetable> targets = new List<IAITargetable>();
        targets.Add(target);
        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return WaitForPartner();
        // The blessing fails if the partner did not arrive, if the reservation was lost while
        // waiting, or if execution was interrupted.
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTimeWithPartner();
        if (!executionInterrupted)
            executedSuccessfuly = true;

        if (executedSuccessfuly)
        {
            // Only the initiator's step records a cooperative partner. The minister check also
            // keeps the minister from blessing itself.
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;
                if (representedActiveNPC.baseNPC.GetImportantPersonType() != ImportantPersonType.Minister)
                {
                    representedActiveNPC.GetAgentDebuffModule().AddDebuff(Debuffs.DebuffManager.instance.CreateDebuff(Debuffs.AgentDebuffType.Blessed));
                    Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.SoldiersEnchanted, 1);
                }
            }
            // The time counter is reset only after a successful run.
            ResetTimePassed();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// The cost is built from the current plan step's consumption, with one tuple for each
    /// resource, and the target argument is ignored.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> resourceCostTuples = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> consumption in AIAgent.CAPlanStep.consumption)
            resourceCostTuples.Add(new ResourceCostTuple(consumption.Key, consumption.Value));

        return resourceCostTuples;
    }
}
