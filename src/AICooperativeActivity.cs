/*
 * Base for activities that two agents carry out together, one as initiator and one as cooperator.
 * During planning, the sealed TryCalculateContext and TryGetValidTargets pick the agent's role
 * from reservedByPartner and route to the abstract role-specific methods. The ACReservePartner
 * activity is where the pairing happens: the initiator finds a partner, reserves it and interrupts
 * its plan, and the cooperator reserves the initiator back. At execution time, WaitForPartner and
 * ExecuteForTimeWithPartner keep the two agents in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;

public abstract class AICooperativeActivity : AIActivity
{
    /// <summary>
    /// Set by WaitForPartner so that the caller can tell whether the partner arrived or execution
    /// was interrupted first.
    /// </summary>
    protected bool partnerArrived;

    public AICooperativeActivity(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix = "") : base(agent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
    }

    protected sealed override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Nobody has reserved this agent, so it plans as the initiator.
        if (this.AIAgent.reservedByPartner == null)
        {
            return CalculateContextAsInitiator(node);
        }
        else
        {
            // The agent acts as cooperator only while the reserving agent is on its
            // ACReservePartner step and pursues a goal with the same name as the node's goal. In
            // every other case it returns null and offers no edge.
            if (this.AIAgent.reservedByPartner.CAPlanStep != null && this.AIAgent.reservedByPartner.currentGoal != null
                && this.AIAgent.reservedByPartner.CAPlanStep.activity is ACReservePartner
                && this.AIAgent.reservedByPartner.currentGoal.GetGoalName().Equals(node.GetGoal().GetGoalName()))
            {
                return CalculateContextAsCooperator(node);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Called only from TryGetValidTargets on the ACReservePartner path. A null finalAgent means no
    /// partner was found, and planning then gets null targets.
    /// </summary>
    public abstract void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority);

    protected sealed override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Only ACReservePartner performs the reservation. Every other cooperative activity needs
        // both links, reservedPartner and reservedByPartner, to be set already, or it returns
        // null.
        if (this is ACReservePartner)
        {
            if (this.AIAgent.reservedByPartner == null)
            {
                AIAgent foundAgent;
                float finalPriority;
                FindPartnerAsInitiator(out foundAgent, out finalPriority);

                if (foundAgent == null)
                {
                    return null;
                }

                // The found agent is reserved with the computed priority, then its plan is
                // interrupted so that its next planning pass sees reservedByPartner set and takes
                // the cooperator branch of TryCalculateContext.
                foundAgent.ReserveAsPartner(this.AIAgent, finalPriority);

                foundAgent.InterruptCurrentPlan();
            }
            else if (this.AIAgent.reservedByPartner.CAPlanStep.activity is ACReservePartner)
            {
                // Cooperator side: it reserves the initiator back with priority 0, which completes
                // the two-way link.
                this.AIAgent.reservedByPartner.ReserveAsPartner(this.AIAgent, 0);
            }
            else
            {
                return null;
            }
        }
        else
        {
            if (this.AIAgent.reservedPartner == null || this.AIAgent.reservedByPartner == null)
            {
                return null;
            }
        }
        return GetValidTargetsInCooperation(targetProduction);
    }

    public abstract GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node);

    public abstract GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node);

    public abstract List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction);

    /// <summary>
    /// Finds this activity's plan step, checking the current step first and then the whole plan. It
    /// returns the step's preassigned cooperativePartner only if TestCooperativePriority accepts
    /// it. Otherwise the outputs stay null and 0.
    /// </summary>
    protected void FindPartnerAsInitiatorByPlanReservation(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0;

        ActivityPlanStep step = null;

        if (this.AIAgent.CAPlanStep.activity == this)
        {
            step = this.AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep candidate in this.AIAgent.CAPlan)
            {
                if (candidate.activity == this)
                {
                    step = candidate;
                    break;
                }
            }
        }

        if (step != null)
        {
            AIAgent candidate = step.cooperativePartner;

            if (candidate != null)
            {
                if (candidate.TestCooperativePriority(this.AIAgent.currentGoal, this, out finalPriority, this.AIAgent))
                {
                    finalAgent = candidate;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Expects reservedByPartner to be set. It returns true only when the partner's current step is
    /// an activity with the same full name and the partner already has a target.
    /// </summary>
    protected bool PartnerHasTargetOfSameActivity()
    {
        return this.AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(this.GetActivityFullName()) && this.AIAgent.reservedByPartner.GetCurrentActivityTarget() != null;
    }

    /// <summary>
    /// Checks the partner once per frame until it is executing an activity with this activity's
    /// full name, or until executionInterrupted becomes true.
    /// </summary>
    protected IEnumerator WaitForPartner()
    {
        while (true)
        {
            partnerArrived = false;

            while (!executionInterrupted)
            {
                if (AIAgent.reservedPartner != null && AIAgent.reservedPartner.IsExecutingActivity() && AIAgent.reservedPartner.GetCurrentActivityFullName().Equals(GetActivityFullName()))
                {
                    partnerArrived = true;
                    break;
                }
                yield return 0;
            }

            break;
        }
    }

    protected IEnumerator ExecuteForTimeWithPartner(bool showBar = true)
    {
        // prevent deadlocks => wait for partner to start if partner has lower priority
        if (this.AIAgent.AIAgentType.GetNumID() > this.AIAgent.reservedPartner.AIAgentType.GetNumID() && !this.AIAgent.reservedPartner.startedExecuteActivity)
        {
            yield return 0;
        }

        // This is the flag the partner's check above reads. It is cleared once ExecuteForTime
        // returns.
        AIAgent.startedExecuteActivity = true;

        yield return ExecuteForTime(targetTime, false, null, showBar);

        AIAgent.startedExecuteActivity = false;
    }
}
