/*
 * Structure removal for labourers: non-labourers of the demesne get -1. Everyone else gets the
 * base priority plus one if they hold a reservation, so a base of 10 gives the reserving agent 11.
 */
using UnityEngine;

public class GRemoveStructureNormal : GRemoveStructure
{
    public GRemoveStructureNormal(ActiveOrganization activeOrganization) : base(activeOrganization)
    {
        goalName = "GRemoveStructureNormal";
        AddGoalState("NPC_removedStructure", true, true);
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne()))
            return -1;

        return AIGoalPriorities.basePriorities[goalName] + (reservedAgents.Contains(aiAgent) ? 1 : 0);
    }
}
