/*
 * Goal that may keep running while its agent is mounted. The agent must be an ActiveAnimal; it
 * gets the base priority while IsBeingMounted is true and -1 otherwise.
 */
using UnityEngine;


public class GRemainMounted : AIGoal
{
    public override bool CanBeMountedWhileExecuting { get => true; }

    public GRemainMounted() : base(null)
    {
        goalName = "GRemainMounted";

        AddGoalState("Animal_remainMounted", true, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveAnimal animal = aiAgent.AIAgentType as ActiveAnimal;

        if (animal.IsBeingMounted())
            return AIGoalPriorities.basePriorities["GRemainMounted"];

        return -1;
    }
}
