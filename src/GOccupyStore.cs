/*
 * Drives one agent at a time toward NPC_emptiedOccupiedStore on market open days. CanReserve
 * allows a reservation only while reservers is empty, and CalculatePriority shuts out everyone but
 * the holder until FreeReservation clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GOccupyStore : AIGoal {
    List<AIAgent> reservers = new List<AIAgent>();

    public GOccupyStore(ActiveOrganization activeOrganization) : base(null, activeOrganization) {
        goalName = "GOccupyStore";
        AddGoalState("NPC_emptiedOccupiedStore", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Trading);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent) {
        // While someone holds the goal, every other agent gets -1, so the holder keeps it
        // uncontested.
        if (reservers.Count > 0 && !reservers.Contains(aiAgent)) {
            return -1f;
        }

        // NPCs flagged IsNonLabourerOfDemesne are excluded even without a reservation.
        if ((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne()) {
            return -1L;
        }

        long utility = -1;
        if (MarketManager.instance.MarketIsOpenDay()) {
            utility = AIGoalPriorities.basePriorities[goalName];
        }
        else {
            utility = -1L;
        }
        return utility;
    }

    /// <summary>
    /// A second agent is refused until the first is freed.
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
