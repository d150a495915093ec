/*
 * A caravan version of the store goal: the same single-holder reservation scheme, but aimed at
 * NPC_occupyStore and tied to the caravan family's selling state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GOccupyStoreCaravan : AIGoal {
    List<AIAgent> reservers = new List<AIAgent>();

    public GOccupyStoreCaravan(ActiveOrganization activeOrganization) : base(null, activeOrganization) {
        goalName = "GOccupyStoreCaravan";
        AddGoalState("NPC_occupyStore", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        // Only the current holder, if any, can score.
        if (reservers.Count > 0 && !reservers.Contains(aiAgent)) {
            return -1f;
        }

        ActiveOrganization activeOrganization = aiAgent.AIAgentType.GetActiveOrganization();
        // Both conditions are needed: a market open day and an organization in the Selling caravan
        // state. The value is read from the "GOccupyStore" entry, not from this goal's own name.
        if (MarketManager.instance.MarketIsOpenDay() && activeOrganization.caravanFamilyState == ActiveOrganization.CaravanFamilyState.Selling) {
            return AIGoalPriorities.basePriorities["GOccupyStore"];
        }
        else {
            return -1f;
        }
    }

    /// <summary>
    /// At most one holder at a time; Reserve does not check this itself.
    /// </summary>
    public override bool CanReserve(AIAgent aiAgent) {
        return reservers.Count == 0;
    }

    public override void Reserve(AIAgent aiAgent) {
        reservers.Add(aiAgent);
    }
    public override void FreeReservation(AIAgent aiAgent) {
        reservers.Remove(aiAgent);
    }
}
