/*
 * Drives members of non-ruling organizations toward NPC_paidTaxes while their organization has
 * taxes due. Any number of agents may reserve, and a reservation keeps an agent's priority once
 * the due list runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPayTaxes : AIGoal {
    /// <summary>
    /// The first resource flow target is reported as Other, never as a specific target type.
    /// </summary>
    public override ResourceFlowTargetType firstResourceFlowTarget {
        get {
            return ResourceFlowTargetType.Other;
        }
    }

    private List<AIAgent> reservedNPCs = new List<AIAgent>();

    public GPayTaxes(ActiveOrganization activeOrganization) : base(null, activeOrganization) {
        goalName = "GPayTaxes";
        AddGoalState("NPC_paidTaxes", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
        // Checked in this order: a ruling organization always gets -1; otherwise a reservation or
        // a non-empty GetCurrentTaxesToPay list is enough for the base priority.
        if (!activeOrganization.IsRulingOrganization() && (reservedNPCs.Contains(aiAgent) || activeOrganization.GetCurrentTaxesToPay().Count > 0)) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

    public override void BeginExecution() { }
    public override void EndExecution() { }

    /// <summary>
    /// Always true, so reserving is never refused; each Reserve call adds one entry.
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
