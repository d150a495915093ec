/*
 * Plans and runs a cooperative step in which an NPC hands a child over to the adoption target of
 * its world organization, then confirms the adoption. As initiator it offers a planner edge only
 * when the organization has an adoption target with a partner and that target's agent accepts
 * cooperation for the goal. FindPartnerAsInitiator repeats the same test against the current goal
 * and reports the partner's priority. ExecuteActivitySteps waits for the reserved partner, turns
 * to face them and runs the timed part together. On success it asks NPCManager to confirm the
 * adoption and clears the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;
using static AIAgent;
using ZoneBehaviors;

public class ACHandOverChild : AICooperativeActivity
{
    public ACHandOverChild(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
    {
        AddStateEffect("NPC_handOverChild", true, true);
    
        // Weight 4 is the cost put on every GOAPEdge built here, and baseExecutionTime feeds
        // CalculateTargetTime when execution starts.
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 1800;
    }

    /// <summary>
    /// No targetable passes validation for this activity; its locations come from
    /// GetValidTargetsInCooperation.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override GOAPEdge CalculateContextAsInitiator(GOAPNode node)
    {
        // The agent's type must be an ActiveNPC, since the result of the cast is used without a
        // null check.
        WorldOrganization worldOrganization = (AIAgent.AIAgentType as ActiveNPC).GetWorldOrganization();
       
        if (worldOrganization.adoptionTargetNPC != null && worldOrganization.adoptionTargetNPC.GetPartner() != null)
        {
            // The priority output is discarded here: planning only needs to know whether the
            // adoption target will cooperate on this goal.
            if (worldOrganization.adoptionTargetNPC.AIAgent.TestCooperativePriority(node.GetGoal(), this, out _, AIAgent))
            {
                return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }
        return null;
    }

    public override GOAPEdge CalculateContextAsCooperator(GOAPNode node)
    {
        // The cooperator side builds its edge with the same effects and weight and runs no checks
        // of its own.
        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        WorldOrganization worldOrganization = (AIAgent.AIAgentType as ActiveNPC).GetWorldOrganization();

        if (worldOrganization.adoptionTargetNPC != null && worldOrganization.adoptionTargetNPC.GetPartner() != null)
        {
            // Unlike planning, this uses the agent's current goal and keeps the partner's priority
            // for the caller.
            if (worldOrganization.adoptionTargetNPC.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out var partnerGoalPriority, AIAgent))
            {
                finalAgent = worldOrganization.adoptionTargetNPC.AIAgent;
                finalPriority = partnerGoalPriority;
                return;
            }
        }
        // When there is no usable target or it refuses, the outputs are a null agent and priority
        // 0.
        finalAgent = null;
        finalPriority = 0;
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        // In an Adoption organization the candidate tiles surround the reserved partner's position
        // and are sorted by distance from this agent; otherwise the only candidate is the agent's
        // own tile.
        if ((AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().GetOrganizationType() == OrganizationType.Adoption)
        {
            Vector3Int parentPos = AIAgent.reservedPartner.GetPosInGrid();
            return AIActivity.SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(parentPos), AIAgent.GetPosInGrid());
        }
        else
        {
            Vector3Int activityPos = AIAgent.GetPosInGrid();
            List<IAITargetable> locations = new List<IAITargetable>();
            locations.Add(WorldManager.instance.mapData[activityPos.x, activityPos.y].locationTargetable);
            return locations;
        }
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        AIAgent.LeaveTargetable();
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();
        // The step fails if the partner never arrived, the reservation was dropped or execution
        // was interrupted while waiting.
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }
        ActiveNPC curActiveNPC = AIAgent.AIAgentType as ActiveNPC;
        // Turns the idle NPC toward the partner's grid position before the shared timed part.
        curActiveNPC.RotateToPositionIdle(curActiveNPC.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });

        yield return ExecuteForTimeWithPartner(true);
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }
        if (executedSuccessfuly)
        {
            ActiveOrganization curActiveOrganization = curActiveNPC.GetActiveOrganization();
            WorldOrganization curWorldOrganization = curActiveNPC.GetWorldOrganization();
            // The target and its partner are checked again, because either could have been cleared
            // during the wait.
            if (curWorldOrganization.adoptionTargetNPC != null &&  curWorldOrganization.adoptionTargetNPC.GetPartner() != null)
            {
                NPCManager.instance.ConfirmAdoption(curActiveOrganization, curWorldOrganization.adoptionTargetNPC, curWorldOrganization.adoptionTargetNPC.GetPartner());
                // Clearing the target means a later run of this activity cannot confirm the same
                // adoption again.
                curWorldOrganization.adoptionTargetNPC = null;
            }
        }
        // Resets the elapsed time after both success and failure, but not after the early exit
        // above.
        ResetTimePassed();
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
