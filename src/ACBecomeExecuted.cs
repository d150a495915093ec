/*
 * Lets an NPC be executed: the planner gets an edge only when the NPC is scheduled for execution
 * today and already occupies a structure whose ExecutionDisplayBehavior reports it ready. The
 * target then comes from this activity's own step in the agent's plan, not from a generic search.
 * Once running, the activity simply idles until it is interrupted and then reports success, so it
 * ends only from outside.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using StructureBehavior;
using UnityEngine;

public class ACBecomeExecuted : AIActivity
{
    public ACBecomeExecuted(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_becomeExecuted", true, true);
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Rejects every targetable; the target reaches this activity through TryGetValidTargets,
        // which reads it from the plan step.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Assumes the agent type is an ActiveNPC; the cast result is used without a null check.
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        if (activeNPC.IsScheduledForExecutionToday())
        {
            IAITargetable occupiedTargetable = activeNPC.AIAgent.occupiedTargetable;
            Structure structure = occupiedTargetable as Structure;
            if (structure != null)
            {
                ExecutionDisplayBehavior behavior = structure.GetStructureBehavior() as ExecutionDisplayBehavior;
                if (behavior != null && behavior.IsReadyToBeExecuted(activeNPC))
                {
                    // The edge's target is the structure the NPC already occupies, so no movement
                    // or reservation is planned.
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, occupiedTargetable, null, null, null, null);
                }
            }
        }
            
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Finds this activity's step: the current step first, then the first matching step in the
        // plan list.
        ActivityPlanStep step = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            step = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep caPlanStep in AIAgent.CAPlan)
            {
                if (caPlanStep.activity == this)
                {
                    step = caPlanStep;
                    break;
                }
            }
        }

        if (step != null)
        {
            IAITargetable target = step.executionTarget;
            // The Equals(null) check also catches a Unity object that was destroyed but is still
            // referenced, which the plain null check misses.
            if (target != null && !target.Equals(null))
            {
                List<IAITargetable> list = new List<IAITargetable>();
                list.Add(target);
                return list;
            }
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Nothing here ends the wait except an interruption, and that interruption still counts as
        // a successful execution.
        while (!executionInterrupted)
        {
            yield return null;
        }

        executedSuccessfuly = true;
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
