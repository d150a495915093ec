/*
 * Standard-layer counterpart of the desperate hunger goal that uses the ordinary thresholds:
 * eatingThreshold for NPCs and hungryThreshold for other agents. An eat need at or above the
 * threshold gives the base priority, and anything lower gives -1. For example, with a threshold of
 * 0.6, a need of 0.6 qualifies and 0.59 does not.
 */
using UnityEngine;
using Needs;

public class GRemoveHungerPatient : AIGoal
{
    public GRemoveHungerPatient() : base(null)
    {
        goalName = "GRemoveHungerPatient";

        AddGoalState("Agent_isHungryPatient", false, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (aiAgent.AIAgentType is ActiveNPC)
        {
            if(aiAgent.needs[AgentNeedName.Eat].GetValue() >= (aiAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedNPCDefinition).eatingThreshold.percentage)
                return AIGoalPriorities.basePriorities["GRemoveHungerPatient"];
        }
        else
        {
            if (aiAgent.needs[AgentNeedName.Eat].GetValue() >= (aiAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedAnimalDefinition).hungryThreshold.percentage)
                return AIGoalPriorities.basePriorities["GRemoveHungerPatient"];
        }

        return -1;
    }
}
