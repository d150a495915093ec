/*
 * The closing step of a murder: when the criminal is returning, it walks them to their own bed, or
 * else to an inn bed, and marks the criminal act finished. Planning fixes that bed as the edge's
 * non-consumption execution target. Target lookup later reads the target back from the matching
 * plan step and checks that it is still one of the two beds.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;

public class ACWalkToBed : ACFleeCrimeScene {
    public ACWalkToBed(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : 
        base(aiAgent, sfxData, bonusEquipments) {
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        ActiveNPC agent = AIAgent.AIAgentType as ActiveNPC;
        CriminalActDefinition criminalAct = agent.GetCriminalAct();
        // All three conditions must hold: an act exists, it is Murder, and the agent's state is
        // Returning.
        if (criminalAct == null || agent.GetCriminalActState() != ActiveNPC.CriminalActState.Returning || criminalAct.criminalActName != CriminalActName.Murder) { return null; }


        // The NPC's own bed takes priority over an inn bed. With neither, no edge is offered.
        if (agent.GetBed() != null) {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects
                , preconditions: statePreconditions, parentNode: node, weight: weight,
                nonConsumptionExecutionTarget: agent.GetBed().GetStructure());
        } else if (agent.HasInnBed()) {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects
                , preconditions: statePreconditions, parentNode: node, weight: weight,
                nonConsumptionExecutionTarget: agent.GetInnBed().GetStructure());
        } else {
            return null;
        }

    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        // The plan step for this activity is looked up in the current step first, then in the rest
        // of the plan.
        ActivityPlanStep step = null;
        if (AIAgent.CAPlanStep.activity == this) {
            step = AIAgent.CAPlanStep;
        } else {
            foreach (ActivityPlanStep planStep in AIAgent.CAPlan) {
                if (planStep.activity == this) {
                    step = planStep;
                    break;
                }
            }
        }

        if (step != null) {
            IAITargetable target = step.executionTarget;
            if (target != null && !target.Equals(null)) {
                ActiveNPC agent = AIAgent.AIAgentType as ActiveNPC;
                // The planned target must still be the agent's own bed or inn bed structure. If it
                // no longer matches either, for example after the bed changed, no target is
                // returned.
                if (target != agent.GetBed()?.GetStructure()) { 
                    if (target != agent.GetInnBed()?.GetStructure()) { return null; }
                }
                List<IAITargetable> validTargets =  new List<IAITargetable>();
                validTargets.Add(target);
                return validTargets;
            }
        }
        return null;
    }


    
    /// <summary>
    /// No timed work is done here: success is set and the criminal act state is moved to finished
    /// right away.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps() {
        executedSuccessfuly = true;
        (AIAgent.AIAgentType as ActiveNPC).SetCriminalActStateFinished();
        yield break;
    }
}
