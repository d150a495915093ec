/*
 * Lets an agent carry a fainted partner to a bed. Planning offers the NPC_relocatedFainted step
 * only when the agent is not fainted itself and the partner in reservedByPartner is an ActiveNPC
 * with somewhere to go; target choice and execution read reservedPartner instead. The destination
 * is the partner's own bed, unless the partner must rest to heal away from home; then the nearest
 * unreserved hospital bed is preferred. Execution checks the bed is allowed before and after the
 * wait, then places the partner into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACRelocateFaintedNPC : AIActivity {
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    public override bool ActivityIsPenalisable { get { return false; } }

    public ACRelocateFaintedNPC(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) :
        base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_relocatedFainted");
        AddStatePrecondition("NPC_faintedPickedUp");
        //state preconditions and effects
        weight = 4;
        requiresProfession = false;
        // A base time of 0 is still passed through CalculateTargetTime before the wait.
        baseExecutionTime = 0;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false; //no targetable reservations are done here
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {

        if (AIAgent.isFainted || AIAgent.reservedByPartner == null) {
            return null;
        }
        ActiveNPC activeNPC = AIAgent.reservedByPartner.AIAgentType as ActiveNPC;

        if (activeNPC == null) {
            return null; //other agent not an active npc
        }
        IAITargetable consumptionTarget = null; //the caller has to free the occupyspace


        // The own bed is used when no healing rest is needed or the rest happens at home, and only
        // if the partner is not already in it.
        if (!activeNPC.ShouldRestToHeal() || activeNPC.ShouldRestToHealAndBeTendedAtHome()) {
            if (activeNPC.GetBed() != null && !activeNPC.IsInOwnBed()) {
                consumptionTarget = activeNPC.GetBed().GetStructure();
            }
        } else {
            Vector3Int agentPosInGrid = AIAgent.GetPosInGrid();
            List<IAITargetable> sortedHospitalBeds = SortTargetsByDistance(new List<IAITargetable>(ClergyManager.instance.GetHospitalBeds()), agentPosInGrid);
            IAITargetable freeBed = null;
            // The first free bed in the sorted list is kept, so the nearest free hospital bed is
            // chosen.
            foreach (var hospitalBed in sortedHospitalBeds) {
                if (!hospitalBed.IsOrHasPlannedReservers(AIAgent)) {
                    freeBed = hospitalBed;
                    break;
                }
            }

            // A hospital bed is used only if the partner is not already in one and a free one
            // exists; otherwise the own bed is the fallback. Example: a partner already lying in a
            // hospital bed who owns a bed elsewhere is sent to that bed.
            if (!activeNPC.IsInHospitalBed() && freeBed != null) {
                consumptionTarget = freeBed;
            } else {
                if (activeNPC.GetBed() != null && !activeNPC.IsInOwnBed()) {
                    consumptionTarget = activeNPC.GetBed().GetStructure();
                }
            }
        }

        if (consumptionTarget != null) {
            // The destination only decides whether an edge exists; the edge itself names the agent
            // as consumption target and reserves no bed.
            return new GOAPPlanner.GOAPEdge(activity: this,
                    consumptionTarget: AIAgent,
                    consumption: null,
                    production: null,
                    effects: stateEffects,
                    preconditions: statePreconditions,
                    parentNode: node,
                    weight: weight);
        }

        return null;
    }

    /// <summary>
    /// Repeats the planning choice for reservedPartner and returns the destination as a one-item
    /// list, or null when there is no partner or no destination.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        if (AIAgent.reservedPartner == null) {
            return null;
        }
        IAITargetable actualTarget = null;

        ActiveNPC otherNPC = AIAgent.reservedPartner.AIAgentType as ActiveNPC;
        
        if (!otherNPC.ShouldRestToHeal() || otherNPC.ShouldRestToHealAndBeTendedAtHome()) {
            if (otherNPC.GetBed() != null && !otherNPC.IsInOwnBed()) {
                actualTarget = otherNPC.GetBed().GetStructure();
            }
        } else {
            Vector3Int agentPosInGrid = AIAgent.GetPosInGrid();
            List<IAITargetable> sortedHospitalBeds = SortTargetsByDistance(new List<IAITargetable>(ClergyManager.instance.GetHospitalBeds()), agentPosInGrid);
            IAITargetable freeBed = null;
            foreach (var hospitalBed in sortedHospitalBeds) {
                if (!hospitalBed.IsOrHasPlannedReservers(AIAgent)) {
                    freeBed = hospitalBed;
                    break;
                }
            }

            if (!otherNPC.IsInHospitalBed() && freeBed != null) {
                actualTarget = freeBed;
            } else {
                if (otherNPC.GetBed() != null && !otherNPC.IsInOwnBed()) {
                    actualTarget = otherNPC.GetBed().GetStructure();
                }
            }
        }

        if (actualTarget != null) {
            List<IAITargetable> validTargets = new List<IAITargetable>();
            validTargets.Add(actualTarget);

            return validTargets;
        }
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps() {
        if (AIAgent.reservedPartner == null) {
            executedSuccessfuly = false;
            yield break;
        }
        
        ActiveNPC otherNPC = AIAgent.reservedPartner.AIAgentType as ActiveNPC;
        // The bed is checked before the wait and again after it, since it can stop being allowed
        // meanwhile; each failure resets the elapsed time.
        if (!otherNPC.IsAllowedBedForHealing(activityExecutionTarget)) {
            executedSuccessfuly = false;
            ResetTimePassed();
            yield break;
        }
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);
        if (!executionInterrupted) {
            executedSuccessfuly = true;
        }
        
        if (!otherNPC.IsAllowedBedForHealing(activityExecutionTarget)) {
            executedSuccessfuly = false;
            ResetTimePassed();
            yield break;
        }

        //The fainted NPC was moved here
        if (executedSuccessfuly && AIAgent.reservedPartner != null) {

            ActiveNPC activeNPC = AIAgent.reservedPartner.AIAgentType as ActiveNPC;
            // The Equals(null) test also rejects targets that report themselves equal to null
            // while the reference is still set.
            if (activityExecutionTarget != null && !activityExecutionTarget.Equals(null)) {
                Structure structure = activityExecutionTarget as Structure;
                if (structure != null) {
                    StructureBehavior.BedBehavior bedBehavior = structure.GetStructureBehavior() as StructureBehavior.BedBehavior;
                    // With no free occupy space the partner is not moved, though
                    // executedSuccessfuly stays true.
                    if (bedBehavior != null && bedBehavior.GetFreeAmountOfAvailableOccupySpace() > 0) {
                        AIAgent.StopDraggingObject();
                        // The partner is put on the carrier's grid cell and leaves its old spot
                        // before occupying the bed.
                        activeNPC.AIAgent.SetPositionByGrid(AIAgent.GetPosInGrid());
                        activeNPC.AIAgent.LeaveTargetable();
                        activeNPC.AIAgent.OccupyTargetable(activityExecutionTarget);
                    }
                }
            }
        }
        
        // Elapsed time is reset on every path that reaches the end.
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }
}
