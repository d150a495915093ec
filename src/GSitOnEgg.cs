/*
 * Emergency-layer goal for an animal that has an egg bed: it returns the base priority whenever
 * eggBedBehavior is set and -1 otherwise. Its current-goal bonus is time based, and the agent must
 * be an ActiveAnimal.
 */
using UnityEngine;


public class GSitOnEgg : AIGoal
{
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get => CurrentGoalBonusUsage.TimeBased; }

    public GSitOnEgg() : base(null)
    {
        goalName = "GSitOnEgg";

        AddGoalState("Agent_satOnEgg", true, true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HaveSex);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveAnimal animal = aiAgent.AIAgentType as ActiveAnimal;
        if (animal.eggBedBehavior != null)
            return AIGoalPriorities.basePriorities["GSitOnEgg"];

        return -1;
    }
}
