/*
 * Tends a patient at a tending station in a hospital zone rather than in a bed. It applies only
 * when the patient needs tending, is not resting at home and is not in a hospital bed. As
 * initiator, the patient picks the nearest station for which IsOrHasPlannedReservers returns false
 * for it, plus the first other nurse that passes the priority test. Organization stock must cover
 * at least one tend. Cooperator checks match the in-bed variant. Execution waits for the nurse,
 * faces the nurse and then tends with the nurse's reserved resources.
 */
using Debuffs;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ACTendByDoctorWithStructure : ACTendByDoctor
{
    public ACTendByDoctorWithStructure(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, HealthConditionType healthConditionType, ResourceCostTuple tendCost) : base(agent, sfxData, bonusEquipment, healthConditionType, tendCost)
    {
        AddStateEffect("Agent_tendByDoctor", true);
    }

    /// <summary>
    /// Accepts a TendingStation structure only if its owning zone has hospital behavior; a station
    /// with no owning zone is rejected through the null-conditional.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.TendingStation)
        {
            return structure.GetOwningZone()?.GetZoneBehaviour() is ZoneBehaviors.HospitalBehavior;
        }
        return false;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        // Hospital-bed patients are handled by the in-bed activity, so they are excluded here.
        if (npc.RequiresTending() && !npc.ShouldRestToHealAndBeTendedAtHome() && !npc.IsInHospitalBed())
        {
            int maxRequired = MaxRequiresTending(this.AIAgent);
            if (maxRequired == 0)
            {
                return null;
            }

            ActiveOrganization activeClergyFamily = ClergyManager.instance.GetActiveClergyFamily();
            List<ResourceCostTuple> transaction;
            // This is a feasibility check only; the initiator edge carries no transaction.
            if (!TryCreateTendingCost(null, activeClergyFamily.GetOrganizationInanimateCollection().GetInventory(), maxRequired, out transaction))
            {
                return null;
            }

            // Stations are ordered nearest first from the agent's grid position.
            List<IAITargetable> tendingStations = AIActivity.SortTargetsByDistance(new List<IAITargetable>(ClergyManager.instance.GetTendingStations()), this.AIAgent.GetPosInGrid());
            IAITargetable target = null;
            foreach (var tendingStation in tendingStations)
            {
                if (!tendingStation.IsOrHasPlannedReservers(this.AIAgent))
                {
                    target = tendingStation;
                    break;
                }
            }
            // No edge is produced when every station is reserved or planned for.
            if (target == null)
            {
                return null;
            }

            IEnumerable<ActiveNPC> suitableMembers = activeClergyFamily.GetActiveMembersInAllWorkGroupsWithName(WorkGroupName.Nurses);
            foreach (ActiveNPC member in suitableMembers)
            {
                // Skips the patient itself if it is also a nurse.
                if (member == npc)
                {
                    continue;
                }
                float priorityScore;
                if (member.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priorityScore, this.AIAgent))
                {
                    // The edge carries the chosen station as target and the nurse as partner.
                    GOAPPlanner.GOAPEdge goapEdgeWithInitiatorAndPartner = new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, target, member.AIAgent);
                    return goapEdgeWithInitiatorAndPartner;
                }
            }
        }
        
        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        if (npc.GetAssignedWorkGroupName() != WorkGroupName.Nurses)
        {
            return null;
        }

        // reservedByPartner is the patient, whose tendable debuffs bound the transaction.
        int maxRequired = MaxRequiresTending(this.AIAgent.reservedByPartner);
        if (maxRequired == 0)
        {
            return null;
        }

        ActiveOrganization activeClergyFamily = npc.GetActiveOrganization();
        List<ResourceCostTuple> transaction;
        // The nurse's own inventory is pooled with organization stock.
        if(!TryCreateTendingCost(npc.GetInventory(), activeClergyFamily.GetOrganizationInanimateCollection().GetInventory(), maxRequired, out transaction))
        {
            return null;
        }

        GOAPPlanner.GOAPEdge goapEdgeWithCooperator = new GOAPPlanner.GOAPEdge(this, this.AIAgent, transaction, null, this.stateEffects, this.statePreconditions, node, this.weight);
        return goapEdgeWithCooperator;
    }

    /// <summary>
    /// Resolves the station from this agent's step, else from the partner's same-named current or
    /// planned step. It returns it as the single target, not as access points.
    /// </summary>
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        IAITargetable target = this.AIAgent.CAPlanStep.executionTarget;
        if (target == null)
        {
            if(this.AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
            {
                target = this.AIAgent.reservedByPartner.CAPlanStep.executionTarget;
            }
            else
            {
                foreach (var step in this.AIAgent.reservedByPartner.CAPlan)
                {
                    if(step.activity.GetActivityFullName().Equals(GetActivityFullName()))
                    {
                        target = step.executionTarget;
                        break;
                    }
                }
            }
        }

        if (target == null)
        {
            return null;
        }

        return new List<IAITargetable>() { target };
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();
        // Ends unsuccessfully if the partner is missing, did not arrive, or execution was
        // interrupted.
        if (!partnerArrived || this.AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        Vector3Int currentPos = npc.GetPosInGrid();
        // Faces the partner's grid cell during the tend.
        npc.RotateToPositionIdle(currentPos, new List<Vector3Int>() { this.AIAgent.reservedPartner.GetPosInGrid() });
        // Captured before the timed run to decide how many tends are paid for.
        Dictionary<ResourceName, int> tendConsumedFromDoctor = this.AIAgent.reservedPartner.GetReservedResources();
        yield return ExecuteForTimeWithPartner();
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            TryTendHealthConditions(tendConsumedFromDoctor);
        }
        ResetTimePassed();
    }

    /// <summary>
    /// Returns true, so the station's access points are reserved.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
