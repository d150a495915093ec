/*
 * Removal of unowned structures, which sets its own NPC_removedUnownedStructure goal state.
 * Non-labourers of the demesne get -1, and others get the base priority, raised by one when they
 * hold a reservation.
 */
using UnityEngine;

public class GRemoveUnownedStructure : GRemoveStructure
{
    public GRemoveUnownedStructure(ActiveOrganization activeOrganization) : base(activeOrganization)
    {
        goalName = "GRemoveUnownedStructure";
        AddGoalState("NPC_removedUnownedStructure", true, true);
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne()))
            return -1;

        return AIGoalPriorities.basePriorities[goalName] + (reservedAgents.Contains(aiAgent) ? 1 : 0);
    }
}
