/*
 * Defines a goal with no zone or organization that asks for a decorative plant to be planted; its
 * priority is always the fixed configured base value.
 */
using UnityEngine;


public class GPlantDecorativePlants : AIGoal
{
    public GPlantDecorativePlants() : base(null, null)
    {
        goalName = "G_PlantDecorativePlants";
        AddGoalState("NPC_plantDecorativePlant", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Dandellion);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GPlantDecorativePlants"];
    }
}
