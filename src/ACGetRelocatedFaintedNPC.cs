/*
 * Planner step for a fainted agent: it reaches NPC_relocatedFainted from NPC_faintedPickedUp and
 * moves no resources. An edge is offered only while the agent is fainted. It also needs one of two
 * cases: the agent has a bed it is not lying in, or it must rest to heal away from home and some
 * hospital bed has no reservers for it. In every other case the method returns null, so the
 * planner cannot use this step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACGetRelocatedFaintedNPC : ACGetRelocatedNPC {
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACGetRelocatedFaintedNPC(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) :
        base(aiAgent, sfxData, bonusEquipment) {
        AddStateEffect("NPC_relocatedFainted");
        AddStatePrecondition("NPC_faintedPickedUp");
        //state preconditions and effects
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {

        if (!AIAgent.isFainted) {
            return null;
        }

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        if (activeNPC.GetBed() != null && !activeNPC.IsInOwnBed()) {
            return new GOAPPlanner.GOAPEdge(activity: this,
                    consumptionTarget: AIAgent,
                    consumption: null,
                    production: null,
                    effects: stateEffects,
                    preconditions: statePreconditions,
                    parentNode: node,
                    weight: weight);
        } else if (activeNPC.ShouldRestToHeal() && !activeNPC.ShouldRestToHealAndBeTendedAtHome()) {
            var hospitalBeds = ClergyManager.instance.GetHospitalBeds();
            // This only checks that one suitable hospital bed exists; no bed is reserved or
            // remembered here.
            foreach (Structure hospitalBed in hospitalBeds) {
                if (!hospitalBed.IsOrHasPlannedReservers(AIAgent)) {
                    return new GOAPPlanner.GOAPEdge(activity: this,
                    consumptionTarget: AIAgent,
                    consumption: null,
                    production: null,
                    effects: stateEffects,
                    preconditions: statePreconditions,
                    parentNode: node,
                    weight: weight);
                    //must go to a hospital
                }
            }
        }

        return null;
    }
}
