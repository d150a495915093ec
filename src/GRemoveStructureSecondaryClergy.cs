/*
 * Structure removal with no role filter: every agent gets the base priority for this goal, plus
 * one when it holds a reservation, which ranks it above agents without one.
 */
using UnityEngine;

public class GRemoveStructureSecondaryClergy : GRemoveStructure
{
    public GRemoveStructureSecondaryClergy(ActiveOrganization activeOrganization) : base(activeOrganization)
    {
        goalName = "GRemoveStructureSecondaryClergy";
        AddGoalState("NPC_removedStructure", true, true);
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities[goalName] + (reservedAgents.Contains(aiAgent) ? 1 : 0);
    }
}
