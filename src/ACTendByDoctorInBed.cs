/*
 * Tends a patient who lies in a bed: their own bed when they rest at home, otherwise a hospital
 * bed. As initiator, the patient builds an edge targeting the bed it occupies, partnered with the
 * first other nurse that passes the priority test. This happens only when organization stock
 * covers at least one tend. As cooperator, a nurse checks the patient's tendable count against its
 * own plus the organization's stock and carries the transaction on its edge. During execution the
 * patient waits for the nurse, faces the nurse's structure if it is not occupying anything, and
 * then tends using the nurse's reserved resources.
 */
using Debuffs;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ACTendByDoctorInBed : ACTendByDoctor
{
    public ACTendByDoctorInBed(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, HealthConditionType healthConditionType, ResourceCostTuple tendCost) : base(agent, sfxData, bonusEquipment, healthConditionType, tendCost)
    {
        // Planner goals needing this state can be satisfied by this activity.
        AddStateEffect("Agent_tendByDoctorInBed", true);
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        if (npc.RequiresTending())
        {
            // Home resters must already be in their own bed; everyone else must be in a hospital
            // bed. Otherwise no edge is made.
            if ((npc.ShouldRestToHealAndBeTendedAtHome() && npc.IsInOwnBed()) || (!npc.ShouldRestToHealAndBeTendedAtHome() && npc.IsInHospitalBed()))
            {
                int maxRequired = MaxRequiresTending(this.AIAgent);
                if (maxRequired == 0)
                {
                    return null;
                }

                ActiveOrganization activeClergyFamily = ClergyManager.instance.GetActiveClergyFamily();
                List<ResourceCostTuple> transaction;
                // The transaction is only a feasibility check here; the initiator's edge carries
                // no cost, which sits on the cooperator's edge instead.
                if (!TryCreateTendingCost(null, activeClergyFamily.GetOrganizationInanimateCollection().GetInventory(), maxRequired, out transaction))
                {
                    return null;
                }

                IEnumerable<ActiveNPC> suitableMembers = activeClergyFamily.GetActiveMembersInAllWorkGroupsWithName(WorkGroupName.Nurses);
                foreach (ActiveNPC member in suitableMembers)
                {
                    // Skips the patient itself when it is also a nurse, so it cannot partner with
                    // itself.
                    if(member == npc)
                    {
                        continue;
                    }
                    float priorityScore;
                    if (member.AIAgent.TestCooperativePriority(node.GetGoal(), this, out priorityScore, this.AIAgent))
                    {
                        // The edge target is the patient's occupied targetable, meaning the bed it
                        // lies in.
                        GOAPPlanner.GOAPEdge goapEdgeWithInitiatorAndPartner = new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, this.AIAgent.occupiedTargetable, member.AIAgent);
                        return goapEdgeWithInitiatorAndPartner;
                    }
                }
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        // Only agents assigned to Nurses can cooperate.
        if (npc.GetAssignedWorkGroupName() != WorkGroupName.Nurses)
        {
            return null;
        }

        // reservedByPartner is the patient, so its debuffs set how many tends are needed.
        int maxRequired = MaxRequiresTending(this.AIAgent.reservedByPartner);
        if (maxRequired == 0)
        {
            return null;
        }

        ActiveOrganization activeClergyFamily = npc.GetActiveOrganization();
        List<ResourceCostTuple> transaction;
        if(!TryCreateTendingCost(npc.GetInventory(), activeClergyFamily.GetOrganizationInanimateCollection().GetInventory(), maxRequired, out transaction))
        {
            return null;
        }

        GOAPPlanner.GOAPEdge goapEdgeWithCooperator = new GOAPPlanner.GOAPEdge(this, this.AIAgent, transaction, null, this.stateEffects, this.statePreconditions, node, this.weight);
        return goapEdgeWithCooperator;
    }

    /// <summary>
    /// Uses this agent's own step target when set. Otherwise it takes the target from the partner's
    /// step running an activity of the same full name: first the partner's current step, then a
    /// scan of its plan. It returns the location targetables at that target's access points as seen
    /// from this agent's position, or null when there are none.
    /// </summary>
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        IAITargetable target = this.AIAgent.CAPlanStep.executionTarget;
        if (target != null)
        {
            return new List<IAITargetable>() { target };
        }

        if (this.AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
        {
            target = this.AIAgent.reservedByPartner.CAPlanStep.executionTarget;
        }
        else
        {
            foreach (var step in this.AIAgent.reservedByPartner.CAPlan)
            {
                if (step.activity.GetActivityFullName().Equals(GetActivityFullName()))
                {
                    target = step.executionTarget;
                    break;
                }
            }
        }

        if (target != null)
        {
            List<AccessPoint> accessPoints = target.GetAccessPoints(this.AIAgent.GetPosInGrid(), this.AIAgent);
            List<IAITargetable> specifiedAccessPoints = new List<IAITargetable>();
            foreach (AccessPoint accessPoint in accessPoints)
            {
                specifiedAccessPoints.Add(WorldManager.instance.mapData[accessPoint.x, accessPoint.y].locationTargetable);
            }
            if(specifiedAccessPoints.Count != 0)
            {
                return specifiedAccessPoints;
            }
        }

        return null;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();
        // Aborts as unsuccessful when the partner never arrived, is gone, or execution was
        // interrupted.
        if (!partnerArrived || this.AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        Structure bedStructure = this.AIAgent.occupiedTargetable as Structure;
        // An agent whose occupied structure is not a bed leaves it. An agent left occupying
        // nothing turns toward the doctor's structure footprint.
        if (bedStructure == null || !(bedStructure.GetStructureBehavior() is StructureBehavior.BedBehavior))
        {
            this.AIAgent.LeaveTargetable();
        }
        if(this.AIAgent.occupiedTargetable == null)
        {
            Structure doctorLocation = this.AIAgent.reservedPartner.occupiedTargetable as Structure;

            if(doctorLocation != null)
            {
                ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
                npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>(doctorLocation.GetCollisionMask()));
            }
        }
        // The partner's reserved resources are read before the timed run; they set the tend
        // capacity afterward.
        Dictionary<ResourceName, int> tendConsumedFromDoctor = this.AIAgent.reservedPartner.GetReservedResources();
        yield return ExecuteForTimeWithPartner();
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            // Conditions are tended only after an uninterrupted run.
            TryTendHealthConditions(tendConsumedFromDoctor);
        }
        // Elapsed time is cleared on both success and interruption.
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
