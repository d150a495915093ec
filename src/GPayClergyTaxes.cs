/*
 * Drives members of non-ruling organizations toward NPC_paidClergyTaxes while their organization
 * has clergy taxes to pay. Reservations are unlimited and only keep the priority alive for agents
 * already committed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPayClergyTaxes : AIGoal {
    /// <summary>
    /// The first resource flow target is always reported as Other.
    /// </summary>
    public override ResourceFlowTargetType firstResourceFlowTarget {
        get {
            return ResourceFlowTargetType.Other;
        }
    }

    private List<AIAgent> reservedNPCs = new List<AIAgent>();

    public GPayClergyTaxes(ActiveOrganization activeOrganization) : base(null, activeOrganization) {
        goalName = "GPayClergyTaxes";
        AddGoalState("NPC_paidClergyTaxes", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
        // Ruling organizations never pay. A reserved agent keeps the base priority even after
        // GetCurrentClergyTaxesToPay is empty: with zero taxes left, a reserved agent still scores
        // and an unreserved one gets -1.
        if (!activeOrganization.IsRulingOrganization() && (reservedNPCs.Contains(aiAgent) || activeOrganization.GetCurrentClergyTaxesToPay().Count > 0)) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }

    /// <summary>
    /// Any number of agents may reserve. Reserve does not check for duplicates, and FreeReservation
    /// removes one matching entry per call.
    /// </summary>
    public override bool CanReserve(AIAgent aiAgent) {
        return true;
    }

    public override void Reserve(AIAgent aiAgent) {
        reservedNPCs.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent) {
        reservedNPCs.Remove(aiAgent);
    }
}
