/*
 * Goal for scaring away a wild herd that only one reservation can hold at a time. While any agent
 * holds it, every other agent gets -1. Agents that pass that check still get -1 when they are not
 * labourers, stablehands or military of the demesne, and otherwise they get the base priority.
 */
using System.Collections.Generic;
using UnityEngine;


public class GScareAwayHerd : AIGoal
{

    public GScareAwayHerd(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GScareAwayHerd";

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TameAnimal);

        priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("Agent_scareWildAnimal", true, true);
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;

        if (reservingAgents.Count > 0 && !reservingAgents.Contains(aiAgent))
            return -1;

        if (npc.worldNPC.IsNonLabourerOrStablehandOrMilitaryOfDemesne())
            return -1;

        return AIGoalPriorities.basePriorities[goalName];
    }

    /// <summary>
    /// Reservation list; CanReserve allows a new reservation only while the list is empty.
    /// </summary>
    List<AIAgent> reservingAgents = new List<AIAgent>();
    public override bool CanReserve(AIAgent aiAgent)
    {
        return reservingAgents.Count == 0;
    }
    public override void Reserve(AIAgent aiAgent)
    {
        reservingAgents.Add(aiAgent);
    }
    public override void FreeReservation(AIAgent aiAgent)
    {
        reservingAgents.Remove(aiAgent);
    }
}
