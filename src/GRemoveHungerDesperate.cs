/*
 * Emergency-layer hunger goal that uses the emergency thresholds. NPCs compare their eat need with
 * eatingEmergencyThreshold, and other agents compare with the animal definition's
 * hungryDesperateThreshold. Reaching the threshold (>=) gives the base priority read under the
 * GRemoveHungerDesperate key, not under goalName.
 */
using UnityEngine;
using Needs;

public class GRemoveHungerDesperate : AIGoal
{
    public GRemoveHungerDesperate() : base(null)
    {
        goalName = "G_RemoveHunger";

        AddGoalState("Agent_isHungry", false, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if(aiAgent.AIAgentType is ActiveNPC)
        {
            if (aiAgent.needs[AgentNeedName.Eat].GetValue() >= (aiAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedNPCDefinition).eatingEmergencyThreshold.percentage)
                return AIGoalPriorities.basePriorities["GRemoveHungerDesperate"];
        }
        else
        {
            // Every non-NPC agent is treated as an animal, so its eat need definition must be an
            // EatNeedAnimalDefinition.
            if (aiAgent.needs[AgentNeedName.Eat].GetValue() >= (aiAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedAnimalDefinition).hungryDesperateThreshold.percentage)
                return AIGoalPriorities.basePriorities["GRemoveHungerDesperate"];
        }

        return -1;
    }
}
