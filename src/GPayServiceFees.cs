/*
 * Drives one agent at a time toward NPC_paidServiceFees during the market's service-pay hours. The
 * reservation is checked first, so a reserved agent keeps the goal outside the hours and
 * regardless of the demesne flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPayServiceFees : AIGoal {
    private List<AIAgent> reservedNPCs = new List<AIAgent>();

    public GPayServiceFees(ActiveOrganization activeOrganization) : base(null, activeOrganization) {
        goalName = "GPayServiceFees";
        AddGoalState("NPC_paidServiceFees", true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Money);
        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent) {

        // This check comes before the exclusions below, so a reservation overrides them.
        if (reservedNPCs.Contains(aiAgent)) {
            return AIGoalPriorities.basePriorities[goalName];

        }

        if ((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne()) {
            return -1f;
        }

        // Hours form a half-open range. With a start of 8 and an end of 12, hour 11 qualifies and
        // hour 12 does not. The organization must also have at least one current service fee.
        uint hourOfDay = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        int servicePayStartHour = MarketManager.instance.marketData.servicePayStartHour;
        int servicePayEndHour = MarketManager.instance.marketData.servicePayEndHour;
        if (aiAgent.AIAgentType.GetActiveOrganization().GetCurrentServiceFees().Count > 0 && hourOfDay >= servicePayStartHour && hourOfDay < servicePayEndHour) {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

    public override void Reserve(AIAgent aiAgent) {
        reservedNPCs.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent) {
        reservedNPCs.Remove(aiAgent);
    }

    /// <summary>
    /// Only one payer may hold a reservation at a time.
    /// </summary>
    public override bool CanReserve(AIAgent aiAgent) {
        return reservedNPCs.Count == 0;
    }
}
