/*
 * Picks up an animal corpse that belongs to the agent's organization and starts dragging it.
 * During planning it gathers every corpse in the organization's animalCorpsesDict, sorts them most
 * decayed first, and takes the first one that can be reserved and that this agent has not already
 * reserved. It filters further when the goal is GStoreAnimalCorpse. The chosen corpse goes on the
 * edge as its nonConsumptionExecutionTarget, while the agent itself is the edge's target. At run
 * time ownership is checked before and after the timed wait, then the corpse is removed from any
 * knackery and dragging begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPickupAnimalCorpse : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get => true; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    public ACPickupAnimalCorpse(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "")
    {
        // The planner gets an uncountable AnimalCorpse state effect, so goals that need a carried
        // corpse can chain this activity.
        AddUncountableResourceStateEffect(ResourceName.AnimalCorpse, true);
        weight = 3;
        baseExecutionTime = 500f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected by this check.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();

        Dictionary<AnimalName, List<Corpse>> collectedCorpsesDict = organization.animalCorpsesDict;
        List<Corpse> allCorpses = new List<Corpse>();
        foreach (KeyValuePair<AnimalName, List<Corpse>> dictPair in collectedCorpsesDict)
            allCorpses.AddRange(dictPair.Value);

        if (allCorpses.Count == 0)
            return null;

        // The comparator sorts in descending order of decay. For example, corpses at 0.2 and 0.7
        // decay sort as 0.7 first, and equal decays compare as 0.
        allCorpses.Sort((corpseA, corpseB) =>
        {
            float decayA = corpseA.GetDecayPercentage();
            float decayB = corpseB.GetDecayPercentage();
            if (decayA == decayB)
                return 0;
            return System.Math.Sign(decayB - decayA);
        });

        if  (node.GetGoal() is GStoreAnimalCorpse)
        {
            // This is true when the parent edge stores the corpse in a zone.
            bool goalIsInZone = node.parentEdge != null && node.parentEdge.activity is ACStoreAnimalCorpseInZone;
            foreach (Corpse corpse in allCorpses)
            {
                if (corpse.CanReserve() && !corpse.IsOrHasPlannedReservers(AIAgent))
                {
                    // A corpse outside any knackery is taken, unless the parent edge stores
                    // corpses in a zone and the corpse already lies in its correct zone. A corpse
                    // inside a knackery is taken only if that knackery's structure has no owning
                    // zone, no tenure, or a tenure owned by another organization.
                    if (corpse.GetKnackery() == null)
                    {
                        if (goalIsInZone && ACStoreAnimalCorpseInZone.IsInCorrectZone(corpse))
                            continue;
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, nonConsumptionExecutionTarget: corpse);
                    }
                    else if (corpse.GetKnackery().GetStructure().GetOwningZone() == null || corpse.GetKnackery().GetStructure().GetOwningZone().GetZoneTenure() == null || corpse.GetKnackery().GetStructure().GetOwningZone().GetZoneTenure().GetOwner() != organization)
                        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, nonConsumptionExecutionTarget: corpse);
                }
            }
            return null;
        }
        else
        {
            // For any other goal, the most decayed corpse that can be reserved and that this agent
            // has not reserved is taken.
            foreach (Corpse corpse in allCorpses)
            {
                if (corpse.CanReserve() && !corpse.IsOrHasPlannedReservers(AIAgent))
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, nonConsumptionExecutionTarget: corpse);
            }
            return null;
        }
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;
        if (AIAgent.CAPlanStep.activity == this)
            planStep = AIAgent.CAPlanStep;
        else
        {
            foreach (ActivityPlanStep activityPlanStep in AIAgent.CAPlan)
            {
                if (activityPlanStep.activity == this)
                {
                    planStep = activityPlanStep;
                    break;
                }
            }
        }
        if (planStep != null)
        {
            IAITargetable executionTarget = planStep.executionTarget;
            if (executionTarget != null && !executionTarget.Equals(null))
            {
                // The target is cast to Corpse without a check. A corpse now owned by another
                // organization yields null, so that step has no valid target.
                Corpse corpse = (Corpse)executionTarget;
                ActiveOrganization organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
                if (corpse.GetOwningActiveOrganization() != organization)
                    return null;
                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(executionTarget);
                return targets;
            }
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        IAITargetable target = activityExecutionTarget;
        // If the execution target is not a Corpse, the run fails at once.
        if (!(target is Corpse))
        {
            executedSuccessfuly = false;
            yield break;
        }
        Corpse corpse = target as Corpse;
        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization family = representedActiveNPC.GetActiveOrganization();
        if (corpse.GetOwningActiveOrganization() != family)
        {
            executedSuccessfuly = false;
            yield break;
        }

        float executionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTime);
        if (executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Ownership is checked again after the wait because the corpse may have changed hands
        // during it.
        if (corpse.GetOwningActiveOrganization() != family)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The corpse is removed from its knackery before the dragged test, so a corpse that is
        // already being dragged is still removed from it.
        StructureBehavior.KnackeryBehavior knackery = corpse.GetKnackery();
        if (knackery != null)
            knackery.RemoveCorpse(corpse);

        if (corpse.dragged)
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (corpse != null)
        {
            // The run succeeds exactly when StartDraggingObject reports that dragging began.
            if (AIAgent.StartDraggingObject(corpse))
                executedSuccessfuly = true;
            else
                executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
