/*
 * Important-layer hunger goal limited to NPCs who should attend a public celebration. Such an NPC
 * gets the base priority once its eat need reaches the eatingThreshold percentage from its NPC eat
 * definition. All other cases give -1.
 */
using UnityEngine;
using Needs;

public class GRemoveHungerAtPublicCelebration : AIGoal
{
    public GRemoveHungerAtPublicCelebration() : base(null)
    {
        goalName = "GRemoveHungerAtPublicCelebration";

        AddGoalState("Agent_isHungryCelebration", false, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.NormalMeal);

        priorityLayer = AIGoalPriorityLayer.Important;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if (!PublicCelebrationManager.instance.ShouldAttendPublicCelebration((aiAgent.AIAgentType as ActiveNPC)))
            return -1;

        if (aiAgent.needs[AgentNeedName.Eat].GetValue() >= (aiAgent.needs[AgentNeedName.Eat].GetNeedDefinition() as EatNeedNPCDefinition).eatingThreshold.percentage)
            return AIGoalPriorities.basePriorities["GRemoveHungerAtPublicCelebration"];

        return -1;
    }
}
